// 003 DSDM: its start from DSDM.Updater, a run with DSSM (bin/DSSM.exe) whose progress messages are
// handed to DSDMForm's own WndProc in-process (no window message crosses processes under Mono),
// uploads to the stand-in DSDM service, and the expense-bill mode (EB) posting to a local agent.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DSDM;
using DSDM.Class;
using Melralia.BizOn.Scraping.UI.Framework.Database;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test gets its own temp folder and a server on a fresh port, but the database tables are
    /// shared, so the constructor empties them and the asserted counts start from zero.
    /// </summary>
    public class DSDMTests : IDisposable
    {
        readonly string data = Path.Combine(Path.GetTempPath(), "dsdm-" + Guid.NewGuid().ToString("N"));
        readonly StandInServer.Server server;
        readonly string domain;
        readonly DatabaseManager db = new DatabaseManager("Data Source=" + DirectoryList.DatabaseFilePath, DatabaseManager.DatabaseTypeList.DUZONSCF);

        public DSDMTests()
        {
            Directory.CreateDirectory(data);
            // The server reads its accepted token and key from this file; "tok" and "key" are the
            // values that Request and the updater test pass.
            File.WriteAllText(Path.Combine(data, "DSDMService.tokens"), "tok key");
            server = new StandInServer.Server(FreePort(), data);
            server.Start();
            domain = "http://127.0.0.1:" + server.Port;
            db.Fill(Query.Delete_InputData() + "; " + Query.Delete_OutputData());
        }

        public void Dispose()
        {
            // The server is stopped before the folder is deleted, since it writes each received
            // call into that folder.
            server.Stop();
            Directory.Delete(data, true);
        }

        [Fact]
        public void Start_FromUpdater_JobMissingAKey_EveryJobEndsWithTheErrorStatus()
        {
            // S2 has an empty deal_type, and the test expects neither job to be loaded, S1
            // included.
            string request = "{\"Gubun\":\"BACK\",\"ScrappingList\":[" + Job("S1", "731", "20240101", "20240110") + "," + Job("S2", "", "20240101", "20240110") + "]}";

            // The whole request goes as one quoted command-line argument, so its inner quotes are
            // escaped; token, domain and key follow as separate arguments.
            TestUtil.RunProgram(Path.Combine(TestUtil.BinFolder, "DSDM.Updater.exe"), "\"" + request.Replace("\"", "\\\"") + "\" tok " + domain + " key");

            // Keys are "<scrap_no>_<status>"; each job gets only its E status.
            Assert.Equal(new[] { "S1_E", "S2_E" }, Statuses().Keys.OrderBy(k => k));
            Assert.All(Statuses().Values, s => Assert.Contains("\"error_code\":\"ESE5100\",\"error_message\":\"[ESE5100] 기초정보 필수 파라미터가 누락되었습니다.\"", s));
            Assert.Empty(Received("ScrapingLoad"));
            // count(*) comes back as a long, so the expected value is 0L and not 0.
            Assert.Equal(0L, db.Fill("SELECT count(*) FROM SCRAP_INPUT").Rows[0][0]);
        }

        [Fact]
        public void Start_RequestWithoutJobList_ShowsTheErrorAndEnds()
        {
            string shown = null;
            // DSDMForm runs on its own STA thread so that this thread can wait on it;
            // CloseMessageBox returns the text of the box it closes.
            Thread ui = new Thread(() => shown = TestUtil.CloseMessageBox(() => Application.Run(new DSDMForm(new[] { "{\"Gubun\":\"BACK\"}" }))));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            Assert.True(ui.Join(30000), "DSDM did not end");
            Assert.Equal("[ESE5100] 기초정보 조회 결과 변환 중 에러가 발생하였습니다.", shown);
            // An empty call name matches every received file, so no call of any kind reached the
            // service.
            Assert.Empty(Received(""));
        }

        [Fact]
        public void Run_LoadsEachJobsRowsInBatchesSendsItsStatusesAndEmptiesTheTables()
        {
            // S1: 1096 rows (2 batches), XML's special characters in its request; S2: exactly 1000 rows (1 batch) and as many items (712_P); S3: DSSM's error (no period)
            Run(Request("BACK", Job("S1", "731", "20200101", "20221231", ",\"certification_name\":\"R&D <A>\""), Job("S2", "712", "20210101", "20230927", ",\"flag2\":\"TRUE\""), Job("S3", "731", "20240110", "20240101")), "S1", "S2", "S3");

            // The first 30 characters of each received file name are skipped, leaving the part
            // that names the job and deal type.
            var loads = Received("ScrapingLoad").Select(f => Path.GetFileName(f).Substring(30)).ToList();
            // Files are sorted by name, so S1's two batches come first and S2's item file follows
            // its rows.
            Assert.Equal(new[] { "S1_731.json", "S1_731.json", "S2_712.json", "S2_712_P.json" }, loads);
            // S1's 1096 rows go out as 1000 and then 96, so a batch holds at most 1000 rows.
            Assert.Equal(1000, JArray.Parse(File.ReadAllText(Received("ScrapingLoad")[0])).Count);
            Assert.Equal(96, JArray.Parse(File.ReadAllText(Received("ScrapingLoad")[1])).Count);

            var statuses = Statuses();
            Assert.Equal(new[] { "S1_E", "S1_S", "S2_E", "S2_S", "S3_E", "S3_S" }, statuses.Keys.OrderBy(k => k));
            Assert.Contains("{\"scrap_count\":1096,\"db_count\":1000,\"overlap_count\":0,\"load_count\":1096,\"prev_start_date\":\"20200101\",\"prev_end_date\":\"20221231\",\"error_yn\":\"N\"", statuses["S1_E"]);
            // S2's scrap_count of 2000 is its 1000 rows plus its 1000 items.
            Assert.Contains("{\"scrap_count\":2000,\"db_count\":0,\"overlap_count\":0,\"load_count\":2000,", statuses["S2_E"]);
            // S3's start date is after its end date. It reports zero counts and error_yn Y, but it
            // still gets both statuses.
            Assert.Contains("{\"scrap_count\":0,\"db_count\":0,\"overlap_count\":0,\"load_count\":0,\"prev_start_date\":\"20240110\",\"prev_end_date\":\"20240101\",\"error_yn\":\"Y\",\"error_code\":\"ESE5100\",\"error_message\":\"조회기간이 올바르지 않습니다.\"", statuses["S3_E"]);

            // Both tables are emptied once the run ends.
            Assert.Equal(0L, db.Fill("SELECT count(*) FROM SCRAP_INPUT").Rows[0][0]);
            Assert.Equal(0L, db.Fill("SELECT count(*) FROM SCRAP_OUTPUT_731").Rows[0][0]);
        }

        [Fact]
        public void Run_ExpenseBill_SendsEachResultToTheAgentAndNothingToTheService()
        {
            // Agent.xml is shared with the installed DSDM. Its content is saved here and written
            // back in finally, even if the run throws.
            string agentXml = Path.Combine(DirectoryList.DSDMXml, "Agent.xml");
            string shipped = File.ReadAllText(agentXml);
            using (Agent agent = new Agent())
            {
                try
                {
                    // This points DSDM at this test's agent port.
                    File.WriteAllText(agentXml, "<AgentInfo><AgentPort>" + agent.Port + "</AgentPort><AgentName>QuamevelScrapping</AgentName></AgentInfo>");
                    Run(Request("EB", Job("S1", "731", "20240101", "20240110"), Job("S2", "731", "20240110", "20240101")), "S1", "S2");
                }
                finally
                {
                    File.WriteAllText(agentXml, shipped);
                }

                // As 008's FunctionProxy reads it: decrypted, "*" back to ":", then SetEBResult keeps Params
                List<JObject> calls = agent.Payloads.Select(p => JObject.Parse(p.Replace("*", ":"))).ToList();
                Assert.Equal(2, calls.Count);
                Assert.All(calls, c => Assert.Equal("SetEBResult", (string)c["Method"]));
                // Params arrives as a JSON string inside the call, so it is parsed a second time.
                JObject first = JObject.Parse((string)calls[0]["Params"]), second = JObject.Parse((string)calls[1]["Params"]);
                Assert.Equal(new[] { "S1", "N", "10" }, new[] { (string)first["scrap_no"], (string)first["error_yn"], (string)first["scrap_count"] });
                // S1 spans 20240101 to 20240110, which is 10 items, and the tenth (index 9)
                // carries the end date.
                Assert.Equal("20240110", (string)first["data"][9]["deal_date"]);
                Assert.Equal(new[] { "S2", "Y", "0" }, new[] { (string)second["scrap_no"], (string)second["error_yn"], (string)second["scrap_count"] });
                // S2's reversed period gives error_yn Y and an empty data array.
                Assert.Empty(second["data"]);
            }
            Assert.Empty(Received(""));
        }

        [Fact]
        public void Close_TrayMenuExit_AsksThenEndsAndEmptiesTheTables()
        {
            DSDMForm form = null;
            string question = null;
            Thread ui = new Thread(() => { form = new DSDMForm(new[] { Request("BACK", Job("S1", "731", "20240101", "20240110")) }); Application.Run(form); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // This waits for the form's handle and for the job's row to have error_yn set, so the
            // exit path runs on a started job.
            Wait(() => form != null && form.IsHandleCreated && (long)db.Fill("SELECT count(*) FROM SCRAP_INPUT WHERE error_yn IS NOT NULL").Rows[0][0] == 1);

            // BeginInvoke lets this thread go on to Join while the click sits in the modal
            // confirmation box.
            form.BeginInvoke((Action)(() =>
            {
                // answers the confirmation box "Yes"
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 200 };
                // The timer runs on the UI thread and keeps firing inside the modal box's message
                // loop, polling until a second form is open.
                answer.Tick += (s, e) =>
                {
                    // Any open form other than DSDMForm is taken to be the confirmation box.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                    // The timer is stopped first so the box is answered only once.
                    if (box != null) { answer.Stop(); question = box.Text; box.DialogResult = DialogResult.Yes; }
                };
                answer.Start();
                TestUtil.Get<ToolStripMenuItem>(form, "종료ToolStripMenuItem").PerformClick();
            }));

            Assert.True(ui.Join(30000), "DSDM did not end");
            Assert.Equal("DSDM 종료", question);
            Assert.Equal(0L, db.Fill("SELECT count(*) FROM SCRAP_INPUT").Rows[0][0]);
            Assert.Equal(0L, db.Fill("SELECT count(*) FROM SCRAP_OUTPUT_731").Rows[0][0]);
        }

        /// <summary>
        /// Runs DSDMForm as Program.Main does; once DSSM has written every job's result, hands the
        /// form DSSM's messages (WM_COPYDATA) back to back, then waits for DSDM to end.
        /// </summary>
        void Run(string request, params string[] scrapNos)
        {
            DSDMForm form = null;
            Thread ui = new Thread(() => { form = new DSDMForm(new[] { request }); Application.Run(form); });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();

            // This waits until every job's row has error_yn set before any message is sent. The
            // number of such rows must equal scrapNos.Length.
            Wait(() => form != null && form.IsHandleCreated && (long)db.Fill("SELECT count(*) FROM SCRAP_INPUT WHERE error_yn IS NOT NULL").Rows[0][0] == scrapNos.Length);

            // The messages follow DSSM's order: agent start, then a start and complete pair per
            // job, then agent end.
            List<string> messages = new List<string> { "[DSSM] 스크래핑 에이전트 시작" };
            foreach (string scrapNo in scrapNos)
            {
                messages.Add("[DSSM] (SCRAP_NO:" + scrapNo + ") 스크래핑 시작");
                messages.Add("[DSSM] (SCRAP_NO:" + scrapNo + ") 스크래핑 완료");
            }
            messages.Add("[DSSM] 스크래핑 에이전트 종료");

            // WndProc is not public, so it is found by reflection and called directly on the UI
            // thread.
            MethodInfo wndProc = typeof(DSDMForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            form.Invoke((Action)(() =>
            {
                foreach (string text in messages)
                {
                    // cbData counts the UTF-8 bytes plus one for the terminating null. For the
                    // Korean text this is more than text.Length.
                    DSDMForm.COPYDATASTRUCT cds = new DSDMForm.COPYDATASTRUCT { lpData = text, cbData = Encoding.UTF8.GetByteCount(text) + 1 };
                    IntPtr lParam = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
                    // fDeleteOld is false because the fresh block from AllocHGlobal holds no
                    // earlier structure to free.
                    Marshal.StructureToPtr(cds, lParam, false);
                    wndProc.Invoke(form, new object[] { Message.Create(form.Handle, DSDMForm.WM_COPYDATA, IntPtr.Zero, lParam) });
                    // This frees what StructureToPtr allocated for the structure's fields, before
                    // the block itself is freed.
                    Marshal.DestroyStructure(lParam, typeof(DSDMForm.COPYDATASTRUCT));
                    Marshal.FreeHGlobal(lParam);
                }
            }));

            Assert.True(ui.Join(60000), "DSDM did not end");
        }

        static void Wait(Func<bool> done)
        {
            // This makes at most 300 polls of 100 ms, about 30 s. The final assert checks once
            // more, so a completion on the last poll still passes.
            for (int i = 0; i < 300 && !done(); i++)
                Thread.Sleep(100);
            Assert.True(done());
        }

        string[] Received(string call)
        {
            string folder = Path.Combine(data, "received");
            // A missing folder means nothing was received. Sorting by name fixes the order that
            // callers index into.
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "DSDMService_*" + call + "*").OrderBy(f => f).ToArray() : new string[0];
        }

        /// <summary>"&lt;scrap_no&gt;_&lt;status&gt;" to the status's updateString</summary>
        Dictionary<string, string> Statuses()
        {
            // Substring(32) leaves "<scrap_no>_<status>". ToDictionary throws if the same status
            // arrives twice for one job.
            return Received("ScrapingUpdate").ToDictionary(f => Path.GetFileNameWithoutExtension(f).Substring(32), f => File.ReadAllText(f));
        }

        string Request(string gubun, params string[] jobs)
        {
            return "{\"Token\":\"tok\",\"Domain\":\"" + domain + "\",\"HashKey\":\"key\",\"Gubun\":\"" + gubun + "\",\"ScrappingList\":[" + string.Join(",", jobs) + "]}";
        }

        static string Job(string scrapNo, string dealType, string start, string end, string extra = "")
        {
            // Dates are yyyyMMdd strings. extra is appended as is, so it must start with a comma.
            return "{\"scrap_no\":\"" + scrapNo + "\",\"grouping_id\":\"G1\",\"company_code\":\"C1\",\"cb_type\":\"00\",\"service_type\":\"01\",\"cb_code\":\"003\",\"search_type\":\"01\",\"deal_type\":\"" + dealType + "\",\"start_date\":\"" + start + "\",\"end_date\":\"" + end + "\"" + extra + "}";
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is released again for the
            // server to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The local agent's HTTPS endpoint (self-signed certificate for 127.0.0.1): keeps each
        /// posted value decrypted as 008's AES_decrypt does, and answers as SetEBResult does.
        /// </summary>
        sealed class Agent : IDisposable
        {
            const string Certificate = "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQI2q7kKIo/kiUCAggAgIIDaL1FT27maO/GRhMuhHbfaHEKA5+kSf2jRriHqFbBlfeGNssyPXLdS9cDo/f2WViUTI3KU3Xf01jHxPWJ3MGdzvzfcamzAiQ0NPKruhTP5fCwtbI7qqi/t11Q0TeJfMg85sfdHF2rtVwm/ZgBpSZlDjkNoc+2bcm/lRmvJxEe8icGkFh6KiGWHfAHPZjnx0FhgotXtH2lCa2J7gD9Ju+ok7DrU9RKhyC6WAMeYf71C/kthEM+scjJawHhM4Lln/ZomlH456Se8KfWsMf/t/eMsmk9fayp/w8BhVDb92vhLTqZtdrhjrCen8jxlwpuSqtzrLaK2HS8ZAclgb4PlqAJakfu7Fyjq25FLuGvBHbt+8AEdlYTfvtx7CYZAEP7kyDefDsMeFsrLIHPY35TbZm9js/Q0M3G5qLgNRMevt/io/RJVsb0Cql7Pe+rAfzvgGachv1njEbXzfy0aqN3jZ5TXjeKt1WNz4Plj2ir+6SSZNFcxLwBVEyApytH4EVhaRaxqmVnfO7hIfucJt4p452NuPXebpNHa56PfPzS8Bs2qHKtq0h5XReRXdo+MKsKvgdh0MaEChX7ic9bWxbM46gCc3xikiEqNa7qEK92yox63C/vE0RjOchPqEoVSMttvq+QixnseFm+mm96Td0CWCj4GAaCYxu40bZeQYbhEQr5tq/wSMfH/pXzUxBjaL8Ytoc3odPQ+/yyj9tSUlZa09yXY1Hul30XXr6A25OLMcqAAL/okoiUQHlbJsyztKxP4T6BnYW1rtjOwQsAaRMCyHXPDqahjW9RQoZSvFMK2C+0buz2W7ry5NO7+laYCRV6fsnerxxHNOIS/7CfCLrXMNq8HzgKmECNoy19kaZG+qOJD9cgxuSCD76iiROEuDQWHQaWiz5Px+Q9/VJFGpRV1HS7FHHtcToCXdmPXnhPcDksEx+siTbPs3wOJsSM6V58uq7Li0P8brlTkTV6eUVWhQVenLZO6iaiBpYh533bfRVh/lJ6VBJG7qaNI60+PXpnj7WLYQrt9w/FGHth4V09Je7LkGgHb9d+5RH8eWKXa85buRTqffJN+fq2mAazy62ebA3zcjFJ4RmLubO8mXprmS1tgUXJ+/Cm1HQhhvAAWtxZV1jHn8fzz4AWsYl1g3l/KQaw9+cRX60/Ziz1MIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECFCRZTCqy3PdAgIIAASCBMjGv16bcrq/HGy9ivsJykNOQZHJn7HucKKd2mkOtzZ7Tc0OOwv3AboT1ikUvQdSWeo6d0Q+oT7z3L1T34Bq7cgheag2VFHUSR28Gyiv/nCmIHaysGDl4ZMeNFEWqHBrl/vWCNjRcZgOHpoaOWc+Xub86d26OnHmBNMJezB5wdzWVd8MlaFIvCNNQWUncVIXhSOWnSpIStY91HLluUY3UEhPPsxTgvuhZMv6/VkwQXkCs7h8+/SUpHXrFFD851RVcz05NDpxty0Bmq4rFOTDogcT2myMDj42NtOGVXYhIhogc+KTFNb9vjq8ouCopc8e7hJGJTrRcx3dnSQr54QhDlAquNmmRhz+ssW32mCHpXurNSb0wdp9UcmneqGGssbqvr5oy0aXNlKwG3Dggvib5CRC3BnONUCBcde0GFW0PLlQEcG4RcuW1z4LcZxpsveD3wlUrmroOI+lKArWCDE11ztK5OXyUqiEzfG2G0g0AWNXjdhy9cYBRDuRZqx0OwyUdpOZdOz1+FzQybQWXPTuR6cO8bvAQLPtEbrHxfN5JjyI+mOk5h68Zf2ZfFvbe5hzWvwF10Ufqmf2/nmF0KcGTvQ4CnrQIqyf9Tf0J9+V/afpw+Hn9W3aZ7PbxBkiNGeIEGlEZk9+3BtzywkLeopNBExdMyeZT/dJWOZestCB39NmvpUEz8BT7iMh7jf5wuyG4HeqbuaWr6bDsq8RWc9Czi01eQfZ/zw/qWJnlIWG4hZ+1vN7qquwF5pbHEKdHvmJtDeYEUk2Yc7OFFohSKPuBShzmVQWTod8589/j2/CZooiOrqprC33+OCcoJTjP8XWt3oarBpPIFWhJsmHrZLNdUB+yQDH/DpUz0gveQ3oqBmmNKZOmsAy2x0ZljmHDm/tsKXHo5aCkX9x82XX6PEEZtyBueKWVrixV0fuS7xTchu7m2kdOQyBFBKbwdJML97kijxe5zMVgPKjZ9OQx4x1CyhORV0OoAsDhqMkJUAb5aUQg09hzGg4lPfkxbUfeckypDTcE2/K1OwHYPsYvdTMsIa4get8D3pNnkurt42cmrPOxgEV5kL/F81EY54I5+Gh4nB3ssViKm7YDehlaYqcTSxgIhvWF+W1w4+WTk2lT5I4Z9b4IKtKDQLGvTLLLItqao7cEh6UxJCZ8PfkRQNvAKiUbrODEUKEhFJmLuwymHXfHf/zIp6MBdh4Kxkkqpv9CALCqG4/tawczWtsU2ocu9WbDIBwrOiFvEQ3GwqOgC7EgTb4cF9koJpiXtvtTJAjsDdgkjMZDdVNho9091kHq3UBe4+KTrY/4ZganEFdiCxk405m44YQrYdGhP3J2DFiHkll3AmRacRB9QXvsnInBgXCPc/3mnmwonlrSNBxzSHQTAU5Yqo7+zfJY0NL9D9b5XNsrptIeV7kn/p+Dt6P1JnPLvScodUJV2nuO/yJFbu97Cw+QYs2yWA9wzXN38RncE/ALudC14j4Op19i8PfyLhBr/68r+uw/fv8J5E1zyzL/lFjUcmwvNDxlzQyXthm3zp09AIcUU7HSN8JHbEEnaTMiRk7IKqTKmYfi9hdt1DJ5RoZhuGaxfgepOyv/w7HxeW6NCVUgPpyws5vDTggX86epIv8hDyZQggxJTAjBgkqhkiG9w0BCRUxFgQU6u63Uwtz1HfqEe802YqrKiifMr0wMTAhMAkGBSsOAwIaBQAEFDRDIwknV/SeBP6yzjiz3z2Da6RgBAh8E8RPXffxZQICCAA=";

            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            readonly X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(Certificate), "");
            public readonly List<string> Payloads = new List<string>();
            /// <summary>
            /// volatile so that Serve's thread sees the flag that Dispose sets.
            /// </summary>
            volatile bool stopped;
            public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

            public Agent()
            {
                listener.Start();
                // A background thread, so a blocked AcceptTcpClient does not keep the process
                // alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            void Serve()
            {
                while (true)
                {
                    try
                    {
                        // Each connection carries one request, and the reply says Connection:
                        // close.
                        using (TcpClient client = listener.AcceptTcpClient())
                        using (SslStream ssl = new SslStream(client.GetStream()))
                        {
                            ssl.AuthenticateAsServer(certificate);
                            StreamReader reader = new StreamReader(ssl, Encoding.UTF8);
                            int length = 0;
                            // Header lines are read up to the blank line and only Content-Length
                            // is kept. Without it the body is empty.
                            for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
                            char[] body = new char[length];
                            // This loops because Read may return fewer characters than asked for.
                            for (int read = 0; read < length; ) read += reader.Read(body, read, length - read);
                            // The test thread reads Payloads, so adds are done under its lock.
                            lock (Payloads) Payloads.Add(Decrypt((string)JObject.Parse(new string(body))["value"]));
                            byte[] answer = Encoding.UTF8.GetBytes("{\"resultCode\":\"0000\",\"resultMsg\":\"true\"}");
                            ssl.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n"));
                            ssl.Write(answer);
                        }
                    }
                    catch (Exception) { if (stopped) return; }
                }
            }

            static string Decrypt(string value)
            {
                // A 256-bit key needs the key string to be exactly 32 bytes in UTF-8.
                using (RijndaelManaged aes = new RijndaelManaged { KeySize = 256, BlockSize = 128, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = Encoding.UTF8.GetBytes("AES_DEFAULT_KEY_PLACEHOLDER_0032"), IV = new byte[16] })
                {
                    byte[] cipher = Convert.FromBase64String(value);
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }

            public void Dispose()
            {
                // The flag is set before Stop, so the exception the stopped listener raises in
                // Serve ends that thread instead of looping.
                stopped = true;
                listener.Stop();
            }
        }
    }
}
