using System;
using System.Drawing;
using System.Windows.Forms;
using AxMSTSCLib;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Properties;

namespace Zalvinor.Quamevel.Control
{
    /// <summary>
    /// VDI 데스크톱 화면: VdiChannel 로 VDI VM 에 연결하고, 로컬 포트에 RDP 컨트롤을 연결한다. 상단에 Form_VDIToolbar.
    /// </summary>
    internal class Form_VDI : Form
    {
        #region 변수
        private readonly ConnectionInfo connectionInfo = ConnectionInfo.Instance();
        private AxMsRdpClient9NotSafeForScripting rdpClient;
        private Form_VDIToolbar form_VDIToolbar;
        private VdiChannel vdiChannel;
        #endregion

        public Form_VDI()
        {
            Text = "VDI";
            BackColor = Color.Black;
            // 열리는 화면(마우스가 있는 화면)의 작업 영역 크기로 열고, 그 크기를 데스크톱 크기로 보낸다.
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.FromPoint(Cursor.Position).WorkingArea;
        }

        /// <summary>
        /// RDP 컨트롤과 툴바 생성
        /// </summary>
        [STAThread]
        public void Init()
        {
            rdpClient = new AxMsRdpClient9NotSafeForScripting
            {
                Name = "rdpClientVdi",
                Dock = DockStyle.Fill,
                Margin = new Padding(0),
                TabIndex = 0,
            };
            // The handlers are attached before the control is added, so no early event is missed.
            rdpClient.OnLoginComplete += RdpClient_OnLoginComplete;
            rdpClient.OnDisconnected += RdpClient_OnDisconnected;
            Controls.Add(rdpClient);

            // As an owned window, the toolbar stays above this form and minimizes and closes with
            // it.
            form_VDIToolbar = new Form_VDIToolbar { Owner = this, TopMost = true };
            form_VDIToolbar.MinimizedEvent += () => WindowState = FormWindowState.Minimized;
            form_VDIToolbar.MaximizedEvent += () => WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
            form_VDIToolbar.DoubleClickEvent += () => WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
            // FullScreenOn only changes the window; the remote desktop size was fixed at connect
            // time.
            form_VDIToolbar.CurrentMonitorMaximizedEvent += () => FullScreenOn(Screen.FromControl(this).Bounds);
            form_VDIToolbar.AllMonitorMaximizedEvent += () => FullScreenOn(SystemInformation.VirtualScreen);
            form_VDIToolbar.CtrlAltDelEvent += SendCtrlAltDel;
            form_VDIToolbar.InfoEvent += () => MessageBox.Show(this, string.Format("VDI IP : {0}\r\nID : {1}", connectionInfo.VDIVmInfo.IP, connectionInfo.ADInfo.id_VDI), "VDI 정보");
            form_VDIToolbar.CloseEvent += () => Close();
            // The toolbar is shown only after its owner is on screen.
            Shown += (sender, e) => form_VDIToolbar.Show();
            // 채널 이벤트가 ShowDialog 전에 와도 이 스레드로 전달되도록 핸들을 먼저 만든다.
            CreateHandle();
        }

        /// <summary>
        /// VDI 보안 채널 연결
        /// </summary>
        public void ServerConncetion()
        {
            try
            {
                // Any earlier channel is closed first, so a retry never leaves two channels open.
                vdiChannel?.CloseChannel(0);
                vdiChannel = new VdiChannel();
                // The handlers are attached before OpenChannel, so an immediate connect or failure
                // is still caught.
                vdiChannel.OnConnected += VdiChannel_OnConnected;
                vdiChannel.OnDisconnected += VdiChannel_OnDisconnected;
                vdiChannel.OpenChannel();
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                // Passing true shows the secure channel warning after the form closes.
                BeginClose(true);
            }
        }

