using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;
using Zalvinor.Quamevel.Control;
using Zalvinor.Quamevel.Library;

namespace Tests
{
    /// <summary>006's VDI desktop (RunVDI, Form_VDI and its toolbar) against the gateway/VM stand-in.</summary>
    public class VdiTests
    {
        public VdiTests(ITestOutputHelper output) => HostProcess.TestOutput = output;

        const string User = "test-vdi";

        /// <summary>CloudAppTests' platform with a second portal session (this process's) for the same AD accounts.</summary>
        static readonly string Platform = CloudAppTests.Platform.Replace(@"""sessions"": {",
            @"""sessions"": { ""tok-vdi"": { ""randomKey"": ""rk-1"", ""companyNo"": ""1000"", ""employeeNo"": ""42"", ""userID"": """ + User + @""", ""account"": ""u"" },");

        /// <summary>The stand-ins and host of CloudAppTests.Session, and DCloudCore in this process with the session a portal Init leaves.</summary>
        sealed class Desktop : IDisposable
        {
            public readonly CloudAppTests.Session Session;
            public readonly DCloudCore Core = new DCloudCore();

            public Desktop(string vm = CloudAppTests.Vm, string platform = null)
            {
                Session = new CloudAppTests.Session(vm, platform ?? Platform);
                ConnectionInfo.Close();
                Set("connectionInfo", ConnectionInfo.Instance("rk-1", "1", "tok-vdi", Session.Url, User, "N", "1000", "42", "hash-1"));
                Set("dcloudHelper", new DCloudHelper());
            }

            static void Set(string field, object value) =>
                typeof(DCloudCore).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

            /// <summary>The open VDI form, or null.</summary>
            public Form Form
            {
                get
                {
                    object starter = TestUtil.Get<object>(typeof(DCloudCore), "vdiStarter");
                    return starter == null ? null : TestUtil.Get<Form>(starter, "form_VDI");
                }
            }

            /// <summary>Runs the action on the VDI form's thread.</summary>
            public T OnForm<T>(Func<Form, T> action)
            {
                Form form = Form;
                return (T)form.Invoke(new Func<T>(() => action(form)));
            }

            public void Dispose()
            {
                if (Form != null) OnForm(f => { f.Close(); return 0; });
                Session.Until(() => Form == null, "VDI form closed");
                Set("dcloudHelper", null);
                Set("connectionInfo", null);
                Session.Dispose();
                ControlCoreTests.CleanLogs(User);
            }
        }

        [Fact]
        public void RunVdiOpensTheDesktopOnceAndASecondLoginReplacesIt()
        {
            using (var desktop = new Desktop())
            {
                var session = desktop.Session;
                session.Init();
                // Mono's X11 driver can crash when the CloudApp's tray balloon is torn down on its timer thread (5 s after
                // the start) while the VDI form's thread makes its windows: let the balloon go first.
                session.Log("BalloonTip CallBack");
                System.Threading.Thread.Sleep(500);
                Assert.Equal("true", session.Call("RunVDI 127.0.0.1"));
                Assert.NotNull(session.Gateway.WaitFor("handshake AP of vdi1 done"));
                Assert.NotNull(session.Gateway.WaitFor("RDP login of DOM\\vdi1"));
                session.Log("VDI 로그인 완료");
                // One VDI at a time: the host's second call is refused with an empty answer.
                Assert.Equal("", session.Call("RunVDI 127.0.0.1"));

                // This process logs the same account in: the user check answers "True", the VM replaces the host's session,
                // whose form closes on the RDP disconnect, so the host may run VDI again.
                Assert.Equal("true", desktop.Core.RunVDI("127.0.0.1"));
                Assert.NotNull(session.Gateway.WaitFor("VM ends the session of DOM\\vdi1, reason 5"));
                session.Log("VDI RDP 종료 : 3");
                session.Until(() => session.Count("RDP login of DOM\\vdi1") == 2, "second login");
                bool again = false;
                session.Until(() => again || (again = session.Call("RunVDI 127.0.0.1") == "true"), "host's VDI form closed");

                // The forced log-off ends the host's VDI form with the session: after the next Init, VDI runs again.
                Assert.Equal("(done)", session.Call("Disconnection false false DCloudClient_UserLogOff CloudApp"));
                session.Until(() => session.Output.Contains("DisconnectionEvent"), "session ended");
                session.Init();
                session.Log("BalloonTip CallBack", 2);
                Assert.Equal("true", session.Call("RunVDI 127.0.0.1"));
            }
        }

        [Fact]
        public void ToolbarActsOnTheSession()
        {
            using (var desktop = new Desktop())
            {
                Assert.Equal("true", desktop.Core.RunVDI("127.0.0.1"));
                Assert.NotNull(desktop.Session.Gateway.WaitFor("RDP login of DOM\\vdi1"));
                desktop.Session.Until(() => desktop.Form?.IsHandleCreated == true, "VDI form shown");
                // The form takes its screen's working area, the desktop size it asks for; the VM's security setting of
                // platform.json (clipboard Y, printer Y, drive N) reaches the RDP control.
                var rdp = desktop.OnForm(f => (AxMSTSCLib.AxMsRdpClientBase)TestUtil.Get<Control>(f, "rdpClient"));
                Rectangle area = desktop.OnForm(f => Screen.FromControl(f).WorkingArea);
                Assert.Equal(area, desktop.OnForm(f => f.Bounds));
                Assert.Equal(area.Size, new Size(rdp.DesktopWidth, rdp.DesktopHeight));
                var settings = rdp.AdvancedSettings9;
                Assert.True(settings.RedirectClipboard && settings.RedirectPrinters && !settings.RedirectDrives);

                Form_VDIToolbar toolbar = desktop.OnForm(f => TestUtil.Get<Form_VDIToolbar>(f, "form_VDIToolbar"));
                Func<string, object> click = name => desktop.OnForm(f =>
                {
                    object item = TestUtil.Get<object>(toolbar, name);
                    (item as ToolStripItem)?.PerformClick();
                    (item as DCloudImageButton)?.PerformClick();
                    return item;
                });

                click("toolStripMenuItem_CtrlAltDel");
                Assert.NotNull(desktop.Session.Gateway.WaitFor("keys to DOM\\vdi1: 1d+ 38+ 53+ 53- 38- 1d-"));

                var small = new Rectangle(10, 10, 300, 200);
                desktop.OnForm(f => f.Bounds = small);
                click("ToolStripMenuItem_CurrentMonitor");
                Assert.Equal(desktop.OnForm(f => Screen.FromControl(f).Bounds), desktop.OnForm(f => f.Bounds));
                Assert.Equal(FormBorderStyle.None, desktop.OnForm(f => f.FormBorderStyle));
                desktop.OnForm(f => f.Bounds = small);
                click("ToolStripMenuItem_AllMonitor");
                Assert.Equal(SystemInformation.VirtualScreen, desktop.OnForm(f => f.Bounds));

                string info = desktop.OnForm(f => TestUtil.CloseMessageBox(() => click("toolStripMenuItem_Info")));
                Assert.Contains("127.0.0.1", info);
                Assert.Contains("DOM\\vdi1", info);

                // Minimise and maximise are asks to the window manager, which Xvfb lacks: Mono's form keeps the state asked for
                // (window_state) until WindowState reads the window's, which stays normal.
                Func<FormWindowState> asked = () => desktop.OnForm(f => TestUtil.Get<FormWindowState>(f, "window_state"));
                click("imageButton_Minimized");
                Assert.Equal(FormWindowState.Minimized, asked());
                click("imageButton_Maximized");
                Assert.Equal(FormWindowState.Maximized, asked());
                desktop.OnForm(f => f.WindowState = FormWindowState.Normal);
                desktop.OnForm(f => TestUtil.Call(TestUtil.Get<Label>(toolbar, "label_Title"), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
                Assert.Equal(FormWindowState.Maximized, asked());

                // The mouse leaves the toolbar: it fades, each step on its own thread (the timer's thread did them), and
                // comes back when the mouse enters.
                bool offThread = false;
                toolbar.Invalidated += (s, e) => offThread |= toolbar.InvokeRequired;
                desktop.OnForm(f => TestUtil.Call(toolbar, "Form_VDIToolbar_MouseLeave", toolbar, EventArgs.Empty));
                desktop.Session.Until(() => desktop.OnForm(f => toolbar.Opacity) < 0.5, "toolbar faded");
                desktop.OnForm(f => TestUtil.Call(toolbar, "Form_VDIToolbar_MouseEnter", toolbar, EventArgs.Empty));
                Assert.False(offThread);
                Assert.Equal(1.0, desktop.OnForm(f => toolbar.Opacity));
            }
        }

        [Fact]
        public void ToolbarCloseEndsTheSessionAndRunVdiOpensAgain()
        {
            // The VDI VM behind the gateway (UseGateway 1): the handshake names the VM and the gateway relays to it.
            using (var desktop = new Desktop(platform: CloudAppTests.ThroughGateway(Platform, "VDI")))
            {
                Assert.Equal("true", desktop.Core.RunVDI("127.0.0.1"));
                Assert.NotNull(desktop.Session.Gateway.WaitFor("gateway relays to 127.0.0.1:"));
                Assert.NotNull(desktop.Session.Gateway.WaitFor("RDP login of DOM\\vdi1"));
                desktop.Session.Until(() => desktop.Form?.IsHandleCreated == true, "VDI form shown");
                desktop.OnForm(f => { TestUtil.Get<DCloudImageButton>(TestUtil.Get<Form>(f, "form_VDIToolbar"), "imageButton_Close").PerformClick(); return 0; });
                Assert.NotNull(desktop.Session.Gateway.WaitFor("RDP session of DOM\\vdi1 ended"));
                desktop.Session.Until(() => desktop.Form == null, "VDI form closed");

                Assert.Equal("true", desktop.Core.RunVDI("127.0.0.1"));
                desktop.Session.Until(() => desktop.Session.Count("RDP login of DOM\\vdi1") == 2, "second login");
            }
        }

        [Fact]
        public void RefusedOrUnreachableVmWarnsAndCloses()
        {
            // The VM refuses the handshake (close code 1000), then no gateway or VM listens (-3): each time the E038
            // warning shows and the form closes.
            using (var desktop = new Desktop(@"{ ""refuse"": [ ""vdi1"" ] }"))
            {
                Assert.Equal("true", desktop.Core.RunVDI("127.0.0.1"));
                Assert.NotNull(desktop.Session.Gateway.WaitFor("handshake refused: E005"));
                Assert.Equal("E038", ControlCoreTests.ClosePopup("form_Warning"));
                desktop.Session.Until(() => desktop.Form == null, "VDI form closed");

                desktop.Session.Gateway.Stop();
                Assert.Equal("true", desktop.Core.RunVDI("127.0.0.1"));
                Assert.Equal("E038", ControlCoreTests.ClosePopup("form_Warning"));
                desktop.Session.Until(() => desktop.Form == null, "VDI form closed");
            }
        }
    }
}
