/*
 * Shows the AutoInstall form with the command-line arguments, letting only one copy run at a time.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace AutoInstall
{
    static class Program
    {
        [STAThread]
        static void Main(string[] Param)
        {
            /* 중복 실행 체크
                 *--------------------------------------------*/
            Boolean createNew;
            // createNew is false when another process already owns this named mutex.
            System.Threading.Mutex m = new System.Threading.Mutex(true, "AutoInstall", out createNew);
            /*--------------------------------------------*/

            if (createNew)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                frmAutoInstall oForm = new frmAutoInstall();
                oForm.SetParam(Param);
                Application.Run(oForm);
                // Held until the form closes, blocking other copies for the whole run.
                m.ReleaseMutex();
            }
            else
            {
                // A duplicate launch only logs and exits.
                Logger.Instance.WriteLine("해당프로그램이 이미 실행중입니다.");
                return;
            }
        }
    }
}
