using System;
using System.Diagnostics;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// VM 에서 받은 파일을 로컬 기본 프린터로 인쇄
    /// </summary>
    public class VirtualPrinter
    {
        public string filepath { get; set; }

        public void PrintStart()
        {
            try
            {
                // The "print" verb hands the file to the program registered to print its type, so
                // only types with such a handler print.
                ProcessStartInfo processStartInfo = new ProcessStartInfo(filepath)
                {
                    Verb = "print",
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                };
                // Start does not wait for printing, and failures are only traced and never reach
                // the caller.
                Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("VirtualPrinter : {0} / {1}", filepath, ex.Message));
            }
        }
    }
}
