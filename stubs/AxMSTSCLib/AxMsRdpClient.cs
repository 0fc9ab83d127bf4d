// Stand-in for the AxMSTSCLib wrappers of the Windows Remote Desktop ActiveX control (mstscax.dll):
// a managed control with the members and events the 006 forms use. Connect dials Server:RDPPort over
// TCP and speaks a line protocol (one UTF-8 line per message: "LOGIN user password program",
// "CHAN name data" both ways, "KEYS codes", "LOGIN_OK", "BYE code"); events are raised on the control's thread.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }

    public class IMsTscAxEvents_OnChannelReceivedDataEvent
    {
        public string chanName;
        public string data;

        public IMsTscAxEvents_OnChannelReceivedDataEvent(string chanName, string data)
        {
            this.chanName = chanName;
            this.data = data;
        }
    }

    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);

    public delegate void IMsTscAxEvents_OnChannelReceivedDataEventHandler(object sender, IMsTscAxEvents_OnChannelReceivedDataEvent e);

    public class AxMsRdpClientBase : Control, IMsRdpClientNonScriptable7
    {
        private readonly IMsRdpClientAdvancedSettings advancedSettings = new IMsRdpClientAdvancedSettings();
        private TcpClient client;
        private StreamWriter writer;
        private readonly object sendLock = new object();

        public event EventHandler OnConnected;
        public event EventHandler OnLoginComplete;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        public event IMsTscAxEvents_OnChannelReceivedDataEventHandler OnChannelReceivedData;

        public AxHost.State OcxState { get; set; }
        public string Server { get; set; }
        public string UserName { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public int ColorDepth { get; set; }
        public bool FullScreen { get; set; }
        public string ChannelNames { get; private set; } = string.Empty;
        public short Connected { get; private set; }
        public ExtendedDisconnectReasonCode ExtendedDisconnectReason { get; private set; }

        public IMsRdpClientAdvancedSettings AdvancedSettings6 => advancedSettings;
        public IMsRdpClientAdvancedSettings AdvancedSettings7 => advancedSettings;
        public IMsRdpClientAdvancedSettings AdvancedSettings8 => advancedSettings;
        public IMsRdpClientAdvancedSettings AdvancedSettings9 => advancedSettings;
        public IMsRdpClientSecuredSettings SecuredSettings2 { get; } = new IMsRdpClientSecuredSettings();
        public IMsRdpClientShell MsRdpClientShell { get; } = new IMsRdpClientShell();
        public ITSRemoteProgram RemoteProgram { get; } = new ITSRemoteProgram();

        public bool UseMultimon { get; set; }
        public bool DisableConnectionBar { get; set; }
        public bool RedirectDynamicDevices { get; set; }
        public bool RedirectDynamicDrives { get; set; }

        public AxMsRdpClientBase()
        {
            RemoteProgram.OnStart = p => Send("START " + p.StartedProgram + (string.IsNullOrEmpty(p.StartedArguments) ? "" : " " + p.StartedArguments));
        }

        public object GetOcx()
        {
            // This returns the control itself, so casting to IMsRdpClientNonScriptable works on
            // this class. The real control returns its underlying ActiveX object.
            return this;
        }

        /// <summary>
        /// The body is empty here. The real control uses this call to tell the session a device was
        /// added or removed, so redirected devices never change in this stub.
        /// </summary>
        public void NotifyRedirectDeviceChange(uint wParam, int lParam)
        {
        }

        /// <summary>Key strokes to the session as one line: "KEYS" and each scan code in hex, "+" pressed, "-" released.</summary>
        public unsafe void SendKeys(int numKeys, ref bool pbArrayKeyUp, ref int plKeyData)
        {
            var keys = new StringBuilder("KEYS");
            fixed (bool* up = &pbArrayKeyUp)
            fixed (int* data = &plKeyData)
                for (int i = 0; i < numKeys; i++) keys.AppendFormat(" {0:x2}{1}", data[i], up[i] ? "-" : "+");
            Send(keys.ToString());
        }

        public void CreateVirtualChannels(string newVal)
        {
            ChannelNames = newVal;
        }

        /// <summary>Dials Server:RDPPort, logs in and then reads the server's lines until it closes.</summary>
        public void Connect()
        {
            string server = Server;
            int port = advancedSettings.RDPPort;
            Connected = 2;
            ExtendedDisconnectReason = ExtendedDisconnectReasonCode.exDiscReasonNoInfo;
            new Thread(() =>
            {
                int reason = 2;
                try
                {
                    client = new TcpClient();
                    client.Connect(server, port);
                    var stream = client.GetStream();
                    writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    Connected = 1;
                    Raise(() => OnConnected?.Invoke(this, EventArgs.Empty));
                    Send(string.Format("LOGIN {0} {1} {2}", UserName, advancedSettings.ClearTextPassword, RemoteProgram.RemoteProgramMode ? "remoteapp" : "desktop"));
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line == "LOGIN_OK")
                        {
                            Raise(() => OnLoginComplete?.Invoke(this, EventArgs.Empty));
                        }
                        else if (line.StartsWith("CHAN "))
                        {
                            string[] parts = line.Split(new[] { ' ' }, 3);
                            var e = new IMsTscAxEvents_OnChannelReceivedDataEvent(parts[1], parts.Length > 2 ? parts[2] : string.Empty);
                            Raise(() => OnChannelReceivedData?.Invoke(this, e));
                        }
                        else if (line.StartsWith("BYE "))
                        {
                            string[] parts = line.Split(' ');
                            ExtendedDisconnectReason = (ExtendedDisconnectReasonCode)int.Parse(parts[1]);
                            reason = parts.Length > 2 ? int.Parse(parts[2]) : 3;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // 516: the socket connection could not be made or was lost.
                    reason = Connected == 2 ? 516 : 264;
                }
                Close(reason);
            }) { IsBackground = true, Name = "AxMsRdpClient" }.Start();
        }

        public void Disconnect()
        {
            if (Connected == 0)
            {
                return;
            }
            ExtendedDisconnectReason = ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedDisconnect;
            Send("BYE 1");
            try { client?.Close(); } catch (Exception) { }
        }

        public void SendOnVirtualChannel(string chanName, string chanData)
        {
            if (!Send("CHAN " + chanName + " " + chanData))
            {
                throw new InvalidOperationException("not connected");
            }
        }

        private bool Send(string line)
        {
            lock (sendLock)
            {
                try
                {
                    if (writer == null) return false;
                    writer.WriteLine(line.Replace("\r", "").Replace("\n", ""));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private void Close(int reason)
        {
            lock (sendLock)
            {
                writer = null;
            }
            try { client?.Close(); } catch (Exception) { }
            if (Connected == 0)
            {
                return;
            }
            Connected = 0;
            Raise(() => OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(reason)));
        }

        /// <summary>Runs an event on the control's thread once it has a handle, else on the caller's.</summary>
        private void Raise(Action action)
        {
            try
            {
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(action);
                    return;
                }
            }
            catch (Exception)
            {
            }
            action();
        }
    }

    public class AxMsRdpClient5NotSafeForScripting : AxMsRdpClientBase { }

    public class AxMsRdpClient6NotSafeForScripting : AxMsRdpClientBase { }

    public class AxMsRdpClient7NotSafeForScripting : AxMsRdpClientBase { }

    public class AxMsRdpClient8NotSafeForScripting : AxMsRdpClientBase { }

    public class AxMsRdpClient9NotSafeForScripting : AxMsRdpClientBase { }
}
