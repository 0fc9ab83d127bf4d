using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    /// <summary>006's past-data (PreData) session from the host example, against the stand-in platform, gateway and VM.</summary>
    public class PreDataTests
    {
        /// <summary>
        /// Sends the host process's output to this test's output.
        /// </summary>
        public PreDataTests(ITestOutputHelper output) => HostProcess.TestOutput = output;

        // The VM answers PreData's run request (INIT naming appID 100) with PRE_SMARTA_RUN_OK.
        const string Vm = "{ \"programs\": { \"100\": \"PROCESS_COMPLETE\" } }";

        static string InitPreData(CloudAppTests.Session session)
        {
            // Positional arguments. The last five reach INIT as PreDataYear 2023, DefaultGisu 10,
            // PreDataGisu 9, PreDataCcode C01 and PreDataCname CoName.
            return session.Call("InitPreData rk-1 1 tok-1 " + session.Url + " user1 N 1000 42 hash-1 2023 10 9 C01 CoName");
        }

        /// <summary>A session whose SmartA runs on the VM.</summary>
        static CloudAppTests.Session Running(string platform = null)
        {
            var session = new CloudAppTests.Session(Vm, platform ?? CloudAppTests.Platform);
            Assert.Equal("true", InitPreData(session));
            session.Until(() => session.Call("IsPreDataConnected") == "True", "PRE_SMARTA_RUN_OK");
            return session;
        }

        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] static extern int XGetWindowProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr offset, IntPtr length, bool delete,
            IntPtr type, out IntPtr actualType, out int format, out IntPtr items, out IntPtr bytesAfter, out IntPtr data);
        [DllImport("libX11.so.6")] static extern int XFree(IntPtr data);
        [DllImport("libX11.so.6")] static extern IntPtr XSetErrorHandler(XErrorHandler handler);
        [DllImport("libX11.so.6")] static extern int XDisplayHeight(IntPtr display, int screen);
        [DllImport("libX11.so.6")] static extern int XWarpPointer(IntPtr display, IntPtr source, IntPtr destination, int sourceX, int sourceY, uint sourceWidth, uint sourceHeight, int x, int y);
        [DllImport("libX11.so.6")] static extern int XSync(IntPtr display, bool discard);
        delegate int XErrorHandler(IntPtr display, IntPtr error);

        // A window can close between XQueryTree and XGetWindowProperty (BadWindow); Xlib's default handler would end the test process.
        static readonly XErrorHandler ignoreErrors = (display, error) => 0;

        /// <summary>
        /// The handler lives in a static field, so the GC never collects a delegate Xlib still
        /// calls.
        /// </summary>
        static PreDataTests() => XSetErrorHandler(ignoreErrors);

        /// <summary>Puts the display's pointer in its bottom-left corner, where only full-screen forms reach. Mono's X11 driver keeps one
        /// hover timer for all the forms' threads, started and stopped as windows open under the pointer and leave it; two threads doing so
        /// at once end a form's message loop ("Collection was modified" in XplatUIX11.NextTimeout). Xvfb starts with it in the middle, and
        /// puts it back there when its last client leaves, so this connection stays open.</summary>
        internal static void PointerToCorner()
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            // The warp is absolute to the root window of screen 0. On a 768-line display, for
            // example, y is 767, the last row.
            XWarpPointer(display, IntPtr.Zero, XDefaultRootWindow(display), 0, 0, 0, 0, 0, XDisplayHeight(display, 0) - 1);
            // Waits until the server has moved the pointer, before any form opens.
            XSync(display, false);
        }

        /// <summary>How many windows of the display (the host's too) bear the name; the popups' titles and texts are window names (_NET_WM_NAME).</summary>
        internal static int Windows(string name)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            // This connection is closed, unlike PointerToCorner's.
            try { return Windows(display, XDefaultRootWindow(display), XInternAtom(display, "_NET_WM_NAME", false), name); }
            finally { XCloseDisplay(display); }
        }

        static int Windows(IntPtr display, IntPtr window, IntPtr property, string name)
        {
            int found = 0;
            // length is in 32-bit units, so names up to 4096 bytes are read whole. Type 0 accepts
            // any type, and data is null when the window has no name.
            if (XGetWindowProperty(display, window, property, IntPtr.Zero, (IntPtr)1024, false, IntPtr.Zero, out _, out _, out IntPtr items, out _, out IntPtr data) == 0
                && data != IntPtr.Zero)
            {
                byte[] text = new byte[(int)items];
                Marshal.Copy(data, text, 0, text.Length);
                // Whole-name match only; a name merely containing the text does not count.
                if (Encoding.UTF8.GetString(text) == name) found++;
                // Buffers Xlib returns must be freed with XFree.
                XFree(data);
            }
            if (XQueryTree(display, window, out _, out _, out IntPtr children, out int count) != 0 && children != IntPtr.Zero)
            {
                // Window ids are pointer-sized on Linux, hence the IntPtr.Size stride.
                for (int i = 0; i < count; i++) found += Windows(display, Marshal.ReadIntPtr(children, i * IntPtr.Size), property, name);
                XFree(children);
            }
            return found;
        }

        static void Popup(CloudAppTests.Session session, string name, int before)
        {
            // Compared with the count taken before, so a same-named window left by an earlier
            // session does not count.
            session.Until(() => Windows(name) > before, "popup " + name);
        }

        [Fact]
        public void InitPreDataRunsSmartAWithThePastDataFields()
        {
            using (var session = Running())
            {
                Assert.NotNull(session.Gateway.WaitFor("handshake AP of old1 done, seqNum 2"));
                string init = session.Gateway.WaitFor("DZ DOM\\old1 INIT");
                foreach (string field in new[] { "\"appID\":\"100\"", "\"adPW\":\"pw-old\"", "\"PreDataYear\":\"2023\"", "\"DefaultGisu\":\"10\"", "\"PreDataGisu\":\"9\"", "\"PreDataCcode\":\"C01\"", "\"PreDataCname\":\"CoName\"" })
                    Assert.Contains(field, init);
                Assert.NotNull(session.Gateway.WaitFor("DZ DOM\\old1 NPKI_INFO"));
                // With the past-data session running, IsInitSuccess stays False and a direct
                // RunPreDataSmartA answers E026.
                Assert.Equal("False", session.Call("IsInitSuccess"));
                Assert.Contains("E026", session.Call("RunPreDataSmartA 2023 10 9 C01 CoName"));
            }
        }

        [Fact]
        public void ASessionHeldByAnotherUserAsksThePortalAndWarns()
        {
            // The platform answers that user 1000's past-data session is held by kim.
            using (var session = new CloudAppTests.Session(Vm, CloudAppTests.Platform.Replace("\"securityInfo\"", "\"exSmartaUsers\": { \"1000\": \"kim\" }, \"securityInfo\"")))
            {
                Assert.Equal("true", InitPreData(session));
                Assert.NotNull(session.Gateway.WaitFor("past-data session of old1 is held by kim"));
                Assert.DoesNotContain("PreDataSecureChannel.GetExSmartAUserStatus", session.Log("GetExSmartAUserStatus 호출완료"));
                // The warning shows the message it is given, a sentence a line.
                Popup(session, "kim 사용자가 접속중입니다.", 0);
                // The warning's second sentence is a window of its own.
                Assert.Equal(1, Windows("접속을 종료한 후 사용할 수 있습니다."));
                session.Until(() => Windows("Form_PreDataMSTSC") == 0, "past-data form closed under the warning");
                Assert.Equal("False", session.Call("IsPreDataConnected"));
                // No RDP login is ever made for a held session.
                Assert.Equal(0, session.Count("RDP login"));
            }
        }

        [Fact]
        public void WebPageAndProgramMessagesStartThemLocally()
        {
            using (var session = Running())
            {
                // Nothing opens URLs here: the start fails and its error names the URL it was given.
                session.Gateway.Command("send OPEN_WEBPAGE {\"msgURL\":\"https://example.invalid/a?x=1&amp;y=2\"}");
                // The &amp; in the message must reach the start as a plain &.
                session.Log("FileName : https://example.invalid/a?x=1&y=2 ");
                // The joined parameter is one argument, a space and all.
                session.Gateway.Command("send CLIENT_EXE_RUN {\"msgPath\":\"/usr/bin/touch\",\"msgParameter\":\"" + session.Folder + "/\",\"msgPrintFile\":\"ran file.txt\"}");
                session.Until(() => File.Exists(Path.Combine(session.Folder, "ran file.txt")), "program run");
            }
        }

        [Fact]
        public void PrintAndDrDesignerMessagesFetchTheirFilesFromThePastDataVm()
        {
            using (var session = Running())
            {
                Directory.CreateDirectory(Path.Combine(session.Folder, "vm", "C", "DRD"));
                File.WriteAllText(Path.Combine(session.Folder, "vm", "C", "DRD", "doc.txt"), "to print");
                File.WriteAllText(Path.Combine(session.Folder, "vm", "C", "DRD", "DRD_VP_UPDATE.txt"), "2026-12-01");
                File.WriteAllText(Path.Combine(session.Folder, "vm", "C", "DRD", "a.drf"), "form a");
                string viewer = Path.Combine(session.Folder, "C:", "DRDesigner", "VirturePrint", "ViewerStarter.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(viewer));
                File.Copy(Path.Combine(TestUtil.BinFolder, "dCloud.explorer.Client_FOR_U.exe"), viewer);
                // The copy is given execute permission so the client can start it; its .args file
                // shows that it ran.
                Process.Start("chmod", "+x \"" + viewer + "\"").WaitForExit();

                session.Gateway.Command(@"send PRINT_SEND {""msgParameter"":""C:\\DRD\\doc.txt""}");
                session.Until(() => File.Exists(Path.Combine(session.Folder, "C:", "print_temp", "doc.txt")), "print file");

                session.Gateway.Command(@"send DRDESIGNER_START {""msgDRdesigner"":[""C:\\DRD"",""2026-12-01"",""a.drf""]}");
                Assert.NotNull(session.Gateway.WaitFor("DZ DOM\\old1 VP_UPDATE_DRDESIGNER"));
                // Half a second for a second answer to arrive, which must not happen.
                Thread.Sleep(500);
                Assert.Equal(1, session.Count("DZ DOM\\old1 VP_UPDATE_DRDESIGNER"));
                Assert.Equal("form a", File.ReadAllText(Path.Combine(Path.GetDirectoryName(viewer), "a.drf")));

                // A DRF request copies a.drf to C:\forms and starts the viewer.
                session.Gateway.Command(@"send FILE_CHANNEL {""fileChannelType"":""DRF"",""fileChannelInfoList"":[{""Type"":""ServerToClient"",""File"":""C:\\DRD\\a.drf"",""Path"":"":\\forms\\a.drf""}]}");
                session.Until(() => File.Exists(Path.ChangeExtension(viewer, ".args")), "viewer started");
                Assert.Equal("form a", File.ReadAllText(Path.Combine(session.Folder, "C:", "forms", "a.drf")));

                // With a request of no files sent at once, the update answers once its files are in (that request replaced the
                // countdown the update waited for).
                session.Gateway.Command(@"send DRDESIGNER_START {""msgDRdesigner"":[""C:\\DRD"",""2026-12-02"",""a.drf""]}");
                session.Gateway.Command(@"send FILE_CHANNEL {""fileChannelType"":""DRF"",""fileChannelInfoList"":[]}");
                session.Until(() => session.Count("DZ DOM\\old1 VP_UPDATE_DRDESIGNER") == 2, "update answered");
                string log = session.Log(@"VirturePrint\a.drf 받기", 2);
                Assert.True(log.LastIndexOf(@"VirturePrint\a.drf 받기") < log.LastIndexOf("drDesigner 업데이트가 완료되었습니다."), "answered before its file was in");
            }
        }

        [Fact]
        public void EachVmErrorShowsItsPopup()
        {
            // A host of its own for each popup: popups open on several threads at once can crash Mono's libgdiplus.
            foreach (string[] error in new[] { new[] { "VM_HASHKEY_ERR", "프로그램이 배포되지 않아 실행할 수 없습니다." },
                new[] { "VM_SET_NONE", "E037" }, new[] { "VM_PRINT_AUTHERR", "관리자에 의해 인쇄 사용이 제한되었습니다." },
                new[] { "CLINET_EXE_ERR", "프로그램 실행 중 오류가 발생했습니다." } })
                using (var session = Running())
                {
                    // Counted first, because a same-named popup may still be open from an earlier
                    // session.
                    int before = Windows(error[1]);
                    session.Gateway.Command("send " + error[0]);
                    Popup(session, error[1], before);
                    // An error popup does not end the session.
                    Assert.Equal("True", session.Call("IsPreDataConnected"));
                }
        }

        [Fact]
        public void TheVmEndingTheSessionClosesIt()
        {
            // Each end and its close type; only TIMEOUT also shows E034.
            foreach (string[] end in new[] { new[] { "bye 5", "AnotherPcConnectionDisconnect" }, new[] { "bye 1", "ServerRequestDisconnect" }, new[] { "send TIMEOUT", "SessionExpired" } })
                using (var session = Running())
                {
                    int before = Windows("E034");
                    session.Gateway.Command(end[0]);
                    session.Log("closeType : " + end[1]);
                    Assert.NotNull(session.Gateway.WaitFor("RDP session of DOM\\old1 ended"));
                    Assert.Equal("False", session.Call("IsPreDataConnected"));
                    if (end[0] == "send TIMEOUT") Popup(session, "E034", before);
                    session.Until(() => Windows("Form_PreDataMSTSC") == 0, "past-data form closed");
                }
        }

        [Fact]
        public void LostGatewayRestartsThePastDataSession()
        {
            using (var session = Running())
            {
                session.Gateway.Command("drop");
                // The new handshake has seqNum 3, and SmartA runs a second time.
                Assert.NotNull(session.Gateway.WaitFor("handshake AP of old1 done, seqNum 3"));
                session.Until(() => session.Count("VM runs 100: PROCESS_COMPLETE") == 2, "SmartA run again (-2)");
                session.Log("네트워크 불안정으로 접속이 끊어졌습니다. 재접속 진행합니다.");
            }
        }

        [Fact]
        public void RefusedHandshakeWarnsAndCloses()
        {
            // The VM refuses it (-4), or the client can't build it: the past-data account id lacks its domain part (-3).
            foreach (var refusal in new[] { new[] { "{ \"refuse\": [ \"old1\" ] }", CloudAppTests.Platform }, new[] { Vm, CloudAppTests.Platform.Replace(@"DOM\\old1", "old1") } })
                using (var session = new CloudAppTests.Session(refusal[0], refusal[1]))
                {
                    int before = Windows("E038");
                    Assert.Equal("true", InitPreData(session));
                    // Without a domain part the handshake is never sent, so E005 is awaited only
                    // for the VM's refusal.
                    if (refusal[0] != Vm) Assert.NotNull(session.Gateway.WaitFor("handshake refused: E005"));
                    session.Log("closeType : SecureChannelConnectFailed");
                    Popup(session, "E038", before);
                    session.Until(() => Windows("Form_PreDataMSTSC") == 0, "past-data form closed");
                }
        }

        [Fact]
        public void ThroughAGatewayTheSessionReachesThePastDataVmAndUserLogOffLogsOldDataUserOff()
        {
            using (var session = Running(CloudAppTests.ThroughGateway(CloudAppTests.Platform, "PreData")))
            {
                Assert.NotNull(session.Gateway.WaitFor("gateway relays to 127.0.0.1:"));
                // PreData_UserLogOff forces old1's log-off on user1's behalf and ends the RDP
                // session. A new Init must then run SmartA again.
                Assert.Equal("(done)", session.Call("Disconnection false false PreData_UserLogOff PreDataSmartA"));
                Assert.NotNull(session.Gateway.WaitFor("forced log-off of old1 (user1)"));
                Assert.NotNull(session.Gateway.WaitFor("RDP session of DOM\\old1 ended"));
                session.Until(() => Windows("Form_PreDataMSTSC") == 0, "past-data form closed");
                Assert.Equal("true", InitPreData(session));
                session.Until(() => session.Count("VM runs 100: PROCESS_COMPLETE") == 2, "SmartA run again");
            }
        }
    }
}
