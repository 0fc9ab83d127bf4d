/*
 * Runs a hidden form that hosts an RDP RemoteApp session to a port on the loopback address and
 * exchanges JSON messages with a helper program on the server over a virtual channel.
 * ServerConncetion opens a secure channel; its connect callback marshals MSTSCStart onto the UI
 * thread, which configures the ActiveX client chosen by the detected protocol version and
 * connects. RdpClient_OnConnected launches the helper, and ServerMessageHandling dispatches what
 * the helper sends back. Outgoing messages are built in the per-thread sendVirtualChannelData,
 * turned into JSON by SerializeVCData and framed by SendData. File transfers open FileChannel
 * instances counted down per request by a CountdownEvent, after which DCloudPrintFinally runs the
 * follow-up step. RDP disconnects, secure-channel drops and helper close or expiry messages all
 * end in PlatformManagerSecureChannel_OnDisconnected, which closes the form once under
 * closeObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security;
using System.Runtime.InteropServices;
using AxMSTSCLib;
using MSTSCLib;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Concurrent;
using System.Management;
using Zalvinor.Quamevel.Library.Classes;
using Zalvinor.Quamevel.Library;

namespace Zalvinor.Quamevel.Control
{
    /// <summary>
    /// The form itself stays invisible: it owns the RDP ActiveX control, receives WM_DEVICECHANGE
    /// in WndProc and owns the drop targets placed on RemoteApp windows. Only the client field that
    /// matches mstscVer is ever set. Each method that touches the control switches on mstscVer in
    /// the same way, and the default case falls back to the version-6 control.
    /// </summary>
    public class Form_PlatformManager : Form
    {
        /// <summary>
        /// Carries a numeric reason code to subscribers. The codes raised here are literal numbers
        /// (1001, 1014, 1016, -10), Constants values, or the code the secure channel passes to its
        /// disconnect callback.
        /// </summary>
        public delegate void Disconnection(int discReasonCode);

        /// <summary>
        /// Static, so every instance shares it; this class only reads it, copying it into
        /// drag-and-drop messages as the Handle field.
        /// </summary>
        public static string ownerHandle = string.Empty;
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check even when no one
        /// has subscribed.
        /// </summary>
        public event Disconnection DisconnectionEvent = delegate (int e) { };
                
        /// <summary>
        /// Milliseconds (15 s) the watchdog waits after the run command is sent before it reports
        /// code 1014, unless a reply has marked it answered first.
        /// </summary>
        private readonly int VC_SEND_RETURN_VALUE_TIME = 15000;
        /// <summary>
        /// The client always connects to loopback; only connectionInfo.PlatformManagerPort decides
        /// which local listener carries the session.
        /// </summary>
        private const string SERVER_IP = "127.0.0.1";

        /// <summary>
        /// Singleton taken in the constructor; it supplies the credentials, redirection switches,
        /// run-state flags and the logger used throughout.
        /// </summary>
        private ConnectionInfo connectionInfo = null;
        /// <summary>
        /// Replaced on each ServerConncetion and set to null by MSTSCStop; RdpClient_OnDisconnected
        /// dereferences it, so that handler expects a channel to exist while a session is live.
        /// </summary>
        private DCloudChannel platformManagerSecureChannel = null;
        // One a thread: the file-channel threads send while the UI thread does.
        [ThreadStatic]
        private static VirtualChannelData sendVirtualChannelData;
        /// <summary>
        /// Captured in MSTSCStart from the active control; OnDeviceChange fetches its own interface
        /// through GetOcx instead of using this field.
        /// </summary>
        private IMsRdpClientNonScriptable5 ocx = null;
        /// <summary>
        /// Counter for the most recent file-transfer request, sized to that request's file count;
        /// File_Send copies it at call time so an older batch keeps its own counter when a newer
        /// request replaces this field.
        /// </summary>
        private CountdownEvent countEvent = null;
        /// <summary>
        /// Last batch for which an update completion thread was started; File_Send swaps it
        /// atomically so an update batch gets a single waiter.
        /// </summary>
        private CountdownEvent finallyEvent = null;
        /// <summary>
        /// Handle and caption pairs reported by the helper. HANDLE_CAPTION_INFO fills it and
        /// Shell_WindowActivated drains it within that same call, so it uses no lock.
        /// </summary>
        private Queue<RemoteHandleInfo> remoteHandleQueue = new Queue<RemoteHandleInfo>();

        /// <summary>
        /// Watchdog for the run command; null whenever no reply is being waited for.
        /// </summary>
        private System.Timers.Timer vcReceiveTimer = null;
        /// <summary>
        /// Concurrent because Parallel.ForEach bodies enqueue from worker threads. Holds local
        /// paths or command arguments that DCloudPrintFinally takes in FIFO order, one per
        /// completed follow-up.
        /// </summary>
        private ConcurrentQueue<string> fileInfoQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Drive name (for example "E:") of the removable disk currently reported to the remote
        /// side; empty means none is reported.
        /// </summary>
        private string driveLabel = string.Empty;
        /// <summary>
        /// Local windows already given a drop target. Dictionary.Add throws ArgumentException on a
        /// repeated handle, and Shell_WindowActivated catches it silently, so each window is hooked
        /// at most once.
        /// </summary>
        private Dictionary<IntPtr, string> captionByHandle = new Dictionary<IntPtr, string>();
        /// <summary>
        /// Guards the stop-and-null of vcReceiveTimer in the elapsed handler.
        /// </summary>
        private object vcTimerObj = new object();

        /// <summary>
        /// Serializes writes to the virtual channel so frames sent from file-transfer threads and
        /// from the UI thread are not interleaved.
        /// </summary>
        private readonly object vcObject = new object();
        /// <summary>
        /// Makes the check-and-set of closeState atomic, so the close sequence runs once even when
        /// several sources report a disconnect together.
        /// </summary>
        private readonly object closeObject = new object();
        private Type classType = typeof(Form_PlatformManager);
        private string osBit = string.Empty;

        /// <summary>
        /// True once a stop or reconnect has begun. RdpClient_OnDisconnected ignores events while
        /// it is set, and MSTSCStart clears it for each new session.
        /// </summary>
        private bool closeState;

        /// <summary>
        /// Read once when the form is built; it decides which of the three controls below Init
        /// creates and which one every later call uses.
        /// </summary>
        private RDP_PROTOCOL mstscVer = ResourcesUtil.MSTSC_VersionCheck();

        /// <summary>
        /// Used when mstscVer is RDP6_0 or any value the switches do not list; settings go through
        /// AdvancedSettings7.
        /// </summary>
        private AxMSTSCLib.AxMsRdpClient6NotSafeForScripting rdpClient71;
        /// <summary>
        /// Used when mstscVer is RDP7_0; settings go through AdvancedSettings8.
        /// </summary>
        private AxMSTSCLib.AxMsRdpClient7NotSafeForScripting rdpClient80;
        /// <summary>
        /// Used when mstscVer is RDP8_0; settings go through AdvancedSettings9.
        /// </summary>
        private AxMSTSCLib.AxMsRdpClient8NotSafeForScripting rdpClient81;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Removes the OLE drop target registered on a window. Shell_WindowActivated calls it first
        /// because RegisterDragDrop refuses a window that already has a target.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int RevokeDragDrop(IntPtr hwnd);
        /// <summary>
        /// Installs an IOleDropTarget on a window; OLE requires the calling thread to be in a
        /// single-threaded apartment, hence the OleRequired check at the call site.
        /// </summary>
        [DllImport("ole32.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget pDropTarget);
        
        /// <summary>
        /// Used to pick the local window that has just come to the front when the helper reports a
        /// new remote window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);
        [DllImport("user32.dll")]
        private static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// Only reads the shared settings and builds the invisible form; the RDP control does not
        /// exist yet, so Init must run before the secure channel connects and MSTSCStart
        /// dereferences the control.
        /// </summary>
        public Form_PlatformManager()
        {
            closeState = false;
            connectionInfo = ConnectionInfo.Instance();
            GlobalSettingUtil.GlobalTypeWrite(connectionInfo.ServerDomain);
            InitializeComponent();
        }

        /// <summary>
        /// Shadows Form.ShowDialog(IWin32Window): PreShow first stretches the form across the
        /// virtual screen, then the base modal loop blocks until the form closes. An exception from
        /// either step is logged, reported as code 1016 and closes the form.
        /// </summary>
        public void ShowDialog(IWin32Window owner)
        {
            try
            {
                PreShow(owner);
                base.ShowDialog(owner);
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
                DisconnectionEvent(1016);
                this.Close();
            }
        }

        /// <summary>
        /// Replaces any existing secure channel with a new one and opens it; the RDP session starts
        /// later from the channel's OnConnected callback, not here. Handlers are attached before
        /// OpenChannel so a connection that completes at once is not missed. A failure is logged,
        /// reported as code 1001 and closes the form.
        /// </summary>
        public void ServerConncetion()
        {
            try
            {
                if (platformManagerSecureChannel != null)
                {
                    // The old channel is closed with its handlers still attached; RDPReConnection
                    // detaches them before calling here so that close cannot reach the shutdown
                    // path.
                    platformManagerSecureChannel.CloseChannel(0);
                }

                platformManagerSecureChannel = new PlatformManagerSecureChannel();
                platformManagerSecureChannel.OnConnected += PlatformManagerSecureChannel_OnConnected;
                platformManagerSecureChannel.OnDisconnected += PlatformManagerSecureChannel_OnDisconnected;

                platformManagerSecureChannel.OpenChannel();

            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
                DisconnectionEvent(1001);
                this.Close();
            }
        }

        /// <summary>
        /// Creates the one ActiveX control that matches mstscVer at the origin with a 1280x1024
        /// size (MSTSCStart later resizes it to the virtual screen), restores its OCX state from
        /// the form's resources and wires four session events. It runs before the first MSTSCStart
        /// and again in RDPReConnection after RDPDisConnection has cleared the control field.
        /// </summary>
        [STAThread]
        public void Init()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_PlatformManager));
            switch (mstscVer)
            {
                case RDP_PROTOCOL.RDP6_0:
                    this.rdpClient71 = new AxMSTSCLib.AxMsRdpClient6NotSafeForScripting();
                    this.rdpClient71.Enabled = true;
                    this.rdpClient71.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient71.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient71.Name = "rdpClient71";
                    // The resource key is built from this control's name, so the Name set above
                    // and the key in the form's resources must stay in step.
                    this.rdpClient71.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient71.OcxState")));
                    this.rdpClient71.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient71.TabIndex = 0;
                    // All three versions share these handlers, so the handlers find the active
                    // control through mstscVer rather than through sender.
                    this.rdpClient71.OnConnected += new System.EventHandler(this.RdpClient_OnConnected);
                    this.rdpClient71.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(this.RdpClient_OnDisconnected);
                    this.rdpClient71.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(this.RdpClient_OnChannelReceivedData);
                    this.rdpClient71.OnLoginComplete += new System.EventHandler(this.RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient71);
                    break;
                case RDP_PROTOCOL.RDP7_0:
                    this.rdpClient80 = new AxMSTSCLib.AxMsRdpClient7NotSafeForScripting();
                    this.rdpClient80.Enabled = true;
                    this.rdpClient80.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient80.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient80.Name = "rdpClient80";
                    this.rdpClient80.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient80.OcxState")));
                    this.rdpClient80.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient80.TabIndex = 0;
                    this.rdpClient80.OnConnected += new System.EventHandler(this.RdpClient_OnConnected);
                    this.rdpClient80.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(this.RdpClient_OnDisconnected);
                    this.rdpClient80.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(this.RdpClient_OnChannelReceivedData);
                    this.rdpClient80.OnLoginComplete += new System.EventHandler(this.RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient80);
                    break;
                case RDP_PROTOCOL.RDP8_0:
                    this.rdpClient81 = new AxMSTSCLib.AxMsRdpClient8NotSafeForScripting();
                    this.rdpClient81.Enabled = true;
                    this.rdpClient81.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient81.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient81.Name = "rdpClient81";
                    this.rdpClient81.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient81.OcxState")));
                    this.rdpClient81.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient81.TabIndex = 0;
                    this.rdpClient81.OnConnected += new System.EventHandler(this.RdpClient_OnConnected);
                    this.rdpClient81.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(this.RdpClient_OnDisconnected);
                    this.rdpClient81.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(this.RdpClient_OnChannelReceivedData);
                    this.rdpClient81.OnLoginComplete += new System.EventHandler(this.RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient81);
                    break;
                // Any other protocol value uses the version-6 control, the same fallback the other
                // switches take.
                default:
                    this.rdpClient71 = new AxMSTSCLib.AxMsRdpClient6NotSafeForScripting();
                    this.rdpClient71.Enabled = true;
                    this.rdpClient71.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient71.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient71.Name = "rdpClient71";
                    this.rdpClient71.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient71.OcxState")));
                    this.rdpClient71.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient71.TabIndex = 0;
                    this.rdpClient71.OnConnected += new System.EventHandler(this.RdpClient_OnConnected);
                    this.rdpClient71.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(this.RdpClient_OnDisconnected);
                    this.rdpClient71.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(this.RdpClient_OnChannelReceivedData);
                    this.rdpClient71.OnLoginComplete += new System.EventHandler(this.RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient71);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the whole session, because the desktop size and monitor layout are fixed when
        /// MSTSCStart connects.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            RDPReConnection();
        }
        
        /// <summary>
        /// Raised on the channel's thread, so MSTSCStart is marshalled to the UI thread with
        /// Invoke, which blocks until the settings are applied and Connect has been called.
        /// Exceptions are logged and rethrown to the channel.
        /// </summary>
        private void PlatformManagerSecureChannel_OnConnected(object sender)
        {
            connectionInfo.quamevelLog.logger.Info("PlatformManager SecureChannel과 연결되었습니다.");
            connectionInfo.LogSystemSend("PlatformManager SecureChannel과 연결되었습니다.");

            try
            {
                // Waits 500 ms on the channel's thread before any UI work begins.
                Thread.Sleep(500);

                // Reading Handle makes sure a window handle exists, because Control.Invoke throws
                // when none has been created.
                IntPtr h = this.Handle;
                this.Invoke(new MethodInvoker(delegate ()
                {
                    MSTSCStart();
                }));
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
                throw e;
            }
        }

        /// <summary>
        /// Shared shutdown path for a channel drop, an RDP disconnect, a helper close and session
        /// expiry. Under closeObject the first caller sets closeState, stops RDP, raises
        /// DisconnectionEvent with its code and closes the form; later callers only log. Example:
        /// RdpClient_OnDisconnected passes E1006, the channel then reports its own drop, finds
        /// closeState true and does nothing.
        /// </summary>
        private void PlatformManagerSecureChannel_OnDisconnected(object sender, int dis_Code)
        {
            try
            {
                connectionInfo.quamevelLog.logger.Info($"PlatformManagerSecureChannel_OnDisconnected : {dis_Code}");
                connectionInfo.LogSystemSend($"PlatformManagerSecureChannel_OnDisconnected : {dis_Code}");
                lock (closeObject)
                {
                    if (!closeState)
                    {
                        closeState = true;
                        // MSTSCStop runs before the event so subscribers see the RDP session and
                        // secure channel already torn down.
                        MSTSCStop();
                        DisconnectionEvent(dis_Code);

                        this.Close();
                        // Mono ignores Close while a popup's ShowDialog has this form disabled or is the active
                        // dialog (a warning left open): the form's own DialogResult ends its ShowDialog all the same.
                        if (this.IsHandleCreated) this.BeginInvoke((MethodInvoker)(() => this.DialogResult = DialogResult.Cancel));
                    }
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Removes the border and places the form over SystemInformation.VirtualScreen, which spans
        /// every monitor and can start at negative coordinates when a monitor lies left of or above
        /// the primary one. Manual start position keeps ShowDialog from moving it afterwards.
        /// </summary>
        private void PreShow(IWin32Window owner)
        {
            var border = new System.Drawing.Rectangle(this.Location, this.Size);

            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            border = SystemInformation.VirtualScreen;
            this.Location = border.Location;
            this.Size = border.Size;
        }

        /// <summary>
        /// Configures the active control for a RemoteApp connection and calls Connect; each case
        /// sets the same properties through its version's settings interface. It must run on the UI
        /// thread after Init. Clipboard, drive and printer redirection follow the security flags
        /// compared with "Y" ignoring case, so "y" also enables them and any other value disables
        /// them.
        /// </summary>
        public void MSTSCStart()
        {
       
            connectionInfo.quamevelLog.logger.Info($"RemoteApp 연결 시작. 클립보드 : {connectionInfo.PlatformManagerVmSecurityInfo.ClipSetUp} / 드라이브 : {connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp} / 프린터 : {connectionInfo.PlatformManagerVmSecurityInfo.PrintSetUp}");
            connectionInfo.LogSystemSend($"RemoteApp 연결 시작. 클립보드 : {connectionInfo.PlatformManagerVmSecurityInfo.ClipSetUp} / 드라이브 : {connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp} / 프린터 : {connectionInfo.PlatformManagerVmSecurityInfo.PrintSetUp}");
            // Each new session starts as live; without this reset RdpClient_OnDisconnected would
            // ignore its disconnects after an earlier stop or reconnect.
            closeState = false;

            // Convert.ToInt32(true) is 1; several ActiveX properties take an integer flag instead
            // of a bool.
            int trueValue = Convert.ToInt32(true);
    
            switch (mstscVer)
            {
                case RDP_PROTOCOL.RDP6_0:
                    // GetOcx returns the underlying COM object, and the cast reaches
                    // IMsRdpClientNonScriptable5 settings that the generated wrapper does not
                    // expose.
                    ocx = (IMsRdpClientNonScriptable5)rdpClient71.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true; //현재 지원하는 장치 리디멕션없이 통과
                    // Drives plugged in during the session are redirected only when storage is
                    // enabled, matching RedirectDrives below.
                    ocx.RedirectDynamicDrives = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase); //로컬 드라이브 리디렉션

                    this.rdpClient71.Size = SystemInformation.VirtualScreen.Size;
                    // The four lines combine to 0x80 | 0x10 | 0x100 | 0x8 = 0x198.
                    this.rdpClient71.AdvancedSettings7.PerformanceFlags = 0x80;
                    this.rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x10;
                    this.rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x100;
                    this.rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x8;

                    // The control stays hidden: in RemoteApp mode remote windows appear as
                    // separate local windows rather than inside this control.
                    this.rdpClient71.Visible = false;
                    this.rdpClient71.RemoteProgram.RemoteProgramMode = true;
                    this.rdpClient71.Server = SERVER_IP;
                    this.rdpClient71.UserName = connectionInfo.ADInfo.id_PlatformManager;
                    this.rdpClient71.AdvancedSettings7.ClearTextPassword = connectionInfo.ADInfo.password_PlatformManager;
                    this.rdpClient71.AdvancedSettings7.RDPPort = connectionInfo.PlatformManagerPort;
                    this.rdpClient71.AdvancedSettings7.SmartSizing = true;
                    // The remote desktop is sized to the full virtual screen so remote windows can
                    // be placed on any monitor; picking up a new size needs a reconnect.
                    this.rdpClient71.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    this.rdpClient71.DesktopHeight = SystemInformation.VirtualScreen.Height;

                    //FullScreen모드에서 TopMost및 Sizeable 
                    this.rdpClient71.AdvancedSettings7.ContainerHandledFullScreen = 1;
                    //간혹 CreateVirtualChannels실패오류 발생 : C 타입 예외
                    try
                    {
                        // Channels must be created before Connect, since they are negotiated when
                        // the connection is set up; the name has to match the one
                        // SendOnVirtualChannel writes to.
                        this.rdpClient71.CreateVirtualChannels("DZ"); 
                    }
                    catch (Exception)
                    {
                    }
                    
                    this.rdpClient71.ColorDepth = 32;
                    this.rdpClient71.AdvancedSettings7.EnableWindowsKey = trueValue;
                    this.rdpClient71.SecuredSettings2.KeyboardHookMode = trueValue;
                    // The version-6 interface has no NetworkConnectionType property, so the
                    // connection type is set through SetRdpProperty; the newer cases use
                    // NetworkConnectionType with LAN.
                    this.rdpClient71.MsRdpClientShell.SetRdpProperty("connection type", 6); //lan
                    this.rdpClient71.AdvancedSettings7.CachePersistenceActive = trueValue; //비트맵 영속성 캐처 설정(7.0+)
                    // With auto-reconnect off, a dropped session always surfaces as OnDisconnected
                    // and goes through the shutdown path.
                    this.rdpClient71.AdvancedSettings7.EnableAutoReconnect = false;
                    this.rdpClient71.AdvancedSettings7.keepAliveInterval = 100;
                    this.rdpClient71.AdvancedSettings7.RedirectClipboard = connectionInfo.PlatformManagerVmSecurityInfo.ClipSetUp.Equals("Y",StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient71.AdvancedSettings7.RedirectDrives = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient71.AdvancedSettings7.RedirectPrinters = connectionInfo.PlatformManagerVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient71.AdvancedSettings7.RedirectDevices = true; //현재 지원하는 장치 리디멕션없이 통과
                    this.rdpClient71.AdvancedSettings7.RedirectPOSDevices = true; //지원하는 Pos장치 리디멕션없이 통과
                    this.rdpClient71.AdvancedSettings7.RedirectPorts = true; //로컬포트 리디멕션설정
                    this.rdpClient71.AdvancedSettings7.RedirectSmartCards = true; //스마트카드 리디멕션설정
                    this.rdpClient71.AdvancedSettings7.AudioRedirectionMode = 0; // 리모트PC에서 실행한소리 로컬PC에서 재생
                    this.rdpClient71.AdvancedSettings7.BitmapPersistence = 1; 
                    this.rdpClient71.AdvancedSettings7.BitmapPeristence = 1; 
                    this.rdpClient71.FullScreen = true;
                    this.rdpClient71.AdvancedSettings7.DisplayConnectionBar = false;

                    // Connect returns before the session is up; completion arrives later as
                    // OnConnected and then OnLoginComplete.
                    this.rdpClient71.Connect();

                    break;
                // Same sequence as the version-6 case through AdvancedSettings8, which adds
                // NetworkConnectionType and VideoPlaybackMode.
                case RDP_PROTOCOL.RDP7_0:

                    ocx = (IMsRdpClientNonScriptable5)rdpClient80.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true; //현재 지원하는 장치 리디멕션없이 통과
                    ocx.RedirectDynamicDrives = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase); //로컬 드라이브 리디렉션

                    this.rdpClient80.Size = SystemInformation.VirtualScreen.Size;
                    this.rdpClient80.AdvancedSettings8.PerformanceFlags = 0x80;
                    this.rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x10;
                    this.rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x100;
                    this.rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x8;

                    this.rdpClient80.Visible = false;
                    this.rdpClient80.RemoteProgram.RemoteProgramMode = true;
                    this.rdpClient80.Server = SERVER_IP;
                    this.rdpClient80.UserName = connectionInfo.ADInfo.id_PlatformManager;
                    this.rdpClient80.AdvancedSettings8.ClearTextPassword = connectionInfo.ADInfo.password_PlatformManager;
                    this.rdpClient80.AdvancedSettings8.RDPPort = connectionInfo.PlatformManagerPort;
                    this.rdpClient80.AdvancedSettings8.SmartSizing = true;
                    this.rdpClient80.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    this.rdpClient80.DesktopHeight = SystemInformation.VirtualScreen.Height;

                    //FullScreen모드에서 TopMost및 Sizeable 
                    this.rdpClient80.AdvancedSettings8.ContainerHandledFullScreen = 1;

                    // Any exception from creating the channel is discarded here as well, and the
                    // connection proceeds.
                    try
                    {
                        this.rdpClient80.CreateVirtualChannels("DZ"); 
                    }
                    catch (Exception)
                    {
                    }
                    
                    this.rdpClient80.ColorDepth = 32;
                    this.rdpClient80.AdvancedSettings8.EnableWindowsKey = trueValue;
                    this.rdpClient80.SecuredSettings2.KeyboardHookMode = trueValue;
                    this.rdpClient80.AdvancedSettings8.NetworkConnectionType = (uint)NETWORK_CONNECTION.LAN; //lan
                    this.rdpClient80.AdvancedSettings8.CachePersistenceActive = trueValue; //비트맵 영속성 캐처 설정(7.0+)
                    this.rdpClient80.AdvancedSettings8.EnableAutoReconnect = false;
                    this.rdpClient80.AdvancedSettings8.keepAliveInterval = 100;
                    this.rdpClient80.AdvancedSettings8.RedirectClipboard = connectionInfo.PlatformManagerVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient80.AdvancedSettings8.RedirectDrives = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient80.AdvancedSettings8.RedirectPrinters = connectionInfo.PlatformManagerVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient80.AdvancedSettings8.RedirectDevices = true; //현재 지원하는 장치 리디멕션없이 통과
                    this.rdpClient80.AdvancedSettings8.RedirectPOSDevices = true; //지원하는 Pos장치 리디멕션없이 통과
                    this.rdpClient80.AdvancedSettings8.RedirectPorts = true; //로컬포트 리디멕션설정
                    this.rdpClient80.AdvancedSettings8.RedirectSmartCards = true; //스마트카드 리디멕션설정
                    this.rdpClient80.AdvancedSettings8.AudioRedirectionMode = 0; // 리모트PC에서 실행한소리 로컬PC에서 재생
                    this.rdpClient80.AdvancedSettings8.VideoPlaybackMode = (uint)RDP_VIDEO_MODE.RDP_VIDEO_MODE_MCS_LATE; //리모트PC에서 실행한 비디오를 로컬PC에서 플레이
                    this.rdpClient80.AdvancedSettings8.BitmapPersistence = 1; 
                    this.rdpClient80.AdvancedSettings8.BitmapPeristence = 1; 
                    this.rdpClient80.FullScreen = true;
                    this.rdpClient80.AdvancedSettings8.DisplayConnectionBar = false;

                    this.rdpClient80.Connect();

                    break;
                // Same sequence as the RDP7_0 case through AdvancedSettings9.
                case RDP_PROTOCOL.RDP8_0:
                    ocx = (IMsRdpClientNonScriptable5)rdpClient81.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true; //현재 지원하는 장치 리디멕션없이 통과
                    ocx.RedirectDynamicDrives = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase); //로컬 드라이브 리디렉션

                    this.rdpClient81.Size = SystemInformation.VirtualScreen.Size;
                    this.rdpClient81.AdvancedSettings9.PerformanceFlags = 0x80;
                    this.rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x10;
                    this.rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x100;
                    this.rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x8;

                    this.rdpClient81.Visible = false;
                    this.rdpClient81.RemoteProgram.RemoteProgramMode = true;
                    this.rdpClient81.Server = SERVER_IP;
                    this.rdpClient81.UserName = connectionInfo.ADInfo.id_PlatformManager;
                    this.rdpClient81.AdvancedSettings9.ClearTextPassword = connectionInfo.ADInfo.password_PlatformManager;
                    this.rdpClient81.AdvancedSettings9.RDPPort = connectionInfo.PlatformManagerPort;
                    this.rdpClient81.AdvancedSettings9.SmartSizing = true;
                    this.rdpClient81.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    this.rdpClient81.DesktopHeight = SystemInformation.VirtualScreen.Height;

                    //FullScreen모드에서 TopMost및 Sizeable 
                    this.rdpClient81.AdvancedSettings9.ContainerHandledFullScreen = 1;
                    //간혹 CreateVirtualChannels실패오류 발생 : C 타입 예외
                    try
                    {
                        this.rdpClient81.CreateVirtualChannels("DZ"); 
                    }
                    catch (Exception)
                    {
                    }
                    
                    this.rdpClient81.ColorDepth = 32;
                    this.rdpClient81.AdvancedSettings9.EnableWindowsKey = trueValue;
                    this.rdpClient81.SecuredSettings2.KeyboardHookMode = trueValue;
                    this.rdpClient81.AdvancedSettings9.NetworkConnectionType = (uint)NETWORK_CONNECTION.LAN; //lan
                    this.rdpClient81.AdvancedSettings9.CachePersistenceActive = trueValue; //비트맵 영속성 캐처 설정(7.0+)
                    this.rdpClient81.AdvancedSettings9.EnableAutoReconnect = false;
                    this.rdpClient81.AdvancedSettings9.keepAliveInterval = 100;
                    this.rdpClient81.AdvancedSettings9.RedirectClipboard = connectionInfo.PlatformManagerVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient81.AdvancedSettings9.RedirectDrives = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient81.AdvancedSettings9.RedirectPrinters = connectionInfo.PlatformManagerVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient81.AdvancedSettings9.RedirectDevices = true; //현재 지원하는 장치 리디멕션없이 통과
                    this.rdpClient81.AdvancedSettings9.RedirectPOSDevices = true; //지원하는 Pos장치 리디멕션없이 통과
                    this.rdpClient81.AdvancedSettings9.RedirectPorts = true; //로컬포트 리디멕션설정
                    this.rdpClient81.AdvancedSettings9.RedirectSmartCards = true; //스마트카드 리디멕션설정
                    this.rdpClient81.AdvancedSettings9.AudioRedirectionMode = 0; // 리모트PC에서 실행한소리 로컬PC에서 재생
                    this.rdpClient81.AdvancedSettings9.VideoPlaybackMode = (uint)RDP_VIDEO_MODE.RDP_VIDEO_MODE_MCS_LATE; //리모트PC에서 실행한 비디오를 로컬PC에서 플레이
                    this.rdpClient81.AdvancedSettings9.BitmapPersistence = 1; 
                    this.rdpClient81.AdvancedSettings9.BitmapPeristence = 1; 
                    this.rdpClient81.FullScreen = true;
                    this.rdpClient81.AdvancedSettings9.DisplayConnectionBar = false;

                    this.rdpClient81.Connect();

                    break;
                // Unlisted versions are configured exactly as RDP6_0.
                default:
                    ocx = (IMsRdpClientNonScriptable5)rdpClient71.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true; //현재 지원하는 장치 리디멕션없이 통과
                    ocx.RedirectDynamicDrives = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase); //로컬 드라이브 리디렉션

                    this.rdpClient71.Size = SystemInformation.VirtualScreen.Size;
                    this.rdpClient71.AdvancedSettings7.PerformanceFlags = 0x80;
                    this.rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x10;
                    this.rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x100;
                    this.rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x8;

                    this.rdpClient71.Visible = false;
                    this.rdpClient71.RemoteProgram.RemoteProgramMode = true;
                    this.rdpClient71.Server = SERVER_IP;
                    this.rdpClient71.UserName = connectionInfo.ADInfo.id_PlatformManager;
                    this.rdpClient71.AdvancedSettings7.ClearTextPassword = connectionInfo.ADInfo.password_PlatformManager;
                    this.rdpClient71.AdvancedSettings7.RDPPort = connectionInfo.PlatformManagerPort;
                    this.rdpClient71.AdvancedSettings7.SmartSizing = true;
                    this.rdpClient71.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    this.rdpClient71.DesktopHeight = SystemInformation.VirtualScreen.Height;

                    //FullScreen모드에서 TopMost및 Sizeable 
                    this.rdpClient71.AdvancedSettings7.ContainerHandledFullScreen = 1;

                    //간혹 CreateVirtualChannels실패오류 발생 : C 타입 예외
                    try
                    {
                        this.rdpClient71.CreateVirtualChannels("DZ"); 
                    }
                    catch (Exception)
                    {
                    }

                    this.rdpClient71.ColorDepth = 32;
                    this.rdpClient71.AdvancedSettings7.EnableWindowsKey = trueValue;
                    this.rdpClient71.SecuredSettings2.KeyboardHookMode = trueValue;
                    this.rdpClient71.MsRdpClientShell.SetRdpProperty("connection type", 6); //lan
                    this.rdpClient71.AdvancedSettings7.CachePersistenceActive = trueValue; //비트맵 영속성 캐처 설정(7.0+)
                    this.rdpClient71.AdvancedSettings7.EnableAutoReconnect = false;
                    this.rdpClient71.AdvancedSettings7.keepAliveInterval = 100;
                    this.rdpClient71.AdvancedSettings7.RedirectClipboard = connectionInfo.PlatformManagerVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient71.AdvancedSettings7.RedirectDrives = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient71.AdvancedSettings7.RedirectPrinters = connectionInfo.PlatformManagerVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    this.rdpClient71.AdvancedSettings7.RedirectDevices = true; //현재 지원하는 장치 리디멕션없이 통과
                    this.rdpClient71.AdvancedSettings7.RedirectPOSDevices = true; //지원하는 Pos장치 리디멕션없이 통과
                    this.rdpClient71.AdvancedSettings7.RedirectPorts = true; //로컬포트 리디멕션설정
                    this.rdpClient71.AdvancedSettings7.RedirectSmartCards = true; //스마트카드 리디멕션설정
                    this.rdpClient71.AdvancedSettings7.AudioRedirectionMode = 0; // 리모트PC에서 실행한소리 로컬PC에서 재생
                    this.rdpClient71.AdvancedSettings7.BitmapPersistence = 1; 
                    this.rdpClient71.AdvancedSettings7.BitmapPeristence = 1; 
                    this.rdpClient71.FullScreen = true;
                    this.rdpClient71.AdvancedSettings7.DisplayConnectionBar = false;

                    this.rdpClient71.Connect();

                    break;
            }
        }

        /// <summary>
        /// Tears the session down and builds a new one without closing the form. Order matters:
        /// closeState is set first so the disconnect this causes is ignored, the helper is told to
        /// close while the control still exists, and the old channel's handlers are detached so its
        /// closing cannot reach the shutdown path. Only then is RDP dropped, the control recreated
        /// and a new channel opened.
        /// </summary>
        public void RDPReConnection()
        {
            try
            {
                closeState = true;
                sendVirtualChannelData = new VirtualChannelData();
                SendData(MSG_TYPE.QUAMEVEL_HELPER_CLOSE, SerializeVCData());
                this.platformManagerSecureChannel.OnConnected -= PlatformManagerSecureChannel_OnConnected;
                this.platformManagerSecureChannel.OnDisconnected -= PlatformManagerSecureChannel_OnDisconnected;
                // RDPDisConnection drops the RDP control: a new one is made before the new channel's MSTSCStart uses it.
                RDPDisConnection();
                Init();
                ServerConncetion();
            }
            catch (Exception e)
            {
                // Rethrown as a plain Exception whose message is the original's ToString, so
                // callers get the inner stack trace as text but not the original exception type.
                throw new Exception($"{e.ToString()}");
            }
        }

        /// <summary>
        /// Ends the session: closeState is set and the helper is told to close while the control
        /// still exists, then the channel handlers are detached, RDP is disconnected and the secure
        /// channel is closed with code 0. Handlers come off before CloseChannel so the close does
        /// not call back into the shutdown path. With no channel present, only the close message is
        /// sent.
        /// </summary>
        public void MSTSCStop()
        {
            try
            {
                connectionInfo.quamevelLog.logger.Info("PlatformManagerMSTSCStop");
                connectionInfo.LogSystemSend("PlatformManagerMSTSCStop");
                closeState = true;
                
                sendVirtualChannelData = new VirtualChannelData();
                SendData(MSG_TYPE.QUAMEVEL_HELPER_CLOSE, SerializeVCData());

                if (platformManagerSecureChannel != null)
                {
                    platformManagerSecureChannel.OnConnected -= PlatformManagerSecureChannel_OnConnected;
                    platformManagerSecureChannel.OnDisconnected -= PlatformManagerSecureChannel_OnDisconnected;
                    platformManagerSecureChannel.IsClose = false;
                    RDPDisConnection();
                    platformManagerSecureChannel.CloseChannel(0);
                    platformManagerSecureChannel = null;
                }
            }
            catch (Exception e)
            {
                throw new Exception($"{e.ToString()}");
            }
        }

        /// <summary>
        /// Disconnects the active control, pumps messages until its Connected property reads 0,
        /// then clears the field. It must run on the UI thread; OnDisconnected can fire inside the
        /// pumping loop, which is why callers set closeState first. Errors are logged, not thrown.
        /// </summary>
        private void RDPDisConnection()
        {
           
            try
            {
                connectionInfo.quamevelLog.logger.Info("PlatformManager RDPDisConnection 호출");
                connectionInfo.LogSystemSend("PlatformManager RDPDisConnection 호출");
                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP6_0:
                        if (rdpClient71 != null)
                        {
                            rdpClient71?.Disconnect();

                            // Each 100 ms pass lets the control process pending messages so its
                            // disconnect can complete.
                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            }
                            while (rdpClient71?.Connected != 0);

                            rdpClient71 = null;
                        }
                        break;
                    case RDP_PROTOCOL.RDP7_0:
                        if (rdpClient80 != null)
                        {
                            rdpClient80?.Disconnect();

                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            }
                            while (rdpClient80?.Connected != 0);

                            rdpClient80 = null;
                        }
                        break;
                    case RDP_PROTOCOL.RDP8_0:
                        if (rdpClient81 != null)
                        {
                            rdpClient81?.Disconnect();

                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            }
                            while (rdpClient81?.Connected != 0);

                            rdpClient81 = null;
                        }
                        break;
                    default:
                        if (rdpClient71 != null)
                        {
                            rdpClient71?.Disconnect();

                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            }
                            while (rdpClient71?.Connected != 0);

                            rdpClient71 = null;
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Turns files dropped on the form into one DRAG_DROP_FILE_INFO message: the paths are
        /// joined with '|' and sent with ownerHandle. A single item equal to the fixed marker name
        /// is read as a list file, and its lines replace the drop when that file exists relative to
        /// the current directory. Example: dropping C:\a.txt and C:\b.txt sends dropPath
        /// "C:\a.txt|C:\b.txt".
        /// </summary>
        private void Form_PlatformManagerMSTSC_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                string[] path = e.Data.GetData(DataFormats.FileDrop, false) as string[];
                string dragFile = string.Empty;


                if (path.Length == 1 && path[0].Equals("DragNDrop_Melralia.MelraliaTransInfo", StringComparison.CurrentCultureIgnoreCase))
                {
                    connectionInfo.quamevelLog.logger.Info("스토리지 탐색기에서 DragDrop 이벤트가 발생했습니다.");
                    connectionInfo.LogSystemSend("스토리지 탐색기에서 DragDrop 이벤트가 발생했습니다.");
                    string filepath = path[0];
                    if (File.Exists(filepath))
                    {
                        path = System.IO.File.ReadAllLines(filepath);
                    }
                }

                foreach (string file in path)
                {
                    dragFile = dragFile + file + "|";
                }
                // Removes the trailing separator the loop left after the last path.
                dragFile = dragFile.Substring(0, dragFile.Length - 1);

                connectionInfo.quamevelLog.logger.Info($"DragDrop 파일 : {dragFile}");
                connectionInfo.LogSystemSend($"DragDrop 파일 : {dragFile}");
                sendVirtualChannelData = new VirtualChannelData();
                sendVirtualChannelData.dropPath = dragFile;
                sendVirtualChannelData.Handle = ownerHandle;
                SendData(MSG_TYPE.DRAG_DROP_FILE_INFO, SerializeVCData());

            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex);
            }
        }

        /// <summary>
        /// Hooks drag and drop onto a local RemoteApp window after the helper reports a remote
        /// window. For a title containing "(원격)" it waits up to about one second (10 passes of 100
        /// ms) for queued reports and keeps the newest. It then installs a DragDropTarget bound to
        /// the reported remote handle if the title equals that caption plus "(원격)", or if the
        /// caption is "SendMsgWnd".
        /// </summary>
        private void Shell_WindowActivated(IntPtr Handle)
        {
            try
            {
                string remoteAppHandle = string.Empty;
                string remoteAppTitle = string.Empty;
                StringBuilder message = new StringBuilder(256);

                var extendedStyle = PInvokeUtil.GetWindowLong(Handle, PInvokeUtil.GWL_EXSTYLE);

                // Windows without a title are skipped; the 256-character buffer truncates longer
                // titles, which then fail the exact caption comparison.
                if (PInvokeUtil.GetWindowText(Handle, message, message.Capacity) > 0)
                {
                    remoteAppTitle = message.ToString();
                    remoteAppHandle = Handle.ToString();
                    RemoteHandleInfo data = null;
                    if (remoteAppTitle.Contains("(원격)"))
                    {
                        // 간혹 느리게 동작 : (인터넷익스플로어 바로가기 속성 Tab OK 실행)
                        int cnt = 0;
                        do
                        {
                            if (remoteHandleQueue.Count > 0)
                            {
                                while (remoteHandleQueue.Count != 0)
                                {
                                    // Draining leaves only the last report in data; earlier
                                    // reports are discarded.
                                    data = remoteHandleQueue.Dequeue();
                                }
                                break;
                            }
                            Thread.Sleep(100);
                            cnt++;
                        } while (cnt < 10);

                        if (data != null && (remoteAppTitle.Equals($"{data.caption}(원격)", StringComparison.CurrentCultureIgnoreCase) || data.caption.Equals("SendMsgWnd", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            // Recorded before hooking, so a second activation of the same window
                            // throws ArgumentException here and keeps its first registration. The
                            // existing target is revoked because RegisterDragDrop will not replace
                            // one, and the form's AllowDrop is turned off so drops go through the
                            // new target.
                            captionByHandle.Add(Handle, remoteAppTitle);
                            RevokeDragDrop(Handle);
                            this.AllowDrop = false;
                            // The remote handle comes from the helper as a decimal string and is
                            // parsed as a 32-bit integer; a parse failure lands in the general
                            // catch and is logged.
                            DragDropTarget dg = new DragDropTarget(this, new IntPtr(Int32.Parse(data.handle)));
                            if (Application.OleRequired() == ApartmentState.STA)
                                RegisterDragDrop(Handle, dg);
                        }
                    }
                    else
                    {
                        remoteHandleQueue.Dequeue();
                    }
                }
            }
            catch(ArgumentException)
            {

            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex);
            }
        }

        /// <summary>
        /// Walks WMI from each physical disk to its partitions and their logical drives. It returns
        /// the drive names (for example "E:") of disks whose MediaType contains "external" or whose
        /// InterfaceType contains "usb", ignoring case. The order follows WMI enumeration, and
        /// SendExternalDevice uses only the first entry.
        /// </summary>
        private List<string> GetExternalDisk()
        {
            List<string> externalPath = new List<string>();
            //USB 메모리나 핸드폰 같은 경우의 key 값은 MEDIA 가 되고, USB 외장하드의 경우 key 값은 FIXED 가 됨.
            foreach (ManagementObject Disk in new ManagementObjectSearcher("select DeviceID, MediaType,InterfaceType from Win32_DiskDrive").Get())
            {
                foreach (ManagementObject Partition in new ManagementObjectSearcher(string.Format("associators of {{Win32_DiskDrive.DeviceID='{0}'}} where AssocClass = Win32_DiskDriveToDiskPartition", Disk["DeviceID"])).Get())
                {
                    if (Partition != null)
                    {
                        foreach (ManagementObject LogicalDisk in new ManagementObjectSearcher(string.Format("associators of {{Win32_DiskPartition.DeviceID='{0}'}} where AssocClass= Win32_LogicalDiskToPartition", Partition["DeviceID"])).Get())
                        {
                            if (LogicalDisk != null)
                            {
                                // Looks the logical disk up again by name and takes the DeviceID
                                // of the first result.
                                var item = new ManagementObjectSearcher(string.Format("select DeviceID from Win32_LogicalDisk where Name='{0}'", LogicalDisk["Name"])).Get().GetEnumerator();
                                item.MoveNext();
                                ManagementObject item2 = (ManagementObject)item.Current;
                                //MediaType이 Removable Media이면 리무버블 미디어 Interface가 USB이면 이동식디스크
                                if (Disk["MediaType"].ToString().ToLowerInvariant().Contains("external") || Disk["InterfaceType"].ToString().ToLowerInvariant().Contains("usb"))
                                {
                                    externalPath.Add(item2["DeviceID"].ToString());
                                }
                            }
                        }
                    }
                }
            }

            return externalPath;
        }


        /// <summary>
        /// Passes a volume arrival or removal to the active control through
        /// NotifyRedirectDeviceChange so the session can add or drop the drive, then recomputes
        /// which removable drive is reported to the remote side. Any failure, including having no
        /// control yet, is logged.
        /// </summary>
        private void OnDeviceChange(ref Message m)
        {
            try
            {
                switch (mstscVer)
                {
                    // IntPtr has no direct conversion to uint, so wParam goes through int first;
                    // the device-change event codes fit in 32 bits.
                    case RDP_PROTOCOL.RDP6_0:
                        ((IMsRdpClientNonScriptable5)rdpClient71?.GetOcx()).NotifyRedirectDeviceChange((uint)(int)m.WParam, (int)m.LParam);
                        break;
                    case RDP_PROTOCOL.RDP7_0:
                        ((IMsRdpClientNonScriptable5)rdpClient80?.GetOcx()).NotifyRedirectDeviceChange((uint)(int)m.WParam, (int)m.LParam);
                        break;
                    case RDP_PROTOCOL.RDP8_0:
                        ((IMsRdpClientNonScriptable5)rdpClient81?.GetOcx()).NotifyRedirectDeviceChange((uint)(int)m.WParam, (int)m.LParam);
                        break;
                    default:
                        ((IMsRdpClientNonScriptable5)rdpClient71?.GetOcx()).NotifyRedirectDeviceChange((uint)(int)m.WParam, (int)m.LParam);
                        break;
                }
                connectionInfo.quamevelLog.logger.Info($"외부 저장장치 연결이 감지되었습니다.");
                connectionInfo.LogSystemSend($"외부 저장장치 연결이 감지되었습니다.");
                SendExternalDevice();
            }
            catch(Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Maps an unexpected RDP disconnect to an application code and hands it to the shared
        /// shutdown path. It does nothing during a deliberate stop or reconnect, when closeState is
        /// set, or when the channel reports IsClose. Replaced by another connection gives E1006;
        /// API disconnect, API logoff or server idle timeout gives E1007; any other reason gives
        /// E1005.
        /// </summary>
        private void RdpClient_OnDisconnected(object sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {
            if (!closeState&&!platformManagerSecureChannel.IsClose)
            {
                try
                {
                    // Marks the helper reply as received, so a watchdog tick still pending raises
                    // nothing after this disconnect.
                    VC_ReceiveTimerStop();

                    ExtendedDisconnectReasonCode discReason;
                    switch (mstscVer)
                    {
                        case RDP_PROTOCOL.RDP6_0:
                            // The extended reason is read from the control; the event argument
                            // carries only the basic reason code.
                            discReason = rdpClient71.ExtendedDisconnectReason;
                            break;
                        case RDP_PROTOCOL.RDP7_0:
                            discReason = rdpClient80.ExtendedDisconnectReason;
                            break;
                        case RDP_PROTOCOL.RDP8_0:
                            discReason = rdpClient81.ExtendedDisconnectReason;
                            break;
                        default:
                            discReason = rdpClient71.ExtendedDisconnectReason;
                            break;
                    }

                    connectionInfo.quamevelLog.logger.Info($"RDP Disconnection Reason : {discReason.ToString()}");
                    connectionInfo.LogSystemSend($"RDP Disconnection Reason : {discReason.ToString()}");
                    if (discReason == MSTSCLib.ExtendedDisconnectReasonCode.exDiscReasonReplacedByOtherConnection)
                    {
                        // Shutdown runs before these log lines, so they are written after
                        // DisconnectionEvent has fired and the form is closing.
                        PlatformManagerSecureChannel_OnDisconnected(sender, Constants.ERROR_CODE_E1006);
                        connectionInfo.quamevelLog.logger.Info("다른 PC에서 접속해서 접속이 끊어졌습니다.");
                        connectionInfo.LogSystemSend("다른 PC에서 접속해서 접속이 끊어졌습니다.");
                    }
                    else if (discReason == ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedDisconnect || discReason == ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedLogoff || discReason == ExtendedDisconnectReasonCode.exDiscReasonServerIdleTimeout)
                    {
                        PlatformManagerSecureChannel_OnDisconnected(sender, Constants.ERROR_CODE_E1007);
                        connectionInfo.quamevelLog.logger.Info("서버쪽 요청으로 접속이 끊어졌습니다.");
                        connectionInfo.LogSystemSend("서버쪽 요청으로 접속이 끊어졌습니다.");
                    }
                    else
                    {
                        PlatformManagerSecureChannel_OnDisconnected(sender, Constants.ERROR_CODE_E1005);
                    }


                }
                catch (Exception excep)
                {
                    connectionInfo.quamevelLog.logger.Error(excep);
                }
            }
        }

        /// <summary>
        /// Once the session is connected, starts the helper executable on the server in RemoteApp
        /// mode, with no file or arguments and with environment-variable expansion off, so the
        /// paths are used literally. Its replies come back through RdpClient_OnChannelReceivedData.
        /// Failures are only logged.
        /// </summary>
        private void RdpClient_OnConnected(object sender, EventArgs e)
        {
            connectionInfo.quamevelLog.logger.Info("Remote Desktop 연결을 완료했습니다.");
            connectionInfo.LogSystemSend("Remote Desktop 연결을 완료했습니다.");
            try
            {
                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP6_0:
                        rdpClient71?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                        break;
                    case RDP_PROTOCOL.RDP7_0:
                        rdpClient80?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                        break;
                    case RDP_PROTOCOL.RDP8_0:
                        rdpClient81?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                        break;
                    default:
                        rdpClient71?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                        break;
                }
                connectionInfo.quamevelLog.logger.Info("RemoteApp 실행 요청하였습니다.");
                connectionInfo.LogSystemSend("RemoteApp 실행 요청하였습니다.");
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex);
            }
        }

        /// <summary>
        /// A completed login resets the shared DisconnectionCount to 0 and calls
        /// ExecuteForm.CloseAnnocerForm.
        /// </summary>
        private void RdpClient_OnLoginComplete(object sender, EventArgs e)
        {
            connectionInfo.quamevelLog.logger.Info("플랫폼관리자 Remote Desktop 로그인 완료했습니다.");
            connectionInfo.LogSystemSend("플랫폼관리자 Remote Desktop 로그인 완료했습니다.");
            connectionInfo.DisconnectionCount = 0;
            ExecuteForm.CloseAnnocerForm();
        }

        /// <summary>
        /// Every message received on the session's virtual channels arrives here, and e.data goes
        /// to ServerMessageHandling whole, which parses it as one JSON object; the channel name is
        /// not checked.
        /// </summary>
        private void RdpClient_OnChannelReceivedData(object sender, IMsTscAxEvents_OnChannelReceivedDataEvent e)
        {
            ServerMessageHandling(e.data);
        }

        /// <summary>
        /// Does not stop the timer; it only sets IsVCReceive, so when the watchdog fires it sees a
        /// reply and raises nothing.
        /// </summary>
        private void VC_ReceiveTimerStop()
        {
            try
            {
                connectionInfo.IsVCReceive = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stamps the OS info, serializes the message and clears the per-thread slot, so every send
        /// fills sendVirtualChannelData just before calling here on the same thread, and the next
        /// message starts from a new object.
        /// </summary>
        private string SerializeVCData()
        {
            sendVirtualChannelData.osType = ResourcesUtil.GetOSInfo();
            var json = JsonUtil.SerializeJSon(sendVirtualChannelData);
            sendVirtualChannelData = null;
            return json;
        }

        /// <summary>
        /// Frames one message: the JSON is URL-encoded, its ISO-8859-1 byte count goes into the
        /// header with the type number, and VirtualChannelMsgHandler.DataConvert joins them, with
        /// '&amp;' appended. URL encoding yields only ASCII, so the count equals the length:
        /// {"a":1} becomes %7b%22a%22%3a1%7d, a body size of 17.
        /// </summary>
        public void SendData(MSG_TYPE msg_type, string vcData)
        {
            Encoding encoding_8859_1 = Encoding.GetEncoding("ISO-8859-1");
            HEADER header = new HEADER();
            header.msgType = (int)msg_type;
            header.bodySize = encoding_8859_1.GetByteCount(HttpUtility.UrlEncode(vcData));
            // The lock covers only the write, so senders from file-transfer threads and the UI
            // thread each put out whole frames.
            lock (vcObject)
            {
                SendOnVirtualChannel($"{VirtualChannelMsgHandler.DataConvert(header, HttpUtility.UrlEncode(vcData))}&");
            }

            // Sending the run command arms the 15 s watchdog; a PATH_RES, NORES, run-error or
            // not-set-up reply then marks it answered.
            if (msg_type == MSG_TYPE.APPVM_QUAMEVEL_HELPER_RUN)
            {
                VC_ReceiveTimerStart();
            }
        }

        /// <summary>
        /// Writes to the channel created in MSTSCStart on the active control; the null-conditional
        /// skips the write when no control exists, and ActiveX errors are logged.
        /// </summary>
        private void SendOnVirtualChannel(string vcData)
        {
            try
            {
                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP6_0:
                        rdpClient71?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    case RDP_PROTOCOL.RDP7_0:
                        rdpClient80?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    case RDP_PROTOCOL.RDP8_0:
                        rdpClient81?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    default:
                        rdpClient71?.SendOnVirtualChannel("DZ", vcData);
                        break;
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Arms the reply watchdog: any earlier timer is stopped and dropped, IsVCReceive is
        /// cleared, and a new 15000 ms timer starts that stops itself on its first tick.
        /// SynchronizingObject set to the form makes Elapsed run on the UI thread through the
        /// form's invoke mechanism.
        /// </summary>
        private void VC_ReceiveTimerStart()
        {
            connectionInfo.quamevelLog.logger.Info("앱 실행명령 전송 대기 시작합니다.");
            connectionInfo.LogSystemSend("앱 실행명령 전송 대기 시작합니다.");
            if (vcReceiveTimer != null)
            {
                vcReceiveTimer.Stop();
                vcReceiveTimer = null;
            }
            connectionInfo.IsVCReceive = false;
            vcReceiveTimer = new System.Timers.Timer()
            {
                Interval = VC_SEND_RETURN_VALUE_TIME
            };
            vcReceiveTimer.SynchronizingObject = this;
            vcReceiveTimer.Elapsed += new System.Timers.ElapsedEventHandler(VcReceiveTimer_Elapsed);
            vcReceiveTimer.Start();
        }

        /// <summary>
        /// Fires once per arming: it stops and clears the timer, then reports code 1014 if no reply
        /// set IsVCReceive in the meantime. Example: the run command goes out at 0 s and PATH_RES
        /// arrives at 3 s, so the tick at 15 s raises nothing; with no reply by 15 s,
        /// DisconnectionEvent(1014) fires.
        /// </summary>
        private void VcReceiveTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                lock (vcTimerObj)
                {
                    if (vcReceiveTimer != null)
                    {
                        vcReceiveTimer.Stop();
                        vcReceiveTimer = null;
                    }
                }
                if (!connectionInfo.IsVCReceive)
                {
                    connectionInfo.quamevelLog.logger.Error("앱 실행명령 전송에 실패하였습니다.");
                    DisconnectionEvent(1014);
                }
            }
            catch (Exception exception)
            {
                connectionInfo.quamevelLog.logger.Error(exception.ToString());
            }
        }

        /// <summary>
        /// VC 사전 정보 전송
        /// </summary>
        private void SendVirtualChannelInit()
        {
            // desktopPath / documentPath / ip / mac / online key / seq key / token key / user key 
            // ID : userID / PW : adPW

            sendVirtualChannelData = new VirtualChannelData()
            {
                desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                documentPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                rdpProtocol = ResourcesUtil.MSTSC_VersionCheck().ToString(),
                IP = connectionInfo.LocalIP,
                Mac = connectionInfo.LocalMac,
                rKey = connectionInfo.RandomKey,
                sNum = connectionInfo.SequenceNum,
                tID = connectionInfo.TokenID,
                userID = connectionInfo.UserID,
                adID = connectionInfo.ADInfo.id_PlatformManager,
                adPW = connectionInfo.ADInfo.password_PlatformManager,
                printerUse = connectionInfo.PlatformManagerVmSecurityInfo.PrintSetUp,
                driveUse = connectionInfo.PlatformManagerVmSecurityInfo.StorageSetUp,
                osType = ResourcesUtil.GetOSInfo(),
                globalType = GlobalSettingUtil.GetGlobalType(connectionInfo.ServerDomain),
                companyNo = connectionInfo.CompanyNo,
                employeeNo = connectionInfo.EmployeeNo,
                hashKey = connectionInfo.HashKey,
                appID = connectionInfo.AppID_PlatformManager
            };
            // Sent in answer to APPVM_QUAMEVEL_HELPER_PATH_REQ with local folders, addresses,
            // session keys, the AD credentials and the printer and drive switches; SerializeVCData
            // sets osType again from the same call.
            SendData(MSG_TYPE.APPVM_QUAMEVEL_HELPER_INIT_INFO, SerializeVCData());
        }

        /// <summary>
        /// VC 프린터 정보 전송
        /// </summary>
        public void SendPrinterInfo(string printerInfo)
        {
            // Safe to call from any thread in the sense that the [ThreadStatic] slot keeps this
            // message apart from one being built on another thread.
            sendVirtualChannelData = new VirtualChannelData();
            sendVirtualChannelData.printInfo = printerInfo;
            SendData(MSG_TYPE.PRINT_INFO, SerializeVCData());
        }

        /// <summary>
        /// VC NPKI 경로 정보 전송
        /// </summary>
        private void SendNPKIPath(string path)
        {
            // Built and framed the same way as the printer message, with only the npki field set.
            sendVirtualChannelData = new VirtualChannelData();
            sendVirtualChannelData.npki = path;
            SendData(MSG_TYPE.NPKI, SerializeVCData());

        }

        /// <summary>
        /// Keeps the remote side's view of one redirected removable drive in step with what is
        /// plugged in, tracked through driveLabel. With none reported, the first external drive
        /// found is sent as its tsclient path and remembered. With one reported, it checks that the
        /// drive is still present; if it is gone, the label is cleared and RETRIEVE_USB_NOT_EXIST
        /// is sent with usb "none". A drive that arrives while another is reported is not
        /// announced.
        /// </summary>
        private void SendExternalDevice()
        {
            try
            {
                bool contain = false;
                List<string> removeableDrive = GetExternalDisk();
                //외장 HDD, USB 일때 PlatformManager쪽으로 리다이렉션 처리후 정보 전송
                if (string.IsNullOrEmpty(driveLabel)) // 리다이렉션 안됨
                {
                    if (removeableDrive.Count > 0)
                    {
                        // Example: drive "E:" becomes \\tsclient\E, the share name under which a
                        // redirected client drive appears inside an RDP session.
                        var path = $"\\\\tsclient\\{removeableDrive[0].Replace(":", "")}";
                        connectionInfo.quamevelLog.logger.Info($"USB Redirection Drive : {path}");
                        connectionInfo.LogSystemSend($"USB Redirection Drive : {path}");
                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.usb = path;
                        SendData(MSG_TYPE.RETRIEVE_USB_EXIST, SerializeVCData());
                        // Remembered only after the send, so a failed send leaves driveLabel empty
                        // and the next device event tries again.
                        driveLabel = removeableDrive[0];
                        contain = true;
                    }
                    // 외장드라이브 없음
                    else
                    {
                        contain = false;
                    }
                }
                else // Redirection 적용됨
                {
                    contain = false;
                    if (removeableDrive.Count > 0)
                    {
                        foreach (var itemList in removeableDrive)
                        {
                            if (driveLabel.Equals(itemList, StringComparison.CurrentCultureIgnoreCase))
                            {
                                contain = true;
                            }
                        }
                    }

                    if (contain == false)
                    {
                        driveLabel = string.Empty;
                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.usb = "none";
                        SendData(MSG_TYPE.RETRIEVE_USB_NOT_EXIST, SerializeVCData());
                    }
                }
            }
            catch(Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Parses one JSON message, converts its msgType string with Enum.Parse (case-sensitive
        /// names, numeric strings also accepted) and dispatches on it; numeric values with no
        /// matching case are ignored. Any exception, such as malformed JSON or an unknown name,
        /// marks the watchdog answered, calls CloseAnnocerForm and is logged, so a parse failure
        /// does not end the session.
        /// </summary>
        private void ServerMessageHandling(string serverMsg)
        {
            try
            {
                VirtualChannelData receiveVirtualChannelData = JsonUtil.DeserializeJson<VirtualChannelData>(serverMsg);
                MSG_TYPE msgType = (MSG_TYPE)Enum.Parse(typeof(MSG_TYPE), receiveVirtualChannelData.msgType);

                switch (msgType)
                {
                    // First request from the helper: it answers with the init data and the current
                    // drive state, then marks the platform-manager virtual channel as connected.
                    case MSG_TYPE.APPVM_QUAMEVEL_HELPER_PATH_REQ:
                        SendVirtualChannelInit();
                        SendExternalDevice();
                        connectionInfo.IsPlatformManagerVirtualChannelConnection = true;
                        ExecuteForm.CloseAnnocerForm();
                        break;
                    // Stores the helper's sequence number, which the next init message sends back
                    // as sNum.
                    case MSG_TYPE.APPVM_QUAMEVEL_HELPER_SEQ_RES:
                        connectionInfo.SequenceNum = receiveVirtualChannelData.sNum;
                        break;
                    // Success reply to the run command: the watchdog is marked answered and the
                    // app is flagged as running.
                    case MSG_TYPE.APPVM_QUAMEVEL_HELPER_PATH_RES:
                        VC_ReceiveTimerStop();
                        connectionInfo.IsPlatformManagerRun = true;
                        ExecuteForm.CloseAnnocerForm();
                        connectionInfo.quamevelLog.logger.Info("플랫폼 관리자 실행을 완료했습니다.");
                        connectionInfo.LogSystemSend("플랫폼 관리자 실행을 완료했습니다.");
                        break;
                    // Refusal reply: the watchdog is answered and an info form shows the
                    // unauthorized text, while the session stays open.
                    case MSG_TYPE.APPVM_QUAMEVEL_HELPER_PATH_NORES:
                        VC_ReceiveTimerStop();
                        ExecuteForm.Run_InfoForm(Zalvinor.Quamevel.Library.Properties.Resources.Program_Unauthorized);
                        break;

                    // A close from the helper ends the session through the shared shutdown path
                    // with code -10.
                    case MSG_TYPE.QUAMEVEL_HELPER_CLOSE:
                        VC_ReceiveTimerStop();
                        PlatformManagerSecureChannel_OnDisconnected(this, -10);
                        break;
                    case MSG_TYPE.APPVM_NORUN_ERROR:
                        VC_ReceiveTimerStop();
                        ExecuteForm.Run_WaringForm("E037", Zalvinor.Quamevel.Library.Properties.Resources.Program_Not_Setup);
                        break;
                    case MSG_TYPE.URL_RUN:
                        string url = receiveVirtualChannelData.msgURL.Replace("&amp;", "&");
                        if (url.Contains("http://") || url.Contains("https://"))
                        {
                            ProcessUtil.ProcessStart(url, true);
                        }
                        break;
                    // Launches the local program named by msgPath with parameter and file joined
                    // into one argument, which Form_CloudApp.QuoteArgument quotes. Example:
                    // msgParameter "/open " and msgPrintFile "x.pdf" give "/open x.pdf" before
                    // quoting.
                    case MSG_TYPE.SAVE_FILE_RUN:
                        // AppVM SaveFile Exe Path
                        var appPath = receiveVirtualChannelData.msgPath;
                        // Header * Body URL 합침
                        var param = $"{receiveVirtualChannelData.msgParameter}{receiveVirtualChannelData.msgPrintFile}";
                        ProcessUtil.ProcessStart(appPath, Form_CloudApp.QuoteArgument(param), true);

                        connectionInfo.quamevelLog.logger.Info($"sendFileExcutePath : {appPath} / param : {receiveVirtualChannelData.msgParameter}");
                        connectionInfo.LogSystemSend($"sendFileExcutePath : {appPath} / param : {receiveVirtualChannelData.msgParameter}");
                        break;
                    // Prints the file named in the message on a new STA thread; because the thread
                    // is foreground, the process does not exit until printing returns.
                    case MSG_TYPE.NATIVE_PRINT_START:
                        try
                        {
                            connectionInfo.quamevelLog.logger.Info($"tsclient를 사용한 Print 시작 : {receiveVirtualChannelData.msgParameter}");
                            connectionInfo.LogSystemSend($"tsclient를 사용한 Print 시작 : {receiveVirtualChannelData.msgParameter}");
                            VirtualPrinter vp = new VirtualPrinter();
                            vp.filepath = receiveVirtualChannelData.msgParameter;
                            System.Threading.Thread p = new System.Threading.Thread(new ThreadStart(vp.PrintStart));
                            p.SetApartmentState(System.Threading.ApartmentState.STA);
                            p.IsBackground = false;
                            p.Start();
                        }
                        catch (Exception e)
                        {
                            connectionInfo.quamevelLog.logger.Error(e);
                        }
                        break;
                    // Downloads one server file into the local print_temp folder under its own
                    // file name, and the VIRTUAL_PRINTER follow-up then prints it. Example: if the
                    // drive label is C and msgParameter is D:\out\r.pdf, the target is
                    // C:\print_temp\r.pdf. countEvent is reset to 1 before the task runs, so
                    // File_Send copies this request's counter.
                    case MSG_TYPE.DFC_FILE_SEND:
                        connectionInfo.quamevelLog.logger.Info($"FileChannel을 사용한 Print 시작");
                        connectionInfo.LogSystemSend($"FileChannel을 사용한 Print 시작");

                        FileChannelInfo fileChannel_Info = new FileChannelInfo
                        {
                            Type = FileChannelType.SERVER_TO_CLIENT.ToString(),
                            File = receiveVirtualChannelData.msgParameter,
                            FileLength = 0,
                            Path = $"{ResourcesUtil.GetSystemDriveLabel()}:\\print_temp\\{Path.GetFileName(receiveVirtualChannelData.msgParameter)}",
                            Remove = true
                        };
                        countEvent = new CountdownEvent(1);

                        Action task = () =>
                        {
                            File_Send(fileChannel_Info, FileChannelType.VIRTUAL_PRINTER);
                        };

                        // Queued before the transfer starts, so the path is waiting when
                        // DCloudPrintFinally dequeues after the file arrives.
                        fileInfoQueue.Enqueue(fileChannel_Info.Path);
                        DCloudParallel.Invoke(task);
                        break;
                    case MSG_TYPE.DZ_APPVMMESSAGEBOX_INFO:
                        ExecuteForm.Run_InfoForm("");
                        break;
                    case MSG_TYPE.APPVM_QUAMEVEL_HELPER_PATH_NOT_PRINT:
                        ExecuteForm.Run_InfoForm(Zalvinor.Quamevel.Library.Properties.Resources.Print_Unauthorized);
                        break;
                    case MSG_TYPE.QUAMEVEL_HELPER_APP_RUN_ERROR:
                        VC_ReceiveTimerStop();
                        ExecuteForm.Run_WaringForm("", Zalvinor.Quamevel.Library.Properties.Resources.Application_Run_Error);
                        break;
                    case MSG_TYPE.APPVM_SESSION_EXPIRED:
                        VC_ReceiveTimerStop();
                        // The form closes before the warning opens: Mono will not close a form
                        // while a modal dialog of another thread is the active form.
                        PlatformManagerSecureChannel_OnDisconnected(this, Constants.ERROR_CODE_E1009);
                        ExecuteForm.Run_WaringForm("E034", Zalvinor.Quamevel.Library.Properties.Resources.Session_Expired);
                        break;
                    // Reports a newly shown remote window: its handle and caption are queued, and
                    // the local foreground window is matched against the report and given a drop
                    // target if it fits.
                    case MSG_TYPE.HANDLE_CAPTION_INFO:
                        {
                            RemoteHandleInfo item = new RemoteHandleInfo();
                            item.handle = receiveVirtualChannelData.Handle;
                            item.caption = receiveVirtualChannelData.Caption;
                            remoteHandleQueue.Enqueue(item);
                            IntPtr remoteHandle = GetForegroundWindow();
                            Shell_WindowActivated(remoteHandle);
                            break;
                        }
                    // Version check for the local print files. The first line of the local stamp
                    // file and msgDRdesigner[1] are both parsed as dates. If the server date is
                    // not later, the handler answers true at once and returns. Otherwise element 0
                    // is the server folder and the rest are file names, each fetched by File_Send
                    // in parallel, and one completion reply follows. Example: [folder, date,
                    // "a.dll"] fetches DRD_VP_UPDATE.txt and a.dll from that folder.
                    case MSG_TYPE.DRD_UPDATE_VERSION_RES:
                        string drdFilePath = $"{ResourcesUtil.GetSystemDriveLabel()}:\\DRDesigner\\VirturePrint\\DRD_VP_UPDATE.txt";
                        if (new FileInfo(drdFilePath).Exists)
                        {
                            StreamReader drdFile = new StreamReader(drdFilePath);
                            DateTime serverDate = Convert.ToDateTime(receiveVirtualChannelData.msgDRdesigner[1]);
                            DateTime clientDate = Convert.ToDateTime(drdFile.ReadLine());
                            drdFile.Close();
                            drdFile.Dispose();
                            // Compare returns zero or less when the server date is the same or
                            // earlier, so the local copy counts as current.
                            if (DateTime.Compare(serverDate, clientDate) <= 0)
                            {
                                connectionInfo.quamevelLog.logger.Info($"drDesigner 버전이 서버와 일치합니다. : {clientDate.ToString()}");
                                connectionInfo.LogSystemSend($"drDesigner 버전이 서버와 일치합니다. : {clientDate.ToString()}");

                                sendVirtualChannelData = new VirtualChannelData();
                                sendVirtualChannelData.msgResult = "true";
                                SendData(MSG_TYPE.DRD_UPDATE_VERSION_RES, SerializeVCData());
                                return;
                            }
                        }
                        connectionInfo.quamevelLog.logger.Info($"drDesigner 업데이트를 시작합니다.");
                        connectionInfo.LogSystemSend($"drDesigner 업데이트를 시작합니다.");
                        // Replacing the date with the stamp file's name makes the stamp itself one
                        // of the downloads, so the next check reads the new date.
                        receiveVirtualChannelData.msgDRdesigner[1] = "DRD_VP_UPDATE.txt";
                        string drdPath = receiveVirtualChannelData.msgDRdesigner[0];
                        receiveVirtualChannelData.msgDRdesigner.RemoveAt(0);
                        List<FileChannelInfo> fileChannelInfoList = new List<FileChannelInfo>();

                        foreach (string fileName in receiveVirtualChannelData.msgDRdesigner)
                        {
                            FileChannelInfo fileChannelInfo = new FileChannelInfo()
                            {
                                Type = FileChannelType.SERVER_TO_CLIENT.ToString(),
                                File = $"{drdPath}\\{fileName}",
                                FileLength = 0,
                                Path = $"{ResourcesUtil.GetSystemDriveLabel()}:\\DRDesigner\\VirturePrint\\{fileName}",
                                Remove = false
                            };
                            // Only targets that Form_CloudApp.IsInFolder accepts as lying in the
                            // local print folder are queued for download.
                            if (Form_CloudApp.IsInFolder(fileChannelInfo.Path, $"{ResourcesUtil.GetSystemDriveLabel()}:\\DRDesigner\\VirturePrint"))
                                fileChannelInfoList.Add(fileChannelInfo);
                        }
                        connectionInfo.quamevelLog.logger.Info($"drDesigner 파일수 : {fileChannelInfoList.Count}");
                        connectionInfo.LogSystemSend($"drDesigner 파일수 : {fileChannelInfoList.Count}");
                        // Sized after filtering, so each queued file signals once. With zero files
                        // no File_Send runs, so no completion reply is sent.
                        countEvent = new CountdownEvent(fileChannelInfoList.Count);

                        // Parallel.ForEach blocks this handler until each File_Send call has
                        // returned.
                        Parallel.ForEach(fileChannelInfoList, item =>
                        File_Send(item, FileChannelType.FILE_UPDATE)
                        );
                        break;
                    // Several server files for a PDF print or convert; each local path gets the
                    // system drive label put in front, is queued for DCloudPrintFinally and
                    // fetched. Example: label C and path ":\tmp\r.pdf" give C:\tmp\r.pdf, so the
                    // message path must begin right after the drive letter.
                    case MSG_TYPE.DFC_FILE_SEND_MULTIPLE:
                        countEvent = new CountdownEvent(receiveVirtualChannelData.fileChannelInfoList.Count);
                        // The type is compared by value: the enum's name for PDF_PRINT or PDF_CONVERT may be any of its aliases.
                        Enum.TryParse(receiveVirtualChannelData.fileChannelType, true, out FileChannelType channelType);

                        // Every file copies the same countEvent, and for these types each file
                        // starts its own waiter, so a batch of n files runs the follow-up n times
                        // once all n have finished, each run taking one queued entry.
                        Parallel.ForEach(receiveVirtualChannelData.fileChannelInfoList, fileChannelInfo =>
                        {
                            if (channelType == FileChannelType.PDF_PRINT)
                            {
                                fileChannelInfo.Path = $"{ResourcesUtil.GetSystemDriveLabel()}{fileChannelInfo.Path}";
                                fileInfoQueue.Enqueue(fileChannelInfo.Path);
                                File_Send(fileChannelInfo, FileChannelType.PDF_PRINT);
                            }
                            else if (channelType == FileChannelType.PDF_CONVERT)
                            {
                                fileChannelInfo.Path = $"{ResourcesUtil.GetSystemDriveLabel()}{fileChannelInfo.Path}";
                                // For conversion, the queued entry is msgParameter, then the local
                                // path, then a backslash and quote, forming the converter's
                                // argument string.
                                fileInfoQueue.Enqueue($"{receiveVirtualChannelData.msgParameter}{fileChannelInfo.Path}\\\"");
                                File_Send(fileChannelInfo, FileChannelType.PDF_CONVERT);
                            }
                        });
                        break;
                }
            }
            catch (Exception e)
            {
                VC_ReceiveTimerStop();
                ExecuteForm.CloseAnnocerForm();
                connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Opens one file transfer and sets up its completion: the channel's disconnect signals
        /// this request's counter, and a foreground thread waits on that counter before running the
        /// follow-up for the type. The handler and waiter exist before OpenChannel, so even a
        /// transfer that ends at once signals a counter someone waits on.
        /// </summary>
        private void File_Send(FileChannelInfo fileChannel_Info, FileChannelType fileChannelType)
        {
            FileChannel fileChannel = new FileChannel(fileChannel_Info, "PlatformManager");
            // The request's own countdown: a later request replaces countEvent, not the one its files signal and its threads wait for.
            CountdownEvent batch = countEvent;
            // Any disconnect counts as done, whatever code the channel passes.
            fileChannel.OnDisconnected += (sender, dis_Code) => FileChannel_OnDisconnected(batch);
            // A DRDesigner update answers once for all its files (one countEvent a batch).
            if (fileChannelType != FileChannelType.FILE_UPDATE || Interlocked.Exchange(ref finallyEvent, batch) != batch)
                new System.Threading.Thread(() => DCloudPrintFinally(fileChannelType, batch)) { IsBackground = false }.Start();
            fileChannel.OpenChannel();
        }

        /// <summary>
        /// Signals the batch once for each closed channel; signalling a counter already at zero
        /// throws InvalidOperationException, which is swallowed, so a channel that reports twice
        /// does not break the run.
        /// </summary>
        private void FileChannel_OnDisconnected(CountdownEvent batch)
        {
            try
            {
                batch.Signal();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on its own thread and blocks until every file of the batch has closed its channel,
        /// then does the follow-up for the type. Updates and plain transfers send a true reply to
        /// the remote side; the print and convert types launch a local program or a print thread
        /// with the next queued entry. Replies use this worker thread's own sendVirtualChannelData
        /// slot.
        /// </summary>
        private void DCloudPrintFinally(FileChannelType fileChannelType, CountdownEvent batch)
        {
            batch.Wait();

            switch (fileChannelType)
            {
                case FileChannelType.FILE_UPDATE:
                    connectionInfo.quamevelLog.logger.Info($"drDesigner 업데이트가 완료되었습니다.");
                    connectionInfo.LogSystemSend($"drDesigner 업데이트가 완료되었습니다.");
                    sendVirtualChannelData = new VirtualChannelData();
                    sendVirtualChannelData.msgResult = "true";
                    SendData(MSG_TYPE.DRD_UPDATE_VERSION_RES, SerializeVCData());
                    break;
                case FileChannelType.PDF_PRINT:
                    connectionInfo.quamevelLog.logger.Info("DRF 인쇄를 시작합니다.");
                    connectionInfo.LogSystemSend("DRF 인쇄를 시작합니다.");
                    try
                    {
                        Thread.Sleep(100);
                        // Takes the oldest queued entry; if the queue is empty, drfFile stays
                        // null.
                        fileInfoQueue.TryDequeue(out string drfFile);
                        ProcessUtil.ProcessStart($@"{ResourcesUtil.GetSystemDriveLabel()}:\DRDesigner\VirturePrint\ViewerStarter.exe", drfFile, false);
                    }
                    catch (Exception e)
                    {
                        connectionInfo.quamevelLog.logger.Error(e);
                    }
                    break;
                case FileChannelType.PDF_CONVERT:
                    connectionInfo.quamevelLog.logger.Info("RDF 인쇄를 시작합니다.");
                    connectionInfo.LogSystemSend("RDF 인쇄를 시작합니다.");
                    try
                    {
                        fileInfoQueue.TryDequeue(out string rdfFile);
                        ProcessUtil.ProcessStart($@"{ResourcesUtil.GetSystemDriveLabel()}:\MelraliaBizon\DUZONiPLUS\Virtualprinter\PDFPrinter.exe", rdfFile, false);
                    }
                    catch (Exception e)
                    {
                        connectionInfo.quamevelLog.logger.Error(e);
                    }
                    break;
                case FileChannelType.VIRTUAL_PRINTER:
                    // The downloaded file is printed on a further foreground STA thread, so this
                    // waiter finishes without waiting for the print.
                    fileInfoQueue.TryDequeue(out string printFile);
                    VirtualPrinter vp = new VirtualPrinter();
                    vp.filepath = printFile;
                    System.Threading.Thread p = new System.Threading.Thread(new ThreadStart(vp.PrintStart));
                    p.SetApartmentState(System.Threading.ApartmentState.STA);
                    p.IsBackground = false;
                    p.Start();
                    break;
                // Plain transfers in either direction answer with the same DRD_UPDATE_VERSION_RES
                // reply of "true" that an update uses.
                case FileChannelType.SERVER_TO_CLIENT:
                    connectionInfo.quamevelLog.logger.Info("ServerToClient 전송 완료되었습니다.");
                    connectionInfo.LogSystemSend("ServerToClient 전송 완료되었습니다.");

                    sendVirtualChannelData = new VirtualChannelData();
                    sendVirtualChannelData.msgResult = "true";
                    SendData(MSG_TYPE.DRD_UPDATE_VERSION_RES, SerializeVCData());
                    break;
                case FileChannelType.CLIENT_TO_SERVER:
                    connectionInfo.quamevelLog.logger.Info("ClientToServer 전송 완료되었습니다.");
                    connectionInfo.LogSystemSend("ClientToServer 전송 완료되었습니다.");

                    sendVirtualChannelData = new VirtualChannelData();
                    sendVirtualChannelData.msgResult = "true";
                    SendData(MSG_TYPE.DRD_UPDATE_VERSION_RES, SerializeVCData());
                    break;
            }

        }

        /// <summary>
        /// Looks at WM_DEVICECHANGE for device arrival and removal-complete and forwards them only
        /// when the broadcast header's device type, the int at byte offset 4, is 2
        /// (DBT_DEVTYP_VOLUME in the Windows headers). After the check the message still goes to
        /// base.WndProc. Exceptions are swallowed so that a failing message does not reach the
        /// message loop.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                int m_Message = m.Msg;

                if (m_Message == 0x0219) // WM_DEVICECHANGE
                {
                    m_Message = m.WParam.ToInt32();

                    switch (m_Message)
                    {
                        case 0x8000: // DBT_DEVICEARRIVAL
                            // USB 이외의 이벤트 중복 방지 0x00000002
                            if (Marshal.ReadInt32(m.LParam, 4) == 0x00000002)
                            {
                                OnDeviceChange(ref m);
                            }
                            break;
                        case 0x8004: // DBT_DEVICEREMOVECOMPLETE
                            if (Marshal.ReadInt32(m.LParam, 4) == 0x00000002)
                            {
                                OnDeviceChange(ref m);
                            }
                            break;
                        default:

                            break;
                    }

                    
                }

                base.WndProc(ref m);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Base disposal runs in a try with an empty catch, so errors raised while the form and its
        /// ActiveX control are torn down are dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            try
            {
                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the form up to stay invisible: opacity 0, minimized, zero client size, and no
        /// border, icon or taskbar entry. AllowDrop starts on so file drops reach
        /// Form_PlatformManagerMSTSC_DragDrop until Shell_WindowActivated turns it off.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form_PlatformManager
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_PlatformManager";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Form_PlatformManager";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form_PlatformManagerMSTSC_DragDrop);
            this.ResumeLayout(false);

        }
    }

}
