/*
 * Owns a platform manager form and runs it as a modal dialog owned by this starter. Start blocks
 * in ShowDialog until the form closes. Stop ends the session, closes and disposes the form, clears
 * the field and disposes the starter itself.
 */
using System;
using System.Windows.Forms;
using Zalvinor.Quamevel.Library;

namespace Zalvinor.Quamevel.Control
{
    internal class PlatformManagerStarter : Form
    {
        #region 변수
        public Form_PlatformManager form_PlatformManager = null;
        #endregion

        #region 생성자
        public PlatformManagerStarter()
        {
            this.form_PlatformManager = new Form_PlatformManager();
        }
        #endregion

        /// <summary>
        /// 플랫폼 매니저 원격 클라이언트 시작
        /// </summary>
        [STAThread]
        public void Start_PlatformManagerMSTSC()
        {
            this.form_PlatformManager.Init();
            this.form_PlatformManager.ServerConncetion();
            this.form_PlatformManager.ShowDialog(this);
        }

        /// <summary>
        /// 플랫폼 매니저 원격 클라이언트 종료
        /// </summary>
        public void Stop_PlatformManagerMSTSC()
        {
            try
            {
                if (this.form_PlatformManager != null)
                {
                    this.form_PlatformManager.MSTSCStop();
                    this.form_PlatformManager.Close();

                    this.form_PlatformManager.Dispose();
                    this.form_PlatformManager = null;
                }
            }
            catch (Exception)
            {
                // Any exception in the shutdown is swallowed without a log; the finally block
                // still disposes the starter.
                return;
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }
}
