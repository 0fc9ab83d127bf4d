using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    /// <summary>The host example (ControlHost.exe) in a process of its own, whose home and working folder is the given one; one call a line.</summary>
    sealed class HostProcess : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> answers = new BlockingCollection<string>();

        /// <summary>All the host printed, answers and the rest (DisconnectionEvent).</summary>
        public string Output { get; private set; } = "";

        static HostProcess() => PreDataTests.PointerToCorner();

        public HostProcess(string folder)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestUtil.BinFolder, "ControlHost.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = folder,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["HOME"] = folder;
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("=> ")) answers.Add(e.Data.Substring(3)); };
            process.OutputDataReceived += (s, e) => Output += e.Data + "\n";
            process.BeginOutputReadLine();
        }

        /// <summary>One line to the host; its answer.</summary>
        public string Call(string line)
        {
            process.StandardInput.WriteLine(line);
            Assert.True(answers.TryTake(out string answer, 30000), "no answer to " + line);
            return answer;
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(5000)) process.Kill();
            }
            catch (Exception) { }
        }
    }
}
