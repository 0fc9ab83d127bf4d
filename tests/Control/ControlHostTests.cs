using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using StandInServer;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>006's jobs as the desktop host runs them: the ControlHost example drives DCloudCore against the stand-in server.</summary>
    public class ControlHostTests
    {
        /// <summary>
        /// xUnit builds one instance per test, so this static points at the running test's output.
        /// </summary>
        public ControlHostTests(ITestOutputHelper output) => HostProcess.TestOutput = output;

        /// <summary>
        /// VMPORT is replaced with the VM listener's port in WriteData. tok-old is expired, and
        /// tok-1 has second certification on.
        /// </summary>
        const string Platform = @"{
  ""sessions"": {
    ""tok-1"": { ""randomKey"": ""rk-1"", ""companyNo"": ""1000"", ""employeeNo"": ""42"", ""userID"": ""user1"", ""account"": ""user1"", ""secondCertification"": ""T"" },
    ""tok-old"": { ""randomKey"": ""rk-1"", ""companyNo"": ""1000"", ""employeeNo"": ""42"", ""userID"": ""user1"", ""account"": ""user1"", ""expired"": true }
  },
  ""accounts"": { ""user1"": { ""id"": ""DOM\\user1"", ""password"": ""pw-user1"" } },
  ""vms"": { ""CloudApp"": { ""IP"": ""127.0.0.1"", ""PORT"": VMPORT, ""UseGateway"": 0 } },
  ""securityInfo"": [ { ""ClipSetUp"": ""Y"", ""PrintSetUp"": ""N"", ""StorageSetUp"": ""N"" } ]
}";

        /// <summary>The stand-in server and one host process, each in a temporary folder that is also the host's home and working folder.</summary>
        sealed class Host : IDisposable
        {
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "control-" + Guid.NewGuid().ToString("N"));
            public readonly Server Server;
            /// <summary>
            /// Port 0 lets the system pick a free port. This listener is the VM the host dials.
            /// </summary>
            public readonly TcpListener Vm = new TcpListener(IPAddress.Loopback, 0);
            public readonly string Url;
            readonly HostProcess host;

            public Host()
            {
                Directory.CreateDirectory(Folder);
                Vm.Start();
                WriteData(Platform);
                int port = HostProcess.FreePort();
                Server = new Server(port, Folder);
                Server.Start();
                Url = string.Format("http://127.0.0.1:{0}/ctx/", port);
                host = new HostProcess(Folder);
            }

            public void WriteData(string platform)
            {
                File.WriteAllText(Path.Combine(Folder, "platform.json"), platform.Replace("VMPORT", ((IPEndPoint)Vm.LocalEndpoint).Port.ToString()));
            }

            /// <summary>One line to the host; its answer.</summary>
            public string Call(string line) => host.Call(line);

            public string Init(string token = "tok-1", string randomKey = "rk-1")
            {
                // Arguments in the order ConnectionInfo.Instance takes them: random key, "1",
                // token, URL, user, "N", company, employee, hash.
                return Call(string.Format("Init {0} 1 {1} {2} user1 N 1000 42 hash-1", randomKey, token, Url));
            }

            /// <summary>The next connection to the VM address and the first block it sends.</summary>
            public string AcceptVm(out TcpClient client)
            {
                Task<TcpClient> accept = Vm.AcceptTcpClientAsync();
                Assert.True(accept.Wait(15000), "nothing dialled the VM");
                client = accept.Result;
                var buffer = new byte[8192];
                client.ReceiveTimeout = 10000;
                // A single Read gives only the first block. A handshake split across reads would
                // come back cut short.
                int read = client.GetStream().Read(buffer, 0, buffer.Length);
                return Encoding.UTF8.GetString(buffer, 0, read);
            }

            public static string Code(string answer)
            {
                // Empty when the answer has no string resultCode.
                return Regex.Match(answer, "\"resultCode\":\"(\\w+)\"").Groups[1].Value;
            }

            public void Dispose()
            {
                // The host goes first so it stops calling the server. Deleting the folder is best
                // effort.
                host.Dispose();
                Server.Stop();
                Vm.Stop();
                try { Directory.Delete(Folder, true); } catch (Exception) { }
            }
        }

        static string WaitForFile(string path)
        {
            // Until it holds something: a file being written exists before its content (seen under load: "" read).
            for (int i = 0; i < 100 && !(File.Exists(path) && new FileInfo(path).Length > 0); i++) System.Threading.Thread.Sleep(100);
            // After 10 s a file that exists but is still empty is returned as "".
            Assert.True(File.Exists(path), path);
            return File.ReadAllText(path);
        }

        [Fact]
        public void InitLooksUpTheAccountAndVmAndDialsTheVmWithTheAccount()
        {
            using (var host = new Host())
            {
                Assert.Equal("true", host.Init());
                string handshake = host.AcceptVm(out TcpClient client);
                using (client)
                {
                    Assert.Contains("\"adPW\":\"pw-user1\"", handshake);
                    Assert.Contains("\"adUserName\":\"user1\"", handshake);
                    Assert.Contains("\"connectType\":\"AP\"", handshake);
                    Assert.Contains("\"tokenID\":\"tok-1\"", handshake);
                }
            }
        }

        [Fact]
        public void InitAnswersEachLookupFailureWithItsCode()
        {
            using (var host = new Host())
            {
                // An unknown token and an expired session both map to E034. A wrong random key
                // fails decryption, giving E031.
                Assert.Equal("E034", Host.Code(host.Init(token: "tok-unknown")));
                Assert.Equal("E034", Host.Code(host.Init(token: "tok-old")));
                Assert.Equal("E031", Host.Code(host.Init(randomKey: "rk-wrong")));

                host.WriteData(Platform.Replace("\"CloudApp\"", "\"Other\""));
                Assert.Equal("E032", Host.Code(host.Init()));
                host.WriteData(Platform.Replace("\"securityInfo\": [ {", "\"securityInfo\": [], \"unused\": [ {"));
                Assert.Equal("E032", Host.Code(host.Init()));

                // With the server unreachable, Init answers E033.
                host.Server.Stop();
                Assert.Equal("E033", Host.Code(host.Init()));
            }
        }

        [Fact]
        public void SessionQueriesAnswerForTheSessionOfInit()
        {
            using (var host = new Host())
            {
                Assert.Equal("False", host.Call("IsIDChecked user1 127.0.0.1 1000"));
                // Before any session: each call answers its error, none throws into the host.
                Assert.Equal("error", host.Call("GetLastInputTime"));
                Assert.Equal("E026", Host.Code(host.Call("RunVDI 127.0.0.1")));
                Assert.Equal("E021", Host.Code(host.Call("ReConnection rk-1 1 tok-1 " + host.Url + " user1 N 1000 42 hash-1")));
                // A host alone is a server address: one that can't be reached answers E033.
                Assert.Equal("E033", Host.Code(host.Call("Init rk-1 1 tok-1 notaurl user1 N 1000 42 hash-1")));
                Assert.Equal("true", host.Init());
                host.AcceptVm(out TcpClient client);
                using (client)
                {
                    // The user name matches regardless of case. The company number has to match.
                    Assert.Equal("True", host.Call("IsIDChecked USER1 127.0.0.1 1000"));
                    Assert.Equal("False", host.Call("IsIDChecked user1 127.0.0.1 2000"));
                    // IsIDChecked_Old compares the token, not the user name.
                    Assert.Equal("True", host.Call("IsIDChecked_Old tok-1 127.0.0.1 1000"));
                    Assert.Equal("False", host.Call("IsIDChecked_Old user1 127.0.0.1 1000"));
                    Assert.Matches("^[0-9.]*\\|[0-9A-F-]*$", host.Call("GetIPMacAddress"));
                    Assert.Equal("True", host.Call("IsProcessRun ControlHost"));
                    Assert.Equal("False", host.Call("IsProcessRun no-such-program"));
                    Assert.Equal("(done)", host.Call("CloseMessageBox"));
                }
            }
        }

        [Fact]
        public void RunStorageExplorerStartsTheExplorerWithTheSession()
        {
            using (var host = new Host())
            {
                // The host folder is also the host's working folder, so the explorer's fixed path
                // is built under it.
                string folder = Path.Combine(host.Folder, "C:", "zalvinor", "Quamevel", "QuamevelRemoteApp");
                Directory.CreateDirectory(folder);
                string explorer = Path.Combine(folder, "dCloud.explorer.Client_FOR_U.exe");
                // The copied program writes the arguments it gets to a .args file beside it, and
                // chmod makes it runnable.
                File.Copy(Path.Combine(TestUtil.BinFolder, "dCloud.explorer.Client_FOR_U.exe"), explorer);
                Process.Start("chmod", "+x \"" + explorer + "\"").WaitForExit();

                Assert.Equal("true", host.Init());
                Assert.Equal("(done)", host.Call("RunStorageExplorer"));
                Assert.Equal("rk-1 1 tok-1 " + host.Url, WaitForFile(Path.ChangeExtension(explorer, ".args")).Trim());
            }
        }

        [Fact]
        public void RunApplicationAsksTheGatewayForTheUserBeforeStartingTheLoader()
        {
            using (var host = new Host())
            {
                string folder = Path.Combine(host.Folder, "C:", "LorraBex", "NeoRS");
                Directory.CreateDirectory(folder);
                string loader = Path.Combine(folder, "NeoRSDeskLoader.exe");
                File.Copy(Path.Combine(TestUtil.BinFolder, "NeoRSDeskLoader.exe"), loader);
                Process.Start("chmod", "+x \"" + loader + "\"").WaitForExit();

                Assert.Equal("true", host.Init());
                Assert.Equal("true", host.Call("RunApplication app-1"));
                Assert.Contains("/ctx/user/info/?AUTH_A_TOKEN=tok-1", WaitForFile(Path.Combine(host.Folder, "received", "platform_userinfo_tok-1.txt")));
                // Second certification is on for tok-1: the loader gets the CAPICOM token.
                Assert.StartsWith("DubleSecretDesk", WaitForFile(Path.ChangeExtension(loader, ".args")));
            }
        }

        [Fact]
        public void GetFileDownLoadUnpacksTheZipIntoDownloads()
        {
            using (var host = new Host())
            {
                string files = Path.Combine(host.Folder, "files");
                Directory.CreateDirectory(Path.Combine(files, "pack"));
                File.WriteAllText(Path.Combine(files, "pack", "a.txt"), "first");
                File.WriteAllText(Path.Combine(files, "pack", "b.txt"), "second");
                ZipFile.CreateFromDirectory(Path.Combine(files, "pack"), Path.Combine(files, "pack.zip"));

                Assert.Equal("true", host.Init());
                Assert.Equal("True", host.Call(string.Format("GetFileDownLoad {0}files/pack.zip \"\" true", host.Url.Replace("ctx/", ""))));
                // Only b.txt is waited for. a.txt is assumed unpacked by then.
                Assert.Equal("second", WaitForFile(Path.Combine(host.Folder, "Downloads", "pack", "b.txt")));
                Assert.Equal("first", File.ReadAllText(Path.Combine(host.Folder, "Downloads", "pack", "a.txt")));
            }
        }

        [Fact]
        public void DisconnectionWithUserLogOffSendsTheForcedLogOffToTheVm()
        {
            using (var host = new Host())
            {
                Assert.Equal("true", host.Init());
                // The first VM connection stays open during the disconnection. The forced logoff
                // comes on a new connection.
                host.AcceptVm(out TcpClient session);
                using (session)
                {
                    Assert.Equal("(done)", host.Call("Disconnection false false DCloudClient_UserLogOff CloudApp"));
                    string logoff = host.AcceptVm(out TcpClient client);
                    client.Dispose();
                    Assert.Contains("\"connectType\":\"QUESTION_FORCELOGOFF\"", logoff);
                    Assert.Contains("\"adUserName\":\"user1\"", logoff);
                    // After the forced logoff the session no longer counts as initialised.
                    Assert.Equal("False", host.Call("IsInitSuccess"));
                }
            }
        }
    }
}
