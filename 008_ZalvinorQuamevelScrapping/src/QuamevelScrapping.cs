/*
 * Decrypts JSON requests from a web page and turns each one into certificate, scraping or
 * process-launch work on the local machine, returning a JSON result string. The constructor
 * creates the certificate manager and the logger. It picks the log and ini folders by whether the
 * running executable's path contains "QuamevelV". FunctionProxy restores ':' from '*', reads
 * "Method" and runs one switch case, most of them under a lock on eb_obj. The expense-bill cases
 * share the static EB_RESULT, EB_STATUS and EB_COUNT: RunExpenseBill launches the external
 * updater, SetEBResult collects and counts down, and GetEBResult returns and clears. QuoteArgument
 * escapes every value placed on a launched process's command line.
 */
using Melralia.BizOn.Scraping;
using Zalvinor.Quamevel.Log;
using Zalvinor.Quamevel.Library;
using System;
using System.Windows.Forms;
using Melralia.BizOn.Scraping.Interface;
using System.Data;
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zalvinor.Quamevel.Scrapping.Classes;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zalvinor.Quamevel.Scrapping
{
    public class QuamevelScrapping 
    {
        /// <summary>
        /// Assigned in the constructor and used by GetDriveList, GetCertFileInfo,
        /// CheckCertFilePassword and RegisterCertFile; it stays null if its own constructor throws,
        /// because that exception is only shown in a message box.
        /// </summary>
        DCloudCertManager dCloudCertManager;

        /// <summary>
        /// Static, so it is shared by every instance; it holds the raw Params text of each
        /// SetEBResult call in arrival order until GetEBResult swaps in a new list.
        /// </summary>
        static List<string> EB_RESULT = new List<string>();
        /// <summary>
        /// Set to true only when EB_COUNT reaches exactly zero. While it is true, RunExpenseBill
        /// launches nothing, and GetEBResult sets it back to false.
        /// </summary>
        static bool EB_STATUS = false;
        /// <summary>
        /// Results still expected for the current expense-bill batch. For example, a list of 3
        /// entries sets it to 3, and three SetEBResult calls bring it to 0. A fourth call drives it
        /// to -1 and leaves EB_STATUS unchanged.
        /// </summary>
        static int EB_COUNT = 0;

        /// <summary>
        /// Passed to every LogWrite call as the source type.
        /// </summary>
        readonly Type classType = typeof(QuamevelScrapping);
        
        /// <summary>
        /// Every lock statement in FunctionProxy uses this object, so for one instance at most one
        /// locked case runs at a time; AgentCheck and Version take no lock.
        /// </summary>
        private readonly object eb_obj = new object();

        /// <summary>
        /// Returned unchanged by the "Version" method.
        /// </summary>
        private readonly string VERSION = "20180712#00";

        /// <summary>
        /// Any failure during setup is shown in a message box instead of being thrown, so
        /// construction always completes.
        /// </summary>
        public QuamevelScrapping()
        {
            try
            {
                #region 인증서 관리 모듈 초기화
                dCloudCertManager = new DCloudCertManager();
                #endregion

                // systemDrive is used as a bare letter followed by ":\\". For example, "C" gives
                // C:\zalvinor\Quamevel\Logs\Scraping\.
                string logPath = string.Format("{0}:\\zalvinor\\Quamevel\\Logs\\Scraping\\", QuamevelScrappingUtil.systemDrive);
                string iniPath = string.Format("{0}:\\zalvinor\\Quamevel", QuamevelScrappingUtil.systemDrive); 

                // The same substring test on the executable path is repeated wherever an install
                // folder is chosen, so both variants stay in separate trees.
                if (Application.ExecutablePath.Contains("QuamevelV"))
                {
                    logPath = string.Format("{0}:\\zalvinor\\QuamevelV\\Logs\\Scraping\\", QuamevelScrappingUtil.systemDrive);
                    iniPath = string.Format("{0}:\\zalvinor\\QuamevelV", QuamevelScrappingUtil.systemDrive);
                }

                QuamevelLog.initLogger("ScrapingAgent", logPath, iniPath);
                QuamevelLog.Delete(logPath, 5);
                QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, "\r\n\r\nQuamevel ScrapingAgent Start");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }

        //Quamevel 서버 웹에서 사용하는 프록시
        public string FunctionProxy(string value)
        {
            // Stays empty when Method matches no case, so an unknown method returns an empty
            // string rather than an error code.
            string result = string.Empty;
            try
            {
                // Callers send colons encoded as '*', so every '*' is turned back into ':'. For
                // example, {"Method"*"AgentCheck"} becomes {"Method":"AgentCheck"}. This also
                // rewrites '*' inside values, which is why some cases re-parse DecryptValue with
                // narrower replacements.
                string DecryptValue = QuamevelScrappingUtil.AES_decrypt( value);
                string requestJson = DecryptValue.Replace("*", ":");

                // A decryption or parse failure goes to the outer catch and returns E001.
                JObject data = JObject.Parse(requestJson);

                // A well-formed object without "Method" returns E010 before any case runs.
                if (data.Property("Method") == null)
                {
                    result = JsonUtil.resultData("E010", "JSON 형식이 잘못되었습니다.");
                    return result;
                }

                string method = data.Property("Method").Value.ToString();

                switch (method)
                {
                    // 스크래핑 모듈 시작 체크

                    case "AgentCheck":
                        // Answers without a lock or any work, so it only reports that this agent
                        // is reachable.
                        result = JsonUtil.resultData("0000", "true");
                        break;

                    // 인증서 파일 위치 정보 조회
                    case "GetDriveList":
                        lock (eb_obj)
                        {
                            result = dCloudCertManager.GetDriveList();
                        }
                        break;

                    //드라입브 별 인증서 파일 정보 조회.
                    case "GetCertFileInfo":
                        lock (eb_obj)
                        {
                            // Params is read back as JSON text and parsed again to reach
                            // driveName.
                            JObject jobject = JObject.Parse(data.Property("Params").Value.ToString());

                            result = dCloudCertManager.GetCertFileInfoList(jobject.Property("driveName").Value.ToString());
                        }
                        break;

                    case "GetCertList":
                        lock (eb_obj)
                        {
                            ResultObject tempResultObject = null;

                            JObject jobject = JObject.Parse(data.Property("Params").Value.ToString());

                            string driveName = jobject.Property("driveName").Value.ToString();

                            // The caller sends only the drive letter; for example, "D" becomes
                            // "D:" before the certificate search.
                            driveName = driveName + ":";
                            DataTable list = Certification.GetCertList(driveName, "1", true);

                            // The library reports failure as a table named "ERROR" (in any case),
                            // with the message in the first cell; that message becomes an E001
                            // result.
                            if (list.TableName.Equals("ERROR", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Code and message are URL-encoded here, just as in the success
                                // branch.
                                tempResultObject = new ResultObject
                                {
                                    resultCode = HttpUtility.UrlEncode("E001"),
                                    resultMsg = HttpUtility.UrlEncode(list.Rows[0][0].ToString())
                                };
                            }
                            else
                            {
                                tempResultObject = new ResultObject
                                {
                                    resultCode = HttpUtility.UrlEncode("0000"),
                                    resultMsg = HttpUtility.UrlEncode(true.ToString())
                                };

                                // Each row becomes one certificate entry; columns 0 to 8 and 11
                                // are copied, and columns 9 and 10 are not read.
                                for (int i = 0; i < list.Rows.Count; i++)
                                {
                                    Certfilelist certItem = new Certfilelist
                                    {
                                        certName = list.Rows[i][0].ToString(),
                                        certFolderName = list.Rows[i][1].ToString(),
                                        NotBefore = list.Rows[i][2].ToString(),
                                        expiredDate = list.Rows[i][3].ToString(),
                                        caName = list.Rows[i][4].ToString(),
                                        ca = list.Rows[i][5].ToString(),
                                        certPolicy = list.Rows[i][6].ToString(),
                                        certInfo = list.Rows[i][7].ToString(),
                                        certPath = list.Rows[i][8].ToString(),
                                        certSerialNumber = list.Rows[i][11].ToString()
                                    };

                                    tempResultObject.certFileList.Add(certItem);
                                }
                            }
                            result = JsonUtil.SerializeJSon(tempResultObject);
                        }
                        break;
                    //인증서 비밀번호 체크
                    case "CheckCertFilePassword":
                        lock (eb_obj)
                        {
                            //사용자 인증 체크를 위한 모듈 업데이트.
                            QuamevelScrappingUtil.ScrappingUpdate();

                            // Restores ':' only where '*' sits between a closing quote and the
                            // start of a value ("*", "*{, "*[), so a '*' inside a string value is
                            // kept until it is handled below.
                            JObject jobject = JObject.Parse(DecryptValue.Replace("\"*\"", "\":\"").Replace("\"*{", "\":{").Replace("\"*[", "\":["));

                            JObject params_data = JObject.Parse(jobject.Property("Params").Value.ToString());

                            // The path's own '*' is turned into ':' here; for example,
                            // "C*\\certs\\x" becomes "C:\certs\x".
                            string certpath = params_data.Property("certPath").Value.ToString().Replace("*", ":");

                            var certfile = dCloudCertManager.GetCertFileInfo(new FileInfo(certpath));

                            // Positions match the array built in RunScrappingLibrary. Index 7
                            // carries "certName/expiredDate2", index 8 the password, and index 9
                            // (the usb_pin_no slot there) the first two characters of the path,
                            // such as "C:".
                            object[] settingdata =
                            {
                                "N",
                                "7",
                                "71",
                                "2",
                                "4",
                                "",
                                "",
                                HttpUtility.UrlDecode(certfile.certName + "/" + certfile.expiredDate2),
                                params_data.Property("certFilePassword").Value.ToString(),
                                certpath.Substring(0,2),
                                "00",
                                "",
                                "",
                                "",
                                "",
                                "",
                                "",
                                "",
                                ""
                            };

                            // Only the certificate name, expiry and drive are logged; the password
                            // is not.
                            QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, HttpUtility.UrlDecode(certfile.certName + "/" + certfile.expiredDate2));
                            QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, certpath.Substring(0, 2));


                            // The answer is the first cell of the first row of the returned table.
                            string certification = QuamevelScrappingUtil.RunScrappingLibrary(settingdata).Rows[0][0].ToString();

                            string resultCode = string.Empty;
                            string resultMsg = string.Empty;

                            QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, string.Format("결과 리턴값 : {0}", certification));

                            // "TRUE", compared case-insensitively, is the only success value.
                            if (certification.Equals("TRUE", StringComparison.CurrentCultureIgnoreCase))
                            {
                                resultCode = "0000";
                                resultMsg = "true";
                            }
                            else
                            {
                                // Failure text is expected as "[code]message". For example,
                                // "[E123]wrong" splits at ']' into "[E123" and "wrong", giving
                                // code E123 and message "wrong". Text with no ']' makes index 1
                                // throw, and the outer catch returns E001.
                                resultCode = certification.Split(']')[0].Replace("]", "").Replace("[", ""); //']'를 기준으로 나눈 것
                                resultMsg = certification.Split(']')[1]; //'메세지'

                                //라이브러리에서 '[코드]메세지' 로 리턴 해준 것.(아래는 로그 남기는 것.)
                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, string.Format("resultCode : {0}", resultCode));
                                QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, string.Format("resultMsg : {0}", resultMsg));
                            }

                            //라이브러리 내부에 등록되어있지 않은 인증서의 경우 결과값 없이 EIE8과 같은 오류 발생함.
                            if (certification.Contains("EIE8"))
                            {
                                // Overrides whatever code the split produced, then starts the
                                // AutoInstall executable from the install folder of the running
                                // variant.
                                resultCode = "E005";
                                resultMsg = "보안모듈이 설치되지 않았습니다.";
                                QuamevelScrappingUtil.ProcessStart(Application.ExecutablePath.Contains("QuamevelV")
                                    ? Path.GetFullPath(Path.Combine(QuamevelScrappingUtil.systemDrive + ":" + Path.DirectorySeparatorChar, "Zalvinor", "QuamevelV", "QuamevelVScrapping", "AutoInstall", "AutoInstall.exe"))
                                    : Path.GetFullPath(Path.Combine(QuamevelScrappingUtil.systemDrive + ":" + Path.DirectorySeparatorChar, "Zalvinor", "Quamevel", "QuamevelScrapping", "AutoInstall", "AutoInstall.exe")), "71", 0, true);
                            }


                            result = JsonUtil.resultData(resultCode, resultMsg);
                        }
                        break;
                    // 인증서 파일 등록
                    case "RegisterCertFile":
                        lock (eb_obj)
                        {
                            QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, string.Format("RegisterCertFile 시작"));

                            // Uses the same narrow restore as CheckCertFilePassword. certPath then
                            // has '*' turned to ':' and is URL-decoded, and scrappingApiURL gets
                            // only the '*' restore.
                            JObject jobject = JObject.Parse(JObject.Parse(DecryptValue.Replace("\"*\"", "\":\"").Replace("\"*{", "\":{").Replace("\"*[", "\":[")).Property("Params").Value.ToString());

                            // The manager's return value is passed back unchanged as the response.
                            result = dCloudCertManager.RegisterCertFile(
                                jobject.Property("CompanyCode").Value.ToString(),
                                jobject.Property("CompanyNo").Value.ToString(),
                                jobject.Property("certFilePassword").Value.ToString(),
                                jobject.Property("UserID").Value.ToString(),
                                HttpUtility.UrlDecode(jobject.Property("certPath").Value.ToString().Replace("*", ":")),
                                jobject.Property("scrappingApiURL").Value.ToString().Replace("*", ":"),
                                jobject.Property("hashKey").Value.ToString(), 
                                jobject.Property("tokenID").Value.ToString()
                                );
                        }
                        break;

                    // 스크래핑 프로세스 시작
                    case "RunScrappingProcess":
                        lock (eb_obj)
                        {
                            // 1. JSon 파싱
                            JsonObject jobject = JsonUtil.DeserializeJson<JsonObject>(DecryptValue.Replace("\"*\"", "\":\"").Replace("\"*{", "\":{").Replace("\"*[", "\":[").Replace("\"*", "\":")); 

                            // 2. The credentials stay encrypted on the command line: DSDM decrypts them as it reads the request.

                            // 3. Argument 값 생성
                            string Arguments = QuoteArgument("{\"Gubun\":" + JsonConvert.ToString(jobject.Params.Gubun ?? string.Empty) + ",\"ScrappingList\":" + JsonUtil.SerializeJSon(jobject.Params.ScrappingList) + "}");

                            // 4. 프로세스 시작
                            ProcessStartInfo info = new ProcessStartInfo();

                            // Default updater path under the system drive; the next test switches
                            // it to the QuamevelV tree.
                            info.FileName = Path.GetFullPath(Path.Combine(QuamevelScrappingUtil.systemDrive + ":" + Path.DirectorySeparatorChar, "Zalvinor", "Quamevel", "QuamevelScrapping", "DSDM.Updater.exe"));
                            if (Application.ExecutablePath.Contains("QuamevelV"))
                            {
                                info.FileName = Path.GetFullPath(Path.Combine(QuamevelScrappingUtil.systemDrive + ":" + Path.DirectorySeparatorChar, "Zalvinor", "QuamevelV", "QuamevelVScrapping", "DSDM.Updater.exe"));
                            }

                            // Passes four positional arguments, each quoted: the request JSON, the
                            // token, the URL after '*' restore and URL decoding, and the hash key.
                            // Gubun goes through JsonConvert.ToString, so quotes inside it are
                            // escaped and null becomes "".
                            info.Arguments = string.Format("{0} {1} {2} {3}", Arguments, QuoteArgument(jobject.Params.TokenID), QuoteArgument(HttpUtility.UrlDecode(jobject.Params.Url.Replace("*", ":"))), QuoteArgument(jobject.Params.hashKey));

                            // Process.Start does not wait, so the "true" below means the updater
                            // was launched, not that scraping finished.
                            Process.Start(info);

                            result = JsonUtil.resultData("0000", "true");
                        }
                        break;

                    // Unlike RunScrappingProcess, this case deserializes requestJson, where every
                    // '*' is already ':', so Url below is only URL-decoded.
                    case "RunExpenseBill":
                        lock (eb_obj)
                        {
                            // 1. JSon 파싱
                            JsonObject jobject = JsonUtil.DeserializeJson<JsonObject>(requestJson);
                            
                            // EB_STATUS is false both before a batch and while it runs, so a
                            // launch is skipped only while finished results wait to be read. A
                            // call during a running batch launches again and resets EB_COUNT.
                            if (!EB_STATUS)
                            {
                                // The number of SetEBResult calls needed before EB_STATUS turns
                                // true.
                                EB_COUNT = jobject.Params.ScrappingList.Count;

                                // 2. The credentials stay encrypted on the command line: DSDM decrypts them as it reads the request.

                                // 3. Argument 값 생성
                                string Arguments = QuoteArgument("{\"Gubun\":\"EB\", \"ScrappingList\":" + JsonUtil.SerializeJSon(jobject.Params.ScrappingList) + "}");

                                // 4. 프로세스 시작
                                ProcessStartInfo info = new ProcessStartInfo();

                                info.FileName = Path.GetFullPath(Path.Combine(QuamevelScrappingUtil.systemDrive + ":" + Path.DirectorySeparatorChar, "Zalvinor", "Quamevel", "QuamevelScrapping", "DSDM.Updater.exe"));
                                if (Application.ExecutablePath.Contains("QuamevelV"))
                                {
                                    info.FileName = Path.GetFullPath(Path.Combine(QuamevelScrappingUtil.systemDrive + ":" + Path.DirectorySeparatorChar, "Zalvinor", "QuamevelV", "QuamevelVScrapping", "DSDM.Updater.exe"));
                                }

                                info.Arguments = string.Format("{0} {1} {2} {3}", Arguments, QuoteArgument(jobject.Params.TokenID), QuoteArgument(HttpUtility.UrlDecode(jobject.Params.Url)), QuoteArgument(jobject.Params.hashKey));

                                Process.Start(info);

                                result = JsonUtil.resultData("0000", "true");
                            }
                            else
                            {
                                // Gives the same reply as a launch, so the caller cannot tell the
                                // two paths apart.
                                result = JsonUtil.resultData("0000", "true");
                            }
                        }
                        break;
                    case "SetEBResult":
                        lock (eb_obj)
                        {
                            // Stores the Params value as text, exactly as received, one entry per
                            // call.
                            EB_RESULT.Add(data.Property("Params").Value.ToString());

                            EB_COUNT--;

                            // Only exact equality marks the batch complete.
                            if(EB_COUNT ==0)
                            {
                                EB_STATUS = true;
                            }

                            result = JsonUtil.resultData("0000", "true");
                        }
                        break;
                    case "GetEBResult":
                        lock (eb_obj)
                        {
                            // Returns the collected results with the completion flag as the
                            // message, then clears both.
                            ResultObjectEB resultValue = new ResultObjectEB();
                            resultValue.dataList = EB_RESULT;
                            resultValue.resultCode = "0000";
                            resultValue.resultCode = HttpUtility.UrlEncode("0000");
                            // The flag is "True" or "False"; '+' is replaced with "%20" to match
                            // space encoding elsewhere.
                            resultValue.resultMsg = HttpUtility.UrlEncode(EB_STATUS.ToString()).Replace("+", "%20");

                            result = JsonUtil.SerializeJSon(resultValue);

                            // The serialized result above already holds the old list, so swapping
                            // in a fresh list does not affect the reply. EB_COUNT is not reset
                            // here.
                            EB_RESULT = null;
                            EB_RESULT = new List<string>();

                            EB_STATUS = false;
                        }
                        break;
                    case "ExpenseBillStatus":
                        lock (eb_obj)
                        {
                            // Reads the flag without changing anything, so it can be polled before
                            // GetEBResult.
                            result = JsonUtil.resultData("0000", EB_STATUS.ToString());
                        }
                        break;
                    

                    // 스크래핑 프로세스 시작
                    case "RunScrappingLibrary":
                        lock (eb_obj)
                        {
                            // Called before running the library, as in CheckCertFilePassword.
                            QuamevelScrappingUtil.ScrappingUpdate();

                            // 1. JSon 파싱
                            JsonObject jobject = JsonUtil.DeserializeJson<JsonObject>(requestJson);

                            // One table per ScrappingList entry, in request order; the library
                            // runs synchronously inside this process.
                            List<DataTable> dt_list = new List<DataTable>();
                            // 2. Scrapping 라이브러리 호출

                            foreach (ScrappingInfo scrappingInfo in jobject.Params.ScrappingList)
                            {
                                // Each password field is AES-decrypted only when it is non-empty,
                                // so null or empty passes through unchanged. A null usb_pin_no
                                // makes Replace throw, which returns E001.
                                object[] settingdata =
                                {
                                    scrappingInfo.cb_type,
                                    scrappingInfo.service_type,
                                    scrappingInfo.cb_code,
                                    scrappingInfo.search_type,
                                    scrappingInfo.certification_type,
                                    scrappingInfo.login_id,
                                    String.IsNullOrEmpty(scrappingInfo.login_password) ? scrappingInfo.login_password : QuamevelScrappingUtil.AES_decrypt_Scrapping(scrappingInfo.login_password),
                                    scrappingInfo.certification_name,
                                    String.IsNullOrEmpty(scrappingInfo.certification_password) ? scrappingInfo.certification_password : QuamevelScrappingUtil.AES_decrypt_Scrapping(scrappingInfo.certification_password),
                                    HttpUtility.UrlDecode(scrappingInfo.usb_pin_no.Replace("*", ":")),
                                    scrappingInfo.deal_type,
                                    scrappingInfo.cb_no,
                                    scrappingInfo.start_date,
                                    scrappingInfo.end_date,
                                    String.IsNullOrEmpty(scrappingInfo.cb_password) ? scrappingInfo.cb_password : QuamevelScrappingUtil.AES_decrypt_Scrapping(scrappingInfo.cb_password),
                                    scrappingInfo.biz_no,
                                    scrappingInfo.flag1,
                                    scrappingInfo.flag2,
                                    scrappingInfo.flag3
                                };
                                
                                // The PIN value is logged only when present; passwords are never
                                // logged.
                                if (settingdata[9].ToString() !="")
                                {
                                    QuamevelLog.LogWrite(classType, QuamevelLog.Level.DEBUG, string.Format("usb_pin_no : {0}", settingdata[9].ToString()));
                                }

                                DataTable settingvalue = QuamevelScrappingUtil.RunScrappingLibrary(settingdata);

                                dt_list.Add(settingvalue);
                            }

                            // The table list is serialized to JSON text and sent as the message
                            // string, so callers parse it a second time.
                            result = JsonUtil.resultData("0000", JsonUtil.SerializeJSon(dt_list));
                        }
                        break;

                    case "SetupSecurityModule":
                        {
                            lock (eb_obj)
                            {
                                // Params.param is forwarded unchanged as the installer's argument.
                                JObject jobject = JObject.Parse(data.Property("Params").Value.ToString());
                                if (Application.ExecutablePath.Contains("QuamevelV"))
                                {
                                    QuamevelScrappingUtil.ProcessStart(Path.GetFullPath(Path.Combine(QuamevelScrappingUtil.systemDrive + ":" + Path.DirectorySeparatorChar, "Zalvinor", "QuamevelV", "QuamevelVScrapping", "AutoInstall", "AutoInstall.exe")), jobject.Property("param").Value.ToString(), 0, true);
                                }
                                else
                                {
                                    QuamevelScrappingUtil.ProcessStart(Path.GetFullPath(Path.Combine(QuamevelScrappingUtil.systemDrive + ":" + Path.DirectorySeparatorChar, "Zalvinor", "Quamevel", "QuamevelScrapping", "AutoInstall", "AutoInstall.exe")), jobject.Property("param").Value.ToString(), 0, true);
                                }
                                result = JsonUtil.resultData("0000", "true");
                            }
                        }
                        break;
                    case "CheckScrappingProcess":
                        {
                            lock (eb_obj)
                            {
                                // Any one of the three process names being present reports "true".
                                if (QuamevelScrappingUtil.IsProcessStart("DSDM.Updater") || QuamevelScrappingUtil.IsProcessStart("DSDM") || QuamevelScrappingUtil.IsProcessStart("DSSM"))
                                {
                                    result = JsonUtil.resultData("0000", "true");
                                }
                                else
                                {
                                    result = JsonUtil.resultData("0000", "false");
                                }
                            }
                        }
                        break;
                    case "Version":
                        {
                            // Needs no lock because VERSION never changes.
                            result = JsonUtil.resultData("0000", VERSION);
                        }
                        break;
                }
            }
            catch(Exception e)
            {
                // Every exception in any case produces the same generic E001 reply; the details go
                // only to the error log.
                result = JsonUtil.resultData("E001", "시스템 에러입니다.");

                QuamevelLog.LogWrite(classType, QuamevelLog.Level.ERROR, string.Format("FunctionProxy 오류 발생 : {0}", e.ToString()));
            }
            return result;
        }

        /// <summary>
        /// Quotes one argument using the Windows command-line parsing rules, so the launched
        /// process receives the exact original string.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Null or empty becomes "" so the argument still occupies its position.
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }
            // Values with no space, tab, newline, vertical tab or quote are returned as-is; for
            // example, C:\dir\ stays unchanged.
            if (value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                // Backslashes are only counted here; how many to write depends on the next
                // character.
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    // Backslashes before a quote are doubled and one more escapes the quote. For
                    // example, \" becomes \\\".
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes before any other character are literal and are copied as
                    // counted.
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they do not escape the closing quote. For
            // example, C:\my dir\ becomes "C:\my dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
