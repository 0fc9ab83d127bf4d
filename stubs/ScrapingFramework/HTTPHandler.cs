// Stand-in for the scraping engine's HTTP helper (Duzon.BizOn.Scraping.Base), not the product's code:
// a plain HttpWebRequest client with the members DSDM calls. It accepts the local agent's
// self-signed certificate and unpacks gzip/deflate answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Duzon.BizOn.Scraping.Base
{
    public class HTTPHandler
    {
        private readonly List<KeyValuePair<string, string>> _RequestHeader = new List<KeyValuePair<string, string>>();

        /// <summary>The answer's text, also the error page's after a failed request; "" before any answer.</summary>
        public string ResponseText { get; private set; } = string.Empty;
        public byte[] ResponseBody { get; private set; } = new byte[0];

        public void ClearRequestHeader()
        {
            _RequestHeader.Clear();
        }

        public void AddRequestHeader(string name, string value)
        {
            _RequestHeader.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>GET</summary>
        public void Send(string url)
        {
            Send(url, null);
        }

        /// <summary>POST of body as UTF-8; throws on a transport or HTTP error.</summary>
        public void Send(string url, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = body == null ? "GET" : "POST";
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;

            foreach (var header in _RequestHeader)
            {
                switch (header.Key.ToLower())
                {
                    case "content-type": request.ContentType = header.Value; break;
                    case "accept": request.Accept = header.Value; break;
                    case "user-agent": request.UserAgent = header.Value; break;
                    case "connection": request.KeepAlive = header.Value.ToLower() == "keep-alive"; break;
                    case "accept-encoding": request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate; break;
                    default: request.Headers.Add(header.Key, header.Value); break;
                }
            }

            ResponseText = string.Empty;
            ResponseBody = new byte[0];

            try
            {
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentLength = data.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Read(response);
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    using (WebResponse response = ex.Response)
                    {
                        Read(response);
                    }
                }
                throw;
            }
        }

        private void Read(WebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                ResponseBody = memory.ToArray();
            }
            ResponseText = Encoding.UTF8.GetString(ResponseBody);
        }
    }

    public static class Parser
    {
        /// <summary>The text between the first start marker and the end marker after it; "" when either is missing.</summary>
        public static string SubString(string source, string start, string end)
        {
            int from = source.IndexOf(start);
            if (from < 0)
                return string.Empty;

            from += start.Length;
            int to = source.IndexOf(end, from);
            if (to < 0)
                return string.Empty;

            return source.Substring(from, to - from);
        }
    }
}
