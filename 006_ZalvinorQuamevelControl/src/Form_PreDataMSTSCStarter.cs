using System;
using System.Windows.Forms;
using Zalvinor.Quamevel.Library;

namespace Zalvinor.Quamevel.Control
{
    internal class Form_PreDataMSTSCStarter : Form
    {
        #region 변수
        public Form_PreDataMSTSC form_PreDataMSTSC = null;

        /// <summary>
        /// 과거데이터 조회 접속 종료 이벤트 (Form_PreDataMSTSC 에서 전달)
        /// </summary>
        public event Form_PreDataMSTSC.Disconnection DisconnectionEvent = (int discReasonCode) => { };
        #endregion

        #region 생성자
        public Form_PreDataMSTSCStarter()
        {
            this.form_PreDataMSTSC = new Form_PreDataMSTSC();
            this.form_PreDataMSTSC.DisconnectionEvent += (int discReasonCode) => DisconnectionEvent(discReasonCode);
        }
        #endregion

        /// <summary>
        /// 과거데이터 조회 원격 클라이언트 시작 (Form_PreDataMSTSC 는 생성자에서 초기화된다)
        /// </summary>
        [STAThread]
        public void Start_PreDataMSTSC()
        {
            this.form_PreDataMSTSC.ServerConncetion();
            this.form_PreDataMSTSC.ShowDialog(this);
            // The session has ended: the starter's window goes too, on the thread that made it (DoEvents hands Mono's
            // last window requests to the X server).
            this.Dispose();
            Application.DoEvents();
        }

        /// <summary>
        /// 과거데이터 조회 원격 클라이언트 종료
        /// </summary>
        public void Stop_PreDataMSTSC()
        {
            try
            {
                if (this.form_PreDataMSTSC != null)
                {
                    this.form_PreDataMSTSC.MSTSCStop();
                    this.form_PreDataMSTSC.Close();

                    // Close runs on the form's thread (Mono posts it there): disposed before, the form would wait for ever.
                    System.Threading.Thread.Sleep(1000);
                    this.form_PreDataMSTSC.Dispose();
                    this.form_PreDataMSTSC = null;
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }
}
