/*
 * A borderless, always-on-top confirmation popup with OK and Cancel buttons that the user can drag
 * by its background. The constructors build the designer layout and can replace and re-centre the
 * first and second message lines. Either button records the choice in IsCancel, sets IsClose,
 * raises ConnectionCloseEvent and then closes the form, so a subscriber can read IsCancel inside
 * the event or after the form closes. The mouse handlers only recolour the buttons and move the
 * window.
 */
namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 확인 메시지를 표시하는 팝업 화면.
    /// </summary>
    public partial class Form_Confirm2 : System.Windows.Forms.Form
    {
        /// <summary>
        /// WS_EX_TOPMOST
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams cp = base.CreateParams;
                // ORing the flag into the base parameters keeps the border and other styles
                // already chosen and adds only the top-most extended style.
                cp.ExStyle |= 0x00000008;
                return cp;
            }
        }

        /// <summary>
        /// 취소 선택 여부.
        /// </summary>
        public bool IsCancel
        {
            get;
            private set;
        }

        /// <summary>
        /// 종료 여부.
        /// </summary>
        public bool IsClose
        {
            get;
            private set;
        }

        /// <summary>
        /// 연결 끊김 이벤트.
        /// </summary>
        public event ConnectionClose_Event ConnectionCloseEvent = () => { };

        public delegate void ConnectionClose_Event();

        /// <summary>
        /// Keeps the designer's message texts unchanged and only reapplies the top-most settings
        /// after the layout is built.
        /// </summary>
        public Form_Confirm2(string serverDomain)
        {
            GlobalSettingUtil.GlobalTypeWrite(serverDomain);
            this.InitializeComponent();
            this.TopLevel = true;
            this.TopMost = true;
        }

        /// <summary>
        /// 생성자.
        /// </summary>
        /// <param name="msg1">첫째줄 메시지.</param>
        public Form_Confirm2(string msg1, string serverDomain)
        {
            GlobalSettingUtil.GlobalTypeWrite(serverDomain);
            this.InitializeComponent();
            this.label_Msg1.Text = msg1;
            // Because the label auto-sizes, its width already reflects the new text, so this
            // centres it in the 380-pixel client area and keeps its height. For example, a width
            // of 295 gives (380 - 295) / 2 = 42. Text wider than the client area gives a negative
            // X.
            this.label_Msg1.Location = new System.Drawing.Point((this.ClientSize.Width - this.label_Msg1.Size.Width) / 2, this.label_Msg1.Location.Y);
            this.TopLevel = true;
            this.TopMost = true;
        }

        /// <summary>
        /// 두 줄 생성자.
        /// </summary>
        /// <param name="msg1">첫째줄 메시지.</param>
        /// <param name="msg2">둘째줄 메시지.</param>
        public Form_Confirm2(string msg1, string msg2, string serverDomain) : this(msg1, serverDomain)
        {
            // The one-line constructor has already run, so the first line is set and centred. The
            // second line is centred the same way.
            this.label_Msg2.Text = msg2;
            this.label_Msg2.Location = new System.Drawing.Point((this.ClientSize.Width - this.label_Msg2.Size.Width) / 2, this.label_Msg2.Location.Y);
        }

        /// <summary>
        /// Cursor position inside the clicked control at the last mouse-down. It is the grab point
        /// used while dragging. panel_Main, which fills the form, shares these handlers with the
        /// form.
        /// </summary>
        private System.Drawing.Point mousePoint = new System.Drawing.Point(0, 0);
        private void Form_Confirm2_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.mousePoint = new System.Drawing.Point(e.X, e.Y);
        }
        private void Form_Confirm2_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
            {
                // Moves the form by the cursor's offset from the grab point. For example, if the
                // form is grabbed at (100, 20) and the cursor moves to (110, 25), the form shifts
                // 10 right and 5 down. Because the form follows the cursor, the next event again
                // measures from near the grab point.
                this.Location = new System.Drawing.Point(this.Left - (this.mousePoint.X - e.X), this.Top - (this.mousePoint.Y - e.Y));
            }
        }

        /// <summary>
        /// 알림창 활성화 처리 이벤트.
        /// </summary>
        private void Form_Confirm2_Activated(object sender, System.EventArgs e)
        {
            // TopMost is set again on every activation and deactivation, so the popup stays above
            // other windows even after it loses focus.
            this.TopMost = true;
        }

        /// <summary>
        /// 알림창 비활성화 처리 이벤트.
        /// </summary>
        private void Form_Confirm2_Deactivate(object sender, System.EventArgs e)
        {
            this.TopMost = true;
        }

        /// <summary>
        /// 취소 버튼 클릭 이벤트.
        /// </summary>
        private void dCloudImagePanel_Cancel_Click(object sender, System.EventArgs e)
        {
            // Cancel and OK raise the same event, and only IsCancel tells them apart. It is set
            // before the event so that handlers see the choice.
            this.IsCancel = true;
            this.IsClose = true;
            this.ConnectionCloseEvent();
            this.Close();
        }

        /// <summary>
        /// 확인 버튼 클릭 이벤트.
        /// </summary>
        private void dCloudImagePanel_Ok_Click(object sender, System.EventArgs e)
        {
            this.IsCancel = false;
            this.IsClose = true;
            this.ConnectionCloseEvent();
            this.Close();
        }

        private void dCloudImagePanel_Ok_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Pressing or hovering darkens the OK fill. Leaving restores the designer's colour,
            // 28, 144, 251.
            this.dCloudImagePanel_Ok.BackColor = System.Drawing.Color.FromArgb(35, 109, 233);
        }

        private void dCloudImagePanel_Ok_MouseHover(object sender, System.EventArgs e)
        {
            this.dCloudImagePanel_Ok.BackColor = System.Drawing.Color.FromArgb(35, 109, 233);
        }

        private void dCloudImagePanel_Ok_MouseLeave(object sender, System.EventArgs e)
        {
            this.dCloudImagePanel_Ok.BackColor = System.Drawing.Color.FromArgb(28, 144, 251);
        }

        private void dCloudImagePanel_Cancel_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // panel_Cancel is the one-pixel grey frame around the white Cancel face, so the frame
            // darkens, not the face. Leaving restores 211, 211, 211, the LightGray the frame
            // starts with.
            this.panel_Cancel.BackColor = System.Drawing.Color.FromArgb(157, 157, 157);
        }

        private void dCloudImagePanel_Cancel_MouseHover(object sender, System.EventArgs e)
        {
            this.panel_Cancel.BackColor = System.Drawing.Color.FromArgb(157, 157, 157);
        }

        private void dCloudImagePanel_Cancel_MouseLeave(object sender, System.EventArgs e)
        {
            this.panel_Cancel.BackColor = System.Drawing.Color.FromArgb(211, 211, 211);
        }
    }
}
