/*
 * Static helpers for a scraping agent: starting and finding processes, building URL-encoded JSON
 * result strings, decrypting Base64 AES payloads, and calling a signed HTTP gateway. Gateway calls
 * go through RequestApiGateway, which makes a timestamp, a per-call transaction id and an
 * HMAC-SHA256 "quamevel-sign" header keyed by SHA256Hash(hashKey + timestamp).
 * RequestCertFileUpload signs the same way but posts a hand-built multipart body over
 * HttpWebRequest. RequestLogSystem and GetTimeStamp are thin callers of RequestApiGateway. The one
 * shared RestClient is guarded by a lock, and HTTPS calls change process-wide ServicePointManager
 * settings.
 */
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Log;
using Zalvinor.Quamevel.Scrapping.Classes;
using Melralia.BizOn.Scraping.UpdateService;
using DSAPI;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;

namespace Zalvinor.Quamevel.Scrapping
{
    /// <summary>
    /// Holds no instance state: every field and method is static, so all callers share the
    /// RestClient and its lock.
    /// </summary>
    class QuamevelScrappingUtil
    {
        private const string UPDATER_PATH = @"\Zalvinor\Quamevel\QuamevelUpdater\QuamevelUpdater.exe";

        /// <summary>
        /// Computed once during type initialization; if ResourcesUtil throws here, the type
        /// initializer fails and every later use of this class throws TypeInitializationException.
        /// </summary>
        public static readonly string systemDrive = ResourcesUtil.GetSystemDriveLabel();
        private const string AGENT_PATH = @"\Zalvinor\Quamevel\";

