/*
 * A borderless, always-on-top notice popup with a single OK button that the user can drag by its
 * background. The two-argument constructor maps a known message key to a title and two message
 * lines, then centres all three labels. The three-argument constructor runs that step first; for a
 * non-empty message it then replaces the labels with the message's sentences and the given title.
 * Pressing OK sets IsClose, leaves IsCancel false, raises ConnectionCloseEvent and closes the
 * form. Most steps sit in try blocks with empty catch bodies, so an exception ends the rest of
 * that block without reaching the caller.
 */
using System;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 알림 메시지를 표시하는 팝업 화면.
    /// </summary>
    public partial class Form_Info : System.Windows.Forms.Form
    {
        /// <summary>
        /// WS_EX_TOPMOST
        /// </summary>
        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                System.Windows.Forms.CreateParams cp = base.CreateParams;
                // ORing the flag into the base parameters keeps the existing styles and adds only
                // the top-most extended style.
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
        /// Shows the designer's default texts, which are the same-ID disconnection notice.
        /// </summary>
        public Form_Info(string serverDomain)
        {
            try
            {
                GlobalSettingUtil.GlobalTypeWrite(serverDomain);
                this.InitializeComponent();
                this.TopLevel = true;
                this.TopMost = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 생성자.
        /// </summary>
        /// <param name="msg">표시할 메시지 종류.</param>
        public Form_Info(string msg, string serverDomain)
        {
            try
            {
                GlobalSettingUtil.GlobalTypeWrite(serverDomain);
                this.InitializeComponent();
                // msg is compared by exact, case-sensitive equality against resource strings and
                // one literal sentence. A message that matches none of them keeps the designer
                // texts. A null msg throws at this first comparison, which skips the centring and
                // the top-most settings below.
                if (msg.Equals(Zalvinor.Quamevel.Library.Properties.Resources.Program_Unauthorized))
                {
                    this.label_Title.Text = "클라우드앱을 실행하지 못했습니다.";
                    this.label_Msg1.Text = "프로그램이 배포되지 않아 실행할 수 없습니다.";
                    this.label_Msg2.Text = "관리자에게 문의해주세요.";
                }
                else if (msg.Equals(Zalvinor.Quamevel.Library.Properties.Resources.ProgramClose_SameID_Connect))
                {
                    this.label_Title.Text = "클라우드앱이 종료되었습니다.";
                    this.label_Msg1.Text = "같은 아이디로 다른 PC에서 접속하여";
                    this.label_Msg2.Text = "클라우드앱 접속을 종료하였습니다.";
                }
                else if (msg.Equals(Zalvinor.Quamevel.Library.Properties.Resources.Already_Connected))
                {
                    this.label_Title.Text = "과거데이터조회를 실행하지 못했습니다.";
                    this.label_Msg1.Text = "이미 다른 이용자가 접속중입니다.";
                    // This case has only one message line, so the second label is emptied.
                    this.label_Msg2.Text = "";
                }
                else if (msg.Equals(Zalvinor.Quamevel.Library.Properties.Resources.Disconnect_From_Server))
                {
                    this.label_Title.Text = "클라우드앱이 종료되었습니다.";
                    this.label_Msg1.Text = "서버에서 접속 종료 요청으로";
                    this.label_Msg2.Text = "클라우드앱 접속을 종료하였습니다.";
                }
                else if (msg.Equals("세션이 만료되었습니다. 다시 접속해주세요."))
                {
                    this.label_Title.Text = "클라우드앱이 종료되었습니다.";
                    this.label_Msg1.Text = "QUAMEVEL 세션이 만료되었습니다.";
                    this.label_Msg2.Text = "다시 접속해주세요.";
                }
                else if(msg.Equals(Zalvinor.Quamevel.Library.Properties.Resources.Print_Unauthorized))
                {
                    this.label_Title.Text = "클라우드앱 인쇄를 진행하지 못했습니다.";
                    this.label_Msg1.Text = "관리자에 의해 인쇄 사용이 제한되었습니다.";
                    this.label_Msg2.Text = "관리자에게 문의해주세요.";
                }
                // Centring runs after the texts change because each label auto-sizes. For example,
                // a 254-pixel title gives (380 - 254) / 2 = 63.
                this.label_Title.Location = new System.Drawing.Point((this.ClientSize.Width - this.label_Title.Size.Width) / 2, this.label_Title.Location.Y);
                this.label_Msg1.Location = new System.Drawing.Point((this.ClientSize.Width - this.label_Msg1.Size.Width) / 2, this.label_Msg1.Location.Y);
                this.label_Msg2.Location = new System.Drawing.Point((this.ClientSize.Width - this.label_Msg2.Size.Width) / 2, this.label_Msg2.Location.Y);
                this.TopLevel = true;
                this.TopMost = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 경고 화면 생성자. 제목(오류 코드)은 창 제목이 된다.
        /// </summary>
        public Form_Info(string title, string msg, string serverDomain) : this(msg, serverDomain)
        {
            // The chained constructor has already set and centred texts from msg. The title
            // becomes the form's Text and, below, also appears under the message.
            this.Text = title;
            // A warning shows the message it is given, a sentence a line, and under it its code; an empty
            // message keeps the texts above.
            if (!string.IsNullOrEmpty(msg))
            {
                // The lookbehind splits only at a space that follows a full stop. The count of 2
                // keeps everything after the first split in one piece, so "Login failed. Try
                // later. Call us." gives "Login failed." and "Try later. Call us.".
                string[] sentences = new System.Text.RegularExpressions.Regex(@"(?<=\.) ").Split(msg.Trim(), 2);
                // Appending the title and an empty string guarantees at least three entries. With
                // two sentences the title lands on the bottom label; with one sentence it lands on
                // the middle label and the bottom one is blank. A whitespace-only message trims to
                // a single empty entry, which leaves the top label blank.
                var lines = new System.Collections.Generic.List<string>(sentences) { title, "" };
                this.label_Title.Text = lines[0];
                this.label_Msg1.Text = lines[1];
                this.label_Msg2.Text = lines[2];
                foreach (System.Windows.Forms.Label label in new[] { this.label_Title, this.label_Msg1, this.label_Msg2 })
                {
                    // Re-centring is needed here because the chained constructor centred the old
                    // texts, and each auto-sized label now has a new width.
                    label.Left = (this.ClientSize.Width - label.Width) / 2;
                }
            }
        }

        /// <summary>
        /// Cursor position inside the clicked control at the last mouse-down. It serves as the grab
        /// point for dragging, and panel_Main shares these handlers.
        /// </summary>
        private System.Drawing.Point mousePoint = new System.Drawing.Point(0, 0);
        private void Form_Info_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.mousePoint = new System.Drawing.Point(e.X, e.Y);
        }
        private void Form_Info_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if ((e.Button & System.Windows.Forms.MouseButtons.Left) == System.Windows.Forms.MouseButtons.Left)
            {
                // Shifts the form by the cursor's offset from the grab point. For example, a grab
                // at (100, 20) followed by a move to (110, 25) shifts the form 10 right and 5
                // down.
                this.Location = new System.Drawing.Point(this.Left - (this.mousePoint.X - e.X), this.Top - (this.mousePoint.Y - e.Y));
            }
        }

        /// <summary>
        /// 알림창 활성화 처리 이벤트.
        /// </summary>
        private void Form_Info_Activated(object sender, System.EventArgs e)
        {
            try
            {
                // TopMost is reasserted on every activation and deactivation, so the notice stays
                // above other windows after losing focus.
                this.TopMost = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 알림창 비활성화 처리 이벤트.
        /// </summary>
        private void Form_Info_Deactivate(object sender, System.EventArgs e)
        {
            try
            {
                this.TopMost = true;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 확인 버튼 클릭 이벤트.
        /// </summary>
        private void dCloudImagePanel_Ok_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.IsCancel = false;
                this.IsClose = true;
                // This form has no cancel button, so IsCancel is always false here. Both flags are
                // set before the event so that subscribers see the closed state.
                this.ConnectionCloseEvent();
                this.Close();
            }
            catch (Exception ex)
            {
            }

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
    }
}
