/*
 * Exchanges framed binary commands with a cash register (ККМ) over a serial port and keeps the
 * last reply's state in public fields. SendCommand builds a frame, transmits it and blocks on an
 * event until Com_OnReceiving has collected and parsed a complete reply, or the settings timeout
 * passes. The receive handler and SendCommand share the byte buffer, the length field, the event
 * and the result fields (retCode, ErrorCode, ReadData, pr_Error). Command methods pack their
 * arguments with PackString, PackPhone and PackINN, call SendCommand, then read the parsed reply.
 * The port is opened lazily by SendCommand and reopened after every failed exchange.
 */
using System;
using PmtAgentUtility.Properties;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using PmtAgentUtility.RTSerialCom;


namespace PmtAgentUtility
{
    public class ECMInterface : IDisposable
    {
        public static int AgentCount = 90;
        public bool pr_NewProtocol; // признак попытки нового протокола
        private const byte STX = 2;
        private const byte ETX = 255;

        public bool pr_Error; // флаг ошибки при передаче

        /// <summary>
        /// Holds either the device's error byte from a reply or a local code: 1 for a bad reply
        /// checksum, 0xFE for an exception during sending, 0xFF for a reply timeout.
        /// </summary>
        private byte m_ErrorCode;

        private SerialClient com;
        /// <summary>
        /// SendCommand waits on this event. The receive handler sets it once a full reply is parsed
        /// or its checksum fails.
        /// </summary>
        private AutoResetEvent waitHandler = new AutoResetEvent(false);

        /// <summary>
        /// Length byte of the reply being received. It counts the bytes from the command code
        /// through the last data byte, so a whole frame is RespLen + 3 bytes.
        /// </summary>
        private int RespLen;
        /// <summary>
        /// Collects received bytes across receive events until a whole frame is present. It is
        /// cleared after a parsed frame and on every port restart.
        /// </summary>
        private List<byte> buffer = new List<byte>();

        public byte retCode; // код возврата
        public byte[] ReadData; // прочитанные данные
        public byte[] RxBuf = new byte[255]; // полный буфер ответа
        public byte[] TxBuf = new byte[255]; // буфер для передачи

        public int ActiveDevice; // тип устройства
        private byte m_ProtocolVersion;
        private int m_GoodsTableCapacity = 100;

        /// <summary>
        /// When true, each received frame's checksum is verified before its error byte is taken.
        /// </summary>
        public bool needTryCRC = true;

        public bool ch_port;      // признак, в FiscalReg порт данных изменился
        public int PortIndex;   // номер порта в настройке

        public int FractionPartLen = 3;  // Длина дробной части
        public int FractionPartMultiplier = 1000; // 10 ^ FractionPartLen
        public int CashierCount = 12;     // Количество кассиров
        public int CashierNameLen = 24;     // Длина имени кассира

        #region Конструкторы/деструкторы
        public ECMInterface()
        {
            com = null;
        }

        public bool IsConnected()
        {
            if (com == null)
                return false;
            else
                return com.Connected;
        }
        #endregion

        #region Свойства
        /// <summary>
        /// Код ошибки
        /// </summary>
        public byte ErrorCode
        {
            get { return m_ErrorCode; }
            set { m_ErrorCode = value; }
        }
        private string m_lastForeignErrorMessage;

