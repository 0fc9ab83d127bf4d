using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace DSDM.Class
{
    /// <summary>
    /// 프로세스 체크: starts and stops DSSM, and watches its heartbeat (WM_USER+1, which resets
    /// SignalTime). When DSSM has sent none for SignalLimit seconds it is taken as hung or gone: it
    /// is killed and DSDM exits.
    /// </summary>
    public static class ProcessChecker
    {
        public static int SignalTime { get; set; }
        public static int SignalLimit = 60;

        private static Process _Process = null;
        private static Timer _Timer = null;

        public static void Start()
        {
            Stop();
            SignalTime = 0;

            _Timer = new Timer();
            _Timer.Interval = 1000;
            _Timer.Tick += Event_Tick;
            _Timer.Start();
        }

        /// <summary>
        /// Stops watching (DSSM has reported its end).
        /// </summary>
        public static void Stop()
        {
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Dispose();
                _Timer = null;
            }
        }

        public static void End()
        {
            Stop();
            _Process = null;
        }

        /// <summary>
        /// false when the DSSM executable is missing.
        /// </summary>
        public static bool ProcessStart()
        {
            if (!File.Exists(DirectoryList.DSSMProcessPath))
                return false;

            ProcessStartInfo info = new ProcessStartInfo(DirectoryList.DSSMProcessPath);
            info.UseShellExecute = false;
            info.WorkingDirectory = Path.GetDirectoryName(DirectoryList.DSSMProcessPath);

            _Process = Process.Start(info);
            SignalTime = 0;

            LogWriter.Add("DSSM 시작 [" + _Process.Id + "]");

            return true;
        }

        /// <summary>
        /// Kills every running DSSM.
        /// </summary>
        public static void ProcessKill()
        {
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(DirectoryList.DSSMProcessPath)))
            {
                Kill(process);
            }
            if (_Process != null)
            {
                Kill(_Process);
            }
        }

        private static void Kill(Process process)
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    LogWriter.Add("DSSM 종료 [" + process.Id + "]");
                }
            }
            catch (Exception ex)
            {
                LogWriter.AddException(ex);
            }
        }

        private static void Event_Tick(object sender, EventArgs e)
        {
            SignalTime++;

            if (SignalTime > SignalLimit)
            {
                LogWriter.Add(string.Format("DSSM 응답 없음 ({0}초)", SignalLimit));

                Stop();
                ProcessKill();
                Application.Exit();
            }
        }
    }
}
