using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The example agent (AgentHost.exe) started from a folder that stands for drive C: (008's C:\... paths are taken
    /// relative to it under Mono), with the install folder linked as C:\Zalvinor\Quamevel\QuamevelScrapping (and its
    /// AutoInstall folder), two NPKI certificates (홍길동()0001 with its key, password "pa*ss1"; kim()0002 without one) and
    /// the stand-in server for the certificate uploads. DSMUpdateAgent.exe is left out of the install folder, so a
    /// DSDM.Updater the agent starts stops at its message box, where the tests read its arguments.
    /// </summary>
    public sealed class ScrappingAgent : IDisposable
    {
        public const string Ok = "{\"resultCode\":\"0000\",\"resultMsg\":\"true\"}";
        public readonly string Drive = Path.Combine(Path.GetTempPath(), "scrapping-" + Guid.NewGuid().ToString("N"));
        public readonly string ServerUrl;
        public readonly StandInServer.Server Server;
        readonly int port = FreePort();
        readonly Process host;

        public ScrappingAgent()
        {
            string install = Path.Combine(Drive, "C:", "Zalvinor", "Quamevel", "QuamevelScrapping");
            Shell("set -e; mkdir -p \"$1/hong\" \"$1/kim\" \"$2\"; ln -s \"$3\"/* \"$2\"/; rm \"$2/DSMUpdateAgent.exe\"; ln -s \"$3\" \"$2/AutoInstall\"; cd \"$1\"\n"
                + "openssl req -x509 -newkey rsa:2048 -passout 'pass:pa*ss1' -keyout k.pem -subj '/CN=홍길동()0001' -utf8 -days 365 -outform DER -out hong/signCert.der\n"
                + "openssl pkcs8 -topk8 -in k.pem -passin 'pass:pa*ss1' -passout 'pass:pa*ss1' -outform DER -out hong/signPri.key\n"
                + "openssl req -x509 -newkey rsa:1024 -nodes -keyout k.pem -subj '/CN=kim()0002' -days 30 -outform DER -out kim/signCert.der; rm k.pem",
                Path.Combine(Drive, "C:", "NPKI", "yessign", "USER"), install, TestUtil.BinFolder);

            int serverPort = FreePort();
            Server = new StandInServer.Server(serverPort, Path.Combine(Drive, "server"));
            Server.Start();
            ServerUrl = "http://127.0.0.1:" + serverPort + "/";

            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestUtil.BinFolder, "AgentHost.exe") + "\" " + port)
                { UseShellExecute = false, WorkingDirectory = Drive, RedirectStandardOutput = true };
            start.EnvironmentVariables["TMPDIR"] = Drive; // DSAPI's IPC socket (Mono: $TMPDIR/DSAPI) stays this agent's own
            host = Process.Start(start);
            var ready = new ManualResetEventSlim();
            host.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("agent on")) ready.Set(); };
            host.BeginOutputReadLine();
            if (!ready.Wait(60000)) throw new TimeoutException("AgentHost did not start");
        }

        public string CertFile(string name) => Path.Combine(Drive, "C:", "NPKI", "yessign", "USER", name, "signCert.der");

        /// <summary>Sends the text to the agent encrypted as its callers do, and returns the reply.</summary>
        public string Post(string text) => Send("{\"value\":\"" + Encrypt(text, "AES_DEFAULT_KEY_PLACEHOLDER_0032", CipherMode.CBC) + "\"}");

        public string Send(string body)
        {
            var request = (HttpWebRequest)WebRequest.Create("https://127.0.0.1:" + port + "/DCloudClientAgent");
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true; // the example's own certificate
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream stream = request.GetRequestStream()) stream.Write(data, 0, data.Length);
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream())) return reader.ReadToEnd();
        }

        /// <summary>A password field as the page sends it (AES-256-ECB).</summary>
        public static string Scrapping(string text) => Encrypt(text, "AES_SCRAPPING_KEY_PLACEHOLDER_32", CipherMode.ECB);

        static string Encrypt(string text, string key, CipherMode mode)
        {
            using (var aes = new RijndaelManaged { Mode = mode, Key = Encoding.UTF8.GetBytes(key), IV = new byte[16] })
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>The processes the agent started, and theirs.</summary>
        public List<int> Descendants()
        {
            var parents = new Dictionary<int, int>();
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                try
                {
                    string stat = File.ReadAllText(Path.Combine(folder, "stat"));
                    parents[int.Parse(Path.GetFileName(folder))] = int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
                }
                catch (Exception e) when (e is IOException || e is FormatException || e is UnauthorizedAccessException) { } // not a process, or ended
            }
            var found = new List<int> { host.Id };
            for (int i = 0; i < found.Count; i++) found.AddRange(parents.Where(p => p.Value == found[i]).Select(p => p.Key));
            return found.Skip(1).ToList();
        }

        /// <summary>The arguments of the program (e.g. DSDM.Updater.exe) that the agent started, once it runs.</summary>
        public string[] WaitForChild(string program)
        {
            for (int i = 0; i < 200; i++, Thread.Sleep(100))
            {
                foreach (int pid in Descendants())
                {
                    string[] args;
                    try { args = File.ReadAllText("/proc/" + pid + "/cmdline").TrimEnd('\0').Split('\0'); }
                    catch (IOException) { continue; }
                    int at = Array.FindIndex(args, a => a.EndsWith(program));
                    if (at >= 0) return args.Skip(at + 1).ToArray();
                }
            }
            throw new TimeoutException(program + " was not started");
        }

        public void KillChildren()
        {
            foreach (int pid in Descendants())
                try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int free = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return free;
        }

        /// <summary>Runs a /bin/sh script with $1, $2, ... set to the values.</summary>
        static void Shell(string script, params string[] values)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, script);
            try
            {
                using (Process shell = Process.Start(new ProcessStartInfo("/bin/sh", string.Join(" ", new[] { file }.Concat(values).Select(v => "\"" + v + "\"")))
                    { UseShellExecute = false, RedirectStandardError = true }))
                {
                    string error = shell.StandardError.ReadToEnd();
                    shell.WaitForExit();
                    if (shell.ExitCode != 0) throw new InvalidOperationException(script + ": " + error);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        public void Dispose()
        {
            KillChildren();
            host.Kill();
            host.WaitForExit();
            Server.Stop();
            Shell("rm -rf \"$1\"", Drive); // rm leaves the linked install folder alone
        }
    }

    [CollectionDefinition("ScrappingAgent")]
    public class ScrappingAgentCollection : ICollectionFixture<ScrappingAgent> { }
}
