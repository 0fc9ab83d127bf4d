// Stand-in for the platform's web servers (not the product's code): a small HTTP server on
// 127.0.0.1 that serves the files of its data folder and answers the calls of the route classes
// beside this file (each IRoute). It keeps what it receives under <data>/received/.
// Start: mono StandInServer.exe <port> <data folder> [gateway/VM ports] (GatewayServer.cs; its commands on stdin)
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace StandInServer
{
    /// <summary>One kind of call the server answers; Handle returns false for a request it does not take.</summary>
    public interface IRoute
    {
        bool Handle(HttpListenerContext context, Server server);
    }

    public class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly IRoute[] routes;

        public string DataFolder { get; }
        public int Port { get; }

        public Server(int port, string dataFolder)
        {
            Port = port;
            DataFolder = Path.GetFullPath(dataFolder);
            routes = typeof(Server).Assembly.GetTypes()
                .Where(t => typeof(IRoute).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
                .Select(t => (IRoute)Activator.CreateInstance(t)).ToArray();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        void Serve(HttpListenerContext context)
        {
            try
            {
                Console.WriteLine("{0} {1}", context.Request.HttpMethod, context.Request.Url.PathAndQuery);
                if (!routes.Any(r => r.Handle(context, this)) && !ServeFile(context))
                    Reply(context, 404, "text/plain", "not found");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                try { Reply(context, 500, "text/plain", ex.Message); } catch { }
            }
        }

        /// <summary>GET of a file under the data folder, e.g. /images/icon/app.png.</summary>
        bool ServeFile(HttpListenerContext context)
        {
            if (context.Request.HttpMethod != "GET") return false;
            string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            string path = Path.GetFullPath(Path.Combine(DataFolder, relative));
            if (!path.StartsWith(DataFolder) || !File.Exists(path)) return false;
            byte[] body = File.ReadAllBytes(path);
            context.Response.ContentType = path.EndsWith(".png") ? "image/png" : "application/octet-stream";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            return true;
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] body = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType + "; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>Keeps what a call sent, as a file under received/, and returns its path.</summary>
        public string Keep(string name, byte[] content)
        {
            string folder = Path.Combine(DataFolder, "received");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new Server(port, args.Length > 1 ? args[1] : ".");
            server.Start();
            Console.WriteLine("stand-in server on http://127.0.0.1:{0}/ serving {1}", port, server.DataFolder);
            var gateway = new GatewayServer(server.DataFolder, args.Skip(2).Select(int.Parse).ToArray());
            gateway.Start();
            Console.WriteLine("gateway and VMs on 127.0.0.1 ports {0}", string.Join(", ", gateway.Ports));
            string line;
            while ((line = Console.ReadLine()) != null) Console.WriteLine(gateway.Command(line));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
