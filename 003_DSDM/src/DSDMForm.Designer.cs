namespace DSDM
{
    partial class DSDMForm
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
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DSDMForm));
            this.LBX_MESSAGE = new System.Windows.Forms.ListBox();
            this.TRAY = new System.Windows.Forms.NotifyIcon(this.components);
            this.CMS_MENU = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.종료ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CMS_MENU.SuspendLayout();
            this.SuspendLayout();
            // 
            // LBX_MESSAGE
            // 
            this.LBX_MESSAGE.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.LBX_MESSAGE.FormattingEnabled = true;
            this.LBX_MESSAGE.ItemHeight = 11;
            this.LBX_MESSAGE.Location = new System.Drawing.Point(12, 12);
            this.LBX_MESSAGE.Name = "LBX_MESSAGE";
            this.LBX_MESSAGE.Size = new System.Drawing.Size(260, 235);
            this.LBX_MESSAGE.TabIndex = 0;
            // 
            // TRAY
            // 
            this.TRAY.Icon = ((System.Drawing.Icon)(resources.GetObject("TRAY.Icon")));
            this.TRAY.Text = "DSDM (Melralia Scraping Demon)";
            this.TRAY.Visible = true;
            // 
            // CMS_MENU
            // 
            this.CMS_MENU.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.종료ToolStripMenuItem});
            this.CMS_MENU.Name = "CMS_MENU";
            this.CMS_MENU.Size = new System.Drawing.Size(99, 26);
            // 
            // 종료ToolStripMenuItem
            // 
            this.종료ToolStripMenuItem.Name = "종료ToolStripMenuItem";
            this.종료ToolStripMenuItem.Size = new System.Drawing.Size(98, 22);
            this.종료ToolStripMenuItem.Text = "종료";
            this.종료ToolStripMenuItem.Click += new System.EventHandler(this.종료ToolStripMenuItem_Click);
            // 
            // DSDMForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Controls.Add(this.LBX_MESSAGE);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "DSDMForm";
            this.Text = "DSDM";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Event_DSDMForm_FormClosing);
            this.Shown += new System.EventHandler(this.Event_DSDMForm_Shown);
            this.CMS_MENU.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox LBX_MESSAGE;
        private System.Windows.Forms.NotifyIcon TRAY;
        private System.Windows.Forms.ContextMenuStrip CMS_MENU;
        private System.Windows.Forms.ToolStripMenuItem 종료ToolStripMenuItem;
    }
}
