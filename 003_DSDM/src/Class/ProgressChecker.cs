using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DSDM.Class
{
    /// <summary>
    /// 스크래핑 진행시간 체크: a job that has started (status "S") and has not been loaded within
    /// TimeLimit gets its final status "E" as an error, and is no longer watched.
    /// </summary>
    public static class ProgressChecker
    {
        /// <summary>
        /// The tick reads this each second, so a change applies to jobs already being watched.
        /// </summary>
        public static TimeSpan TimeLimit = TimeSpan.FromMinutes(30);

        private static readonly Dictionary<DataGroup.Input, DateTime> _StartTime = new Dictionary<DataGroup.Input, DateTime>();
        /// <summary>
        /// A Windows Forms timer ticks on the thread that started it, which needs a message loop.
        /// </summary>
        private static Timer _Timer = null;

        public static void Start()
        {
            // This stops any earlier timer, so repeated Start calls leave only one ticking, and it
            // drops all watched jobs.
            End();

            _Timer = new Timer();
            _Timer.Interval = 1000;
            _Timer.Tick += Event_Tick;
            _Timer.Start();
        }

        public static void End()
        {
            if (_Timer != null)
            {
                _Timer.Stop();
                _Timer.Dispose();
                _Timer = null;
            }
            _StartTime.Clear();
        }

        public static void Add(DataGroup.Input input)
        {
            // Adding an input that is already watched restarts its clock.
            _StartTime[input] = DateTime.Now;
        }

        public static void Remove(DataGroup.Input input)
        {
            _StartTime.Remove(input);
        }

        private static void Event_Tick(object sender, EventArgs e)
        {
            // The keys are copied first, because Remove inside the loop would break enumeration of
            // the live dictionary.
            foreach (DataGroup.Input input in _StartTime.Where(x => DateTime.Now - x.Value > TimeLimit).Select(x => x.Key).ToList())
            {
                // The job is removed before reporting, so a failing report is not retried every
                // second.
                Remove(input);

                DataGroup.ScrapingResult result = new DataGroup.ScrapingResult();
                result.input = input;
                result.error_yn = "Y";
                result.error_code = "ESE5100";
                result.error_message = "스크래핑 진행시간이 초과되었습니다.";

                LogWriter.Add(result.error_message + " [" + input.scrap_no + "]");

                try
                {
                    APISender.UpdateScrapingStatus("E", input.grouping_id, input.company_code, input.scrap_no, result);
                }
                catch { }
            }
        }
    }
}
