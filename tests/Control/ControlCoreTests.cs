using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalvinor.Quamevel.Control;
using Zalvinor.Quamevel.Library;

namespace Tests
{
    /// <summary>006's session parsing and DCloudCore's close-code table, in this process.</summary>
    public class ControlCoreTests
    {
        const string User = "test-control";

        /// <summary>
        /// ConnectionInfo.Instance hands back the open session unchanged, so it is closed first;
        /// otherwise the new URL would be ignored.
        /// </summary>
        static ConnectionInfo Session(string url)
        {
            ConnectionInfo.Close();
            return ConnectionInfo.Instance("rk-1", "1", "tok-1", url, User, "N", "1000", "42", "hash-1");
        }

        /// <summary>
        /// Only this user's "_*.log" files go, so other users' logs in the shared folder stay.
        /// </summary>
        internal static void CleanLogs(string user = User)
        {
            ConnectionInfo.Close();
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zalvinor", "Quamevel", "SS", "RemoteApp");
            if (Directory.Exists(folder))
                foreach (string log in Directory.GetFiles(folder, user + "_*.log")) File.Delete(log);
        }

        [Fact]
        public void SessionUrlGivesDomainPortSchemeAndClientType()
        {
            try
            {
                // A URL without a scheme is read as http.
                ConnectionInfo info = Session("127.0.0.1:8443/app/x");
                Assert.Equal("http://127.0.0.1:8443/app/x", info.ServerURL);
                Assert.Equal("127.0.0.1", info.ServerDomain);
                Assert.Equal(CLIENT_TYPE.FOR_U, info.ClientType);
                Assert.True(info.IsDCPE_V2);
                Assert.False(info.IsSSL);
                // While a session is open, new arguments are ignored and the same instance comes
                // back.
                Assert.Same(info, ConnectionInfo.Instance("other", "2", "tok-2", "https://ss.example/ctx/", "u2", "N", "1", "2", "h"));

                info = Session("https://SS.example/ctx/");
                Assert.Equal("SS.example", info.ServerDomain);
                Assert.Equal(CLIENT_TYPE.QUAMEVEL_SS, info.ClientType);
                Assert.False(info.IsDCPE_V2);
                Assert.True(info.IsSSL);
                // The https session also sets the static WebServicesUtil.isSSL, which other code
                // reads.
                Assert.True(WebServicesUtil.isSSL);

                Assert.Equal(CLIENT_TYPE.CLOUD_CENTER, Session("http://cloudcenter.example:80/ctx").ClientType);
                // A host alone, with or without a port, has an empty context root.
                Assert.Equal(CLIENT_TYPE.CLOUD_CENTER, Session("cloudcenter.example").ClientType);
                info = Session("cloudcenter.example:8080");
                Assert.Equal("cloudcenter.example", info.ServerDomain);
                Assert.Equal("8080", TestUtil.Get<string>(info, "serverPort"));
                Assert.Equal("", TestUtil.Get<string>(info, "contextRoot"));
            }
            finally
            {
                // This leaves an http session as the last one opened, not the https one above,
                // before CleanLogs closes it.
                Session("http://127.0.0.1/ctx/");
                CleanLogs();
            }
        }

        /// <summary>Presses OK on the popup in the given ExecuteForm field once it shows, and returns its title.</summary>
        internal static string ClosePopup(string field)
        {
            Form popup = null;
            // Polls for up to 100 × 100 ms = 10 s.
            for (int i = 0; i < 100; i++)
            {
                popup = TestUtil.Get<Form>(typeof(ExecuteForm), field);
                if (popup != null && popup.IsHandleCreated && popup.Visible) break;
                Thread.Sleep(100);
            }
            Assert.True(popup != null && popup.IsHandleCreated, field + " not shown");
            string title = popup.Text;
            // The click runs on the popup's own UI thread.
            popup.Invoke(new Action(() => TestUtil.Call(popup, "dCloudImagePanel_Ok_Click", popup, EventArgs.Empty)));
            // Mono's X11 driver can deadlock when another thread makes a window while this popup's thread still tears its
            // own down: wait until it has.
            for (int i = 0; i < 100 && (popup.IsHandleCreated || Application.OpenForms.Count > 0); i++) Thread.Sleep(100);
            Thread.Sleep(300);
            return title;
        }

        [Fact]
        public void CloseEventActsOnTheCodeTheFormGave()
        {
            var core = new DCloudCore();
            FieldInfo coreSession = typeof(DCloudCore).GetField("connectionInfo", BindingFlags.NonPublic | BindingFlags.Static);
            Func<int, ConnectionInfo> close = code =>
            {
                // Each code gets a fresh session, because the codes that close it leave Instance()
                // null.
                coreSession.SetValue(null, Session("http://127.0.0.1:9/ctx/"));
                TestUtil.Call(core, "Form_CloudApp_DisconnectionEvent", code);
                core.Form_CloseEvent("CloudApp");
                return ConnectionInfo.Instance();
            };
            try
            {
                // Code 0 keeps the session. 1008 drops it without a popup. 1000, 1006 and 1011
                // each raise a popup, which has to be closed before the next call.
                Assert.NotNull(close(0));
                Assert.Null(close(1008));

                Assert.Null(close(1000));
                Assert.Equal("E038", ClosePopup("form_Warning"));
                Assert.Null(close(1006));
                ClosePopup("form_Info");
                Assert.Null(close(1011));
                Assert.Equal("", ClosePopup("form_Warning"));
            }
            finally
            {
                // Resets the static code and session so later tests start from none.
                TestUtil.Call(core, "Form_CloudApp_DisconnectionEvent", 0);
                coreSession.SetValue(null, null);
                CleanLogs();
            }
        }
    }
}
