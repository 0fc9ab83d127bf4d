/*
 * Sends this program's calls to remote services: two SOAP operations on the Domain service,
 * encrypted JSON messages to a client agent on the local machine, and form posts to other
 * endpoints. The static settings below are shared by every call and must be set first;
 * DataGroup.InputWrapper writes Token, Domain and HashKey straight into them. Each SOAP call gets
 * a fresh transaction id and timestamp, signs them together with its api path in
 * CreateQuamevelSign, and sends all three as headers. The SOAP and agent methods log and rethrow
 * on failure, while RequestInputData, UpdateScrapingResult and CreateMiddleStatement return text
 * prefixed "[FAIL] " instead.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using System.Data;
using System.Security.Cryptography;
using Duzon.BizOn.Scraping.Base;

namespace DSDM.Class
{
    public static class APISender
    {
        /// <summary>
        /// Sent as "Bearer {Token}" in the Authorization header of both SOAP calls; it is not part
        /// of the signature.
        /// </summary>
        public static string Token { set; get; }
        /// <summary>
        /// Joined to the api path with no separator, and that path begins with "/", so Domain
        /// should hold scheme and host without a trailing slash.
        /// </summary>
        public static string Domain { set; get; }
        /// <summary>
        /// Secret mixed with each request's timestamp in CreateQuamevelSign to derive the HMAC key;
        /// it is never sent itself.
        /// </summary>
        public static string HashKey { set; get; }
        /// <summary>
        /// Only SendAgentResult reads this; RequestAgentStatus uses a literal port, so changing
        /// AgentPort does not move the status check.
        /// </summary>
        public static string AgentPort { set; get; }
        /// <summary>
        /// Embedded as the AgentName value in SendAgentResult's message only; RequestAgentStatus
        /// sends its own literal name.
        /// </summary>
        public static string AgentName { set; get; }

        /// <summary>
        /// inputString and outputString go into the SOAP body XML-escaped.
        /// </summary>
        public static string RequestScrapingLoad(string inputString, string outputString)
        {
            // Each call builds its own handler and drops it in finally, so headers and responses
            // are never shared between calls.
            HTTPHandler http = new HTTPHandler();
            bool isError = false;

            string url = string.Empty;
            string api = string.Empty;
            string parameter = string.Empty;
            string result = string.Empty;

            try
            {
                // The path is kept apart from url because the signature covers only this path and
                // query, not Domain.
                api = "/DSDMService.asmx?op=ScrapingLoad";
                url = Domain + api;

                parameter = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                parameter += "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">";
                parameter += "  <soap:Body>";
                parameter += "    <ScrapingLoad xmlns=\"http://tempuri.org/\">";
                // SecurityElement.Escape turns & < > " ' into entities, so any text can sit inside
                // the element without breaking the envelope; the service's XML parser restores the
                // original characters.
                parameter += "      <inputString>" + System.Security.SecurityElement.Escape(inputString) + "</inputString>";
                parameter += "      <outputString>" + System.Security.SecurityElement.Escape(outputString) + "</outputString>";
                parameter += "    </ScrapingLoad>";
                parameter += "  </soap:Body>";
                parameter += "</soap:Envelope>";


                http.ClearRequestHeader();
                http.AddRequestHeader("Content-type", "text/xml;charset=utf-8");
                http.AddRequestHeader("SOAPAction", "http://tempuri.org/ScrapingLoad");

                // Both values are generated once and used in the headers and in the signature
                // alike; the server can only recompute the signature if the header values equal
                // the signed ones.
                string transaction_id = GetTransationId();
                string timestamp = GetTimestamp();

                // Signed with the path "/DSDMService.asmx?op=ScrapingLoad", so a signature made
                // for ScrapingUpdate will not match this request.
                string signature = CreateQuamevelSign(transaction_id, timestamp, api);

                http.AddRequestHeader("Authorization", string.Format("Bearer {0}", Token));
                http.AddRequestHeader("transaction-id", transaction_id);
                http.AddRequestHeader("timestamp", timestamp);
                http.AddRequestHeader("quamevel-sign", signature);

                http.Send(url, parameter);

                result = http.ResponseText;
                // When the response holds the result element, Parser.SubString gets its opening
                // and closing tags; otherwise the whole response text is returned unchanged.
                if (result.Contains("<ScrapingLoadResult>"))
                    result = Parser.SubString(result, "<ScrapingLoadResult>", "</ScrapingLoadResult>");
            }
            catch (Exception ex)
            {
                isError = true;
                result = ex.Message;
                LogWriter.AddException("[ RequestScrapingLoad Error ] " + Environment.NewLine + ex.StackTrace + Environment.NewLine);
                // The finally block still runs, so the "[FAIL]" line reaches the log, but the
                // caller gets the exception, never the prefixed string.
                throw ex;
            }
            finally
            {
                if (isError)
                {
                    result = "[FAIL] " + result;
                    LogWriter.Add("원본 적재 API 호출 실패 : " + result);
                }

                http = null;
            }

            return result;
        }

        /// <summary>
        /// Only status "E" reads result, and it reads result.input with no null check, so callers
        /// sending "E" must pass a result with an input; every other status sends an empty
        /// updateString.
        /// </summary>
        public static string UpdateScrapingStatus(string status, string grouping_id, string company_code, string scrap_no, DataGroup.ScrapingResult result = null)
        {
            HTTPHandler http = new HTTPHandler();

            string url = string.Empty;
            string api = string.Empty;
            string parameter = string.Empty;
            string result_data = string.Empty;
            string result_text = string.Empty;

            bool isError = false;
            try
            {
                LogWriter.AddStatus(string.Format("스크래핑 {0}상태 업데이트 API 전송 시작 [{1}]", ScrapingStatus.GetName(status), scrap_no));

                // Example: scrap_count 5, db_count 3, overlap_count 2, load_count 3 give
                // {"scrap_count":5,"db_count":3,"overlap_count":2,"load_count":3,...}; the counts
                // are ints and go in unquoted, while the other fields are quoted strings.
                if (status == "E")
                {
                    // JSON is built by concatenation; error_message is escaped as a JSON string.
                    // collect_date is today's local date in yyyyMMdd.
                    result_data = "{\"scrap_count\":" + result.scrap_count;
                    result_data += ",\"db_count\":" + result.db_count;
                    result_data += ",\"overlap_count\":" + result.overlap_count;
                    result_data += ",\"load_count\":" + result.load_count;
                    result_data += ",\"prev_start_date\":\"" + result.input.start_date + "\"";
                    result_data += ",\"prev_end_date\":\"" + result.input.end_date + "\"";
                    result_data += ",\"error_yn\":\"" + result.error_yn + "\"";
                    result_data += ",\"error_code\":\"" + result.error_code + "\"";
                    result_data += ",\"error_message\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(result.error_message) + "\"";
                    result_data += ",\"collect_date\":\"" + DateTime.Now.ToString("yyyyMMdd") + "\"}";
                }

                api = "/DSDMService.asmx?op=ScrapingUpdate";
                url = Domain + api;

                parameter = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                parameter += "<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">";
                parameter += "  <soap:Body>";
                parameter += "    <ScrapingUpdate xmlns=\"http://tempuri.org/\">";
                parameter += "      <status>" + status.ToString() + "</status>";
                parameter += "      <grouping_id>" + grouping_id + "</grouping_id>";
                parameter += "      <company_code>" + company_code + "</company_code>";
                parameter += "      <scrap_no>" + scrap_no + "</scrap_no>";
                // The JSON is XML-escaped as a whole, so its double quotes travel as &quot; and
                // come back as quotes when the service parses the envelope.
                parameter += "      <updateString>" + System.Security.SecurityElement.Escape(result_data) + "</updateString>";
                parameter += "    </ScrapingUpdate>";
                parameter += "  </soap:Body>";
                parameter += "</soap:Envelope>";

                
                http.ClearRequestHeader();
                http.AddRequestHeader("Content-type", "text/xml;charset=utf-8");
                http.AddRequestHeader("SOAPAction", "http://tempuri.org/ScrapingUpdate");

                string transaction_id = GetTransationId();
                string timestamp = GetTimestamp();

                // Same signing as RequestScrapingLoad, but over the ScrapingUpdate path.
                string signature = CreateQuamevelSign(transaction_id, timestamp, api);

                http.AddRequestHeader("Authorization", string.Format("Bearer {0}", Token));
                http.AddRequestHeader("transaction-id", transaction_id);
                http.AddRequestHeader("timestamp", timestamp);
                http.AddRequestHeader("quamevel-sign", signature);


                http.Send(url, parameter);
                result_text = http.ResponseText;
                // Same unwrapping as in RequestScrapingLoad: the whole response text is kept when
                // the result element is missing.
                if (result_text.Contains("<ScrapingUpdateResult>"))
                    result_text = Parser.SubString(result_text, "<ScrapingUpdateResult>", "</ScrapingUpdateResult>");


                LogWriter.AddStatus(string.Format("스크래핑 {0}상태 업데이트 API 전송 결과 {1}", ScrapingStatus.GetName(status), result_text) + Environment.NewLine);
            }
            catch (Exception ex)
            {
                isError = true;
                // The response body is logged before the stack trace, and it is also checked for
                // "E002".
                LogWriter.AddException(http.ResponseText);
                LogWriter.AddException("[ UpdateScrapingStart Error ] " + Environment.NewLine + ex.StackTrace + Environment.NewLine);

                // A body containing "E002" swaps the logged failure text for a fixed message
                // saying an unauthenticated token was sent; other failures log ex.Message.
                if (http.ResponseText.Contains("E002"))
                {
                    result_text = "인증되지 않은 토큰값을 전송하였습니다.";
                }
                else
                {
                    result_text = ex.Message;
                }

                // Rethrown like the other SOAP call, so the "[FAIL]" text in finally only goes to
                // the status log.
                throw ex;
            }
            finally
            {
                if (isError)
                {
                    result_text = "[FAIL] " + result_text;
                    LogWriter.AddStatus(string.Format("스크래핑 {0}상태 업데이트 API 전송 실패 : {1}", ScrapingStatus.GetName(status), result_text) + Environment.NewLine);
                }

                http = null;
            }

            return result_text;
        }

        /// <summary>
        /// Posts resultData to the local agent and returns the agent's raw reply; failures are
        /// logged and rethrown.
        /// </summary>
        public static string SendAgentResult(string resultData)
        {
            HTTPHandler http = new HTTPHandler();
            bool isError = false;

            string url = string.Empty;
            string parameter = string.Empty;
            string result = string.Empty;

            try
            {
                LogWriter.Add("Agent 수집데이터 전송중...");

                // HTTPS on the loopback host, at the port taken from AgentPort.
                url = "https://127.0.0.1:" + AgentPort + "/DCloudClientAgent";
                // As written, keys and values are single-quoted with '*' between them, and
                // resultData goes in unchanged as the Params value.
                parameter = "{'MainMethod'*'CallMinionAgent', 'AgentName' * '" + AgentName + "', 'Method' * 'SetEBResult', 'Params' * '" + resultData + "'}";
                // The encrypted message becomes the single "value" field of the JSON body that is
                // actually sent.
                parameter = "{\"value\":\"" + AESCihper.Encrypt_Agent(parameter) + "\"}";

                http.ClearRequestHeader();
                // These browser-style headers are the same set that RequestAgentStatus sends.
                http.AddRequestHeader("Accept", "application/json, text/javascript, */*; q=0.01");
                http.AddRequestHeader("Accept-Encoding", "gzip, deflate");
                http.AddRequestHeader("Accept-Language", "ko-KR");
                http.AddRequestHeader("Content-Type", "application/json; charset=utf-8");
                http.AddRequestHeader("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko");
                http.AddRequestHeader("Connection", "Keep-Alive");

                http.Send(url, parameter);

                // The reply is read from ResponseBody and decoded as UTF-8 bytes rather than
                // through ResponseText.
                result = Encoding.UTF8.GetString(http.ResponseBody);

                LogWriter.Add("Agent 수집데이터 전송 결과 : " + result);
            }
            catch (Exception ex)
            {
                isError = true;
                result = ex.Message;
                LogWriter.AddException("[ SendAgentResult Error ] " + Environment.NewLine + ex.StackTrace + Environment.NewLine);
                // Rethrown after logging; the caller sees the exception, not the "[FAIL]" text.
                throw ex;
            }
            finally
            {
                if (isError)
                {
                    result = "[FAIL] " + result;
                    LogWriter.Add("Agent 수집데이터 전송 실패 : " + result);
                }

                http = null;
            }

            return result;
        }

        /// <summary>
        /// Asks the local agent for its status, using the same encrypted envelope as
        /// SendAgentResult.
        /// </summary>
        public static string RequestAgentStatus()
        {
            HTTPHandler http = new HTTPHandler();
            bool isError = false;

            string url = string.Empty;
            string parameter = string.Empty;
            string result = string.Empty;

            try
            {
                LogWriter.Add("Agent 상태 확인중...");

                // Port and agent name are literals here rather than AgentPort and AgentName.
                url = "https://127.0.0.1:8233" +  "/DCloudClientAgent";
                parameter = "{'MainMethod' * 'GetMinionAgentStatus', 'AgentName' * 'QuamevelScrapping'}";
                parameter = "{\"value\":\"" + AESCihper.Encrypt_Agent(parameter) + "\"}";

                http.ClearRequestHeader();
                http.AddRequestHeader("Accept", "application/json, text/javascript, */*; q=0.01");
                http.AddRequestHeader("Accept-Encoding", "gzip, deflate");
                http.AddRequestHeader("Accept-Language", "ko-KR");
                http.AddRequestHeader("Content-Type", "application/json; charset=utf-8");
                http.AddRequestHeader("User-Agent", "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko");
                http.AddRequestHeader("Connection", "Keep-Alive");

                http.Send(url, parameter);

                // Decoded from ResponseBody as UTF-8, as in SendAgentResult.
                result = Encoding.UTF8.GetString(http.ResponseBody);

                LogWriter.Add("Agent 상태 확인 결과 : " + result);
            }
            catch (Exception ex)
            {
                isError = true;
                result = ex.Message;
                LogWriter.AddException("[ RequestAgentStatus Error ] " + Environment.NewLine + ex.StackTrace + Environment.NewLine);
                throw ex;
            }
            finally
            {
                if (isError)
                {
                    result = "[FAIL] " + result;
                    LogWriter.Add("Agent 상태 확인 실패 : " + result);
                }

                http = null;
            }

            return result;
        }


        /// <summary>
        /// Unlike the SOAP calls, this does not rethrow: on failure it returns "[FAIL] " plus the
        /// exception message, so callers must check for that prefix.
        /// </summary>
        public static string RequestInputData(string url)
        {
            HTTPHandler http = new HTTPHandler();
            bool isError = false;

            string result = string.Empty;

            try
            {
                http.ClearRequestHeader();
                http.AddRequestHeader("Accept", "application/json");
                http.AddRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                http.AddRequestHeader("Connection", "Keep-Alive");

                // Called with the url alone, with no body.
                http.Send(url);

                result = http.ResponseText;
            }
            catch (Exception ex)
            {
                isError = true;
                result = ex.Message;
                LogWriter.AddException("[ RequestInputData Error ] " + Environment.NewLine + ex.StackTrace + Environment.NewLine);
            }
            finally
            {
                if (isError)
                {
                    result = "[FAIL] " + result;
                    // The log records the url; the exception message goes only into the returned
                    // string.
                    LogWriter.Add("기초정보조회 API 호출 실패 : " + url);
                }

                http = null;
            }

            return result;
        }


        /// <summary>
        /// Sends the result counts as a form-encoded PUT through HttpWebRequest rather than
        /// HTTPHandler, with status fixed at 1; failures are returned with the "[FAIL] " prefix,
        /// not thrown.
        /// </summary>
        private static string UpdateScrapingResult(DataGroup.ScrapingResult result)
        {
            bool isError = false;

            string url = string.Empty;
            string parameter = string.Empty;
            string result_data = string.Empty;
            try
            {
                url = "http://dev.api.service.example/superbook/basics/info";
                HttpWebRequest sendRequest = (HttpWebRequest)WebRequest.Create(url);

                // Fields are joined with '&' exactly as they stand, and the last field,
                // request_seq_no, has no trailing '&'.
                parameter = "company_code=" + result.input.company_code + "&";
                parameter += "scrap_no=" + result.input.scrap_no + "&";
                parameter += "status=1" + "&";
                parameter += "scrap_count=" + result.scrap_count + "&";
                parameter += "db_count=" + result.db_count + "&";
                parameter += "overlap_count=" + result.overlap_count + "&";
                parameter += "load_count=" + result.load_count + "&";
                parameter += "prev_start_date=" + result.input.start_date + "&";
                parameter += "prev_end_date=" + result.input.end_date + "&";
                parameter += "error_yn=" + result.error_yn + "&";
                parameter += "error_code=" + result.error_code + "&";
                parameter += "error_message=" + result.error_message + "&";
                parameter += "collect_date=" + DateTime.Now.ToString("yyyyMMdd") + "&";
                parameter += "request_seq_no=" +result.input.request_seq_no;

                // ContentLength must be the UTF-8 byte count, not the character count: a message
                // with one Hangul character takes 3 bytes for that character.
                byte[] sendData = Encoding.UTF8.GetBytes(parameter);
                sendRequest.Method = "PUT";
                sendRequest.Accept = "application/json";
                sendRequest.ContentType = "application/x-www-form-urlencoded";
                sendRequest.KeepAlive = true;
                sendRequest.ContentLength = sendData.Length;
                Stream sendStream = sendRequest.GetRequestStream();
                sendStream.Write(sendData, 0, sendData.Length);
                // The request stream is closed before GetResponse so that the body is complete
                // when the request is sent.
                sendStream.Close();

                using (WebResponse returnWebResponse = sendRequest.GetResponse())
                {
                    var sr = new StreamReader(returnWebResponse.GetResponseStream(), Encoding.UTF8);
                    result_data = sr.ReadToEnd();
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                isError = true;
                result_data = ex.Message;
                LogWriter.AddException("[ UpdateScrapingResult Error ] " + Environment.NewLine + ex.StackTrace + Environment.NewLine);
            }
            finally
            {
                if (isError)
                {
                    result_data = "[FAIL] " + result_data;
                    LogWriter.Add("스크래핑 결과 업데이트 API 호출 실패");
                    // On failure the full form body is logged so that the values sent can be
                    // checked.
                    LogWriter.Add("└ 파라미터 : " + parameter);
                }
            }
            return result_data;
        }


        public static string CreateMiddleStatement(DataGroup.Input input)
        {
            HTTPHandler http = new HTTPHandler();
            bool isError = false;

            string url = string.Empty;
            string parameter = string.Empty;
            string result_data = string.Empty;
            try
            {
                // An empty url means this deal_type and flag1 pair has no endpoint (see
                // GetMiddleUrl).
                url = GetMiddleUrl(input.deal_type, input.flag1);
                if (string.IsNullOrEmpty(url))
                {
                    result_data = "중간전표 생성 API 전송 생략 (" + input.deal_type + ")";
                    LogWriter.Add(result_data);
                    // Returning inside try still runs finally with isError false, so a skip
                    // returns its message without the "[FAIL]" prefix and callers can tell it
                    // apart from a failure.
                    return result_data;
                }

                LogWriter.Add("중간전표 생성 API 전송중...");

                // company_code is the only field posted; the endpoint chosen by deal_type decides
                // the rest.
                parameter = "company_code=" + input.company_code;

                http.ClearRequestHeader();
                http.AddRequestHeader("Accept", "application/json");
                http.AddRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                http.AddRequestHeader("Connection", "Keep-Alive");

                http.Send(url, parameter);

                result_data = http.ResponseText;

                LogWriter.Add("중간전표 생성 API 전송 결과 : " + result_data);
            }
            catch (Exception ex)
            {
                isError = true;
                result_data = ex.Message;
                LogWriter.AddException("[ CreateMiddleStatement Error ] " + Environment.NewLine + ex.StackTrace + Environment.NewLine);
            }
            finally
            {
                if (isError)
                {
                    // Failures are not rethrown; the prefixed message is returned, and the log
                    // records the url.
                    result_data = "[FAIL] " + result_data;
                    LogWriter.Add("중간전표 생성 API 호출 실패 : " + url);
                }

                http = null;
            }
            return result_data;
        }

        /// <summary>
        /// Maps deal_type to an endpoint; deal_type values 712 and 715 also need flag1 "1" or "2"
        /// to pick one of two endpoints. Example: "712" with flag1 "3", or any deal_type not
        /// listed, leaves result empty, and CreateMiddleStatement then skips the call.
        /// </summary>
        private static string GetMiddleUrl(string deal_type, string flag1)
        {
            string result = string.Empty;

            switch (deal_type)
            {
                case "11":
                    result = "http://172.16.114.78/middle/create_cardsabuy_statement";
                    break;
                case "21":
                    result = "http://172.16.114.78/middle/create_bankda_statement";
                    break;
                case "712":
                    if (flag1 == "1") result = "http://172.16.114.78/middle/create_eserosales_statement";
                    else if (flag1 == "2") result = "http://172.16.114.78/middle/create_eserobuy_statement";
                    break;
                case "715":
                    if (flag1 == "1") result = "http://172.16.114.78/middle/create_eserodtsale_statement";
                    else if (flag1 == "2") result = "http://172.16.114.78/middle/create_eserodtbuy_statement";
                    break;
                case "731":
                    result = "http://172.16.114.78/middle/create_cardbuy_statement";
                    break;
                case "732":
                    result = "http://172.16.114.78/middle/create_taxsavebuy_statement";
                    break;
                case "734":
                    result = "http://172.16.114.78/middle/create_cargocardbuy_statement";
                    break;
                case "735":
                    result = "http://172.16.114.78/middle/create_taxsavesales_statement";
                    break;
                case "818":
                    result = "http://172.16.114.78/middle/create_cardsales_statement";
                    break;
                default:
                    break;
            }

            return result;
        }


        /// <summary>
        /// Derives the request signature in two steps: a SHA-256 of HashKey and timestamp,
        /// Base64-encoded, becomes the HMAC key, and HMAC-SHA256 over api + timestamp + transaction
        /// id, Base64-encoded, becomes the header value.
        /// </summary>
        private static string CreateQuamevelSign(string transacionId, string timestamp, string api)
        {
            #region ########### BASE64
            string result = string.Empty;

            SHA256 sha256 = new SHA256Managed();
            // Because the timestamp is part of the key, the key changes with each second-level
            // timestamp even when HashKey stays the same.
            byte[] hash = sha256.ComputeHash(System.Text.Encoding.ASCII.GetBytes(HashKey + timestamp));
            // A 32-byte hash gives 44 Base64 characters, and the ASCII bytes of that text, not the
            // raw hash, are used as the HMAC key.
            string base64 = Convert.ToBase64String(hash);
            #endregion

            // The order is path, then timestamp, then transaction id; the server must join them in
            // the same order to get the same signature.
            string message = api + timestamp + transacionId;
            var keyBytes = Encoding.ASCII.GetBytes(base64);
            var shaHMac = new HMACSHA256(keyBytes);
            var messageBytes = Encoding.ASCII.GetBytes(message);
            var hashMessage = shaHMac.ComputeHash(messageBytes);
            result = Convert.ToBase64String(hashMessage);

            return result;

        }

        /// <summary>
        /// Returns 10 characters from the 62-character alphabet, one per random byte.
        /// </summary>
        private static string GetTransationId()
        {
            RandomNumberGenerator random = RandomNumberGenerator.Create();
            string str = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            char[] chars = new char[10];
            byte[] bytes = new byte[10];
            string result = string.Empty;

            random.GetBytes(bytes);

            for (int i = 0, length = 10; i < length; i++)
            {
                // Each byte picks a character by its remainder modulo 62; for example, byte 200
                // gives 200 % 62 = 14, which is 'O'.
                chars[i] = str[bytes[i] % str.Length];
            }

            result = new string(chars);

            return result;
        }

        private static string GetTimestamp()
        {

            string timestamp = string.Empty;

            // Whole seconds from TotalSeconds, rounded by Convert.ToInt64 and written as a decimal
            // string; the same string goes into the timestamp header and into both hashes of the
            // signature.
            timestamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0).ToLocalTime()).TotalSeconds).ToString();

            return timestamp;
        }
    }
}
