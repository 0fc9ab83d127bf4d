// Example host of the 008 scraping plug-in: the local agent that the web page and DSDM call at
// https://127.0.0.1:<port>/DCloudClientAgent (port 8233 unless given) with a POST body
// {"value":"<AES text>"}. It hands value to one QuamevelScrapping and returns its answer as the
// response body. Its TLS certificate (self-signed, CN=127.0.0.1) is made at each start.
// 008 finds its programs and certificates under the system drive (C:\...); under Mono such a path
// is taken relative to the current folder, so start the host from the folder that stands for the
// drive (see README): mono AgentHost.exe [port]
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Zalvinor.Quamevel.Scrapping;

namespace AgentHost
{
    class Program
    {
        static readonly QuamevelScrapping agent = new QuamevelScrapping();
        static X509Certificate2 certificate;

        [STAThread]
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8233;
            certificate = MakeCertificate();
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("agent on https://127.0.0.1:{0}/DCloudClientAgent", port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One request per connection: POST /DCloudClientAgent answers FunctionProxy(value); OPTIONS answers the page's preflight.</summary>
        static void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (SslStream ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(certificate, false, SslProtocols.Tls12, false);
                    string head = ReadHead(ssl);
                    string[] lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] request = lines[0].Split(' ');
                    int length = 0;
                    foreach (string line in lines)
                        if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
                    byte[] body = new byte[length];
                    for (int read = 0; read < length;) read += ssl.Read(body, read, length - read);

                    string status = "200 OK", answer = "";
                    if (request[0] == "POST" && request[1].StartsWith("/DCloudClientAgent"))
                        answer = agent.FunctionProxy((string)JObject.Parse(Encoding.UTF8.GetString(body))["value"]);
                    else if (request[0] != "OPTIONS")
                        status = "404 Not Found";
                    Console.WriteLine("{0} {1} -> {2}", request[0], request[1], answer);

                    byte[] reply = Encoding.UTF8.GetBytes(answer);
                    byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: " + reply.Length
                        + "\r\nAccess-Control-Allow-Origin: *\r\nAccess-Control-Allow-Headers: Content-Type\r\nConnection: close\r\n\r\n");
                    ssl.Write(header);
                    ssl.Write(reply);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("request failed: " + ex.Message);
            }
        }

        static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            int b;
            while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0) head.Append((char)b);
            return head.ToString();
        }

        static X509Certificate2 MakeCertificate()
        {
            RsaKeyPairGenerator keys = new RsaKeyPairGenerator();
            keys.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = keys.GenerateKeyPair();
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            X509Name name = new X509Name("CN=127.0.0.1");
            generator.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(pair.Public);
            Org.BouncyCastle.X509.X509Certificate cert = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private));
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("agent", new AsymmetricKeyEntry(pair.Private), new[] { new X509CertificateEntry(cert) });
            using (MemoryStream pfx = new MemoryStream())
            {
                store.Save(pfx, "agent".ToCharArray(), new SecureRandom());
                return new X509Certificate2(pfx.ToArray(), "agent", X509KeyStorageFlags.Exportable);
            }
        }
    }
}