        private static string GetSystemDriveLabel()
        {
            try
            {
                // Takes the first character of the Program Files path, for example "C" when that
                // folder is on drive C; any failure is rethrown as a plain Exception carrying the
                // original's full text.
                return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Substring(0, 1);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// waitTime is in seconds and multiplied by 1000 for WaitForExit, so 5 waits up to 5000 ms.
        /// The call returns when the process exits or the wait ends, and a process still running is
        /// left running. isHidden only changes the window style. Start failures are rethrown with
        /// the file name, arguments and original message.
        /// </summary>
        public static void ProcessStart(string fileName, string arguments, int waitTime, bool isHidden)
        {
            try
            {
                var prcocessStartInfo = new ProcessStartInfo(fileName, arguments);
                if (isHidden)
                {
                    prcocessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                var prcocess = new Process { StartInfo = prcocessStartInfo };
                prcocess.Start();
                prcocess.WaitForExit(1000 * waitTime);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("FileName : {0} / Arguments : {1} / Exception : {2}", fileName, arguments, e.Message));
            }
        }

        /// <summary>
        /// Returns true when the OS lists a process with this name (given without ".exe").
        /// Otherwise, under Mono on a system with /proc, it scans command lines.
        /// </summary>
        public static bool IsProcessStart(string processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                if (processes.Length > 0)
                {
                    return true;
                }

                // Mono 에서는 관리 프로그램의 프로세스 이름이 "mono" 이므로, 실행 중인 명령줄에서 프로그램을 찾는다.
                if (Type.GetType("Mono.Runtime") != null && Directory.Exists("/proc"))
                {
                    foreach (string folder in Directory.GetDirectories("/proc"))
                    {
                        try
                        {
                            // cmdline holds NUL-separated arguments, so
                            // "mono\0/opt/app/Agent.exe\0" splits into the runtime at index 0 and
                            // a path whose base name "Agent" matches processName "Agent". The
                            // trailing NUL leaves an empty last element, which the ".exe" test
                            // skips.
                            string[] commandLine = File.ReadAllText(Path.Combine(folder, "cmdline")).Split('\0');
                            if (Path.GetFileName(commandLine[0]).StartsWith("mono") && Array.Exists(commandLine, arg => arg.EndsWith(".exe") && Path.GetFileNameWithoutExtension(arg) == processName))
                            {
                                return true;
                            }
                        }
                        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                        {
                            // 프로세스가 아닌 폴더, 이미 종료된 프로세스
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any other failure is rethrown as a plain Exception whose message is the
                // original's full text.
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// Both fields are URL-encoded before serialization. UrlEncode turns spaces into "+", so
        /// the message swaps those for "%20" ("disk full" becomes "disk%20full"). A literal "+" was
        /// already encoded as "%2b" and stays untouched. The code field keeps "+" for spaces.
        /// </summary>
        public static string resultData(string resultCode, string resultMsg)
        {
            ResultObject2 resultObject = new ResultObject2();
            resultObject.resultCode = HttpUtility.UrlEncode(resultCode);
            resultObject.resultMsg = HttpUtility.UrlEncode(resultMsg).Replace("+", "%20");
            return SerializeJSon(resultObject);
        }

        public static string SerializeJSon(object obj)
        {
            // Properties that are null are left out of the JSON entirely.
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
        }

        public static T DeserializeJson<T>(string jsonString) where T : class
        {
            // Null JSON values are assigned as null. Text that is not valid JSON throws, and empty
            // input returns null.
            return JsonConvert.DeserializeObject<T>(jsonString, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include });
        }

        /// <summary>
        /// Expects Base64 text and decrypts it with AES-256 in ECB mode with PKCS7 padding under a
        /// fixed key, returning UTF-8 text. AES_decrypt uses CBC and a different key, so ciphertext
        /// meant for one cannot be read by the other.
        /// </summary>
        public static string AES_decrypt_Scrapping(string Input)
        {
            RijndaelManaged aes = new RijndaelManaged();

            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;

            // The key string's UTF-8 bytes must total 32 to match KeySize 256, or assigning Key
            // throws.
            aes.Key = System.Text.Encoding.UTF8.GetBytes("AES_SCRAPPING_KEY_PLACEHOLDER_32");
            aes.IV = new byte[16];

            var decrypt = aes.CreateDecryptor();
            byte[] xBuff = null;
            using (var ms = new MemoryStream())
            {
                // Disposing the CryptoStream before ms.ToArray flushes the final block and strips
                // the padding, so reading ms inside this block would miss the last block. Invalid
                // Base64 throws FormatException; wrong padding throws CryptographicException.
                using (var cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Write))
                {
                    byte[] xXml = Convert.FromBase64String(Input);
                    cs.Write(xXml, 0, xXml.Length);
                }

                xBuff = ms.ToArray();
            }

            return Encoding.UTF8.GetString(xBuff);
        }

        /// <summary>
        /// Same pipeline as AES_decrypt_Scrapping, but in CBC mode and with its own fixed key.
        /// </summary>
        public static string AES_decrypt(string Input)
        {
            RijndaelManaged aes = new RijndaelManaged();

            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            aes.Key = System.Text.Encoding.UTF8.GetBytes("AES_DEFAULT_KEY_PLACEHOLDER_0032");
            aes.IV = new byte[16];

            var decrypt = aes.CreateDecryptor();
            byte[] xBuff = null;
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Write))
                {
                    byte[] xXml = Convert.FromBase64String(Input);
                    cs.Write(xXml, 0, xXml.Length);
                }

                xBuff = ms.ToArray();
            }

            return Encoding.UTF8.GetString(xBuff);
        }

#pragma warning disable IDE0060 // 사용되지 않는 매개 변수를 제거합니다.
        /// <summary>
        /// Uploads a certificate file and its metadata as multipart/form-data with bearer and
        /// signature headers, and returns true only on HTTP 200. A WebException, including one that
        /// GetResponse throws for an error status, is logged and gives false. Any other exception
        /// is logged and rethrown.
        /// </summary>
        public static bool RequestCertFileUpload(
            string ccode, string cno, string cert_password, string cert_issue, string cert_expire_date,
            string insert_user, string filePath, string serverUrl, string hashKey, string tokenID)
        {
#pragma warning restore IDE0060 // 사용되지 않는 매개 변수를 제거합니다.
            bool isSuccess = false;
            try
            {
                Dictionary<string, object> postParameters = new Dictionary<string, object>();
                string timeStamp = string.Empty;
                //Ticks를 16진수로 변환
                string boundary = DateTime.Now.Ticks.ToString("x").Trim();
                // For a URL of the form scheme "://" server "/" path, protocol is the scheme plus
                // "://", host is everything after that, and endpoint is whatever follows host's
                // first "/". If host has no "/", IndexOf returns -1 and endpoint becomes the whole
                // host. The endpoint, not the full URL, is what gets signed.
                string protocol = serverUrl.Substring(0, (serverUrl.IndexOf("://")) + 3);
                string host = serverUrl.Substring((serverUrl.IndexOf("://")) + 3);
                string hostValue = protocol + host.Substring(0, (host.IndexOf("/")) + 1);
                string endpoint = host.Substring((host.IndexOf("/")) + 1);
                string transactionId = QuamevelScrappingUtil.RandomString(transactionIdKeySize);
                // This timestamp is in seconds, unlike the milliseconds in RequestApiGateway. The
                // same string feeds the key hash, the signed message and the timestamp header, so
                // all three must use this one value.
                timeStamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1).ToLocalTime()).TotalSeconds).ToString();
                string combinedKey = QuamevelScrappingUtil.SHA256Hash(hashKey + timeStamp);
                // Reads the whole file into memory; a missing file throws into the general catch
                // and is rethrown. The file part's name is the full path with "/" turned into "\".
                FileParameter newFile = new FileParameter(File.ReadAllBytes(filePath), filePath.Replace('/', '\\'));
                FileInfo fileInfo = new FileInfo(filePath);
                // Non-file values are written through string.Format, so each becomes its ToString
                // text, and a null value becomes an empty field.
                postParameters.Add("company_code", ccode);
                postParameters.Add("cno", cno);
                postParameters.Add("certification_password", cert_password);
                postParameters.Add("cert_issue", cert_issue);
                postParameters.Add("cert_expire_date", cert_expire_date);
                postParameters.Add("user_id", insert_user);
                postParameters.Add("file", newFile);
                postParameters.Add("folder_path", fileInfo.DirectoryName.Replace('/', '\\'));

