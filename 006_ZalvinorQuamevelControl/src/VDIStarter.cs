/*
 * Runs the VDI remote client form as a modal dialog owned by this starter. Start blocks until the
 * form closes and then disposes it. Stop ends the session, closes the form, disposes it after a
 * one-second pause, and disposes the starter.
 */
using Zalvinor.Quamevel.Library;
using System;
using System.Windows.Forms;

namespace Zalvinor.Quamevel.Control
{
    internal class VDIStarter : Form
    {
        public Form_VDI form_VDI = null;

        public VDIStarter()
        {
            this.form_VDI = new Form_VDI();
        }

        public void Start_DCloudVdiMSTSC()
        {
            this.form_VDI.Init();
            this.form_VDI.ServerConncetion();
            this.form_VDI.ShowDialog(this);

            form_VDI?.Dispose();
        }

        public void Stop_DCloudVdiMSTSC()
        {
            try
            {
                if (this.form_VDI != null)
                {
                    this.form_VDI.MSTSCStop();
                    this.form_VDI.Close();

                    System.Threading.Thread.Sleep(1000);
                    this.form_VDI.Dispose();
                    this.form_VDI = null;
                }
            }
            catch (Exception)
            {
                // Errors are swallowed; the finally block still disposes the starter.
                return;
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }
}
