using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 클라우드앱 상태바 FORM
    /// </summary>
	public class Form_Status : System.Windows.Forms.Form
	{
        #region delegate 및 static

        /// <summary>
        /// Delegate FormShowClose 형식을 선언
        /// </summary>
        delegate void StatusFormShowCloseDelegate();

        /// <summary>
        /// Delegate UpdateStatusMsg 형식을 선언
        /// </summary>
        /// <param name="msg"></param>
        delegate void UpdateStatusMsgDelegate(String msg);

        /// <summary>
        /// ToolBarMesseage 활성화 여부
        /// </summary>
        static bool isToolbarMsg = false;
        
        /// <summary>
        /// toolbarMsg 설정.
        /// </summary>
        public static bool IsToolbarMsg
        {
            // This is static and write-only, so the value is shared by every status form.
            set { isToolbarMsg = value; }
        }

        #endregion

        #region 클라우드앱 Status Form 구성

        /// <summary>
        /// 클라우드앱 상태바 Marker 점 좌표
        /// </summary>
        private Point mousePoint;

        /// <summary>
        /// 클라우드앱 상태바 화면 Component
        /// </summary>
		private System.ComponentModel.IContainer components;
        /// <summary>
        /// 상태바 배경 Panel
        /// </summary>
        private System.Windows.Forms.Panel panel_Status;

        /// <summary>
        /// 클라우드앱 상태바 Label
        /// </summary>
        private System.Windows.Forms.Label label_ToolbarMsg;

        /// <summary>
        /// 로딩이미지 PictureBox
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBox_loading;

        /// <summary>
        /// 상태바 창닫기 버튼
        /// </summary>
        private Zalvinor.Quamevel.Library.DCloudImageButton imageButton_Close;

        /// <summary>
        /// 클라우드탑 상태바 서버접속 중 창을 활성화 하기 위해 화면이 최상위 창으로 표시 되도록 초기화 한다.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                // CreateParams is read when the handle is created, so the window is topmost from
                // its first display.
                CreateParams cp = base.CreateParams;

                // WS_EX_TOPMOST
                cp.ExStyle |= 8;
                
                return cp;
            }
        }

        #endregion

        #region 클라우드앱 상태바 화면 생성자 및 클라우드앱 상태바 OPEN/CLOSE 이벤트

        /// <summary>
        /// 클라우드앱 상태바 화면 생성자 함수
        /// </summary>
        /// <param name="serverDomain">DCPE domain</param>
        public Form_Status(string serverDomain)
        {
            try
            {
                // Any failure in this constructor is swallowed, and the form may then be only
                // partly built.
                GlobalSettingUtil.GlobalTypeWrite(serverDomain);
                InitializeComponent();

                imageButton_Close.Visible = true;

                TopLevel = true;
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// 클라우드앱 상태바 화면 생성자 함수과 상태바 메세지
        /// </summary>
        /// <param name="msg">상태바 메세지</param>
        /// <param name="serverDomain">DCPE domain</param>
        public Form_Status(string msg, string serverDomain)
        {
            try
            {
                GlobalSettingUtil.GlobalTypeWrite(serverDomain);
                InitializeComponent();

                imageButton_Close.Visible = true;
                label_ToolbarMsg.Text = msg;
                // The width follows the auto-sized label, with 184 pixels for the margins and
                // close button. With the designer label width of 289, this gives 473.
                this.Size = new Size(label_ToolbarMsg.Width + 184, 43);


            }
            catch
            {
                // Ignore
            }

        }

        /// <summary>
        /// 클라우드앱 상태바 화면을 화면에 보이고 App.Run Function을 처리 함
        /// </summary>
        public void ShowForm()
        {
            try
            {
                // Reading Handle creates the window before it is shown, so the foreground request
                // has a target.
                PInvokeUtil.SetForegroundWindow(this.Handle);
                Show();

                // This runs a message loop on the calling thread and blocks until the form closes,
                // so call it from a thread without its own loop.
                Application.Run(this);
            }
            catch (System.Exception)
            {
                // Ignore
            }
        }

        /// <summary>
        /// 클라우드앱 상태바를 닫는 함수
        /// </summary>
        public void CloseForm()
        {
            try
            {
                // The close is queued on the form's UI thread without waiting. Closing the form
                // given to Application.Run ends that loop.
                if (this.InvokeRequired)
                {
                    BeginInvoke(new StatusFormShowCloseDelegate(CloseForm));
                }
                else
                {
                    Close();
                }
            }
            catch (Exception)
            {
                // If the close cannot be issued, the form is at least hidden.
                Hide();
            }
        }
        #endregion

        #region 클라우드앱 상태바 메시지 업데이트를 위한 함수
        
        /// <summary>
        /// 상태바 메시지 업데이트 (처리 없음)
        /// </summary>
        /// <param name="msg">처리할 상탯 메시지</param>
        public void UpdateStatusMessage(string msg)
        {
        }
        #endregion

        #region 기타 이벤트

        /// <summary>
        /// 진행창 이동 마우스 다운 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">진행창 이동 마우스 다운 좌표</param>
        private void FormStatus_MouseDown(object sender, MouseEventArgs e)
        {
            // The panel, label and picture box all share this point, in the coordinates of the
            // control that was pressed.
            mousePoint = new Point(e.X, e.Y);
        }

        /// <summary>
        /// 진행창 이동 마우스 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">진행창 이동 마우스 다운 좌표</param>
        private void FormStatus_MouseMove(object sender, MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) == MouseButtons.Left)
            {
                // The form moves by the drag delta. For example, press at (10,5) and move to
                // (14,7) shifts the form by (+4,+2).
                Location = new Point(Left - (mousePoint.X - e.X), Top - (mousePoint.Y - e.Y));
            }
        }

        /// <summary>
        /// 클라우드앱 상태바 화면에 닫기 버튼 클릭 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void imageButton_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 창 비활성화 시 최상위 창 표시
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Status_Deactivate(object sender, EventArgs e)
        {
            // TopMost is set again on both activation and deactivation so the window stays above
            // others after focus changes.
            TopMost = true;
        }

        /// <summary>
        /// 창 활성화 시 최상위 창 표시
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Form_Status_Activated(object sender, EventArgs e)
        {
            TopMost = true;
        }

        #endregion

        #region 클라우드앱 진행창 기본 함수
        /// <summary>
        /// 클라우드앱 진행창의 기본 함수
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// 클라우드앱 진행창의 기본 초기화
        /// </summary>
		private void InitializeComponent()
		{
            this.panel_Status = new System.Windows.Forms.Panel();
            this.imageButton_Close = new Zalvinor.Quamevel.Library.DCloudImageButton();
            this.label_ToolbarMsg = new System.Windows.Forms.Label();
            this.pictureBox_loading = new System.Windows.Forms.PictureBox();
            this.panel_Status.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageButton_Close)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_loading)).BeginInit();
            this.SuspendLayout();
            // 
            // panel_Status
            // 
            this.panel_Status.BackColor = System.Drawing.Color.White;
            this.panel_Status.Controls.Add(this.imageButton_Close);
            this.panel_Status.Controls.Add(this.label_ToolbarMsg);
            this.panel_Status.Controls.Add(this.pictureBox_loading);
            this.panel_Status.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Status.Location = new System.Drawing.Point(1, 1);
            this.panel_Status.Name = "panel_Status";
            this.panel_Status.Size = new System.Drawing.Size(475, 41);
            this.panel_Status.TabIndex = 0;
            this.panel_Status.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormStatus_MouseDown);
            this.panel_Status.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormStatus_MouseMove);
            // 
            // imageButton_Close
            // 
            this.imageButton_Close.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.imageButton_Close.DialogResult = System.Windows.Forms.DialogResult.None;
            this.imageButton_Close.DownImage = global::Zalvinor.Quamevel.Library.Properties.Resources.popup_cancel_click;
            this.imageButton_Close.HoverImage = global::Zalvinor.Quamevel.Library.Properties.Resources.popup_cancel_over;
            this.imageButton_Close.Location = new System.Drawing.Point(456, 8);
            this.imageButton_Close.Name = "imageButton_Close";
            this.imageButton_Close.NormalImage = global::Zalvinor.Quamevel.Library.Properties.Resources.popup_cancel_normal;
            this.imageButton_Close.Size = new System.Drawing.Size(11, 11);
            this.imageButton_Close.TabIndex = 2;
            this.imageButton_Close.TabStop = false;
            this.imageButton_Close.Click += new System.EventHandler(this.imageButton_Close_Click);
            // 
            // label_ToolbarMsg
            // 
            this.label_ToolbarMsg.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label_ToolbarMsg.AutoSize = true;
            this.label_ToolbarMsg.Location = new System.Drawing.Point(107, 16);
            this.label_ToolbarMsg.Name = "label_ToolbarMsg";
            this.label_ToolbarMsg.Size = new System.Drawing.Size(289, 12);
            this.label_ToolbarMsg.TabIndex = 1;
            this.label_ToolbarMsg.Text = "클라우드앱 접속 중 입니다. 잠시만 기다려 주십시오.";
            this.label_ToolbarMsg.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormStatus_MouseDown);
            this.label_ToolbarMsg.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormStatus_MouseMove);
            // 
            // pictureBox_loading
            // 
            this.pictureBox_loading.Image = global::Zalvinor.Quamevel.Library.Properties.Resources.loading;
            this.pictureBox_loading.Location = new System.Drawing.Point(83, 12);
            this.pictureBox_loading.Name = "pictureBox_loading";
            this.pictureBox_loading.Size = new System.Drawing.Size(18, 18);
            this.pictureBox_loading.TabIndex = 0;
            this.pictureBox_loading.TabStop = false;
            this.pictureBox_loading.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormStatus_MouseDown);
            this.pictureBox_loading.MouseMove += new System.Windows.Forms.MouseEventHandler(this.FormStatus_MouseMove);
            // 
            // Form_Status
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.ClientSize = new System.Drawing.Size(477, 43);
            this.Controls.Add(this.panel_Status);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form_Status";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form_Status";
            this.TopMost = true;
            this.Activated += new System.EventHandler(this.Form_Status_Activated);
            this.Deactivate += new System.EventHandler(this.Form_Status_Deactivate);
            this.panel_Status.ResumeLayout(false);
            this.panel_Status.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imageButton_Close)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_loading)).EndInit();
            this.ResumeLayout(false);

		}
        #endregion

    }
}
