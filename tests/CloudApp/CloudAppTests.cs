using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using StandInServer;
using Xunit;
using Xunit.Abstractions;
using Zalvinor.Quamevel.Control;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;

namespace Tests
{
    /// <summary>006's CloudApp session from the host example, against the stand-in platform, gateway and VM.</summary>
    public class CloudAppTests
    {
        public CloudAppTests(ITestOutputHelper output) => HostProcess.TestOutput = output;

        internal const string Platform = @"{
  ""sessions"": { ""tok-1"": { ""randomKey"": ""rk-1"", ""companyNo"": ""1000"", ""employeeNo"": ""42"", ""userID"": ""user1"", ""account"": ""u"" } },
  ""accounts"": { ""u"": { ""id"": ""DOM\\cloud1"", ""password"": ""pw-1"", ""id_PlatformManager"": ""DOM\\pm1"", ""password_PlatformManager"": ""pw-pm"",
    ""id_PreData"": ""DOM\\old1"", ""password_PreData"": ""pw-old"", ""id_VDI"": ""DOM\\vdi1"", ""password_VDI"": ""pw-vdi"" } },
  ""vms"": { ""CloudApp"": { ""IP"": ""127.0.0.1"", ""PORT"": VMPORT, ""UseGateway"": 0 }, ""PlatformManager"": { ""IP"": ""127.0.0.1"", ""PORT"": VMPORT, ""UseGateway"": 0 },
    ""PreData"": { ""IP"": ""127.0.0.1"", ""PORT"": VMPORT, ""UseGateway"": 0 }, ""VDI"": [ { ""IP"": ""127.0.0.1"", ""PORT"": VMPORT, ""UseGateway"": 0 } ] },
  ""securityInfo"": [ { ""ClipSetUp"": ""Y"", ""PrintSetUp"": ""Y"", ""StorageSetUp"": ""N"" }, { ""ClipSetUp"": ""N"", ""PrintSetUp"": ""Y"", ""StorageSetUp"": ""Y"" } ]
}";
        internal const string Vm = @"{ ""programs"": { ""app-1"": ""PROCESS_COMPLETE"", ""app-2"": ""NOT_INSTALL"", ""app-3"": ""UNAUTHORIZED"", ""app-4"": ""PROCESS_FAIL"", ""app-5"": ""NONE"", ""report.xlsx"": ""PROCESS_COMPLETE"" } }";

        /// <summary>The platform with the named session's VM behind the gateway, which listens on the VM's port too.</summary>
        internal static string ThroughGateway(string platform, string vm)
        {
            return Regex.Replace(platform, "(\"" + vm + "\": \\[? ?\\{[^}]*\"UseGateway\": )0", "${1}1")
                .Replace("\"securityInfo\"", "\"gatewayInfo\": [ { \"ip\": \"127.0.0.1\", \"port\": VMPORT } ], \"securityInfo\"");
        }

        /// <summary>The stand-in server with its gateway and VM, and one host process, in a temporary folder that is also the host's home and working folder.</summary>
        internal sealed class Session : IDisposable
        {
            public readonly string Folder = Path.Combine(Path.GetTempPath(), "cloudapp-" + Guid.NewGuid().ToString("N"));
            public readonly Server Server;
            public readonly GatewayServer Gateway;
            public readonly string Url;
            readonly HostProcess host;

            public Session(string vm = Vm, string platform = Platform)
            {
                Directory.CreateDirectory(Folder);
                int vmPort = HostProcess.FreePort(), httpPort = HostProcess.FreePort();
                File.WriteAllText(Path.Combine(Folder, "platform.json"), platform.Replace("VMPORT", vmPort.ToString()));
                File.WriteAllText(Path.Combine(Folder, "vm.json"), vm);
                Server = new Server(httpPort, Folder);
                Server.Start();
                Gateway = new GatewayServer(Folder);
                Gateway.Start();
                Url = string.Format("http://127.0.0.1:{0}/ctx/", httpPort);
                host = new HostProcess(Folder);
            }

            /// <summary>One line to the host; its answer.</summary>
            public string Call(string line) => host.Call(line);

            public string Output => host.Output;

            /// <summary>Init, as the portal page calls it, until the VM has the client's INIT.</summary>
            public string Init()
            {
                int sessions = Count("DZ DOM\\cloud1 INIT");
                string answer = Call("Init rk-1 1 tok-1 " + Url + " user1 N 1000 42 hash-1");
                Until(() => Count("DZ DOM\\cloud1 INIT") > sessions, "INIT from the client");
                return answer;
            }

