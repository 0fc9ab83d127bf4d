/*
 * Runs one Remote Desktop ActiveX control in RemoteApp mode from a hidden, zero-opacity form, and
 * exchanges JSON messages with the remote session over the "DZ" virtual channel. Init must run
 * before the secure channel connects, because MSTSCStart configures the control that Init creates.
 * ServerConncetion opens a secure channel, and its OnConnected handler marshals MSTSCStart onto
 * the form's thread, which connects to 127.0.0.1. Incoming channel data goes to
 * ServerMessageHandling, which answers the session, opens files or URLs, shows popups, tracks
 * remote windows for drag-and-drop and starts file-channel batches that end in DCloudPrintFinally.
 * Outgoing messages are built in the thread-static sendVirtualChannelData and go through
 * SerializeVCData and SendData. Most shutdown paths end in SecureChannel_OnDisconnected, which the
 * static closeState flag and the closeObject lock let run once per connection.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;
using Zalvinor.Quamevel.Library.Properties;
using System.Management;
using System.Runtime.InteropServices;
using MSTSCLib;
using System.Text;
using System.Diagnostics;
using AxMSTSCLib;
using System.IO;
using System.Drawing;
using Zalvinor.Quamevel.Log;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;

namespace Zalvinor.Quamevel.Control
{
    public partial class Form_CloudApp : Form
    {
        #region 상수
        /// <summary>
        /// All RDP branches of MSTSCStart connect to this loopback address; the port comes from
        /// connectionInfo.MSTSCPort.
        /// </summary>
        private readonly string SERVER_IP = "127.0.0.1";
        /// <summary>
        /// Milliseconds that a launch command (EXCUTE or VP_EXCUTE) has to be answered. With 15000,
        /// if no reply carrying its vcGuid arrives within 15 seconds, VcReceiveTimer_CallBack
        /// closes the form with code 1014.
        /// </summary>
        private readonly int VC_SEND_RETURN_VALUE_TIME = 15000;
        #endregion
        #region 이벤트
        /// <summary>
        /// Handlers get a numeric code that tells which path ended the session. The codes raised
        /// here are 1001 (secure channel setup failed), 1013 (showing failed), 1014 (launch
        /// timeout), 1016 (display change), 1005 to 1007 (RDP disconnects) and 1009 (session
        /// expiry), plus any code the secure channel passes in.
        /// </summary>
        public delegate void Disconnection(int discReasonCode);
        /// <summary>
        /// Starts with an empty delegate, so raising the event never needs a null check, even when
        /// no handler has subscribed.
        /// </summary>
        public event Disconnection DisconnectionEvent = delegate { };
        #endregion

        #region 외부 DLL
        /// <summary>
        /// Removes the OLE drop target already registered on a window. Shell_WindowActivated calls
        /// it before installing its own DragDropTarget, because RegisterDragDrop refuses a window
        /// that already has one.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern int RevokeDragDrop(IntPtr hwnd);

        /// <summary>
        /// Makes the given DragDropTarget the window's OLE drop target. OLE accepts this only from
        /// a single-threaded apartment thread, which Shell_WindowActivated checks first.
        /// </summary>
        [DllImport("ole32.dll")]
        private static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget pDropTarget);

        /// <summary>
        /// Used by the REMOTE message to find the window the user is on when a remote window
        /// reports itself.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        [DllImport("user32.dll")]
        private static extern int RegisterWindowMessage(string lpString);
        #endregion

        #region 변수
        /// <summary>
        /// Paths of files fetched for printing, kept in arrival order. FILECHANNEL_PRINT enqueues
        /// one path, and DCloudPrintFinally dequeues one for each finished batch, so requests pair
        /// with batches first-in, first-out.
        /// </summary>
        private ConcurrentQueue<string> fileInfoQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Handle and caption pairs reported by REMOTE messages, waiting for Shell_WindowActivated
        /// to match them to a local window caption. It is a plain Queue, and it is touched only
        /// from the REMOTE branch and the method that branch calls.
        /// </summary>
        private Queue<RemoteHandleInfo> remoteHandleQueue = new Queue<RemoteHandleInfo>();
        /// <summary>
        /// Guards connectionInfo.VCDictionary, which SendData, ServerMessageHandling and the timer
        /// callback all change from different threads.
        /// </summary>
        private object vcTimerObj = new object();
        /// <summary>
        /// Serialises writes to the virtual channel, so messages sent from the UI, USB and
        /// file-channel threads never interleave. SendData and SendOnVirtualChannel both take this
        /// lock; nesting is allowed because Monitor locks are re-entrant.
        /// </summary>
        private readonly object vcObject = new object();
        /// <summary>
        /// Held while SecureChannel_OnDisconnected tests and sets closeState, so disconnect reports
        /// that arrive at the same time run the shutdown only once.
        /// </summary>
        private readonly object closeObject = new object();
        private readonly Type classType = typeof(Form_CloudApp);
        private Dictionary<IntPtr, string> captionByHandle = new Dictionary<IntPtr, string>();
        /// <summary>
        /// The non-scriptable interface of the active control. MSTSCStart uses it to set the
        /// multi-monitor, connection bar and dynamic redirection options.
        /// </summary>
        private IMsRdpClientNonScriptable5 ocx;
        /// <summary>
        /// Static, so every instance shares it. It becomes true once a shutdown or a deliberate
        /// disconnect starts, which makes RdpClient_OnDisconnected ignore the disconnect that
        /// follows. MSTSCStart and the constructor reset it.
        /// </summary>
        private static bool closeState;
        /// <summary>
        /// Static one-shot flag: only the first display-settings change starts the shutdown with
        /// code 1016.
        /// </summary>
        private static bool displayChange;

        /// <summary>
        /// Detected once when the instance is built. Init, MSTSCStart and every dispatch to the
        /// control switch on it, and any value other than the four named versions uses the version
        /// 7 control.
        /// </summary>
        private RDP_PROTOCOL mstscVer = ResourcesUtil.MSTSC_VersionCheck();
        private ConnectionInfo connectionInfo;
        /// <summary>
        /// Replaced by ServerConncetion and set to null by MSTSCStop. Its OnConnected starts the
        /// RDP connection and its OnDisconnected ends the form.
        /// </summary>
        private DCloudChannel secureChannel;
        // One a thread: the file-channel and USB threads send while the UI thread does.
        [ThreadStatic]
        private static VirtualChannelData sendVirtualChannelData;
        /// <summary>
        /// The batch that the next File_Send calls join. Each request that starts transfers sets it
        /// to a new CountdownEvent sized to its file count before calling File_Send.
        /// </summary>
        private CountdownEvent countEvent;
        /// <summary>
        /// The batch that last got a finishing thread. File_Send swaps it with
        /// Interlocked.Exchange, so only the first file of a batch starts that thread.
        /// </summary>
        private CountdownEvent finallyEvent;
        /// <summary>
        /// One-shot timer that hides and disposes the tray icon about 5 seconds after the balloon
        /// tip appears. Whichever comes first, this timer or BalloonTipClosed, does the cleanup.
        /// </summary>
        private System.Threading.Timer balloonTipTimer;
        #endregion

        #region 프로퍼티
        /// <summary>
        /// Static handle string of the owning window, sent as the Handle of every drag-and-drop
        /// message. This class only reads it.
        /// </summary>
        public static string ownerHandle { get; set; }
        #endregion

        #region 생성자
        /// <summary>
        /// 생성자
        /// </summary>
        public Form_CloudApp()
        {
            
            // The flags are static, so a new instance clears what an earlier connection left
            // behind. Without this, a second window would start with closeState true and ignore
            // RDP disconnects, or would never react to a display change.
            closeState = false;
            displayChange = false;
            // Shared singleton that holds the credentials, security settings, logger, queues and
            // pending-command dictionary used throughout.
            connectionInfo = ConnectionInfo.Instance();
            
            GlobalSettingUtil.GlobalTypeWrite(connectionInfo.ServerDomain);
            // Creates the tray icon and the hidden form settings; the RDP control itself is added
            // later by Init.
            InitializeComponent();
        }

        /// <summary>
        /// Dialog 로드
        /// </summary>
        /// <param name="owner">분리된 애플리케이션의 IWin32Window 창</param>
        public void ShowDialog(IWin32Window owner)
        {
            // Stretches the hidden form across the virtual screen, then shows it modally;
            // base.ShowDialog blocks until the form closes.
            try
            {
                PreShow(owner);
                base.ShowDialog(owner);
            }
            catch (Exception ex)
            {
                // If either step throws, the failure is logged, handlers get code 1013 and the
                // form closes.
                connectionInfo.quamevelLog.logger.Error(ex);
                DisconnectionEvent(1013);
                base.Close();
            }
        }

        /// <summary>
        /// 서버와 연결 대기
        /// </summary>
        public void ServerConncetion()
        {
            // Any earlier secure channel is closed with code 0 before being replaced. Both
            // handlers are attached before OpenChannel, so they are in place whenever the new
            // channel connects or drops.
            try
            {
                secureChannel?.CloseChannel(0);
                secureChannel = new SecureChannel();
                secureChannel.OnConnected += new DCloudChannel.OnConnectHandler(SecureChannel_OnConnected);
                secureChannel.OnDisconnected += new DCloudChannel.OnDisconnectHandler(SecureChannel_OnDisconnected);
                secureChannel.OpenChannel();
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex);
                // If creating or opening the channel fails, handlers get code 1001 and the form
                // closes.
                DisconnectionEvent(1001);
                base.Close();
            }
        }
        [STAThread]
        /// <summary>
        /// 클라우드앱 초기화
        /// </summary>
        public void Init()
        {
            // Subscribes to display changes, then creates one RDP ActiveX control, of the class
            // that matches mstscVer. It loads the control's saved OcxState from the form's
            // resources, wires the same four handlers and adds the control to the form.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_CloudApp));
            // The four named versions use control classes 6, 7, 8 and 9 in turn; an unknown
            // version falls back to the same setup as RDP_7.
            switch (mstscVer)
            {
                case RDP_PROTOCOL.RDP_7:
                    this.rdpClient71 = new AxMSTSCLib.AxMsRdpClient6NotSafeForScripting();
                    this.rdpClient71.Enabled = true;
                    this.rdpClient71.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient71.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient71.Name = "rdpClient71";
                    // OcxState is set before Controls.Add, which is where the ActiveX instance is
                    // created from that state.
                    this.rdpClient71.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient71.OcxState")));
                    // Initial size only; MSTSCStart resizes the control to the whole virtual
                    // screen before connecting.
                    this.rdpClient71.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient71.TabIndex = 0;
                    rdpClient71.OnConnected += new System.EventHandler(RdpClient_OnConnected);
                    rdpClient71.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    rdpClient71.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    rdpClient71.OnLoginComplete += new System.EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(rdpClient71);
                    break;
                case RDP_PROTOCOL.RDP_8:
                    this.rdpClient80 = new AxMSTSCLib.AxMsRdpClient7NotSafeForScripting();
                    this.rdpClient80.Enabled = true;
                    this.rdpClient80.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient80.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient80.Name = "rdpClient80";
                    this.rdpClient80.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient80.OcxState")));
                    this.rdpClient80.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient80.TabIndex = 0;
                    rdpClient80.OnConnected += new System.EventHandler(RdpClient_OnConnected);
                    rdpClient80.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    rdpClient80.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    rdpClient80.OnLoginComplete += new System.EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(rdpClient80);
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
                    rdpClient81.OnConnected += new System.EventHandler(RdpClient_OnConnected);
                    rdpClient81.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    rdpClient81.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    rdpClient81.OnLoginComplete += new System.EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(rdpClient81);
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
                    rdpClient10.OnConnected += new System.EventHandler(RdpClient_OnConnected);
                    rdpClient10.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    rdpClient10.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    rdpClient10.OnLoginComplete += new System.EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(rdpClient10);
                    break;
                default:
                    this.rdpClient71 = new AxMSTSCLib.AxMsRdpClient6NotSafeForScripting();
                    this.rdpClient71.Enabled = true;
                    this.rdpClient71.Location = new System.Drawing.Point(0, 0);
                    this.rdpClient71.Margin = new System.Windows.Forms.Padding(0);
                    this.rdpClient71.Name = "rdpClient71";
                    this.rdpClient71.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("rdpClient71.OcxState")));
                    this.rdpClient71.Size = new System.Drawing.Size(1280, 1024);
                    this.rdpClient71.TabIndex = 0;
                    rdpClient71.OnConnected += new System.EventHandler(RdpClient_OnConnected);
                    rdpClient71.OnDisconnected += new AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEventHandler(RdpClient_OnDisconnected);
                    rdpClient71.OnChannelReceivedData += new AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEventHandler(RdpClient_OnChannelReceivedData);
                    rdpClient71.OnLoginComplete += new System.EventHandler(RdpClient_OnLoginComplete);
                    this.Controls.Add(rdpClient71);
                    break;
            }
        }

        /// <summary>
        /// Acts only on the first display change. It unhooks itself, waits 3000 ms on the thread
        /// that raised the event, then shuts the session down through SecureChannel_OnDisconnected
        /// with code 1016.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            
            if (!displayChange)
            {
                displayChange = true;

                // A new delegate for the same method and target removes the existing subscription.
                // This matters because SystemEvents keeps static references to its handlers.
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
                Thread.Sleep(3000);
                connectionInfo.quamevelLog.logger.Info("디스플레이 변경이 감지되어서 다시 접속 진행합니다.");
                connectionInfo.LogSystemSend("디스플레이 변경이 감지되어서 다시 접속 진행합니다.");
                SecureChannel_OnDisconnected(null, 1016);
            }
        }

        /// <summary>
        /// 서버와 연결이 완료되면 실행
        /// </summary>
        /// <param name="sender"></param>
        private void SecureChannel_OnConnected(object sender)
        {
            // Logs the connect, then starts the RDP connection on the form's thread.
            connectionInfo.quamevelLog.logger.Info("SecureChannel과 연결 되었습니다.");
            connectionInfo.LogSystemSend("SecureChannel과 연결 되었습니다.");
            try
            {
                Thread.Sleep(500);
                // Reading Handle creates the window handle if it does not exist yet, and Invoke
                // needs that handle.
                IntPtr formHandle = this.Handle;
                // Invoke runs MSTSCStart on the thread that owns the form and its ActiveX control,
                // and waits for it to finish.
                this.Invoke((MethodInvoker)(() => MSTSCStart()));
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
                throw e;
            }
        }

        /// <summary>
        /// 서버와 연결이 종료되면 실행
        /// </summary>
        /// <param name="sender">송신자 함수명</param>
        /// <param name="dis_Code">Disconnect 사유 코드</param>
        private void SecureChannel_OnDisconnected(object sender, int dis_Code)
        {
            // Central shutdown. DisconnectionEvent gets dis_Code first. closeState is then set
            // before MSTSCStop, so the RDP OnDisconnected raised while the control disconnects is
            // ignored instead of coming back here. The lock and the flag make any second call do
            // nothing until MSTSCStart resets closeState. Exceptions are logged, not rethrown.
            try
            {
                connectionInfo.quamevelLog.logger.Info("SecureChannel_OnDisconnected : " + dis_Code);
                connectionInfo.LogSystemSend("SecureChannel_OnDisconnected : " + dis_Code);
                lock (closeObject)
                {
                    if (closeState == false)
                    {
                        DisconnectionEvent(dis_Code);
                        closeState = true;
                        MSTSCStop();
                        this.Close();
                        // Mono ignores Close while a popup's ShowDialog has this form disabled or is the active
                        // dialog (a warning left open): the form's own DialogResult ends its ShowDialog all the same.
                        if (this.IsHandleCreated) this.BeginInvoke((MethodInvoker)(() => this.DialogResult = DialogResult.Cancel));
                        connectionInfo.quamevelLog.logger.Info("Form_CloudApp 종료");
                        connectionInfo.LogSystemSend("Form_CloudApp 종료");
                    }
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }

        }

        /// <summary>
        /// Dailog 출력 전 환경설정
        /// </summary>
        /// <param name="owner">분리된 애플리케이션의 IWin32Window 창</param>
        private void PreShow(IWin32Window owner)
        {
            // Covers SystemInformation.VirtualScreen, the bounding rectangle of all monitors. For
            // example, two 1920×1080 monitors side by side give location (0,0) and size 3840×1080.
            // StartPosition Manual makes ShowDialog keep that location instead of centring the
            // form.
            Rectangle bounds = new Rectangle(Location, Size);

            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;

            bounds = SystemInformation.VirtualScreen;
            Location = bounds.Location;
            Size = bounds.Size;
            this.WindowState = FormWindowState.Minimized;
            this.ShowInTaskbar = false;
        }

        /// <summary>
        /// Shows the tray balloon for 5000 ms. Any earlier timer is stopped and disposed first, so
        /// only one timer can ever clean up the icon.
        /// </summary>
        private void ShowBalloonTip()
        {
            CloudAppNotifyIcon.Visible = true;
            if (balloonTipTimer != null)
            {
                balloonTipTimer.Change(-1, -1);
                balloonTipTimer.Dispose();
                balloonTipTimer = null;
            }
            balloonTipTimer = new System.Threading.Timer(new System.Threading.TimerCallback(BalloonTipCallBack));
            // Due time 5000 ms, period 1 ms; BalloonTipCallBack cancels and disposes the timer on
            // its first run.
            balloonTipTimer.Change(5000, 1);
            CloudAppNotifyIcon.ShowBalloonTip(5000);
        }

        /// <summary>
        /// Called by the timer callback, by BalloonTipClosed and on form closing, so it can run
        /// more than once. Hiding the icon and clearing its image before disposing removes it from
        /// the notification area.
        /// </summary>
        public void CloseBalloonTIp()
        {
            if (CloudAppNotifyIcon != null)
            {
                CloudAppNotifyIcon.Visible = false;
                CloudAppNotifyIcon.Icon = null;
                CloudAppNotifyIcon?.Dispose();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when balloonTipTimer fires. It releases the timer, then the
        /// icon, and sends any exception only to Trace.
        /// </summary>
        private void BalloonTipCallBack(object sender)
        {
            try
            {
                connectionInfo.quamevelLog.logger.Info("BalloonTip CallBack");
                if (balloonTipTimer != null)
                {
                    balloonTipTimer.Change(-1, -1);
                    balloonTipTimer.Dispose();
                    balloonTipTimer = null;
                }

                CloseBalloonTIp();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }

        }

        /// <summary>
        /// 가상머신 시작
        /// </summary>
        private void MSTSCStart()
        {
            connectionInfo.quamevelLog.logger.Info(string.Format("RemoteApp 연결 시작. 클립보드 : {0} / 드라이브 : {1} / 프린터 : {2}", connectionInfo.AppVMSecurityInfo.ClipSetUp, connectionInfo.AppVMSecurityInfo.StorageSetUp, connectionInfo.AppVMSecurityInfo.PrintSetUp));
            connectionInfo.LogSystemSend(string.Format("RemoteApp 연결 시작. 클립보드 : {0} / 드라이브 : {1} / 프린터 : {2}", connectionInfo.AppVMSecurityInfo.ClipSetUp, connectionInfo.AppVMSecurityInfo.StorageSetUp, connectionInfo.AppVMSecurityInfo.PrintSetUp));
            // Clearing closeState re-arms RdpClient_OnDisconnected for the new session and lets
            // SecureChannel_OnDisconnected run again.
            closeState = false;
            // Convert.ToInt32(true) is 1, which the integer-typed settings below take as "on".
            int Ienable = Convert.ToInt32(true);

            switch (mstscVer)
            {
                case RDP_PROTOCOL.RDP_7:
                    // Only the version 7 branch and the fallback show the balloon tip set up in
                    // the designer.
                    ShowBalloonTip();
                    // The ActiveX object's non-scriptable interface. Dynamic drive redirection
                    // follows the storage setting, where "Y" in any letter case allows it.
                    ocx = (IMsRdpClientNonScriptable5)rdpClient71.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true;
                    ocx.RedirectDynamicDrives = connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    rdpClient71.Size = SystemInformation.VirtualScreen.Size;
                    // The assignment and three ORs give PerformanceFlags 0x80 | 0x10 | 0x100 | 0x8
                    // = 0x198. Because the first line assigns rather than ORs, any earlier value
                    // is discarded.
                    rdpClient71.AdvancedSettings7.PerformanceFlags = 0x00000080;
                    rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x00000010;
                    rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x00000100;
                    rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x00000008;
                    // In RemoteApp mode the remote programs appear as their own windows, so the
                    // control's surface stays hidden.
                    rdpClient71.Visible = false;
                    rdpClient71.RemoteProgram.RemoteProgramMode = true;
                    rdpClient71.Server = SERVER_IP;
                    // Credentials come from connectionInfo.ADInfo and are supplied before Connect,
                    // so the login needs no prompt.
                    rdpClient71.UserName = connectionInfo.ADInfo.id;
                    rdpClient71.AdvancedSettings7.ClearTextPassword = connectionInfo.ADInfo.password;
                    rdpClient71.AdvancedSettings7.RDPPort = connectionInfo.MSTSCPort;
                    rdpClient71.AdvancedSettings7.SmartSizing = true;
                    // The remote desktop gets the size of the whole virtual screen, for example
                    // 3840×1080 for the two-monitor case above.
                    rdpClient71.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    rdpClient71.DesktopHeight = SystemInformation.VirtualScreen.Height;
                    // ContainerHandledFullScreen 1, together with FullScreen true below, lets the
                    // form act as the full-screen container.
                    rdpClient71.AdvancedSettings7.ContainerHandledFullScreen = 1;
                    try
                    {
                        // The channel must be created before Connect. SendOnVirtualChannel uses
                        // the same name. A failure here is only traced, so the session then runs
                        // without the channel.
                        rdpClient71.CreateVirtualChannels("DZ");
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                    rdpClient71.ColorDepth = 24;
                    rdpClient71.AdvancedSettings7.EnableWindowsKey = Ienable;
                    rdpClient71.SecuredSettings2.KeyboardHookMode = Ienable;
                    // This branch sets the connection type as a raw RDP property; the later
                    // branches use AdvancedSettings NetworkConnectionType instead.
                    rdpClient71.MsRdpClientShell.SetRdpProperty("connection type", 6);
                    rdpClient71.AdvancedSettings7.CachePersistenceActive = Ienable;
                    // Auto-reconnect is off, so a dropped session reaches RdpClient_OnDisconnected
                    // and ends the form instead of reconnecting inside the control.
                    rdpClient71.AdvancedSettings7.EnableAutoReconnect = false;
                    rdpClient71.AdvancedSettings7.keepAliveInterval = 100;
                    // Clipboard, drives and printers follow the security settings, with "Y" in any
                    // case enabling each one. Devices, POS devices, ports and smart cards are
                    // always redirected.
                    rdpClient71.AdvancedSettings7.RedirectClipboard = (connectionInfo.AppVMSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient71.AdvancedSettings7.RedirectDrives = (connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient71.AdvancedSettings7.RedirectPrinters = (connectionInfo.AppVMSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;

                    rdpClient71.AdvancedSettings7.RedirectDevices = true;
                    rdpClient71.AdvancedSettings7.RedirectPOSDevices = true;
                    rdpClient71.AdvancedSettings7.RedirectPorts = true;
                    rdpClient71.AdvancedSettings7.RedirectSmartCards = true;
                    rdpClient71.AdvancedSettings7.AudioRedirectionMode = 0;
                    rdpClient71.AdvancedSettings7.BitmapPersistence = 1;
                    rdpClient71.AdvancedSettings7.BitmapPeristence = 1;
                    rdpClient71.FullScreen = true;
                    rdpClient71.AdvancedSettings7.DisplayConnectionBar = false;
                    // Connect returns at once; OnConnected, OnLoginComplete and OnDisconnected
                    // report progress later.
                    rdpClient71.Connect();
                    break;
                case RDP_PROTOCOL.RDP_8:
                    // Same steps as the version 7 branch through AdvancedSettings8, plus a LAN
                    // network connection type and a video playback mode.
                    ocx = (IMsRdpClientNonScriptable5)rdpClient80.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true;
                    ocx.RedirectDynamicDrives = connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    rdpClient80.Size = SystemInformation.VirtualScreen.Size;
                    rdpClient80.AdvancedSettings8.PerformanceFlags = 0x00000080;
                    rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x00000010;
                    rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x00000100;
                    rdpClient80.AdvancedSettings8.PerformanceFlags |= 0x00000008;
                    rdpClient80.Visible = false;
                    rdpClient80.RemoteProgram.RemoteProgramMode = true;
                    rdpClient80.Server = SERVER_IP;
                    rdpClient80.UserName = connectionInfo.ADInfo.id;
                    rdpClient80.AdvancedSettings8.ClearTextPassword = connectionInfo.ADInfo.password;
                    rdpClient80.AdvancedSettings8.RDPPort = connectionInfo.MSTSCPort;
                    rdpClient80.AdvancedSettings8.SmartSizing = true;
                    rdpClient80.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    rdpClient80.DesktopHeight = SystemInformation.VirtualScreen.Height;
                    rdpClient80.AdvancedSettings8.ContainerHandledFullScreen = 1;
                    try
                    {
                        rdpClient80.CreateVirtualChannels("DZ");
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                    rdpClient80.ColorDepth = 24;
                    rdpClient80.AdvancedSettings8.EnableWindowsKey = Ienable;
                    rdpClient80.SecuredSettings2.KeyboardHookMode = Ienable;
                    rdpClient80.AdvancedSettings8.NetworkConnectionType = (uint)NETWORK_CONNECTION.LAN;
                    rdpClient80.AdvancedSettings8.CachePersistenceActive = Ienable;
                    rdpClient80.AdvancedSettings8.EnableAutoReconnect = false;
                    rdpClient80.AdvancedSettings8.keepAliveInterval = 100;
                    rdpClient80.AdvancedSettings8.RedirectClipboard = (connectionInfo.AppVMSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient80.AdvancedSettings8.RedirectDrives = (connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient80.AdvancedSettings8.RedirectPrinters = (connectionInfo.AppVMSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;

                    rdpClient80.AdvancedSettings8.RedirectDevices = true;
                    rdpClient80.AdvancedSettings8.RedirectPOSDevices = true;
                    rdpClient80.AdvancedSettings8.RedirectPorts = true;
                    rdpClient80.AdvancedSettings8.RedirectSmartCards = true;
                    rdpClient80.AdvancedSettings8.AudioRedirectionMode = 0;
                    rdpClient80.AdvancedSettings8.VideoPlaybackMode = (uint)RDP_VIDEO_MODE.RDP_VIDEO_MODE_MCS_LATE;
                    rdpClient80.AdvancedSettings8.BitmapPersistence = 1;
                    rdpClient80.AdvancedSettings8.BitmapPeristence = 1;
                    rdpClient80.FullScreen = true;
                    rdpClient80.AdvancedSettings8.DisplayConnectionBar = false;
                    rdpClient80.Connect();
                    break;
                case RDP_PROTOCOL.RDP_81:
                    // The 8.1 and 10 branches repeat the version 8 settings through
                    // AdvancedSettings9 and add bandwidth detection.
                    ocx = (IMsRdpClientNonScriptable5)rdpClient81.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true;
                    ocx.RedirectDynamicDrives = connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    rdpClient81.Size = SystemInformation.VirtualScreen.Size;
                    rdpClient81.AdvancedSettings9.PerformanceFlags = 0x00000080;
                    rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x00000010;
                    rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x00000100;
                    rdpClient81.AdvancedSettings9.PerformanceFlags |= 0x00000008;
                    rdpClient81.Visible = false;
                    rdpClient81.RemoteProgram.RemoteProgramMode = true;
                    rdpClient81.Server = SERVER_IP;
                    rdpClient81.UserName = connectionInfo.ADInfo.id;
                    rdpClient81.AdvancedSettings9.ClearTextPassword = connectionInfo.ADInfo.password;
                    rdpClient81.AdvancedSettings9.RDPPort = connectionInfo.MSTSCPort;
                    rdpClient81.AdvancedSettings9.SmartSizing = true;
                    rdpClient81.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    rdpClient81.DesktopHeight = SystemInformation.VirtualScreen.Height;
                    rdpClient81.AdvancedSettings9.ContainerHandledFullScreen = 1;
                    try
                    {
                        rdpClient81.CreateVirtualChannels("DZ");
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                    rdpClient81.ColorDepth = 24;
                    rdpClient81.AdvancedSettings9.EnableWindowsKey = Ienable;
                    rdpClient81.SecuredSettings2.KeyboardHookMode = Ienable;
                    rdpClient81.AdvancedSettings9.NetworkConnectionType = (uint)NETWORK_CONNECTION.LAN;
                    rdpClient81.AdvancedSettings9.CachePersistenceActive = Ienable;
                    rdpClient81.AdvancedSettings9.EnableAutoReconnect = false;
                    rdpClient81.AdvancedSettings9.keepAliveInterval = 100;
                    rdpClient81.AdvancedSettings9.RedirectClipboard = (connectionInfo.AppVMSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient81.AdvancedSettings9.RedirectDrives = (connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient81.AdvancedSettings9.RedirectPrinters = (connectionInfo.AppVMSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;

                    rdpClient81.AdvancedSettings9.RedirectDevices = true;
                    rdpClient81.AdvancedSettings9.RedirectPOSDevices = true;
                    rdpClient81.AdvancedSettings9.RedirectPorts = true;
                    rdpClient81.AdvancedSettings9.RedirectSmartCards = true;
                    rdpClient81.AdvancedSettings9.AudioRedirectionMode = 0;
                    rdpClient81.AdvancedSettings9.VideoPlaybackMode = (uint)RDP_VIDEO_MODE.RDP_VIDEO_MODE_MCS_LATE;
                    rdpClient81.AdvancedSettings9.BitmapPersistence = 1;
                    rdpClient81.AdvancedSettings9.BitmapPeristence = 1;
                    rdpClient81.AdvancedSettings9.BandwidthDetection = true;
                    rdpClient81.FullScreen = true;
                    rdpClient81.AdvancedSettings9.DisplayConnectionBar = false;
                    rdpClient81.Connect();
                    break;
                case RDP_PROTOCOL.RDP_10:
                    ocx = (IMsRdpClientNonScriptable5)rdpClient10.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true;
                    ocx.RedirectDynamicDrives = connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    rdpClient10.Size = SystemInformation.VirtualScreen.Size;
                    rdpClient10.AdvancedSettings9.PerformanceFlags = 0x00000080;
                    rdpClient10.AdvancedSettings9.PerformanceFlags |= 0x00000010;
                    rdpClient10.AdvancedSettings9.PerformanceFlags |= 0x00000100;
                    rdpClient10.AdvancedSettings9.PerformanceFlags |= 0x00000008;
                    rdpClient10.Visible = false;
                    rdpClient10.RemoteProgram.RemoteProgramMode = true;
                    rdpClient10.Server = SERVER_IP;
                    rdpClient10.UserName = connectionInfo.ADInfo.id;
                    rdpClient10.AdvancedSettings9.ClearTextPassword = connectionInfo.ADInfo.password;
                    rdpClient10.AdvancedSettings9.RDPPort = connectionInfo.MSTSCPort;
                    rdpClient10.AdvancedSettings9.SmartSizing = true;
                    rdpClient10.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    rdpClient10.DesktopHeight = SystemInformation.VirtualScreen.Height;
                    rdpClient10.AdvancedSettings9.ContainerHandledFullScreen = 1;
                    try
                    {
                        rdpClient10.CreateVirtualChannels("DZ");
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                    rdpClient10.ColorDepth = 24;
                    rdpClient10.AdvancedSettings9.EnableWindowsKey = Ienable;
                    rdpClient10.SecuredSettings2.KeyboardHookMode = Ienable;
                    rdpClient10.AdvancedSettings9.NetworkConnectionType = (uint)NETWORK_CONNECTION.LAN;
                    rdpClient10.AdvancedSettings9.CachePersistenceActive = Ienable;
                    rdpClient10.AdvancedSettings9.EnableAutoReconnect = false;
                    rdpClient10.AdvancedSettings9.keepAliveInterval = 100;
                    rdpClient10.AdvancedSettings9.RedirectClipboard = (connectionInfo.AppVMSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient10.AdvancedSettings9.RedirectDrives = (connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient10.AdvancedSettings9.RedirectPrinters = (connectionInfo.AppVMSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;

                    rdpClient10.AdvancedSettings9.RedirectDevices = true;
                    rdpClient10.AdvancedSettings9.RedirectPOSDevices = true;
                    rdpClient10.AdvancedSettings9.RedirectPorts = true;
                    rdpClient10.AdvancedSettings9.RedirectSmartCards = true;
                    rdpClient10.AdvancedSettings9.AudioRedirectionMode = 0;
                    rdpClient10.AdvancedSettings9.VideoPlaybackMode = (uint)RDP_VIDEO_MODE.RDP_VIDEO_MODE_MCS_LATE;
                    rdpClient10.AdvancedSettings9.BitmapPersistence = 1;
                    rdpClient10.AdvancedSettings9.BitmapPeristence = 1;
                    rdpClient10.AdvancedSettings9.BandwidthDetection = true;
                    rdpClient10.FullScreen = true;
                    rdpClient10.AdvancedSettings9.DisplayConnectionBar = false;
                    rdpClient10.Connect();
                    break;
                default:
                    // The fallback repeats the RDP_7 branch on rdpClient71, the control Init
                    // creates for unknown versions.
                    ShowBalloonTip();
                    ocx = (IMsRdpClientNonScriptable5)rdpClient71.GetOcx();
                    ocx.UseMultimon = true;
                    ocx.DisableConnectionBar = true;
                    ocx.RedirectDynamicDevices = true;
                    ocx.RedirectDynamicDrives = connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase);
                    rdpClient71.Size = SystemInformation.VirtualScreen.Size;
                    rdpClient71.AdvancedSettings7.PerformanceFlags = 0x00000080;
                    rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x00000010;
                    rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x00000100;
                    rdpClient71.AdvancedSettings7.PerformanceFlags |= 0x00000008;
                    rdpClient71.Visible = false;
                    rdpClient71.RemoteProgram.RemoteProgramMode = true;
                    rdpClient71.Server = SERVER_IP;
                    rdpClient71.UserName = connectionInfo.ADInfo.id;
                    rdpClient71.AdvancedSettings7.ClearTextPassword = connectionInfo.ADInfo.password;
                    rdpClient71.AdvancedSettings7.RDPPort = connectionInfo.MSTSCPort;
                    rdpClient71.AdvancedSettings7.SmartSizing = true;
                    rdpClient71.DesktopWidth = SystemInformation.VirtualScreen.Width;
                    rdpClient71.DesktopHeight = SystemInformation.VirtualScreen.Height;
                    rdpClient71.AdvancedSettings7.ContainerHandledFullScreen = 1;
                    try
                    {
                        rdpClient71.CreateVirtualChannels("DZ");
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(e.ToString());
                    }
                    rdpClient71.ColorDepth = 24;
                    rdpClient71.AdvancedSettings7.EnableWindowsKey = Ienable;
                    rdpClient71.SecuredSettings2.KeyboardHookMode = Ienable;
                    rdpClient71.MsRdpClientShell.SetRdpProperty("connection type", 6);
                    rdpClient71.AdvancedSettings7.CachePersistenceActive = Ienable;
                    rdpClient71.AdvancedSettings7.EnableAutoReconnect = false;
                    rdpClient71.AdvancedSettings7.keepAliveInterval = 100;
                    rdpClient71.AdvancedSettings7.RedirectClipboard = (connectionInfo.AppVMSecurityInfo.ClipSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient71.AdvancedSettings7.RedirectDrives = (connectionInfo.AppVMSecurityInfo.StorageSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;
                    rdpClient71.AdvancedSettings7.RedirectPrinters = (connectionInfo.AppVMSecurityInfo.PrintSetUp.Equals("Y", StringComparison.CurrentCultureIgnoreCase)) ? true : false;

                    rdpClient71.AdvancedSettings7.RedirectDevices = true;
                    rdpClient71.AdvancedSettings7.RedirectPOSDevices = true;
                    rdpClient71.AdvancedSettings7.RedirectPorts = true;
                    rdpClient71.AdvancedSettings7.RedirectSmartCards = true;
                    rdpClient71.AdvancedSettings7.AudioRedirectionMode = 0;
                    rdpClient71.AdvancedSettings7.BitmapPersistence = 1;
                    rdpClient71.AdvancedSettings7.BitmapPeristence = 1;
                    rdpClient71.FullScreen = true;
                    rdpClient71.AdvancedSettings7.DisplayConnectionBar = false;
                    rdpClient71.Connect();
                    break;
            }

        }

        /// <summary>
        /// 서버 연결시간 초과 시 재연결 방식으로 상태 관리
        /// </summary>
        private void RDPReConnection()
        {
            try
            {
                closeState = true;
                sendVirtualChannelData = new VirtualChannelData();
                SendData(MSG_TYPE.DISCONNECTION, SerializeVCData());
                secureChannel.OnConnected -= new DCloudChannel.OnConnectHandler(SecureChannel_OnConnected);
                secureChannel.OnDisconnected -= new DCloudChannel.OnDisconnectHandler(SecureChannel_OnDisconnected);
                ServerConncetion();
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// 가상머신과 연결해제
        /// </summary>
        public void MSTSCStop()
        {
            try
            {
                // Both handlers are removed first, so the channel's own disconnect, caused by
                // CloseChannel below, cannot come back into SecureChannel_OnDisconnected. The
                // DISCONNECTION message goes out before RDPDisConnection, because that call nulls
                // the control and later sends do nothing.
                connectionInfo.quamevelLog.logger.Info("MSTSCStop");
                connectionInfo.LogSystemSend("MSTSCStop");

                if (secureChannel != null)
                {
                    secureChannel.OnConnected -= new DCloudChannel.OnConnectHandler(SecureChannel_OnConnected);
                    secureChannel.OnDisconnected -= new DCloudChannel.OnDisconnectHandler(SecureChannel_OnDisconnected);
                }
                closeState = true;
                // SerializeVCData consumes and nulls the thread's message object, so each send
                // needs a fresh one.
                sendVirtualChannelData = new VirtualChannelData();
                SendData(MSG_TYPE.DISCONNECTION, SerializeVCData());
                if (secureChannel != null)
                {
                    secureChannel.IsClose = false;
                    RDPDisConnection();
                    secureChannel.CloseChannel(0);
                    secureChannel = null;
                }

            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

        }

        /// <summary>
        /// Disconnect is asynchronous. The method polls Connected every 100 ms and pumps messages
        /// with DoEvents, which lets the control process its disconnect. A disconnect taking 350 ms
        /// ends after four sleeps. The field is then nulled, so SendOnVirtualChannel does nothing
        /// afterwards. COM errors from a released control are only traced.
        /// </summary>
        private void RDPDisConnection()
        {
            try
            {
                connectionInfo.quamevelLog.logger.Info("RDPDisConnection 호출");
                connectionInfo.LogSystemSend("RDPDisConnection 호출");
                switch (mstscVer)
                {
                    case RDP_PROTOCOL.RDP_7:
                        if (rdpClient71 != null)
                        {
                            rdpClient71.Disconnect();
                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            } while (rdpClient71.Connected != 0);

                            rdpClient71 = null;
                        }
                        break;
                    case RDP_PROTOCOL.RDP_8:
                        if (rdpClient80 != null)
                        {
                            rdpClient80.Disconnect();
                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            } while (rdpClient80.Connected != 0);

                            rdpClient80 = null;
                        }
                        break;
                    case RDP_PROTOCOL.RDP_81:
                        if (rdpClient81 != null)
                        {
                            rdpClient81.Disconnect();
                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            } while (rdpClient81.Connected != 0);

                            rdpClient81 = null;
                        }
                        break;
                    case RDP_PROTOCOL.RDP_10:
                        if (rdpClient10 != null)
                        {
                            rdpClient10.Disconnect();
                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            } while (rdpClient10.Connected != 0);

                            rdpClient10 = null;
                        }
                        break;
                    default:
                        if (rdpClient71 != null)
                        {
                            rdpClient71.Disconnect();
                            do
                            {
                                Thread.Sleep(100);
                                Application.DoEvents();
                            } while (rdpClient71.Connected != 0);

                            rdpClient71 = null;
                        }
                        break;

                }

            }
            catch (InvalidComObjectException e)
            {
                Trace.WriteLine(e.ToString());
            }
            catch (COMException e)
            {
                Trace.WriteLine(e.ToString());
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }


        }

        /// <summary>
        /// DragnDrop 이벤트 처리 (파일 전송)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_DCloudMSTSC_DragDrop(object sender, DragEventArgs e)
        {
            // Sends the dropped paths joined with "|" as a DRAGNDROP message tagged with
            // ownerHandle. For example, dropping C:\a.txt and C:\b.txt sends "C:\a.txt|C:\b.txt".
            // If the drop holds a single entry equal to the marker name below, the paths are read
            // one per line from that file instead, when it exists.
            try
            {
                string[] fileInfo = e.Data.GetData(DataFormats.FileDrop, false) as string[];
                string filePath = string.Empty;

                // The entry must equal the marker name exactly, ignoring case, so File.Exists
                // resolves that bare name against the current directory.
                if (fileInfo.Length == 1 && fileInfo[0].Equals("DragNDrop_Melralia.MelraliaTransInfo", StringComparison.CurrentCultureIgnoreCase))
                {
                    connectionInfo.LogSystemSend("스토리지 탐색기에서 DragDrop 이벤트가 발생했습니다.");
                    connectionInfo.quamevelLog.logger.Info("스토리지 탐색기에서 DragDrop 이벤트가 발생했습니다.");
                    string dragndrop_file = fileInfo[0];
                    if (File.Exists(dragndrop_file))
                    {
                        fileInfo = File.ReadAllLines(dragndrop_file);
                    }
                }

                foreach (string item in fileInfo)
                {
                    filePath = filePath + item + "|";
                }

                // Removes the "|" added after the last path.
                filePath = filePath.Substring(0, filePath.Length - 1);
                connectionInfo.quamevelLog.logger.Info(string.Format("DragDrop 파일 : {0}", filePath));
                connectionInfo.LogSystemSend(string.Format("DragDrop 파일 : {0}", filePath));

                sendVirtualChannelData = new VirtualChannelData();
                sendVirtualChannelData.dropPath = filePath;
                sendVirtualChannelData.Handle = ownerHandle;
                SendData(MSG_TYPE.DRAGNDROP, SerializeVCData());
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 원격 창이 활성화 될 때
        /// </summary>
        /// <param name="Handle">핸들</param>
        private void Shell_WindowActivated(IntPtr Handle)
        {
            // Called with the foreground window after a REMOTE message. When its caption contains
            // "(원격)", it takes the newest queued remote-window report and, if the captions match,
            // installs a DragDropTarget bound to the remote handle. Files dropped on that local
            // window are then routed to the remote one.
            try
            {
                string caption = string.Empty;
                string className = string.Empty;
                int extendedStyle;

                var buff = new StringBuilder(256);
                extendedStyle = PInvokeUtil.GetWindowLong(Handle, (int)Win32API.GWL_EXSTYLE);

                // The 256-character buffer holds at most 255 characters of caption. A window
                // without a caption is skipped and leaves the queue untouched.
                if (PInvokeUtil.GetWindowText(Handle, buff, 256) > 0)
                {
                    caption = buff.ToString();

                    if (caption.Contains("(원격)"))
                    {
                        RemoteHandleInfo remoteHandleInfo = null;

                        int i = 0;
                        // Waits at most 10 × 100 ms = 1 second for a report. The REMOTE branch
                        // enqueues one right before calling, so the first pass normally finds it.
                        while (true)
                        {
                            if (remoteHandleQueue.Count > 0)
                            {
                                // Draining keeps only the newest report; older ones are dropped.
                                while (remoteHandleQueue.Count != 0)
                                {
                                    remoteHandleInfo = remoteHandleQueue.Dequeue();
                                }
                                break;
                            }
                            Thread.Sleep(100);
                            ++i;
                            if (i >= 10) break;
                        }

                        // Matches when the local caption is exactly the reported caption followed
                        // by "(원격)", ignoring case. For example, a report "Editor" matches a
                        // window titled "Editor(원격)". A report captioned "SendMsgWnd" matches any
                        // marked window.
                        if (remoteHandleInfo != null && (caption.Equals(string.Format("{0}(원격)", remoteHandleInfo.caption), StringComparison.CurrentCultureIgnoreCase) || remoteHandleInfo.caption.Equals("SendMsgWnd", StringComparison.CurrentCultureIgnoreCase)))
                        {
                            // The handle is recorded first. A second activation of the same window
                            // then throws ArgumentException from Dictionary.Add, which the empty
                            // catch swallows, so no drop target is registered twice.
                            captionByHandle.Add(Handle, caption);
                            RevokeDragDrop(Handle);
                            AllowDrop = false;
                            // The remote handle arrives as a decimal string and is parsed as a
                            // 32-bit integer; a non-numeric value throws FormatException, which is
                            // logged.
                            DragDropTarget dg = new DragDropTarget(this, new IntPtr(Int32.Parse(remoteHandleInfo.handle)));

                            // OleRequired initialises OLE for this thread and returns its
                            // apartment state; registration only happens on an STA thread.
                            if (Application.OleRequired() == System.Threading.ApartmentState.STA)
                            {
                                RegisterDragDrop(Handle, dg);
                            }
                        }
                    }
                    else
                    {
                        // A foreground window without the marker discards the oldest queued
                        // report.
                        remoteHandleQueue.Dequeue();
                    }
                }
            }
            catch (ArgumentException)
            {
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }

        }

        /// <summary>
        /// 외부 드라이브 리스트를 리턴
        /// </summary>
        /// <returns></returns>
        private List<string> GetExternalDisk()
        {
            // Walks WMI from each Win32_DiskDrive through its partitions to its logical disks. It
            // collects drive letters such as "E:" for disks whose InterfaceType is "USB" or whose
            // MediaType is "External", in any case. A failure at any level is logged with E042 and
            // skipped, so the list can be partial, and it is empty if the first query fails.
            List<string> External_Disk_List = new List<string>();
            try
            {
                using (ManagementObjectSearcher wmi_HD = new ManagementObjectSearcher("select * from Win32_DiskDrive"))
                {
                    foreach (ManagementObject hd in wmi_HD.Get())
                    {

                        object deviceID = hd.Properties["DeviceId"].Value;
                        // RelativePath fills the WQL "associators of {...}" form; the doubled
                        // braces in the format string produce literal braces.
                        ManagementObjectSearcher drivesearcher = new ManagementObjectSearcher(string.Format("associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition", hd.Path.RelativePath));
                        foreach (ManagementObject dm in drivesearcher.Get())
                        {

                            try
                            {
                                ManagementObjectSearcher partitionsearcher = new ManagementObjectSearcher(string.Format("associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition", dm.Path.RelativePath));

                                foreach (ManagementObject part in partitionsearcher.Get())
                                {
                                    try
                                    {
                                        string interfaceType = Convert.ToString(hd.Properties["InterfaceType"].Value);
                                        string mediaType = Convert.ToString(hd.Properties["MediaType"].Value);
                                        string driveLetter = Convert.ToString(part.Properties["DeviceId"].Value);

                                        if (interfaceType.Equals("usb", StringComparison.CurrentCultureIgnoreCase) || mediaType.Equals("external", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            External_Disk_List.Add(driveLetter);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        connectionInfo.quamevelLog.logger.Error(e.ToString());
                                        connectionInfo.LogSystemSend("E042", "외부 저장장치 리스트를 가져오지 못했습니다.");
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                connectionInfo.quamevelLog.logger.Error(e.ToString());
                                connectionInfo.LogSystemSend("E042", "외부 저장장치 리스트를 가져오지 못했습니다.");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
                connectionInfo.LogSystemSend("E042", "외부 저장장치 리스트를 가져오지 못했습니다.");
            }

            return External_Disk_List;
        }

        /// <summary>
        /// 외부 저장장치 연결이 감지
        /// </summary>
        /// <param name="m"></param>
        private void OnDeviceChange(ref Message m)
        {
            try
            {
                // Passes the raw WM_DEVICECHANGE parameters to the control's
                // NotifyRedirectDeviceChange, so dynamic redirection can add or remove the drive
                // in the session. The version 10 control is reached through
                // IMsRdpClientNonScriptable7.
                if (mstscVer == RDP_PROTOCOL.RDP_7)
                {
                    ((IMsRdpClientNonScriptable5)rdpClient71?.GetOcx()).NotifyRedirectDeviceChange((uint)(Int32)m.WParam, (Int32)m.LParam);
                }
                else if (mstscVer == RDP_PROTOCOL.RDP_8)
                {
                    ((IMsRdpClientNonScriptable5)rdpClient80?.GetOcx()).NotifyRedirectDeviceChange((uint)(Int32)m.WParam, (Int32)m.LParam);
                }
                else if (mstscVer == RDP_PROTOCOL.RDP_81)
                {
                    ((IMsRdpClientNonScriptable5)rdpClient81?.GetOcx()).NotifyRedirectDeviceChange((uint)(Int32)m.WParam, (Int32)m.LParam);
                }
                else if (mstscVer == RDP_PROTOCOL.RDP_10)
                {
                    ((IMsRdpClientNonScriptable7)rdpClient10?.GetOcx()).NotifyRedirectDeviceChange((uint)(Int32)m.WParam, (Int32)m.LParam);
                }
                else
                {
                    ((IMsRdpClientNonScriptable5)rdpClient71?.GetOcx()).NotifyRedirectDeviceChange((uint)(Int32)m.WParam, (Int32)m.LParam);
                }
                connectionInfo.quamevelLog.logger.Info("외부 저장장치 연결이 감지되었습니다.");
                connectionInfo.LogSystemSend("외부 저장장치 연결이 감지되었습니다.");
                // The drive check, with its 3-second wait, runs on a background STA thread, so the
                // window procedure returns at once and the thread does not keep the process alive.
                Thread SendExternalDevices_Thread = new Thread(new ThreadStart(SendExternalDevice));
                SendExternalDevices_Thread.IsBackground = true;
                SendExternalDevices_Thread.SetApartmentState(ApartmentState.STA);
                SendExternalDevices_Thread.Start();
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// 가상머신에 disonnect 연결이 끊어짐을 감지할 때 code 반환
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RdpClient_OnDisconnected(object sender, AxMSTSCLib.IMsTscAxEvents_OnDisconnectedEvent e)
        {
            // Handles only unexpected drops: MSTSCStop sets closeState before disconnecting, so
            // its own disconnect is ignored. VC_ReceiveTimerStop runs first. The extended reason
            // then picks the code passed on: 1006 when replaced by another connection, 1007 for an
            // API disconnect, API logoff or server idle timeout, and 1005 otherwise.
            if (closeState == false && secureChannel.IsClose == false)
            {
                try
                {
                    VC_ReceiveTimerStop();
                    ExtendedDisconnectReasonCode Reason_Code;
                    if (mstscVer == RDP_PROTOCOL.RDP_7)
                        Reason_Code = rdpClient71.ExtendedDisconnectReason;
                    else if (mstscVer == RDP_PROTOCOL.RDP_8)
                        Reason_Code = rdpClient80.ExtendedDisconnectReason;
                    else if (mstscVer == RDP_PROTOCOL.RDP_81)
                        Reason_Code = rdpClient81.ExtendedDisconnectReason;
                    else if (mstscVer == RDP_PROTOCOL.RDP_10)
                        Reason_Code = rdpClient10.ExtendedDisconnectReason;
                    else
                        Reason_Code = rdpClient71.ExtendedDisconnectReason;
                    if (Reason_Code == ExtendedDisconnectReasonCode.exDiscReasonReplacedByOtherConnection)
                    {
                        SecureChannel_OnDisconnected(sender, 1006);
                        connectionInfo.quamevelLog.logger.Info("다른 PC에서 접속해서 접속이 끊어졌습니다.");
                        connectionInfo.LogSystemSend("다른 PC에서 접속해서 접속이 끊어졌습니다.");
                    }
                    else if (Reason_Code == ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedDisconnect ||
                             Reason_Code == ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedLogoff ||
                             Reason_Code == ExtendedDisconnectReasonCode.exDiscReasonServerIdleTimeout)
                    {
                        SecureChannel_OnDisconnected(sender, 1007);
                        connectionInfo.quamevelLog.logger.Info("서버쪽 요청으로 접속이 끊어졌습니다.");
                        connectionInfo.LogSystemSend("서버쪽 요청으로 접속이 끊어졌습니다.");
                    }
                    else
                    {
                        SecureChannel_OnDisconnected(sender, 1005);
                    }


                    // The reason is logged after SecureChannel_OnDisconnected has already run the
                    // shutdown.
                    connectionInfo.quamevelLog.logger.Info(string.Format("RDP Disconnection Reason : {0}", Reason_Code.ToString()));
                    connectionInfo.LogSystemSend(string.Format("RDP Disconnection Reason : {0}", Reason_Code.ToString()));
                }
                catch (Exception ex)
                {
                    connectionInfo.quamevelLog.logger.Error(ex.ToString());
                }
            }
        }


        /// <summary>
        /// 가상머신에 RemoteApp 연결이 완료되면 실행
        /// </summary>
        /// <param name="sender">Form_CloudApp</param>
        /// <param name="e">EvenetArgs</param>
        private void RdpClient_OnConnected(object sender, EventArgs e)
        {
            connectionInfo.quamevelLog.logger.Info("Remote Desktop 연결을 완료했습니다.");
            connectionInfo.LogSystemSend("Remote Desktop 연결을 완료했습니다.");
            try
            {
                // RemoteApp mode runs nothing until a program is started. This starts the fixed
                // server-side executable with empty arguments and C:\RemoteAppServer as its
                // working directory. If the control field is already null, ?. skips the call.
                if (mstscVer == RDP_PROTOCOL.RDP_7)
                    rdpClient71?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                else if (mstscVer == RDP_PROTOCOL.RDP_8)
                    rdpClient80?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                else if (mstscVer == RDP_PROTOCOL.RDP_81)
                    rdpClient81?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                else if (mstscVer == RDP_PROTOCOL.RDP_10)
                    rdpClient10?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                else
                    rdpClient71?.RemoteProgram.ServerStartProgram(@"C:\RemoteAppServer\DCloudVirtualChannel.exe", "", @"C:\RemoteAppServer", false, "", false);
                connectionInfo.quamevelLog.logger.Info("RemoteApp 실행 요청하였습니다.");
                connectionInfo.LogSystemSend("RemoteApp 실행 요청하였습니다.");
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
        }

        private void RdpClient_OnLoginComplete(object sender, EventArgs e)
        {
            connectionInfo.quamevelLog.logger.Info("Remote Desktop 로그인 완료했습니다.");
            connectionInfo.LogSystemSend("Remote Desktop 로그인 완료했습니다.");
            // A completed login resets the disconnection count to 0, then ends a reconnection
            // popup left open and clears its static reference so it is ended only once.
            connectionInfo.DisconnectionCount = 0;
            if (DCloudCore.form_Reconnection != null)
            {
                // Ended on its own thread by its DialogResult: Mono ignores Close on the popup, which this
                // form's ShowDialog has disabled.
                Form_Confirm2 popup = DCloudCore.form_Reconnection;
                if (popup.IsHandleCreated) popup.BeginInvoke((MethodInvoker)(() => popup.DialogResult = DialogResult.Cancel));
                DCloudCore.form_Reconnection = null;
            }
        }

        /// <summary>
        /// 가상머신에서 오는 가상채널 수신(앱 실행 확인)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">eventArgs</param>
        private void RdpClient_OnChannelReceivedData(object sender, AxMSTSCLib.IMsTscAxEvents_OnChannelReceivedDataEvent e)
        {
            // Channel data is handed straight to ServerMessageHandling, so a slow step there, such
            // as the up-to-1-second wait in Shell_WindowActivated, delays this event.
            ServerMessageHandling(e.data);
        }

        /// <summary>
        /// 가상채널에서 수신 시 가상채널전송 타이머 리셋.
        /// </summary>
        private void VC_ReceiveTimerStop()
        {
            try
            {
                // Marks a reply as received and removes one entry from connectionInfo.RunAppQueue.
                // It neither stops a timer nor touches VCDictionary, and any exception is only
                // traced.
                connectionInfo.IsVCReceive = true;
                connectionInfo.RunAppQueue.Dequeue();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// 가상채널 전송에 Json 형태로 Serialize 후 encoding 함수 호
        /// </summary>
        /// <returns>Serialize Json 데이터</returns>
        private string SerializeVCData()
        {
            // The calling thread must have just filled its own sendVirtualChannelData. This method
            // stamps the OS type, serialises the object to JSON and sets the field back to null,
            // so a stale message is never resent. A call without a fresh object throws
            // NullReferenceException.
            sendVirtualChannelData.osType = ResourcesUtil.GetOSInfo();
            var sendDataValue = JsonUtil.SerializeJSon(sendVirtualChannelData);
            sendVirtualChannelData = null;
            return sendDataValue;
        }

        /// <summary>
        /// 가상채널 데이터 전송
        /// </summary>
        /// <param name="msg_type">구분자</param>
        /// <param name="vcData">전송 Json 데이터</param>
        public void SendData(MSG_TYPE msg_type, string vcData)
        {
            // A frame is the header, carrying the message type and body size, followed by the
            // URL-encoded JSON and a closing "&". For example, the JSON {"a":1} URL-encodes to
            // %7b%22a%22%3a1%7d, which is 17 ASCII characters. ISO-8859-1 counts one byte per
            // character, so bodySize is 17.
            Encoding encoding_8859_1 = System.Text.Encoding.GetEncoding("ISO-8859-1");
            HEADER header = new HEADER();

            // A launch command is deserialised, given a new vcGuid and serialised again. The GUID
            // goes into VCDictionary before the frame is sent, so the reply that removes it cannot
            // arrive first.
            if (msg_type == MSG_TYPE.EXCUTE || msg_type == MSG_TYPE.VP_EXCUTE)
            {
                string vcGuid = Guid.NewGuid().ToString();
                VirtualChannelData virtualChannelData = JsonUtil.DeserializeJson<VirtualChannelData>(vcData);
                virtualChannelData.vcGuid = vcGuid;
                vcData = JsonUtil.SerializeJSon(virtualChannelData);
                lock (vcTimerObj)
                {
                    connectionInfo.VCDictionary.Add(vcGuid, msg_type.ToString());
                }

                VC_ReceiveTimerStart(vcGuid);
            }
            header.msgType = (int)msg_type;
            header.bodySize = encoding_8859_1.GetByteCount(System.Web.HttpUtility.UrlEncode(vcData));
            // Header and body go out as one string under the lock, so frames from other threads
            // cannot split them.
            lock (vcObject)
            {
                SendOnVirtualChannel(string.Format("{0}&", VirtualChannelMsgHandler.DataConvert(header, System.Web.HttpUtility.UrlEncode(vcData))));
            }
        }

        /// <summary>
        /// 가상채널 데이터 전송
        /// </summary>
        private void SendOnVirtualChannel(string vcData)
        {
            try
            {
                // Every send uses the "DZ" channel created in MSTSCStart. A nulled control turns
                // the send into a no-op, and a failing send is logged, not thrown, so callers of
                // SendData never see send errors.
                lock (vcObject)
                {
                    if (mstscVer == RDP_PROTOCOL.RDP_7)
                        rdpClient71?.SendOnVirtualChannel("DZ", vcData);
                    else if (mstscVer == RDP_PROTOCOL.RDP_8)
                        rdpClient80?.SendOnVirtualChannel("DZ", vcData);
                    else if (mstscVer == RDP_PROTOCOL.RDP_81)
                        rdpClient81?.SendOnVirtualChannel("DZ", vcData);
                    else if (mstscVer == RDP_PROTOCOL.RDP_10)
                        rdpClient10?.SendOnVirtualChannel("DZ", vcData);
                    else
                        rdpClient71?.SendOnVirtualChannel("DZ", vcData);
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// 앱 실행 명령 후 Timer 시작
        /// </summary>
        private void VC_ReceiveTimerStart(string vcGuid)
        {
            try
            {
                // The callback reads its state argument as the QuamevelTimer, taking TimerGuid and
                // the inner timer from it; this method keeps no reference to the timer.
                new QuamevelTimer(vcGuid, new System.Threading.TimerCallback(VcReceiveTimer_CallBack), VC_SEND_RETURN_VALUE_TIME);
                connectionInfo.quamevelLog.logger.Info(string.Format("앱 실행명령 전송 대기 시작합니다. vcGuid : {0}", vcGuid));
                connectionInfo.LogSystemSend(string.Format("앱 실행명령 전송 대기 시작합니다. vcGuid : {0}", vcGuid));
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }

        }

        /// <summary>
        /// 가상채널 전송에서 정의된 시간까지 응답이 없을 시 호출
        /// </summary>
        /// <param name="sender"></param>
        private void VcReceiveTimer_CallBack(object sender)
        {
            try
            {
                // Stops and disposes the timer first, then decides under vcTimerObj. If its GUID
                // is still pending, no reply came in time: every pending entry is dropped,
                // handlers get 1014 and the form closes. Example: launches A and B, A answered and
                // B not. A's timer sees Count 1 and does nothing, then B's timer closes with 1014.
                QuamevelTimer quamevelTimer = sender as QuamevelTimer;
                quamevelTimer.thredingTimer.Change(-1, -1);
                quamevelTimer.thredingTimer.Dispose();

                lock (vcTimerObj)
                {
                    string message;

                    if (connectionInfo.VCDictionary.TryGetValue(quamevelTimer.TimerGuid, out message))
                    {
                        // Clearing the whole dictionary makes the timers of other pending commands
                        // find nothing; they take the Count == 0 branch and only clear
                        // RunAppQueue.
                        connectionInfo.VCDictionary.Clear();
                        connectionInfo.quamevelLog.logger.Error(string.Format("Form_CloudApp 실행명령 전송에 실패하였습니다. vcGuid : {0}", quamevelTimer.TimerGuid));
                        connectionInfo.LogSystemSend("E041", "Form_CloudApp 실행명령 전송에 실패하였습니다.");
                        DisconnectionEvent(1014);
                        // The wait popup of RunVirtualApplication goes first (Disconnection closes it
                        // anyway): Mono will not close a form while another thread's modal dialog is active.
                        ExecuteForm.CloseAnnocerForm();
                        base.Close();
                        // A warning left open would still keep the form: its DialogResult ends it (SecureChannel_OnDisconnected).
                        if (this.IsHandleCreated) this.BeginInvoke((MethodInvoker)(() => this.DialogResult = DialogResult.Cancel));
                    }
                    else if (connectionInfo.VCDictionary.Count == 0)
                    {
                        // Only when no command waits for its answer: a later one stays queued for its resend (1014).
                        connectionInfo.RunAppQueue.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }

        }

        /// <summary>
        /// 서버와 가상채널 체크가 끝나면 가상채널 Init 전송
        /// </summary>
        private void SendVirtualChannelInit()
        {
            // Answers the session's INIT with the local Desktop and Documents folders, the RDP
            // version detected again, the network identity, the account and session keys, the
            // policy settings and company identifiers.
            sendVirtualChannelData = new VirtualChannelData();
            sendVirtualChannelData.desktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            sendVirtualChannelData.documentPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            sendVirtualChannelData.rdpProtocol = ResourcesUtil.MSTSC_VersionCheck().ToString();
            sendVirtualChannelData.IP = connectionInfo.LocalIP;
            sendVirtualChannelData.Mac = connectionInfo.LocalMac;
            sendVirtualChannelData.rKey = connectionInfo.RandomKey;
            sendVirtualChannelData.sNum = connectionInfo.SequenceNum;
            sendVirtualChannelData.tID = connectionInfo.TokenID;
            sendVirtualChannelData.userID = connectionInfo.UserID;
            sendVirtualChannelData.adID = connectionInfo.ADInfo.id;
            sendVirtualChannelData.adPW = connectionInfo.ADInfo.password;
            sendVirtualChannelData.printerUse = connectionInfo.AppVMSecurityInfo.PrintSetUp;
            sendVirtualChannelData.driveUse = connectionInfo.AppVMSecurityInfo.StorageSetUp;
            sendVirtualChannelData.osType = ResourcesUtil.GetOSInfo();
            sendVirtualChannelData.globalType = GlobalSettingUtil.GetGlobalType(connectionInfo.ServerDomain);
            sendVirtualChannelData.companyNo = connectionInfo.CompanyNo;
            sendVirtualChannelData.employeeNo = connectionInfo.EmployeeNo;
            sendVirtualChannelData.hashKey = connectionInfo.HashKey;

            // Sent on the thread that handles the session's INIT, before the NPKI path and the
            // drive check.
            SendData(MSG_TYPE.INIT, SerializeVCData());

        }

        /// <summary>
        /// 프린터 정보 전송
        /// </summary>
        /// <param name="printerInfo">프린터 정보</param>
        public void SendPrinterInfo(string printerInfo)
        {
            // Public and callable from any thread: the message object is per thread, and sending
            // is serialised by vcObject.
            sendVirtualChannelData = new VirtualChannelData();
            sendVirtualChannelData.printInfo = printerInfo;
            SendData(MSG_TYPE.PRINTER_INFO, SerializeVCData());
        }

        /// <summary>
        /// NPKI 경로정보 전송
        /// </summary>
        /// <param name="path">NPKI 경로</param>
        private void SendNPKIPath(string path)
        {
            // Only the path is sent; this method does not check whether the folder exists.
            sendVirtualChannelData = new VirtualChannelData();
            sendVirtualChannelData.npki = path;
            SendData(MSG_TYPE.NPKI_INFO, SerializeVCData());
        }

        /// <summary>
        /// 외부 디스크 정보 전송
        /// </summary>
        private void SendExternalDevice()
        {
            try
            {
                // Waits 3000 ms, then compares the external drives with
                // connectionInfo.ExternalDisk. With none remembered and at least one present, the
                // first drive, say "E:", is announced as \\tsclient\E and remembered. If the
                // remembered drive is gone, it is forgotten and "none" is sent. Otherwise nothing
                // is sent, so a second drive added while one is remembered is not announced.
                Thread.Sleep(3000);
                bool checkDisk = false;
                List<string> disk_List = GetExternalDisk();
                if (string.IsNullOrEmpty(connectionInfo.ExternalDisk))
                {
                    if (disk_List.Count > 0)
                    {
                        // Removing the colon turns "E:" into E, the share name used by RDP drive
                        // redirection under \\tsclient.
                        string redirectionPath = string.Format(@"\\tsclient\{0}", disk_List[0].Replace(":", ""));
                        connectionInfo.quamevelLog.logger.Info(string.Format("USB Redirection Drive : {0}", redirectionPath));
                        connectionInfo.LogSystemSend(string.Format("USB Redirection Drive : {0}", redirectionPath));
                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.usb = redirectionPath;
                        SendData(MSG_TYPE.REDIRECTION_SUCCESS_OTP, SerializeVCData());
                        connectionInfo.ExternalDisk = disk_List[0];
                        checkDisk = true;
                    }
                    else
                    {
                        checkDisk = false;
                    }
                }
                else
                {
                    checkDisk = false;
                    if (disk_List.Count > 0)
                    {
                        foreach (string tmp in disk_List)
                        {
                            if (connectionInfo.ExternalDisk.Equals(tmp, StringComparison.CurrentCultureIgnoreCase))
                            {
                                checkDisk = true;
                            }
                        }
                    }

                    if (!checkDisk)
                    {
                        connectionInfo.ExternalDisk = string.Empty;
                        sendVirtualChannelData = new VirtualChannelData();
                        sendVirtualChannelData.usb = "none";
                        SendData(MSG_TYPE.IS_NOT_REDIRECTION_OTP, SerializeVCData());
                    }
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }

        }

        /// <summary>
        /// 가상채널 수신 정보 처리
        /// </summary>
        /// <param name="serverMsg">가상채널 Json 수신 정보</param>
        private void ServerMessageHandling(string serverMsg)
        {
            try
            {
                // Parses one JSON message from the session and dispatches on msgType. A reply
                // carrying a vcGuid first clears that pending launch, whatever its type. The
                // finally closes the announcer form after every message, including ones that
                // return early.
                VirtualChannelData receiveVirtualChannelData = JsonUtil.DeserializeJson<VirtualChannelData>(serverMsg);

                if (!string.IsNullOrEmpty(receiveVirtualChannelData.vcGuid))
                {
                    lock (vcTimerObj)
                    {
                        connectionInfo.VCDictionary.Remove(receiveVirtualChannelData.vcGuid);
                        connectionInfo.quamevelLog.logger.Info(string.Format("{0} VCDictionary에서 제거", receiveVirtualChannelData.vcGuid));
                    }

                }

                // Enum.Parse without ignoreCase needs the exact member name, though a numeric
                // string is also accepted as the underlying value. An unknown name throws and goes
                // to the catch below.
                switch ((MSG_TYPE)Enum.Parse(typeof(MSG_TYPE), receiveVirtualChannelData.msgType))
                {
                    case MSG_TYPE.INIT:
                        SendVirtualChannelInit();
                        SendNPKIPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"Low\NPKI");
                        Thread USB_Thread = new Thread(new ThreadStart(SendExternalDevice));
                        USB_Thread.IsBackground = true;
                        USB_Thread.SetApartmentState(ApartmentState.STA);
                        USB_Thread.Start();
                        connectionInfo.IsVirtualChannelConnection = true;
                        break;
                    case MSG_TYPE.VP_PRINT_END:
                        // Keeps the sequence number the session returns; SendVirtualChannelInit
                        // sends it in later INIT answers.
                        connectionInfo.SequenceNum = receiveVirtualChannelData.sNum;
                        break;
                    case MSG_TYPE.PROCESS_COMPLETE:
                        connectionInfo.quamevelLog.logger.Info("App 실행을 완료했습니다.");
                        connectionInfo.LogSystemSend("App 실행을 완료했습니다.");
                        VC_ReceiveTimerStop();
                        break;
                    case MSG_TYPE.UNAUTHORIZED:
                        {
                            VC_ReceiveTimerStop();
                            ExecuteForm.Run_InfoForm(Resources.Program_Unauthorized);
                        }
                        break;
                    case MSG_TYPE.NOT_INSTALL:
                        {
                            VC_ReceiveTimerStop();
                            ExecuteForm.Run_WaringForm("E037", Resources.Program_Not_Setup);
                        }
                        break;
                    case MSG_TYPE.URL_OPEN:
                        {
                            string url;
                            url = receiveVirtualChannelData.msgURL.Replace("&amp;", "&");
                            if (url.Contains("http://") || url.Contains("https://"))
                            {
                                ProcessUtil.ProcessStart(url, true);
                            }
                        }
                        break;
                    case MSG_TYPE.FILE_TRANSFER:
                        {
                            // The parameter and the print file are joined and passed as one quoted
                            // argument, so spaces and quotes in them do not split it.
                            ProcessUtil.ProcessStart(receiveVirtualChannelData.msgPath, QuoteArgument(receiveVirtualChannelData.msgParameter + receiveVirtualChannelData.msgPrintFile), true);
                            connectionInfo.quamevelLog.logger.Info(string.Format("sendFileExcutePath : {0} / param : {1}", receiveVirtualChannelData.msgPath, receiveVirtualChannelData.msgParameter));
                            connectionInfo.LogSystemSend(string.Format("sendFileExcutePath : {0} / param : {1}", receiveVirtualChannelData.msgPath, receiveVirtualChannelData.msgParameter));
                        }
                        break;
                    case MSG_TYPE.TSCLIENT_PRINT:
                        {
                            try
                            {
                                connectionInfo.quamevelLog.logger.Info(string.Format("tsclient를 사용한 Print 시작 : {0}", receiveVirtualChannelData.msgParameter));
                                connectionInfo.LogSystemSend(string.Format("tsclient를 사용한 Print 시작 : {0}", receiveVirtualChannelData.msgParameter));
                                VirtualPrinter virtualPrinter = new VirtualPrinter();
                                virtualPrinter.filepath = receiveVirtualChannelData.msgParameter;
                                // A foreground STA thread prints the file named in msgParameter,
                                // so the process stays alive until printing ends.
                                Thread printThread = new System.Threading.Thread(new System.Threading.ThreadStart(virtualPrinter.PrintStart));
                                printThread.SetApartmentState(ApartmentState.STA);
                                printThread.IsBackground = false;
                                printThread.Start();
                            }
                            catch (Exception e)
                            {
                                connectionInfo.quamevelLog.logger.Error(e.ToString());
                            }
                        }
                        break;
                    case MSG_TYPE.FILECHANNEL_PRINT:
                        {
                            connectionInfo.quamevelLog.logger.Info("FileChannel을 사용한 Print 시작");
                            connectionInfo.LogSystemSend("FileChannel을 사용한 Print 시작");

                            // Fetches one file over a file channel into print_temp on the system
                            // drive, then prints it in DCloudPrintFinally. Path.GetFileName keeps
                            // only the last segment of the remote name, so the copy stays inside
                            // print_temp.
                            FileChannelInfo fileChannel_Info = new FileChannelInfo()
                            {
                                Type = FileChannelType.CLIENT_TOSERVER.ToString(),
                                File = receiveVirtualChannelData.msgParameter,
                                FileLength = 0,
                                Path = string.Format(@"{0}:\print_temp\{1}", ResourcesUtil.GetSystemDriveLabel(), Path.GetFileName(receiveVirtualChannelData.msgParameter)),
                                Remove = true,
                            };
                            // A one-file batch. Its target path is queued before the transfer
                            // starts, so the finishing thread finds it when the batch completes.
                            countEvent = new CountdownEvent(1);
                            Action act = () => File_Send(fileChannel_Info, FileChannelType.VIRTUAL_PRINTER);
                            Action[] allActions = { act };
                            fileInfoQueue.Enqueue(fileChannel_Info.Path);
                            DCloudParallel.Invoke(allActions);
                        }
                        break;
                    case MSG_TYPE.VP_PRINT_FILECHANNEL:
                        {
                            ExecuteForm.Run_InfoForm("");
                        }
                        break;
                    case MSG_TYPE.UNAUTHORIZED_PRINT:
                        {
                            ExecuteForm.Run_InfoForm(Resources.Print_Unauthorized);
                        }
                        break;
                    case MSG_TYPE.PROCESS_FAIL:
                        {
                            VC_ReceiveTimerStop();
                            ExecuteForm.Run_WaringForm("", Resources.Application_Run_Error);

                        }
                        break;
                    case MSG_TYPE.SESSION_EXPIRED:
                        {
                            VC_ReceiveTimerStop();
                            // The form closes before the warning opens: Mono will not close a form
                            // while a modal dialog of another thread is the active form.
                            SecureChannel_OnDisconnected(this, 1009);
                            ExecuteForm.Run_WaringForm("E034", Resources.Session_Expired);
                        }
                        break;
                    case MSG_TYPE.REMOTE:
                        {
                            // The report is queued before the foreground window is read, so
                            // Shell_WindowActivated finds it without waiting.
                            RemoteHandleInfo remoteHandleInfo = new RemoteHandleInfo();
                            remoteHandleInfo.handle = receiveVirtualChannelData.Handle;
                            remoteHandleInfo.caption = receiveVirtualChannelData.Caption;
                            remoteHandleQueue.Enqueue(remoteHandleInfo);
                            IntPtr ptr = GetForegroundWindow();
                            Shell_WindowActivated(ptr);

                        }
                        break;
                    case MSG_TYPE.VP_UPDATE_DRDESIGNER:
                        {
                            // msgDRdesigner holds the source folder at [0], the server's version
                            // date at [1] and file names after that. If the local version file's
                            // first line is equal to or newer than the server date, "true" is sent
                            // at once. Otherwise the listed files and the version file are
                            // fetched, and DCloudPrintFinally answers when the batch ends.
                            string vp_codeVerUpdateFilePath = string.Format(@"{0}:\DRDesigner\VirturePrint\DRD_VP_UPDATE.txt", ResourcesUtil.GetSystemDriveLabel());
                            FileInfo file = new FileInfo(vp_codeVerUpdateFilePath);
                            if (file.Exists)
                            {
                                StreamReader sr = new StreamReader(vp_codeVerUpdateFilePath);
                              
                                DateTime drDesignerCheck_ServerVersion = Convert.ToDateTime(receiveVirtualChannelData.msgDRdesigner[1]);
                                DateTime drDesignerCheck_ClientVersion = Convert.ToDateTime(sr.ReadLine());
                                sr.Dispose();
                                // DateTime.Compare returns a negative number, zero or a positive
                                // number, and CompareTo(0) of a negative value is below 0. The
                                // condition therefore holds exactly when the server date is not
                                // later than the local one.
                                if (DateTime.Compare(drDesignerCheck_ServerVersion, drDesignerCheck_ClientVersion).Equals(0) || DateTime.Compare(drDesignerCheck_ServerVersion, drDesignerCheck_ClientVersion).CompareTo(0) < 0)
                                {
                                    connectionInfo.quamevelLog.logger.Info(string.Format("drDesigner 버전이 서버와 일치합니다. : {0}", drDesignerCheck_ClientVersion.ToString()));
                                    connectionInfo.LogSystemSend(string.Format("drDesigner 버전이 서버와 일치합니다. : {0}", drDesignerCheck_ClientVersion.ToString()));
                                    sendVirtualChannelData = new VirtualChannelData();
                                    sendVirtualChannelData.msgResult = "true";
                                    SendData(MSG_TYPE.VP_UPDATE_DRDESIGNER, SerializeVCData());
                                    return;
                                }
                            }

                            connectionInfo.quamevelLog.logger.Info("drDesigner 업데이트를 시작합니다.");
                            connectionInfo.LogSystemSend("drDesigner 업데이트를 시작합니다.");
                            // Replacing the date with the version file's name adds that file to
                            // the download, so the new date is stored locally. Removing [0] leaves
                            // only file names. For example, [folder, date, a.dll] becomes
                            // [DRD_VP_UPDATE.txt, a.dll], which is two transfers.
                            receiveVirtualChannelData.msgDRdesigner[1] = "DRD_VP_UPDATE.txt";
                            string psdrFilePath = receiveVirtualChannelData.msgDRdesigner[0];
                            receiveVirtualChannelData.msgDRdesigner.RemoveAt(0);
                            List<FileChannelInfo> fileChannelInfoList = new List<FileChannelInfo>();

                            foreach (string fileName in receiveVirtualChannelData.msgDRdesigner)
                            {
                                FileChannelInfo fileChannelInfo = new FileChannelInfo()
                                {
                                    Type = FileChannelType.CLIENT_TOSERVER.ToString(),
                                    File = string.Format(@"{0}\{1}", psdrFilePath, fileName),
                                    FileLength = 0,
                                    Path = string.Format(@"{0}:\DRDesigner\VirturePrint\{1}", ResourcesUtil.GetSystemDriveLabel(), fileName),
                                    Remove = false,
                                };
                                // Names from the session that climb out of the target folder with
                                // .. are dropped before any transfer starts.
                                if (IsInFolder(fileChannelInfo.Path, string.Format(@"{0}:\DRDesigner\VirturePrint", ResourcesUtil.GetSystemDriveLabel())))
                                    fileChannelInfoList.Add(fileChannelInfo);
                            }

                            connectionInfo.quamevelLog.logger.Info(string.Format("drDesigner 파일수 : {0}", fileChannelInfoList.Count));
                            connectionInfo.LogSystemSend(string.Format("drDesigner 파일수 : {0}", fileChannelInfoList.Count));

                            // Sized to the files actually kept; each transfer signals the batch
                            // once when its channel disconnects.
                            countEvent = new CountdownEvent(fileChannelInfoList.Count);
                            Parallel.ForEach(fileChannelInfoList, item =>
                            {
                                File_Send(item, FileChannelType.VIRTUAL_PRINTER_DR);
                            });
                        }
                        break;
                    case MSG_TYPE.FILECHANNEL_TOSERVER:
                        {
                            // Every file in the session's list is fetched, and the batch count
                            // equals the list's length.
                            countEvent = new CountdownEvent(receiveVirtualChannelData.fileChannelInfoList.Count);
                            Parallel.ForEach(receiveVirtualChannelData.fileChannelInfoList, fileChannelInfo =>
                            {
                                File_Send(fileChannelInfo, FileChannelType.CLIENT_TOSERVER);
                            });
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // On any failure, one queued launch is removed, the announcer form closes and the
                // error is logged; nothing is sent back to the session.
                VC_ReceiveTimerStop();
                ExecuteForm.CloseAnnocerForm();
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }
            finally
            {
                ExecuteForm.CloseAnnocerForm();
            }
        }

        /// <summary>
        /// The value as one command-line argument (none when empty): quoted, with a run of backslashes before a quote or at the end
        /// doubled, so that its spaces and quotes split nothing.
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            // The inner Replace doubles the backslashes before each quote and escapes the quote.
            // The outer Replace doubles a trailing run of backslashes so it cannot escape the
            // closing quote. For example, a b\"c\ becomes "a b\\\"c\\", which the standard
            // argument parser reads back as a b\"c\.
            return string.IsNullOrEmpty(value) ? value : "\"" + Regex.Replace(Regex.Replace(value, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
        }

        /// <summary>
        /// Whether the path stays inside the folder: a file name from the VM with .. segments climbs out of it. Its \ are read
        /// as the system's separator, as ProcessUtil does (Mono's is /).
        /// </summary>
        internal static bool IsInFolder(string path, string folder)
        {
            // Both paths are normalised by GetFullPath, which resolves .. and relative paths
            // against the current directory. The folder gets a trailing separator, so the folder
            // itself and siblings such as VirturePrint2 fail the test. For example,
            // ...\VirturePrint\..\x.dll resolves to ...\DRDesigner\x.dll and is rejected.
            Func<string, string> fullPath = name => Path.GetFullPath(name.Replace('\\', Path.DirectorySeparatorChar));
            return fullPath(path).StartsWith(fullPath(folder) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private void File_Send(FileChannelInfo fileChannel_Info, FileChannelType fileChannelType)
        {
            // Ties one transfer to the batch in countEvent. Example with three files in one batch:
            // the first Exchange returns the previous batch and starts the finishing thread, and
            // the next two get this batch back and start none. After the third channel
            // disconnects, the wait ends.
            FileChannel fileChannel = new FileChannel(fileChannel_Info);
            // The request's own countdown: a later request replaces countEvent, not the one its files signal and its answer waits for.
            CountdownEvent batch = countEvent;
            fileChannel.OnDisconnected += (sender, dis_Code) => FileChannel_OnDisconnected(batch);
            // One finishing thread per batch, so a batch of files gets one answer.
            if (Interlocked.Exchange(ref finallyEvent, batch) != batch)
            {
                Thread finallyThread = new Thread(() => DCloudPrintFinally(fileChannelType, batch));
                finallyThread.IsBackground = false;
                finallyThread.Start();
            }

            // The channel opens only after its disconnect handler and the finishing thread exist,
            // so even a transfer that ends at once signals a batch that someone is waiting on.
            fileChannel.OpenChannel();
        }

        /// <summary>
        /// Each channel disconnect counts as one finished file, whatever the transfer's outcome. A
        /// signal beyond the batch's count throws InvalidOperationException and is only traced.
        /// </summary>
        private void FileChannel_OnDisconnected(CountdownEvent batch)
        {
            try
            {
                batch.Signal();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.ToString());
            }
        }

        private void DCloudPrintFinally(FileChannelType fileChannelType, CountdownEvent batch)
        {
            // Runs on a foreground thread, so the process stays up until the batch is done. Wait
            // blocks until every file's channel has disconnected. Answering types then send
            // msgResult "true" as VP_UPDATE_DRDESIGNER. Printing types take one path from
            // fileInfoQueue, which is null if the queue is empty, and start the matching program
            // or VirtualPrinter.
            batch.Wait();
            switch (fileChannelType)
            {
                case FileChannelType.VIRTUAL_PRINTER_DR:
                    connectionInfo.quamevelLog.logger.Info("drDesigner 업데이트가 완료되었습니다.");
                    connectionInfo.LogSystemSend("drDesigner 업데이트가 완료되었습니다.");
                    sendVirtualChannelData = new VirtualChannelData();
                    sendVirtualChannelData.msgResult = "true";
                    SendData(MSG_TYPE.VP_UPDATE_DRDESIGNER, SerializeVCData());
                    break;
                case FileChannelType.VIRTUAL_PRINTER_DRF:
                    connectionInfo.quamevelLog.logger.Info("DRF 인쇄를 시작합니다.");
                    connectionInfo.LogSystemSend("DRF 인쇄를 시작합니다.");
                    try
                    {
                        Thread.Sleep(100);
                        fileInfoQueue.TryDequeue(out string drfFile);
                        ProcessUtil.ProcessStart(string.Format(@"{0}:\DRDesigner\VirturePrint\ViewerStarter.exe", ResourcesUtil.GetSystemDriveLabel()), drfFile, false);
                    }
                    catch (Exception e)
                    {
                        connectionInfo.quamevelLog.logger.Error(e.ToString());
                    }
                    break;
                case FileChannelType.VIRTUAL_PRINTER_RPT:
                    connectionInfo.quamevelLog.logger.Info("RDF 인쇄를 시작합니다.");
                    connectionInfo.LogSystemSend("RDF 인쇄를 시작합니다.");
                    try
                    {
                        fileInfoQueue.TryDequeue(out string rptFile);
                        ProcessUtil.ProcessStart(string.Format(@"{0}:\LorraBex\DUZONiPLUS\Virtualprinter\PDFPrinter.exe", ResourcesUtil.GetSystemDriveLabel()), rptFile, false);
                    }
                    catch (Exception e)
                    {
                        connectionInfo.quamevelLog.logger.Error(e.ToString());
                    }
                    break;
                case FileChannelType.VIRTUAL_PRINTER:
                    fileInfoQueue.TryDequeue(out string printFile);
                    VirtualPrinter virtualPrinter = new VirtualPrinter();
                    virtualPrinter.filepath = printFile;
                    Thread printThread = new Thread(new ThreadStart(virtualPrinter.PrintStart));
                    printThread.SetApartmentState(ApartmentState.STA);
                    printThread.IsBackground = false;
                    printThread.Start();
                    break;
                case FileChannelType.CLIENT_TOSERVER:
                    connectionInfo.quamevelLog.logger.Info("ServerToClient 전송 완료되었습니다.");
                    connectionInfo.LogSystemSend("ServerToClient 전송 완료되었습니다.");
                    sendVirtualChannelData = new VirtualChannelData();
                    sendVirtualChannelData.msgResult = "true";
                    SendData(MSG_TYPE.VP_UPDATE_DRDESIGNER, SerializeVCData());
                    break;
                case FileChannelType.SERVER_TOCLIENT:
                    connectionInfo.quamevelLog.logger.Info("ClientToServer 전송 완료되었습니다.");
                    connectionInfo.LogSystemSend("ClientToServer 전송 완료되었습니다.");
                    sendVirtualChannelData = new VirtualChannelData();
                    sendVirtualChannelData.msgResult = "true";
                    SendData(MSG_TYPE.VP_UPDATE_DRDESIGNER, SerializeVCData());
                    break;
            }


        }

        /// <summary>
        /// 외부 장치 변경 메시지 처리
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            try
            {
                // Watches WM_DEVICECHANGE arrivals and complete removals. LParam points to a
                // DEV_BROADCAST_HDR, whose 32-bit device-type field sits at byte offset 4, and
                // only type 2 is passed to OnDeviceChange.
                switch (m.Msg)
                {
                    case (int)Win32API.WM_DEVICECHANGE:
                        switch ((int)m.WParam)
                        {
                            case (int)Win32API.DBT_DEVICEARRIVAL:
                                if (Marshal.ReadInt32(m.LParam, 4) == 2)
                                {
                                    OnDeviceChange(ref m);
                                }
                                break;
                            case (int)Win32API.DBT_DEVICEREMOVECOMPLETE:
                                if (Marshal.ReadInt32(m.LParam, 4) == 2)
                                {
                                    OnDeviceChange(ref m);
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }

                // Every message still reaches the base window procedure, so the form keeps its
                // normal behaviour after a device notice.
                base.WndProc(ref m);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

        }
        #endregion

        private void CloudAppNotifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
            // When the user closes the balloon, it ends the same way the timer would: the timer is
            // cancelled and the icon is hidden and disposed.
            if (balloonTipTimer != null)
            {
                balloonTipTimer.Change(-1, -1);
                balloonTipTimer.Dispose();
                balloonTipTimer = null;
            }

            CloseBalloonTIp();
        }

        private void Form_CloudApp_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                CloseBalloonTIp();
                // Clearing the pending launches means a timer still running finds its GUID gone,
                // so it neither raises 1014 nor closes the form again; it only clears RunAppQueue.
                connectionInfo.VCDictionary.Clear();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
    }
}
