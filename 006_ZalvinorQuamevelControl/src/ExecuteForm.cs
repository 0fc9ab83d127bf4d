using System;
using System.Threading;
using System.Windows.Forms;

using Zalvinor.Quamevel.Library;

namespace Zalvinor.Quamevel.Control
{
    /// <summary>
    /// Popups, each shown modally on its own STA foreground thread. The fields hold the popup last
    /// created of each kind.
    /// </summary>
    public static class ExecuteForm
    {
        private static Form_Status form_Connection = null;
        private static Form_Confirm2 form_ReconnectionStatus = null;
        private static Form_Info form_Warning = null;
        private static Form_Confirm2 form_Confirm = null;
        private static Form_Info form_Info = null;

        private static readonly ConnectionInfo connectionInfo = ConnectionInfo.Instance();
        /// <summary>
        /// Serializes Run_StatusForm and Run_ReconnectForm, so only one of those two popups can be
        /// open at a time.
        /// </summary>
        private static Mutex mutexFormRun = new Mutex();
        private static readonly object warningLock = new object();

        /// <summary>
        /// form 닫기
        /// </summary>
        public static void CloseAnnocerForm()
        {
            try
            {
                // Each popup is closed on its own thread, which runs its dialog.
                if (form_Connection != null)
                {
                    form_Connection.Invoke((MethodInvoker)(() =>
                    {
                        form_Connection.TopLevel = false;
                        form_Connection.TopMost = false;
                        form_Connection.CloseForm();
                        form_Connection.Close();
                        // Mono ignores Close on a popup that a later popup's ShowDialog has disabled (an info opened
                        // over it); its DialogResult ends it, and lets it enable the forms it disabled.
                        form_Connection.DialogResult = DialogResult.Cancel;
                    }));
                    // The popup thread clears this field too, by CompareExchange. Whichever runs
                    // second finds it null or pointing elsewhere and changes nothing.
                    form_Connection = null;
                }
                if (form_ReconnectionStatus != null)
                {
                    form_ReconnectionStatus.Invoke((MethodInvoker)(() =>
                    {
                        form_ReconnectionStatus.TopLevel = false;
                        form_ReconnectionStatus.TopMost = false;
                        form_ReconnectionStatus.Close();
                    }));
                    form_ReconnectionStatus = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// connect 실행
        /// </summary>
        public static void Run_StatusForm()
        {
            try
            {
                mutexFormRun.WaitOne();
                // A call while either popup is open does nothing, and no second status popup
                // stacks up.
                if(form_Connection == null && form_ReconnectionStatus == null)
                {
                    // The field is set before the thread starts, so the next caller under the
                    // mutex already sees it.
                    Form_Status form = form_Connection = new Form_Status(connectionInfo?.ServerDomain);
                    // The call goes on once the popup shows: closed before it has a window, it would stay.
                    ManualResetEvent shown = new ManualResetEvent(false);
                    form.Shown += (sender, e) => shown.Set();
                    // The thread shows its own popup, whatever the field holds by then, and clears the field once
                    // the popup is closed, by CloseAnnocerForm or by its own button.
                    Thread popupThread = new Thread(new ThreadStart(() => 
                    {
                        form.TopMost = true;
                        form.TopLevel = true;
                        form.ShowDialog();
                        // Clears the field only if it still refers to this popup, so a newer popup
                        // stored meanwhile is kept.
                        Interlocked.CompareExchange(ref form_Connection, null, form);
                    }));
                    popupThread.SetApartmentState(ApartmentState.STA);
                    // A foreground thread keeps the process alive while the popup is open.
                    popupThread.IsBackground = false;
                    popupThread.Start();
                    // Waits at most 5 s. If the popup has not shown by then, the call returns
                    // anyway.
                    shown.WaitOne(5000);
                }
                mutexFormRun.ReleaseMutex();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// reconnect 실행
        /// </summary>
        /// <param name="msg">메시지</param>
        public static void Run_ReconnectForm(string msg)
        {
            try
            {
                mutexFormRun.WaitOne();
                // Open only when neither the reconnect popup nor the status popup exists.
                if(form_ReconnectionStatus == null && form_Connection == null)
                {
                    Form_Confirm2 form = form_ReconnectionStatus = new Form_Confirm2(msg, connectionInfo?.ServerDomain);
                    Thread popupThread = new Thread(new ThreadStart(() => 
                    {
                        form.TopMost = true;
                        form.TopLevel = true;
                        form.ShowDialog();
                        Interlocked.CompareExchange(ref form_ReconnectionStatus, null, form);
                    }));
                    popupThread.SetApartmentState(ApartmentState.STA);
                    popupThread.IsBackground = false;
                    popupThread.Start();
                }
                mutexFormRun.ReleaseMutex();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// waring 실행
        /// </summary>
        /// <param name="title">제목</param>
        /// <param name="msg">내용</param>
        public static void Run_WaringForm(string title, string msg)
        {
            try
            {
                // A warning first closes any status or reconnect popup.
                CloseAnnocerForm();
                // Two callers at once: one checks and makes the warning, the other then finds it open.
                lock (warningLock)
                {
                    // The thread never clears form_Warning, so IsClose is what allows a new
                    // warning after the previous one closed.
                    if (form_Warning == null || form_Warning.IsClose == true)
                    {
                        Form_Info form = form_Warning = new Form_Info(title, msg, connectionInfo?.ServerDomain);
                        Thread popupThread = new Thread(new ThreadStart(() =>
                        {
                            form.TopMost = true;
                            form.TopLevel = true;
                            form.ShowDialog();
                        }));
                        popupThread.SetApartmentState(ApartmentState.STA);
                        popupThread.IsBackground = false;
                        popupThread.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 확인 실행
        /// </summary>
        /// <param name="msg">내용</param>
        public static void Run_ConfirmForm(string msg)
        {
            try
            {
                // A closed confirm popup is replaced. One still open suppresses the new message.
                if (form_Confirm == null || form_Confirm.IsClose == true)
                {
                    Form_Confirm2 form = form_Confirm = new Form_Confirm2(msg, connectionInfo?.ServerDomain);
                    Thread popupThread = new Thread(new ThreadStart(() =>
                    {
                        form.ShowDialog();
                    }));
                    popupThread.SetApartmentState(ApartmentState.STA);
                    popupThread.IsBackground = false;
                    popupThread.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// info 실행
        /// </summary>
        /// <param name="msg">내용</param>
        public static void Run_InfoForm(string msg)
        {
            try
            {
                // A closed info popup is replaced. One still open suppresses the new message.
                if (form_Info == null || form_Info.IsClose == true)
                {
                    Form_Info form = form_Info = new Form_Info(msg, connectionInfo?.ServerDomain);
                    Thread popupThread = new Thread(new ThreadStart(() =>
                    {
                        form.ShowDialog();
                    }));
                    popupThread.SetApartmentState(ApartmentState.STA);
                    popupThread.IsBackground = false;
                    popupThread.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// confirm 종료
        /// </summary>
        /// <returns>냅다 닫기(true: Cancel, false: yes, no)</returns>
        public static bool ConfirmButton()
        {
            // False when no confirm popup was ever made. Otherwise it reflects the last one, even
            // after it closed.
            return form_Confirm?.IsCancel ?? false;
        }
    }
}
