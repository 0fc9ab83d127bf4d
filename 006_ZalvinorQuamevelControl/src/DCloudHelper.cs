/*
 * Fetches a user's directory account and virtual machine assignment from the platform web service,
 * stores them on a ConnectionInfo object, and handles application launch, storage path lookup,
 * session keep-alive and a few local process tasks. SetCloudAppConnectionInfo is the main path:
 * GetUserADInfo runs first and GetUserVMInfo runs only when it returns "true". Every request
 * carries TokenID, CompanyNo and HashKey from ConnectionInfo. Outcomes come back as "true" or an
 * error built by JsonUtil.resultData with a code: E033 for network trouble, E034 for an expired
 * session, E031 for account data, E032 for VM data, E024 for other failures. The session timer is
 * static, so all instances share one timer.
 */
using Downloadfile;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Library.Classes;
using Zalvinor.Quamevel.Library.Properties;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using CAPICOM;

namespace Zalvinor.Quamevel.Control
{
    public class DCloudHelper
    {
        /// <summary>
        /// The closeType argument is 1 from the logoff channel handler and 2 from the pre-data
        /// logoff channel handler.
        /// </summary>
        public delegate void CloseDelegate(int closeType);

        /// <summary>
        /// Starts with an empty handler, so the event has at least one handler and can be raised
        /// when nothing else subscribes.
        /// </summary>
        public event CloseDelegate CloseEvent = delegate { };

        private readonly Type classType = typeof(DCloudHelper);

        private ConnectionInfo connectionInfo;

        /// <summary>
        /// Static, so all DCloudHelper instances share it. SessionTimerStart creates it only when
        /// it is null, and SessionTimerStop sets it back to null.
        /// </summary>
        private static System.Timers.Timer sessionTimer;

        private DCloudChannel vdiChannel;

        /// <summary>
        /// One hour in milliseconds. It is both the timer interval and the idle limit that
        /// SessionTimer_Elapsed compares against.
        /// </summary>
        private const int SESSION_TIME = 3600000;

        private const int VC_SEND_RETURN_VALUE_TIME = 15000;

        private readonly object vcTimerObject = new object();
        /// <summary>
        /// Every method reads the server URL, token and keys from this ConnectionInfo, and the
        /// account and VM lookups write their results back into it.
        /// </summary>
        public DCloudHelper()
        {
            connectionInfo = ConnectionInfo.Instance();
        }

        /// <summary>
        /// The type is passed unchanged to both lookups, so it selects the CloudApp, VDI, PreData
        /// or PlatformManager variant of each call.
        /// </summary>
        public string SetCloudAppConnectionInfo(string type, string ip)
        {
            string result = string.Empty;
            result = GetUserADInfo(type);
            // The VM lookup runs only after the account lookup succeeded. Otherwise the account
            // lookup's error result, or an empty string, is returned as it is. Exceptions from
            // either lookup reach the caller.
            if (result.Equals("true"))
            {
                result = GetUserVMInfo(type, ip);
            }
            return result;
        }

        /// <summary>
        /// Returns "true" as soon as the thread starts, before the launch has run.
        /// RunLocalApplication's own result and any error code it produces are not passed back.
        /// </summary>
        public string RunApp(string appID)
        {
            Thread appRunThread = new Thread(delegate ()
            {
                RunLocalApplication(appID);
            });
            // A background thread does not keep the process alive if the application exits during
            // the launch. The single-threaded apartment is where the CAPICOM COM object in
            // RunLocalApplication gets created.
            appRunThread.IsBackground = true;
            appRunThread.SetApartmentState(ApartmentState.STA);
            appRunThread.Start();
            return "true";
        }

