// Stand-in for the DSDM service <Domain>/DSDMService.asmx (SOAP 1.1, not the product's code).
// It takes the calls of DSDM's APISender: ScrapingLoad (one batch of a job's collected rows) and
// ScrapingUpdate (a job's status "S" or "E"). Each call must carry a known bearer token and a
// quamevel-sign made with that token's hash key; the tokens and keys are the lines
// "<token> <hash key>" of <data>/DSDMService.tokens. ScrapingLoad answers the batch's counts: rows
// sent, rows already held for that company and deal type (db), rows among them sent before
// (overlap) and rows newly loaded. Every call is kept under received/ as DSDMService_*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace StandInServer
{
    public class DSDMServiceRoute : IRoute
    {
        static readonly Dictionary<string, HashSet<string>> loaded = new Dictionary<string, HashSet<string>>();
        static int calls;

        public bool Handle(HttpListenerContext context, Server server)
        {
            if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/DSDMService.asmx", StringComparison.OrdinalIgnoreCase))
                return false;

            string op = context.Request.QueryString["op"];
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            string error = Check(context.Request, op, server);
            if (error != null)
            {
                Server.Reply(context, 401, "text/plain", error);
                return true;
            }

            int call;
            lock (loaded) call = ++calls;
            string result;
            if (op == "ScrapingLoad")
                result = ScrapingLoad(Between(body, "inputString"), Between(body, "outputString"), server, call);
            else if (op == "ScrapingUpdate")
            {
                server.Keep(string.Format("DSDMService_{0:D4}_ScrapingUpdate_{1}_{2}.txt", call, FileName(Between(body, "scrap_no")), Between(body, "status")),
                    Encoding.UTF8.GetBytes(string.Join("\n", new[] { "status", "grouping_id", "company_code", "scrap_no", "updateString" }.Select(tag => tag + "=" + Between(body, tag)))));
                result = "0000";
            }
            else
                return false;

            Server.Reply(context, 200, "text/xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                + op + "Response xmlns=\"http://tempuri.org/\"><" + op + "Result>" + result + "</" + op + "Result></" + op + "Response></soap:Body></soap:Envelope>");
            return true;
        }

        /// <summary>null when the token is known and the signature is the one its hash key gives.</summary>
        static string Check(HttpListenerRequest request, string op, Server server)
        {
            string file = Path.Combine(server.DataFolder, "DSDMService.tokens");
            string token = (request.Headers["Authorization"] ?? "").Replace("Bearer ", "");
            string hashKey = File.Exists(file) ? File.ReadAllLines(file).Select(line => line.Split(' ')).Where(p => p.Length == 2 && p[0] == token).Select(p => p[1]).FirstOrDefault() : null;
            if (hashKey == null)
                return "E002 unknown token";

            string timestamp = request.Headers["timestamp"], transactionId = request.Headers["transaction-id"];
            string key = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(hashKey + timestamp)));
            string sign = Convert.ToBase64String(new HMACSHA256(Encoding.ASCII.GetBytes(key)).ComputeHash(Encoding.ASCII.GetBytes("/DSDMService.asmx?op=" + op + timestamp + transactionId)));
            return sign == request.Headers["quamevel-sign"] ? null : "E003 quamevel-sign does not match";
        }

        static string ScrapingLoad(string inputString, string outputString, Server server, int call)
        {
            var json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
            var input = json.Deserialize<Dictionary<string, object>>(inputString);
            // outputString is {"data":<URL-encoded JSON array>}
            string data = Uri.UnescapeDataString(outputString.Substring("{\"data\":".Length, outputString.Length - "{\"data\":".Length - 1).Replace("+", " "));
            List<string> rows = json.Deserialize<ArrayList>(data).Cast<object>().Select(row => json.Serialize(row)).ToList();
            string scrapNo = Convert.ToString(input["scrap_no"]), dealType = Convert.ToString(input["deal_type"]);

            int db, overlap;
            lock (loaded)
            {
                HashSet<string> held;
                string company = Convert.ToString(input["company_code"]) + "/" + dealType;
                if (!loaded.TryGetValue(company, out held))
                    loaded[company] = held = new HashSet<string>();
                db = held.Count;
                overlap = rows.Count(held.Contains);
                held.UnionWith(rows);
            }

            server.Keep(string.Format("DSDMService_{0:D4}_ScrapingLoad_{1}_{2}.json", call, FileName(scrapNo), FileName(dealType)), Encoding.UTF8.GetBytes("[" + string.Join(",\n", rows) + "]"));

            return json.Serialize(new Dictionary<string, object> {
                { "scrap_no", scrapNo }, { "grouping_id", input["grouping_id"] }, { "company_code", input["company_code"] },
                { "scrap_count", rows.Count }, { "db_count", db }, { "overlap_count", overlap }, { "load_count", rows.Count - overlap } });
        }

        /// <summary>The text of the SOAP body's element named tag; a body that is not well-formed XML throws (500).</summary>
        static string Between(string body, string tag)
        {
            XElement element = XDocument.Parse(body).Descendants().FirstOrDefault(e => e.Name.LocalName == tag);
            return element == null ? "" : element.Value;
        }

        static string FileName(string text)
        {
            return string.Concat(text.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
        }
    }
}