        /// <summary>
        /// Сообщение об ошибке
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                switch (m_ErrorCode)
                {
                    case 0 : return "Успешное выполнение команды";
                    case 1 : return "Ошибка контрольной суммы в принятом от ККМ ответе";
                    case 2 : return "Зарезервировано";
                    case 36 : return "Неизвестный код команды";
                    case 204 : return "Ошибка контрольной суммы в отправленной в ККМ команде";
                    // 254 is set when SendCommand catches an exception, and the message shown is
                    // that exception's text.
                    case 254 : return m_lastForeignErrorMessage;
                    case 255 : return "Таймаут при ожидании ответа от ККМ";
                    default : return string.Format("Неизвестная ошибка (код {0})", m_ErrorCode);
                }
            }
        }
        #endregion

        #region Методы
        /// <summary>
        /// Переоткрывает ком-порт
        /// </summary>
        public void RestartComPort()
        {
            if (com != null)
            {
                com.CloseConn();
                com.Dispose();
                com = null;
            }
            // Port, speed and timeout are read from the application settings on each restart, so
            // values saved by the settings dialog take effect here. Clearing the buffer drops any
            // partial frame from the previous connection.
            com = new SerialClient(Settings.Default.Port, Settings.Default.Speed, Settings.Default.Timeout);
            buffer.Clear();
            com.OnReceiving += new EventHandler<DataStreamEventArgs>(Com_OnReceiving);
            com.OpenConn();
        }

        /// <summary>
        /// Реализация закрытия COM-порта
        /// </summary>
        public void Close()
        {
            // Закрываем порт
            if (com != null)
            {
                com.CloseConn();
                com.Dispose();
                com = null;
            }
        }

        // данные пришли в порт
        void Com_OnReceiving(object sender, DataStreamEventArgs e)
        {
            #region Прием данных из последовательного порта
            // A frame may arrive split over several events, so the parsing position is kept only
            // in the buffer's count.
            foreach (byte b in e.Response)
            {
                buffer.Add(b);
                if (buffer.Count > 1)
                {
                    if (buffer.Count == 2)
                    {
                        RespLen = buffer[1];
                    }
                    // Six bytes is the shortest frame: STX, length, code, error, buffer number and
                    // checksum. For example, RespLen 5 completes at 8 bytes and carries 2 data
                    // bytes.
                    if (buffer.Count >= 6 && buffer.Count == RespLen + 3)
                    {
                        // пришел последний байт ответа, разбираем его
                        retCode = buffer[2];
                        ErrorCode = buffer[3];
                        ReadData = new byte[buffer.Count];
                        // Data starts at offset 5 and is RespLen - 3 bytes long. ReadData is sized
                        // to the whole frame, so the bytes after the data stay zero.
                        Buffer.BlockCopy(buffer.ToArray(), 5, ReadData, 0, RespLen - 3);
                        RxBuf = buffer.ToArray();
                        if (needTryCRC)
                        {
                            // The checksum is the 8-bit wrapping sum of bytes 1 through RespLen +
                            // 1, and it must equal the last byte. With RespLen 4, bytes 1 to 5 are
                            // summed and compared with byte 6.
                            int len = RespLen + 1;
                            byte CmdCS = 0;
                            for (int i = 1; i <= len; i++)
                                CmdCS += this.RxBuf[i];
                            if (CmdCS != this.RxBuf[RespLen + 2])
                            {
                                ErrorCode = 1;
                                pr_Error = true;
                                // The event is set before throwing so the waiting SendCommand
                                // returns with pr_Error set instead of running into its timeout.
                                waitHandler.Set();
                                throw new Exception("Ошибка контрольной суммы ответа ККМ");
                            }
                        }
                        pr_Error = ErrorCode != 0;
                        buffer.Clear();
                        waitHandler.Set();
                        return;
                    }
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Writes exactly 6 bytes at BlockOfs and advances it by 6. Non-digits are skipped. The
        /// first byte gets 0xB in its high nibble and the first digit in its low nibble. Later
        /// digits fill the bytes in pairs, high nibble first. For example, "123" gives 0xB1, 0x23,
        /// then zeros. The method stops after 6 filled bytes, which is 11 digits. An unpaired last
        /// digit stays in the low nibble.
        /// </summary>
        private static void PackPhone(ref byte[] Buf_Block, ref int BlockOfs, string PhoneStr)
        {
            bool initByte = true, higherPart;
            int CurByteIdx = BlockOfs;
            for (; CurByteIdx < BlockOfs + 6; CurByteIdx++)
                Buf_Block[CurByteIdx] = 0;
            CurByteIdx = BlockOfs;
            int k = 0;
            int byteCount = 0;
            higherPart = true;
            for (; k < PhoneStr.Length; k++)
            {
                int tc = PhoneStr[k];
                if ((tc >= '0') && (tc <= '9'))
                {
                    if (initByte)
                    { 
                        Buf_Block[CurByteIdx] = 0x0B; // 11-й символ за 10 цирф
                        initByte = false;
                        higherPart = false;
                    }
                    if (higherPart)
                        Buf_Block[CurByteIdx] = Convert.ToByte(tc - '0');
                    else
                        Buf_Block[CurByteIdx] = Convert.ToByte((Buf_Block[CurByteIdx] << 4) + tc - '0');
                    if (!higherPart)
                    {
                        CurByteIdx++;
                        byteCount++;
                        if (byteCount >= 6)
                            break;
                    }
                    higherPart = !higherPart;
                }
            }
            BlockOfs = BlockOfs + 6;
        }

        /// <summary>
        /// Always writes exactly MaxLen bytes. Trailing spaces are trimmed, the text is encoded in
        /// code page 866 (one byte per character) and truncated to MaxLen, and the rest is padded
        /// with zeros. A null or empty string gives MaxLen zeros.
        /// </summary>
        private static void PackString(ref byte[] Buf_Block, ref int BlockOfs, string SrcStr, int MaxLen)
        {
            int i;
            if (!string.IsNullOrEmpty(SrcStr))
            {
                SrcStr = SrcStr.TrimEnd();
                int len;
                byte[] temp = Encoding.GetEncoding(866).GetBytes(SrcStr);
                len = SrcStr.Length;
                if (len > MaxLen) len = MaxLen;
                for (i = 0; i < len; i++)
                    Buf_Block[BlockOfs++] = temp[i];
                for (i = len; i < MaxLen; i++)
                    Buf_Block[BlockOfs++] = 0x00;
            }
            else
            {
                for (i = 0; i < MaxLen; i++)
                    Buf_Block[BlockOfs++] = 0x00;
            }
        }

        /// <summary>
        /// Packs two digits per byte, high nibble first, into 6 bytes, and advances BlockOfs by 6.
        /// For example, "1234" gives 0x12, 0x34. A 12-digit value fills all six bytes. For a
        /// 10-digit value, 0xFF marks the sixth byte. The marker test counts characters, not
        /// digits.
        /// </summary>
        private static void PackINN(ref byte[] Buf_Block, ref int BlockOfs, string Src)
        {
            bool higherPart;
            int CurByteIdx = BlockOfs;
            for (; CurByteIdx < BlockOfs + 6; CurByteIdx++)
                Buf_Block[CurByteIdx] = 0;
            CurByteIdx = BlockOfs;
            int k = 0;
            higherPart = true;
            while (k < Src.Length)
            {
                int tc = Src[k];
                if ((tc >= '0') && (tc <= '9'))
                {
                    Buf_Block[CurByteIdx] = Convert.ToByte(((Buf_Block[CurByteIdx] & 0x0F) << 4) + tc - '0');
                    if (!higherPart)
                        CurByteIdx++;
                }
                k++;
                higherPart = !higherPart;
            }
            if (Src.Length <= 10)
                Buf_Block[CurByteIdx] = 0xFF;
            BlockOfs = BlockOfs + 6;
        }

        #region Методы для работы с драйвером

        /// <summary>
        /// Отправка команды в ККМ
        /// </summary>
        public void SendCommand(int buf_len, byte CmdCode, int bufnum, byte[] Buf_Data)
        {
            // Frame layout: STX, len, command, error byte, buffer number, data, checksum. With
            // buf_len 2, len is 5, the frame is 8 bytes and the checksum covers indices 1 to 6 and
            // sits at index 7.
            int i, len;
            byte CmdCS = 0;

            if (com == null) RestartComPort();

            pr_Error = false;
            ErrorCode = 0;

            TxBuf = new byte[buf_len + 6];

            len = buf_len + 3;
            try
            {
                TxBuf[0] = STX;
                TxBuf[1] = (byte)len;
                TxBuf[2] = CmdCode;
                // ErrorCode was reset above, so a command goes out with zero here.
                TxBuf[3] = ErrorCode;
                TxBuf[4] = (byte)bufnum;
                // A null data array becomes one zero byte. With buf_len 0 nothing is copied.
                if (Buf_Data == null) Buf_Data = new byte[1] { 0 };
                Buffer.BlockCopy(Buf_Data, 0, TxBuf, 5, buf_len);
                for (i = 1; i <= len + 1; i++)
                    CmdCS += TxBuf[i];
                TxBuf[len + 2] = CmdCS;
                Array.Resize(ref TxBuf, len + 3);
                // A reply that came after an earlier command timed out may have left the event
                // signalled; it must not be taken for this command's reply.
                waitHandler.Reset();
                com.Transmit(TxBuf);
                // The timeout is in milliseconds. If no reply is parsed in time, the result is
                // error 0xFF.
                if (!waitHandler.WaitOne(Settings.Default.Timeout))
                {
                    pr_Error = true;
                    ErrorCode = 0xFF;
                }
            }
            catch (Exception ex)
            {
                // The exception's message is kept for ErrorMessage (code 0xFE) before it is
                // rethrown to the caller.
                RestartComPort();

                ErrorCode = 0xFE;
                m_lastForeignErrorMessage = ex.Message;
                pr_Error = true;
                throw;
            }
            finally
            {
                // Any failure reopens the port so the next command starts with an empty receive
                // buffer. Failures include a timeout, a nonzero device error byte, a bad reply
                // checksum or an exception.
                if (pr_Error)
                    RestartComPort();
            }
        }


        // 29 Занести данные об ИП в базу ККМ (prog)
        public bool Command_Agent_Prog(int bufnum, int AgentSign, string OperName,
          string OperatorPhone, string PmtAgentPhone, string AcceptOperatorPhone,
          string OperatorName, string OperatorAddress, string OperatorINN,
          string ProdPhone, string ProdINN, string ProdName)
        {

            int tlen;

            byte[] rbuf = new byte[512];

            // Convert.ToByte throws for AgentSign outside 0 to 255.
            rbuf[0] = Convert.ToByte(AgentSign);

            tlen = 1;
            // Block layout is a 1-byte sign, a 48-byte string, three 6-byte phones, two 48-byte
            // strings, a 6-byte INN, a phone, an INN and a 48-byte string. That gives tlen 229, so
            // the length byte sent is 232.
            PackString(ref rbuf, ref tlen, OperName, 48);
            PackPhone(ref rbuf, ref tlen, OperatorPhone);
            PackPhone(ref rbuf, ref tlen, PmtAgentPhone);
            PackPhone(ref rbuf, ref tlen, AcceptOperatorPhone);
            PackString(ref rbuf, ref tlen, OperatorName, 48);
            PackString(ref rbuf, ref tlen, OperatorAddress, 48);
            PackINN(ref rbuf, ref tlen, OperatorINN);
            PackPhone(ref rbuf, ref tlen, ProdPhone);
            PackINN(ref rbuf, ref tlen, ProdINN);
            PackString(ref rbuf, ref tlen, ProdName, 48);

            // 0x1D is command 29. The result reflects only pr_Error as left by SendCommand.
            SendCommand(tlen, 0x1D, bufnum, rbuf);
            return !this.pr_Error;
        }


        // 21 Запрос активного ККМ
        public bool Command_ActiveDevice(bool showMsg)
        {
            byte[] rbuf = new byte[4];

            // 0x15 is command 21. It is sent with no data, since buf_len 0 copies nothing from
            // rbuf.
            SendCommand(0, 0x15, 0, rbuf);

            // The reply is used only if it echoes command code 21 with a zero error byte.
            if ((!this.pr_Error) && (this.retCode == 21) && (this.ErrorCode == 0))
            {
                this.ActiveDevice = this.ReadData[0];
                this.m_ProtocolVersion = this.ReadData[1];
                // Little-endian 16-bit value: bytes 0xF4, 0x01 give 500. The zero case falls back
                // to 500.
                this.m_GoodsTableCapacity = this.ReadData[2] + this.ReadData[3] * 256;
                if (this.m_GoodsTableCapacity <= 0)
                    this.m_GoodsTableCapacity = 500;
                // ReadData is frame-sized; the reply's own data length is RespLen - 3.
                if (this.RespLen - 3 > 4)
                {
                    this.FractionPartLen = this.ReadData[4];
                    this.FractionPartMultiplier = 1;
                    for (int i = this.FractionPartLen; i > 0; i--)
                        this.FractionPartMultiplier *= 10;
                }
                else
                {
                    FractionPartLen = 3;
                    FractionPartMultiplier = 1000;
                }
            }
            return !pr_Error;
        }
        #endregion

        #region Члены IDisposable

        private bool disposedValue = false;		// Для определения избыточных вызовов
        // Этот код добавлен для корректной реализации шаблона высвобождаемого класса.
        public void Dispose()
        {
            Dispose(true);
        }


        /// <summary>
        /// Releases the port and the event only on the first call with disposing true. Later calls
        /// do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (com != null)
                    {
                        com.Dispose();
                        com = null;
                    }
                    if (waitHandler != null)
                    {
                        waitHandler.Dispose();
                        waitHandler = null;
                    }
                }
                this.disposedValue = true;
            }
        }

        #endregion
    }
}