            public string Run(string appID, string file = "\"\"")
            {
                return Call(string.Format("RunVirtualApplication \"{0}\" QUAMEVEL {1} rk-1 1 tok-1 {2} user1 N 1000 42 hash-1", appID, file, Url));
            }

            /// <summary>The VM's notes that contain the text.</summary>
            public int Count(string text)
            {
                var notes = TestUtil.Get<System.Collections.Generic.List<string>>(Gateway, "notes");
                lock (notes) return notes.Count(n => n.Contains(text));
            }

            /// <summary>Waits for the host's log to hold the text, as often as given; returns the log.</summary>
            public string Log(string text, int times = 1)
            {
                string log = "";
                Until(() =>
                {
                    string folder = Path.Combine(Folder, "Zalvinor", "Quamevel", "SS", "RemoteApp");
                    log = Directory.Exists(folder) ? string.Concat(Directory.GetFiles(folder, "user1_*.log").Select(f => Read(f))) : "";
                    return Regex.Matches(log, Regex.Escape(text)).Count >= times;
                }, "log: " + text);
                return log;
            }

            internal static string Read(string path)
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream)) return reader.ReadToEnd();
            }

            /// <summary>Lets the host's wait popup, closed as the session came up, end its thread: Mono ignores a form's Close while
            /// another thread's modal dialog is the active form, so a session ended at once would not close.</summary>
            public void Settle() => Thread.Sleep(1000);

            public void Until(Func<bool> condition, string what)
            {
                for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(100);
                Assert.True(condition(), what);
            }

            public void Dispose()
            {
                host.Dispose();
                Gateway.Stop();
                Server.Stop();
                try { Directory.Delete(Folder, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void InitBringsTheSessionUpAndSendsInitAndPrinters()
        {
            using (var session = new Session())
            {
                Assert.Equal("true", session.Init());
                Assert.NotNull(session.Gateway.WaitFor("handshake AP of cloud1 done, seqNum 2"));
                Assert.Contains("\"adPW\":\"pw-1\"", session.Gateway.WaitFor("DZ DOM\\cloud1 INIT"));
                Assert.Contains("[Common]", session.Gateway.WaitFor("DZ DOM\\cloud1 PRINTER_INFO"));
                Assert.NotNull(session.Gateway.WaitFor("DZ DOM\\cloud1 NPKI_INFO"));
                session.Until(() => session.Call("IsInitSuccess") == "True", "IsInitSuccess");
            }
        }

        [Fact]
        public void RunVirtualApplicationRunsTheAppAndTheFileOnTheVm()
        {
            using (var session = new Session())
            {
                session.Init();
                Assert.Equal("true", session.Run("app-1"));
                Assert.NotNull(session.Gateway.WaitFor("VM runs app-1: PROCESS_COMPLETE"));
                Assert.Equal("true", session.Run("", @"C:\docs\report.xlsx"));
                Assert.NotNull(session.Gateway.WaitFor("VM runs report.xlsx: PROCESS_COMPLETE"));
                session.Log("App 실행을 완료했습니다.", 2);
            }
        }

        [Fact]
        public void EachRefusalStopsTheWait()
        {
            // A host of its own for each refusal: popups open on several threads at once can crash Mono's libgdiplus.
            foreach (string[] refusal in new[] { new[] { "app-2", "NOT_INSTALL" }, new[] { "app-3", "UNAUTHORIZED" }, new[] { "app-4", "PROCESS_FAIL" } })
                using (var session = new Session())
                {
                    session.Init();
                    session.Run(refusal[0]);
                    session.Log("VCDictionary에서 제거");
                    Assert.Equal(1, session.Count("VM runs " + refusal[0] + ": " + refusal[1]));
                    Assert.Equal("True", session.Call("IsInitSuccess"));
                }
        }

        [Fact]
        public void NoAnswerInTimeGives1014()
        {
            using (var session = new Session())
            {
                session.Init();
                // Runs answered just before: an info over the wait popup (left open), and one whose timer ends while
                // app-5 waits.
                session.Run("app-3");
                session.Run("app-1");
                session.Log("App 실행을 완료했습니다.");
                session.Run("app-5");
                Assert.Contains("vcGuid", session.Log("Form_CloudApp 실행명령 전송에 실패하였습니다."));
                session.Log("closeType : VirtualChannelMsgSendFail");
                session.Until(() => session.Count("DZ DOM\\cloud1 INIT") == 2, "reconnected (1014)");
                session.Until(() => session.Count("\"appID\":\"app-5\"") == 2, "run command resent");
            }
        }

        [Fact]
        public void PrintAndFileMessagesMoveTheFilesOverTheFileChannel()
        {
            using (var session = new Session())
            {
                session.Init();
                string vmFolder = Path.Combine(session.Folder, "vm", "C", "DRD");
                Directory.CreateDirectory(vmFolder);
                File.WriteAllText(Path.Combine(vmFolder, "DRD_VP_UPDATE.txt"), "2026-12-01");
                File.WriteAllText(Path.Combine(vmFolder, "a.drf"), "form a");
                File.WriteAllText(Path.Combine(vmFolder, "doc.txt"), "to print");

                session.Gateway.Command(@"send FILECHANNEL_PRINT {""msgParameter"":""C:\\DRD\\doc.txt""}");
                Assert.NotNull(session.Gateway.WaitFor(@"file sent C:\DRD\doc.txt (found), ack 1122"));

                session.Gateway.Command(@"send VP_UPDATE_DRDESIGNER {""msgDRdesigner"":[""C:\\DRD"",""2026-12-01"",""a.drf""]}");
                // With a request of no files sent at once, the update answers once its files are in (that request replaced the
                // countdown the update waited for).
                session.Gateway.Command(@"send FILECHANNEL_TOSERVER {""fileChannelInfoList"":[]}");
                Assert.NotNull(session.Gateway.WaitFor("DZ DOM\\cloud1 VP_UPDATE_DRDESIGNER"));
                string log = session.Log(@"VirturePrint\a.drf 받기");
                Assert.True(log.LastIndexOf(@"VirturePrint\a.drf 받기") < log.LastIndexOf("drDesigner 업데이트가 완료되었습니다."), "answered before its file was in");
                // The VM notes a file as sent once its side of the channel closes, which may come after the client's answer.
                session.Until(() => session.Count(@"file sent C:\DRD\a.drf (found)") * session.Count(@"file sent C:\DRD\DRD_VP_UPDATE.txt (found)") == 1, "both files sent");

                File.WriteAllText(Path.Combine(session.Folder, "up.txt"), "to the VM");
                session.Gateway.Command(@"send FILECHANNEL_TOSERVER {""fileChannelInfoList"":[{""Type"":""ClientToServer"",""File"":""up.txt"",""Path"":""C:\\up\\up.txt""},{""Type"":""ServerToClient"",""File"":""C:\\DRD\\a.drf"",""Path"":""down.txt""}]}");
                Assert.NotNull(session.Gateway.WaitFor(@"file received C:\up\up.txt (9 bytes)"));
                session.Until(() => session.Count("VP_UPDATE_DRDESIGNER") >= 2, "answers");
                Thread.Sleep(500);
                Assert.Equal(2, session.Count("VP_UPDATE_DRDESIGNER"));
                Assert.Equal("to the VM", File.ReadAllText(session.Gateway.VmPath(@"C:\up\up.txt")));
                Assert.Equal("form a", File.ReadAllText(Path.Combine(session.Folder, "down.txt")));
            }
        }

        [Fact]
        public void FileTransferRunsTheProgramAndSessionExpiredEndsTheSession()
        {
            using (var session = new Session())
            {
                session.Init();
                // The joined parameter is one argument, a space and all.
                session.Gateway.Command(@"send FILE_TRANSFER {""msgPath"":""/usr/bin/touch"",""msgParameter"":""" + session.Folder + @"/"",""msgPrintFile"":""ran file.txt""}");
                session.Until(() => File.Exists(Path.Combine(session.Folder, "ran file.txt")), "program run");

                session.Gateway.Command("send SESSION_EXPIRED");
                session.Log("SecureChannel_OnDisconnected : 1009");
                session.Log("closeType : SessionExpired");
                Assert.NotNull(session.Gateway.WaitFor("DZ DOM\\cloud1 DISCONNECTION"));
                Assert.NotNull(session.Gateway.WaitFor("RDP session of DOM\\cloud1 ended"));
            }
        }

        [Fact]
        public void TheVmReplacingOrEndingTheSessionClosesIt()
        {
            using (var session = new Session())
            {
                session.Init();
                session.Settle();
                session.Gateway.Command("bye 5");
                session.Log("closeType : AnotherPcConnectionDisconnect");
                Assert.Equal("False", session.Call("IsInitSuccess"));
                // As a user would, the next Init comes once Disconnection has ended: its end closes the shared ConnectionInfo.
                session.Log("종료 완료");

                session.Init();
                session.Settle();
                session.Gateway.Command("bye 1");
                Assert.Contains("SecureChannel_OnDisconnected : 1007", session.Log("closeType : SessionClose"));
            }
        }

        [Fact]
        public void LostGatewayReconnects()
        {
            using (var session = new Session())
            {
                session.Init();
                // Counted before: the form tests' own popups, run in the test process, keep their windows until it ends.
                int asked = PreDataTests.Windows("과거데이터 조회에 접속 하시겠습니까?");
                session.Gateway.Command("drop");
                // The popup says the client reconnects and asks nothing; it goes with the new login.
                session.Until(() => PreDataTests.Windows("네트워크 연결이 끊어져서 다시 접속중입니다.") == 1, "reconnection popup");
                Assert.Equal(asked, PreDataTests.Windows("과거데이터 조회에 접속 하시겠습니까?"));
                Assert.NotNull(session.Gateway.WaitFor("handshake AP of cloud1 done, seqNum 3"));
                session.Until(() => session.Count("DZ DOM\\cloud1 INIT") == 2, "reconnected (1002)");
                session.Log("재접속 Start");
                session.Until(() => PreDataTests.Windows("네트워크 연결이 끊어져서 다시 접속중입니다.") == 0, "reconnection popup closed");
            }
        }

        [Fact]
        public void RefusedHandshakeClosesWith1000()
        {
            using (var session = new Session("{ \"refuse\": [ \"cloud1\" ] }"))
            {
                Assert.Equal("true", session.Call(string.Format("Init rk-1 1 tok-1 {0} user1 N 1000 42 hash-1", session.Url)));
                Assert.NotNull(session.Gateway.WaitFor("handshake refused: E005"));
                Assert.Contains("SecureChannel_OnDisconnected : 1000", session.Log("closeType : SecureChannelConnectFailed"));
            }
        }

        [Fact]
        public void DisconnectionWithUserLogOffEndsTheSessionAndLogsTheUserOff()
        {
            using (var session = new Session())
            {
                session.Init();
                // With an Init sent at once, as a host's script does: the log-off has ended the session and told the host before
                // Disconnection answers, and the Init builds a session of its own, which stays up.
                Assert.Equal("true", session.Call("Disconnection false false DCloudClient_UserLogOff CloudApp\nInit rk-1 1 tok-1 " + session.Url + " user1 N 1000 42 hash-1"));
                Assert.Contains("DisconnectionEvent: the session has ended\n=> (done)\n", session.Output);
                Assert.NotNull(session.Gateway.WaitFor("DZ DOM\\cloud1 DISCONNECTION"));
                Assert.NotNull(session.Gateway.WaitFor("forced log-off of cloud1 (user1)"));
                Assert.NotNull(session.Gateway.WaitFor("RDP session of DOM\\cloud1 ended"));
                session.Until(() => session.Count("DZ DOM\\cloud1 INIT") == 2, "INIT of the new session");
                session.Until(() => session.Call("IsInitSuccess") == "True", "IsInitSuccess");
            }
        }

        /// <summary>This process's session for the channels, as the CloudApp lookups leave it (the platform's account u), the VM at the port given.</summary>
        static ConnectionInfo InProcess(int vmPort)
        {
            ConnectionInfo.Close();
            ConnectionInfo info = ConnectionInfo.Instance("rk-1", "1", "tok-1", "http://127.0.0.1:9/ctx/", "user1", "N", "1000", "42", "hash-1");
            info.ADInfo.id = "DOM\\cloud1";
            info.ADInfo.password = "pw-1";
            info.AppVmInfo = new Vminfo { IP = "127.0.0.1", PORT = vmPort };
            return info;
        }

        /// <summary>One connection on a port of its own, handed to the action.</summary>
        static int Listen(Action<Socket> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() => { using (Socket socket = listener.AcceptSocket()) { listener.Stop(); try { serve(socket); } catch (Exception) { } } }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void SecureChannelTakesRepliesInPiecesAndItsRelayEndsWithTheDesktopClient()
        {
            string folder = Path.Combine(Path.GetTempPath(), "channel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            int vmPort = HostProcess.FreePort();
            File.WriteAllText(Path.Combine(folder, "platform.json"), Platform.Replace("VMPORT", vmPort.ToString()));
            var gateway = new GatewayServer(folder);
            gateway.Start();
            // Between the client and the gateway, a network that delivers each of the gateway's replies in two pieces.
            int relay = Listen(client =>
            {
                Socket vm = new TcpClient("127.0.0.1", vmPort).Client;
                new Thread(() => { var up = new byte[8192]; for (int n; (n = client.Receive(up)) > 0;) vm.Send(up, n, SocketFlags.None); }) { IsBackground = true }.Start();
                var down = new byte[8192];
                for (int n; (n = vm.Receive(down)) > 0;)
                {
                    client.Send(down, n / 2, SocketFlags.None);
                    Thread.Sleep(200);
                    client.Send(down, n / 2, n - n / 2, SocketFlags.None);
                }
            });
            ConnectionInfo info = InProcess(relay);
            var channel = (DCloudChannel)Activator.CreateInstance(typeof(FileChannel).Assembly.GetType("Zalvinor.Quamevel.Control.SecureChannel"), true);
            try
            {
                var connected = new ManualResetEventSlim();
                int closed = 0;
                channel.OnConnected += sender => connected.Set();
                channel.OnDisconnected += (sender, code) => closed = code;
                channel.OpenChannel();
                Assert.True(connected.Wait(15000), "handshake done; closed with " + closed);
                Assert.NotNull(gateway.WaitFor("handshake AP of cloud1 done, seqNum 2"));

                // The desktop client connects to the relay and leaves: its pump ends (it read nothing for ever, at full CPU).
                new TcpClient("127.0.0.1", info.MSTSCPort).Close();
                string logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zalvinor", "Quamevel", "SS", "RemoteApp");
                Func<bool> ended = () => Directory.GetFiles(logs, "user1_*.log").Any(log => Session.Read(log).Contains("mstsc_Server와 접속 끊김 이벤트 발생"));
                for (int i = 0; i < 50 && !ended(); i++) Thread.Sleep(100);
                Assert.True(ended(), "desktop client's pump ended");
            }
            finally
            {
                channel.CloseChannel(0);
                gateway.Stop();
                ControlCoreTests.CleanLogs("user1");
                try { Directory.Delete(folder, true); } catch (Exception) { }
            }
        }

        [Fact]
        public void FileChannelKeepsNoCutFileAndEndsOnEachError()
        {
            string folder = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The VM takes the handshake and the request, answers with the bytes given and closes.
            Func<FileChannelInfo, byte[], bool> ends = (file, answer) =>
            {
                InProcess(Listen(vm => { Thread.Sleep(500); vm.Receive(new byte[65536]); vm.Send(answer); Thread.Sleep(500); }));
                var ended = new ManualResetEventSlim();
                var channel = new FileChannel(file);
                channel.OnDisconnected += (sender, code) => ended.Set();
                channel.OpenChannel();
                return ended.Wait(10000);
            };
            string cut = Path.Combine(folder, "cut.txt"), busy = Path.Combine(folder, "busy.txt");
            File.WriteAllText(busy, "held");
            try
            {
                // The connection is lost after 10 of the file's 100 bytes: no file is left.
                Assert.True(ends(new FileChannelInfo { Type = "ServerToClient", File = @"C:\a.txt", Path = cut }, new byte[] { 1, 100, 0, 0, 0 }.Concat(new byte[10]).ToArray()));
                Assert.False(File.Exists(cut));
                // The file can't be written (its folder's name is a file's); the file to send is held by another program.
                Assert.True(ends(new FileChannelInfo { Type = "ServerToClient", File = @"C:\a.txt", Path = Path.Combine(busy, "b.txt") }, new byte[] { 1, 5, 0, 0, 0, 1, 2, 3, 4, 5 }), "write error");
                using (new FileStream(busy, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Assert.True(ends(new FileChannelInfo { Type = "ClientToServer", File = busy, Path = @"C:\up\busy.txt" }, new byte[0]), "read error");
            }
            finally
            {
                ControlCoreTests.CleanLogs("user1");
                try { Directory.Delete(folder, true); } catch (Exception) { }
            }
        }
    }
}
