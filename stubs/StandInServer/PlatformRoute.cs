// Stand-in for the platform's web services that 006 (the remote-app client) calls through
// WebServicesUtil (not the product's code). The sessions, accounts, VMs and gateways come from
// <data>/platform.json:
//   sessions  token -> { randomKey, companyNo, employeeNo, userID, account, expired, secondCertification }
//   accounts  name -> { id, password, id_VDI, password_VDI, id_PreData, password_PreData,
//                       id_PlatformManager, password_PlatformManager }
//   vms       CloudApp / PreData / PlatformManager -> { IP, PORT, UseGateway }; VDI -> [ {IP, PORT, UseGateway} ]
//   securityInfo [ {ClipSetUp, PrintSetUp, StorageSetUp}, ... ]; gatewayInfo [ {ip, port} ]
//   exSmartaUsers companyNo -> name of the user holding the past-data session
// Calls: POST <ctx>/csb/<service>/<method> (JSON body, bearer token): ActiveDirectorySvc's AD
// lookups answer the account encrypted with the session's random key (AES-256-CBC, key SHA-256 and
// IV MD5 of the key, Base64); ReAppSvc's VM lookups answer the VM, security and gateway entries, and
// getExSmartaUserStatus who holds the past-data session. An unknown token answers the "errors"
// body, an expired session serverMsg "error" with E2001. POST <ctx>/user/info/?AUTH_A_TOKEN= answers
// the user's second-certification setting, GET <ctx>/user/session/ renews the session (both kept
// under received/ as platform_*), and
// POST <ctx>/logsystem/post/ appends the log line to received/logsystem.txt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace StandInServer
{
    public class PlatformRoute : IRoute
    {
        static readonly JavaScriptSerializer json = new JavaScriptSerializer();
        static readonly object logLock = new object();

        public bool Handle(HttpListenerContext context, Server server)
        {
            string path = context.Request.Url.AbsolutePath;
            int csb = path.IndexOf("/csb/", StringComparison.Ordinal);
            bool userInfo = path.EndsWith("/user/info/"), session = path.EndsWith("/user/session/"), log = path.EndsWith("/logsystem/post/");
            if (csb < 0 && !userInfo && !session && !log)
                return false;

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            if (log)
            {
                string folder = Path.Combine(server.DataFolder, "received");
                lock (logLock)
                {
                    Directory.CreateDirectory(folder);
                    File.AppendAllText(Path.Combine(folder, "logsystem.txt"), WebUtility.UrlDecode(body) + "\n");
                }
                Server.Reply(context, 200, "application/json", "{\"result\":\"ok\"}");
                return true;
            }

            var data = (Dictionary<string, object>)json.DeserializeObject(File.ReadAllText(Path.Combine(server.DataFolder, "platform.json")));
            string authorization = context.Request.Headers["authorization"] ?? "";
            string token = userInfo ? context.Request.QueryString["AUTH_A_TOKEN"] : authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";
            var sessions = (Dictionary<string, object>)data["sessions"];
            var sessionData = token != null && sessions.ContainsKey(token) ? (Dictionary<string, object>)sessions[token] : null;

            if (userInfo || session)
            {
                server.Keep(string.Format("platform_{0}_{1}.txt", userInfo ? "userinfo" : "session", token), Encoding.UTF8.GetBytes(context.Request.Url.PathAndQuery));
                if (sessionData == null)
                    Server.Reply(context, 200, "application/json", "{\"resultCode\":401,\"resultMsg\":\"invalid token\"}");
                else if (session)
                    Server.Reply(context, 200, "application/json", "{\"resultCode\":200,\"resultData\":{\"session\":\"extended\"}}");
                else
                    Server.Reply(context, 200, "application/json", json.Serialize(new Dictionary<string, object>
                    {
                        ["resultCode"] = 200,
                        ["resultData"] = new Dictionary<string, object> { ["user_id"] = sessionData["userID"], ["use_second_certification"] = Get(sessionData, "secondCertification") ?? "F" },
                    }));
                return true;
            }

            string[] call = path.Substring(csb + 5).Trim('/').Split('/');
            var request = string.IsNullOrEmpty(body) ? new Dictionary<string, object>() : (Dictionary<string, object>)json.DeserializeObject(body);
            if (sessionData == null || Get(request, "TokenID") != token)
            {
                Server.Reply(context, 200, "application/json", "{\"errors\":{\"code\":\"E002\",\"message\":\"Token is not exists.\"}}");
                return true;
            }
            if (sessionData.ContainsKey("expired") && (bool)sessionData["expired"])
            {
                Reply(context, "error", "E2001", "session expired", null);
                return true;
            }
            if (call.Length != 2)
            {
                Reply(context, "error", "E4000", "unknown call " + string.Join("/", call), null);
                return true;
            }

            switch (call[0] + "/" + call[1])
            {
                case "ActiveDirectorySvc/getAdUserAccount":
                case "ActiveDirectorySvc/getAdUserAccountForSmartaOldData":
                case "ActiveDirectorySvc/getAdUserAccountForPM":
                    AdAccount(context, data, sessionData, request, call[1]);
                    break;
                case "ReAppSvc/getUserDistVmList2":
                case "ReAppSvc/getUserDistVDIVmList":
                case "ReAppSvc/getUserSmartaOldVm":
                case "ReAppSvc/getUserDistVmForPM":
                    VmList(context, data, call[1], Get(request, "VDIIP"));
                    break;
                case "ReAppSvc/getExSmartaUserStatus":
                    var holders = data.ContainsKey("exSmartaUsers") ? (Dictionary<string, object>)data["exSmartaUsers"] : new Dictionary<string, object>();
                    string company = Get(request, "company_no") ?? "";
                    if (holders.ContainsKey(company))
                        Reply(context, Convert.ToString(holders[company]), "9999", null, new object[0]);
                    else
                        Reply(context, "success", "0000", null, new object[0]);
                    break;
                default:
                    Reply(context, "error", "E4000", "unknown call " + call[0] + "/" + call[1], null);
                    break;
            }
            return true;
        }

        static void AdAccount(HttpListenerContext context, Dictionary<string, object> data, Dictionary<string, object> sessionData, Dictionary<string, object> request, string method)
        {
            var accounts = (Dictionary<string, object>)data["accounts"];
            string name = Get(sessionData, "account");
            if (Get(request, "company_no") != Get(sessionData, "companyNo") || Convert.ToString(request.ContainsKey("EmployeeNo") ? request["EmployeeNo"] : null) != Get(sessionData, "employeeNo"))
            {
                Reply(context, "error", "E3001", "no such employee", null);
                return;
            }
            string plain = "NULL";
            if (name != null && accounts.ContainsKey(name))
            {
                var account = (Dictionary<string, object>)accounts[name];
                plain = method == "getAdUserAccountForPM"
                    ? json.Serialize(new Dictionary<string, object> { ["id"] = Get(account, "id_PlatformManager"), ["password"] = Get(account, "password_PlatformManager") })
                    : json.Serialize(account);
            }
            Reply(context, "success", "0000", null, new object[] { Encrypt(plain, Get(sessionData, "randomKey")) });
        }

        static void VmList(HttpListenerContext context, Dictionary<string, object> data, string method, string vdiIP)
        {
            var vms = (Dictionary<string, object>)data["vms"];
            object vm = null;
            if (method == "getUserDistVDIVmList")
                vm = vms.ContainsKey("VDI") ? ((IEnumerable)vms["VDI"]).Cast<Dictionary<string, object>>().FirstOrDefault(v => Get(v, "IP") == vdiIP) : null;
            else
            {
                string type = method == "getUserDistVmList2" ? "CloudApp" : method == "getUserSmartaOldVm" ? "PreData" : "PlatformManager";
                vm = vms.ContainsKey(type) ? vms[type] : null;
            }
            if (vm == null)
            {
                Reply(context, "error", "E3002", "no VM assigned", null);
                return;
            }
            Reply(context, "success", "0000", null, new object[]
            {
                new Dictionary<string, object> { ["vmInfo"] = new[] { vm }, ["securityInfo"] = data["securityInfo"], ["gatewayInfo"] = data.ContainsKey("gatewayInfo") ? data["gatewayInfo"] : new object[0] }
            });
        }

        static void Reply(HttpListenerContext context, string serverMsg, string resultCode, string errorMessage, object[] resultList)
        {
            var answer = new Dictionary<string, object> { ["serverMsg"] = serverMsg, ["resultCode"] = resultCode };
            if (errorMessage != null) answer["errorMessage"] = errorMessage;
            if (resultList != null) answer["resultList"] = resultList;
            Server.Reply(context, 200, "application/json", json.Serialize(answer));
        }

        static string Get(Dictionary<string, object> map, string key)
        {
            return map != null && map.ContainsKey(key) && map[key] != null ? Convert.ToString(map[key]) : null;
        }

        /// <summary>The session's random key encrypts the AD account (AES-256-CBC, key SHA-256, IV MD5 of the key).</summary>
        public static string Encrypt(string plain, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
                byte[] bytes = Encoding.UTF8.GetBytes(plain);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }
    }
}
