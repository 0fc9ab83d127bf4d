using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using RestSharp;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 플랫폼 / API 게이트웨이 / 로그 시스템 호출
    /// </summary>
    public static class WebServicesUtil
    {
        /// <summary>
        /// 세션 만료 여부
        /// </summary>
        public static bool isSessionExpire = false;

        /// <summary>
        /// https 사용 여부
        /// </summary>
        public static bool isSSL = false;

        public static class QuamevelEndPoint
        {
            public const string csbEndPoint = "csb/";
            public const string userInfoEndPoint = "user/info/";
            public const string isSessionEndPoint = "user/session/";
            public const string logSystemEndPoint = "logsystem/post/";
        }

        public static class VSBServices
        {
            public const string ActiveDirectorySvc = "ActiveDirectorySvc";
            public const string ReAppSvc = "ReAppSvc";
        }

        public static class VSBMethods
        {
            public const string getAdUserAccount = "getAdUserAccount";
            public const string getAdUserAccountForSmartaOldData = "getAdUserAccountForSmartaOldData";
            public const string getAdUserAccountForPM = "getAdUserAccountForPM";
            public const string getUserDistVmList2 = "getUserDistVmList2";
            public const string getUserDistVDIVmList = "getUserDistVDIVmList";
            public const string getUserSmartaOldVm = "getUserSmartaOldVm";
            public const string getUserDistVmForPM = "getUserDistVmForPM";
            public const string getExSmartaUserStatus = "getExSmartaUserStatus";
        }

        public static class StorageServices
        {
            public const string storageService = "StorageSvc";
        }

        public static class StorageMethods
        {
            public const string getStorageFilePath = "getStorageFilePath";
        }

        //LogSystem 
        private class LogSystemInfo
        {
            public string quamevel_id { get; set; }
            public string oauth_token { get; set; }
            public string error_code { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// 네트워크 연결 여부
        /// </summary>
        public static bool IsInternetConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// 플랫폼 서비스 호출 (POST {url}{endPoint}{service}/{method}). 통신 실패 시 "NetworkError"
        /// </summary>
        public static string RequestPlatform(string requestUrl, string endPoint, string service, string method, string tokenID, string dataParams, string hashKey, Web_ContentType contentType, string companyNo)
        {
            // Path example: endPoint "csb/", service "ActiveDirectorySvc" and method
            // "getAdUserAccount" give "csb/ActiveDirectorySvc/getAdUserAccount", so endPoint
            // values must end with '/'.
            IRestResponse response = Request(requestUrl, string.Format("{0}{1}/{2}", endPoint, service, method), tokenID, dataParams, "POST", hashKey, contentType, companyNo);
            // Only transport failures give "NetworkError". An HTTP error status still returns its
            // body.
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                return "NetworkError";
            }
            return response.Content;
        }

        public static void RequestLogSystem(string requestUrl, string userID, string tokenID, string errorCode, string msg, string hashKey)
        {
            try
            {
                LogSystemInfo logInfo = new LogSystemInfo()
                {
                    quamevel_id = userID,
                    oauth_token = tokenID,
                    error_code = errorCode,
                    message = msg,
                };

                string dataParams = string.Format("index=scraping_agent&type=doc&data={0}", JsonUtil.SerializeJSon(logInfo));
                // The log call runs on a background thread, so the caller never waits for it and
                // an unfinished request does not keep the process alive. Every failure is
                // swallowed.
                Thread logThread = new Thread(() =>
                {
                    RequestApiGateway(
                        requestUrl,
                        QuamevelEndPoint.logSystemEndPoint,
                        tokenID,
                        dataParams,
                        "POST",
                        hashKey,
                        Web_ContentType.FORM
                    );
                });
                logThread.IsBackground = true;
                logThread.SetApartmentState(ApartmentState.STA);
                logThread.Start();
            }
            catch (Exception)
            {
            }
        }

        public static string RequestApiGateway(string requestUrl, string endPoint, string tokenID, string dataParams, string httpMethod, string hashKey, Web_ContentType contentType)
        {
            string responseStr = string.Empty;
            try
            {
                // Gateway calls pass no company number, so no company-no header is sent.
                IRestResponse response = Request(requestUrl, endPoint, tokenID, dataParams, httpMethod, hashKey, contentType, null);
                // The result is always one string: the body on 200, "Fail : status / body" on
                // other statuses, or the exception text. Callers can tell these apart only by
                // content.
                if (response.ErrorException != null)
                    throw response.ErrorException;
                if (response.StatusCode == HttpStatusCode.OK)
                    responseStr = response.Content.ToString();
                else
                    responseStr = String.Format("Fail : {0} / {1}", response.StatusCode.ToString(), response.Content.ToString());
            }
            catch (Exception ex)
            {
                responseStr = ex.ToString();
            }
            return responseStr;
        }

        private static readonly object restClientObject = new object();
        private static RestClient restClient = new RestClient();

        private static IRestResponse Request(string requestUrl, string endPoint, string tokenID, string dataParams, string httpMethod, string hashKey, Web_ContentType contentType, string companyNo)
        {
            // One RestClient is shared and its BaseUrl is set on each call. The lock keeps
            // concurrent calls from sending to each other's URL.
            lock (restClientObject)
            {
                string contentTypeString = contentType == Web_ContentType.JSON ? "application/json" : "application/x-www-form-urlencoded";
                string timeStamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1).ToLocalTime()).TotalMilliseconds).ToString();
                // The timestamp text goes into the header, the signing key and the signed message,
                // so all three must use the same string.
                string combinedKey = SHA256Hash(hashKey + timeStamp);

                //랜덤키 생성
                string transactionId = Guid.NewGuid().ToString("N");

                // These settings change process-wide ServicePointManager state, so once any https
                // call is made they apply to every other connection in the process.
                if (isSSL || requestUrl.ToLower().Contains("https://"))
                {
                    // 보안 프로토콜 강제 설정
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }

                // httpMethod must match a RestSharp Method name such as "POST" exactly, or
                // Enum.Parse throws.
                RestRequest request = new RestRequest((Method)Enum.Parse(typeof(Method), httpMethod));
                request.AddHeader("timestamp", timeStamp);
                request.AddHeader("content-type", contentTypeString);
                request.AddHeader("accept-charset", "UTF-8");
                request.AddHeader("authorization", string.Format("Bearer {0}", tokenID));
                // The signature is Base64(HMAC-SHA256(key = Base64(SHA-256(hashKey + timestamp)),
                // message = "/" + endPoint + timestamp + transactionId)). The timestamp and
                // transaction-id headers carry the values used in the message.
                request.AddHeader("quamevel-sign", HMACSha256(combinedKey, "/" + endPoint + timeStamp + transactionId));
                request.AddHeader("transaction-id", transactionId);
                request.AddHeader("client-id", "CloudApp");
                request.AddHeader("user-agent", "QuamevelRemoteApp");
                if (companyNo != null)
                {
                    request.AddHeader("company-no", companyNo);
                }
                if (!string.IsNullOrEmpty(dataParams))
                {
                    request.AddParameter(contentTypeString, dataParams, ParameterType.RequestBody);
                }
                restClient.BaseUrl = new Uri(requestUrl.TrimEnd('/') + "/" + endPoint);
                return restClient.Execute(request);
            }
        }

        private static bool ValidateServerCertificate(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        public static string HMACSha256(string hashKey, string msg)
        {
            // ASCII encoding turns any non-ASCII character in the key or the message into '?'
            // before hashing.
            var hmacsha256 = new HMACSHA256(Encoding.ASCII.GetBytes(hashKey));
            return Convert.ToBase64String(hmacsha256.ComputeHash(Encoding.ASCII.GetBytes(msg)));
        }

        public static string SHA256Hash(string data)
        {
            // Returns Base64 text, which Request then uses as the HMAC key string.
            return Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.ASCII.GetBytes(data)));
        }
    }
}
