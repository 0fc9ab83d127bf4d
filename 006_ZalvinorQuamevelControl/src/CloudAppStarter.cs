/*
 * Hosts the cloud app remote client form as the owner of its modal dialog. Start initializes the
 * form, connects it and blocks in ShowDialog. Stop ends the session, closes and disposes the form,
 * then disposes this starter as well, so the starter cannot be started again.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Zalvinor.Quamevel.Library;

namespace Zalvinor.Quamevel.Control
{
    internal class CloudAppStarter : Form
    {
        #region 변수
        public Form_CloudApp form_CloudApp = null;
        #endregion

        public CloudAppStarter()
        {
            this.form_CloudApp = new Form_CloudApp();
        }

        /// <summary>
        /// QuameVel Cloud 클라우드 앱 원격 클라이언트 시작
        /// </summary>
        [STAThread]
        public void Start_DCloudMSTSC()
        {
            this.form_CloudApp.Init();
            this.form_CloudApp.ServerConncetion();
            this.form_CloudApp.ShowDialog(this);
        }

        public void Stop_DCloudMSTSC()
        {
            try
            {
                if (this.form_CloudApp != null)
                {
                    this.form_CloudApp.MSTSCStop();
                    this.form_CloudApp.Close();

                    System.Threading.Thread.Sleep(1000);
                    this.form_CloudApp.Dispose();
                    this.form_CloudApp = null;
                }
            }
            catch (Exception eo)
            {
                Trace.WriteLine(eo.ToString());
            }
            finally
            {
                // Runs even when the shutdown throws or the form is already null, so every Stop
                // call disposes the starter.
                base.Dispose(true);
            }
        }

        #region Window 생성자
        private void InitializeComponent()
        {
            base.SuspendLayout();
            // 
            // CloudAppStarter
            // 
            base.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "CloudAppStarter";
            ShowIcon = false;
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;

            base.ResumeLayout(false);
        }
        #endregion

    }
}
