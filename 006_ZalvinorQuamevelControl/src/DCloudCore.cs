/*
 * Starts, reconnects and tears down remote client sessions of four kinds (CloudApp,
 * PlatformManager, PreData and VDI) and sends application launch commands to them. The shared
 * state lives in static fields: the ConnectionInfo singleton, one DCloudHelper, the starters, the
 * last close code and three init flags. Init, ReConnection, InitPlatformManager and InitPreData
 * each set up ConnectionInfo, create a new helper and start its session timer, then hand off to
 * ConnectionStart or RunPreDataSmartA, which open the remote forms on STA threads. When a form
 * closes, its recorded close code goes to Form_CloseEvent, which chooses between Disconnection,
 * ReConnection and a warning form. Disconnection stops every starter, logs out, and may open a
 * log-off channel and wait for it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zalvinor.Quamevel.Library.Classes;
using Zalvinor.Quamevel.Library;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Threading;

namespace Zalvinor.Quamevel.Control
{
    /// <summary>
    /// Nearly all state is static, so every DCloudCore in the process shares the same
    /// connectionInfo, helper, starters, close code and init flags. The lock objects, the PreData
    /// starter and the printer thread are per instance, so two instances do not serialize their
    /// Init or Disconnection calls against each other.
    /// </summary>
    public class DCloudCore
    {
        #region Object

        /// <summary>
        /// Held by Init and ReConnection, so a reconnect started from a form-close handler cannot
        /// overlap a fresh CloudApp start on this instance.
        /// </summary>
        readonly object initCloudAppObj = new object();
        readonly object initWaitObj = new object();
        /// <summary>
        /// Held by InitPreData around its whole start sequence.
        /// </summary>
        readonly object initPreDataObj = new object();
        /// <summary>
        /// Held by InitPlatformManager. Its lock sits inside the try, so an exception thrown under
        /// the lock releases it before the catch logs E023.
        /// </summary>
        readonly object initPlatformManagerObj = new object();
        /// <summary>
        /// Held by Disconnection and by both log-off channel handlers. The channel handlers
        /// therefore run their DcloudHelper_CloseEvent only after Disconnection's teardown block
        /// has released it.
        /// </summary>
        readonly object disconnectionObj = new object();

        #endregion
        #region 변수

        /// <summary>
        /// Cached reference to the ConnectionInfo singleton. Init and ReConnection call
        /// ConnectionInfo.Close and then Instance(...) and store the new instance here. The
        /// PlatformManager and PreData starts store a new one only when no instance exists yet.
        /// </summary>
        private static ConnectionInfo connectionInfo;
        private static DCloudHelper dcloudHelper;
        private static CloudAppStarter cloudAppStarter;
        private static VDIStarter vdiStarter;
        private static PlatformManagerStarter platformManagerStarter;
        /// <summary>
        /// Last disconnect reason. The CloudApp and PlatformManager form events set it, and
        /// SendData sets 1014 when a send times out. ShowReconnectionPopup reads it to choose its
        /// text, and Form_CloseEvent reads it to choose an action. No code in this class sets it
        /// back to 0, so it keeps its value until the next event writes a new one.
        /// </summary>
        private static int closeCode;
        private Thread GetPrinterInfoThread;
        /// <summary>
        /// Set to true as soon as ConnectionCloudApp has started the form thread. The form close
        /// handler, the CloudApp status clear and DcloudHelper_CloseEvent set it back to false.
        /// While it is true, Init and ReConnection do nothing and return an empty string.
        /// </summary>
        private static bool isCloudAppInitSuccess;
        /// <summary>
        /// Set to true in ConnectionPreData just before the PreData form runs, and cleared when
        /// that form closes. Disconnection closes ConnectionInfo only when this flag and the other
        /// two are all false.
        /// </summary>
        private static bool isPreDataInitSuccess;
        /// <summary>
        /// Set to true once the PlatformManager form thread starts. While it is true,
        /// InitPlatformManager skips the start and sends the app ID through RunVirtualApplication
        /// instead.
        /// </summary>
        private static bool isPlatformManagerInitSuccess;
        #endregion

        #region 속성

        /// <summary>
        /// 접속 중 여부
        /// </summary>
        public bool IsConnecting => connectionInfo?.IsConnecting ?? false;

        /// <summary>
        /// 초기화 성공 여부
        /// </summary>
        public bool IsInitSuccess => connectionInfo?.IsVirtualChannelConnection ?? false;

        /// <summary>
        /// 과거데이터조회 실행 여부
        /// </summary>
        public bool IsPreDataConnected => connectionInfo?.IsPreDataSmartARun ?? false;

        /// <summary>
        /// 플랫폼관리자 실행 여부
        /// </summary>
        public bool IsPlatformManagerConnected => connectionInfo?.IsPlatformManagerRun ?? false;

        /// <summary>
        /// Created again by each RunPreDataMstsc call and set to null by the PreData form's
        /// FormClosed handler. Disconnection detaches from it only while it is non-null.
        /// </summary>
        private Form_PreDataMSTSCStarter form_PreDataMSTSCStarter;

        /// <summary>
        /// A non-null value means a reconnection popup is in progress, and ShowReconnectionPopup
        /// then returns "running" at once. The setter is public and static, so code outside this
        /// class can also clear it.
        /// </summary>
        public static Form_Confirm2 form_Reconnection
        {
            get; set;
        }

        #endregion

        #region 이벤트

        /// <summary>
        /// Takes no arguments. DcloudHelper_CloseEvent raises DisconnectionEvent in cases 0 and 1
        /// after ConnectionInfo has been closed. The event starts with an empty delegate, so
        /// raising it with no subscribers does not throw.
        /// </summary>
        public delegate void Disconnection_Event();

        /// <summary>
        /// Quamevel.exe 의 Disconnection 메서드 실행용
        /// </summary>
        public event Disconnection_Event DisconnectionEvent = delegate { };

        #endregion

        #region 메서드

        /// <summary>
        /// 초기화 - CloudApp
        /// </summary>
        /// <param name="randomKey"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="tokenID"></param>
        /// <param name="url"></param>
        /// <param name="userID"></param>
        /// <param name="autoConnection"></param>
        /// <param name="companyNo"></param>
        /// <param name="employeeNo"></param>
        /// <param name="hashKey"></param>
        /// <returns></returns>
        public string Init(string randomKey, string sequenceNumber, string tokenID, string url, string userID, 
            string autoConnection, string companyNo, string employeeNo, string hashKey)
        {
            // If CloudApp is already initialized, the guarded block is skipped and this empty
            // string is returned. RunVirtualApplication reads any result other than "true" as "do
            // not retry".
            string result = string.Empty;

            lock (initCloudAppObj)
            {
                try
                {
                    // Repeated Init calls while a CloudApp form thread is running are no-ops. The
                    // flag is cleared only by the close and teardown paths.
                    if (!isCloudAppInitSuccess)
                    {
                        // The old singleton is closed before Instance(...) so that the new
                        // credentials, URL and hash key replace the previous ones rather than
                        // being ignored by an existing instance.
                        ConnectionInfo.Close();
                        connectionInfo = ConnectionInfo.Instance(randomKey, sequenceNumber, tokenID, url, userID, autoConnection, companyNo, employeeNo, hashKey);

                        // IsConnecting is set before any network work, so the IsConnecting
                        // property reports true during the whole start. Disconnection and the
                        // status clear set it back to false.
                        connectionInfo.IsConnecting = true;

                        // The current process ID is written only to the local log. The remote log
                        // line carries the server URL alone.
                        var processId = System.Diagnostics.Process.GetCurrentProcess().Id;
                        connectionInfo.quamevelLog.logger.Info($"{connectionInfo.ServerURL} CloudApp Start : {processId}");
                        connectionInfo.LogSystemSend($"{connectionInfo.ServerURL} CloudApp Start");

                        // The new helper replaces the static one that every other method uses,
                        // including the printer lookup started on the next thread and the session
                        // timer.
                        dcloudHelper = new DCloudHelper();

                        //프린터 정보 찾기
                        StartGetPrinterInfo();

                        // The printer lookup runs on its own thread, so the session timer starts
                        // without waiting for it. GetPrinterInfo's send then waits, inside
                        // SendData, until the CloudApp virtual channel is up.
                        dcloudHelper.SessionTimerStart();

                        // The system session and power events are hooked only when neither
                        // PlatformManager nor PreData is up, because those starts would already
                        // have hooked them. Removing each handler before adding it keeps a single
                        // subscription of this instance's handlers across repeated Inits.
                        if (!isPlatformManagerInitSuccess && !isPreDataInitSuccess)
                        {
                            Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
                            Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
                            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                        }

                        // ConnectionStart returns "true" when the helper accepts the connection
                        // info and the form has been launched. Otherwise it returns the helper's
                        // own string, E033 JSON when there is no internet, or a code chosen from
                        // the failing method.
                        result = ConnectionStart("CloudApp");
                    }
                }
                catch (Exception ex)
                {
                    // The null-conditional calls are needed because the exception may come before
                    // connectionInfo is assigned, or from Instance itself. The caller always
                    // receives E021 JSON here, whatever the cause.
                    connectionInfo?.quamevelLog.logger.Error($"초기화 오류 발생 : {ex.Message}");
                    WebServicesUtil.RequestLogSystem(connectionInfo?.ServerURL, connectionInfo?.UserID,
                        connectionInfo?.TokenID, "E021", $"초기화 오류 발생 : {ex.ToString()}", connectionInfo?.HashKey);
                    result = JsonUtil.resultData("E021", Library.Properties.Resources.CloudApp_Init_Failed);
                }
            }
            return result;
        }
        /// <summary>
        /// 재접속 - CloudApp
        /// </summary>
        /// <param name="randomKey"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="tokenID"></param>
        /// <param name="url"></param>
        /// <param name="userID"></param>
        /// <param name="autoConnection"></param>
        /// <param name="companyNo"></param>
        /// <param name="employeeNo"></param>
        /// <param name="hashKey"></param>
        /// <returns></returns>
        public string ReConnection(string randomKey, string sequenceNumber, string tokenID, string url, string userID,
            string autoConnection, string companyNo, string employeeNo, string hashKey)
        {
            // As in Init, an empty string comes back when CloudApp is still marked initialized.
            // Form_CloseEvent calls this method only after the form's FormClosed handler has
            // cleared that flag.
            string result = string.Empty;

            lock (initCloudAppObj)
            {
                try
                {
                    if (!isCloudAppInitSuccess)
                    {
                        // Logs through the old connectionInfo before it is replaced, so
                        // ReConnection needs an earlier start. If connectionInfo is null, the
                        // NullReferenceException is caught below and E021 is returned.
                        connectionInfo.quamevelLog.logger.Info($"{connectionInfo.ServerURL} CloudApp 재접속 Start");
                        connectionInfo.LogSystemSend($"{connectionInfo.ServerURL} CloudApp 재접속 Start");

                        // Form_CloseEvent passes the current connectionInfo values as arguments,
                        // so the rebuilt singleton normally carries the same credentials as
                        // before.
                        ConnectionInfo.Close();
                        connectionInfo = ConnectionInfo.Instance(randomKey, sequenceNumber, tokenID, url, userID, autoConnection, companyNo, employeeNo, hashKey);
                        // A fresh helper is created before the popup because ShowReconnectionPopup
                        // calls dcloudHelper.IsSessionStatus once the internet is back.
                        dcloudHelper = new DCloudHelper();

                        // Blocks this thread until the internet returns and the session check has
                        // finished, or until the user cancels the popup.
                        result = ShowReconnectionPopup();

                        // Only "success" (compared case-insensitively) continues the reconnect.
                        // "running", "fail" and anything else are returned to the caller
                        // unchanged.
                        if (result.Equals("success", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Unlike Init, IsConnecting is set only after the popup reports
                            // success, so a cancelled reconnect leaves it as Disconnection or the
                            // status clear left it.
                            connectionInfo.IsConnecting = true;

                            StartGetPrinterInfo();

                            dcloudHelper.SessionTimerStart();

                            if (!isPlatformManagerInitSuccess && !isPreDataInitSuccess)
                            {
                                Microsoft.Win32.SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
                                Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                                Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
                                Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                            }

                            // From here the reconnect follows the same path as a first start, so a
                            // helper failure or a lost network leads to Disconnection inside
                            // ConnectionStart.
                            result = ConnectionStart("CloudApp");
                        }
                    }
                }
                catch (Exception ex)
                {
                    connectionInfo?.quamevelLog.logger.Error($"재접속 오류 발생 : {ex.Message}");
                    WebServicesUtil.RequestLogSystem(connectionInfo?.ServerURL, connectionInfo?.UserID,
                        connectionInfo?.TokenID, "E021", $"초기화 오류 발생 : {ex.ToString()}", connectionInfo?.HashKey);
                    result = JsonUtil.resultData("E021", Library.Properties.Resources.CloudApp_Init_Failed);
                }
            }

            return result;
        }

        //인터넷 끊어짐
        public string ShowReconnectionPopup()
        {
            // Returns "success", "fail" or "running". An exception closes the popup and is then
            // rethrown to ReConnection, whose catch turns it into E021.
            try
            {
                // A second caller arriving while a popup exists gets "running" straight away and
                // does not wait for the first reconnect to finish.
                if(form_Reconnection != null)
                {
                    return "running";
                }

                // closeCode holds the last disconnect reason recorded by the forms or by SendData.
                // 1016 and 1014 get their own popup text, and every other code the lost connection's.
                // The second line stays empty: the popup asks nothing.
                if (closeCode == 1016)
                {
                    form_Reconnection = new Form_Confirm2("디스플레이 변경이 감지되어서 다시 접속중입니다.", "", connectionInfo?.ServerDomain);
                }
                else if (closeCode == 1014)
                {
                    form_Reconnection = new Form_Confirm2("앱 실행 명령 전송에 실패해서 다시 접속중입니다.", "", connectionInfo?.ServerDomain);
                }
                else
                {
                    form_Reconnection = new Form_Confirm2("네트워크 연결이 끊어져서 다시 접속중입니다.", "", connectionInfo?.ServerDomain);
                }

                // ShowDialog runs a modal message loop, so the popup gets its own STA thread. This
                // thread is then free to poll the network, and the popup thread is not a
                // background thread, so the process keeps running while the dialog is open.
                Thread popupThread = new Thread(() =>
                {
                    form_Reconnection.TopMost = true;
                    form_Reconnection.TopLevel = true;
                    form_Reconnection.ShowDialog();
                });
                popupThread.SetApartmentState(ApartmentState.STA);
                popupThread.IsBackground = false;
                popupThread.Start();

                connectionInfo.quamevelLog.logger.Info("인터넷 연결 상태 확인 시작");

                // Counts failed 10 ms polls. At 6000 a "not connected" line is logged and the
                // count starts again, so these lines are at least 60 seconds apart.
                var logcnt = 0;
                // The loop ends only through the popup's IsCancel or through a return inside it.
                // With no network and no cancel it keeps polling.
                while (!form_Reconnection.IsCancel)
                {
                    Thread.Sleep(10);

                    if (WebServicesUtil.IsInternetConnected())
                    {
                        connectionInfo.quamevelLog.logger.Info("인터넷 연결 확인 완료. 세션만료 체크 시작");
                        connectionInfo.LogSystemSend("인터넷 연결 확인 완료. 세션만료 체크 시작");

                        // The cancel handler is attached only once the network is back. From then
                        // on, its 취소 disconnects the CloudApp session.
                        form_Reconnection.ConnectionCloseEvent += Form_Reconnection_ConnectionCloseEvent;
                        // IsSessionStatus returns the literal "true" when the session is valid.
                        // Any other string is treated as a JSON ResultObject.
                        string result = dcloudHelper.IsSessionStatus("CloudApp");

                        if (!result.Equals("true"))
                        {
                            // The popup is closed and cleared before the result is parsed, so a
                            // later disconnect can open a new popup.
                            form_Reconnection.Close();
                            form_Reconnection = null;

                            Library.Classes.ResultObject resultObject = Library.JsonUtil.DeserializeJson<Library.Classes.ResultObject>(result);
                            // Only E031, E033 and E034 show a warning form. Any other code returns
                            // "fail" with no message to the user.
                            switch (resultObject.resultCode)
                            {
                                case "E031":
                                    ExecuteForm.Run_WaringForm("E031", Library.Properties.Resources.UserInfo_Get_Failed);
                                    break;
                                case "E033":
                                    ExecuteForm.Run_WaringForm("E033", Library.Properties.Resources.User_Network_Unstable);
                                    break;
                                case "E034":
                                    ExecuteForm.Run_WaringForm("E034", "");
                                    break;
                            }
                            return "fail";
                        }

                        // On success the popup is not closed here and form_Reconnection stays set.
                        // ConnectionCloseEvent has already been attached at this point, so the
                        // popup's 취소 now ends the session.
                        return "success";
                    }
                    else
                    {
                        // Example: with the network down for 2 minutes, this branch logs about
                        // twice, once near 60 seconds and once near 120 seconds.
                        if (logcnt == 6000)
                        {
                            connectionInfo.quamevelLog.logger.Info("인터넷 연결 안됨");
                            connectionInfo.LogSystemSend("인터넷 연결 안됨");
                            logcnt = 0;
                        }
                        logcnt++;
                    }
                }

                // Reached when the user cancels before the internet is found. ReConnection then
                // skips the restart.
                return "fail";
            }
            catch (Exception ex)
            {
                // The popup is closed and cleared before rethrowing, so the "running" guard does
                // not block the next reconnect attempt.
                form_Reconnection.Close();
                form_Reconnection = null;
                throw ex;
            }
        }

        private void Form_Reconnection_ConnectionCloseEvent()
        {
            // 확인 only closes the popup while the client reconnects; 취소 ends the session.
            if (form_Reconnection?.IsCancel ?? false)
            {
                // "ReConnectionCancel" matches neither log-off case in Disconnection, so no
                // log-off channel is opened and Disconnection returns without waiting.
                Disconnection("false", "false", "ReConnectionCancel", "CloudApp_FormClosing");
            }
        }

        /// <summary>
        /// 초기화 - PlatformManager
        /// </summary>
        /// <param name="randomKey"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="tokenID"></param>
        /// <param name="url"></param>
        /// <param name="userID"></param>
        /// <param name="autoConnection"></param>
        /// <param name="companyNo"></param>
        /// <param name="employeeNo"></param>
        /// <param name="hashKey"></param>
        /// <param name="appID"></param>
        public string InitPlatformManager(string randomKey, string sequenceNumber, string tokenID, string url, string userID, string autoConnection, 
            string companyNo, string employeeNo, string hashKey, string appID)
        {
            // An empty string is returned when no branch assigns a result. That cannot happen
            // here, because both the start branch and the RunVirtualApplication branch set it.
            string result = string.Empty;

            // Run_StatusForm is called before the lock is taken, so a caller that is waiting for
            // the lock has already called it too.
            ExecuteForm.Run_StatusForm();

            try
            {
                lock (initPlatformManagerObj)
                {
                    // The first call starts the PlatformManager connection. Later calls, while its
                    // form thread is marked started, send appID as a "platform" launch through
                    // RunVirtualApplication, which waits for that channel in SendData.
                    if (!isPlatformManagerInitSuccess)
                    {
                        // An existing singleton, for example one made by Init for CloudApp, is
                        // kept as it is, and these credential parameters are then ignored.
                        if (ConnectionInfo.Instance() == null)
                        {
                            connectionInfo = ConnectionInfo.Instance(randomKey, sequenceNumber, tokenID, url, userID, autoConnection, companyNo,
                                employeeNo, hashKey);
                        }
                        // Set on every start call, even when the singleton already existed, so the
                        // latest appID is the one stored for the PlatformManager connection.
                        connectionInfo.AppID_PlatformManager = appID;

                        connectionInfo.quamevelLog.logger.Info($"{connectionInfo.ServerURL} PlatformManager Start");
                        connectionInfo.LogSystemSend($"{connectionInfo.ServerURL} PlatformManager Start");

                        // Replaces the shared helper even when CloudApp is running. Later CloudApp
                        // calls then use this new helper and its timer.
                        dcloudHelper = new DCloudHelper();

                        dcloudHelper.SessionTimerStart();

                        // The system events are hooked only when neither CloudApp nor PreData is
                        // up. This path adds the handlers without removing them first.
                        if(!isCloudAppInitSuccess && !isPreDataInitSuccess)
                        {
                            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
                            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                        }

                        result = ConnectionStart("PlatformManager");
                    }
                    else
                    {
                        // The full set of connection parameters is passed on because
                        // RunVirtualApplication calls Init when no helper exists.
                        result = RunVirtualApplication(appID, "platform", "", randomKey, sequenceNumber, tokenID, url, userID, autoConnection, companyNo, employeeNo, hashKey);
                    }
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error($"플랫폼관리자 초기화 오류 발생 : {ex.Message}");
                WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID,
                    connectionInfo.TokenID, "E023", $"플랫폼관리자 초기화 오류 발생 : {ex.ToString()}", connectionInfo.HashKey);
                // The flag is cleared so that the next call retries the full start. The caller
                // receives the plain resource text here, not JSON.
                isPlatformManagerInitSuccess = false;
                result = Library.Properties.Resources.CloudApp_Init_Failed;
            }

            return result;
        }

        /// <summary>
        /// 초기화 - PreData
        /// </summary>
        /// <param name="randomKey"></param>
        /// <param name="sequenceNumber"></param>
        /// <param name="tokenID"></param>
        /// <param name="url"></param>
        /// <param name="userID"></param>
        /// <param name="autoConnection"></param>
        /// <param name="companyNo"></param>
        /// <param name="employeeNo"></param>
        /// <param name="hashKey"></param>
        /// <param name="year"></param>
        /// <param name="defaultGisu"></param>
        /// <param name="preDataGisu"></param>
        /// <param name="ccode"></param>
        /// <param name="cname"></param>
        public string InitPreData(string randomKey, string sequenceNumber, string tokenID, string url, string userID, string autoConnection,
            string companyNo, string employeeNo, string hashKey, string year, string defaultGisu,
            string preDataGisu, string ccode, string cname)
        {
            // Returns the empty string when PreData is already marked initialized, "true" once the
            // connect thread has started, or an error text.
            string result = string.Empty;

            // As in InitPlatformManager, Run_StatusForm is called before the lock is taken.
            ExecuteForm.Run_StatusForm();

            lock (initPreDataObj)
            {
                try
                {
                    if (!isPreDataInitSuccess)
                    {
                        // A new singleton is built only when none exists. The Close call inside
                        // this branch therefore acts on an absent instance.
                        if (ConnectionInfo.Instance() == null)
                        {
                            ConnectionInfo.Close();
                            connectionInfo = ConnectionInfo.Instance(randomKey, sequenceNumber, tokenID, url, userID, autoConnection, companyNo,
                                employeeNo, hashKey);
                        }

                        connectionInfo.quamevelLog.logger.Info($"{connectionInfo.ServerURL} DCloud Start");
                        connectionInfo.LogSystemSend($"{connectionInfo.ServerURL} DCloud Start");

                        // PreData gets its own new helper, which replaces the shared one used by
                        // the CloudApp and PlatformManager paths.
                        dcloudHelper = new DCloudHelper();

                        dcloudHelper.SessionTimerStart();

                        // CloseEvent is subscribed only on this path, so DcloudHelper_CloseEvent
                        // reacts to helper close events only after a PreData start. Each start
                        // subscribes on the new helper it has just created.
                        dcloudHelper.CloseEvent += DcloudHelper_CloseEvent;

                        // The system events are hooked only when neither CloudApp nor
                        // PlatformManager is up.
                        if (!isCloudAppInitSuccess && !isPlatformManagerInitSuccess)
                        {
                            Microsoft.Win32.SystemEvents.SessionEnding += SystemEvents_SessionEnding;
                            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                        }

                        // RunPreDataSmartA returns "true" as soon as the connect thread has
                        // started. Whether the PreData session then opens is reported through its
                        // form events.
                        result = RunPreDataSmartA(year, defaultGisu, preDataGisu, ccode, cname);
                    }
                }
                catch (Exception ex)
                {
                    connectionInfo.quamevelLog.logger.Error($"과거데이터조회 초기화 오류 발생 : {ex.Message}");
                    WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID,
                        connectionInfo.TokenID, "E022", $"과거데이터조회 초기화 오류 발생 : {ex.ToString()}", connectionInfo.HashKey);
                    // The plain resource text is returned here, not the JSON that the CloudApp
                    // paths return.
                    result = Library.Properties.Resources.CloudApp_Init_Failed;
                }
            }

            return result;
        }

        /// <summary>
        /// Only logs the power mode, locally and remotely. Suspend and resume cause no disconnect
        /// here.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            connectionInfo.quamevelLog.logger.Info(e.Mode.ToString());
            connectionInfo.LogSystemSend(e.Mode.ToString());
        }

        /// <summary>
        /// A Windows log-off or shutdown runs a full Disconnection, with the end reason as
        /// closeType and QuamevelRemoteApp as mainAgent. A failure is only traced, so the
        /// session-ending notification is not disturbed.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            try
            {
                connectionInfo.quamevelLog.logger.Info(e.Reason.ToString());
                connectionInfo.LogSystemSend(e.Reason.ToString());
                Disconnection("false", "false", e.Reason.ToString(), "QuamevelRemoteApp");
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        #region PreData
        /// <summary>
        /// 초기 접속을 테스트합니다.
        /// </summary>
        public void ConnectionPreData()
        {
            // Runs on the foreground STA thread started by RunPreDataSmartA. The PreData form
            // therefore runs on that thread and keeps it alive while the form is open.
            try
            {
                connectionInfo.quamevelLog.logger.Info("ConnectionPreData 시작");
                connectionInfo.LogSystemSend("ConnectionPreData 시작");

                // The PreData form starts only when the helper reports the literal "true".
                // RunPreDataMstsc returns when the form has closed, so the flag is set before it.
                if (dcloudHelper.SetCloudAppConnectionInfo("PreData", "").Equals("true"))
                {
                    isPreDataInitSuccess = true;
                    RunPreDataMstsc();
                }
            }
            catch (Exception ex)
            {
                // IsPreDataSmartARun is cleared so that the guard in RunPreDataSmartA lets a later
                // call try again.
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                connectionInfo.IsPreDataSmartARun = false;
            }
        }
        #endregion

        public string RunVirtualApplication(string appID, string type, string filePath, string randomKey, string sequenceNumber,
            string tokenID, string url, string userID, string autoConnection, string companyNo, string employeeNo, string hashKey)
        {
            // Returns "true" once the command is queued and a send thread has started, Init's
            // result when Init does not return "true", or E025 JSON on an exception.
            string result = string.Empty;

            try
            {
                ExecuteForm.Run_StatusForm();

                connectionInfo?.quamevelLog.logger.Info("RunVirtualApplication 시작");
                connectionInfo?.LogSystemSend("RunVirtualApplication 시작");

                // A non-null helper means some start has already run, so the command can be sent
                // at once. Otherwise Init starts CloudApp first.
                if (dcloudHelper != null)
                {
                    var vcData = new VirtualChannelData
                    {
                        appID = appID,
                        fileName = filePath,
                        type = type
                    };

                    // Defaults to a launch by app ID. Example: filePath "" keeps RunApplication,
                    // while any non-empty path switches to RunFile with the same appID and type.
                    MSG_TYPE msgType = MSG_TYPE.DCloudClient_RunApplication;

                    if (string.IsNullOrEmpty(vcData.fileName))
                    {
                        msgType = MSG_TYPE.DCloudClient_RunApplication;
                    }
                    else
                    {
                        msgType = MSG_TYPE.DCloudClient_RunFile;
                    }

                    // Each command is also recorded in RunAppQueue, so close code 1014 in
                    // Form_CloseEvent can send the queued commands again after a reconnect.
                    var ras = new RunAppInfo()
                    {
                        msg_Type = msgType,
                        virtualChannelData = vcData
                    };

                    connectionInfo.RunAppQueue.Enqueue(ras);
                    // The send happens on a background thread that waits up to about 75 seconds
                    // for the channel. "true" therefore means the command was dispatched, not that
                    // it was delivered.
                    RequestSendData(msgType, vcData);
                    result = "true";
                }
                else
                {
                    // When Init returns anything but "true", that value is returned as it is. The
                    // empty string from an already initialized CloudApp is one such value.
                    result = Init(randomKey, sequenceNumber, tokenID, url, userID, autoConnection, companyNo, employeeNo, hashKey);

                    if (result.Equals("true"))
                    {
                        // After a successful Init the helper exists, so this nested call takes the
                        // send branch and does not recurse again.
                        result = RunVirtualApplication(appID, type, filePath, randomKey, sequenceNumber, tokenID, url, userID, autoConnection, companyNo, employeeNo, hashKey);
                    }
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID,
                    connectionInfo.TokenID, "E025", $"가상화 프로그램 또는 파일 실행 오류 발생 : {ex.ToString()}", connectionInfo.HashKey);
                // The CloudApp channel flag is cleared, so IsInitSuccess reports false until the
                // channel comes back.
                connectionInfo.IsVirtualChannelConnection = false;
                result = JsonUtil.resultData("E025", Library.Properties.Resources.Application_Run_Error + Library.Properties.Resources.DCloudClient_Init_Failed);
            }

            return result;
        }

        [STAThread]
        public string RunVDI(string ip)
        {
            string result = String.Empty;

            try
            {
                connectionInfo.quamevelLog.logger.Info("RunVDI 시작");
                connectionInfo.LogSystemSend("RunVDI 시작");

                // Only one VDI session runs at a time. While vdiStarter is set, the call does
                // nothing and returns an empty string.
                if (vdiStarter == null)
                {
                    // The helper receives the VDI target IP. Its result, "true" or a failure
                    // string, becomes this method's return value.
                    result = dcloudHelper.SetCloudAppConnectionInfo("VDI", ip);

                    if (result.Equals("true"))
                    {
                        vdiStarter = new VDIStarter();
                        // FormClosed is hooked before the form thread starts, so a form that
                        // closes early still runs the cleanup that makes vdiStarter null again.
                        vdiStarter.form_VDI.FormClosed += form_VdiStarter_FormClosed;
                        // A background STA thread hosts the VDI form, so it does not keep the
                        // process alive by itself.
                        Thread showFormThread = new Thread(() =>
                        {
                            vdiStarter.Start_DCloudVdiMSTSC();
                        }) { IsBackground = true };

                        showFormThread.SetApartmentState(System.Threading.ApartmentState.STA);
                        showFormThread.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                connectionInfo?.quamevelLog.logger.Error(ex.ToString());
                WebServicesUtil.RequestLogSystem(connectionInfo?.ServerURL, connectionInfo?.UserID,
                    connectionInfo?.TokenID, "E026", $"VDI 실행 오류 발생 : {ex.ToString()}", connectionInfo?.HashKey);
                result = JsonUtil.resultData("E026", Library.Properties.Resources.VDI_DoNot_Run + Library.Properties.Resources.VDI_Run_Failed);
            }

            return result;
        }

        public string RunPreDataSmartA(string year, string defaultGisu, string preDataGisu, string ccode, string cname)
        {
            // Returns "true" once the connect thread has started, E026 JSON when PreData is
            // already running, or the plain resource text on an exception.
            string result = string.Empty;

            try
            {
                // IsPreDataSmartARun guards against a second PreData form. The disconnection
                // handler clears it before it calls this method again.
                if (!connectionInfo.IsPreDataSmartARun)
                {
                    ExecuteForm.Run_StatusForm();

                    connectionInfo.quamevelLog.logger.Info("RunPreDataSmartA 시작");
                    connectionInfo.LogSystemSend("RunPreDataSmartA 시작");

                    // The query parameters are stored on connectionInfo so that disconnect codes
                    // -1 and -2 can restart PreData with the same values, without going back to
                    // the caller.
                    connectionInfo.PreDataYear = year;
                    connectionInfo.DefaultGisu = defaultGisu;
                    connectionInfo.PreDataGisu = preDataGisu;
                    connectionInfo.PreDataCcode = ccode;
                    connectionInfo.PreDataCname = cname;

                    // The thread is a foreground thread, so the process stays alive while the
                    // PreData form runs inside ConnectionPreData.
                    Thread connectionThread = new Thread(ConnectionPreData);
                    connectionThread.SetApartmentState(ApartmentState.STA);
                    connectionThread.IsBackground = false;
                    connectionThread.Start();

                    result = "true";
                }
                else
                {
                    result = JsonUtil.resultData("E026", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.Application_Run_Error);
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID,
                    connectionInfo.TokenID, "E027", $"과거데이터조회 실행 오류 발생 : {ex.ToString()}", connectionInfo.HashKey);
                result = Library.Properties.Resources.DCloudClient_Run_Failed;
            }

            return result;
        }

        public void RunStorageExplorer()
        {
            try
            {
                connectionInfo.quamevelLog.logger.Info("RunStorageExplorer 시작");
                connectionInfo.LogSystemSend("RunStorageExplorer 시작");

                // Example: a ClientType of "A" gives "dCloud.explorer.Client_A.exe". The process
                // check uses the name without ".exe", because GetProcessesByName expects names
                // without the extension.
                string processName = string.Format("dCloud.explorer.Client_{0}.exe", connectionInfo.ClientType);
                int processCount = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(processName)).Length;

                // The explorer is started only when no process with that name is running.
                // Otherwise the call just logs and returns.
                if (processCount == 0)
                {
                    string filePath = string.Format(@"{0}\{1}", connectionInfo.SetupPath, processName);
                    // The explorer receives four space-separated arguments: random key, sequence
                    // number, token and server URL.
                    string arguments = string.Format("{0} {1} {2} {3}", connectionInfo.RandomKey, connectionInfo.SequenceNum, connectionInfo.TokenID, connectionInfo.ServerURL);
                    ProcessUtil.ProcessStart(filePath, arguments, false);
                }
                else
                {
                    connectionInfo.quamevelLog.logger.Info("StorageExplorer가 이미 실행되어 있습니다.");
                    connectionInfo.LogSystemSend("StorageExplorer가 이미 실행되어 있습니다.");
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
        }

        public string RunApplication(string appID)
        {
            string result = string.Empty;

            try
            {
                connectionInfo.quamevelLog.logger.Info("RunApplication 시작");
                connectionInfo.LogSystemSend("RunApplication 시작");
                // The launch is left entirely to the helper, and its string result is returned as
                // it is. Any exception becomes E024 JSON.
                result = dcloudHelper.RunApp(appID);
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                result = JsonUtil.resultData("E024", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.Application_Run_Error);
            }

            return result;
        }

        /// <summary>
        /// Wait 메시지박스 제거 메서드
        /// </summary>
        public void CloseMessageBox()
        {
            ExecuteForm.CloseAnnocerForm(); //대기창 닫기
        }

        public void Disconnection(string isIEClose, string isLogRemove, string closeType, string mainAgent)
        {
            // The log-off wait happens after the lock is released, because both channel handlers
            // take disconnectionObj. Waiting inside the lock would block them until the 20-second
            // timeout ran out.
            ManualResetEvent logoffEnded = null;
            // Concurrent disconnects from SendData threads, form events and system events run one
            // after another on this instance.
            lock (disconnectionObj)
            {
                try
                {
                    connectionInfo.quamevelLog.logger.Info($"Disconnection 시작. {mainAgent} (으)로부터 종료 요청이 왔습니다. closeType : {closeType}");
                    connectionInfo.LogSystemSend($"Disconnection 시작. {mainAgent} (으)로부터 종료 요청이 왔습니다. closeType : {closeType}");

                    //CloudApp Form 이벤트 해제
                    if (cloudAppStarter != null)
                    {
                        // The CloudApp form's handlers are removed first, so a FormClosed raised
                        // during the stop below does not re-enter Form_CloseEvent and start a
                        // second Disconnection or a ReConnection.
                        if (cloudAppStarter?.form_CloudApp != null)
                        {
                            cloudAppStarter.form_CloudApp.FormClosed -= Form_CloudApp_FormClosed;
                            cloudAppStarter.form_CloudApp.DisconnectionEvent -= Form_CloudApp_DisconnectionEvent;
                        }
                    }

                    //PlatformManager Form 이벤트 해제
                    if (platformManagerStarter != null)
                    {
                        if (platformManagerStarter?.form_PlatformManager != null)
                        {
                            // Only FormClosed is removed for PlatformManager. Its
                            // DisconnectionEvent handler stays attached and can still update
                            // closeCode.
                            platformManagerStarter.form_PlatformManager.FormClosed -= Form_PlatformManager_FormClosed;
                        }
                    }

                    ExecuteForm.CloseAnnocerForm();

                    // Both clears run whatever mainAgent is, so a PreData-only disconnect also
                    // stops CloudApp, VDI and PlatformManager and clears their flags.
                    CloudAppConnectionStatusClear(mainAgent);
                    PlatformManagerConnectionStatusClear(mainAgent);

                    // The PreData handler is detached only when PreData itself requested the
                    // close, and while its form is open (its FormClosed clears the starter).
                    if (form_PreDataMSTSCStarter != null && mainAgent.Equals("PreDataSmartA", StringComparison.CurrentCultureIgnoreCase))
                    {
                        form_PreDataMSTSCStarter.DisconnectionEvent -= Form_PreDataMSTSCStarter_DisconnectionEvent;
                    }

                    // Runs after the local forms are stopped. The helper may already be null after
                    // an earlier full teardown, and then the logout is skipped.
                    dcloudHelper?.EndPointLogOut(isIEClose, isLogRemove, closeType, mainAgent);

                    // Only the two user log-off types open a channel. "DCloudClient_UserLogOff"
                    // later leads to close case 1, "PreData_UserLogOff" to case 2, and every other
                    // closeType opens nothing and does not wait.
                    switch (closeType)
                    {
                        case "DCloudClient_UserLogOff":
                            logoffEnded = OpenLogoffChannel(new LogoffChannel(), LogoffChannel_OnConnected);
                            break;
                        case "PreData_UserLogOff":
                            logoffEnded = OpenLogoffChannel(new PreDataLogoffChannel(), PreDataLogoffChannel_OnConnected);
                            break;
                        default:
                            break;
                    }

                    // After the two clears above, the CloudApp and PlatformManager flags are
                    // always false, so this test comes down to PreData being down. Example: a
                    // CloudApp disconnect while PreData runs keeps ConnectionInfo. "DisplayChange"
                    // also keeps it, so the ReConnection that follows code 1016 can read its
                    // values.
                    if (!isCloudAppInitSuccess && !isPreDataInitSuccess && !isPlatformManagerInitSuccess
                        && !closeType.Equals("DisplayChange", StringComparison.CurrentCultureIgnoreCase))
                    {
                        connectionInfo.quamevelLog.logger.Info("종료 완료");
                        connectionInfo.LogSystemSend("종료 완료");
                        dcloudHelper?.SessionTimerStop();
                        // The helper is dropped so that RunVirtualApplication's null check sends
                        // the next launch through Init again.
                        dcloudHelper = null;
                        ConnectionInfo.Close();
                    }
                }
                catch (Exception ex)
                {
                    // If anything fails during disconnect, the remote-app process is killed by
                    // name as a last resort. The name depends on whether the executable path
                    // contains "QuamevelV".
                    if(connectionInfo != null)
                    {
                        WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID,
                            connectionInfo.TokenID, "E030", $"클라우드앱 종료 오류 발생 : {ex.ToString()}", connectionInfo.HashKey);
                        // The catch does not close ConnectionInfo. It marks the channel as down
                        // and then kills the remote-app process.
                        connectionInfo.IsVirtualChannelConnection = false;
                        connectionInfo?.quamevelLog?.logger?.Error(ex);
                    }
                    if (Application.ExecutablePath.Contains("QuamevelV"))
                    {
                        ProcessUtil.ProcessKillByName("QuamevelVRemoteApp");
                    }
                    else
                    {
                        ProcessUtil.ProcessKillByName("QuamevelRemoteApp");
                    }
                }
            }
            // The log-off's teardown (and DisconnectionEvent) ends this session before the caller's next Init builds its own.
            logoffEnded?.WaitOne(20000);
        }

        /// <summary>
        /// Opens a log-off channel; the event returned is set once its connect has been handled, or has failed.
        /// </summary>
        private ManualResetEvent OpenLogoffChannel(DCloudChannel channel, DCloudChannel.OnConnectHandler onConnected)
        {
            // Created unsignaled. Disconnection waits on it after releasing its lock and gives up
            // after 20 seconds.
            var ended = new ManualResetEvent(false);
            // The caller's handler is added before the one that sets the event, and multicast
            // delegates run in the order they were added. The event is therefore set only after
            // the close handling has returned.
            channel.OnConnected += onConnected;
            channel.OnConnected += sender => ended.Set();
            // A disconnect also sets the event, so a channel that fails does not hold
            // Disconnection for the full 20 seconds.
            channel.OnDisconnected += (sender, disCode) => ended.Set();
            // Opened only after all the handlers are attached, so a connect that happens at once
            // is not missed.
            channel.OpenChannel();
            return ended;
        }

        /// <summary>
        /// Case 2 clears only the PreData state and disposes its starter. ConnectionInfo and the
        /// helper stay, and DisconnectionEvent is not raised.
        /// </summary>
        private void PreDataLogoffChannel_OnConnected(object sender)
        {
            // After Disconnection's own teardown: the channel may connect before it ends.
            lock (disconnectionObj) DcloudHelper_CloseEvent(2);
        }

        /// <summary>
        /// Case 1 stops and disposes the VDI and PreData starters, closes ConnectionInfo and raises
        /// DisconnectionEvent. It does not stop the PlatformManager starter, because Disconnection
        /// has already done that.
        /// </summary>
        private void LogoffChannel_OnConnected(object sender)
        {
            // After Disconnection's own teardown: the channel may connect before it ends.
            lock (disconnectionObj) DcloudHelper_CloseEvent(1);
        }

        public string GetIPMacAddress()
        {
            // Returns the IP and MAC joined by a pipe, "ip|mac", so the caller splits on the first
            // '|'.
            return $"{ResourcesUtil.GetLocalIP()}|{ResourcesUtil.GetLocalMac()}";
        }

        public bool IsProcessRun(string processName)
        {
            // Delegates to ProcessUtil and keeps no state.
            return ProcessUtil.IsProcessRun(processName);
        }

        public bool IsIDChecked(string userID, string serverDomain, string companyNo)
        {
            // With no connection yet, no identity can match.
            if (connectionInfo == null)
            {
                return false;
            }
            else
            {
                // All three values must match case-insensitively. Example: "User1", "host" and
                // "01" match a stored "user1", "HOST" and "01", while a different company number
                // returns false.
                if (connectionInfo.UserID.Equals(userID, StringComparison.CurrentCultureIgnoreCase) &&
                    connectionInfo.ServerDomain.Equals(serverDomain, StringComparison.CurrentCultureIgnoreCase) &&
                    connectionInfo.CompanyNo.Equals(companyNo, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsIDChecked_Old(string tokenID, string serverDomain, string companyNo)
        {
            if (connectionInfo == null)
            {
                return false;
            }
            else
            {
                // The same check as IsIDChecked, but it compares the token ID instead of the user
                // ID.
                if (connectionInfo.TokenID.Equals(tokenID, StringComparison.CurrentCultureIgnoreCase) &&
                    connectionInfo.ServerDomain.Equals(serverDomain, StringComparison.CurrentCultureIgnoreCase) &&
                    connectionInfo.CompanyNo.Equals(companyNo, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
                return false;
            }
        }

        public string GetLastInputTime()
        {
            string result = string.Empty;

            try
            {
                PInvokeUtil.LASTINPUTINFO lastInPut = new PInvokeUtil.LASTINPUTINFO();
                // cbSize has to be set to the structure size before GetLastInputInfo, which reads
                // it to check the structure version.
                lastInPut.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(lastInPut);
                PInvokeUtil.GetLastInputInfo(ref lastInPut);
                // Both values count milliseconds since boot, and the unsigned result is the idle
                // time. Example: TickCount 500000 and dwTime 497000 give 3000, so the last input
                // was 3 seconds ago.
                uint tick = (uint)(Environment.TickCount - lastInPut.dwTime);
                var dt = DateTime.Now.AddMilliseconds(-tick);
                // Formatted as 14 digits, from year down to second, in local time.
                result = dt.ToString("yyyyMMddHHmmss");
            }
            catch(Exception ex)
            {
                connectionInfo?.quamevelLog.logger.Error(ex.ToString());
                // Callers get the literal "error" instead of a timestamp.
                result = "error";
            }

            return result;
        }
        #endregion

        private string ConnectionStart(string type)
        {
            // Returns "true" on success, the helper's failure string, E033 JSON without internet,
            // a code chosen from the failing method, or an empty string for an exception not
            // listed below.
            string result = string.Empty;

            try
            {
                connectionInfo.quamevelLog.logger.Info($"{type} Connection 시작");
                connectionInfo.LogSystemSend($"{type} Connection 시작");

                // Connectivity is checked before the helper is called. Without internet the
                // session is disconnected at once with "InternetNotConnected".
                if (WebServicesUtil.IsInternetConnected())
                {
                    // The second argument is empty because only VDI passes an address here.
                    result = dcloudHelper.SetCloudAppConnectionInfo(type, "");

                    if (result.Equals("true"))
                    {
                        // Only "CloudApp" and "PlatformManager" open a form. Any other type
                        // returns "true" without starting anything.
                        switch (type)
                        {
                            case "CloudApp":
                                ConnectionCloudApp();
                                break;
                            case "PlatformManager":
                                ConnectionPlatformManagerStart();
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // The helper's non-"true" string is returned as the result after the
                        // disconnect.
                        Disconnection("false", "false", "ConnectionStartFail", "CloudApp");
                    }
                }
                else
                {
                    result = JsonUtil.resultData("E033", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.User_Network_Unstable);
                    Disconnection("false", "false", "InternetNotConnected", "QuamevelRemoteApp");
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());

                // TargetSite is the method that threw, so its name selects the code. Example: an
                // exception from GetUserADInfo gives E031, and one thrown from a constructor gives
                // E021, E023 or E022 according to type.
                if (ex.TargetSite.Name.Equals("GetAppPermissionList", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = JsonUtil.resultData("E035", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.Failed_Get_Deployd_Programs);
                }
                else if (ex.TargetSite.Name.Equals("GetUserADInfo", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = JsonUtil.resultData("E031", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.UserInfo_Get_Failed);
                }
                else if (ex.TargetSite.Name.Equals("GetUserVMInfo", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = JsonUtil.resultData("E032", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.ServerInfo_Get_Failed);
                }
                else if(ex.TargetSite.Name.Equals(".ctor", StringComparison.CurrentCultureIgnoreCase))
                {
                    switch (type)
                    {
                        case "CloudApp":
                            result = JsonUtil.resultData("E021", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.CloudApp_Init_Failed);
                            break;
                        case "PlatformManager":
                            result = JsonUtil.resultData("E023", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.PlatformManager_Init_Failed);
                            break;
                        case "PreData":
                            result = JsonUtil.resultData("E022", Library.Properties.Resources.DCloudClient_Run_Failed + Library.Properties.Resources.PreData_Init_Failed);
                            break;
                        default:
                            break;
                    }
                }

                // Every exception ends in a disconnect, including the cases that leave result
                // empty.
                Disconnection("false", "false", "ConnectionStartFail", "QuamevelRemoteApp");
            }

            return result;
        }

        /// <summary>
        /// DCloudMSTSC 시작
        /// </summary>
        [STAThread]
        private void ConnectionCloudApp()
        {
            // A new starter replaces the previous one. Its handlers are attached before the form
            // thread starts, so early disconnect codes and closes are not missed.
            cloudAppStarter = new CloudAppStarter();
            cloudAppStarter.form_CloudApp.DisconnectionEvent += Form_CloudApp_DisconnectionEvent;
            cloudAppStarter.form_CloudApp.FormClosed += Form_CloudApp_FormClosed;
            // The form runs on a background STA thread, so it does not keep the process alive on
            // its own.
            Thread showFormThread = new Thread(() =>
            {
                cloudAppStarter.Start_DCloudMSTSC();
            }) { IsBackground = true };

            showFormThread.SetApartmentState(ApartmentState.STA);
            showFormThread.Start();
            // The flag means the form thread has started, not that the connection is up.
            // IsInitSuccess reads the channel flag instead.
            isCloudAppInitSuccess = true;
        }

        private void Form_CloudApp_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                connectionInfo.quamevelLog.logger.Info("Form_CloudApp_FormClosed");
                connectionInfo.LogSystemSend("Form_CloudApp_FormClosed");

                //풍선 알림 닫기
                cloudAppStarter?.form_CloudApp?.CloseBalloonTIp();
                // Both flags are cleared before Form_CloseEvent, because ReConnection does nothing
                // while isCloudAppInitSuccess is still true.
                connectionInfo.IsVirtualChannelConnection = false;
                isCloudAppInitSuccess = false;

                // The type string is passed on as Disconnection's mainAgent.
                Form_CloseEvent("CloudApp_FormClosed");
            }
            catch (Exception ex)
            {
                connectionInfo.IsVirtualChannelConnection = false;
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// PlatformManagerMSTSC 시작
        /// </summary>
        [STAThread]
        private void ConnectionPlatformManagerStart()
        {
            // Mirrors ConnectionCloudApp: a new starter, handlers attached before its form thread
            // starts, and the flag set once the thread is started.
            platformManagerStarter = new PlatformManagerStarter();
            platformManagerStarter.form_PlatformManager.DisconnectionEvent += Form_PlatformManager_DisconnectionEvent;
            platformManagerStarter.form_PlatformManager.FormClosed += Form_PlatformManager_FormClosed;
            Thread showFormThread = new Thread(() =>
            {
                platformManagerStarter.Start_PlatformManagerMSTSC();
            }) { IsBackground = true };

            showFormThread.SetApartmentState(ApartmentState.STA);
            showFormThread.Start();
            isPlatformManagerInitSuccess = true;
        }

        private void Form_PlatformManager_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // The PlatformManager channel flag is cleared here, along with its init flag,
                // before the close code is handled.
                connectionInfo.IsPlatformManagerVirtualChannelConnection = false;
                isPlatformManagerInitSuccess = false;

                // closeCode is shared, so the last code that either the CloudApp or the
                // PlatformManager form recorded decides the action here.
                Form_CloseEvent("PlatformManager_FormClosed");
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// PreDataMSTSC 시작
        /// </summary>
        [STAThread]
        private void RunPreDataMstsc()
        {
            // A new starter is created for each run. Its FormClosed handler sets this field to
            // null, which tells Disconnection that no PreData handler is left to detach.
            form_PreDataMSTSCStarter = new Form_PreDataMSTSCStarter();
            form_PreDataMSTSCStarter.DisconnectionEvent += Form_PreDataMSTSCStarter_DisconnectionEvent;
            form_PreDataMSTSCStarter.form_PreDataMSTSC.FormClosed += Form_PreDataMSTSCStarter_FormClosed;
            form_PreDataMSTSCStarter.Start_PreDataMSTSC();
        }

        /// <summary>
        /// CloudApp Disconnect
        /// </summary>
        /// <param name="discReasonCode"></param>
        private void Form_CloudApp_DisconnectionEvent(int discReasonCode)
        {
            // Only records the code. The action is taken later in Form_CloseEvent, when this
            // form's FormClosed fires.
            closeCode = discReasonCode;
        }

        private void Form_PlatformManager_DisconnectionEvent(int discReasonCode)
        {
            // Only records the code, as the CloudApp handler does. The PlatformManager FormClosed
            // handler then acts on it.
            closeCode = discReasonCode;
        }

        private void Form_PreDataMSTSCStarter_DisconnectionEvent(int discReasonCode)
        {
            try
            {
                // Cleared first, so the restart for -1 and -2 gets past RunPreDataSmartA's running
                // guard.
                connectionInfo.IsPreDataSmartARun = false;

                // -1 and -2 restart PreData with the stored parameters. -3 and -4 warn with E038
                // and then disconnect. -6 and -7 disconnect and then warn. -8, -9 and -10
                // disconnect without a message, and -5 does nothing. Every disconnect passes
                // "PreDataSmartA" so that Disconnection detaches this handler.
                switch (discReasonCode)
                {
                    case -1: //4150 WM_QUIT 종료 창이 닫히지 않았거나 RDP 접속 종료시 아예 사용자 액션 없이 고객이 X 종료버튼 누를 경우.(접속 안됨.)
                        // Restarts through a new connect thread, which creates a new PreData
                        // starter when its helper call returns "true".
                        RunPreDataSmartA(connectionInfo.PreDataYear, connectionInfo.DefaultGisu, connectionInfo.PreDataGisu, connectionInfo.PreDataCcode, connectionInfo.PreDataCname);
                        break;
                    case -2: //Server/user 연결시퀀스 문제/ 원인 알수 없는 네트워크 문제
                        connectionInfo.quamevelLog.logger.Info("네트워크 불안정으로 접속이 끊어졌습니다. 재접속 진행합니다.");
                        connectionInfo.LogSystemSend("네트워크 불안정으로 접속이 끊어졌습니다. 재접속 진행합니다.");
                        RunPreDataSmartA(connectionInfo.PreDataYear, connectionInfo.DefaultGisu, connectionInfo.PreDataGisu, connectionInfo.PreDataCcode, connectionInfo.PreDataCname);
                        break;
                    case -3://AUTHENTICATE 서버 인증서 문제/ 고객 네트워크 문제(방화벽) / 채널 연결 끊김./ 계정 없을시
                        ExecuteForm.Run_WaringForm("E038", Library.Properties.Resources.SecureChannel_Connect_Failed);
                        Disconnection("false", "false", "SecureChannelConnectFailed", "PreDataSmartA");
                        break;
                    case -4:// 계정없음 / 인증서 이슈
                        ExecuteForm.Run_WaringForm("E038", Library.Properties.Resources.SecureChannel_Connect_Failed);
                        Disconnection("false", "false", "SecureChannelConnectFailed", "PreDataSmartA");
                        break;
                    case -6:// 관리자에 의한 세션 close
                        // Here the disconnect runs before the warning form opens, the reverse of
                        // the order used for -3 and -4.
                        Disconnection("false", "false", "ServerRequestDisconnect", "PreDataSmartA");
                        ExecuteForm.Run_WaringForm("", "");
                        break;
                    case -7:// 다른 pc에서의 접속
                        Disconnection("false", "false", "AnotherPcConnectionDisconnect", "PreDataSmartA");
                        ExecuteForm.Run_WaringForm("", "");
                        break;
                    case -8://로그아웃 버튼 클릭시
                        Disconnection("false", "false", "PreDataSmartA", "PreDataSmartA");
                        break;
                    case -9:// 사용자 세션종료 WD쿼리 에러 // 없는 계정으로 접속
                        Disconnection("false", "false", "SessionExpired", "PreDataSmartA");
                        break;
                    case -10:
                        Disconnection("false", "false", "PreDataSessionClose", "PreDataSmartA");
                        break;
                    // -5 only leaves IsPreDataSmartARun cleared. The starter and
                    // isPreDataInitSuccess stay as they are until the form closes.
                    case -5:
                        break;
                    default:
                        // Any code not listed shows the page-refresh warning and then disconnects
                        // with "PreDataExceptionClose".
                        ExecuteForm.Run_WaringForm("", Library.Properties.Resources.Page_Refresh);
                        Disconnection("false", "false", "PreDataExceptionClose", "PreDataSmartA");
                        break;
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
        }

        #region Close Event
        /// <summary>
        /// The type argument ("CloudApp_FormClosed" or "PlatformManager_FormClosed") is passed on
        /// as Disconnection's mainAgent, but the reconnect calls always rebuild CloudApp.
        /// </summary>
        public void Form_CloseEvent(string type)
        {
            // 1002, 1004 and 1005 reconnect without a Disconnection first. 1013, 1014 and 1016
            // disconnect first and then reconnect. 0 does nothing. 1010 to 1012 and any unlisted
            // code take the exception-close path.
            switch (closeCode)
            {
                case 1000: //RdpGateway와 handshake에 실패
                    connectionInfo.quamevelLog.logger.Info("RdpGateway와 handshake에 실패했습니다.");
                    connectionInfo.LogSystemSend("RdpGateway와 handshake에 실패했습니다.");
                    ExecuteForm.Run_WaringForm("E038", Library.Properties.Resources.SecureChannel_Connect_Failed);
                    Disconnection("false", "false", "SecureChannelConnectFailed", type);
                    break;
                case 1001: //RdpGateway와 연결에 실패
                    connectionInfo.quamevelLog.logger.Info("RdpGateway와 연결에 실패했습니다.");
                    connectionInfo.LogSystemSend("RdpGateway와 연결에 실패했습니다.");
                    ExecuteForm.Run_WaringForm("E038", Library.Properties.Resources.SecureChannel_Connect_Failed);
                    Disconnection("false", "false", "SecureChannelConnectFailed", type);
                    break;
                case 1002: //RdpGateway와 연결이 끊김
                    connectionInfo.quamevelLog.logger.Info("RdpGateway와 접속이 끊겼습니다. 재접속 시도합니다.");
                    connectionInfo.LogSystemSend("RdpGateway와 접속이 끊겼습니다. 재접속 시도합니다.");
                    // No Disconnection runs first. ReConnection can still go ahead because the
                    // CloudApp form-close handler has already cleared isCloudAppInitSuccess.
                    ReConnection(connectionInfo.RandomKey, connectionInfo.SequenceNum, connectionInfo.TokenID, connectionInfo.ServerURL, connectionInfo.UserID
                        , connectionInfo.AutoConnection, connectionInfo.CompanyNo, connectionInfo.EmployeeNo, connectionInfo.HashKey);
                    break;
                case 1003: //Terminal Server와 연결에 실패
                    connectionInfo.quamevelLog.logger.Info("mstsc_Server와 연결에 실패했습니다.");
                    connectionInfo.LogSystemSend("mstsc_Server와 연결에 실패했습니다.");
                    ExecuteForm.Run_WaringForm("E039", Library.Properties.Resources.Server_Network_Unstable);
                    Disconnection("false", "false", "SecureChannelConnectFailed", type);
                    break;
                case 1004: //Terminal Server와 연결이 끊김
                    connectionInfo.quamevelLog.logger.Info("mstsc_Server와 접속이 끊겼습니다. 재접속 시도합니다.");
                    connectionInfo.LogSystemSend("mstsc_Server와 접속이 끊겼습니다. 재접속 시도합니다.");
                    ReConnection(connectionInfo.RandomKey, connectionInfo.SequenceNum, connectionInfo.TokenID, connectionInfo.ServerURL, connectionInfo.UserID
                        , connectionInfo.AutoConnection, connectionInfo.CompanyNo, connectionInfo.EmployeeNo, connectionInfo.HashKey);
                    break;
                case 1005: //일반 접속 끊김
                    connectionInfo.quamevelLog.logger.Info("mstsc(rdp) 접속이 끊겼습니다. 재접속 시도합니다.");
                    connectionInfo.LogSystemSend("mstsc(rdp) 접속이 끊겼습니다. 재접속 시도합니다.");
                    ReConnection(connectionInfo.RandomKey, connectionInfo.SequenceNum, connectionInfo.TokenID, connectionInfo.ServerURL, connectionInfo.UserID
                        , connectionInfo.AutoConnection, connectionInfo.CompanyNo, connectionInfo.EmployeeNo, connectionInfo.HashKey);
                    break;
                case 1006://동일 ID 다른 PC 접속으로 접속 해제
                    // The information form is called first, then the disconnect with the
                    // "AnotherPcConnectionDisconnect" close type.
                    ExecuteForm.Run_InfoForm(Library.Properties.Resources.ProgramClose_SameID_Connect);
                    Disconnection("false", "false", "AnotherPcConnectionDisconnect", type);
                    break;
                case 1007://관리자 의해 세션 종료
                    ExecuteForm.Run_InfoForm(Library.Properties.Resources.Disconnect_From_Server);
                    Disconnection("false", "false", "SessionClose", type);
                    break;
                case 1008: //사용자의 로그아웃 버튼 누른 후 종료
                    Disconnection("false", "false", "UserDisconnect", type);
                    break;
                case 1009://user log off 난 후 재 접속시 user 로거가 생성 되지않음.
                    Disconnection("false", "false", "SessionExpired", type);
                    break;
                case 1013:
                    // The disconnect runs first. The reconnect arguments are then read from
                    // connectionInfo, which Disconnection leaves in place while PreData is
                    // running.
                    Disconnection("false", "false", "CloudAppControlCreateFail", type);
                    ReConnection(connectionInfo.RandomKey, connectionInfo.SequenceNum, connectionInfo.TokenID, connectionInfo.ServerURL, connectionInfo.UserID
                        , connectionInfo.AutoConnection, connectionInfo.CompanyNo, connectionInfo.EmployeeNo, connectionInfo.HashKey);
                    break;
                case 1014:
                    // The queue reference is taken before Disconnection, which may close
                    // ConnectionInfo. This is the queue that gets replayed after the reconnect.
                    var appRunQueue = connectionInfo.RunAppQueue;
                    Disconnection("false", "false", "VirtualChannelMsgSendFail", type);
                    ReConnection(connectionInfo.RandomKey, connectionInfo.SequenceNum, connectionInfo.TokenID, connectionInfo.ServerURL, connectionInfo.UserID
                        , connectionInfo.AutoConnection, connectionInfo.CompanyNo, connectionInfo.EmployeeNo, connectionInfo.HashKey);

                    // Each queued entry is handed to RequestSendData on its own thread. Each of
                    // those sends waits for the new channel, so none of them runs before the
                    // reconnect has brought the channel up.
                    if (appRunQueue.Count > 0)
                    {
                        foreach (var appInfo in appRunQueue)
                        {
                            RequestSendData(appInfo.msg_Type, appInfo.virtualChannelData);
                        }
                    }
                    break;
                case 1015:
                    Disconnection("false", "false", "ReconnectionCancel", type);
                    break;
                case 1016:
                    // "DisplayChange" makes Disconnection keep ConnectionInfo.
                    // ShowReconnectionPopup then shows the display-change text, because closeCode
                    // is still 1016.
                    Disconnection("false", "false", "DisplayChange", type);
                    ReConnection(connectionInfo.RandomKey, connectionInfo.SequenceNum, connectionInfo.TokenID, connectionInfo.ServerURL, connectionInfo.UserID
                        , connectionInfo.AutoConnection, connectionInfo.CompanyNo, connectionInfo.EmployeeNo, connectionInfo.HashKey);
                    break;
                case 9999:
                    // 9999 shows the network warning and disconnects with the same close type as a
                    // failed ConnectionStart.
                    ExecuteForm.Run_WaringForm("", Library.Properties.Resources.Server_Network_Unstable);
                    Disconnection("false", "false", "ConnectionStartFail", type);
                    break;
                // 0 is ignored. A form that closes with code 0 causes no disconnect here.
                case 0:
                    break;
                case 1010:
                case 1011:
                case 1012:
                default:
                    ExecuteForm.Run_WaringForm("", Library.Properties.Resources.Page_Refresh);
                    // The numeric code goes into the log, so 1010 to 1012 can be told apart from
                    // other unlisted codes.
                    connectionInfo.quamevelLog.logger.Info("처리되지 않은 에러 코드 : " + closeCode);
                    connectionInfo.LogSystemSend("처리되지 않은 에러 코드 : " + closeCode);
                    Disconnection("false", "false", "ExceptionClose", type);
                    break;
            }
        }
        #endregion
        private void RequestSendData(Library.MSG_TYPE msgType, Library.Classes.VirtualChannelData virtualChannelData)
        {
            // Each send gets its own background STA thread, so the caller never waits for the
            // channel. The order in which several queued sends arrive is not fixed.
            Thread sendDataThread = new Thread(() =>
            {
                SendData(msgType, virtualChannelData);
            }) { IsBackground = true };

            sendDataThread.SetApartmentState(ApartmentState.STA);
            sendDataThread.Start();
        }

        private void SendData(Library.MSG_TYPE msgType, Library.Classes.VirtualChannelData virtualChannelData)
        {
            try
            {
                bool isResult = true;
                int cnt = 0;
                // The OS info and the print and storage settings are filled in before
                // serialization, so every launch command carries the current values.
                virtualChannelData.osType = ResourcesUtil.GetOSInfo();

                virtualChannelData.printerUse = connectionInfo.AppVMSecurityInfo.PrintSetUp;
                virtualChannelData.driveUse = connectionInfo.AppVMSecurityInfo.StorageSetUp;

                var jsonData = JsonUtil.SerializeJSon(virtualChannelData);
                // "platform" commands wait for the PlatformManager channel. Every other type,
                // including the printer's "QUAMEVEL ACE", waits for the CloudApp channel.
                if (virtualChannelData.type.Equals("platform", StringComparison.CurrentCultureIgnoreCase))
                {
                    while (!connectionInfo.IsPlatformManagerVirtualChannelConnection)
                    {
                        // 7500 polls of 10 ms each allow about 75 seconds. Example: a channel that
                        // comes up after 2 seconds ends the loop after about 200 polls.
                        if (cnt >= 7500)
                        {
                            isResult = false;
                            break;
                        }
                        cnt++;
                        Thread.Sleep(10);
                    }

                    if (!isResult)
                    {
                        connectionInfo.quamevelLog.logger.Error("실행명령 전송에 실패하였습니다.");
                        connectionInfo.LogSystemSend("E040", "실행명령 전송에 실패하였습니다.");
                        // Code 1014 is recorded and the CloudApp form is closed. Its FormClosed
                        // handler then runs Form_CloseEvent, which disconnects, reconnects and
                        // replays RunAppQueue.
                        closeCode = 1014;
                        cloudAppStarter?.form_CloudApp.Close();
                    }
                    else
                    {
                        // jsonData was serialized before the wait, so it holds the payload as it
                        // was before the channel came up.
                        platformManagerStarter?.form_PlatformManager.SendData(msgType, jsonData);
                        connectionInfo.quamevelLog.logger.Info("플랫폼 관리자 명령 전송");
                        connectionInfo.LogSystemSend("플랫폼 관리자 명령 전송");
                    }
                }
                else
                {
                    while (!connectionInfo.IsVirtualChannelConnection)
                    {
                        if (cnt >= 7500)
                        {
                            isResult = false;
                            break;
                        }
                        cnt++;
                        Thread.Sleep(10);
                    }

                    if (!isResult)
                    {
                        connectionInfo.quamevelLog.logger.Error("실행명령 전송에 실패하였습니다.");
                        connectionInfo.LogSystemSend("E040", "실행명령 전송에 실패하였습니다.");
                        // Same timeout handling as the platform branch: 1014 is recorded and the
                        // CloudApp form close triggers the reconnect and the replay.
                        closeCode = 1014;
                        cloudAppStarter?.form_CloudApp.Close();
                    }
                    else
                    {
                        cloudAppStarter?.form_CloudApp.SendData(msgType, jsonData);
                        connectionInfo.quamevelLog.logger.Info("클라우드앱 명령 전송");
                        connectionInfo.LogSystemSend("클라우드앱 명령 전송");
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while sending marks the channel as down and clears IsConnecting. No
                // reconnect is started from here.
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                connectionInfo.IsVirtualChannelConnection = false;
                connectionInfo.IsConnecting = false;
            }
        }

        public bool GetFileDownLoad(string zipUrl, string param, string isMultiFile)
        {
            bool result = false;

            try
            {
                // The download parameters are stored on connectionInfo before the helper's method
                // starts on a background STA thread. The method returns true once that thread has
                // started, not when the download finishes.
                connectionInfo.FileDownloadinfo.zipUrl = zipUrl;
                connectionInfo.FileDownloadinfo.param = param;
                connectionInfo.FileDownloadinfo.isMultiFile = isMultiFile;

                //Dcloud FileDownload 기능 연결
                Thread connectionThread = new Thread(dcloudHelper.GetFileDownLoad) { IsBackground = true };
                connectionThread.SetApartmentState(ApartmentState.STA);
                connectionThread.Start();
                result = true;
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                result = false;
            }

            return result;
        }

        private void Form_PreDataMSTSCStarter_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Clears both PreData flags, so InitPreData and RunPreDataSmartA can start a new
            // session.
            connectionInfo.IsPreDataSmartARun = false;
            isPreDataInitSuccess = false;
            form_PreDataMSTSCStarter = null;
        }

        private void form_VdiStarter_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Detaches before stopping, then clears vdiStarter so the next RunVDI call can
                // start a new VDI session.
                vdiStarter.form_VDI.FormClosed -= form_VdiStarter_FormClosed;
                vdiStarter.Stop_DCloudVdiMSTSC();
                vdiStarter = null;
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
            }
        }

        #region 원격프린터 서비스 방식 추가
        public void StartGetPrinterInfo()
        {
            // The thread is stored in an instance field and is a foreground thread, so the process
            // stays alive while the printer lookup runs.
            GetPrinterInfoThread = new Thread(GetPrinterInfo);
            GetPrinterInfoThread.SetApartmentState(ApartmentState.STA);
            GetPrinterInfoThread.IsBackground = false;
            GetPrinterInfoThread.Start();
        }

        private void GetPrinterInfo()
        {
            Library.Classes.VirtualChannelData vcData = dcloudHelper.GetPrinterInfo();
            // With this type, SendData waits on the CloudApp virtual channel before it sends the
            // spooler start command.
            vcData.type = "QUAMEVEL ACE";
            RequestSendData(Library.MSG_TYPE.PrintSpooler_ServiceStart, vcData);
            
            GetPrinterInfoThread.Abort();
            GetPrinterInfoThread.Join();
            GetPrinterInfoThread = null;
        }
        #endregion

        private void CloudAppConnectionStatusClear(string type)
        {
            if (connectionInfo != null)
            {
                // The flags are cleared before the starters stop, so the IsConnecting and
                // IsInitSuccess properties read false during teardown.
                connectionInfo.IsConnecting = false;
                connectionInfo.IsVirtualChannelConnection = false;
            }

            // The starters are stopped but not set to null, so the Disconnection checks and later
            // clears still find them.
            cloudAppStarter?.Stop_DCloudMSTSC();

            vdiStarter?.Stop_DCloudVdiMSTSC();

            isCloudAppInitSuccess = false;
        }

        private void PlatformManagerConnectionStatusClear(string type)
        {
            if (connectionInfo != null)
            {
                connectionInfo.IsPlatformManagerRun = false;
                connectionInfo.IsPlatformManagerVirtualChannelConnection = false;
            }
            // Stops the PlatformManager form and clears its init flag. Like the CloudApp clear, it
            // keeps the starter reference.
            platformManagerStarter?.Stop_PlatformManagerMSTSC();
            isPlatformManagerInitSuccess = false;
        }

        private void DcloudHelper_CloseEvent(int closeType)
        {
            try
            {
                // 0, 3 and other values come from the helper's CloseEvent, which only a PreData
                // start subscribes to. 1 and 2 come from the log-off channels. Only 0 and 1 close
                // ConnectionInfo and raise DisconnectionEvent.
                switch (closeType)
                {
                    // Full reset: every flag is cleared, the VDI, PreData and PlatformManager
                    // starters are stopped, and the helper is dropped. The CloudApp starter is not
                    // stopped in this case.
                    case 0:
                        if (connectionInfo != null)
                        {
                            connectionInfo.IsConnecting = false;
                            connectionInfo.IsVirtualChannelConnection = false;
                            connectionInfo.IsPreDataSmartARun = false;
                            connectionInfo.IsPlatformManagerRun = false;
                        }

                        isCloudAppInitSuccess = false;
                        isPreDataInitSuccess = false;
                        isPlatformManagerInitSuccess = false;

                        vdiStarter?.Stop_DCloudVdiMSTSC();
                        form_PreDataMSTSCStarter?.Stop_PreDataMSTSC();
                        platformManagerStarter?.Stop_PlatformManagerMSTSC();

                        dcloudHelper.SessionTimerStop();
                        dcloudHelper = null;

                        ConnectionInfo.Close();

                        DisconnectionEvent();
                        break;
                    case 1:
                        if (connectionInfo?.IsVirtualChannelConnection ?? false)
                        {
                            connectionInfo.IsVirtualChannelConnection = false;
                        }

                        if (connectionInfo?.IsPreDataSmartARun ?? false)
                        {
                            connectionInfo.IsPreDataSmartARun = false;
                        }

                        if (connectionInfo?.IsPlatformManagerRun ?? false)
                        {
                            connectionInfo.IsPlatformManagerRun = false;
                        }

                        // All three init flags are cleared, so the next Init, InitPlatformManager
                        // or InitPreData runs a full start.
                        isCloudAppInitSuccess = false;
                        isPreDataInitSuccess = false;
                        isPlatformManagerInitSuccess = false;

                        vdiStarter?.Stop_DCloudVdiMSTSC();
                        form_PreDataMSTSCStarter?.Stop_PreDataMSTSC();

                        vdiStarter?.Dispose();
                        form_PreDataMSTSCStarter?.Dispose();
                        // Disconnection may have dropped the helper already, before the log-off channel connected.
                        dcloudHelper?.SessionTimerStop();
                        dcloudHelper = null;

                        ConnectionInfo.Close();

                        DisconnectionEvent();
                        break;
                    // Only PreData is reset. CloudApp, PlatformManager, the helper and
                    // ConnectionInfo are left as they are.
                    case 2:
                        if (connectionInfo?.IsPreDataSmartARun ?? false)
                        {
                            connectionInfo.IsPreDataSmartARun = false;
                        }
                        isPreDataInitSuccess = false;

                        form_PreDataMSTSCStarter?.Stop_PreDataMSTSC();

                        form_PreDataMSTSCStarter?.Dispose();
                        break;
                    // VDI is stopped and disposed and the session timer halts, but the helper and
                    // ConnectionInfo are kept and no DisconnectionEvent is raised.
                    case 3:
                        if (connectionInfo?.IsVirtualChannelConnection ?? false)
                        {
                            connectionInfo.IsVirtualChannelConnection = false;
                        }

                        if (connectionInfo?.IsPreDataSmartARun ?? false)
                        {
                            connectionInfo.IsPreDataSmartARun = false;
                        }

                        if (connectionInfo?.IsPlatformManagerRun ?? false)
                        {
                            connectionInfo.IsPlatformManagerRun = false;
                        }
                        isCloudAppInitSuccess = false;
                        isPreDataInitSuccess = false;
                        isPlatformManagerInitSuccess = false;
                        vdiStarter?.Stop_DCloudVdiMSTSC();

                        vdiStarter?.Dispose();
                        dcloudHelper.SessionTimerStop();
                        break;
                    // Any other value clears the flags and runs a full Disconnection. That
                    // Disconnection takes disconnectionObj itself, which is safe because the
                    // helper's events do not hold that lock.
                    default:
                        if (connectionInfo?.IsVirtualChannelConnection ?? false)
                        {
                            connectionInfo.IsVirtualChannelConnection = false;
                        }

                        if (connectionInfo?.IsPreDataSmartARun ?? false)
                        {
                            connectionInfo.IsPreDataSmartARun = false;
                        }

                        if (connectionInfo?.IsPlatformManagerRun ?? false)
                        {
                            connectionInfo.IsPlatformManagerRun = false;
                        }
                        isCloudAppInitSuccess = false;
                        isPreDataInitSuccess = false;
                        isPlatformManagerInitSuccess = false;

                        Disconnection("false", "false", "DcloudHelper_Close", "QuamevelRemoteApp");
                        break;
                }

                // Runs after every case. When a log-off channel is the caller, disconnectionObj is
                // still held during this pause.
                Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                // If connectionInfo is already closed or null, this logging throws from inside the
                // catch.
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                connectionInfo.IsVirtualChannelConnection = false;
            }
        }


        /// <summary>
        /// Calls to this method are compiled only in DEBUG builds. Debugger.Launch asks to attach a
        /// debugger to the running process.
        /// </summary>
        [Conditional("DEBUG")]
        private void DebugRun()
        {
            Debugger.Launch();
        }   

    }
}
