using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Zalvinor.Quamevel.Control;
using Zalvinor.Quamevel.Library.Classes;
using Session = Tests.CloudAppTests.Session;

namespace Tests
{
    /// <summary>006's Platform Manager session from the host example, against the stand-in platform, gateway and VM.</summary>
    public class PlatformManagerTests
    {
        /// <summary>
        /// Sends the host process's output to this test's output.
        /// </summary>
        public PlatformManagerTests(ITestOutputHelper output) => HostProcess.TestOutput = output;

        static string Init(Session session, string appID)
        {
            // Positional arguments; only the URL and the appID vary between calls.
            return session.Call(string.Format("InitPlatformManager rk-1 1 tok-1 {0} user1 N 1000 42 hash-1 {1}", session.Url, appID));
        }

        [Fact]
        public void InitStartsItAndASecondCallLaunchesTheAppOnIt()
        {
            using (var session = new Session())
            {
                Assert.Equal("true", Init(session, "app-1"));
                // A first connection's handshake ends at seqNum 2.
                Assert.NotNull(session.Gateway.WaitFor("handshake PLATFORMMANAGER of pm1 done, seqNum 2"));
                string init = session.Gateway.WaitFor("DZ DOM\\pm1 INIT");
                Assert.Contains("\"appID\":\"app-1\"", init);
                Assert.Contains("\"adPW\":\"pw-pm\"", init);
                session.Until(() => session.Call("IsPlatformManagerConnected") == "True", "IsPlatformManagerConnected");
                // The start of the RemoteApp connection logs the clipboard, drive and printer
                // settings the session got.
                Assert.Contains("클립보드 : N / 드라이브 : Y / 프린터 : Y", session.Log("RemoteApp 연결 시작."));

                // A second Init while connected sends EXCUTE of type platform on the running
                // session, so the VM's run count reaches 2.
                Assert.Equal("true", Init(session, "app-1"));
                Assert.Contains("\"type\":\"platform\"", session.Gateway.WaitFor("DZ DOM\\pm1 EXCUTE"));
                session.Until(() => session.Count("VM runs app-1: PROCESS_COMPLETE") == 2, "launched on the running session");
                session.Log("플랫폼 관리자 실행을 완료했습니다.", 2);

                // A warning left open (the VM fails app-4) does not keep the form as the session ends.
                Init(session, "app-4");
                Assert.NotNull(session.Gateway.WaitFor("VM runs app-4: PROCESS_FAIL"));
                session.Settle();
                session.Gateway.Command("bye 1");
                // bye 1 ends with code 1007 and close type SessionClose.
                Assert.Contains("PlatformManagerSecureChannel_OnDisconnected : 1007", session.Log("closeType : SessionClose"));
                session.Log("종료 완료");
                Assert.Equal("False", session.Call("IsPlatformManagerConnected"));

                // Once ended (the session's ConnectionInfo closed), it starts again.
                Assert.Equal("true", Init(session, "app-1"));
                session.Until(() => session.Call("IsPlatformManagerConnected") == "True", "started again");
            }
        }

        [Fact]
        public void AConnectingPopupClosedAtOnceGoes()
        {
            // As InitPlatformManager closes it when the platform refuses the token (E034): closed before it had a
            // window, the popup stayed.
            ExecuteForm.Run_StatusForm();
            // The static form_Connection field is read by reflection.
            Form popup = TestUtil.Get<Form>(typeof(ExecuteForm), "form_Connection");
            var core = new DCloudCore();
            core.CloseMessageBox();
            // One second lets a popup that was going to stay open get its window first.
            Thread.Sleep(1000);
            bool stayed = popup.Visible;
            // Closed again before the assert so a failure leaves no popup behind.
            core.CloseMessageBox();
            Assert.False(stayed);
        }

        [Fact]
        public void DrivesPluggedInDuringTheSessionFollowTheStoragePolicy()
        {
            // The form in this process, its RDP control dialling a listener that stands for the relay.
            var relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            // Closed first so the Instance call below does not start from an earlier test's info.
            ConnectionInfo.Close();
            ConnectionInfo info = ConnectionInfo.Instance("rk-1", "1", "tok-1", "http://127.0.0.1:9/ctx/", "test-pm", "N", "1000", "42", "hash-1");
            info.ADInfo.id_PlatformManager = "DOM\\pm1";
            // StorageSetUp "N" is what must turn RedirectDynamicDrives off.
            info.PlatformManagerVmSecurityInfo = new Securityinfo { ClipSetUp = "Y", PrintSetUp = "Y", StorageSetUp = "N" };
            info.PlatformManagerPort = ((IPEndPoint)relay.LocalEndpoint).Port;
            var form = new Form_PlatformManager();
            try
            {
                form.Init();
                form.MSTSCStart();
                Assert.False(TestUtil.Get<bool>(TestUtil.Get<object>(form, "ocx"), "RedirectDynamicDrives"));
            }
            finally
            {
                // Stopped in finally so a failed assert does not leave the RDP control dialling
                // the listener.
                form.MSTSCStop();
                relay.Stop();
                ControlCoreTests.CleanLogs("test-pm");
            }
        }

