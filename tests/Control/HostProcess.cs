using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>The host example (ControlHost.exe) in a process of its own, whose home and working folder is the given one; one call a line.</summary>
    sealed class HostProcess : IDisposable
    {
        readonly Process process;
        readonly BlockingCollection<string> answers = new BlockingCollection<string>();
        readonly string folder;
        readonly StringBuilder errors = new StringBuilder();

        /// <summary>The running test's output, which gets each host's standard error and logs as it ends (xunit shows it when the test
        /// fails); set by the constructor of each test class that starts hosts.</summary>
        public static ITestOutputHelper TestOutput;

        /// <summary>All the host printed, answers and the rest (DisconnectionEvent).</summary>
        public string Output { get; private set; } = "";

        static HostProcess() => PreDataTests.PointerToCorner();

        public HostProcess(string folder)
        {
            this.folder = folder;
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestUtil.BinFolder, "ControlHost.exe") + "\"")
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = folder,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["HOME"] = folder;
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("=> ")) answers.Add(e.Data.Substring(3)); };
            process.OutputDataReceived += (s, e) => Output += e.Data + "\n";
            process.BeginOutputReadLine();
            process.ErrorDataReceived += (s, e) => { lock (errors) errors.AppendLine(e.Data); };
            process.BeginErrorReadLine();
        }

        /// <summary>One line to the host, or several at once (one call each, as a script feeds them); the last one's answer.</summary>
        public string Call(string line)
        {
            process.StandardInput.WriteLine(line);
            string answer = null;
            foreach (string call in line.Split('\n')) Assert.True(answers.TryTake(out answer, 30000), "no answer to " + call);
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
            process.WaitForExit();
            var report = new StringBuilder("Host's standard error:\n");
            lock (errors) report.Append(errors);
            string logs = Path.Combine(folder, "Zalvinor");
            if (Directory.Exists(logs))
                foreach (string log in Directory.GetFiles(logs, "*.log", SearchOption.AllDirectories))
                    report.AppendFormat("Host's log {0}:\n{1}", log.Substring(folder.Length), File.ReadAllText(log));
            try { TestOutput?.WriteLine(report.ToString()); } catch (InvalidOperationException) { } // no test running
        }
    }
}