        /// <summary>
        /// Asks the storage service to resolve a path. It returns the first entry of resultList
        /// with forward slashes turned into backslashes, or an E024 result on any failure.
        /// </summary>
        public string GetStorageRealPath(string filePath, string type)
        {
            string realPath = string.Empty;
            try
            {
                JObject parameters = new JObject();
                parameters.Add("TokenID", connectionInfo.TokenID);
                parameters.Add("type", type);
                parameters.Add("path", filePath);
                string str = WebServicesUtil.RequestPlatform(connectionInfo.ServerURL, WebServicesUtil.QuamevelEndPoint.csbEndPoint, WebServicesUtil.StorageServices.storageService, WebServicesUtil.StorageMethods.getStorageFilePath, connectionInfo.TokenID, parameters.ToString(), connectionInfo.HashKey, Web_ContentType.JSON, connectionInfo.CompanyNo);
                JObject jObject = JObject.Parse(str);
                if (jObject.Property("serverMsg") != null)
                {
                    // The match with "success" ignores case.
                    if (jObject["serverMsg"].ToString().Equals("success", StringComparison.CurrentCultureIgnoreCase))
                    {
                        JArray jArray = (JArray)jObject["resultList"];
                        // An empty resultList throws here. The catch below turns that into an E024
                        // result.
                        realPath = jArray[0].ToString();
                    }
                    else
                    {
                        realPath = JsonUtil.resultData("E024", "getStorageFilePath 요청에 실패하였습니다.");
                        connectionInfo.quamevelLog.logger.Error(string.Format("getStorageFilePath 요청에 실패하였습니다. : {0}", str));
                    }
                }
                else
                {
                    realPath = JsonUtil.resultData("E024", "GetStorageRealPath serverMsg 값이 없습니다.");
                    connectionInfo.quamevelLog.logger.Error(string.Format("GetStorageRealPath serverMsg 값이 없습니다. : {0}", str));
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
                realPath = JsonUtil.resultData("E024", "GetStorageRealPath 요청에 실패했습니다.");
            }
            // This also runs on the error result. Example: "share/docs/a.txt" becomes
            // "share\docs\a.txt".
            realPath = realPath.Replace("/", @"\");
            return realPath;
        }

        public void EndPointLogOut(string isIEClose, string isLogRemove, string closeType, string mainAgent)
        {
        }

        /// <summary>
        /// Raises CloseEvent with 2 when the pre-data logoff channel connects.
        /// </summary>
        private void PreDataLogoffChannel_OnConnected(object sender)
        {
            CloseEvent?.Invoke(2);
        }

        /// <summary>
        /// Raises CloseEvent with 1 when the logoff channel connects.
        /// </summary>
        private void LogoffChannel_OnConnected(object sender)
        {
            CloseEvent?.Invoke(1);
        }

        /// <summary>
        /// Handles channel disconnects by code. -2 only logs that a reconnect is under way. -3
        /// shows the secure channel warning. -4 closes the channel and opens it again. -5 logs that
        /// the VDI session ended. Any other code does nothing.
        /// </summary>
        private void VdiChannel_OnDisconnected(object sender, int dis_Code)
        {
            if (dis_Code == -2)
            {
                connectionInfo.quamevelLog.logger.Info("네트워크 불안정으로 접속이 끊어졌습니다. 재접속 진행합니다.");
            }
            else if (dis_Code == -3)
            {
                ExecuteForm.Run_WaringForm("", Resources.SecureChannel_Connect_Failed);
            }
            else if (dis_Code == -4)
            {
                // The channel is closed before OpenChannel, so the reopen starts from a closed
                // channel.
                vdiChannel.CloseChannel(0);
                vdiChannel.OpenChannel();
            }
            else if (dis_Code == -5)
            {
                connectionInfo.quamevelLog.logger.Info("VDI가 종료되었습니다.");
            }
        }

        /// <summary>
        /// Does the same account lookup as GetUserADInfo but without its try block or call logging.
        /// An error body counts as an expired session when its message contains the session text,
        /// not when it equals the token text. Failures log h.errorMessage instead of the raw
        /// response.
        /// </summary>
        public string IsSessionStatus(string type)
        {
            string result = string.Empty;
            CSBParam sendData = new CSBParam
            {
                TokenID = connectionInfo.TokenID,
                company_no = connectionInfo.CompanyNo,
                EmployeeNo = int.Parse(connectionInfo.EmployeeNo)
            };
            string param = JsonUtil.SerializeJSon(sendData);

            string WebMethodName = string.Empty;
            // CloudApp and VDI map to the same web method. Any other type leaves the method name
            // empty, and the request is sent with it anyway.
            if (type.Equals("CloudApp", StringComparison.CurrentCultureIgnoreCase))
            {
                WebMethodName = WebServicesUtil.VSBMethods.getAdUserAccount;
            }
            else if (type.Equals("VDI", StringComparison.CurrentCultureIgnoreCase))
            {
                WebMethodName = WebServicesUtil.VSBMethods.getAdUserAccount;
            }
            else if (type.Equals("PreData", StringComparison.CurrentCultureIgnoreCase))
            {
                WebMethodName = WebServicesUtil.VSBMethods.getAdUserAccountForSmartaOldData;
            }
            else if (type.Equals("PlatformManager", StringComparison.CurrentCultureIgnoreCase))
            {
                WebMethodName = WebServicesUtil.VSBMethods.getAdUserAccountForPM;
            }

            string strData = WebServicesUtil.RequestPlatform(connectionInfo.ServerURL, WebServicesUtil.QuamevelEndPoint.csbEndPoint, WebServicesUtil.VSBServices.ActiveDirectorySvc, WebMethodName, connectionInfo.TokenID, param, connectionInfo.HashKey, Web_ContentType.JSON, connectionInfo.CompanyNo);
            // RequestPlatform returns the literal text "NetworkError" in place of a response body.
            // It is compared without regard to case.
            if (strData.Equals("NetworkError", StringComparison.CurrentCultureIgnoreCase))
            {
                result = JsonUtil.resultData("E033", Resources.DCloudClient_Run_Failed + Resources.User_Network_Unstable);
            }
            else
            {
                // Any body containing "errors" is parsed as ErrorData. An error body that is
                // neither E002 nor the session message leaves result as the empty string.
                if (strData.Contains("errors"))
                {
                    ErrorData errorData = JsonUtil.DeserializeJson<ErrorData>(strData);
                    if (errorData.errors.code == "E002" || errorData.errors.message.Contains("Session is not exists."))
                    {
                        result = JsonUtil.resultData("E034", Resources.Session_Expired);
                    }
                }
                else
                {
                    Hashmap h = JsonUtil.DeserializeJson<Hashmap>(strData);
                    // A serverMsg of "error" or a missing resultList counts as failure. E2001 is
                    // then reported as an expired session and any other code as E031.
                    if (h.serverMsg.Equals("error", StringComparison.CurrentCultureIgnoreCase) || h.resultList == null)
                    {
                        if (h.resultCode.Equals("E2001", StringComparison.CurrentCultureIgnoreCase))
                        {
                            result = JsonUtil.resultData("E034", Resources.Session_Expired);
                        }
                        else
                        {
                            result = JsonUtil.resultData("E031", Resources.DCloudClient_Run_Failed + Resources.UserInfo_Get_Failed);
                            connectionInfo.quamevelLog.logger.Error(string.Format("{0} AD 정보 호출에 실패했습니다. : {1}", type, h.errorMessage));
                            WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID, connectionInfo.TokenID, "E031", string.Format("{0} AD 정보 호출 오류 발생 : {1}", type, h.errorMessage), connectionInfo.HashKey);
                        }
                    }
                    else
                    {
                        // The first resultList entry is AES-encrypted text. It is decrypted with
                        // ConnectionInfo.RandomKey into a JSON account record.
                        string adInfoStr = SecurityUtil.DecryptAes(h.resultList[0].ToString(), connectionInfo.RandomKey);
                        // Text equal to "NULL" in any case, or empty text, is treated as a missing
                        // account.
                        if (adInfoStr.Equals("NULL", StringComparison.CurrentCultureIgnoreCase) || adInfoStr.Equals("", StringComparison.CurrentCultureIgnoreCase) || adInfoStr == string.Empty)
                        {
                            result = JsonUtil.resultData("E031", Resources.DCloudClient_Run_Failed + Resources.UserInfo_Get_Failed);
                            connectionInfo.quamevelLog.logger.Error(string.Format("사용자 AD계정에 문제가 있습니다. AD 계정 정보 : {0}", adInfoStr));
                            WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID, connectionInfo.TokenID, "E031", string.Format("{0} AD 정보 호출 오류 발생 : {1}", type, adInfoStr), connectionInfo.HashKey);
                        }
                        else
                        {
                            // Only the id and password pair for the requested type is copied into
                            // ConnectionInfo.ADInfo. The other pairs keep their earlier values.
                            ADinfo aDinfo = JsonUtil.DeserializeJson<ADinfo>(adInfoStr);
                            if (type.Equals("CloudApp", StringComparison.CurrentCultureIgnoreCase))
                            {
                                connectionInfo.ADInfo.id = aDinfo.id;
                                connectionInfo.ADInfo.password = aDinfo.password;
                            }
                            else if (type.Equals("VDI", StringComparison.CurrentCultureIgnoreCase))
                            {
                                connectionInfo.ADInfo.id_VDI = aDinfo.id_VDI;
                                connectionInfo.ADInfo.password_VDI = aDinfo.password_VDI;
                            }
                            else if (type.Equals("PreData", StringComparison.CurrentCultureIgnoreCase))
                            {
                                connectionInfo.ADInfo.id_PreData = aDinfo.id_PreData;
                                connectionInfo.ADInfo.password_PreData = aDinfo.password_PreData;
                            }
                            else if (type.Equals("PlatformManager", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // PlatformManager takes the plain id and password fields of the
                                // response, not fields with its own suffix.
                                connectionInfo.ADInfo.id_PlatformManager = aDinfo.id;
                                connectionInfo.ADInfo.password_PlatformManager = aDinfo.password;
                            }
                            result = "true";
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up the user's directory account for a service type and stores its id and password
        /// on ConnectionInfo.ADInfo. It returns "true" on success or a coded error result.
        /// Decryption failures and other exceptions are rethrown to the caller.
        /// </summary>
        public string GetUserADInfo(string type)
        {
            string result = string.Empty;
            try
            {
                CSBParam sendData = new CSBParam
                {
                    TokenID = connectionInfo.TokenID,
                    company_no = connectionInfo.CompanyNo,
                    EmployeeNo = int.Parse(connectionInfo.EmployeeNo)
                };
                string param = JsonUtil.SerializeJSon(sendData);

                string WebMethodName = string.Empty;
                // Picks the web method by type, ignoring case. CloudApp and VDI share one method.
                // An unknown type sends an empty method name.
                if (type.Equals("CloudApp", StringComparison.CurrentCultureIgnoreCase))
                {
                    WebMethodName = WebServicesUtil.VSBMethods.getAdUserAccount;
                }
                else if (type.Equals("VDI", StringComparison.CurrentCultureIgnoreCase))
                {
                    WebMethodName = WebServicesUtil.VSBMethods.getAdUserAccount;
                }
                else if (type.Equals("PreData", StringComparison.CurrentCultureIgnoreCase))
                {
                    WebMethodName = WebServicesUtil.VSBMethods.getAdUserAccountForSmartaOldData;
                }
                else if (type.Equals("PlatformManager", StringComparison.CurrentCultureIgnoreCase))
                {
                    WebMethodName = WebServicesUtil.VSBMethods.getAdUserAccountForPM;
                }

                connectionInfo.quamevelLog.logger.Info(string.Format("{0} AD 정보 호출", type));
                string strData = WebServicesUtil.RequestPlatform(connectionInfo.ServerURL, WebServicesUtil.QuamevelEndPoint.csbEndPoint, WebServicesUtil.VSBServices.ActiveDirectorySvc, WebMethodName, connectionInfo.TokenID, param, connectionInfo.HashKey, Web_ContentType.JSON, connectionInfo.CompanyNo);
                connectionInfo.quamevelLog.logger.Info(string.Format("{0} AD 정보 호출 완료", type));

                // "NetworkError" is the marker RequestPlatform returns in place of a response
                // body. It becomes E033.
                if (strData.Equals("NetworkError", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = JsonUtil.resultData("E033", Resources.DCloudClient_Run_Failed + Resources.User_Network_Unstable);
                }
                else
                {
                    if (strData.Contains("errors"))
                    {
                        ErrorData errorData = JsonUtil.DeserializeJson<ErrorData>(strData);
                        // Only code E002 or the exact token message maps to E034. Any other error
                        // body leaves result empty.
                        if (errorData.errors.code == "E002" || errorData.errors.message == "Token is not exists.")
                        {
                            result = JsonUtil.resultData("E034", Resources.Session_Expired);
                        }
                    }
                    else
                    {
                        Hashmap h = JsonUtil.DeserializeJson<Hashmap>(strData);
                        // serverMsg must not be null here, or Equals throws. The outer catch then
                        // rethrows that exception.
                        if (h.serverMsg.Equals("error", StringComparison.CurrentCultureIgnoreCase) || h.resultList == null)
                        {
                            // E2001 is read as an expired session. Any other failure is logged
                            // locally and also sent to the log system with the raw response.
                            if (h.resultCode.Equals("E2001", StringComparison.CurrentCultureIgnoreCase))
                            {
                                result = JsonUtil.resultData("E034", Resources.Session_Expired);
                            }
                            else
                            {
                                result = JsonUtil.resultData("E031", Resources.DCloudClient_Run_Failed + Resources.UserInfo_Get_Failed);
                                connectionInfo.quamevelLog.logger.Error(string.Format("{0} AD 정보 호출에 실패했습니다. : {1}", type, strData));
                                WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID, connectionInfo.TokenID, "E031", string.Format("{0} AD 정보 호출 오류 발생 : {1}", type, strData), connectionInfo.HashKey);
                            }
                        }
                        else
                        {
                            try
                            {
                                // The first resultList entry is decrypted with the per-session
                                // RandomKey. A wrong key or corrupt text raises
                                // CryptographicException.
                                string adInfoStr = SecurityUtil.DecryptAes(h.resultList[0].ToString(), connectionInfo.RandomKey);
                                // "NULL" in any case, or empty text, means the server has no
                                // account for this user.
                                if (adInfoStr.Equals("NULL", StringComparison.CurrentCultureIgnoreCase) || adInfoStr.Equals("", StringComparison.CurrentCultureIgnoreCase) || adInfoStr == string.Empty)
                                {
                                    result = JsonUtil.resultData("E031", Resources.DCloudClient_Run_Failed + Resources.UserInfo_Get_Failed);
                                    connectionInfo.quamevelLog.logger.Error(string.Format("사용자 AD계정에 문제가 있습니다. AD 계정 정보 : {0}", adInfoStr));
                                    WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID, connectionInfo.TokenID, "E031", string.Format("{0} AD 정보 호출 오류 발생 : {1}", type, adInfoStr), connectionInfo.HashKey);
                                }
                                else
                                {
                                    // The decrypted JSON sets only the id and password pair for
                                    // the requested type. Pairs for other types stay as they were.
                                    ADinfo aDinfo = JsonUtil.DeserializeJson<ADinfo>(adInfoStr);
                                    if (type.Equals("CloudApp", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        connectionInfo.ADInfo.id = aDinfo.id;
                                        connectionInfo.ADInfo.password = aDinfo.password;
                                    }
                                    else if (type.Equals("VDI", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        connectionInfo.ADInfo.id_VDI = aDinfo.id_VDI;
                                        connectionInfo.ADInfo.password_VDI = aDinfo.password_VDI;
                                    }
                                    else if (type.Equals("PreData", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        connectionInfo.ADInfo.id_PreData = aDinfo.id_PreData;
                                        connectionInfo.ADInfo.password_PreData = aDinfo.password_PreData;
                                    }
                                    else if (type.Equals("PlatformManager", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // PlatformManager stores the response's plain id and
                                        // password under its own ADInfo fields.
                                        connectionInfo.ADInfo.id_PlatformManager = aDinfo.id;
                                        connectionInfo.ADInfo.password_PlatformManager = aDinfo.password;
                                    }
                                    result = "true";
                                }
                            }
                            catch (CryptographicException ce)
                            {
                                // Logs the still-encrypted entry before rethrowing, so the log
                                // shows which value failed to decrypt.
                                connectionInfo.quamevelLog.logger.Error(string.Format("사용자 AD계정에 문제가 있습니다. AD 계정 정보 : {0}", h.resultList[0].ToString()));
                                throw ce;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Fetches the VM assigned to the user for a service type and stores its VM info, security
        /// settings and, when UseGateway is set, a gateway list on ConnectionInfo. Any exception is
        /// reported to the log system with code E032 and then rethrown.
        /// </summary>
        private string GetUserVMInfo(string type, string ip)
        {
            string result = string.Empty;
            try
            {
                // Unlike the account request, this one sends EmployeeNo as a string and also sends
                // the portal user id and the supplied VDI address.
                CSBParam sendData = new CSBParam
                {
                    TokenID = connectionInfo.TokenID,
                    company_no = connectionInfo.CompanyNo,
                    employee_no = connectionInfo.EmployeeNo,
                    portal_id = connectionInfo.UserID,
                    VDIIP = ip
                };
                string param = JsonUtil.SerializeJSon(sendData);

                string WebMethodName = string.Empty;
                // Each type has its own web method. An unknown type sends an empty method name.
                if (type.Equals("CloudApp", StringComparison.CurrentCultureIgnoreCase))
                {
                    WebMethodName = WebServicesUtil.VSBMethods.getUserDistVmList2;
                }
                else if (type.Equals("VDI", StringComparison.CurrentCultureIgnoreCase))
                {
                    WebMethodName = WebServicesUtil.VSBMethods.getUserDistVDIVmList;
                }
                else if (type.Equals("PreData", StringComparison.CurrentCultureIgnoreCase))
                {
                    WebMethodName = WebServicesUtil.VSBMethods.getUserSmartaOldVm;
                }
                else if (type.Equals("PlatformManager", StringComparison.CurrentCultureIgnoreCase))
                {
                    WebMethodName = WebServicesUtil.VSBMethods.getUserDistVmForPM;
                }

                connectionInfo.quamevelLog.logger.Info(string.Format("{0} VM 정보 호출", type));
                // Goes to the ReAppSvc service, not the directory service used for account
                // lookups.
                string strData = WebServicesUtil.RequestPlatform(connectionInfo.ServerURL, WebServicesUtil.QuamevelEndPoint.csbEndPoint, WebServicesUtil.VSBServices.ReAppSvc, WebMethodName, connectionInfo.TokenID, param, connectionInfo.HashKey, Web_ContentType.JSON, connectionInfo.CompanyNo);
                connectionInfo.quamevelLog.logger.Info(string.Format("{0} VM 정보 호출 완료", type));

                if (strData.Equals("NetworkError", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = JsonUtil.resultData("E033", Resources.DCloudClient_Run_Failed + Resources.User_Network_Unstable);
                }
                else
                {
                    if (strData.Contains("errors"))
                    {
                        ErrorData errorData = JsonUtil.DeserializeJson<ErrorData>(strData);
                        // Only E002 or the exact token message maps to E034. Other error bodies
                        // leave result empty.
                        if (errorData.errors.code == "E002" || errorData.errors.message == "Token is not exists.")
                        {
                            result = JsonUtil.resultData("E034", Resources.Session_Expired);
                        }
                    }
                    else
                    {
                        Hashmap h = JsonUtil.DeserializeJson<Hashmap>(strData);
                        // serverMsg of "error" or a missing resultList counts as failure. E2001
                        // maps to E034 and any other code to E032.
                        if (h.serverMsg.Equals("error", StringComparison.CurrentCultureIgnoreCase) || h.resultList == null)
                        {
                            if (h.resultCode.Equals("E2001", StringComparison.CurrentCultureIgnoreCase))
                            {
                                result = JsonUtil.resultData("E034", Resources.Session_Expired);
                            }
                            else
                            {
                                result = JsonUtil.resultData("E032", Resources.DCloudClient_Run_Failed + Resources.ServerInfo_Get_Failed);
                                connectionInfo.quamevelLog.logger.Error(string.Format("{0} VM 정보 호출에 실패했습니다. : {1}", type, strData));
                                WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID, connectionInfo.TokenID, "E032", string.Format("{0} VM 정보 호출 오류 발생: {1}", type, strData), connectionInfo.HashKey);
                            }
                        }
                        else
                        {
                            // The first resultList entry is a JSON record holding vmInfo,
                            // securityInfo and gatewayInfo. Empty vmInfo or securityInfo arrays
                            // throw an index error, which the catch logs and rethrows.
                            Resultlist vmInfo = JsonUtil.DeserializeJson<Resultlist>(h.resultList[0].ToString());
                            // Missing security flags get defaults: clipboard "Y", print "N",
                            // storage "N". The gap is also reported to the log system under E032.
                            if (vmInfo.securityInfo[0].ClipSetUp == null || vmInfo.securityInfo[0].PrintSetUp == null || vmInfo.securityInfo[0].StorageSetUp == null)
                            {
                                if (vmInfo.securityInfo[0].ClipSetUp == null)
                                {
                                    vmInfo.securityInfo[0].ClipSetUp = "Y";
                                }

                                if (vmInfo.securityInfo[0].PrintSetUp == null)
                                {
                                    vmInfo.securityInfo[0].PrintSetUp = "N";
                                }

                                if (vmInfo.securityInfo[0].StorageSetUp == null)
                                {
                                    vmInfo.securityInfo[0].StorageSetUp = "N";
                                }

                                WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID, connectionInfo.TokenID, "E032", string.Format("{0} VM 정보 호출 오류 발생: securityInfo 정보 없음", type), connectionInfo.HashKey);
                                result = JsonUtil.resultData("E032", Resources.DCloudClient_Run_Failed + Resources.ServerInfo_Get_Failed);
                            }

                            // CloudApp and VDI store securityInfo[0]. PreData and PlatformManager
                            // store securityInfo[1], so for those types the response needs at
                            // least two security entries.
                            if (type.Equals("CloudApp", StringComparison.CurrentCultureIgnoreCase))
                            {
                                connectionInfo.AppVmInfo = vmInfo.vmInfo[0];
                                connectionInfo.AppVMSecurityInfo = vmInfo.securityInfo[0];

                                // UseGateway goes through Convert.ToBoolean. The gateway list is
                                // parsed and stored only when it is true, so an earlier list stays
                                // in place otherwise.
                                if (Convert.ToBoolean(connectionInfo.AppVmInfo.UseGateway))
                                {
                                    List<Gatewayinfo> gatewayInfos = JsonUtil.DeserializeJson<List<Gatewayinfo>>(vmInfo.gatewayInfo.ToString());
                                    connectionInfo.AppVMGatewayInfo = gatewayInfos;
                                }
                            }
                            else if (type.Equals("VDI", StringComparison.CurrentCultureIgnoreCase))
                            {
                                connectionInfo.VDIVmInfo = vmInfo.vmInfo[0];
                                connectionInfo.VDIVMSecurityInfo = vmInfo.securityInfo[0];

                                if (Convert.ToBoolean(connectionInfo.VDIVmInfo.UseGateway))
                                {
                                    List<Gatewayinfo> gatewayInfos = JsonUtil.DeserializeJson<List<Gatewayinfo>>(vmInfo.gatewayInfo.ToString());
                                    connectionInfo.VDIVMGatewayInfo = gatewayInfos;
                                }
                            }
                            else if (type.Equals("PreData", StringComparison.CurrentCultureIgnoreCase))
                            {
                                connectionInfo.PreDataVmInfo = vmInfo.vmInfo[0];
                                connectionInfo.PreDataVmSecurityInfo = vmInfo.securityInfo[1];

                                if (Convert.ToBoolean(connectionInfo.PreDataVmInfo.UseGateway))
                                {
                                    List<Gatewayinfo> gatewayInfos = JsonUtil.DeserializeJson<List<Gatewayinfo>>(vmInfo.gatewayInfo.ToString());
                                    connectionInfo.PreDataVMGatewayInfo = gatewayInfos;
                                }
                            }
                            else if (type.Equals("PlatformManager", StringComparison.CurrentCultureIgnoreCase))
                            {
                                connectionInfo.PlatformManagerVmInfo = vmInfo.vmInfo[0];
                                connectionInfo.PlatformManagerVmSecurityInfo = vmInfo.securityInfo[1];

                                if (Convert.ToBoolean(connectionInfo.PlatformManagerVmInfo.UseGateway))
                                {
                                    List<Gatewayinfo> gatewayInfos = JsonUtil.DeserializeJson<List<Gatewayinfo>>(vmInfo.gatewayInfo.ToString());
                                    connectionInfo.PlatformManagerVMGatewayInfo = gatewayInfos;
                                }
                            }
                            result = "true";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text is sent to the log system before the exception goes back
                // to the caller.
                WebServicesUtil.RequestLogSystem(connectionInfo.ServerURL, connectionInfo.UserID, connectionInfo.TokenID, "E032", string.Format("{0} VM 정보 호출 오류 발생: {1}", type, ex.ToString()), connectionInfo.HashKey);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Asks the API gateway for user info. When second certification is on, it builds an
        /// encrypted, time-stamped argument. It then starts the local desktop loader, or opens a
        /// web page if the loader is not installed. Any exception gives an E024 result.
        /// </summary>
        private string RunLocalApplication(string appID)
        {
            string result = string.Empty;
            try
            {
                string arguments = string.Empty;
                // The token goes both in the query string and as the token parameter, with an
                // empty form body.
                string strData = WebServicesUtil.RequestApiGateway(connectionInfo.ServerURL
                    , string.Format("{0}?AUTH_A_TOKEN={1}", WebServicesUtil.QuamevelEndPoint.userInfoEndPoint, connectionInfo.TokenID)
                    , connectionInfo.TokenID
                    , ""
                    , "POST"
                    , connectionInfo.HashKey
                    , Web_ContentType.FORM);
                connectionInfo.quamevelLog.logger.Info(strData);
                // The path is built from the system drive letter. Example: drive "C" gives
                // C:\LorraBex\NeoRS\NeoRSDeskLoader.exe.
                string path = Path.Combine(ResourcesUtil.GetSystemDriveLabel() + ":" + Path.DirectorySeparatorChar, "LorraBex", "NeoRS", "NeoRSDeskLoader.exe");
                FileInfo fileInfo = new FileInfo(path);
                ApiGateWayObject apiGateWayObject = JsonUtil.DeserializeJson<ApiGateWayObject>(strData);
                // resultData is read only when resultCode is 200, because the && stops first.
                // Anything other than "T" in any case leaves arguments empty.
                if (apiGateWayObject.resultCode == 200 && apiGateWayObject.resultData.use_second_certification.Equals("T", StringComparison.CurrentCultureIgnoreCase))
                {
                    EncryptedData ed = new EncryptedData();
                    // CAPICOM EncryptedData encrypts with AES, using a key taken from a
                    // password-type secret.
                    ed.Algorithm.Name = CAPICOM_ENCRYPTION_ALGORITHM.CAPICOM_ENCRYPTION_ALGORITHM_AES;
                    ed.SetSecret("YOUR_SECRET_KEY", CAPICOM_SECRET_TYPE.CAPICOM_SECRET_PASSWORD);
                    string pwd;
                    // A user ID without "@" gets a fixed domain suffix, so the encrypted content
                    // always holds a full account name.
                    if (connectionInfo.UserID.Contains("@"))
                    {
                        // The time is five seconds ahead, formatted as hours, minutes and seconds
                        // with no separators. Example: 14:03:58 gives "140403".
                        ed.Content = string.Format("{0}|{1}", connectionInfo.UserID, DateTime.Now.AddSeconds(5).ToString("HHmmss"));
                    }
                    else
                    {
                        ed.Content = string.Format("{0}|{1}", connectionInfo.UserID + "@zalvinor.com", DateTime.Now.AddSeconds(5).ToString("HHmmss"));
                    }
                    pwd = ed.Encrypt(CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64);
                    // CAPICOM base64 output has CR LF line breaks. Removing them keeps the value
                    // as one unbroken command-line argument.
                    pwd = pwd.Replace("\r\n", "");
                    // The encrypted text follows a fixed prefix with no separator in between.
                    arguments = string.Format("DubleSecretDesk{0}", pwd);
                }
                // Checks if the loader file exists, and only then starts it, with or without the
                // certification argument.
                if (fileInfo.Exists)
                {
                    ProcessUtil.ProcessStart(path, arguments, false);
                }
                else
                {
                    Process.Start("http://203.0.113.10/NeoRs");
                }

                result = "true";
            }
            catch (Exception ex)
            {
                // Any failure in the request, parsing, encryption or process start ends here. The
                // error is logged and an E024 result is returned.
                result = JsonUtil.resultData("E024", "클라이언트 프로그램 실행에 실패했습니다.");
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Reads the local printer information and returns it in a VirtualChannelData. Read errors
        /// are logged and give an empty printInfo.
        /// </summary>
        public VirtualChannelData GetPrinterInfo()
        {
            string printerInfo = string.Empty;
            VirtualChannelData vcData = new VirtualChannelData();
            try
            {
                PrinterInfo pi = new PrinterInfo();
                printerInfo = pi.GetPrinterInfo();
            }
            catch (ThreadAbortException te)
            {
                connectionInfo.quamevelLog.logger.Error(te.ToString());
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Error(ex.ToString());
            }
            finally
            {
                // Blocks the calling thread, polling every 100 ms, until ConnectionInfo reports
                // the virtual channel connected. The wait has no time limit.
                while (!connectionInfo.IsVirtualChannelConnection)
                {
                    Thread.Sleep(100);
                }

                // Waits another half second after the connection flag is set before filling in the
                // data.
                Thread.Sleep(500);
                vcData.printInfo = printerInfo;
            }
            return vcData;
        }

        /// <summary>
        /// Decrypts with the same per-session RandomKey used for the account records.
        /// </summary>
        private string GetDecryptedValue(string value)
        {
            return SecurityUtil.DecryptAes(value, connectionInfo.RandomKey);
        }

        /// <summary>
        /// Starts the shared hourly timer once. Calls made while it is already running have no
        /// effect.
        /// </summary>
        public void SessionTimerStart()
        {
            if (sessionTimer == null)
            {
                sessionTimer = new System.Timers.Timer();
                // System.Timers.Timer repeats by default, so Elapsed fires every hour on a
                // thread-pool thread until SessionTimerStop.
                sessionTimer.Interval = SESSION_TIME;
                sessionTimer.Elapsed += new ElapsedEventHandler(SessionTimer_Elapsed);
                sessionTimer.Start();
            }
        }

        /// <summary>
        /// Stops and disposes the shared timer, then clears it so a later SessionTimerStart can
        /// create a new one.
        /// </summary>
        public void SessionTimerStop()
        {
            if (sessionTimer != null)
            {
                sessionTimer.Stop();
                sessionTimer.Close();
                sessionTimer.Dispose();
                sessionTimer = null;
            }
        }

        /// <summary>
        /// Extends the server session only while the user has been active within the last hour.
        /// Exceptions are logged, not raised, so one failed check does not stop the repeating
        /// timer.
        /// </summary>
        private void SessionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                double second = this.SecondsSinceLastInput();
                // Compares in milliseconds. Example: 600 s idle gives 600,000, which is below
                // 3,600,000, so the session is extended. 4,000 s idle gives 4,000,000, so it is
                // not.
                if (SESSION_TIME > (second * 1000))
                {
                    try
                    {
                        // The response is ignored. Only a thrown exception counts as failure.
                        WebServicesUtil.RequestApiGateway(connectionInfo.ServerURL, WebServicesUtil.QuamevelEndPoint.isSessionEndPoint, connectionInfo.TokenID, "", "GET", connectionInfo.HashKey, Web_ContentType.FORM);
                        connectionInfo.quamevelLog.logger.Info("Session 연장 호출");
                    }
                    catch (Exception se)
                    {
                        connectionInfo.quamevelLog.logger.Error(se.ToString());
                    }
                }
            }
            catch (Exception re)
            {
                connectionInfo.quamevelLog.logger.Error(re.ToString());
            }
        }

        /// <summary>
        /// Starts a program, hidden if requested, and has Process_Exited move the DRDesigner
        /// folders once it ends. Start failures become an Exception whose message holds the file
        /// name, arguments and original message.
        /// </summary>
        private void DRDesignerUpdateStart(string fileName, string arguments, bool isHidden)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(fileName, arguments);
                if (isHidden)
                {
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                }

                Process process = new Process
                {
                    StartInfo = psi,
                    EnableRaisingEvents = true
                };

                // The Exited handler is attached before Start, so a program that ends at once is not missed.
                process.Exited += new EventHandler(Process_Exited);
                process.Start();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("FileName : {0} / Arguments : {1} / Exception : {2}", fileName, arguments, ex.Message));
            }
        }

        /// <summary>
        /// After the started program exits, moves DRDesigner from under Zalvinor\Quamevel to the
        /// root of the system drive. Failures, such as a destination folder that already exists,
        /// are logged at info level.
        /// </summary>
        private void Process_Exited(object sender, EventArgs e)
        {
            try
            {
                DirectoryInfo printer = new DirectoryInfo(string.Format("{0}:\\{1}", ResourcesUtil.GetSystemDriveLabel(), @"DRDesigner"));
                // If the root DRDesigner folder already exists, only the VirturePrint subfolder is
                // moved into it. Otherwise the whole folder moves.
                if (printer.Exists)
                {
                    Directory.Move(string.Format("{0}:\\{1}", ResourcesUtil.GetSystemDriveLabel(), @"Zalvinor\Quamevel\DRDesigner\VirturePrint"),
                                   string.Format("{0}:\\{1}", ResourcesUtil.GetSystemDriveLabel(), @"DRDesigner\VirturePrint"));
                }
                else
                {
                    Directory.Move(string.Format("{0}:\\{1}", ResourcesUtil.GetSystemDriveLabel(), @"Zalvinor\Quamevel\DRDesigner"),
                                   string.Format("{0}:\\{1}", ResourcesUtil.GetSystemDriveLabel(), @"DRDesigner"));
                }
            }
            catch (Exception ex)
            {
                connectionInfo.quamevelLog.logger.Info(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the seconds since the last keyboard or mouse input, using the Win32
        /// GetLastInputInfo call.
        /// </summary>
        private double SecondsSinceLastInput()
        {
            PInvokeUtil.LASTINPUTINFO lastInPut = new PInvokeUtil.LASTINPUTINFO();
            // GetLastInputInfo requires cbSize to be set to the structure size before the call.
            lastInPut.cbSize = (uint)Marshal.SizeOf(lastInPut);
            PInvokeUtil.GetLastInputInfo(ref lastInPut);
            // Both values are tick counts in milliseconds. Unsigned subtraction stays correct when
            // the tick counter wraps. Example: ticks 120000 minus dwTime 90000 gives 30 seconds.
            return (((uint)Environment.TickCount - lastInPut.dwTime)) / 1000.0;
        }

        /// <summary>
        /// Downloads the file described by ConnectionInfo.FileDownloadinfo through
        /// DownloadfileHelper. The completion log line is written after the helper's constructor
        /// returns.
        /// </summary>
        public void GetFileDownLoad()
        {
            connectionInfo.quamevelLog.logger.Info("GetFileDownLoad 시작");
            // isMultiFile is parsed with Convert.ToBoolean. "true" or "false" in any case works,
            // null gives false, and any other text throws a FormatException.
            new DownloadfileHelper(connectionInfo.FileDownloadinfo.zipUrl, connectionInfo.FileDownloadinfo.param, Convert.ToBoolean(connectionInfo.FileDownloadinfo.isMultiFile));
            connectionInfo.quamevelLog.logger.Info("GetFileDownLoad 완료");
        }

        /// <summary>
        /// Runs the Internet Options history-clearing entry point through RunDll32, with no window
        /// and without waiting for it to finish. Start failures are logged.
        /// </summary>
        private void IEHistoryRemove()
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = Path.Combine(Environment.SystemDirectory, "RunDll32.exe");
                // The entry point and its numeric argument are passed to RunDll32 as given.
                psi.Arguments = "InetCpl.cpl,ClearMyTracksByProcess 255";
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                psi.RedirectStandardError = true;
                psi.RedirectStandardOutput = true;

                Process p = new Process
                {
                    StartInfo = psi
                };
                p.Start();
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(e.ToString());
            }
        }
    }
}