                byte[] formData = GetMultipartFormData(postParameters, boundary);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(serverUrl));//서버URL
                request.ContentType = String.Format("multipart/form-data; boundary={0}", boundary);
                request.Method = "POST";
                // Timeout is in milliseconds, so 3000000 is 50 minutes.
                request.Timeout = 3000000;
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                request.KeepAlive = true;
                // ContentLength must equal the number of bytes written to the request stream
                // below, or the request fails.
                request.ContentLength = formData.Length;
                request.Headers.Add("cno", cno); // Cloud 주문번호
                // This Add overload takes a single "name:value" string and splits it at the first
                // colon.
                request.Headers.Add(String.Format("Authorization:Bearer {0}", tokenID));//비프로세스는 Authorization 정보를 반드시 필요로 합니다.
                // The HMAC key is SHA256Hash(hashKey + timeStamp). The message is "/" + endpoint +
                // timeStamp + transactionId, so endpoint "api/upload" with timestamp T and id X
                // signs "/api/upload" + T + X.
                request.Headers.Add("quamevel-sign", HMACSha256(combinedKey, "/" + endpoint + timeStamp + transactionId));
                request.Headers.Add(string.Format("timestamp:{0}", timeStamp));
                request.Headers.Add(string.Format("transaction-id:{0}", transactionId));
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(formData, 0, formData.Length);
                    stream.Close();
                }
                // GetResponse throws WebException for error statuses, so the non-OK branch only
                // runs for other success codes such as 201 or 204. In that case the body is read
                // and discarded.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    QuamevelLog.LogWrite(typeof(QuamevelScrapping), QuamevelLog.Level.Error, "6");
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        isSuccess = false;
                        using (Stream responseStream = response.GetResponseStream())
                        using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            streamReader.ReadToEnd();
                        }
                    }
                    else
                    {
                        isSuccess = true;
                    }
                }

            }
            catch (WebException ex)
            {
                QuamevelLog.LogWrite(typeof(QuamevelScrapping), QuamevelLog.Level.Error, ex.ToString());
                System.Diagnostics.Trace.Write(ex.ToString());
                isSuccess = false;
            }
            catch (Exception e)
            {
                QuamevelLog.LogWrite(typeof(QuamevelScrapping), QuamevelLog.Level.Error, e.ToString());
                throw e;
            }
            return isSuccess;
        }

        private static readonly Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Builds the multipart body in memory. Each part starts with "--boundary" and a
        /// Content-Disposition header, parts are separated by CRLF, and a closing "--boundary--"
        /// line ends the body. For fields a=1 and b=2 the output is
        /// "--B\r\n…name=\"a\"\r\n\r\n1\r\n--B\r\n…name=\"b\"\r\n\r\n2\r\n--B--\r\n". An empty
        /// dictionary yields only the footer.
        /// </summary>
        private static byte[] GetMultipartFormData(
            Dictionary<string, object> postParameters, string boundary)
        {
            Stream formDataStream = new System.IO.MemoryStream();
            bool needsCLRF = false;

            foreach (var param in postParameters)
            {
                // needsCLRF is false only before the first part, so CRLFs fall between parts and
                // never lead the body.
                if (needsCLRF)
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));

                needsCLRF = true;

                if (param.Value is FileParameter)
                {
                    // File parts also get filename and Content-Type headers, which fall back to
                    // the parameter key and application/octet-stream when null. Their raw bytes
                    // follow with no text encoding.
                    FileParameter fileToUpload = (FileParameter)param.Value;

                    // Add just the first part of this param, since we will write the file data directly to the Stream
                    string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}\r\n\r\n",
                        boundary,
                        param.Key,
                        fileToUpload.FileName ?? param.Key,
                        fileToUpload.ContentType ?? "application/octet-stream");

                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));

                    // Write the file data directly to the Stream, rather than serializing it to a string.
                    formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);
                }
                else
                {
                    string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);
                    formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                }
            }

            // Add the end of the request.  Start with a newline
            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // Dump the Stream into a byte[]
            formDataStream.Position = 0;
            // The array is sized from the stream length, and one Read fills it because a
            // MemoryStream returns every requested byte it holds.
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Close();

            return formData;
        }
        /// <summary>
        /// Holds raw bytes plus an optional name and content type. The shorter constructors chain
        /// to the three-argument one and leave missing values null.
        /// </summary>
        private class FileParameter
        {
            public byte[] File { get; set; }
            public string FileName { get; set; }
            public string ContentType { get; set; }
            public FileParameter(byte[] file) : this(file, null) { }
            public FileParameter(byte[] file, string filename) : this(file, filename, null) { }
            public FileParameter(byte[] file, string filename, string contenttype)
            {
                File = file;
                FileName = filename;
                ContentType = contenttype;
            }
        }

        //LogSystem 
        private class LogSystemInfo
        {
            /// <summary>
            /// Property names become the JSON field names as written, and null properties are
            /// omitted by SerializeJSon.
            /// </summary>
            public string quamevel_id { get; set; }
            public string oauth_token { get; set; }
            public string error_code { get; set; }
            public string message { get; set; }
        }
        /// <summary>
        /// Both endpoints end with "/" because they are appended directly to the base URL, and they
        /// are signed with a leading "/".
        /// </summary>
        private static readonly string logSystemEndPoint = "logsystem/post/";
        private static readonly string timeStampEndPoint = "get_timestamp/";


        /// <summary>
        /// Builds a form body holding the serialized info and posts it on a new thread, returning
        /// before the request runs. The gateway reply is discarded. RequestApiGateway turns its own
        /// errors into a return string, so failures leave no trace, and exceptions while building
        /// or starting the thread are swallowed.
        /// </summary>
        private static void RequestLogSystem(string requestUrl, string userID, string tokenID, string errorCode, string msg, string hashKey)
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

                string dataParams = string.Format("index=scraping_agent&type=doc&data={0}", QuamevelScrappingUtil.SerializeJSon(logInfo));
                Thread logThread = new Thread(() =>
                {
                    QuamevelScrappingUtil.RequestApiGateway(
                        requestUrl,
                        logSystemEndPoint,
                        tokenID,
                        dataParams,
                        "POST",
                        hashKey,
                        Web_ContentType.Application_X_WWW_Form_Urlencoded
                    );
                });
                // A background thread does not keep the process alive, so a log still in flight
                // can be dropped when the application exits.
                logThread.IsBackground = true;
                logThread.SetApartmentState(ApartmentState.STA);
                logThread.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Length of the RandomString ids used by RequestCertFileUpload; RequestApiGateway uses a
        /// 32-character GUID instead.
        /// </summary>
        private static readonly int transactionIdKeySize = 10;
        /// <summary>
        /// Guards restClient, whose BaseUrl is reassigned on every call. Without the lock,
        /// concurrent callers such as log threads could send to each other's URL.
        /// </summary>
        private static readonly object restClientObject = new object();
        private static RestClient restClient = new RestClient();
        

        /// <summary>
        /// Sends one signed request and returns the body on HTTP 200, "Fail : &lt;status&gt; /
        /// &lt;body&gt;" otherwise, or the exception text if anything throws. Nothing is thrown to
        /// callers, so they must inspect the string. requestUrl should end with "/" because
        /// endPoint is appended directly, as in base + "get_timestamp/".
        /// </summary>
        private static string RequestApiGateway(string requestUrl, string endPoint, string tokenID, string dataParams, string httpMethod, string hashKey, Web_ContentType contentType)
        {
            if (dataParams == null)
            {
                dataParams = "";
            }
            string responseStr = string.Empty;
            try
            {
                lock (restClientObject)
                {
                    string contentTypeString = GetcontentTypeString(contentType);
                    // This timestamp is in milliseconds. The same string goes in the timestamp
                    // header, the key hash and the signed message.
                    string timeStamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1).ToLocalTime()).TotalMilliseconds).ToString();
                    string combinedKey = QuamevelScrappingUtil.SHA256Hash(hashKey + timeStamp);

                    //랜덤키 생성
                    string transactionId = Guid.NewGuid().ToString("N");

                    // The match is case-insensitive over the whole URL. These settings are
                    // process-wide, so they also govern later HttpWebRequest calls such as
                    // RequestCertFileUpload, and plain http calls leave them as they were.
                    if (requestUrl.ToLower().Contains("https://"))
                    {
                        // CS-디자인서버 통신 - 보안 프로토콜 강제 설정
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);    // 인증서 검증
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;    // 보안 프로토콜 강제
                    }

                    // Enum.Parse is case-sensitive, so httpMethod must exactly match a RestSharp
                    // Method name such as "GET" or "POST". Anything else throws and comes back as
                    // exception text.
                    RestRequest request = new RestRequest((Method)Enum.Parse(typeof(Method), httpMethod));
                    request.AddHeader("timestamp", timeStamp);
                    request.AddHeader("content-type", contentTypeString);
                    request.AddHeader("accept-charset", "UTF-8");
                    request.AddHeader("authorization", string.Format("Bearer {0}", tokenID));
                    request.AddHeader("quamevel-sign", QuamevelScrappingUtil.HMACSha256(combinedKey, "/" + endPoint + timeStamp + transactionId));
                    request.AddHeader("transaction-id", transactionId);   //암호화 관련되어서 무조건 들어가야함
                    request.AddHeader("client-id", "CloudApp");
                    request.AddHeader("user-agent", "QuamevelRemoteApp");
                    // The body is sent raw under the given content type, including the empty
                    // string that GetTimeStamp passes with GET.
                    request.AddParameter(contentTypeString, dataParams, ParameterType.RequestBody);
                    restClient.BaseUrl = new Uri(requestUrl + endPoint);
                    IRestResponse response = restClient.Execute(request);

                    if (response.StatusCode == HttpStatusCode.OK)
                        responseStr = response.Content.ToString();
                    else
                        responseStr = String.Format("Fail : {0} / {1}", response.StatusCode.ToString(), response.Content.ToString());
                }
            }
            catch (Exception ex)
            {
                responseStr = ex.ToString();
            }
            return responseStr;
        }
