using System;
using System.IO.Ports;
using System.Threading;

namespace PmtAgentUtility.RTSerialCom
{
    /// <summary>
    /// Serial link to the register: writes whole frames and raises OnReceiving with each chunk of
    /// bytes read by its own background thread.
    /// </summary>
    public class SerialClient : IDisposable
    {
        // How long one read waits before the reader looks whether it should stop.
        private const int ReadPoll = 50;

        private SerialPort port;
        private Thread reader;
        private volatile bool reading;

        public event EventHandler<DataStreamEventArgs> OnReceiving;

        /// <summary>timeout в миллисекундах ограничивает запись в порт</summary>
        public SerialClient(string port, int baudRate, int timeout)
        {
            this.port = new SerialPort(port, baudRate);
            this.port.WriteTimeout = timeout;
            this.port.ReadTimeout = ReadPoll;
        }

        /// <summary>Порт открыт</summary>
        public bool Connected
        {
            get { return port.IsOpen; }
        }

        /// <summary>Открывает порт и запускает прием</summary>
        public void OpenConn()
        {
            port.Open();
            reading = true;
            reader = new Thread(ReadLoop);
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>
        /// Закрывает порт. The reader is stopped first, so that it never reads from a descriptor
        /// that a port opened next may have taken over.
        /// </summary>
        public void CloseConn()
        {
            reading = false;
            if (reader != null && reader != Thread.CurrentThread)
                reader.Join();
            reader = null;
            port.Close();
        }

        /// <summary>Передача кадра целиком</summary>
        public void Transmit(byte[] packet)
        {
            port.Write(packet, 0, packet.Length);
        }

        private void ReadLoop()
        {
            byte[] chunk = new byte[256];
            while (reading)
            {
                int n;
                try
                {
                    n = port.Read(chunk, 0, chunk.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    // The port was closed or lost: reading ends quietly.
                    return;
                }
                byte[] response = new byte[n];
                Buffer.BlockCopy(chunk, 0, response, 0, n);
                try
                {
                    EventHandler<DataStreamEventArgs> handler = OnReceiving;
                    if (handler != null)
                        handler(this, new DataStreamEventArgs(response));
                }
                catch (Exception)
                {
                    // A handler's exception (a bad reply checksum) has already been reported to
                    // the waiting command; reading goes on.
                }
            }
        }

        public void Dispose()
        {
            CloseConn();
            port.Dispose();
        }
    }
}
