// Stand-in for DSSM.exe, the outside scraping engine (not the product's code). It scrapes nothing:
// for each job that DSDM stored in the shared database (DSDM.db beside it) and that has no result
// yet, it writes one collected row per day of the job's period (start_date..end_date) into the
// job's output table (and the same rows as items in "<deal_type>_P" for 712/715 with flag2 TRUE),
// then the job's result columns; a job with no valid period or an unknown deal_type gets an error.
// It reports to DSDM's window ("DSDM") as the engine does: WM_COPYDATA texts for its start, each
// job's start and end, and its own end, and WM_USER+1 as a heartbeat. Each text is also written to
// the console. Under Mono the user32 calls fail (no window message crosses processes there).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Mono.Data.Sqlite;

namespace DSSM
{
    static class Program
    {
        const int WM_COPYDATA = 0x004A;
        const int WM_USER = 0x0400;

        struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        static int Main(string[] args)
        {
            string database = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DSDM.db");

            Send("[DSSM] 스크래핑 에이전트 시작");
            new Thread(() => { while (true) { Heartbeat(); Thread.Sleep(5000); } }) { IsBackground = true }.Start();

            try
            {
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + database))
                {
                    connection.Open();

                    DataTable jobs = new DataTable();
                    using (SqliteCommand command = new SqliteCommand("SELECT * FROM SCRAP_INPUT WHERE error_yn IS NULL", connection))
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        jobs.Load(reader);
                    }

                    foreach (DataRow job in jobs.Rows)
                    {
                        Send(string.Format("[DSSM] (SCRAP_NO:{0}) 스크래핑 시작", job["scrap_no"]));
                        Scrap(connection, job);
                        Send(string.Format("[DSSM] (SCRAP_NO:{0}) 스크래핑 완료", job["scrap_no"]));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DSSM: " + ex.Message);
            }

            Send("[DSSM] 스크래핑 에이전트 종료");
            return 0;
        }

        static void Scrap(SqliteConnection connection, DataRow job)
        {
            string dealType = job["deal_type"].ToString();
            string error = null;
            int count = 0;
            DateTime start, end;

            if (!DateTime.TryParseExact(job["start_date"].ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out start)
                || !DateTime.TryParseExact(job["end_date"].ToString(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out end)
                || start > end)
            {
                error = "조회기간이 올바르지 않습니다.";
            }
            else
            {
                List<string> tables = new List<string> { "SCRAP_OUTPUT_" + dealType };
                if ((dealType == "712" || dealType == "715") && job["flag2"].ToString().ToUpper() == "TRUE")
                    tables.Add("SCRAP_OUTPUT_" + dealType + "_P");

                try
                {
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        foreach (string table in tables)
                        {
                            count = 0;
                            for (DateTime day = start; day <= end; day = day.AddDays(1))
                            {
                                count++;
                                Execute(connection, "INSERT INTO " + table + " (scrap_no, company_code, seq_no, deal_date, biz_no, amount) VALUES (?, ?, ?, ?, ?, ?)",
                                    job["scrap_no"], job["company_code"], count, day.ToString("yyyyMMdd"), job["biz_no"], day.Day * 1000);
                            }
                        }
                        transaction.Commit();
                    }
                }
                catch (SqliteException)
                {
                    error = "지원하지 않는 거래구분입니다. (" + dealType + ")";
                    count = 0;
                }
            }

            Execute(connection, "UPDATE SCRAP_INPUT SET error_yn = ?, error_code = ?, error_message = ?, scrap_count = ? WHERE grouping_id = ? AND company_code = ? AND scrap_no = ?",
                error == null ? "N" : "Y", error == null ? "" : "ESE5100", error ?? "", count, job["grouping_id"], job["company_code"], job["scrap_no"]);
        }

        /// <summary>Runs sql with its "?" parameters bound to values in order.</summary>
        static void Execute(SqliteConnection connection, string sql, params object[] values)
        {
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                foreach (object value in values)
                    command.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
                command.ExecuteNonQuery();
            }
        }

        static void Send(string text)
        {
            Console.WriteLine(text);
            try
            {
                COPYDATASTRUCT cds = new COPYDATASTRUCT { dwData = IntPtr.Zero, cbData = System.Text.Encoding.Default.GetByteCount(text) + 1, lpData = text };
                SendMessage(FindWindow(null, "DSDM"), WM_COPYDATA, IntPtr.Zero, ref cds);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DSSM: {0} {1}", ex.GetType().Name, ex.Message);
            }
        }

        static void Heartbeat()
        {
            try
            {
                PostMessage(FindWindow(null, "DSDM"), WM_USER + 1, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception) { }
        }
    }
}