        /// <summary>
        /// VDI 접속 종료
        /// </summary>
        public void MSTSCStop()
        {
            try
            {
                // Disconnect only when the control reports a connection. A null client passes this
                // test, but the null-conditional call then does nothing.
                if (rdpClient?.Connected != 0)
                {
                    rdpClient?.Disconnect();
                }
                vdiChannel?.CloseChannel(0);
                form_VDIToolbar?.Close();
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
        }

        private void VdiChannel_OnConnected(object sender)
        {
            // Channel events may arrive on another thread, so the RDP setup runs on the form's
            // thread.
            BeginInvokeSafe(() =>
            {
                // RDP goes to the local port at connectionInfo.VDIPort, where the channel carries
                // it to the VM.
                rdpClient.Server = "127.0.0.1";
                rdpClient.UserName = connectionInfo.ADInfo.id_VDI;
                rdpClient.AdvancedSettings9.RDPPort = connectionInfo.VDIPort;
                rdpClient.AdvancedSettings9.ClearTextPassword = connectionInfo.ADInfo.password_VDI;
                // Each redirection is on only for "Y" in any case; a null or any other value turns
                // it off.
                rdpClient.AdvancedSettings9.RedirectClipboard = "Y".Equals(connectionInfo.VDIVMSecurityInfo.ClipSetUp, StringComparison.CurrentCultureIgnoreCase);
                rdpClient.AdvancedSettings9.RedirectPrinters = "Y".Equals(connectionInfo.VDIVMSecurityInfo.PrintSetUp, StringComparison.CurrentCultureIgnoreCase);
                rdpClient.AdvancedSettings9.RedirectDrives = "Y".Equals(connectionInfo.VDIVMSecurityInfo.StorageSetUp, StringComparison.CurrentCultureIgnoreCase);
                // This uses the form's size at connect time; later resizes do not change the
                // remote resolution.
                rdpClient.DesktopWidth = Width;
                rdpClient.DesktopHeight = Height;
                rdpClient.ColorDepth = 32;
                rdpClient.Connect();
            });
        }

        /// <summary>
        /// -2 네트워크 불안정(로그), -3 채널 연결 실패(경고), 그 외 종료
        /// </summary>
        private void VdiChannel_OnDisconnected(object sender, int dis_Code)
        {
            connectionInfo.quamevelLog.logger.Info(string.Format("VDI 채널 종료 : {0}", dis_Code));
            connectionInfo.LogSystemSend(string.Format("VDI 채널 종료 : {0}", dis_Code));
            // Besides -3, code 1000 also shows the warning; every other code closes without one.
            BeginClose(dis_Code == -3 || dis_Code == 1000);
        }

        private void RdpClient_OnLoginComplete(object sender, EventArgs e)
        {
            connectionInfo.quamevelLog.logger.Info("VDI 로그인 완료");
            connectionInfo.LogSystemSend("VDI 로그인 완료");
        }

        private void RdpClient_OnDisconnected(object sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {
            connectionInfo.quamevelLog.logger.Info(string.Format("VDI RDP 종료 : {0}", e.discReason));
            // An RDP end also closes the channel, so both sides go down together.
            vdiChannel?.CloseChannel(0);
            BeginClose();
        }

        /// <summary>
        /// Ctrl+Alt+Del 키 입력(스캔 코드: Ctrl 0x1D, Alt 0x38, Del 0x53)을 세션에 보낸다.
        /// </summary>
        private void SendCtrlAltDel()
        {
            // Ctrl, Alt and Del are pressed in that order, then released in reverse. keyUp[i]
            // pairs with keyData[i], so both arrays must keep the same length.
            int[] keyData = { 0x1D, 0x38, 0x53, 0x53, 0x38, 0x1D };
            bool[] keyUp = { false, false, false, true, true, true };
            rdpClient.Focus();
            ((MSTSCLib.IMsRdpClientNonScriptable)rdpClient.GetOcx()).SendKeys(keyData.Length, ref keyUp[0], ref keyData[0]);
        }

        private void FullScreenOn(Rectangle bounds)
        {
            // Bounds set on a maximized window would only change its restore size, so it is made
            // normal first.
            WindowState = FormWindowState.Normal;
            FormBorderStyle = FormBorderStyle.None;
            Bounds = bounds;
        }

        /// <summary>
        /// 폼을 닫은 뒤 경고 창을 연다(Mono 는 다른 스레드의 모달 창이 활성 창이면 Close 를 무시한다).
        /// </summary>
        private void BeginClose(bool warning = false)
        {
            BeginInvokeSafe(() =>
            {
                Close();
                if (warning)
                    ExecuteForm.Run_WaringForm("E038", Resources.SecureChannel_Connect_Failed);
            });
        }

        private void BeginInvokeSafe(Action action)
        {
            try
            {
                // Before the handle exists or after dispose, the action is dropped, not run;
                // Init's CreateHandle opens this path before the form is shown.
                if (IsHandleCreated && !IsDisposed)
                    BeginInvoke(action);
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
        }
    }
}
