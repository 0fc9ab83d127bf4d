namespace Zalvinor.Quamevel.Library
{
    partial class Form_Confirm2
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
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다.
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            this.label_Msg1 = new System.Windows.Forms.Label();
            this.label_Msg2 = new System.Windows.Forms.Label();
            this.panel_Main = new System.Windows.Forms.Panel();
            this.dCloudImagePanel_Ok = new Zalvinor.Quamevel.Library.DCloudImagePanel();
            this.panel_Cancel = new System.Windows.Forms.Panel();
            this.dCloudImagePanel_Cancel = new Zalvinor.Quamevel.Library.DCloudImagePanel();
            this.label_Title = new System.Windows.Forms.Label();
            this.panel_Main.SuspendLayout();
            this.panel_Cancel.SuspendLayout();
            this.SuspendLayout();
            // 
            // label_Msg1
            // 
            this.label_Msg1.AutoSize = true;
            this.label_Msg1.Font = new System.Drawing.Font("돋움", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.label_Msg1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(92)))), ((int)(((byte)(92)))), ((int)(((byte)(92)))));
            this.label_Msg1.Location = new System.Drawing.Point(42, 58);
            this.label_Msg1.Name = "label_Msg1";
            this.label_Msg1.Size = new System.Drawing.Size(295, 13);
            this.label_Msg1.TabIndex = 2;
            this.label_Msg1.Text = "이미 다른 접속자가 존재합니다. 기존 연결을 끊고";
            // 
            // label_Msg2
            // 
            this.label_Msg2.AutoSize = true;
            this.label_Msg2.Font = new System.Drawing.Font("돋움", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.label_Msg2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(92)))), ((int)(((byte)(92)))), ((int)(((byte)(92)))));
            this.label_Msg2.Location = new System.Drawing.Point(73, 76);
            this.label_Msg2.Name = "label_Msg2";
            this.label_Msg2.Size = new System.Drawing.Size(233, 13);
            this.label_Msg2.TabIndex = 3;
            this.label_Msg2.Text = "과거데이터 조회에 접속 하시겠습니까?";
            // 
            // panel_Main
            // 
            this.panel_Main.BackColor = System.Drawing.Color.White;
            this.panel_Main.Controls.Add(this.dCloudImagePanel_Ok);
            this.panel_Main.Controls.Add(this.panel_Cancel);
            this.panel_Main.Controls.Add(this.label_Msg2);
            this.panel_Main.Controls.Add(this.label_Msg1);
            this.panel_Main.Controls.Add(this.label_Title);
            this.panel_Main.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_Main.Location = new System.Drawing.Point(1, 1);
            this.panel_Main.Margin = new System.Windows.Forms.Padding(1);
            this.panel_Main.Name = "panel_Main";
            this.panel_Main.Size = new System.Drawing.Size(378, 159);
            this.panel_Main.TabIndex = 10;
            this.panel_Main.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form_Confirm2_MouseDown);
            this.panel_Main.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form_Confirm2_MouseMove);
            // 
            // dCloudImagePanel_Ok
            // 
            this.dCloudImagePanel_Ok.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(28)))), ((int)(((byte)(144)))), ((int)(((byte)(251)))));
            this.dCloudImagePanel_Ok.Font = new System.Drawing.Font("굴림", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.dCloudImagePanel_Ok.ForeColor = System.Drawing.Color.White;
            this.dCloudImagePanel_Ok.Location = new System.Drawing.Point(193, 109);
            this.dCloudImagePanel_Ok.Name = "dCloudImagePanel_Ok";
            this.dCloudImagePanel_Ok.Size = new System.Drawing.Size(64, 32);
            this.dCloudImagePanel_Ok.TabIndex = 13;
            this.dCloudImagePanel_Ok.Text = "확인";
            this.dCloudImagePanel_Ok.TextAlign = Zalvinor.Quamevel.Library.DCloudImagePanel.CustomAlignment.MiddleCenter;
            this.dCloudImagePanel_Ok.Click += new System.EventHandler(this.dCloudImagePanel_Ok_Click);
            this.dCloudImagePanel_Ok.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dCloudImagePanel_Ok_MouseDown);
            this.dCloudImagePanel_Ok.MouseLeave += new System.EventHandler(this.dCloudImagePanel_Ok_MouseLeave);
            this.dCloudImagePanel_Ok.MouseHover += new System.EventHandler(this.dCloudImagePanel_Ok_MouseHover);
            // 
            // panel_Cancel
            // 
            this.panel_Cancel.BackColor = System.Drawing.Color.LightGray;
            this.panel_Cancel.Controls.Add(this.dCloudImagePanel_Cancel);
            this.panel_Cancel.Location = new System.Drawing.Point(123, 109);
            this.panel_Cancel.Name = "panel_Cancel";
            this.panel_Cancel.Padding = new System.Windows.Forms.Padding(1);
            this.panel_Cancel.Size = new System.Drawing.Size(64, 32);
            this.panel_Cancel.TabIndex = 0;
            // 
            // dCloudImagePanel_Cancel
            // 
            this.dCloudImagePanel_Cancel.BackColor = System.Drawing.Color.White;
            this.dCloudImagePanel_Cancel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dCloudImagePanel_Cancel.Font = new System.Drawing.Font("굴림", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.dCloudImagePanel_Cancel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(116)))), ((int)(((byte)(116)))), ((int)(((byte)(116)))));
            this.dCloudImagePanel_Cancel.Location = new System.Drawing.Point(1, 1);
            this.dCloudImagePanel_Cancel.Margin = new System.Windows.Forms.Padding(1);
            this.dCloudImagePanel_Cancel.Name = "dCloudImagePanel_Cancel";
            this.dCloudImagePanel_Cancel.Size = new System.Drawing.Size(62, 30);
            this.dCloudImagePanel_Cancel.TabIndex = 10;
            this.dCloudImagePanel_Cancel.Text = "취소";
            this.dCloudImagePanel_Cancel.TextAlign = Zalvinor.Quamevel.Library.DCloudImagePanel.CustomAlignment.MiddleCenter;
            this.dCloudImagePanel_Cancel.Click += new System.EventHandler(this.dCloudImagePanel_Cancel_Click);
            this.dCloudImagePanel_Cancel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dCloudImagePanel_Cancel_MouseDown);
            this.dCloudImagePanel_Cancel.MouseLeave += new System.EventHandler(this.dCloudImagePanel_Cancel_MouseLeave);
            this.dCloudImagePanel_Cancel.MouseHover += new System.EventHandler(this.dCloudImagePanel_Cancel_MouseHover);
            // 
            // label_Title
            // 
            this.label_Title.AutoSize = true;
            this.label_Title.Font = new System.Drawing.Font("돋움", 12.5F, System.Drawing.FontStyle.Bold);
            this.label_Title.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label_Title.Location = new System.Drawing.Point(69, 25);
            this.label_Title.Name = "label_Title";
            this.label_Title.Size = new System.Drawing.Size(242, 17);
            this.label_Title.TabIndex = 12;
            this.label_Title.Text = "클라우드앱에 접속 중입니다.";
            // 
            // Form_Confirm2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(204)))), ((int)(((byte)(204)))), ((int)(((byte)(204)))));
            this.ClientSize = new System.Drawing.Size(380, 161);
            this.Controls.Add(this.panel_Main);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimumSize = new System.Drawing.Size(0, 20);
            this.Name = "Form_Confirm2";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reconnection";
            this.TopMost = true;
            this.Activated += new System.EventHandler(this.Form_Confirm2_Activated);
            this.Deactivate += new System.EventHandler(this.Form_Confirm2_Deactivate);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form_Confirm2_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form_Confirm2_MouseMove);
            this.panel_Main.ResumeLayout(false);
            this.panel_Main.PerformLayout();
            this.panel_Cancel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label_Msg1;
        private System.Windows.Forms.Label label_Msg2;
        private System.Windows.Forms.Panel panel_Main;
        private DCloudImagePanel dCloudImagePanel_Cancel;
        private System.Windows.Forms.Panel panel_Cancel;
        private System.Windows.Forms.Label label_Title;
        private DCloudImagePanel dCloudImagePanel_Ok;
    }
}
