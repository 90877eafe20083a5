using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PmtAgentUtility.Properties;
using Xunit;

namespace PmtAgentUtility.Tests
{
    public class ECMInterfaceTests
    {
        public ECMInterfaceTests()
        {
            // These values are set again for every test so that the timeout test's lower value
            // does not carry over.
            Settings.Default.Speed = 9600;
            Settings.Default.Timeout = 2000;
        }

        private static object Field(ECMInterface itf, string name)
        {
            // If the field is renamed, GetField returns null and the test fails with a
            // NullReferenceException rather than a clear assertion.
            return typeof(ECMInterface).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(itf);
        }

        private static byte[] Cp866(string s, int width)
        {
            // Left-aligned in a zeroed field; a string that encodes to more than width bytes makes
            // CopyTo throw.
            byte[] field = new byte[width];
            Encoding.GetEncoding(866).GetBytes(s).CopyTo(field, 0);
            return field;
        }

        [Fact]
        public void ActiveDevice_ReadsTheRegistersDescription()
        {
            using (Link link = new Link().WithRegister())
            using (ECMInterface itf = new ECMInterface())
            {
                Assert.True(itf.Command_ActiveDevice(false));
                Assert.Equal("cmd=21 buf=0 err=0 data[0]=", link.Next());
                Assert.Equal(3, itf.ActiveDevice);
                Assert.Equal((byte)2, Field(itf, "m_ProtocolVersion"));
                Assert.Equal(1000, Field(itf, "m_GoodsTableCapacity"));
                Assert.Equal(2, itf.FractionPartLen);
                Assert.Equal(100, itf.FractionPartMultiplier);
            }
        }

