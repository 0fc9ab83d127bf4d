using System;
using System.Diagnostics;
using System.IO;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 프로세스 실행 / 확인 / 종료
    /// </summary>
    public static class ProcessUtil
    {
        /// <summary>
        /// 파일 또는 URL 을 연결된 프로그램으로 실행
        /// </summary>
        public static void ProcessStart(string fileName, bool isHidden)
        {
            ProcessStart(fileName, string.Empty, isHidden);
        }

        public static void ProcessStart(string fileName, string arguments, bool isHidden)
        {
            try
            {
                // 파일 경로는 실행 중인 OS 의 구분자로 맞추고, 있는 파일은 셸을 거치지 않고 직접 실행한다.
                string file = fileName.Replace('\\', Path.DirectorySeparatorChar);
                var prcocessStartInfo = new ProcessStartInfo(file, arguments) { UseShellExecute = !File.Exists(file) };
                if (isHidden)
                {
                    prcocessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                var prcocess = new Process { StartInfo = prcocessStartInfo };
                prcocess.Start();
            }
            catch (Exception e)
            {
                // The wrapper keeps the file, the arguments and the message text, but drops the
                // original exception type and stack trace.
                throw new Exception(String.Format("FileName : {0} / Arguments : {1} / Exception : {2}", fileName, arguments, e.Message));
            }
        }

        public static bool IsProcessRun(string processName)
        {
            // The name is given without ".exe", as GetProcessesByName expects.
            return Process.GetProcessesByName(processName).Length > 0;
        }

        public static void ProcessKillByName(string processName)
        {
            // Every process with that name is killed, not only ones started here.
            foreach (Process process in Process.GetProcessesByName(processName))
            {
                process.Kill();
            }
        }
    }
}
