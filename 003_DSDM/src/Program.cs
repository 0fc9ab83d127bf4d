using System;
using System.Windows.Forms;

namespace DSDM
{
    static class Program
    {
        /// <summary>
        /// 해당 애플리케이션의 주 진입점입니다. args[0]: the JSON request (see DataGroup.InputWrapper).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DSDMForm(args));
        }
    }
}
