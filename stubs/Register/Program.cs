// Stand-in for the cash register (ККМ): no register is on these machines. It opens its end of a
// serial link and answers each command frame by the protocol that ECMInterface implies:
// STX, LEN, CODE, ERR, BUF, DATA (LEN - 3 bytes), CS = sum of LEN..last data byte modulo 256.
// Usage: mono Register.exe PORT [--old]   (--old: an older register that does not know 21)
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace Register
{
    static class Program
    {
        // Device type, protocol version, goods table capacity (1000, little-endian), fraction length.
        static readonly byte[] DeviceData = { 3, 2, 0xE8, 0x03, 2 };

        static void Main(string[] args)
        {
            bool old = args.Contains("--old");
            SerialPort port = new SerialPort(args[0], 9600);
            port.Open();
            Console.WriteLine("ready " + args[0] + (old ? " (old)" : ""));
            List<byte> frame = new List<byte>();
            while (true)
            {
                byte b = (byte)port.ReadByte();
                if (frame.Count == 0 && b != 2)
                    continue;
                frame.Add(b);
                if (frame.Count < 6 || frame.Count != frame[1] + 3)
                    continue;
                Answer(port, frame.ToArray(), old);
                frame.Clear();
            }
        }

        static void Answer(SerialPort port, byte[] frame, bool old)
        {
            byte code = frame[2], buf = frame[4];
            byte[] data = frame.Skip(5).Take(frame.Length - 6).ToArray();
            byte[] reply = new byte[0];
            byte err;
            if (Sum(frame, 1, frame.Length - 2) != frame[frame.Length - 1])
                err = 204;
            else if (code == 0x15 && !old)
            {
                err = 0;
                reply = DeviceData;
            }
            else if (code == 0x1D || (code == 0x0E && buf == 13 && data.Length == 1))
                err = 0;
            else
                err = 36;
            Console.WriteLine("cmd={0} buf={1} err={2} data[{3}]={4}", code, buf, err, data.Length,
                BitConverter.ToString(data).Replace('-', ' '));

            byte[] answer = new byte[reply.Length + 6];
            answer[0] = 2;
            answer[1] = (byte)(reply.Length + 3);
            answer[2] = code;
            answer[3] = err;
            answer[4] = buf;
            reply.CopyTo(answer, 5);
            answer[answer.Length - 1] = Sum(answer, 1, answer.Length - 2);
            port.Write(answer, 0, answer.Length);
        }

        static byte Sum(byte[] frame, int from, int to)
        {
            byte cs = 0;
            for (int i = from; i <= to; i++)
                cs += frame[i];
            return cs;
        }
    }
}
