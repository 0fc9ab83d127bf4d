using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zalvinor.Quamevel.Library;

namespace Tests
{
    public class LibraryFormTests
    {
        static string Text(Form form, string label) => TestUtil.Get<Label>(form, label).Text;

        /// <summary>Clicks one of the popups' panel buttons as a mouse click does.</summary>
        static void Click(Form form, string panel) => TestUtil.Call(TestUtil.Get<DCloudImagePanel>(form, panel), "OnClick", EventArgs.Empty);

        /// <summary>
        /// An unknown message (the empty one) falls back to the ProgramClose_SameID_Connect texts,
        /// except that its second line has a leading space and no full stop.
        /// </summary>
        [Theory]
        [InlineData("Program_Unauthorized", "클라우드앱을 실행하지 못했습니다.", "프로그램이 배포되지 않아 실행할 수 없습니다.", "관리자에게 문의해주세요.")]
        [InlineData("ProgramClose_SameID_Connect", "클라우드앱이 종료되었습니다.", "같은 아이디로 다른 PC에서 접속하여", "클라우드앱 접속을 종료하였습니다.")]
        [InlineData("Already_Connected", "과거데이터조회를 실행하지 못했습니다.", "이미 다른 이용자가 접속중입니다.", "")]
        [InlineData("Disconnect_From_Server", "클라우드앱이 종료되었습니다.", "서버에서 접속 종료 요청으로", "클라우드앱 접속을 종료하였습니다.")]
        [InlineData("Print_Unauthorized", "클라우드앱 인쇄를 진행하지 못했습니다.", "관리자에 의해 인쇄 사용이 제한되었습니다.", "관리자에게 문의해주세요.")]
        [InlineData("세션이 만료되었습니다. 다시 접속해주세요.", "클라우드앱이 종료되었습니다.", "QUAMEVEL 세션이 만료되었습니다.", "다시 접속해주세요.")]
        [InlineData("", "클라우드앱이 종료되었습니다.", "같은 아이디로 다른 PC에서 접속하여", " 클라우드앱 접속을 종료하였습니다")]
        public void InfoShowsTheTextOfItsMessage(string message, string title, string line1, string line2)
        {
            // A resource name stands for that resource's text, as 006 passes Resources.X.
            string msg = Zalvinor.Quamevel.Library.Properties.Resources.ResourceManager.GetString(message) ?? message;
            using (var form = new Form_Info(msg, "test.local"))
            {
                Assert.Equal(new[] { title, line1, line2 }, new[] { Text(form, "label_Title"), Text(form, "label_Msg1"), Text(form, "label_Msg2") });
            }
        }

        [Fact]
        public void InfoOkRaisesItsEventAndCloses()
        {
            var form = new Form_Info(Zalvinor.Quamevel.Library.Properties.Resources.Print_Unauthorized, "test.local");
            bool raised = false;
            // IsClose is read while the event runs, so it must already be set when the event
            // fires.
            form.ConnectionCloseEvent += () => raised = form.IsClose;
            form.Show();
            Click(form, "dCloudImagePanel_Ok");
            Assert.True(raised);
            Assert.False(form.IsCancel);
            // OK closes and disposes the form, hence no using.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ConfirmKeepsOrReplacesItsFirstLineAndOkCancelSetIsCancel()
        {
            // The one-argument constructor keeps the default first line; the two-argument one
            // replaces it.
            using (var plain = new Form_Confirm2("test.local"))
                Assert.Equal("이미 다른 접속자가 존재합니다. 기존 연결을 끊고", Text(plain, "label_Msg1"));

            var ok = new Form_Confirm2("서버 연결이 끊어졌습니다.", "test.local");
            Assert.Equal("서버 연결이 끊어졌습니다.", Text(ok, "label_Msg1"));
            int events = 0;
            ok.ConnectionCloseEvent += () => events++;
            ok.Show();
            Click(ok, "dCloudImagePanel_Ok");
            Assert.True(ok.IsClose && !ok.IsCancel && ok.IsDisposed);

            var cancel = new Form_Confirm2("test.local");
            cancel.ConnectionCloseEvent += () => events++;
            cancel.Show();
            Click(cancel, "dCloudImagePanel_Cancel");
            Assert.True(cancel.IsClose && cancel.IsCancel && cancel.IsDisposed);
            // OK and Cancel each raise ConnectionCloseEvent once.
            Assert.Equal(2, events);
        }

        [Fact]
        public void StatusClosesByItsButtonAndByCloseFormFromAnotherThread()
        {
            var byButton = new Form_Status("test.local");
            byButton.Show();
            TestUtil.Get<DCloudImageButton>(byButton, "imageButton_Close").PerformClick();
            Assert.True(byButton.IsDisposed);

            using (var byThread = new Form_Status("test.local"))
            {
                // The sleep lets the dialog's loop start before CloseForm arrives from a thread
                // other than the form's.
                byThread.Shown += (s, e) => new Thread(() => { Thread.Sleep(100); byThread.CloseForm(); }).Start();
                byThread.ShowDialog();
                // ShowDialog returns only once the form is closed. A closed modal form is hidden,
                // not disposed, so Visible is checked and using disposes it.
                Assert.False(byThread.Visible);
            }
        }
    }
}
