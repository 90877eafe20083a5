using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using PmtAgentUtility.Properties;
using Xunit;

// The tests share Settings.Default and the serial links.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PmtAgentUtility.Tests
{
    /// <summary>
    /// A socat pseudo-terminal pair. Port, the program's end, is named /dev/ttyS9x so that it shows
    /// in the dialog's port list, and Settings.Default.Port points at it. At the other end runs the
    /// register stand-in of stubs/, or the test itself plays the register. Run under stubs/run,
    /// which builds the stand-in and sets LD_PRELOAD.
    /// </summary>
    sealed class Link : IDisposable
    {
        private static int number = 90;
        private static readonly string Register = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../stubs/Register/bin/Debug/net48/Register.exe"));

        public readonly string Port = "/dev/ttyS" + Interlocked.Increment(ref number);
        public readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
        private readonly string far = Path.GetTempFileName();
        private readonly Process socat;
        private Process register;

        public Link()
        {
            File.Delete(far);
            socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", Port, far));
            while (!File.Exists(Port) || !File.Exists(far))
                Thread.Sleep(20);
            Settings.Default.Port = Port;
        }

        /// <summary>Starts the register stand-in at the other end and waits until it listens.</summary>
        public Link WithRegister(string option = "")
        {
            register = new Process();
            register.StartInfo = new ProcessStartInfo("mono", Register + " " + far + " " + option);
            register.StartInfo.UseShellExecute = false;
            register.StartInfo.RedirectStandardOutput = true;
            register.OutputDataReceived += (s, e) => { if (e.Data != null) Lines.Add(e.Data); };
            register.Start();
            register.BeginOutputReadLine();
            Assert.StartsWith("ready", Next());
            return this;
        }

        /// <summary>The stand-in's next line: the command it got and what it answered.</summary>
        public string Next()
        {
            string line;
            Assert.True(Lines.TryTake(out line, 10000), "the register printed nothing");
            return line;
        }

        /// <summary>The register's end, for a test that plays the register itself.</summary>
        public SerialPort Open()
        {
            SerialPort port = new SerialPort(far, 9600);
            port.ReadTimeout = 10000;
            port.Open();
            return port;
        }

        public void Dispose()
        {
            foreach (Process p in new[] { register, socat })
                if (p != null && !p.HasExited)
                {
                    p.Kill();
                    p.WaitForExit();
                }
            File.Delete(Port);
            File.Delete(far);
        }
    }
}
