using System;
using System.Windows.Forms;

namespace DSDM.Class
{
    public delegate void ScrapingLoadCallBackHandler(DataGroup.ScrapingResult result);

    /// <summary>
    /// 스크래핑 완료 체크: on the UI thread, hands the finished results queued in DataGroup to
    /// ScrapingLoadCallBack one at a time, while no other is being loaded.
    /// </summary>
    public static class ScrapingChecker
    {
        public static event ScrapingLoadCallBackHandler ScrapingLoadCallBack;

        private static Timer _Timer = null;

        public static void Start()
        {
            Stop();

            _Timer = new Timer();
            _Timer.Interval = 500;
            _Timer.Tick += Event_Tick;
            _Timer.Start();
        }

        /// <summary>
        /// Stops the checks and lets go of the handlers.
        /// </summary>
        public static void End()
        {
            Stop();
            ScrapingLoadCallBack = null;
        }

        private static void Stop()
        {
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Dispose();
                _Timer = null;
            }
        }

        private static void Event_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!DataGroup.IsScrapingLoadRun && DataGroup.Count() > 0)
                {
                    DataGroup.ScrapingResult result = DataGroup.Get();

                    if (result != null && ScrapingLoadCallBack != null)
                    {
                        ScrapingLoadCallBack(result);
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.AddException(ex);
            }
        }
    }
}