        [Fact]
        public void AgentProg_SendsTheFixedWidthFields()
        {
            using (Link link = new Link().WithRegister())
            using (ECMInterface itf = new ECMInterface())
            {
                Assert.True(itf.Command_Agent_Prog(0, 1, "Оператор", "123", "+7 (495) 123-45-67", "12",
                    new string('Я', 50), "Москва  ", "1234567890", "", "123456789012", null));

                // The leading 1 comes first, then the fields in argument order. The 50-letter name
                // is cut to 48 bytes. The city's trailing spaces become zero fill. Empty and null
                // arguments give all-zero fields. Digits are packed two per byte, and the 10-digit
                // string is padded with FF. That gives 1 + 4×48 + 6×6 = 229 bytes.
                List<byte> data = new List<byte> { 1 };
                data.AddRange(Cp866("Оператор", 48));
                data.AddRange(new byte[] { 0xB1, 0x23, 0, 0, 0, 0 });
                data.AddRange(new byte[] { 0xB7, 0x49, 0x51, 0x23, 0x45, 0x67 });
                data.AddRange(new byte[] { 0xB1, 0x02, 0, 0, 0, 0 });
                data.AddRange(Cp866(new string('Я', 48), 48));
                data.AddRange(Cp866("Москва", 48));
                data.AddRange(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xFF });
                data.AddRange(new byte[6]);
                data.AddRange(new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0x12 });
                data.AddRange(new byte[48]);
                Assert.Equal("cmd=29 buf=0 err=0 data[229]=" + BitConverter.ToString(data.ToArray()).Replace('-', ' '),
                    link.Next());
            }
        }

        [Fact]
        public async Task NoAnswer_TimesOut()
        {
            Settings.Default.Timeout = 300;
            using (Link link = new Link())
            using (SerialPort register = link.Open())
            using (ECMInterface itf = new ECMInterface())
            {
                Assert.False(itf.Command_ActiveDevice(false));
                Assert.Equal(255, itf.ErrorCode);
                Assert.Equal("Таймаут при ожидании ответа от ККМ", itf.ErrorMessage);

                // A reply that comes too late must not be taken for the next command's.
                register.Write(new byte[] { 2, 8, 0x15, 0, 0, 7, 1, 0, 0, 3, 0x28 }, 0, 11);
                // The late reply has checksum 8 + 0x15 + 7 + 1 + 3 = 0x28 and claims type 7. The
                // sleep lets it arrive before the next command, and the final check for type 3
                // shows it was dropped.
                Thread.Sleep(500);
                Settings.Default.Timeout = 2000;
                Task<bool> probe = Task.Run(() => itf.Command_ActiveDevice(false));
                // Nothing has been read at the far end yet. The 12 bytes are the timed-out
                // command's 6-byte frame plus the probe's.
                for (int i = 0; i < 12; i++)
                    register.ReadByte();
                register.Write(new byte[] { 2, 8, 0x15, 0, 0, 3, 1, 0, 0, 3, 0x24 }, 0, 11);
                Assert.True(await probe);
                Assert.Equal(3, itf.ActiveDevice);
            }
        }

        [Fact]
        public void RegistersError_FailsTheCommand()
        {
            using (Link link = new Link().WithRegister("--old"))
            using (ECMInterface itf = new ECMInterface())
            {
                Assert.False(itf.Command_ActiveDevice(false));
                Assert.Equal(36, itf.ErrorCode);
                Assert.Equal("Неизвестный код команды", itf.ErrorMessage);
            }
        }

        [Fact]
        public void ExceptionInSendCommand_IsKeptAndRethrown()
        {
            using (Link link = new Link())
            using (ECMInterface itf = new ECMInterface())
            {
                // Without data only a payload of 0 or 1 byte can be framed.
                ArgumentException ex = Assert.Throws<ArgumentException>(() => itf.SendCommand(5, 0x1D, 0, null));
                Assert.Equal(254, itf.ErrorCode);
                Assert.Equal(ex.Message, itf.ErrorMessage);
                Assert.True(itf.IsConnected());
            }
        }

        [Fact]
        public async Task BadReplyChecksum_FailsAndTheNextCommandWorks()
        {
            // The reply handler throws on the reader's thread, which must survive it.
            bool unhandled = false;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => unhandled = true;
            using (Link link = new Link())
            using (SerialPort register = link.Open())
            using (ECMInterface itf = new ECMInterface())
            {
                Task<bool> probe = Task.Run(() => itf.Command_ActiveDevice(false));
                for (int i = 0; i < 6; i++)
                    register.ReadByte();
                // LEN 3 plus code 0x15 sums to 0x18, so the checksum 0x19 is one off and the
                // command fails with code 1.
                register.Write(new byte[] { 2, 3, 0x15, 0, 0, 0x19 }, 0, 6);
                Assert.False(await probe);
                Assert.Equal(1, itf.ErrorCode);

                // Capacity 0 stands for 500; a reply without the fraction length keeps 3.
                probe = Task.Run(() => itf.Command_ActiveDevice(false));
                for (int i = 0; i < 6; i++)
                    register.ReadByte();
                // The four data bytes are type 1, version 1 and a zero capacity, with checksum 7 +
                // 0x15 + 1 + 1 = 0x1E. The multiplier follows the kept length as 10^3.
                register.Write(new byte[] { 2, 7, 0x15, 0, 0, 1, 1, 0, 0, 0x1E }, 0, 10);
                Assert.True(await probe);
                Assert.Equal(500, Field(itf, "m_GoodsTableCapacity"));
                Assert.Equal(3, itf.FractionPartLen);
                Assert.Equal(1000, itf.FractionPartMultiplier);
                Assert.False(unhandled);
            }
        }

        [Fact]
        public void Port_OpensClosesAndIsReleased()
        {
            using (Link link = new Link())
            {
                ECMInterface itf = new ECMInterface();
                Assert.False(itf.IsConnected());
                itf.RestartComPort();
                Assert.True(itf.IsConnected());
                itf.Close();
                Assert.False(itf.IsConnected());
                itf.RestartComPort();
                // The client is taken before Dispose so that its port can still be checked
                // afterwards.
                RTSerialCom.SerialClient com = (RTSerialCom.SerialClient)Field(itf, "com");
                itf.Dispose();
                Assert.False(com.Connected);
            }
        }
    }
}
