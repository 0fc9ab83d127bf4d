// Stand-in for the scraping API server that 008 registers certificate files with (not the
// product's code). POST <any>/certfile/upload/ takes the multipart form of RequestCertFileUpload
// (company_code, cno, certification_password, cert_issue, cert_expire_date, user_id, file,
// folder_path) and keeps, under received/, the file as certfile_<cno>_<file name> and its headers
// and fields beside it (.txt). GET <any>/get_timestamp/ answers {"timestamp":<Unix ms>}.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace StandInServer
{
    public class CertFileRoute : IRoute
    {
        static readonly Encoding bytes = Encoding.GetEncoding(28591);

        public bool Handle(HttpListenerContext context, Server server)
        {
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "GET" && path.EndsWith("/get_timestamp/"))
            {
                Server.Reply(context, 200, "application/json", "{\"timestamp\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + "}");
                return true;
            }
            string type = context.Request.ContentType ?? "";
            if (context.Request.HttpMethod != "POST" || !path.EndsWith("/certfile/upload/") || !type.StartsWith("multipart/form-data"))
                return false;

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, bytes))
                body = reader.ReadToEnd();
            StringBuilder fields = new StringBuilder();
            foreach (string header in new[] { "Authorization", "cno", "timestamp", "transaction-id", "quamevel-sign" })
                fields.AppendLine(header + ": " + context.Request.Headers[header]);
            string fileName = null, file = null;
            foreach (string part in body.Split(new[] { "--" + type.Substring(type.IndexOf("boundary=") + 9) }, StringSplitOptions.None))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0) continue;
                string head = part.Substring(0, split), value = part.Substring(split + 4);
                if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
                string name = Between(head, "name=\"");
                if (head.Contains("filename=\""))
                {
                    fileName = Between(head, "filename=\"");
                    file = value;
                }
                fields.AppendLine(name + "=" + (head.Contains("filename=\"") ? fileName : Encoding.UTF8.GetString(bytes.GetBytes(value))));
            }
            if (file == null)
            {
                Server.Reply(context, 400, "text/plain", "no file");
                return true;
            }
            string kept = string.Format("certfile_{0}_{1}", context.Request.Headers["cno"], fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1));
            server.Keep(kept, bytes.GetBytes(file));
            server.Keep(kept + ".txt", Encoding.UTF8.GetBytes(fields.ToString()));
            Server.Reply(context, 200, "application/json", "{\"resultCode\":\"0000\"}");
            return true;
        }

        static string Between(string text, string start)
        {
            int from = text.IndexOf(start) + start.Length;
            return text.Substring(from, text.IndexOf('"', from) - from);
        }
    }
}
