/*
 * Hosts a hidden, full-screen Remote Desktop ActiveX client in RemoteApp mode. It creates only the
 * control class that matches the local client version, and it connects that control to the
 * loopback address once a secure channel reports that it is connected. Control runs
 * ServerConncetion → PreSecureChannel_OnConnected → MSTSCStart (RDPClientInit, then RDPConnection)
 * → RdpClient_OnConnected, which starts a program on the server. JSON messages then travel over
 * the "DZ" virtual channel, leaving through SendData and arriving in ServerMessageHandling. Those
 * messages can open pages, launch local programs, print, or fetch files in FileChannel batches
 * counted by CountdownEvent objects. Every session end runs through
 * PreSecureChannel_OnDisconnected, which closeState and closeObject hold to one run, and which
 * raises DisconnectionEvent with a negative code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Management;
using System.Text;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

using System.Web;
using AxMSTSCLib;
using MSTSCLib;

using Zalvinor.Quamevel.Library.Properties;
using Zalvinor.Quamevel.Log;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;

namespace Zalvinor.Quamevel.Control
{    
    /// <summary>
    /// Every switch on mstscVer in this class must agree with the one control that Init created,
    /// because the other rdpClient fields stay null.
    /// </summary>
    public class Form_PreDataMSTSC : Form
    {
        /// <summary>
        /// Raised at each session end with the code passed into PreSecureChannel_OnDisconnected,
        /// which is -6, -7, -9 or -10 from this class. The no-op default delegate means that
        /// raising it without an outside subscriber does nothing.
        /// </summary>
        public event Disconnection DisconnectionEvent = new Disconnection((int e) => { });
        /// <summary>
        /// Static, so every instance of the form shares it. The drag-drop handler copies it into
        /// the Handle field of each DROP_FILE message.
        /// </summary>
        public static string ownerHandle = string.Empty;
        /// <summary>
        /// The RDP client always connects to the loopback address. Only the port varies, and it is
        /// taken from PreDataPort.
        /// </summary>
        private const string SERVER_IP = "127.0.0.1";

        private Type classType = typeof(Form_PreDataMSTSC);
        /// <summary>
        /// Shared singleton that holds the logger, the account, the security switches and the
        /// flags. This form both reads and updates it.
        /// </summary>
        private ConnectionInfo connectionInfo = ConnectionInfo.Instance();
        /// <summary>
        /// Replaced on each ServerConncetion call. Its OnConnected starts the RDP session and its
        /// OnDisconnected ends it, so the handlers are detached before the channel is closed on
        /// purpose.
        /// </summary>
        private DCloudChannel preSecureChannel;
        // One a thread: the file-channel threads send while the UI thread does.
        [ThreadStatic]
        private static VirtualChannelData sendVirtualChannelData;
        private string osBit = string.Empty;

        /// <summary>
        /// Non-scriptable interface of whichever control is active. It is set in RDPClientInit and
        /// used for the multimonitor, connection-bar and dynamic-redirection settings.
        /// </summary>
        private IMsRdpClientNonScriptable5 ocx;
        /// <summary>
        /// Filled by REMOTE_INFO messages and drained by Shell_WindowActivated, which keeps only
        /// the newest entry it finds.
        /// </summary>
        private Queue<RemoteHandleInfo> remoteHandleQueue = new Queue<RemoteHandleInfo>();
        /// <summary>
        /// Paths are queued before a transfer starts and dequeued by a finishing thread when it
        /// launches the viewer or printer. The order is first in, first out across all batches, not
        /// per batch.
        /// </summary>
        private ConcurrentQueue<string> fileInfoQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Drive letter of the external disk currently announced to the server, such as "E:". An
        /// empty string means no drive has been announced.
        /// </summary>
        private string redirect_USB = string.Empty;
        /// <summary>
        /// Local windows already wired for drag and drop. Dictionary.Add throws on a repeated
        /// handle, and the ArgumentException catch in Shell_WindowActivated absorbs that.
        /// </summary>
        private Dictionary<IntPtr, string> captionByHandle = new Dictionary<IntPtr, string>();

        /// <summary>
        /// Serializes writes to the virtual channel, because the UI thread and the finishing
        /// threads of file batches can send at the same time.
        /// </summary>
        private object vcObject = new object();
        private object vcTimerObject = new object();
        /// <summary>
        /// Paired with closeState, so only the first caller of PreSecureChannel_OnDisconnected
        /// tears the session down.
        /// </summary>
        private object closeObject = new object();
        /// <summary>
        /// The countdown for the newest transfer request, sized to its file count. File_Send
        /// captures it, so a later request that replaces this field leaves earlier batches
        /// untouched.
        /// </summary>
        private CountdownEvent countEvent;
        /// <summary>
        /// The batch whose finishing thread has already been started. File_Send swaps it with
        /// Interlocked.Exchange to start one thread per batch.
        /// </summary>
        private CountdownEvent finallyEvent;
        /// <summary>
        /// True while the session is being closed or restarted on purpose. RdpClient_OnDisconnected
        /// ignores drops while it is set, and MSTSCStart clears it.
        /// </summary>
        private bool closeState = false;

        /// <summary>
        /// Init creates only the field that matches mstscVer. RDP_61 and RDP_70 share the version-5
        /// control class.
        /// </summary>
        private AxMSTSCLib.AxMsRdpClient5NotSafeForScripting rdpClient61;
        private AxMSTSCLib.AxMsRdpClient5NotSafeForScripting rdpClient70;
        private AxMSTSCLib.AxMsRdpClient6NotSafeForScripting rdpClient71;
        private AxMSTSCLib.AxMsRdpClient7NotSafeForScripting rdpClient80;
        private AxMSTSCLib.AxMsRdpClient8NotSafeForScripting rdpClient81;
        private AxMSTSCLib.AxMsRdpClient9NotSafeForScripting rdpClient10;
        /// <summary>
        /// Detected once in the constructor. Every switch in this class branches on it, and
        /// unlisted values fall back to the rdpClient61 path.
        /// </summary>
        private RDP_PROTOCOL mstscVer;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Shape of DisconnectionEvent's handlers; the integer is the session-end code.
        /// </summary>
        public delegate void Disconnection(int discReasonCode);

        /// <summary>
        /// Native helpers used to swap a window's OLE drop target and to read the caption of the
        /// foreground window.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint="RevokeDragDrop", CharSet=CharSet.Auto, ExactSpelling=true)]
        public static extern int RevokeDragDrop(IntPtr hwnd);
        [DllImport("ole32.dll")]
        private static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget pDropTarget);
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);
        [DllImport("user32.dll")]
        private static extern int RegisterWindowMessage(string lpString);

        /// <summary>
        /// Builds the form and the single RDP control for the detected client version, then hides
        /// the form. Any failure inside the try is only logged, which can leave the form without a
        /// control.
        /// </summary>
        public Form_PreDataMSTSC()
        {
            // This call sits outside the try, so an exception here leaves the constructor instead
            // of being logged.
            GlobalSettingUtil.GlobalTypeWrite(connectionInfo.ServerDomain);
           
            try
            {
                // Must run before Init, which adds the ActiveX control to the form's Controls.
                InitializeComponent();

                // The version must be known before Init, because Init creates only the control
                // class for that version.
                this.mstscVer = ResourcesUtil.MSTSC_VersionCheck();
                Init();

                // InitializeComponent has already made the form zero-opacity and minimized. Hiding
                // it as well keeps it out of sight until ShowDialog.
                Hide();
            }
            catch (Exception e)
            {
                // Logged only. The constructor still completes, and later calls see whatever
                // fields were set before the failure.
                connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Creates one ActiveX control chosen by mstscVer and places it at the origin at 1280x1024.
        /// It loads the control's saved OcxState from this form's resources and hooks the four
        /// event handlers that every version shares.
        /// </summary>
        private void Init()
        {
            // OcxState is looked up under "<control name>.OcxState", so each Name set below must
            // match a key in this form's resource file.
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form_PreDataMSTSC));
            //
            // Rdp_Basic
            //
            switch (mstscVer)
            {
                // The cases differ only in the field and the control class. Newer client versions
                // get newer control interfaces, numbered 5 up to 9.
                case RDP_PROTOCOL.RDP_61:
                    this.rdpClient61 = new AxMSTSCLib.AxMsRdpClient5NotSafeForScripting();
                    this.rdpClient61.Enabled = true;
                    this.rdpClient61.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient61.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient61.Name = "rdpClient61";
                    this.rdpClient61.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient61.OcxState")));
                    this.rdpClient61.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient61.TabIndex = 0;
                    // All versions share these handlers, and each handler branches on mstscVer
                    // again to reach the right field.
                    this.rdpClient61.OnConnected += new EventHandler(RdpClient_OnConnected);
                    this.rdpClient61.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    this.rdpClient61.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    this.rdpClient61.OnLoginComplete += new EventHandler(RdpClient_OnLoginComplete);
                    // The control must belong to the form before GetOcx and Connect are called on
                    // it later.
                    this.Controls.Add(this.rdpClient61);
                    break;
                case RDP_PROTOCOL.RDP_70:
                    this.rdpClient70 = new AxMSTSCLib.AxMsRdpClient5NotSafeForScripting();
                    this.rdpClient70.Enabled = true;
                    this.rdpClient70.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient70.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient70.Name = "rdpClient70";
                    this.rdpClient70.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient70.OcxState")));
                    this.rdpClient70.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient70.TabIndex = 0;
                    this.rdpClient70.OnConnected += new EventHandler(RdpClient_OnConnected);
                    this.rdpClient70.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    this.rdpClient70.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    this.rdpClient70.OnLoginComplete += new EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient70);
                    break;
                case RDP_PROTOCOL.RDP_71:
                    this.rdpClient71 = new AxMSTSCLib.AxMsRdpClient6NotSafeForScripting();
                    this.rdpClient71.Enabled = true;
                    this.rdpClient71.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient71.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient71.Name = "rdpClient71";
                    this.rdpClient71.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient71.OcxState")));
                    this.rdpClient71.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient71.TabIndex = 0;
                    this.rdpClient71.OnConnected += new EventHandler(RdpClient_OnConnected);
                    this.rdpClient71.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    this.rdpClient71.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    this.rdpClient71.OnLoginComplete += new EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient71);
                    break;
                case RDP_PROTOCOL.RDP_80:
                    this.rdpClient80 = new AxMSTSCLib.AxMsRdpClient7NotSafeForScripting();
                    this.rdpClient80.Enabled = true;
                    this.rdpClient80.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient80.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient80.Name = "rdpClient80";
                    this.rdpClient80.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient80.OcxState")));
                    this.rdpClient80.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient80.TabIndex = 0;
                    this.rdpClient80.OnConnected += new EventHandler(RdpClient_OnConnected);
                    this.rdpClient80.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    this.rdpClient80.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    this.rdpClient80.OnLoginComplete += new EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient80);
                    break;
                case RDP_PROTOCOL.RDP_81:
                    this.rdpClient81 = new AxMSTSCLib.AxMsRdpClient8NotSafeForScripting();
                    this.rdpClient81.Enabled = true;
                    this.rdpClient81.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient81.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient81.Name = "rdpClient81";
                    this.rdpClient81.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient81.OcxState")));
                    this.rdpClient81.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient81.TabIndex = 0;
                    this.rdpClient81.OnConnected += new EventHandler(RdpClient_OnConnected);
                    this.rdpClient81.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    this.rdpClient81.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    this.rdpClient81.OnLoginComplete += new EventHandler(RdpClient_OnLoginComplete); ;
                    this.Controls.Add(this.rdpClient81);
                    break;
                case RDP_PROTOCOL.RDP_10:
                    this.rdpClient10 = new AxMSTSCLib.AxMsRdpClient9NotSafeForScripting();
                    this.rdpClient10.Enabled = true;
                    this.rdpClient10.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient10.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient10.Name = "rdpClient10";
                    this.rdpClient10.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient10.OcxState")));
                    this.rdpClient10.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient10.TabIndex = 0;
                    this.rdpClient10.OnConnected += new EventHandler(RdpClient_OnConnected);
                    this.rdpClient10.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    this.rdpClient10.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    this.rdpClient10.OnLoginComplete += new EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient10);
                    break;
                // Any version not listed above is treated as RDP_61, so for it rdpClient61 is the
                // field used everywhere.
                default:
                    this.rdpClient61 = new AxMSTSCLib.AxMsRdpClient5NotSafeForScripting();
                    this.rdpClient61.Enabled = true;
                    this.rdpClient61.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient61.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient61.Name = "rdpClient61";
                    this.rdpClient61.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient61.OcxState")));
                    this.rdpClient61.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient61.TabIndex = 0;
                    this.rdpClient61.OnConnected += new EventHandler(RdpClient_OnConnected);
                    this.rdpClient61.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    this.rdpClient61.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    this.rdpClient61.OnLoginComplete += new EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(this.rdpClient61);
                    break;
            }
        }
       

        /// <summary>
        /// Restarts the whole session after a display change, so the remote desktop size matches
        /// the new virtual screen.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            RDPReConnection();
        }

        /// <summary>
        /// Opens a fresh secure channel and closes any earlier one. The RDP session starts only
        /// when the new channel reports that it is connected.
        /// </summary>
        public void ServerConncetion()
        {
            // The old channel is closed with code 0 before its replacement is created. Callers
            // that restart detach its handlers first, so this close does not end the session.
            if (preSecureChannel != null)
            {
                preSecureChannel.CloseChannel(0);
                preSecureChannel = null;
            }

            preSecureChannel = new PreDataSecureChannel();

            // Subscribing before OpenChannel means a fast connect cannot be missed.
            preSecureChannel.OnConnected += new DCloudChannel.OnConnectHandler(PreSecureChannel_OnConnected);
            preSecureChannel.OnDisconnected += new DCloudChannel.OnDisconnectHandler(PreSecureChannel_OnDisconnected);

            preSecureChannel.OpenChannel();
        }

        /// <summary>
        /// Runs when the secure channel connects. It hands MSTSCStart to the UI thread, and if that
        /// throws it stops everything through MSTSCStop.
        /// </summary>
        private void PreSecureChannel_OnConnected(object sender)
        {
            this.connectionInfo.quamevelLog.logger.Info("SecureChannel과 연결되었습니다.");
            this.connectionInfo.LogSystemSend("SecureChannel과 연결되었습니다.");
            try
            {
                // Waits half a second before starting the RDP client.
                Thread.Sleep(500);

                // Reading Handle creates the window handle if it does not exist yet. Invoke needs
                // that handle to reach the UI thread.
                var parentHandle = this.Handle;

                // Invoke blocks until MSTSCStart has run on the thread that owns the form and its
                // ActiveX control.
                this.Invoke(new MethodInvoker(delegate { MSTSCStart(); }));
            }
            catch (Exception e)
            {
                this.connectionInfo.quamevelLog.logger.Error(e);

                // If Invoke or the start throws, everything stops: handlers are detached, RDP is
                // disconnected and the channel is closed, but DisconnectionEvent is not raised.
                MSTSCStop();
            }
        }

        /// <summary>
        /// The single exit path for a session. The channel, RdpClient_OnDisconnected and the
        /// PROGRAM_KIL and TIMEOUT messages all call it, each with its own code.
        /// </summary>
        private void PreSecureChannel_OnDisconnected(object sender, int dis_Code)
        {

            try
            {
                // The check and the set happen under the lock, so two threads arriving together
                // run the teardown only once. Later calls do nothing until MSTSCStart clears
                // closeState.
                lock (closeObject)
                {
                    if (!closeState)
                    {
                        // Set before RDPDisConnection, so the OnDisconnected event that the
                        // disconnect raises is ignored instead of re-entering here.
                        closeState = true;
                        RDPDisConnection();
                        // RDPDisConnection has already detached this channel's handlers, so
                        // closing it does not call this method again.
                        preSecureChannel.CloseChannel(0);
                        // The form closes before the warnings of DisconnectionEvent open, and after the wait popup:
                        // Mono will not close a form while another thread's modal dialog is active. A warning already
                        // open (the past-data holder's) would still keep it: its DialogResult ends it.
                        ExecuteForm.CloseAnnocerForm();
                        this.Close();
                        // Ends the modal loop from the UI thread's queue. It is skipped when no
                        // handle exists, because BeginInvoke needs one.
                        if (this.IsHandleCreated) this.BeginInvoke((MethodInvoker)(() => this.DialogResult = DialogResult.Cancel));
                        // Raised last, after the form is closed, with the caller's code. For
                        // example, the code is -7 when another connection took over the RDP
                        // session.
                        DisconnectionEvent?.Invoke(dis_Code);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sizes the borderless form over every monitor and then shows it modally. Exceptions from
        /// either step are swallowed, so the call just returns.
        /// </summary>
        public void ShowDialog(IWin32Window owner)
        {
            try
            {
                PreShow(owner);
                // Blocks until PreSecureChannel_OnDisconnected closes the form or sets its
                // DialogResult.
                base.ShowDialog(owner);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Covers the whole virtual screen. With a 1920x1080 monitor to the left of a 1920x1080
        /// primary, Location is (-1920, 0) and Size is 3840x1080.
        /// </summary>
        private void PreShow(IWin32Window owner)
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;

            var screen = SystemInformation.VirtualScreen;

            this.Location = screen.Location;
            this.Size = screen.Size;
        }

        /// <summary>
        /// Configures and connects the RDP control. It runs on the UI thread through Invoke from
        /// PreSecureChannel_OnConnected.
        /// </summary>
        public void MSTSCStart()
        {
            try
            {
                // Cleared so that disconnects of the new session reach RdpClient_OnDisconnected
                // and PreSecureChannel_OnDisconnected again.
                closeState = false;

                // Settings must be applied before RDPConnection calls Connect. An exception inside
                // RDPClientInit is logged there, so Connect still runs with whatever had been set.
                RDPClientInit();

                RDPConnection();
             }
            catch (Exception e)
            {
                this.connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        
       
        /// <summary>
        /// Applies the same connection settings to whichever control mstscVer selects. The cases
        /// differ only in the AdvancedSettings interface used and in how the network type and video
        /// mode are set.
        /// </summary>
        private void RDPClientInit()
        {

            try
            {
                // Logs the three security switches that decide clipboard, drive and printer
                // redirection below.
                this.connectionInfo.quamevelLog.logger.Info(string.Format("RemoteApp 연결 시작. 클립보드 : {0} / 드라이브 : {1} / 프린터 : {2}", this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp, this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp, this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp));
                this.connectionInfo.LogSystemSend(string.Format("RemoteApp 연결 시작. 클립보드 : {0} / 드라이브 : {1} / 프린터 : {2}", this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp, this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp, this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp));

                // Convert.ToInt32(true) is 1, the value that several integer-typed properties use
                // to mean on.
                int trueValue = Convert.ToInt32(true);
                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP_61:
                        // The non-scriptable interface gives access to the multimonitor,
                        // connection-bar and dynamic-redirection properties.
                        ocx = (IMsRdpClientNonScriptable5)rdpClient61.GetOcx();
                        
                        ocx.UseMultimon = true;
                        ocx.DisableConnectionBar = true;
                        ocx.RedirectDynamicDevices = true;
                        // Dynamic drive redirection follows the storage switch: "Y" or "y" turns
                        // it on and any other value turns it off. A null switch throws, and the
                        // outer catch logs it and stops configuring.
                        ocx.RedirectDynamicDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                        rdpClient61.Size = SystemInformation.VirtualScreen.Size;

                        // The four flags are ORed together: 0x80 | 0x10 | 0x100 | 0x8 gives 0x198.
                        rdpClient61.AdvancedSettings6.PerformanceFlags = 0x80;
                        rdpClient61.AdvancedSettings6.PerformanceFlags |= 0x10;
                        rdpClient61.AdvancedSettings6.PerformanceFlags |= 0x100;
                        rdpClient61.AdvancedSettings6.PerformanceFlags |= 0x8;

                        // The control stays hidden. In RemoteApp mode the server's programs appear
                        // as separate local windows.
                        rdpClient61.Visible = false;
                        rdpClient61.RemoteProgram.RemoteProgramMode = true;
                        // Loopback address, with the port taken from PreDataPort. The account
                        // comes from the pre-data fields of ADInfo.
                        rdpClient61.Server = SERVER_IP;
                        rdpClient61.UserName = this.connectionInfo.ADInfo.id_PreData;
                        rdpClient61.AdvancedSettings6.ClearTextPassword = this.connectionInfo.ADInfo.password_PreData;
                        rdpClient61.AdvancedSettings6.RDPPort = this.connectionInfo.PreDataPort;

                        rdpClient61.AdvancedSettings6.SmartSizing = true;
                        // The desktop is sized to the full virtual screen. RDPConnection sets
                        // these same values again just before Connect.
                        rdpClient61.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient61.DesktopHeight = SystemInformation.VirtualScreen.Height;

                        // Set to 1, so this form, not the control, owns the full-screen window.
                        rdpClient61.AdvancedSettings6.ContainerHandledFullScreen = 1;
                        try
                        {
                            // The "DZ" channel must be declared before Connect. It carries every
                            // message SendData writes and every message ServerMessageHandling
                            // reads.
                            rdpClient61.CreateVirtualChannels("DZ");
                        }
                        catch (Exception)
                        {
                            //MSTSC가 로컬보다 이전 버전인 경우 에러 발생
                        }
                        rdpClient61.ColorDepth = 32;

                        rdpClient61.AdvancedSettings6.EnableWindowsKey = trueValue;
                        rdpClient61.SecuredSettings2.KeyboardHookMode = trueValue;
                        // Client versions before 8.0 set the connection type through
                        // SetRdpProperty; later cases set NetworkConnectionType instead.
                        rdpClient61.MsRdpClientShell.SetRdpProperty("connection type", 6);

                        rdpClient61.AdvancedSettings6.CachePersistenceActive = trueValue;
                        // Auto-reconnect is off, so any drop raises OnDisconnected and ends the
                        // session through PreSecureChannel_OnDisconnected.
                        rdpClient61.AdvancedSettings6.EnableAutoReconnect = false;
                        rdpClient61.AdvancedSettings6.keepAliveInterval = 100;

                        // Each redirection follows its own switch, compared with "Y" ignoring
                        // case: ClipSetUp for the clipboard, StorageSetUp for drives and
                        // PrintSetUp for printers.
                        rdpClient61.AdvancedSettings6.RedirectClipboard = this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient61.AdvancedSettings6.RedirectDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient61.AdvancedSettings6.RedirectPrinters = this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;

                        // These device redirections are on whatever the security switches say.
                        rdpClient61.AdvancedSettings6.RedirectDevices = true;
                        rdpClient61.AdvancedSettings6.RedirectPOSDevices = true;
                        rdpClient61.AdvancedSettings6.RedirectPorts = true;
                        rdpClient61.AdvancedSettings6.RedirectSmartCards = true;
                        rdpClient61.AdvancedSettings6.AudioRedirectionMode = 0;
                        // Both spellings of this property exist on the interface, and both are set
                        // to 1.
                        rdpClient61.AdvancedSettings6.BitmapPersistence = 1;
                        rdpClient61.AdvancedSettings6.BitmapPeristence = 1;

                        break;
                    // Same settings as RDP_61, applied to the second version-5 control.
                    case RDP_PROTOCOL.RDP_70:
                        ocx = (IMsRdpClientNonScriptable5)rdpClient70.GetOcx();
                        
                        ocx.UseMultimon = true;
                        ocx.DisableConnectionBar = true;
                        ocx.RedirectDynamicDevices = true;
                        ocx.RedirectDynamicDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                        rdpClient70.Size = SystemInformation.VirtualScreen.Size;

                        rdpClient70.AdvancedSettings6.PerformanceFlags = 0x80;
                        rdpClient70.AdvancedSettings6.PerformanceFlags |= 0x10;
                        rdpClient70.AdvancedSettings6.PerformanceFlags |= 0x100;
                        rdpClient70.AdvancedSettings6.PerformanceFlags |= 0x8;

                        rdpClient70.Visible = false;
                        rdpClient70.RemoteProgram.RemoteProgramMode = true;
                        rdpClient70.Server = SERVER_IP;
                        rdpClient70.UserName = this.connectionInfo.ADInfo.id_PreData;
                        rdpClient70.AdvancedSettings6.ClearTextPassword = this.connectionInfo.ADInfo.password_PreData;
                        rdpClient70.AdvancedSettings6.RDPPort = this.connectionInfo.PreDataPort;

                        rdpClient70.AdvancedSettings6.SmartSizing = true;
                        rdpClient70.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient70.DesktopHeight = SystemInformation.VirtualScreen.Height;

                        rdpClient70.AdvancedSettings6.ContainerHandledFullScreen = 1;
                        try
                        {
                            rdpClient70.CreateVirtualChannels("DZ");
                        }
                        catch (Exception)
                        {
                            //MSTSC가 로컬보다 이전 버전인 경우 에러 발생
                        }
                        rdpClient70.ColorDepth = 32;

                        rdpClient70.AdvancedSettings6.EnableWindowsKey = trueValue;
                        rdpClient70.SecuredSettings2.KeyboardHookMode = trueValue;
                        rdpClient70.MsRdpClientShell.SetRdpProperty("connection type", 6);

                        rdpClient70.AdvancedSettings6.CachePersistenceActive = trueValue;
                        rdpClient70.AdvancedSettings6.EnableAutoReconnect = false;
                        rdpClient70.AdvancedSettings6.keepAliveInterval = 100;

                        rdpClient70.AdvancedSettings6.RedirectClipboard = this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient70.AdvancedSettings6.RedirectDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient70.AdvancedSettings6.RedirectPrinters = this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;

                        rdpClient70.AdvancedSettings6.RedirectDevices = true;
                        rdpClient70.AdvancedSettings6.RedirectPOSDevices = true;
                        rdpClient70.AdvancedSettings6.RedirectPorts = true;
                        rdpClient70.AdvancedSettings6.RedirectSmartCards = true;
                        rdpClient70.AdvancedSettings6.AudioRedirectionMode = 0;
                        rdpClient70.AdvancedSettings6.BitmapPersistence = 1;
                        rdpClient70.AdvancedSettings6.BitmapPeristence = 1;

                        break;
                    // Same settings as RDP_61, applied through AdvancedSettings7 on the version-6
                    // control.
                    case RDP_PROTOCOL.RDP_71:
                        ocx = (IMsRdpClientNonScriptable5)rdpClient71.GetOcx();
                        
                        ocx.UseMultimon = true;
                        ocx.DisableConnectionBar = true;
                        ocx.RedirectDynamicDevices = true;
                        ocx.RedirectDynamicDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                        rdpClient71.Size = SystemInformation.VirtualScreen.Size;

                        rdpClient71.AdvancedSettings7.PerformanceFlags = 0x80;
                        rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x10;
                        rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x100;
                        rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x8;

                        rdpClient71.Visible = false;
                        rdpClient71.RemoteProgram.RemoteProgramMode = true;
                        rdpClient71.Server = SERVER_IP;
                        rdpClient71.UserName = this.connectionInfo.ADInfo.id_PreData;
                        rdpClient71.AdvancedSettings7.ClearTextPassword = this.connectionInfo.ADInfo.password_PreData;
                        rdpClient71.AdvancedSettings7.RDPPort = this.connectionInfo.PreDataPort;

                        rdpClient71.AdvancedSettings7.SmartSizing = true;
                        rdpClient71.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient71.DesktopHeight = SystemInformation.VirtualScreen.Height;

                        rdpClient71.AdvancedSettings7.ContainerHandledFullScreen = 1;
                        try
                        {
                            rdpClient71.CreateVirtualChannels("DZ");
                        }
                        catch (Exception)
                        {
                            //MSTSC가 로컬보다 이전 버전인 경우 에러 발생
                        }
                        rdpClient71.ColorDepth = 32;

                        rdpClient71.AdvancedSettings7.EnableWindowsKey = trueValue;
                        rdpClient71.SecuredSettings2.KeyboardHookMode = trueValue;
                        rdpClient71.MsRdpClientShell.SetRdpProperty("connection type", 6);

                        rdpClient71.AdvancedSettings7.CachePersistenceActive = trueValue;
                        rdpClient71.AdvancedSettings7.EnableAutoReconnect = false;
                        rdpClient71.AdvancedSettings7.keepAliveInterval = 100;

                        rdpClient71.AdvancedSettings7.RedirectClipboard = this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient71.AdvancedSettings7.RedirectDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient71.AdvancedSettings7.RedirectPrinters = this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;

                        rdpClient71.AdvancedSettings7.RedirectDevices = true;
                        rdpClient71.AdvancedSettings7.RedirectPOSDevices = true;
                        rdpClient71.AdvancedSettings7.RedirectPorts = true;
                        rdpClient71.AdvancedSettings7.RedirectSmartCards = true;
                        rdpClient71.AdvancedSettings7.AudioRedirectionMode = 0;
                        rdpClient71.AdvancedSettings7.BitmapPersistence = 1;
                        rdpClient71.AdvancedSettings7.BitmapPeristence = 1;

                        break;
                    // From 8.0 onward the network type is set to LAN through
                    // NetworkConnectionType, and VideoPlaybackMode is set as well.
                    case RDP_PROTOCOL.RDP_80:
                        ocx = (IMsRdpClientNonScriptable5)rdpClient80.GetOcx();
                        
                        ocx.UseMultimon = true;
                        ocx.DisableConnectionBar = true;
                        ocx.RedirectDynamicDevices = true;
                        ocx.RedirectDynamicDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                        rdpClient80.Size = SystemInformation.VirtualScreen.Size;

                        rdpClient80.AdvancedSettings8.PerformanceFlags = 0x80;
                        rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x10;
                        rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x100;
                        rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x8;

                        rdpClient80.Visible = false;
                        rdpClient80.RemoteProgram.RemoteProgramMode = true;
                        rdpClient80.Server = SERVER_IP;
                        rdpClient80.UserName = this.connectionInfo.ADInfo.id_PreData;
                        rdpClient80.AdvancedSettings8.ClearTextPassword = this.connectionInfo.ADInfo.password_PreData;
                        rdpClient80.AdvancedSettings8.RDPPort = this.connectionInfo.PreDataPort;

                        rdpClient80.AdvancedSettings8.SmartSizing = true;
                        rdpClient80.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient80.DesktopHeight = SystemInformation.VirtualScreen.Height;

                        rdpClient80.AdvancedSettings8.ContainerHandledFullScreen = 1;
                        try
                        {
                            rdpClient80.CreateVirtualChannels("DZ");
                        }
                        catch (Exception)
                        {
                            //MSTSC가 로컬보다 이전 버전인 경우 에러 발생
                        }
                        rdpClient80.ColorDepth = 32;

                        rdpClient80.AdvancedSettings8.EnableWindowsKey = trueValue;
                        rdpClient80.SecuredSettings2.KeyboardHookMode = trueValue;
                        // Replaces the SetRdpProperty call that the older versions use.
                        rdpClient80.AdvancedSettings8.NetworkConnectionType = (uint)NETWORK_CONNECTION.LAN;

                        rdpClient80.AdvancedSettings8.CachePersistenceActive = trueValue;
                        rdpClient80.AdvancedSettings8.EnableAutoReconnect = false;
                        rdpClient80.AdvancedSettings8.keepAliveInterval = 100;

                        rdpClient80.AdvancedSettings8.RedirectClipboard = this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient80.AdvancedSettings8.RedirectDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient80.AdvancedSettings8.RedirectPrinters = this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;

                        rdpClient80.AdvancedSettings8.RedirectDevices = true;
                        rdpClient80.AdvancedSettings8.RedirectPOSDevices = true;
                        rdpClient80.AdvancedSettings8.RedirectPorts = true;
                        rdpClient80.AdvancedSettings8.RedirectSmartCards = true;
                        rdpClient80.AdvancedSettings8.AudioRedirectionMode = 0;
                        rdpClient80.AdvancedSettings8.VideoPlaybackMode = (uint)RDP_VIDEO_MODE.RDP_VIDEO_MODE_MCS_LATE;
                        rdpClient80.AdvancedSettings8.BitmapPersistence = 1;
                        rdpClient80.AdvancedSettings8.BitmapPeristence = 1;

                        break;
                    // Same settings as RDP_80, applied through AdvancedSettings9.
                    case RDP_PROTOCOL.RDP_81:
                        ocx = (IMsRdpClientNonScriptable5)rdpClient81.GetOcx();
                        
                        ocx.UseMultimon = true;
                        ocx.DisableConnectionBar = true;
                        ocx.RedirectDynamicDevices = true;
                        ocx.RedirectDynamicDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                        rdpClient81.Size = SystemInformation.VirtualScreen.Size;

                        rdpClient81.AdvancedSettings9.PerformanceFlags = 0x80;
                        rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x10;
                        rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x100;
                        rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x8;
                        
                        rdpClient81.Visible = false;
                        rdpClient81.RemoteProgram.RemoteProgramMode = true;
                        rdpClient81.Server = SERVER_IP;
                        rdpClient81.UserName = this.connectionInfo.ADInfo.id_PreData;
                        rdpClient81.AdvancedSettings9.ClearTextPassword = this.connectionInfo.ADInfo.password_PreData;
                        rdpClient81.AdvancedSettings9.RDPPort = this.connectionInfo.PreDataPort;

                        rdpClient81.AdvancedSettings9.SmartSizing = true;
                        rdpClient81.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient81.DesktopHeight = SystemInformation.VirtualScreen.Height;

                        rdpClient81.AdvancedSettings9.ContainerHandledFullScreen = 1;
                        try
                        {
                            rdpClient81.CreateVirtualChannels("DZ");
                        }
                        catch (Exception)
                        {
                            //MSTSC가 로컬보다 이전 버전인 경우 에러 발생
                        }
                        rdpClient81.ColorDepth = 32;

                        rdpClient81.AdvancedSettings9.EnableWindowsKey = trueValue;
                        rdpClient81.SecuredSettings2.KeyboardHookMode = trueValue;
                        rdpClient81.AdvancedSettings9.NetworkConnectionType = (uint)NETWORK_CONNECTION.LAN;

                        rdpClient81.AdvancedSettings9.CachePersistenceActive = trueValue;
                        rdpClient81.AdvancedSettings9.EnableAutoReconnect = false;
                        rdpClient81.AdvancedSettings9.keepAliveInterval = 100;

                        rdpClient81.AdvancedSettings9.RedirectClipboard = this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient81.AdvancedSettings9.RedirectDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient81.AdvancedSettings9.RedirectPrinters = this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;

                        rdpClient81.AdvancedSettings9.RedirectDevices = true;
                        rdpClient81.AdvancedSettings9.RedirectPOSDevices = true;
                        rdpClient81.AdvancedSettings9.RedirectPorts = true;
                        rdpClient81.AdvancedSettings9.RedirectSmartCards = true;
                        rdpClient81.AdvancedSettings9.AudioRedirectionMode = 0;
                        rdpClient81.AdvancedSettings9.VideoPlaybackMode = (uint)RDP_VIDEO_MODE.RDP_VIDEO_MODE_MCS_LATE;
                        rdpClient81.AdvancedSettings9.BitmapPersistence = 1;
                        rdpClient81.AdvancedSettings9.BitmapPeristence = 1;

                        break;
                    // Same settings as RDP_81, applied to the version-9 control.
                    case RDP_PROTOCOL.RDP_10:
                        ocx = (IMsRdpClientNonScriptable5)rdpClient10.GetOcx();
                        
                        ocx.UseMultimon = true;
                        ocx.DisableConnectionBar = true;
                        ocx.RedirectDynamicDevices = true;
                        ocx.RedirectDynamicDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                        rdpClient10.Size = SystemInformation.VirtualScreen.Size;

                        rdpClient10.AdvancedSettings9.PerformanceFlags = 0x80;
                        rdpClient10.AdvancedSettings9.PerformanceFlags |= 0x10;
                        rdpClient10.AdvancedSettings9.PerformanceFlags |= 0x100;
                        rdpClient10.AdvancedSettings9.PerformanceFlags |= 0x8;

                        rdpClient10.Visible = false;
                        rdpClient10.RemoteProgram.RemoteProgramMode = true;
                        rdpClient10.Server = SERVER_IP;
                        rdpClient10.UserName = this.connectionInfo.ADInfo.id_PreData;
                        rdpClient10.AdvancedSettings9.ClearTextPassword = this.connectionInfo.ADInfo.password_PreData;
                        rdpClient10.AdvancedSettings9.RDPPort = this.connectionInfo.PreDataPort;

                        rdpClient10.AdvancedSettings9.SmartSizing = true;
                        rdpClient10.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient10.DesktopHeight = SystemInformation.VirtualScreen.Height;

                        rdpClient10.AdvancedSettings9.ContainerHandledFullScreen = 1;
                        try
                        {
                            rdpClient10.CreateVirtualChannels("DZ");
                        }
                        catch (Exception)
                        {
                            //MSTSC가 로컬보다 이전 버전인 경우 에러 발생
                        }
                        rdpClient10.ColorDepth = 32;

                        rdpClient10.AdvancedSettings9.EnableWindowsKey = trueValue;
                        rdpClient10.SecuredSettings2.KeyboardHookMode = trueValue;
                        rdpClient10.AdvancedSettings9.NetworkConnectionType = (uint)NETWORK_CONNECTION.LAN;

                        rdpClient10.AdvancedSettings9.CachePersistenceActive = trueValue;
                        rdpClient10.AdvancedSettings9.EnableAutoReconnect = false;
                        rdpClient10.AdvancedSettings9.keepAliveInterval = 100;

                        rdpClient10.AdvancedSettings9.RedirectClipboard = this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient10.AdvancedSettings9.RedirectDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient10.AdvancedSettings9.RedirectPrinters = this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;

                        rdpClient10.AdvancedSettings9.RedirectDevices = true;
                        rdpClient10.AdvancedSettings9.RedirectPOSDevices = true;
                        rdpClient10.AdvancedSettings9.RedirectPorts = true;
                        rdpClient10.AdvancedSettings9.RedirectSmartCards = true;
                        rdpClient10.AdvancedSettings9.AudioRedirectionMode = 0;
                        rdpClient10.AdvancedSettings9.VideoPlaybackMode = (uint)RDP_VIDEO_MODE.RDP_VIDEO_MODE_MCS_LATE;
                        rdpClient10.AdvancedSettings9.BitmapPersistence = 1;
                        rdpClient10.AdvancedSettings9.BitmapPeristence = 1;
                        break;
                    // Fallback for unlisted versions. It matches the RDP_61 case and uses the
                    // rdpClient61 field that Init's default branch created.
                    default:
                        ocx = (IMsRdpClientNonScriptable5)rdpClient61.GetOcx();
                        
                        ocx.UseMultimon = true;
                        ocx.DisableConnectionBar = true;
                        ocx.RedirectDynamicDevices = true;
                        ocx.RedirectDynamicDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                        rdpClient61.Size = SystemInformation.VirtualScreen.Size;

                        rdpClient61.AdvancedSettings6.PerformanceFlags = 0x80;
                        rdpClient61.AdvancedSettings6.PerformanceFlags |= 0x10;
                        rdpClient61.AdvancedSettings6.PerformanceFlags |= 0x100;
                        rdpClient61.AdvancedSettings6.PerformanceFlags |= 0x8;

                        rdpClient61.Visible = false;
                        rdpClient61.RemoteProgram.RemoteProgramMode = true;
                        rdpClient61.Server = SERVER_IP;
                        rdpClient61.UserName = this.connectionInfo.ADInfo.id_PreData;
                        rdpClient61.AdvancedSettings6.ClearTextPassword = this.connectionInfo.ADInfo.password_PreData;
                        rdpClient61.AdvancedSettings6.RDPPort = this.connectionInfo.PreDataPort;

                        rdpClient61.AdvancedSettings6.SmartSizing = true;
                        rdpClient61.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient61.DesktopHeight = SystemInformation.VirtualScreen.Height;

                        rdpClient61.AdvancedSettings6.ContainerHandledFullScreen = 1;
                        try
                        {
                            rdpClient61.CreateVirtualChannels("DZ");
                        }
                        catch (Exception)
                        {
                            //MSTSC가 로컬보다 이전 버전인 경우 에러 발생
                        }
                        rdpClient61.ColorDepth = 32;

                        rdpClient61.AdvancedSettings6.EnableWindowsKey = trueValue;
                        rdpClient61.SecuredSettings2.KeyboardHookMode = trueValue;
                        rdpClient61.MsRdpClientShell.SetRdpProperty("connection type", 6);

                        rdpClient61.AdvancedSettings6.CachePersistenceActive = trueValue;
                        rdpClient61.AdvancedSettings6.EnableAutoReconnect = false;
                        rdpClient61.AdvancedSettings6.keepAliveInterval = 100;

                        rdpClient61.AdvancedSettings6.RedirectClipboard = this.connectionInfo.PreDataVmSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient61.AdvancedSettings6.RedirectDrives = this.connectionInfo.PreDataVmSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;
                        rdpClient61.AdvancedSettings6.RedirectPrinters = this.connectionInfo.PreDataVmSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase) ? true : false;

                        rdpClient61.AdvancedSettings6.RedirectDevices = true;
                        rdpClient61.AdvancedSettings6.RedirectPOSDevices = true;
                        rdpClient61.AdvancedSettings6.RedirectPorts = true;
                        rdpClient61.AdvancedSettings6.RedirectSmartCards = true;
                        rdpClient61.AdvancedSettings6.AudioRedirectionMode = 0;
                        rdpClient61.AdvancedSettings6.BitmapPersistence = 1;
                        rdpClient61.AdvancedSettings6.BitmapPeristence = 1;
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure part-way leaves the control only partly configured. MSTSCStart still
                // goes on to connect.
                this.connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Switches the chosen control to full screen at the virtual-screen size, hides the
        /// connection bar and connects. Errors are logged, and the session then simply does not
        /// start.
        /// </summary>
        public void RDPConnection()
        {
            try
            {
                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP_61:
                        // FullScreen here, together with ContainerHandledFullScreen from
                        // RDPClientInit, leaves the window sizing to this form.
                        rdpClient61.FullScreen = true;
                        rdpClient61.DesktopHeight = SystemInformation.VirtualScreen.Height;
                        rdpClient61.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient61.AdvancedSettings6.DisplayConnectionBar = false;
                        rdpClient61.Connect();
                        break;
                    case RDP_PROTOCOL.RDP_70:
                        rdpClient70.FullScreen = true;
                        rdpClient70.DesktopHeight = SystemInformation.VirtualScreen.Height;
                        rdpClient70.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient70.AdvancedSettings6.DisplayConnectionBar = false;
                        rdpClient70.Connect();
                        break;
                    case RDP_PROTOCOL.RDP_71:
                        rdpClient71.FullScreen = true;
                        rdpClient71.DesktopHeight = SystemInformation.VirtualScreen.Height;
                        rdpClient71.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        // The connection bar is turned off through AdvancedSettings6 in every case
                        // of this switch.
                        rdpClient71.AdvancedSettings6.DisplayConnectionBar = false;
                        rdpClient71.Connect();
                        break;
                    case RDP_PROTOCOL.RDP_80:
                        rdpClient80.FullScreen = true;
                        rdpClient80.DesktopHeight = SystemInformation.VirtualScreen.Height;
                        rdpClient80.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient80.AdvancedSettings6.DisplayConnectionBar = false;
                        rdpClient80.Connect();
                        break;
                    case RDP_PROTOCOL.RDP_81:
                        rdpClient81.FullScreen = true;
                        rdpClient81.DesktopHeight = SystemInformation.VirtualScreen.Height;
                        rdpClient81.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient81.AdvancedSettings6.DisplayConnectionBar = false;
                        rdpClient81.Connect();
                        break;
                    case RDP_PROTOCOL.RDP_10:
                        rdpClient10.FullScreen = true;
                        rdpClient10.DesktopHeight = SystemInformation.VirtualScreen.Height;
                        rdpClient10.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient10.AdvancedSettings6.DisplayConnectionBar = false;
                        // Only the version-9 control waits half a second before connecting.
                        Thread.Sleep(500);
                        rdpClient10.Connect();
                        break;
                    default:
                        rdpClient61.FullScreen = true;
                        rdpClient61.DesktopHeight = SystemInformation.VirtualScreen.Height;
                        rdpClient61.DesktopWidth = SystemInformation.VirtualScreen.Width;
                        rdpClient61.AdvancedSettings6.DisplayConnectionBar = false;
                        rdpClient61.Connect();
                        break;
                }
            }
            catch (Exception e)
            {
                this.connectionInfo.quamevelLog.logger.Error(e);
            }
        }
        
        /// <summary>
        /// Tears the session down and starts it again without ending it. The display-change handler
        /// calls it.
        /// </summary>
        public void RDPReConnection()
        {
            try
            {
                // Set first, so the disconnect caused below is not treated as a session end.
                // MSTSCStart clears it once the new channel connects.
                closeState = true;

                //프로그램 종료 메시지를 채널로 보냄.
                sendVirtualChannelData = new VirtualChannelData();
                // Tells the server-side program to quit while the channel still works.
                // SerializeVCData reads the object just created on this thread.
                SendData(MSG_TYPE.PROGRAM_KIL, SerializeVCData());
                // The old channel's handlers are detached, so closing it in ServerConncetion does
                // not call PreSecureChannel_OnDisconnected.
                preSecureChannel.OnConnected -= PreSecureChannel_OnConnected;
                preSecureChannel.OnDisconnected -= PreSecureChannel_OnDisconnected;
                RDPDisConnection();
                // Opens a new channel. Its OnConnected runs MSTSCStart, which reconfigures the
                // same control and connects it again.
                ServerConncetion();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Stops the session for good without raising DisconnectionEvent: handlers are detached,
        /// RDP is disconnected and the channel is closed.
        /// </summary>
        public void MSTSCStop()
        {
            try
            {
                // Keeps the disconnect below from reaching PreSecureChannel_OnDisconnected through
                // RdpClient_OnDisconnected.
                closeState = true;
                preSecureChannel.OnConnected -= PreSecureChannel_OnConnected;
                preSecureChannel.OnDisconnected -= PreSecureChannel_OnDisconnected;
                RDPDisConnection();
                preSecureChannel?.CloseChannel(0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends PROGRAM_KIL over the virtual channel, detaches the channel's handlers, disconnects
        /// the active control and waits until it reports no connection. Any exception ends the
        /// method quietly.
        /// </summary>
        private void RDPDisConnection()
        {
            try
            {
                //프로그램 종료 메시지를 채널로 보냄.
                sendVirtualChannelData = new VirtualChannelData();
                // Sent before Disconnect, because the virtual channel only works while the RDP
                // session is up.
                SendData(MSG_TYPE.PROGRAM_KIL, SerializeVCData());
                preSecureChannel.OnConnected -= PreSecureChannel_OnConnected;
                preSecureChannel.OnDisconnected -= PreSecureChannel_OnDisconnected;

                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP_61:
                        // Disconnect returns before the session is gone. The loop below polls
                        // every half second until Connected reads 0.
                        rdpClient61?.Disconnect();
                        do
                        {
                            Thread.Sleep(500);
                            // DoEvents pumps queued window messages so the control can finish
                            // disconnecting. Other queued UI events can also run here, including
                            // OnDisconnected, which the caller's closeState turns into a no-op.
                            Application.DoEvents();
                        }
                        while (rdpClient61?.Connected != 0);
                        
                        break;
                    case RDP_PROTOCOL.RDP_70:
                        rdpClient70?.Disconnect();
                        do
                        {
                            Thread.Sleep(500);
                            Application.DoEvents();
                        }
                        while (rdpClient70?.Connected != 0);

                        break;
                    case RDP_PROTOCOL.RDP_71:
                        rdpClient71?.Disconnect();
                        do
                        {
                            Thread.Sleep(500);
                            Application.DoEvents();
                        }
                        while (rdpClient71?.Connected != 0);

                        break;
                    case RDP_PROTOCOL.RDP_80:
                        rdpClient80?.Disconnect();
                        do
                        {
                            Thread.Sleep(500);
                            Application.DoEvents();
                        }
                        while (rdpClient80?.Connected != 0);

                        break;
                    case RDP_PROTOCOL.RDP_81:
                        rdpClient81?.Disconnect();
                        do
                        {
                            Thread.Sleep(500);
                            Application.DoEvents();
                        }
                        while (rdpClient81?.Connected != 0);

                        break;
                    case RDP_PROTOCOL.RDP_10:
                        rdpClient10?.Disconnect();
                        do
                        {
                            Thread.Sleep(500);
                            Application.DoEvents();
                        }
                        while (rdpClient10?.Connected != 0);

                        break;
                    default:
                        rdpClient61?.Disconnect();
                        do
                        {
                            Thread.Sleep(500);
                            Application.DoEvents();
                        }
                        while (rdpClient61?.Connected != 0);

                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        

        /// <summary>
        /// SmartA 표준 양식 파일 DragDrop
        /// </summary>
        /// <param name="e"></param>
        private void Form_PreDataMSTSC_DragDrop(object sender, DragEventArgs e)
        {
            // Sends the paths of files dropped on the form to the server as one DROP_FILE message.
            // All errors are logged.
            try
            {
                // Null when the drop holds no file list. Reading its Length then throws into the
                // catch below.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);

                string sendFiles = string.Empty;

                // If the only dropped entry equals this marker name exactly and exists as a file,
                // its lines replace the list and become the real paths.
                if (files.Length == 1 && files[0].Equals("DragNDrop_Melralia.MelraliaTransInfo", StringComparison.CurrentCultureIgnoreCase))
                {
                    this.connectionInfo.quamevelLog.logger.Info("스토리지 탐색기에서 DragDrop 이벤트가 발생했습니다.");
                    this.connectionInfo.LogSystemSend("스토리지 탐색기에서 DragDrop 이벤트가 발생했습니다.");
                    string filePath = files[0];
                    if (File.Exists(filePath))
                    {
                        files = File.ReadAllLines(filePath);
                    }
                }

                // Paths are joined with "|". For example, ["C:\a.txt", "D:\b.txt"] becomes
                // "C:\a.txt|D:\b.txt" once the trailing bar is cut.
                foreach (string path in files)
                {
                    sendFiles += string.Format("{0}|", path);
                }

                // With no paths, sendFiles is empty and Substring(0, -1) throws, which the catch
                // logs.
                sendFiles = sendFiles.Substring(0, sendFiles.Length - 1);

                this.connectionInfo.quamevelLog.logger.Info(String.Format("DragDrop 파일 : {0}", sendFiles));
                this.connectionInfo.LogSystemSend(String.Format("DragDrop 파일 : {0}", sendFiles));

                sendVirtualChannelData = new VirtualChannelData();
                sendVirtualChannelData.dropPath = sendFiles;
                // The server receives the static ownerHandle together with the joined paths.
                sendVirtualChannelData.Handle = Form_PreDataMSTSC.ownerHandle;
                SendData(MSG_TYPE.DROP_FILE, SerializeVCData());
            }
            catch (Exception ex)
            {
                this.connectionInfo.quamevelLog.logger.Error(ex);
            }
        }

        /// <summary>
        /// Wires drag and drop for a RemoteApp window that has just become active. It matches the
        /// local caption against the newest REMOTE_INFO entry, and on a match it replaces the
        /// window's drop target with a DragDropTarget bound to the remote handle.
        /// </summary>
        private void Shell_WindowActivated(IntPtr Handle)
        {
            try
            {
                string caption = string.Empty;
                // Captions longer than 255 characters are cut, because GetWindowText copies at
                // most 256 characters including the terminator.
                StringBuilder text = new StringBuilder(256);

                int WindowLong = GetWindowLong(Handle, PInvokeUtil.GWL_EXSTYLE);
                if (GetWindowText(Handle, text, 256) > 0)
                {
                    caption = text.ToString();

                    RemoteHandleInfo remoteHandleInfo = null;

                    // Only captions that carry this marker are treated as remote windows. Any
                    // other caption goes to the else branch.
                    if (caption.Contains("(원격)"))
                    {
                        int idx = 0;

                        // Waits up to ten rounds of 100 ms, about one second, for REMOTE_INFO
                        // entries. When entries exist they are all dequeued and only the last one
                        // is kept.
                        do
                        {
                            if (remoteHandleQueue.Count > 0)
                            {
                                while (remoteHandleQueue.Count > 0)
                                {
                                    remoteHandleInfo = remoteHandleQueue.Dequeue();
                                }
                                break;
                            }
                            else
                            {
                                Thread.Sleep(100);
                                idx++;
                            }
                        } while (idx < 10);

                        if (remoteHandleInfo != null)
                        {
                            // A match needs the caption to equal the remote caption plus the
                            // marker, ignoring case, or the remote caption to be "SendMsgWnd". For
                            // remote caption "Report", the local caption "Report(원격)" matches.
                            if (caption.Equals(string.Format("{0}(원격)", remoteHandleInfo.caption), StringComparison.CurrentCultureIgnoreCase) || remoteHandleInfo.caption.Equals("SendMsgWnd", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Throws ArgumentException for a handle that is already wired. The
                                // first catch absorbs it, before any drop target is replaced.
                                this.captionByHandle.Add(Handle, caption);

                                // The window's current OLE drop target has to be revoked before
                                // RegisterDragDrop can attach a new one.
                                RevokeDragDrop(Handle);

                                // Turns off the form's own drop handling once a remote window
                                // takes over drops.
                                base.AllowDrop = false;

                                // The remote handle arrives as decimal text. int.Parse throws on
                                // anything else, and the general catch logs it.
                                DragDropTarget dragDropTarget = new DragDropTarget(this, new IntPtr(int.Parse(remoteHandleInfo.handle)));

                                // RegisterDragDrop needs OLE initialized on a single-threaded
                                // apartment, so registration happens only when OleRequired reports
                                // STA.
                                if (Application.OleRequired() == System.Threading.ApartmentState.STA)
                                {
                                    RegisterDragDrop(Handle, dragDropTarget);
                                }
                            }
                        }


                    }
                    else
                    {
                        // A non-remote window discards the oldest pending entry. On an empty
                        // queue, Dequeue throws InvalidOperationException and the general catch
                        // logs it.
                        remoteHandleQueue.Dequeue();
                    }
                }
            }
            catch(ArgumentException)
            {
                //성능 향상을 위한 리소스 사용이 줄면 창이 변경이된 상황일 수 있음. 에러 처리.
            }
            catch (Exception e)
            {
                this.connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Lists the drive letters of volumes on disks whose MediaType contains "external" or whose
        /// InterfaceType contains "usb". It walks WMI from disk drive to partition to logical disk.
        /// </summary>
        private List<string> GetExternalDisk()
        {
            List<string> externalDisk = new List<string>();

            using (ManagementObjectSearcher diskDriveSearcher = new ManagementObjectSearcher("select DeviceID, MediaType,InterfaceType from Win32_DiskDrive"))
            {
                foreach (ManagementObject diskDrive in diskDriveSearcher.Get())
                {
                    string driveLetter = null;

                    // Finds each disk drive's partitions through Win32_DiskDriveToDiskPartition.
                    using (ManagementObjectSearcher usbDiskSearcher = new ManagementObjectSearcher(string.Format("associators of {{Win32_DiskDrive.DeviceID='{0}'}} where AssocClass = Win32_DiskDriveToDiskPartition", diskDrive["DeviceID"])))
                    {
                        foreach (ManagementObject usbDisk in usbDiskSearcher.Get())
                        {
                            if (usbDisk != null)
                            {
                                // Finds each partition's logical disks through
                                // Win32_LogicalDiskToPartition.
                                using (ManagementObjectSearcher volumeSearcher = new ManagementObjectSearcher(string.Format("associators of {{Win32_DiskPartition.DeviceID='{0}'}} where AssocClass= Win32_LogicalDiskToPartition", usbDisk["DeviceID"])))
                                {
                                    foreach (ManagementObject volume in volumeSearcher.Get())
                                    {
                                        if (volume != null)
                                        {
                                            // Looks up the logical disk by name to read its
                                            // DeviceID, such as "E:". Only the first result is
                                            // used.
                                            using (ManagementObjectSearcher labelSearcher = new ManagementObjectSearcher(string.Format("select DeviceID from Win32_LogicalDisk where Name='{0}'", volume["Name"])))
                                            {
                                                var labelEnumerator = labelSearcher.Get().GetEnumerator();
                                                labelEnumerator.MoveNext();
                                                ManagementObject label = (ManagementObject)labelEnumerator.Current;
                                                driveLetter = label["DeviceID"].ToString();
                                            }

                                            // A disk with two lettered partitions adds both
                                            // letters. A null MediaType or InterfaceType throws,
                                            // and the exception reaches the catch in
                                            // SendExternalDevice.
                                            if (diskDrive["MediaType"].ToString().ToLowerInvariant().Contains("external") ||
                                                diskDrive["InterfaceType"].ToString().ToLowerInvariant().Contains("usb"))
                                            {
                                                externalDisk.Add(driveLetter);
                                            }

                                        }
                                    }
                                }


                            }
                        }
                    }
                }
            }

            // The order follows WMI enumeration, and SendExternalDevice announces the first entry.
            return externalDisk;
        }

        /// <summary>
        /// Forwards a volume arrival or removal to the active control so dynamic drive redirection
        /// follows it. It then checks again which external drive to announce.
        /// </summary>
        private void OnDeviceChange(ref Message m)
        {
            try
            {
                switch (mstscVer)
                {
                    // WParam carries the device event and LParam points at the broadcast header;
                    // both are passed on unchanged.
                    case RDP_PROTOCOL.RDP_61:
                        ((IMsRdpClientNonScriptable5)rdpClient61?.GetOcx()).NotifyRedirectDeviceChange((uint)m.WParam.ToInt32(), (int)m.LParam);
                        break;
                    case RDP_PROTOCOL.RDP_70:
                        ((IMsRdpClientNonScriptable5)rdpClient70?.GetOcx()).NotifyRedirectDeviceChange((uint)m.WParam.ToInt32(), (int)m.LParam);
                        break;
                    case RDP_PROTOCOL.RDP_71:
                        ((IMsRdpClientNonScriptable5)rdpClient71?.GetOcx()).NotifyRedirectDeviceChange((uint)m.WParam.ToInt32(), (int)m.LParam);
                        break;
                    case RDP_PROTOCOL.RDP_80:
                        ((IMsRdpClientNonScriptable5)rdpClient80?.GetOcx()).NotifyRedirectDeviceChange((uint)m.WParam.ToInt32(), (int)m.LParam);
                        break;
                    case RDP_PROTOCOL.RDP_81:
                        ((IMsRdpClientNonScriptable5)rdpClient81?.GetOcx()).NotifyRedirectDeviceChange((uint)m.WParam.ToInt32(), (int)m.LParam);
                        break;
                    case RDP_PROTOCOL.RDP_10:
                        ((IMsRdpClientNonScriptable5)rdpClient10?.GetOcx()).NotifyRedirectDeviceChange((uint)m.WParam.ToInt32(), (int)m.LParam);
                        break;
                    default:
                        ((IMsRdpClientNonScriptable5)rdpClient61?.GetOcx()).NotifyRedirectDeviceChange((uint)m.WParam.ToInt32(), (int)m.LParam);
                        break;
                }

                // Logged for removals as well as arrivals, because WndProc sends both here.
                this.connectionInfo.quamevelLog.logger.Info("외부 저장장치 연결이 감지되었습니다.");
                this.connectionInfo.LogSystemSend("외부 저장장치 연결이 감지되었습니다.");
                // Compares the new external-drive list with redirect_USB and sends a connected or
                // disconnected message when the announced drive changes.
                SendExternalDevice();
            }
            catch (Exception e)
            {
                this.connectionInfo.quamevelLog.logger.Error(e);
            }
        }
        

        /// <summary>
        /// Maps the control's extended disconnect reason to a session-end code and ends the
        /// session. Drops that happen while closeState is set come from a deliberate close or
        /// restart and are ignored.
        /// </summary>
        private void RdpClient_OnDisconnected(object sender, AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEvent e)
        {
            if (!closeState)
            {
                try
                {
                    // Sets IsVCReceive, so nothing keeps waiting for a channel reply from a
                    // session that is gone.
                    VC_ReceiveTimerStop();

                    ExtendedDisconnectReasonCode discReason;
                    switch (mstscVer)
                    {
                        case RDP_PROTOCOL.RDP_61:
                            // Read from the field for this version. If that field is null, the
                            // access throws and the catch below logs it.
                            discReason = rdpClient61.ExtendedDisconnectReason;
                            break;
                        case RDP_PROTOCOL.RDP_70:
                            discReason = rdpClient70.ExtendedDisconnectReason;
                            break;
                        case RDP_PROTOCOL.RDP_71:
                            discReason = rdpClient71.ExtendedDisconnectReason;
                            break;
                        case RDP_PROTOCOL.RDP_80:
                            discReason = rdpClient80.ExtendedDisconnectReason;
                            break;
                        case RDP_PROTOCOL.RDP_81:
                            discReason = rdpClient81.ExtendedDisconnectReason;
                            break;
                        case RDP_PROTOCOL.RDP_10:
                            discReason = rdpClient10.ExtendedDisconnectReason;
                            break;
                        default:
                            discReason = rdpClient61.ExtendedDisconnectReason;
                            break;
                    }

                    this.connectionInfo.quamevelLog.logger.Info(String.Format("RDP Disconnection Reason : {0}", discReason.ToString()));
                    this.connectionInfo.LogSystemSend(String.Format("RDP Disconnection Reason : {0}", discReason.ToString()));
                    // The codes are -7 when another connection took over the session, -6 for an
                    // API disconnect, an API logoff or a server idle timeout, and -10 for every
                    // other reason.
                    if (discReason == ExtendedDisconnectReasonCode.exDiscReasonReplacedByOtherConnection)
                    {
                        // These log lines are written after the teardown, so they follow the
                        // DisconnectionEvent call.
                        PreSecureChannel_OnDisconnected(sender, -7);
                        this.connectionInfo.quamevelLog.logger.Info("다른 PC에서 접속해서 접속이 끊어졌습니다.");
                        this.connectionInfo.LogSystemSend("다른 PC에서 접속해서 접속이 끊어졌습니다.");
                    }
                    else if (discReason == ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedDisconnect
                            || discReason == ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedLogoff
                            || discReason == ExtendedDisconnectReasonCode.exDiscReasonServerIdleTimeout)
                    {
                        PreSecureChannel_OnDisconnected(sender, -6);
                        this.connectionInfo.quamevelLog.logger.Info("서버쪽 요청으로 접속이 끊어졌습니다.");
                        this.connectionInfo.LogSystemSend("서버쪽 요청으로 접속이 끊어졌습니다.");
                    }
                    else
                    {
                        PreSecureChannel_OnDisconnected(sender, -10);
                    }
                }
                catch (Exception exception)
                {
                    this.connectionInfo.quamevelLog.logger.Error(exception);
                }

            }
            
        }


        /// <summary>
        /// Once the RDP link is up, asks the server to start its channel program as a RemoteApp.
        /// Both argument strings are empty and neither is expanded.
        /// </summary>
        private void RdpClient_OnConnected(object sender, EventArgs e)
        {
            this.connectionInfo.quamevelLog.logger.Info("Remote Desktop 연결을 완료했습니다.");
            this.connectionInfo.LogSystemSend("Remote Desktop 연결을 완료했습니다.");
            try
            {
                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP_61:
                        // The executable path and working directory are fixed server-side paths;
                        // only the control used differs between cases.
                        rdpClient61?.RemoteProgram.ServerStartProgram("C:\\RemoteAppServer\\DCloudVirtualChannel.exe", "", "C:\\RemoteAppServer", false, "", false);
                        break;
                    case RDP_PROTOCOL.RDP_70:
                        rdpClient70?.RemoteProgram.ServerStartProgram("C:\\RemoteAppServer\\DCloudVirtualChannel.exe", "", "C:\\RemoteAppServer", false, "", false);
                        break;
                    case RDP_PROTOCOL.RDP_71:
                        rdpClient71?.RemoteProgram.ServerStartProgram("C:\\RemoteAppServer\\DCloudVirtualChannel.exe", "", "C:\\RemoteAppServer", false, "", false);
                        break;
                    case RDP_PROTOCOL.RDP_80:
                        rdpClient80?.RemoteProgram.ServerStartProgram("C:\\RemoteAppServer\\DCloudVirtualChannel.exe", "", "C:\\RemoteAppServer", false, "", false);
                        break;
                    case RDP_PROTOCOL.RDP_81:
                        rdpClient81?.RemoteProgram.ServerStartProgram("C:\\RemoteAppServer\\DCloudVirtualChannel.exe", "", "C:\\RemoteAppServer", false, "", false);
                        break;
                    case RDP_PROTOCOL.RDP_10:
                        rdpClient10?.RemoteProgram.ServerStartProgram("C:\\RemoteAppServer\\DCloudVirtualChannel.exe", "", "C:\\RemoteAppServer", false, "", false);
                        break;
                    default:
                        rdpClient61?.RemoteProgram.ServerStartProgram("C:\\RemoteAppServer\\DCloudVirtualChannel.exe", "", "C:\\RemoteAppServer", false, "", false);
                        break;
                }
                this.connectionInfo.quamevelLog.logger.Info("RemoteApp 실행 요청하였습니다.");
                this.connectionInfo.LogSystemSend("RemoteApp 실행 요청하였습니다.");
            }
            catch (Exception exception)
            {
                this.connectionInfo.quamevelLog.logger.Error(exception);
            }
        }

        /// <summary>
        /// Login succeeded: resets the shared disconnection counter to 0 and closes the waiting
        /// popup.
        /// </summary>
        private void RdpClient_OnLoginComplete(object sender, EventArgs e)
        {
            try
            {
                this.connectionInfo.quamevelLog.logger.Info("과거데이터 조회 Remote Desktop 로그인 완료했습니다.");
                this.connectionInfo.LogSystemSend("과거데이터 조회 Remote Desktop 로그인 완료했습니다.");
                this.connectionInfo.DisconnectionCount = 0;
                ExecuteForm.CloseAnnocerForm();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Every message on the "DZ" channel is a JSON string, handed straight to
        /// ServerMessageHandling.
        /// </summary>
        private void RdpClient_OnChannelReceivedData(object sender, AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEvent e)
        {
            ServerMessageHandling(e.data);
        }
        

        /// <summary>
        /// Only sets IsVCReceive on the shared ConnectionInfo to true. It starts or stops nothing
        /// itself.
        /// </summary>
        private void VC_ReceiveTimerStop()
        {
            try
            {
                this.connectionInfo.IsVCReceive = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Serializes the calling thread's sendVirtualChannelData, stamped with the OS info, then
        /// resets it to null. The field is thread-static, so the caller must fill it on the same
        /// thread or this throws.
        /// </summary>
        private string SerializeVCData()
        {
            sendVirtualChannelData.osType = ResourcesUtil.GetOSInfo();
            string vcData = JsonUtil.SerializeJSon(sendVirtualChannelData);
            // Reset so that each message starts from a new object and no field carries over into
            // the next message.
            sendVirtualChannelData = null;
            
            return vcData;
        }
        
        /// <summary>
        /// Frames a JSON body for the "DZ" channel. The header records the message type and the
        /// body's byte size after URL encoding, DataConvert joins header and encoded body, and
        /// "&amp;" ends the message.
        /// </summary>
        public void SendData(MSG_TYPE msg_type, string vcData)
        {
            Encoding encoding = Encoding.GetEncoding("ISO-8859-1");

            HEADER header_Vc = new HEADER();
            header_Vc.msgType = (int)msg_type;
            // URL encoding produces only ASCII, so under ISO-8859-1 the byte count equals the
            // character count. For example, "a b" encodes to "a+b", giving a bodySize of 3.
            header_Vc.bodySize = encoding.GetByteCount(HttpUtility.UrlEncode(vcData));

            // One send at a time, because the UI thread and the finishing threads of file batches
            // can both reach this point.
            lock (this.vcObject)
            {
                SendOnVirtualChannel(string.Format("{0}&", VirtualChannelMsgHandler.DataConvert(header_Vc, HttpUtility.UrlEncode(vcData))));
            }
        }




        /// <summary>
        /// Decodes one JSON message from the server and acts on its msgType. Any exception,
        /// including an unknown type name, sets IsVCReceive, closes the popup and is logged.
        /// </summary>
        private void ServerMessageHandling(string serverMsg)
        {
            try
            {
                VirtualChannelData receiveVirtualChannelData = JsonUtil.DeserializeJson<VirtualChannelData>(serverMsg);

                // The waiting popup closes on every message, whatever its type.
                ExecuteForm.CloseAnnocerForm();

                // Enum.Parse here is case-sensitive and throws for any name that MSG_TYPE does not
                // have.
                MSG_TYPE msgType = (MSG_TYPE)Enum.Parse(typeof(MSG_TYPE), receiveVirtualChannelData.msgType);

                switch (msgType)
                {
                    // The server side is ready, so this case sends the session data, the NPKI
                    // folder and the current external drive, then flags the channel as connected.
                    case MSG_TYPE.MSTSC_INIT_OK:
                        SendVirtualChannelInit();
                        SendNPKIPath(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "Low\\NPKI");
                        SendExternalDevice();
                        this.connectionInfo.IsPreDataVirtualChannelConnection = true;

                        ExecuteForm.CloseAnnocerForm();
                        break;
                    case MSG_TYPE.SERVER_NEGOTIATION:
                        // Stored so that later session messages built by SendVirtualChannelInit
                        // carry the server's sequence number.
                        this.connectionInfo.SequenceNum = receiveVirtualChannelData.sNum;
                        break;
                    case MSG_TYPE.PRE_SMARTA_RUN_OK:
                        VC_ReceiveTimerStop();
                        this.connectionInfo.quamevelLog.logger.Info("과거데이터조회용 SmartA 실행을 완료했습니다.");
                        this.connectionInfo.LogSystemSend("과거데이터조회용 SmartA 실행을 완료했습니다.");
                        this.connectionInfo.IsPreDataSmartARun = true;
                        break;
                    case MSG_TYPE.VM_HASHKEY_ERR:
                        VC_ReceiveTimerStop();
                        // Shows a notice only; the session stays open.
                        ExecuteForm.Run_InfoForm(Resources.Program_Unauthorized);
                        
                        break;
                    case MSG_TYPE.PROGRAM_KIL:
                        VC_ReceiveTimerStop();
                        // The server asked to end, so the session closes with code -10.
                        PreSecureChannel_OnDisconnected(this, -10);
                        break;
                    case MSG_TYPE.VM_SET_NONE:
                        VC_ReceiveTimerStop();
                        ExecuteForm.Run_WaringForm("E037", Resources.Program_Not_Setup);
                        break;
                    case MSG_TYPE.OPEN_WEBPAGE:
                        string url = receiveVirtualChannelData.msgURL.Replace("&amp;", "&");

                        if (url.Contains("http://") || url.Contains("https://"))
                        {
                            ProcessUtil.ProcessStart(url, true);
                        }
                        break;
                    case MSG_TYPE.CLIENT_EXE_RUN:
                        // The parameter and the print-file text are joined with no separator and
                        // passed through QuoteArgument as one argument.
                        ProcessUtil.ProcessStart(receiveVirtualChannelData.msgPath, Form_CloudApp.QuoteArgument(receiveVirtualChannelData.msgParameter + receiveVirtualChannelData.msgPrintFile), true);
                        this.connectionInfo.quamevelLog.logger.Info(String.Format("sendFileExcutePath : {0} / param : {1}", receiveVirtualChannelData.msgPath, receiveVirtualChannelData.msgParameter));
                        this.connectionInfo.LogSystemSend(String.Format("sendFileExcutePath : {0} / param : {1}", receiveVirtualChannelData.msgPath, receiveVirtualChannelData.msgParameter));
                        break;
                    case MSG_TYPE.TSCLIENT_PRINT:
                        try
                        {
                            this.connectionInfo.quamevelLog.logger.Info(string.Format("tsclient를 사용한 Print 시작 : {0}", receiveVirtualChannelData.msgParameter));
                            this.connectionInfo.LogSystemSend(string.Format("tsclient를 사용한 Print 시작 : {0}", receiveVirtualChannelData.msgParameter));
                            // Printing runs on its own STA background thread so the UI thread is
                            // not blocked. The thread ends when the process ends.
                            VirtualPrinter virtualPrinter = new VirtualPrinter();
                            virtualPrinter.filepath = receiveVirtualChannelData.msgParameter;
                            Thread printThread = new Thread(new ThreadStart(virtualPrinter.PrintStart));
                            printThread.SetApartmentState(ApartmentState.STA);
                            printThread.IsBackground = true;
                            printThread.Start();
                        }
                        catch (Exception e)
                        {
                            this.connectionInfo.quamevelLog.logger.Error(e);
                        }
                        break;
                    case MSG_TYPE.PRINT_SEND:

                        this.connectionInfo.quamevelLog.logger.Info("FileChannel을 사용한 Print 시작");
                        this.connectionInfo.LogSystemSend("FileChannel을 사용한 Print 시작");
                        // Fetches the remote file to "<system drive>:\print_temp\<name>". For
                        // "D:\out\r.pdf" with drive label "C", the target is
                        // "C:\print_temp\r.pdf", and Remove is set on it.
                        FileChannelInfo fileChannel_Info = new FileChannelInfo
                        {
                            Type = FileChannelType.ServerToClient.ToString(),
                            File = receiveVirtualChannelData.msgParameter,
                            FileLength = 0,
                            Path = string.Format("{0}:\\print_temp\\{1}", ResourcesUtil.GetSystemDriveLabel(), Path.GetFileName(receiveVirtualChannelData.msgParameter)),
                            Remove = true
                        };

                        // A one-file batch. File_Send captures it, and the finishing thread prints
                        // the queued path once the file channel closes.
                        countEvent = new CountdownEvent(1);
                        // Queued before the transfer starts, so the path is there when the
                        // finishing thread dequeues it.
                        fileInfoQueue.Enqueue(fileChannel_Info.Path);
                        Action[] actions = new Action[]
                        {
                        delegate
                        {
                            File_Send(fileChannel_Info, FileChannelType.VirtualPrinter);
                        }
                        };

                        DCloudParallel.Invoke(actions);
                        break;
                    case MSG_TYPE.CLIENT_TRANSPARENCY:
                        ExecuteForm.Run_InfoForm("");
                        break;
                    case MSG_TYPE.VM_PRINT_AUTHERR:
                        //print hashkey Err -> error message(print hashkey err)
                        ExecuteForm.Run_InfoForm(Resources.Print_Unauthorized);
                        break;
                    case MSG_TYPE.CLINET_EXE_ERR:
                        VC_ReceiveTimerStop();
                        ExecuteForm.Run_WaringForm("", Resources.Application_Run_Error);
                        break;
                    case MSG_TYPE.TIMEOUT:
                        //Timeout으로 인한 연결 종료
                        VC_ReceiveTimerStop();
                        // Ends the session with code -9 before the warning is shown.
                        PreSecureChannel_OnDisconnected(this, -9);
                        ExecuteForm.Run_WaringForm("E034", Resources.Session_Expired);
                        break;
                    // Queues the remote window's handle and caption, then checks the current
                    // foreground window at once, because the matching local window may already be
                    // active.
                    case MSG_TYPE.REMOTE_INFO:
                        {
                            RemoteHandleInfo remoteHandleInfo = new RemoteHandleInfo();
                            remoteHandleInfo.handle = receiveVirtualChannelData.Handle;
                            remoteHandleInfo.caption = receiveVirtualChannelData.Caption;
                            this.remoteHandleQueue.Enqueue(remoteHandleInfo);
                            IntPtr foregroundWindow = GetForegroundWindow();
                            Shell_WindowActivated(foregroundWindow);
                            break;
                        }
                    case MSG_TYPE.DRDESIGNER_START:
                        {
                            // Compares the server's version date, entry [1] of msgDRdesigner, with
                            // the first line of the local DRD_VP_UPDATE.txt. A server date no
                            // later than the local one gets an immediate "true" reply.
                            string vpDir = string.Format("{0}:\\DRDesigner\\VirturePrint", ResourcesUtil.GetSystemDriveLabel());
                            string vpUpdate = string.Format("{0}\\DRD_VP_UPDATE.txt", vpDir);

                            var fileInfo = new FileInfo(vpUpdate);

                            if (fileInfo.Exists)
                            {
                                StreamReader sr = new StreamReader(vpUpdate);
                                // Convert.ToDateTime uses the current culture, so both dates must
                                // be in a format it can read; otherwise the outer catch logs the
                                // error.
                                var serverFileDate = Convert.ToDateTime(receiveVirtualChannelData.msgDRdesigner[1]);
                                var clientFileDate = Convert.ToDateTime(sr.ReadLine());
                                sr.Dispose();

                                if (DateTime.Compare(serverFileDate, clientFileDate) <= 0)
                                {
                                    this.connectionInfo.quamevelLog.logger.Info(string.Format("drDesigner 버전이 서버와 일치합니다. : {0}", clientFileDate.ToString()));
                                    this.connectionInfo.LogSystemSend(string.Format("drDesigner 버전이 서버와 일치합니다. : {0}", clientFileDate.ToString()));
                                    sendVirtualChannelData = new VirtualChannelData();
                                    sendVirtualChannelData.msgResult = "true";
                                    SendData(MSG_TYPE.DRDESIGNER_START, SerializeVCData());

                                    // Return instead of break; nothing in the method follows the
                                    // switch.
                                    return;
                                }
                            }

                            this.connectionInfo.quamevelLog.logger.Info("drDesigner 업데이트를 시작합니다.");
                            this.connectionInfo.LogSystemSend("drDesigner 업데이트를 시작합니다.");

                            // Entry [1] held the date. Renaming it to the version file's name adds
                            // that file to the download, so the new date is stored locally once it
                            // arrives.
                            receiveVirtualChannelData.msgDRdesigner[1] = "DRD_VP_UPDATE.txt";

                            // Entry [0] is the server folder, removed so the list holds only file
                            // names. For ["S:\vp", "<date>", "a.dll"], the files become
                            // "DRD_VP_UPDATE.txt" and "a.dll", each read from "S:\vp\<name>".
                            string pathName = receiveVirtualChannelData.msgDRdesigner[0];
                            receiveVirtualChannelData.msgDRdesigner.RemoveAt(0);

                            List<FileChannelInfo> fileChannelInfoList = new List<FileChannelInfo>();

                            foreach (string file in receiveVirtualChannelData.msgDRdesigner)
                            {
                                FileChannelInfo item = new FileChannelInfo
                                {
                                    Type = FileChannelType.ServerToClient.ToString(),
                                    File = string.Format("{0}\\{1}", pathName, file),
                                    FileLength = 0,
                                    Path = string.Format("{0}:\\DRDesigner\\VirturePrint\\{1}", ResourcesUtil.GetSystemDriveLabel(), file),
                                    Remove = false
                                };

                                // Any target that falls outside vpDir, for example one from a name
                                // containing "..\", is left out of the batch.
                                if (Form_CloudApp.IsInFolder(item.Path, vpDir))
                                    fileChannelInfoList.Add(item);
                            }

                            this.connectionInfo.quamevelLog.logger.Info(string.Format("drDesigner 파일수 : {0}", fileChannelInfoList.Count));
                            this.connectionInfo.LogSystemSend(string.Format("drDesigner 파일수 : {0}", fileChannelInfoList.Count));

                            // Sized to the files kept. If none are kept, nothing is sent and no
                            // "true" reply follows.
                            countEvent = new CountdownEvent(fileChannelInfoList.Count);

                            // Each file goes through File_Send. The first file of the batch starts
                            // the single finishing thread, which replies once every file channel
                            // has closed.
                            Parallel.ForEach(fileChannelInfoList, item => File_Send(item, FileChannelType.DRDesigner));

                            break;
                        }
                    case MSG_TYPE.FILE_CHANNEL:
                        // One countdown entry for each listed file.
                        countEvent = new CountdownEvent(receiveVirtualChannelData.fileChannelInfoList.Count);
                        // The type is compared by value: the enum's name for DRF or RDF may be any of its aliases.
                        Enum.TryParse(receiveVirtualChannelData.fileChannelType, true, out FileChannelType channelType);

                        // DRF files get the system drive label prefixed to their path, and that
                        // path is queued. RDF files queue msgParameter, the path and a closing \"
                        // instead. Other types send nothing, so their entries never signal the
                        // countdown.
                        Parallel.ForEach(receiveVirtualChannelData.fileChannelInfoList, fileChannelInfo => 
                        {
                            if (channelType == FileChannelType.DRF)
                            {
                                // With label "C" and path ":\x\a.drf", the result is "C:\x\a.drf".
                                fileChannelInfo.Path = string.Format("{0}{1}", ResourcesUtil.GetSystemDriveLabel(), fileChannelInfo.Path);
                                fileInfoQueue.Enqueue(fileChannelInfo.Path);
                                File_Send(fileChannelInfo, FileChannelType.DRF);
                            }
                            else if (channelType == FileChannelType.RDF)
                            {
                                fileChannelInfo.Path = string.Format("{0}{1}", ResourcesUtil.GetSystemDriveLabel(), fileChannelInfo.Path);
                                fileInfoQueue.Enqueue(string.Format("{0}{1}\\\"", receiveVirtualChannelData.msgParameter, fileChannelInfo.Path));
                                File_Send(fileChannelInfo, FileChannelType.RDF);
                            }
                        });
                        
                        break;
                }
            }
            catch (Exception e)
            {
                // Clears the waiting flag and the popup so a bad message does not leave them
                // hanging.
                VC_ReceiveTimerStop();
                ExecuteForm.CloseAnnocerForm();
                this.connectionInfo.quamevelLog.logger.Error(e);
            }
        }

        /// <summary>
        /// Opens one file channel for one file and ties its close to the request's countdown. It
        /// starts a finishing thread for every DRF and RDF file, but for other types only for the
        /// first file of a batch.
        /// </summary>
        private void File_Send(FileChannelInfo fileChannel_Info, FileChannelType fileChannelType)
        {
            // Each file gets its own channel object, tagged "PreData".
            var fileChannel = new FileChannel(fileChannel_Info, "PreData");
            // The request's own countdown: a later request replaces countEvent, not the one its files signal and its threads wait for.
            var batch = countEvent;
            // The sender and the code are ignored; each close signals the captured batch exactly
            // once.
            fileChannel.OnDisconnected += (sender, dis_Code) => FileChannel_OnDisconnected(batch);

            // One finishing thread per batch for the answers, so a batch of files gets one "true"; each printed file keeps its own.
            if (fileChannelType == FileChannelType.DRF || fileChannelType == FileChannelType.RDF || Interlocked.Exchange(ref finallyEvent, batch) != batch)
            {
                // Trace for a three-file DRDesigner batch B: the first call swaps B into
                // finallyEvent and gets the earlier batch back, so a thread starts. The next two
                // calls get B back and start none.
                var finallyThread = new Thread(() => DCloudPrintFinally(fileChannelType, batch));
                finallyThread.IsBackground = true;
                finallyThread.Start();
            }
            // Opened after the finishing thread is already waiting; the channel's disconnection
            // signals the batch.
            fileChannel.OpenChannel();
        }

        /// <summary>
        /// One signal for each closed file channel. A signal past zero throws
        /// InvalidOperationException, which is swallowed.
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
        /// Runs on its own background thread. It waits until every file in the batch has closed its
        /// channel, then replies to the server or starts the viewer or printer for that type.
        /// </summary>
        private void DCloudPrintFinally(FileChannelType fileChannelType, CountdownEvent batch)
        {
            // Blocks for good if a file never closes its channel. The background flag keeps such a
            // thread from holding the process open.
            batch.Wait();
            


            switch (fileChannelType)
            {
                case FileChannelType.DRDesigner:
                    {
                        this.connectionInfo.quamevelLog.logger.Info("drDesigner 업데이트가 완료되었습니다.");
                        this.connectionInfo.LogSystemSend("drDesigner 업데이트가 완료되었습니다.");
                        // A new thread has its own thread-static instance, which starts at null,
                        // so it is filled here before SerializeVCData.
                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.msgResult = "true";
                        SendData(MSG_TYPE.DRDESIGNER_START, SerializeVCData());
                        break;
                    }
                // ServerToClient and ClientToServer also reply with DRDESIGNER_START, the same
                // reply as a DRDesigner update.
                case FileChannelType.ServerToClient:
                    {
                        this.connectionInfo.quamevelLog.logger.Info("ServerToClient 전송 완료되었습니다.");
                        this.connectionInfo.LogSystemSend("ServerToClient 전송 완료되었습니다.");
                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.msgResult = "true";
                        SendData(MSG_TYPE.DRDESIGNER_START, SerializeVCData());
                        break;
                    }
                case FileChannelType.ClientToServer:
                    {
                        this.connectionInfo.quamevelLog.logger.Info("ClientToServer 전송 완료되었습니다.");
                        this.connectionInfo.LogSystemSend("ClientToServer 전송 완료되었습니다.");
                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.msgResult = "true";
                        SendData(MSG_TYPE.DRDESIGNER_START, SerializeVCData());
                        break;
                    }
                case FileChannelType.DRF:
                    {
                        this.connectionInfo.quamevelLog.logger.Info("DRF 인쇄를 시작합니다.");
                        this.connectionInfo.LogSystemSend("DRF 인쇄를 시작합니다.");
                        try
                        {
                            // Pauses 100 ms, then takes one path from the shared queue, first in,
                            // first out. A batch of N DRF files runs N threads that all wake
                            // together and take one path each.
                            Thread.Sleep(100);
                            fileInfoQueue.TryDequeue(out string drfFile);
                            // An empty queue leaves drfFile null, and null is passed on as the
                            // argument.
                            ProcessUtil.ProcessStart(string.Format("{0}:\\DRDesigner\\VirturePrint\\ViewerStarter.exe", ResourcesUtil.GetSystemDriveLabel()), drfFile, false);
                        }
                        catch (Exception e)
                        {
                            this.connectionInfo.quamevelLog.logger.Error(e);
                        }
                        break;
                    }
                case FileChannelType.RDF:
                    {
                        this.connectionInfo.quamevelLog.logger.Info("RDF 인쇄를 시작합니다.");
                        this.connectionInfo.LogSystemSend("RDF 인쇄를 시작합니다.");
                        try
                        {
                            // The dequeued text already carries msgParameter and the trailing \"
                            // added in ServerMessageHandling.
                            fileInfoQueue.TryDequeue(out string rdfFile);
                            ProcessUtil.ProcessStart(string.Format("{0}:\\MelraliaBizon\\DUZONiPLUS\\Virtualprinter\\PDFPrinter.exe", ResourcesUtil.GetSystemDriveLabel()), rdfFile, false);
                        }
                        catch (Exception e)
                        {
                            this.connectionInfo.quamevelLog.logger.Error(e);
                        }
                        break;
                    }
                case FileChannelType.VirtualPrinter:
                    {
                        // VirtualPrinter batches hold one file, so one path is taken and printed
                        // on a new STA background thread.
                        fileInfoQueue.TryDequeue(out string printFile);
                        VirtualPrinter virtualPrinter = new VirtualPrinter();
                        virtualPrinter.filepath = printFile;
                        Thread printThread = new Thread(new ThreadStart(virtualPrinter.PrintStart));
                        printThread.SetApartmentState(ApartmentState.STA);
                        printThread.IsBackground = true;
                        printThread.Start();
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes one framed message to the "DZ" channel of the active control. Errors, such as
        /// sending while disconnected, are logged.
        /// </summary>
        private void SendOnVirtualChannel(string vcData)
        {
            try
            {
                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP_61:
                        rdpClient61?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    case RDP_PROTOCOL.RDP_70:
                        rdpClient70?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    case RDP_PROTOCOL.RDP_71:
                        rdpClient71?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    case RDP_PROTOCOL.RDP_80:
                        rdpClient80?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    case RDP_PROTOCOL.RDP_81:
                        rdpClient81?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    case RDP_PROTOCOL.RDP_10:
                        rdpClient10?.SendOnVirtualChannel("DZ", vcData);
                        break;
                    default:
                        rdpClient61?.SendOnVirtualChannel("DZ", vcData);
                        break;
                }
            }
            catch (Exception e)
            {
                this.connectionInfo.quamevelLog.logger.Error(e);
            }
        }
        
        /// <summary>
        /// Builds the session message and sends it as PRE_CLIENT_MSTSC_RUN. It carries local
        /// folders, client version, network identity, keys, account, security switches, company and
        /// pre-data fields, and appID "100".
        /// </summary>
        private void SendVirtualChannelInit()
        {
            sendVirtualChannelData = new VirtualChannelData();
            sendVirtualChannelData.desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            sendVirtualChannelData.documentPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The version is detected again here instead of being read from mstscVer.
            sendVirtualChannelData.rdpProtocol = ResourcesUtil.MSTSC_VersionCheck().ToString();
            sendVirtualChannelData.IP = connectionInfo.LocalIP;
            sendVirtualChannelData.Mac = connectionInfo.LocalMac;
            sendVirtualChannelData.rKey = connectionInfo.RandomKey;
            sendVirtualChannelData.sNum = connectionInfo.SequenceNum;
            sendVirtualChannelData.tID = connectionInfo.TokenID;
            sendVirtualChannelData.userID = connectionInfo.UserID;
            sendVirtualChannelData.adID = connectionInfo.ADInfo.id_PreData;
            sendVirtualChannelData.adPW = connectionInfo.ADInfo.password_PreData;
            sendVirtualChannelData.printerUse = connectionInfo.PreDataVmSecurityInfo.PrintSetUp;
            sendVirtualChannelData.driveUse = connectionInfo.PreDataVmSecurityInfo.StorageSetUp;
            // SerializeVCData sets osType again from the same call.
            sendVirtualChannelData.osType = ResourcesUtil.GetOSInfo();
            sendVirtualChannelData.globalType = GlobalSettingUtil.GetGlobalType(connectionInfo.ServerDomain);
            sendVirtualChannelData.companyNo = connectionInfo.CompanyNo;
            sendVirtualChannelData.PreDataYear = connectionInfo.PreDataYear;
            sendVirtualChannelData.PreDataGisu = connectionInfo.PreDataGisu;
            sendVirtualChannelData.DefaultGisu = connectionInfo.DefaultGisu;
            sendVirtualChannelData.PreDataCcode = connectionInfo.PreDataCcode;
            sendVirtualChannelData.employeeNo = connectionInfo.EmployeeNo;
            sendVirtualChannelData.PreDataCname = connectionInfo.PreDataCname;
            sendVirtualChannelData.hashKey = connectionInfo.HashKey;
            sendVirtualChannelData.appID = "100";

            SendData(MSG_TYPE.PRE_CLIENT_MSTSC_RUN, SerializeVCData());
        }
        
        /// <summary>
        /// Public entry point that passes printer information to the server as PRINT_INFO.
        /// </summary>
        public void SendPrinterInfo(string printerInfo)
        {
            sendVirtualChannelData = new VirtualChannelData();
            sendVirtualChannelData.printInfo = printerInfo;

            SendData(MSG_TYPE.PRINT_INFO, SerializeVCData());
        }

        /// <summary>
        /// Sends the local NPKI folder path as SEND_NPKI.
        /// </summary>
        private void SendNPKIPath(string path)
        {
            sendVirtualChannelData = new VirtualChannelData();
            sendVirtualChannelData.npki = path;

            SendData(MSG_TYPE.SEND_NPKI, SerializeVCData());
        }

        /// <summary>
        /// Keeps at most one external drive announced to the server. It announces the first drive
        /// found when none is announced, and sends a disconnect notice when the announced drive is
        /// gone.
        /// </summary>
        private void SendExternalDevice()
        {
            try
            {
                bool isContains = false;

                // The WMI walk can throw, for example on a null MediaType. The catch below then
                // logs it, and no message is sent.
                List<string> externalDrives = GetExternalDisk();

                // Example: with nothing announced and drives ["E:", "F:"], "\\tsclient\E" is sent
                // as connected and redirect_USB becomes "E:". F: is not announced while E:
                // remains.
                if (string.IsNullOrEmpty(redirect_USB))
                {
                    if (externalDrives.Count > 0)
                    {
                        // Removes the colon to build the redirected drive's share path, so "E:"
                        // becomes "\\tsclient\E".
                        string redirectionPath = string.Format("\\\\tsclient\\{0}", externalDrives[0].Replace(":", ""));

                        this.connectionInfo.quamevelLog.logger.Info(string.Format("USB Redirection Drive : {0}", redirectionPath));
                        this.connectionInfo.LogSystemSend(string.Format("USB Redirection Drive : {0}", redirectionPath));
                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.usb = redirectionPath;
                        SendData(MSG_TYPE.EXTERNAL_DEVICE_CONNECTED, SerializeVCData());

                        // Stored with its colon, the same form GetExternalDisk returns, so the
                        // later comparison lines up.
                        redirect_USB = externalDrives[0];

                        isContains = true;
                    }
                    else
                    {
                        isContains = false;
                    }
                }
                else
                {
                    isContains = false;

                    // The announced letter is matched against the current list, ignoring case.
                    if (externalDrives.Count > 0)
                    {
                        foreach (string drive in externalDrives)
                        {
                            if (redirect_USB.Equals(drive, StringComparison.CurrentCultureIgnoreCase))
                            {
                                isContains = true;
                            }
                        }
                    }

                    // The announced drive has vanished, so it is forgotten and the server is sent
                    // "none". The next device change can then announce another drive.
                    if (!isContains)
                    {
                        //drive 초기화
                        redirect_USB = string.Empty;

                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.usb = "none";
                        SendData(MSG_TYPE.EXTERNAL_DEVICE_DISCONNECTED, SerializeVCData());
                    }


                }
            }
            catch (Exception e)
            {
                this.connectionInfo.quamevelLog.logger.Error(e);
            }
        }
        #region WndProc/Dispose
        /// <summary>
        /// Passes every message on to the base form. For WM_DEVICECHANGE it also forwards volume
        /// arrivals and completed removals to OnDeviceChange. Exceptions are swallowed, including
        /// any from base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                int msg = m.Msg;
                if (msg == (int)Win32API.WM_DEVICECHANGE)
                {
                    // For device-change messages, WParam holds the event type.
                    msg = m.WParam.ToInt32();
                    switch (msg)
                    {
                        case (int)Win32API.DBT_DEVICEARRIVAL:
                            // Offset 4 of the DEV_BROADCAST_HDR at LParam is dbch_devicetype, and
                            // 2 is DBT_DEVTYP_VOLUME, so only volume events pass.
                            if (Marshal.ReadInt32(m.LParam, 4) == 2)
                                OnDeviceChange(ref m);
                            break;

                        case (int)Win32API.DBT_DEVICEREMOVECOMPLETE:
                            if (Marshal.ReadInt32(m.LParam, 4) == 2)
                                OnDeviceChange(ref m);
                            break;
                        default:
                            break;
                    }
                }

                // Reached for every message unless an earlier step threw.
                base.WndProc(ref m);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes the designer components, then the form. An exception from the base disposal is
        /// swallowed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            try
            {
                base.Dispose(disposing);
            }
            catch
            {
            }
        }

        #endregion

        #region Designer 코드

        /// <summary>
        /// Designer layout: an invisible form (opacity 0, minimized, no border, no taskbar entry)
        /// that accepts file drops through Form_PreDataMSTSC_DragDrop.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // Form_PreDataMSTSC
            // 
            AccessibleRole = AccessibleRole.None;
            AllowDrop = true;
            AutoScaleDimensions = new SizeF(7F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(0, 0);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 2, 3, 2);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form_PreDataMSTSC";
            Opacity = 0D;
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Form_PreDataMSTSC";
            WindowState = FormWindowState.Minimized;
            DragDrop += Form_PreDataMSTSC_DragDrop;
            ResumeLayout(false);
        }

        #endregion
    }
}