#pragma warning disable IDE0060 // 사용되지 않는 매개 변수를 제거합니다.
        /// <summary>
        /// Returns true only when sslPolicyErrors is None, so any chain, name or
        /// missing-certificate error rejects the connection.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
#pragma warning restore IDE0060 // 사용되지 않는 매개 변수를 제거합니다.
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }


        //#############
        // Updater
        //#############
        public static void ScrappingUpdate()
        {
            // Passes a fixed four-element parameter array to the external UpdateService. Nothing
            // is returned or checked here, and any exception reaches the caller.
            Melralia.BizOn.Scraping.UpdateService.UpdateService objUpdateService = new Melralia.BizOn.Scraping.UpdateService.UpdateService();
            var objUpdateServiceParams = new string[] {
                "10501",    //스크래핑 문서번호
                "",         //스크래핑 dat file
                "40",       //통합서버 version.service 명
                ""
            };

            objUpdateService.DoUpdate(objUpdateServiceParams);
        }
        //#############
        // Scrapping
        //#############
        //banking 라이브러리
        public static DataTable RunScrappingLibrary(Object[] inputData)
        {
            // Creates a new clsDSAPI on every call and returns its DataTable unchanged. inputData
            // passes straight through, and exceptions propagate to the caller.
            clsDSAPI api = new clsDSAPI();
            return api.SendRetrieveData(inputData);
        }
        //#############
        // API Gateway
        //#############
        //TimeStamp
        public static string GetTimeStamp(string url)
        {
            // Calls get_timestamp/ with an empty token, body and hash key, then reads the
            // timestamp field of the JSON reply.
            StringBuilder sb = new StringBuilder();
            sb.Append(RequestApiGateway(url,
                timeStampEndPoint,
                "",
                "",
                "GET",
                "",
                Web_ContentType.Application_X_WWW_Form_Urlencoded));
            // Error strings from RequestApiGateway are not JSON, so deserialization throws on
            // them. An empty reply yields null and a NullReferenceException on the next line.
            ApiGateWayObject apiGatewayObject = DeserializeJson<ApiGateWayObject>(sb.ToString());

            return apiGatewayObject.timestamp.ToString();
        }
        //HMACSha256
        public static string HMACSha256(string hashKey, string msg)
        {
            // Key and message are read as ASCII, so non-ASCII characters become "?". The 32-byte
            // MAC is returned as 44 Base64 characters. Callers pass SHA256Hash output as the key.
            var hmacsha256 = new HMACSHA256(System.Text.Encoding.ASCII.GetBytes(hashKey));
            byte[] msgBytes = System.Text.Encoding.ASCII.GetBytes(msg);
            return Convert.ToBase64String(hmacsha256.ComputeHash(msgBytes));
        }
        //SHA256Hash
        public static string SHA256Hash(string Data)
        {
            var sha256 = new SHA256Managed();
            // ASCII bytes are hashed with SHA-256 and Base64-encoded, giving 44 characters that
            // end in "=".
            return Convert.ToBase64String(sha256.ComputeHash(Encoding.ASCII.GetBytes(Data)));
        }
        //RandomString
        public static string RandomString(int keySize)
        {
            // Builds keySize characters. For each one, Next(1,3) returns 1 or 2: 1 picks a
            // lowercase letter a–z (0x61–0x7a), and 2 picks a digit 0–9. Each position seeds a new
            // Random from the current ticks plus i. A keySize of 0 or less yields "".
            Random random;
            int letter_num;
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < keySize; i++)
            {
                random = new Random((int)DateTime.Now.Ticks + i);
                if (random.Next(1, 3) == 1)
                {
                    letter_num = random.Next(0x61, 0x7b);
                }
                else
                {
                    letter_num = random.Next(48, 58);
                }
                sb.Append((char)letter_num);
            }

            return sb.ToString();
        }
        //get_contentType
        private static string GetcontentTypeString(Web_ContentType contentType)
        {
            // A value outside the listed cases yields "", which RequestApiGateway would then send
            // as the content-type header.
            string contentTypeString = string.Empty;
            switch (contentType)
            {
                case Web_ContentType.Application_Atom_Xml:
                    contentTypeString = @"application/atom+xml";
                    break;
                case Web_ContentType.Application_Json:
                    contentTypeString = @"application/json";
                    break;
                case Web_ContentType.Application_X_WWW_Form_Urlencoded:
                    contentTypeString = @"application/x-www-form-urlencoded";
                    break;
                case Web_ContentType.Application_Xml:
                    contentTypeString = @"application/xml";
                    break;
                case Web_ContentType.Multipart_Form_Data:
                    contentTypeString = @"multipart/form-data";
                    break;
                case Web_ContentType.Text_Html:
                    contentTypeString = @"text/html";
                    break;
                case Web_ContentType.Text_Plain:
                    contentTypeString = @"text/plain";
                    break;
            }
            return contentTypeString;
        }
        //----ContentType
        public enum Web_ContentType
        {
            /// <summary>
            /// Member order fixes the integer values 0 to 6. GetcontentTypeString matches by name,
            /// so reordering only affects code that stores the numbers.
            /// </summary>
            Application_Atom_Xml,
            Application_Json,
            Application_X_WWW_Form_Urlencoded,
            Application_Xml,
            Multipart_Form_Data,
            Text_Html,
            Text_Plain
        }
    }
}
