/*
 * Runs as a hidden tray window that takes a JSON job list from its first command-line argument,
 * stores each job in a local database, launches the external DSSM process and reports results to
 * an API. Initialize validates and stores the jobs, reads agent settings, starts ProgressChecker,
 * ScrapingChecker and ProcessChecker, and relaunches DSSM. A validation, load or launch failure
 * reports every job as errored and exits. DSSM sends WM_COPYDATA text messages, which WndProc
 * passes to ReceiveMessage; it reports job starts and hands finished jobs to DataGroup.
 * Event_ScrapingLoadCallBack, subscribed to ScrapingChecker, reads the stored outcome and
 * collected rows and either posts them in one payload (Gubun "EB") or uploads them in 1,000-row
 * batches through ScrapingLoad before sending the final status. After a load, the program exits if
 * DSSM is no longer running and DataGroup is empty; closing the form deletes the local data and
 * stops the checkers and the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using DSDM.Class;
using static DSDM.Class.DataGroup;
using Melralia.BizOn.Scraping;
using Melralia.BizOn.Scraping.UI.Framework.Database;
using Melralia.BizOn.Scraping.UI.Framework.Util;
using System.Runtime.InteropServices;

namespace DSDM
{
    public partial class DSDMForm : Form
    {
        /// <summary>
        /// Win32 message whose lParam points to a COPYDATASTRUCT; WndProc uses it to receive DSSM's
        /// text messages.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// 0x0401 is WM_USER + 1, a private message number; WndProc handles it itself and never
        /// passes it to base.WndProc.
        /// </summary>
        public const int WM_MESSAGE = 0x0401;

        /// <summary>
        /// Follows the Win32 COPYDATASTRUCT field order so Message.GetLParam can unmarshal it;
        /// lpData is read as a null-terminated ANSI string, and cbData is not used when reading the
        /// text.
        /// </summary>
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        /// <summary>
        /// Created lazily by whichever of Initialize, SelectData, DeleteData or the load callback
        /// reaches the database first, then shared by all of them.
        /// </summary>
        private DatabaseManager _DatabaseManager = null;
        /// <summary>
        /// Null until Initialize parses the argument; ReceiveMessage and the load callback read it
        /// for scrap-number lookups and the Gubun mode.
        /// </summary>
        private InputWrapper _InputWrapper = null;
        private bool _IsDSSMRun = false;

        /// <summary>
        /// Holds only the first command-line argument and stays null when the program starts with
        /// none.
        /// </summary>
        private string _RequestInputData { get; set; }
        /// <summary>
        /// Rebuilt on every read from DirectoryList.DatabaseFilePath, so the path is taken when a
        /// DatabaseManager is created.
        /// </summary>
        private string _ConnectString { get { return "Data Source=" + DirectoryList.DatabaseFilePath; } }

        /// <summary>
        /// ReceiveMessage sets this as DSSM reports its agent start and end. Setting it false also
        /// stops ProcessChecker, and the load callback exits the program only while it is false.
        /// </summary>
        public bool IsDSSMRun { get { return _IsDSSMRun; } set { _IsDSSMRun = value; if (!_IsDSSMRun) { ProcessChecker.Stop(); } } }

        #region ========== 생성자 ==========

        /// <summary>
        /// Hides the form and leaves only the tray icon with its menu. Only inputData[0] is kept,
        /// and processing waits for the Shown event.
        /// </summary>
        public DSDMForm(string[] inputData)
        {
            InitializeComponent();

            try
            {
                this.WindowState = FormWindowState.Minimized;
                this.ShowInTaskbar = false;
                this.Visible = false;

                this.TRAY.Visible = true;
                this.TRAY.ContextMenuStrip = this.CMS_MENU;

                // Processes pending window messages so the hidden form and tray icon settle before
                // logging starts.
                Application.DoEvents();

                LogWriter.Add("■■■ DSDM START ■■■");
                LogWriter.AddQuery("■■■ DSDM START ■■■");
                LogWriter.AddStatus("■■■ DSDM START ■■■");

                if (inputData.Length > 0)
                {
                    _RequestInputData = inputData[0].ToString();
                }

                // Logged even without an argument, in which case nothing follows the prefix.
                LogWriter.AddData("[InputData] " + _RequestInputData);
            }
            catch (Exception ex)
            {
                LogWriter.Add("INPUT : " + _RequestInputData);
                LogWriter.AddException(ex);
            }
        }

        #endregion

        #region ========== 초기화 ==========
        /// <summary>
        /// The handler is attached before Initialize calls ScrapingChecker.Start.
        /// </summary>
        private void Event_DSDMForm_Shown(object sender, EventArgs e)
        {
            ScrapingChecker.ScrapingLoadCallBack += Event_ScrapingLoadCallBack;
            Initialize();
        }

        /// <summary>
        /// Validates and stores the job list, loads agent settings, starts the three checkers and
        /// relaunches DSSM. Early returns still run the outer finally. When isError is set, that
        /// finally reports each job with status "E" and code ESE5100, or shows a message box if no
        /// job list was parsed, and then exits the application.
        /// </summary>
        private void Initialize()
        {
            bool isError = false;
            string errorMessage = string.Empty;

            LogWriter.Add("===== Initialize 시작");

            try
            {
                try
                {
                    LogWriter.Add("기초정보 조회 결과 변환중...");
                    _InputWrapper = Convertor.JsonStringToInputWrapper(_RequestInputData);

                    if (_InputWrapper == null)
                    {
                        isError = true;
                        errorMessage = "기초정보 조회 결과 변환을 실패하였습니다.";
                        LogWriter.Add(_RequestInputData);

                        // _InputWrapper is null on this path, so the finally shows a message box
                        // instead of sending per-job status updates.
                        return;
                    }

                    LogWriter.Add(string.Format("입력정보 [인증:{0}][도메인:{1}][구분:{2}][해시키:{3}]", _InputWrapper.Token, _InputWrapper.Domain, _InputWrapper.Gubun, _InputWrapper.HashKey));

                    LogWriter.Add("기초정보 조회 결과 변환 완료 (" + _InputWrapper.ScrappingList.Count.ToString("#,0") + "건)");

                    // An empty list is treated as an error. The finally then loops over zero jobs,
                    // so nothing is reported and the program just exits.
                    if (_InputWrapper.ScrappingList.Count == 0)
                    {
                        isError = true;
                        errorMessage = "조회할 기초정보가 없습니다.";
                        LogWriter.Add(_RequestInputData);

                        return;
                    }
                }
                catch (Exception ex)
                {
                    isError = true;
                    errorMessage = "기초정보 조회 결과 변환 중 에러가 발생하였습니다.";
                    LogWriter.Add(_RequestInputData);

                    // Rethrown so the outer catch logs the exception. isError and the specific
                    // message are already set, so the finally reports this message.
                    throw ex;
                }

                List<Input> scrapList = _InputWrapper.ScrappingList;

                Convertor.ObjectToJsonString(scrapList[0]);

                // Every job is checked before anything is inserted, and one job with a missing key
                // aborts the whole run.
                foreach (Input input in scrapList)
                {
                    if (input.IsKeyEmpty())
                    {
                        isError = true;
                        errorMessage = "기초정보 필수 파라미터가 누락되었습니다.";
                        LogWriter.Add(_RequestInputData);

                        return;
                    }
                }

                // Agent settings come from Agent.xml in DirectoryList.DSDMXml and are read only
                // after every job has passed validation.
                string agnFilePath = Path.Combine(DirectoryList.DSDMXml, "Agent.xml");

                LoadXml(agnFilePath);

                string inputQuery = string.Empty;
                string insertQuery = string.Empty;
                int insertCount = 0;

                LogWriter.Add("기초정보 적재 쿼리 생성중...");
                foreach (Input input in scrapList)
                {
                    inputQuery = Query.Insert_InputData(input.GetArray());

                    // Statements are joined into one script, each followed by "; " and blank
                    // lines, so a single Fill call stores the whole list.
                    insertQuery = insertQuery + inputQuery + "; \n\n";
                    insertCount++;
                }

                try
                {
                    if (_DatabaseManager == null)
                    {
                        _DatabaseManager = new DatabaseManager(_ConnectString, DatabaseManager.DatabaseTypeList.DUZONSCF);
                    }

                    // Fill runs the insert script; its returned table is not used here.
                    _DatabaseManager.Fill(insertQuery);

                    LogWriter.Add(string.Format("기초정보 적재 완료 ({0}건)", insertCount.ToString("#,0")));
                }
                catch (Exception ex)
                {
                    isError = true;
                    errorMessage = "기초정보 적재 중 에러가 발생하였습니다.";
                    LogWriter.Add(_RequestInputData);

                    throw ex;
                }
                finally
                {
                    // The insert script goes to the query log only when loading failed.
                    if (isError)
                    {
                        LogWriter.AddQuery("[기초정보 적재]" + insertQuery + Environment.NewLine);
                    }
                }

                // All three checkers start before DSSM is launched below.
                ProgressChecker.Start();
                LogWriter.Add("스크래핑 진행시간 체크 시작");

                ScrapingChecker.Start();
                LogWriter.Add("스크래핑 완료 체크 시작");

                ProcessChecker.Start();
                LogWriter.Add("프로세스 체크 시작");

                // ProcessKill runs before ProcessStart, with a one-second pause and pending
                // messages processed in between.
                ProcessChecker.ProcessKill();
                Thread.Sleep(1000);
                Application.DoEvents();

                // A false result is reported as a missing executable at
                // DirectoryList.DSSMProcessPath.
                if (!ProcessChecker.ProcessStart())
                {
                    isError = true;
                    errorMessage = "필수 실행 파일이 누락되었습니다. (" + DirectoryList.DSSMProcessPath + ")";

                    return;
                }
            }
            catch (Exception ex)
            {
                // Keeps a specific message set by an inner catch; only exceptions without one fall
                // back to ex.Message. isError is set only by the inner catches and early returns,
                // so an exception raised elsewhere is logged here without the error report below.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = ex.Message;
                }

                LogWriter.Add(errorMessage);

                LogWriter.AddException(ex);
            }
            finally
            {
                LogWriter.Add("===== Initialize 완료" + Environment.NewLine);

                if (isError)
                {
                    // With a parsed job list, each job gets its own "E" status update carrying
                    // ESE5100. A failed update is swallowed so the remaining jobs are still
                    // reported.
                    if (_InputWrapper != null && _InputWrapper.ScrappingList != null)
                    {
                        List<Input> scrapList = _InputWrapper.ScrappingList;

                        foreach (Input input in scrapList)
                        {
                            ScrapingResult result = new ScrapingResult();
                            result.input = input;
                            result.error_yn = "Y";
                            result.error_code = "ESE5100";
                            result.error_message = ERRMSG.ESE5100 + (string.IsNullOrEmpty(errorMessage) ? "자료수집 프로그램에서 에러가 발생하였습니다." : errorMessage);

                            try
                            {
                                APISender.UpdateScrapingStatus("E", result.input.grouping_id, result.input.company_code, result.input.scrap_no, result);
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // Without a parsed job list there is nothing to report through the API, so
                        // the error is shown on screen.
                        MessageBox.Show(ERRMSG.ESE5100 + errorMessage);
                    }

                    // Application.Exit raises FormClosing, whose handler deletes the local data
                    // and stops the checkers.
                    Thread.Sleep(1000);
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Reads AgentPort and AgentName from the XML file. A missing file, a load error or blank
        /// values all fall back to 8233 and "QuamevelScrapping".
        /// </summary>
        private void LoadXml(string path)
        {
            // Only the catch sets this. After any exception the finally applies the defaults;
            // otherwise it logs the values in effect.
            bool setDefault = false;

            try
            {
                if (File.Exists(path))
                {
                    XmlDocument xml = new XmlDocument();

                    try
                    {
                        xml.PreserveWhitespace = true;
                        xml.Load(path);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    // When no AgentInfo node exists, neither value is assigned here, and the
                    // finally logs whatever APISender already holds.
                    XmlNode agnInfo = xml.SelectSingleNode("//AgentInfo");

                    if (agnInfo != null)
                    {
                        // If either child element is missing, the indexer returns null and this
                        // line throws; the outer catch then applies the defaults.
                        APISender.AgentPort = agnInfo["AgentPort"].InnerText.Trim();
                        APISender.AgentName = agnInfo["AgentName"].InnerText.Trim();

                        if (string.IsNullOrEmpty(APISender.AgentPort))
                        {
                            APISender.AgentPort = "8233";
                        }
                        if (string.IsNullOrEmpty(APISender.AgentName))
                        {
                            APISender.AgentName = "QuamevelScrapping";
                        }
                    }
                }
                else
                {
                    APISender.AgentPort = "8233";
                    APISender.AgentName = "QuamevelScrapping";
                }
            }
            catch(Exception ex)
            {
                LogWriter.Add("XML 로드 실패 : " + ex.Message);
                setDefault = true;
            }
            finally
            {
                if (setDefault)
                {
                    APISender.AgentPort = "8233";
                    APISender.AgentName = "QuamevelScrapping";
                }
                else
                {
                    LogWriter.Add("XML 로드 " + $"[AgentPort:{APISender.AgentPort}][AgentName:{APISender.AgentName}]");
                }
            }
        }
        #endregion

        #region ========== DSSM 메시지 수신 ==========

        /// <summary>
        /// Parses one text message from DSSM. Messages containing SCRAP_NO carry the scrap number
        /// in parentheses. For example, "x (SCRAP_NO:A1) 스크래핑 시작" splits on "(" and ")" into three
        /// parts. parts[1] is "SCRAP_NO:A1", and its second colon-separated piece gives "A1". Other
        /// messages mark the agent start or end.
        /// </summary>
        private void ReceiveMessage(string message)
        {
            try
            {
                string scrapNo = string.Empty;

                if (message.Contains("SCRAP_NO"))
                {
                    LogWriter.AddMessage(message);

                    string[] parts = new string[] { };

                    parts = message.Split(new string[] { "(", ")" }, StringSplitOptions.None);

                    if (parts.Length > 1)
                    {
                        scrapNo = parts[1].Split(':')[1];

                        ScrapingResult result = new ScrapingResult();
                        // Looks up the job by scrap number in the parsed list; the status call
                        // below reads its grouping_id, company_code and scrap_no.
                        result.input = _InputWrapper.Get(scrapNo);

                        if (message.Contains("스크래핑 시작"))
                        {
                            // In "EB" mode no start status is sent and ProgressChecker does not
                            // track the job. Otherwise the job is added here and removed again in
                            // the load callback's finally.
                            if (_InputWrapper.Gubun != "EB")
                            {
                                APISender.UpdateScrapingStatus("S", result.input.grouping_id, result.input.company_code, result.input.scrap_no, null);

                                ProgressChecker.Add(result.input);
                            }

                        }
                        else if (message.Contains("스크래핑 완료"))
                        {
                            // The full message is kept on the result, which DataGroup.Set stores;
                            // the database work runs later in Event_ScrapingLoadCallBack.
                            result.send_message = message;
                            DataGroup.Set(result);
                        }
                        else
                        {
                            LogWriter.AddMessage("Undefined Message : " + message);
                        }
                    }
                    else
                    {
                        LogWriter.Add("DSSM 메시지 파싱 실패 : " + message);
                    }
                }
                else if (message.Contains("스크래핑 에이전트 시작"))
                {
                    IsDSSMRun = true;
                    LogWriter.AddMessage("=====" + message);
                }
                else if (message.Contains("스크래핑 에이전트 종료"))
                {
                    LogWriter.AddMessage("=====" + message + Environment.NewLine);
                    IsDSSMRun = false;
                }
                else
                {
                    LogWriter.AddMessage("Undefined Message : " + message);
                }
            }
            catch (Exception ex)
            {
                // Parse errors, such as a SCRAP_NO part without a colon, are only logged, so
                // WndProc keeps running.
                LogWriter.AddException(ex);
            }
        }

        #endregion

        #region ========== 데이터 조회 ==========

        /// <summary>
        /// Reads the collected rows for one deal type and scrap number and names the table after
        /// deal_type. Failures are logged and rethrown to the caller, and the query text is logged
        /// whether or not it ran.
        /// </summary>
        private DataTable SelectData(string deal_type, string scrap_no)
        {
            string selectQuery = string.Empty;
            DataTable dt = null;

            try
            {
                selectQuery = Query.Select_OutputData(deal_type, scrap_no);

                if (_DatabaseManager == null)
                {
                    _DatabaseManager = new DatabaseManager(_ConnectString, DatabaseManager.DatabaseTypeList.DUZONSCF);
                }

                dt = _DatabaseManager.Fill(selectQuery);
                dt.TableName = deal_type;
            }
            catch (Exception ex)
            {
                LogWriter.Add("수집데이터 조회 실패 [" + scrap_no + "]" + Environment.NewLine);

                throw ex;
            }
            finally
            {
                LogWriter.AddQuery("[수집데이터 조회]" + selectQuery + Environment.NewLine);
            }


            return dt;
        }

        #endregion

        #region ========== 데이터 전체 삭제

        /// <summary>
        /// Clears the stored job rows and the collected output rows. Each delete has its own try
        /// block, so a failed first delete is logged and the second still runs; nothing is
        /// rethrown, so form closing continues.
        /// </summary>
        private void DeleteData()
        {
            string deleteQuery = string.Empty;

            try
            {
                deleteQuery = Query.Delete_InputData();

                if (_DatabaseManager == null)
                {
                    _DatabaseManager = new DatabaseManager(_ConnectString, DatabaseManager.DatabaseTypeList.DUZONSCF);
                }

                _DatabaseManager.Fill(deleteQuery);
            }
            catch (Exception ex)
            {
                LogWriter.Add("기초정보 전체삭제 실패");
                LogWriter.AddException(ex);
            }
            finally
            {
                LogWriter.AddQuery("[기초정보 전체삭제]" + deleteQuery + Environment.NewLine);
            }


            try
            {
                deleteQuery = Query.Delete_OutputData();

                if (_DatabaseManager == null)
                {
                    _DatabaseManager = new DatabaseManager(_ConnectString, DatabaseManager.DatabaseTypeList.DUZONSCF);
                }

                _DatabaseManager.Fill(deleteQuery);
            }
            catch (Exception ex)
            {
                LogWriter.Add("수집데이터 전체삭제 실패");
                LogWriter.AddException(ex);
            }
            finally
            {
                LogWriter.AddQuery("[수집데이터 전체삭제]" + Environment.NewLine + deleteQuery + Environment.NewLine);
            }
        }

        #endregion

        #region ========== 원장 업로드

        /// <summary>
        /// Uploads one result's collected rows to the load API in batches of up to 1,000 and
        /// returns the counts summed over every response. A failed row lookup, a response
        /// containing "[FAIL]", an unparsable response or any exception returns null, which the
        /// caller treats as a load error. An empty table gives zero passes and an all-zero total.
        /// </summary>
        private Class.DataGroup.LoadResult ScrapingLoad(ScrapingResult result)
        {
            Class.DataGroup.LoadResult batchResult = null;
            Class.DataGroup.LoadResult result_sum = new Class.DataGroup.LoadResult();

            string outputPostString = string.Empty;
            string logPrefix = string.Empty;

            try
            {
                try
                {
                    try
                    {
                        result.scrap_data = SelectData(result.input.deal_type, result.input.scrap_no);

                        if (result.scrap_data == null)
                        {
                            result.scrap_count = 0;
                        }
                        else
                        {
                            result.scrap_count = result.scrap_data.Rows.Count;
                        }

                        LogWriter.Add($"수집 데이터 조회 ({result.scrap_count.ToString("#,0")}건)");
                    }
                    catch (Exception ex)
                    {
                        LogWriter.Add("수집 데이터 조회 실패 : " + ex.Message);
                        // Rethrown to the catch below, which logs it and returns null.
                        throw ex;
                    }

                    LogWriter.Add($"원본 적재 요청 시작 [{result.input.deal_type}]");

                    string responseString = string.Empty;

                    string inputPostString = string.Empty;
                    logPrefix = string.Empty;
                    outputPostString = string.Empty;

                    // The job is serialized once and sent unchanged with every batch.
                    inputPostString = Convertor.ObjectToJsonString(result.input);

                    int startIndex = 0;
                    int endIndex = 0;

                    int LoadLimit = 1000;
                    int totalCount = result.scrap_count;
                    // Batches hold up to 1000 rows: 2,500 rows give 3 passes (1000, 1000, 500),
                    // 2,000 rows give 2.
                    int loopCount = (totalCount + LoadLimit - 1) / LoadLimit;

                    // DataTable.Clone copies only the columns, so ResultData is an empty table
                    // with the same schema that each pass refills.
                    DataTable ResultData = result.scrap_data.Clone();

                    for (int i = 0; i < loopCount; i++)
                    {
                        logPrefix = $"[{i + 1}/{loopCount}] ";
                        startIndex = i * LoadLimit;

                        if (i == loopCount - 1)
                        {
                            // The last pass takes the rest. For 2,500 rows it runs from 2000 to 2499.
                            endIndex = result.scrap_data.Rows.Count - 1;
                        }
                        else
                        {
                            // With more passes to follow, i = 1 gives 1999 here, so that pass
                            // covers rows 1000 to 1999.
                            endIndex = ((i + 1) * LoadLimit) - 1;
                        }

                        // Emptied each pass so a batch never carries rows from the previous one.
                        ResultData.Rows.Clear();

                        for (int j = startIndex; j <= endIndex; j++)
                        {
                            ResultData.Rows.Add(result.scrap_data.Rows[j].ItemArray);
                        }

                        LogWriter.Add(string.Format(logPrefix + "원본 적재 데이터 변환 ({0} ~ {1})", startIndex, endIndex));

                        
                        // The batch is converted to JSON and URL-encoded, and only then wrapped in
                        // the data object, so the wrapper itself is not encoded.
                        outputPostString = Convertor.DataTableToJsonString(ResultData, ":");
                        outputPostString = HttpUtility.UrlEncode(outputPostString);
                        outputPostString = "{\"data\":" + outputPostString + "}";

                        LogWriter.AddData("[ScrapingLoad OutputString] " + outputPostString);
                        LogWriter.Add(logPrefix + "원본 적재 API 전송중...");

                        responseString = APISender.RequestScrapingLoad(inputPostString, outputPostString);

                        LogWriter.Add(logPrefix + "원본 적재 API 전송 결과 : " + responseString);

                        // Stops at the first failing batch; earlier batches have already been
                        // sent, but their counts are dropped with the null result.
                        if (responseString.Contains("[FAIL]"))
                        {
                            LogWriter.Add(responseString);

                            return null;
                        }

                        batchResult = Convertor.JsonStringToLoadResult(responseString);

                        if (batchResult != null)
                        {
                            result_sum.scrap_count += batchResult.scrap_count;
                            result_sum.load_count += batchResult.load_count;
                            result_sum.db_count += batchResult.db_count;
                            result_sum.overlap_count += batchResult.overlap_count;
                        }
                        else
                        {
                            LogWriter.Add("원본 적재 API 전송 결과 파싱 중 에러가 발생하였습니다.");

                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.AddException(ex);
                    return null;
                }
            }
            finally
            {
                // Runs on every exit, including the early null returns.
                LogWriter.Add($"원본 적재 요청 종료 [{result.input.deal_type}]");
            }

            LogWriter.Add(string.Format("원본 적재 통계 [수집건수:{0}][적재건수:{1}][중복건수:{2}][비교건수:{3}]", result_sum.scrap_count.ToString("#,0"), result_sum.load_count.ToString("#,0"), result_sum.overlap_count.ToString("#,0"), result_sum.db_count.ToString("#,0")));

            return result_sum;
        }

        #endregion

        #region ========== 스크래핑 적재 완료 이벤트 ==========

        /// <summary>
        /// Handles one finished job from ScrapingChecker. It reads the job's stored outcome. In
        /// "EB" mode it sends everything to SendAgentResult in one payload; otherwise it uploads
        /// the rows through ScrapingLoad and reports the final status. The finally clears
        /// IsScrapingLoadRun and decides whether the program exits.
        /// </summary>
        private void Event_ScrapingLoadCallBack(ScrapingResult result)
        {
            bool isSuccess = false;
            bool isError = false;
            string logMessage = string.Empty;
            string updateMessage = string.Empty;

            string selectQuery = string.Empty;

            try
            {
                // Stays true for the whole handler and is cleared in the finally.
                DataGroup.IsScrapingLoadRun = true;

                logMessage = string.Format($"===== ScrapingLoad 시작 [회사코드:{result.input.company_code}][증빙키:{result.input.scrap_no}] =====");

                LogWriter.Add(logMessage);
                LogWriter.AddQuery(logMessage);

                // certification_type may be null or empty and is then logged blank; the other
                // fields are trimmed without such a check.
                logMessage = string.Format("[0:{0}][1:{1}][2:{2}][3:{3}][4:{4}][10:{5}] {6} ~ {7}", CB구분.Name(result.input.cb_type.Trim()), 서비스구분.Name(result.input.service_type.Trim()), CB코드.Name(result.input.cb_code.Trim()), 조회구분.Name(result.input.search_type.Trim()), (string.IsNullOrEmpty(result.input.certification_type) ? "" : 인증서구분.Name(result.input.certification_type.Trim())), 거래구분.Name(result.input.deal_type.Trim()), result.input.start_date?.Trim(), result.input.end_date?.Trim());

                LogWriter.Add(logMessage);
                LogWriter.AddQuery(logMessage + Environment.NewLine);

                try
                {
                    selectQuery = Query.Select_InputData(result.input.grouping_id, result.input.company_code, result.input.scrap_no);

                    if (_DatabaseManager == null)
                    {
                        _DatabaseManager = new DatabaseManager(_ConnectString, DatabaseManager.DatabaseTypeList.DUZONSCF);
                    }

                    DataTable dt = _DatabaseManager.Fill(selectQuery);

                    // Only the first row is read; an empty result throws here and is handled as a
                    // lookup error.
                    result.error_yn = dt.Rows[0]["error_yn"].ToString();
                    result.error_code = dt.Rows[0]["error_code"].ToString();
                    result.error_message = dt.Rows[0]["error_message"].ToString();

                    // Any "Y" in error_yn forces the count to zero. Otherwise scrap_count must
                    // parse as an int, or the lookup fails.
                    if (result.error_yn.Contains("Y"))
                    {
                        result.scrap_count = 0;
                    }
                    else
                    {
                        result.scrap_count = int.Parse(dt.Rows[0]["scrap_count"].ToString());
                    }

                    LogWriter.Add($"수집결과 조회 [에러여부:{result.error_yn}][수집건수:{result.scrap_count.ToString("#,0")}][에러메시지:{result.error_message}]");
                }
                catch (Exception ex)
                {
                    isError = true;
                    LogWriter.AddException(ex);
                    LogWriter.Add("수집결과 조회 실패 [" + result.input.scrap_no + "]" + Environment.NewLine);

                    updateMessage = "수집결과 조회 중 에러가 발생하였습니다.";
                }
                finally
                {
                    LogWriter.AddQuery("[수집결과 조회]" + selectQuery + Environment.NewLine);
                }

                var postData = string.Empty;
                // In "EB" mode the result goes only to SendAgentResult, and the finally sends no
                // status update.
                if (_InputWrapper.Gubun == "EB")
                {
                    postData = string.Empty;
                    string outputString = string.Empty;

                    // Rows are read only when error_yn is exactly "N"; any other value sends an
                    // empty "[]" data array.
                    if (result.error_yn == "N")
                    {
                        try
                        {
                            result.scrap_data = SelectData(result.input.deal_type, result.input.scrap_no);

                            if (result.scrap_data == null)
                            {
                                result.scrap_count = 0;
                            }
                            else
                            {
                                result.scrap_count = result.scrap_data.Rows.Count;
                            }

                            LogWriter.Add($"수집 데이터 조회 ({result.scrap_count.ToString("#,0")}건)");

                            if (result.scrap_count > 0)
                            {
                                outputString += Convertor.DataTableToJsonString(result.scrap_data, "*");
                            }
                            else
                            {
                                outputString = "[]";
                            }
                        }
                        catch (Exception ex)
                        {
                            LogWriter.Add("수집 데이터 조회 실패 : " + ex.Message);
                            // Rethrown to the outer catch, which logs it, so SendAgentResult is
                            // skipped for this job.
                            throw ex;
                        }
                    }
                    else
                    {
                        outputString = "[]";
                    }

                    // The payload is built by hand with "*" between each key and value, the same
                    // separator passed to DataTableToJsonString above. scrap_count is quoted like
                    // the other values, while data is inserted unquoted as an array.
                    postData += @"{";
                    postData += @"""scrap_no""" + "*" + @"""" + result.input.scrap_no + @"""" + ",";
                    postData += @"""grouping_id""" + "*" + @"""" + result.input.grouping_id + @"""" + ",";
                    postData += @"""company_code""" + "*" + @"""" + result.input.company_code + @"""" + ",";
                    postData += @"""cb_type""" + "*" + @"""" + result.input.cb_type + @"""" + ",";
                    postData += @"""service_type""" + "*" + @"""" + result.input.service_type + @"""" + ",";
                    postData += @"""cb_code""" + "*" + @"""" + result.input.cb_code + @"""" + ",";
                    postData += @"""certification_type""" + "*" + @"""" + result.input.certification_type + @"""" + ",";
                    postData += @"""deal_type""" + "*" + @"""" + result.input.deal_type + @"""" + ",";
                    postData += @"""error_yn""" + "*" + @"""" + result.error_yn + @"""" + ",";
                    postData += @"""error_code""" + "*" + @"""" + result.error_code + @"""" + ",";
                    postData += @"""error_message""" + "*" + @"""" + result.error_message + @"""" + ",";
                    postData += @"""scrap_count""" + "*" + @"""" + result.scrap_count + @"""" + ",";
                    postData += @"""data""" + "*" + outputString;
                    postData += @"}";

                    LogWriter.AddData("[SendAgentResult PostData] " + postData);

                    APISender.SendAgentResult(postData);
                }
                else
                {
                    // Taken in order, these checks leave isSuccess true only when scrap_count is
                    // above zero and the result lookup did not fail.
                    if (result.error_yn == "N")
                    {
                        isSuccess = true;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                    if (result.scrap_count > 0)
                    {
                        isSuccess = true;
                    }
                    else
                    {
                        isSuccess = false;
                    }
                    if (isError)
                    {
                        isSuccess = false;
                    }
                    if (isSuccess)
                    {
                        List<ScrapingResult> resultList = new List<ScrapingResult>();

                        if (resultList.Count == 0)
                        {
                            // 외화(712, 715) 의 경우 적재후에 하나의 수집된 거래처/은행에 대해 품목을 재수집한다.
                            resultList.Add(result);
                        }

                        // Deal types 712 and 715 whose flag2 equals "true" in any letter case get
                        // a second load on a cloned result with "_P" appended to deal_type.
                        if(result.input.deal_type == "712" || result.input.deal_type == "715")
                        {
                            if (!string.IsNullOrEmpty(result.input.flag2) && result.input.flag2.ToUpper() == "TRUE")
                            {
                                ScrapingResult p_result = (ScrapingResult)result.Clone();
                                p_result.input.deal_type = result.input.deal_type + "_P";
                                resultList.Add(p_result);
                                LogWriter.Add($"원본 데이터 분리 [목록:{result.input.deal_type}][품목:{p_result.input.deal_type}]");
                            }
                        }

                        int total_scrap_count = 0;

                        // Loads run in order and stop at the first null result, whose message the
                        // finally then applies to the status.
                        foreach (ScrapingResult r in resultList)
                        {
                            Class.DataGroup.LoadResult loadResult = ScrapingLoad(r);

                            if (loadResult == null)
                            {
                                isError = true;
                                updateMessage = "스크래핑 데이터 적재 중 에러가 발생하였습니다.";
                                break;
                            }
                            // Each load's counts are added onto the result's own load, overlap and
                            // DB counts, while scrap_count is replaced by the sum below. After a
                            // break, that sum covers only the loads that finished.
                            total_scrap_count += loadResult.scrap_count;
                            result.load_count += loadResult.load_count;
                            result.overlap_count += loadResult.overlap_count;
                            result.db_count += loadResult.db_count;


                        }
                        result.scrap_count = total_scrap_count;

                    }
                    else
                    {
                        LogWriter.Add("원본 적재 생략");
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.AddException(ex);
            }
            finally
            {
                // Outside "EB" mode, the job leaves ProgressChecker and gets its end status here
                // even if the handler threw. An earlier lookup or load error replaces the outcome
                // with ESE5100 and updateMessage.
                if (_InputWrapper.Gubun != "EB")
                {
                    ProgressChecker.Remove(result.input);

                    if (isError)
                    {
                        result.error_yn = "Y";
                        result.error_code = "ESE5100";
                        result.error_message = updateMessage;

                        LogWriter.Add(updateMessage);
                    }

                    try
                    {
                        APISender.UpdateScrapingStatus("E", result.input.grouping_id, result.input.company_code, result.input.scrap_no, result);
                    }
                    catch { }
                }

                logMessage = "===== ScrapingLoad 완료 =====" + Environment.NewLine;

                LogWriter.Add(logMessage);
                LogWriter.AddQuery(logMessage);

                DataGroup.IsScrapingLoadRun = false;

                // results(그룹)가 모두 없어지고 DSSM 의 마지막 handle 까지 완료된 상태가 되면 종료시킨다.
                if (!IsDSSMRun && DataGroup.Count() == 0)
                {
                    Thread.Sleep(1000);
                    Application.Exit();
                }
            }
        }

        #endregion

        #region ========== 폼 종료 이벤트 ==========

        /// <summary>
        /// Also raised by Application.Exit, so each exit path in this form runs this cleanup. Local
        /// rows are deleted before the checkers end, ProcessKill runs before ProcessChecker.End,
        /// and tray cleanup runs both first and last.
        /// </summary>
        private void Event_DSDMForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            TrayManager.CleanByGarbageIcon();

            Application.DoEvents();

            LogWriter.Add("데이터 삭제중...");
            DeleteData();

            LogWriter.Add("프로세스 종료중... ListChecker End");
            ScrapingChecker.End();

            LogWriter.Add("프로세스 종료중... ProgressChecker End");
            ProgressChecker.End();

            LogWriter.Add("프로세스 종료중... ProcessChecker End");
            ProcessChecker.ProcessKill();
            ProcessChecker.End();

            TrayManager.CleanByGarbageIcon();
            Application.DoEvents();

            LogWriter.Add("■■■ DSDM END ■■■" + Environment.NewLine);
            LogWriter.AddQuery("■■■ DSDM END ■■■" + Environment.NewLine);
            LogWriter.AddStatus("■■■ DSDM END ■■■" + Environment.NewLine);
        }

        #endregion

        #region ========== 트레이 이벤트 등 ==========

        /// <summary>
        /// On Yes, Application.Exit raises FormClosing, which does the cleanup.
        /// </summary>
        private void 종료ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("DSDM을 종료하시겠습니까?", "DSDM 종료", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                Thread.Sleep(1000);
                Application.Exit();
            }
        }

        /// <summary>
        /// Exceptions are caught so a bad message cannot escape the window procedure; only message
        /// numbers not handled here reach base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            try
            {
                switch (m.Msg)
                {
                    case WM_COPYDATA:
                        // GetLParam unmarshals the sender's structure and reads lpData as an ANSI
                        // string.
                        COPYDATASTRUCT cds = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
                        ReceiveMessage(cds.lpData);

                        break;
                    case WM_MESSAGE:
                        ProcessChecker.SignalTime = 0;
                        break;

                    default:
                        base.WndProc(ref m);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogWriter.AddException(ex);
            }
        }

        #endregion
    }
}
