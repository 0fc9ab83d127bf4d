namespace Zalvinor.Quamevel.Control
{
    partial class Form_CloudApp
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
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

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_CloudApp));

            this.CloudAppNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // CloudAppNotifyIcon
            // 
            this.CloudAppNotifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.CloudAppNotifyIcon.BalloonTipText = "윈도우의 원격프로토콜 버전이 낮습니다. \r\n클라우드앱 사용 시 끊김 현상이 발생할 수 있습니다.\r\n윈도우 업데이트를 최신으로 진행해주세요.";
            this.CloudAppNotifyIcon.BalloonTipTitle = "CloudApp";
            this.CloudAppNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("CloudAppNotifyIcon.Icon")));
            this.CloudAppNotifyIcon.Text = "CloudApp";
            this.CloudAppNotifyIcon.BalloonTipClosed += new System.EventHandler(this.CloudAppNotifyIcon_BalloonTipClosed);
            // 
            // Form_CloudApp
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
            this.Name = "Form_CloudApp";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "CloudApp";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_CloudApp_FormClosing);
            this.DragDrop += new System.Windows.Forms.DragEventHandler(this.Form_DCloudMSTSC_DragDrop);
            this.ResumeLayout(false);

        }

        #endregion
        private AxMSTSCLib.AxMsRdpClient6NotSafeForScripting rdpClient71;
        private AxMSTSCLib.AxMsRdpClient7NotSafeForScripting rdpClient80;
        private AxMSTSCLib.AxMsRdpClient8NotSafeForScripting rdpClient81;
        private AxMSTSCLib.AxMsRdpClient9NotSafeForScripting rdpClient10;
        private System.Windows.Forms.NotifyIcon CloudAppNotifyIcon;



    }
}