        [Fact]
        public void VmMessagesRunTheProgramFetchTheFilesAndEndTheSession()
        {
            using (var session = new Session())
            {
                Init(session, "app-1");
                session.Until(() => session.Call("IsPlatformManagerConnected") == "True", "IsPlatformManagerConnected");
                // vm/C/DRD under the session folder holds what the VM has at C:\DRD.
                string vmFolder = Path.Combine(session.Folder, "vm", "C", "DRD");
                Directory.CreateDirectory(vmFolder);
                File.WriteAllText(Path.Combine(vmFolder, "DRD_VP_UPDATE.txt"), "2026-12-01");
                File.WriteAllText(Path.Combine(vmFolder, "a.drf"), "form a");
                File.WriteAllText(Path.Combine(vmFolder, "doc.txt"), "to print");

                // The joined parameter is one argument, a space and all.
                session.Gateway.Command(@"send SAVE_FILE_RUN {""msgPath"":""/usr/bin/touch"",""msgParameter"":""" + session.Folder + @"/"",""msgPrintFile"":""ran file.txt""}");
                session.Until(() => File.Exists(Path.Combine(session.Folder, "ran file.txt")), "program run");

                session.Gateway.Command(@"send DFC_FILE_SEND {""msgParameter"":""C:\\DRD\\doc.txt""}");
                // The fetched file lands in print_temp under a folder named "C:" in the session
                // folder.
                session.Until(() => File.Exists(Path.Combine(session.Folder, "C:", "print_temp", "doc.txt")), "print file fetched");

                // The version matches DRD_VP_UPDATE.txt. a.drf must land in
                // C:\DRDesigner\VirturePrint and the answer must carry msgResult true.
                session.Gateway.Command(@"send DRD_UPDATE_VERSION_RES {""msgDRdesigner"":[""C:\\DRD"",""2026-12-01"",""a.drf""]}");
                Assert.Contains("\"msgResult\":\"true\"", session.Gateway.WaitFor("DZ DOM\\pm1 VP_UPDATE_DRDESIGNER"));
                Assert.Equal("form a", File.ReadAllText(Path.Combine(session.Folder, "C:", "DRDesigner", "VirturePrint", "a.drf")));

                // Each Path starts at the colon; as the asserts show, the files land under the C:
                // folder, e.g. C:\pdf\doc.txt.
                session.Gateway.Command(@"send DFC_FILE_SEND_MULTIPLE {""fileChannelType"":""PDF_CONVERT"",""fileChannelInfoList"":[{""Type"":""SERVER_TO_CLIENT"",""File"":""C:\\DRD\\a.drf"",""Path"":"":\\pdf\\a.drf""},{""Type"":""SERVER_TO_CLIENT"",""File"":""C:\\DRD\\doc.txt"",""Path"":"":\\pdf\\doc.txt""}]}");
                session.Log("RDF 인쇄를 시작합니다.", 2);
                Assert.True(File.Exists(Path.Combine(session.Folder, "C:", "pdf", "doc.txt")));
                // A DRDesigner update of two files answers once.
                Assert.Equal(1, session.Count("VP_UPDATE_DRDESIGNER"));
                // With a request of no files sent at once, the update answers once its files are in (that request replaced the
                // countdown the update waited for).
                session.Gateway.Command(@"send DRD_UPDATE_VERSION_RES {""msgDRdesigner"":[""C:\\DRD"",""2026-12-02"",""a.drf""]}");
                session.Gateway.Command(@"send DFC_FILE_SEND_MULTIPLE {""fileChannelType"":""PDF_PRINT"",""fileChannelInfoList"":[]}");
                session.Until(() => session.Count("VP_UPDATE_DRDESIGNER") == 2, "update answered");
                string log = session.Log(@"VirturePrint\a.drf 받기", 2);
                // The update's completion must be logged after its file was received.
                Assert.True(log.LastIndexOf(@"VirturePrint\a.drf 받기") < log.LastIndexOf("drDesigner 업데이트가 완료되었습니다."), "answered before its file was in");

                session.Gateway.Command("send APPVM_SESSION_EXPIRED");
                // APPVM_SESSION_EXPIRED ends with code 1009 and close type SessionExpired, and the
                // RDP session ends too.
                Assert.Contains("PlatformManagerSecureChannel_OnDisconnected : 1009", session.Log("closeType : SessionExpired"));
                Assert.NotNull(session.Gateway.WaitFor("RDP session of DOM\\pm1 ended"));
                Assert.Equal("False", session.Call("IsPlatformManagerConnected"));
            }
        }

        [Fact]
        public void TheGatewayRelaysToThePlatformManagerVmAndARefusedHandshakeCloses1000()
        {
            using (var session = new Session(CloudAppTests.Vm, CloudAppTests.ThroughGateway(CloudAppTests.Platform, "PlatformManager")))
            {
                Init(session, "app-1");
                Assert.NotNull(session.Gateway.WaitFor("gateway relays to 127.0.0.1:"));
                Assert.NotNull(session.Gateway.WaitFor("VM runs app-1: PROCESS_COMPLETE"));
            }
            // The VM refusing pm1 answers E005, and the session closes with 1000 and
            // SecureChannelConnectFailed.
            using (var session = new Session("{ \"refuse\": [ \"pm1\" ] }"))
            {
                Init(session, "app-1");
                Assert.NotNull(session.Gateway.WaitFor("handshake refused: E005"));
                Assert.Contains("PlatformManagerSecureChannel_OnDisconnected : 1000", session.Log("closeType : SecureChannelConnectFailed"));
                Assert.Equal("False", session.Call("IsPlatformManagerConnected"));
            }
        }
    }
}
