// Stand-in for the platform's RDP gateway and the application VMs (not the product's code): TCP
// listeners on 127.0.0.1, on the VM and gateway ports that <data>/platform.json names (or the ports
// given). A connection that starts with a JSON object is a channel of the client:
//   AP / PLATFORMMANAGER  the 3-round handshake ("SecureChannel", user check "True"/"False", or
//                         "PreData" when exSmartaUsers names who holds the company's past-data
//                         session, "true" with the next seqNum), checked against the sessions and
//                         accounts of platform.json; then, with VMIP/VMPORT (gateway), a byte relay to that VM,
//                         else this VM serves the RDP session on the same connection
//   QUESTION_FORCELOGOFF  logged as a forced log-off; the user's VM sessions are logged off
//   RDPSEC_TLS            the file channel: int32 length + FileChannelInfo JSON, then one file
//                         either way, kept under <data>/vm/ (C:\a\b.txt is vm/C/a/b.txt)
// Any other connection is the RDP stand-in's (stubs/AxMSTSCLib) line protocol: "LOGIN user
// password mode", "START program", "CHAN DZ <data>", "KEYS <scan codes>" (noted), "BYE reason" from the client; "LOGIN_OK",
// "CHAN DZ <json>", "BYE extendedReason reason" from the VM. Started with DCloudVirtualChannel.exe
// the VM stands for its channel agent: it sends INIT, reads the client's "msgType|bodySize|body&"
// messages and answers run commands, and an INIT naming an appID, from <data>/vm.json ("programs": appID or file name -> answer;
// NONE gives no answer, a name it lacks NOT_INSTALL; "refuse": AD user names whose handshake it refuses).
// Command (a console line or a test call): "send TYPE {json}" (a VM message to every session),
// "bye N" (the VM ends every session with extended reason N), "drop" (the gateway cuts its
// connections), "sessions".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace StandInServer
{
    public class GatewayServer
    {
        /// <summary>The channel agent's message names by the number the client's header carries.</summary>
        static readonly string[] MessageNames = { "", "INIT", "EXCUTE", "VP_EXCUTE", "PRINTER_INFO", "NPKI_INFO", "REDIRECTION_SUCCESS_OTP",
            "IS_NOT_REDIRECTION_OTP", "DRAGNDROP", "DISCONNECTION", "VP_UPDATE_DRDESIGNER", "VP_PRINT_END", "PROCESS_COMPLETE", "UNAUTHORIZED",
            "NOT_INSTALL", "URL_OPEN", "FILE_TRANSFER", "TSCLIENT_PRINT", "FILECHANNEL_PRINT", "VP_PRINT_FILECHANNEL", "UNAUTHORIZED_PRINT",
            "PROCESS_FAIL", "SESSION_EXPIRED", "REMOTE", "FILECHANNEL_TOSERVER" };
        static readonly string[] Downloads = { "ServerToClient", "CLIENT_TOSERVER", "SERVER_TO_CLIENT" };
        static readonly string[] Uploads = { "ClientToServer", "SERVER_TOCLIENT", "CLIENT_TO_SERVER" };
        static readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        readonly string dataFolder;
        readonly List<TcpListener> listeners = new List<TcpListener>();
        readonly List<Session> sessions = new List<Session>();
        readonly List<Socket> channels = new List<Socket>();
        readonly List<string> notes = new List<string>();

        public int[] Ports { get; }

        public GatewayServer(string dataFolder, params int[] ports)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            string platform = Path.Combine(this.dataFolder, "platform.json");
            if (ports.Length == 0 && File.Exists(platform))
            {
                var data = Load("platform.json");
                var entries = new List<object>();
                if (data.ContainsKey("vms"))
                    foreach (var vm in ((Dictionary<string, object>)data["vms"]).Values)
                        entries.AddRange(vm is System.Collections.IEnumerable list && !(vm is IDictionary<string, object>) ? list.Cast<object>() : new[] { vm });
                if (data.ContainsKey("gatewayInfo"))
                    entries.AddRange(((System.Collections.IEnumerable)data["gatewayInfo"]).Cast<object>());
                ports = entries.Cast<Dictionary<string, object>>().Select(e => Convert.ToInt32(Get(e, "PORT") ?? Get(e, "port"))).Distinct().ToArray();
            }
            Ports = ports;
        }

        public void Start()
        {
            foreach (int port in Ports)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listeners.Add(listener);
                new Thread(() =>
                {
                    while (true)
                    {
                        Socket socket;
                        try { socket = listener.AcceptSocket(); } catch { return; }
                        new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                    }
                }) { IsBackground = true }.Start();
            }
        }

        public void Stop()
        {
            listeners.ForEach(l => l.Stop());
            Command("drop");
            lock (sessions) sessions.ToList().ForEach(s => s.Close());
        }

        /// <summary>What the gateway and the VM did, one line each, as printed on the console.</summary>
        public void Note(string text)
        {
            lock (notes) { notes.Add(text); Monitor.PulseAll(notes); }
            Console.WriteLine(text);
        }

        /// <summary>The first note that contains the text, waiting for it up to the time given; null if none came.</summary>
        public string WaitFor(string text, int timeoutMs = 15000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            lock (notes)
            {
                while (true)
                {
                    string found = notes.FirstOrDefault(n => n.Contains(text));
                    if (found != null) return found;
                    int left = (int)(end - DateTime.Now).TotalMilliseconds;
                    if (left <= 0 || !Monitor.Wait(notes, left)) return notes.FirstOrDefault(n => n.Contains(text));
                }
            }
        }

        public string Command(string line)
        {
            string[] words = (line ?? "").Trim().Split(new[] { ' ' }, 3);
            List<Session> live;
            lock (sessions) live = sessions.ToList();
            switch (words[0])
            {
                case "send":
                    if (words.Length < 2) return "send TYPE {json}";
                    var message = words.Length > 2 ? (Dictionary<string, object>)json.DeserializeObject(words[2]) : new Dictionary<string, object>();
                    message["msgType"] = words[1];
                    string text = json.Serialize(message);
                    live.ForEach(s => s.Send("CHAN DZ " + text));
                    return string.Format("sent to {0} session(s)", live.Count);
                case "bye":
                    live.ForEach(s => s.End(words.Length > 1 ? words[1] : "1"));
                    return string.Format("ended {0} session(s)", live.Count);
                case "drop":
                    lock (channels) { channels.ForEach(c => { try { c.Close(); } catch { } }); channels.Clear(); }
                    return "dropped";
                case "sessions":
                    return string.Join(", ", live.Select(s => s.User));
                default:
                    return "commands: send TYPE {json} | bye N | drop | sessions";
            }
        }

        void Serve(Socket socket)
        {
            var reader = new Reader(socket);
            try
            {
                if (reader.Peek() != '{')
                {
                    new Session(this, reader).Run();
                    return;
                }
                var hello = (Dictionary<string, object>)json.DeserializeObject(reader.ReadJson());
                string type = Get(hello, "connectType");
                string user = Get(hello, "adUserName");
                if (type == "QUESTION_FORCELOGOFF")
                {
                    Note(string.Format("forced log-off of {0} ({1})", user, Get(hello, "UserID")));
                    List<Session> live;
                    lock (sessions) live = sessions.Where(s => s.User.EndsWith("\\" + user)).ToList();
                    live.ForEach(s => s.End("2"));
                }
                else if (type == "RDPSEC_TLS")
                    FileChannel(reader);
                else
                    SecureChannel(reader, hello);
            }
            catch (Exception ex)
            {
                Note("connection ended: " + ex.Message);
            }
            finally
            {
                lock (channels) channels.Remove(socket);
                try { socket.Close(); } catch { }
            }
        }

        void SecureChannel(Reader reader, Dictionary<string, object> hello)
        {
            string refusal = Check(hello);
            hello["message"] = refusal ?? "SecureChannel";
            reader.Write(json.Serialize(hello));
            if (refusal != null)
            {
                Note("handshake refused: " + refusal);
                return;
            }
            var check = (Dictionary<string, object>)json.DeserializeObject(reader.ReadJson());
            if (Get(check, "message") != "UesrConnectCheck") return;
            string user = Get(hello, "adUserName");
            bool connected;
            lock (sessions) connected = sessions.Any(s => s.User.EndsWith("\\" + user));
            string holder = PastDataHolder(hello);
            check["message"] = holder != null ? "PreData" : connected ? "True" : "False";
            reader.Write(json.Serialize(check));
            if (holder != null)
            {
                Note(string.Format("past-data session of {0} is held by {1}", user, holder));
                return;
            }
            var connecting = (Dictionary<string, object>)json.DeserializeObject(reader.ReadJson());
            if (Get(connecting, "message") != "Connecting") return;
            int.TryParse(Get(connecting, "seqNum"), out int seqNum);
            connecting["message"] = "true";
            connecting["seqNum"] = (seqNum + 1).ToString();
            reader.Write(json.Serialize(connecting));
            Note(string.Format("handshake {0} of {1} done, seqNum {2}", Get(hello, "connectType"), user, seqNum + 1));
            lock (channels) channels.Add(reader.Socket);

            string vmIP = Get(hello, "VMIP");
            if (vmIP == null)
            {
                new Session(this, reader).Run();
                return;
            }
            // The gateway relays the RDP bytes to the VM both ways until either side ends.
            var vm = new TcpClient();
            vm.Connect(vmIP, Convert.ToInt32(Get(hello, "VMPORT")));
            Note(string.Format("gateway relays to {0}:{1}", vmIP, Get(hello, "VMPORT")));
            var pump = new Thread(() => { try { reader.CopyTo(vm.GetStream()); } catch { } try { vm.Close(); } catch { } }) { IsBackground = true };
            pump.Start();
            try { vm.GetStream().CopyTo(new NetworkStream(reader.Socket)); } catch { }
            try { reader.Socket.Shutdown(SocketShutdown.Both); } catch { }
            pump.Join(5000);
        }

        /// <summary>Null when the session, its random key and the AD account match platform.json; else why not.</summary>
        string Check(Dictionary<string, object> hello)
        {
            var data = Load("platform.json");
            var sessionsData = (Dictionary<string, object>)data["sessions"];
            string token = Get(hello, "tokenID") ?? "";
            if (!sessionsData.ContainsKey(token)) return "E002 unknown token";
            var session = (Dictionary<string, object>)sessionsData[token];
            if (Get(session, "expired") == "True") return "E2001 session expired";
            if (Get(session, "randomKey") != Get(hello, "randomKey") || Get(session, "userID") != Get(hello, "UserID")) return "E003 wrong session";
            var accounts = (Dictionary<string, object>)data["accounts"];
            string name = Get(session, "account");
            if (name == null || !accounts.ContainsKey(name) || !Accounts((Dictionary<string, object>)accounts[name])
                .Any(a => a.Key.EndsWith("\\" + Get(hello, "adUserName")) && a.Value == Get(hello, "adPW")))
                return "E004 wrong account";
            var vm = Load("vm.json");
            if (vm.ContainsKey("refuse") && ((System.Collections.IEnumerable)vm["refuse"]).Cast<object>().Contains(Get(hello, "adUserName")))
                return "E005 refused for the user";
            return null;
        }

        /// <summary>Who holds the past-data session of the handshake's company (exSmartaUsers), when it asks for a past-data account; else null.</summary>
        string PastDataHolder(Dictionary<string, object> hello)
        {
            var data = Load("platform.json");
            var session = (Dictionary<string, object>)((Dictionary<string, object>)data["sessions"])[Get(hello, "tokenID")];
            var account = (Dictionary<string, object>)((Dictionary<string, object>)data["accounts"])[Get(session, "account")];
            var holders = data.ContainsKey("exSmartaUsers") ? (Dictionary<string, object>)data["exSmartaUsers"] : new Dictionary<string, object>();
            return (Get(account, "id_PreData") ?? "").EndsWith("\\" + Get(hello, "adUserName")) ? Get(holders, Get(session, "companyNo") ?? "") : null;
        }

        /// <summary>The AD ids and passwords of one account (CloudApp, VDI, PreData, PlatformManager).</summary>
        static IEnumerable<KeyValuePair<string, string>> Accounts(Dictionary<string, object> account)
        {
            foreach (string suffix in new[] { "", "_VDI", "_PreData", "_PlatformManager" })
                if (Get(account, "id" + suffix) != null)
                    yield return new KeyValuePair<string, string>(Get(account, "id" + suffix), Get(account, "password" + suffix));
        }

        void FileChannel(Reader reader)
        {
            int length = BitConverter.ToInt32(reader.ReadExactly(4), 0);
            var info = (Dictionary<string, object>)json.DeserializeObject(Encoding.UTF8.GetString(reader.ReadExactly(length)));
            string type = Get(info, "Type") ?? "";
            if (Downloads.Contains(type, StringComparer.OrdinalIgnoreCase))
            {
                string path = VmPath(Get(info, "File"));
                if (File.Exists(path))
                {
                    byte[] content = File.ReadAllBytes(path);
                    reader.Write(new byte[] { 1 }.Concat(BitConverter.GetBytes(content.Length)).Concat(content).ToArray());
                }
                else
                    reader.Write(new byte[] { 0 });
                int ack = BitConverter.ToInt32(reader.ReadExactly(4), 0);
                Note(string.Format("file sent {0} ({1}), ack {2}", Get(info, "File"), File.Exists(path) ? "found" : "missing", ack));
            }
            else if (Uploads.Contains(type, StringComparer.OrdinalIgnoreCase))
            {
                if (reader.ReadExactly(1)[0] == 0)
                {
                    Note("file upload of a missing file " + Get(info, "File"));
                    return;
                }
                int size = BitConverter.ToInt32(reader.ReadExactly(4), 0);
                byte[] content = reader.ReadExactly(size);
                string path = VmPath(Get(info, "Path"));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, content);
                reader.Write(BitConverter.GetBytes(1122));
                Note(string.Format("file received {0} ({1} bytes)", Get(info, "Path"), size));
            }
            else
                Note("file channel of unknown type " + type);
        }

        /// <summary>A VM path (C:\a\b.txt) as a file under the data folder (vm/C/a/b.txt).</summary>
        public string VmPath(string vmPath)
        {
            var parts = (vmPath ?? "").Replace(":", "").Split('\\', '/').Where(p => p.Length > 0 && p != "..");
            return Path.Combine(new[] { dataFolder, "vm" }.Concat(parts).ToArray());
        }

        Dictionary<string, object> Load(string name)
        {
            string path = Path.Combine(dataFolder, name);
            return File.Exists(path) ? (Dictionary<string, object>)json.DeserializeObject(File.ReadAllText(path)) : new Dictionary<string, object>();
        }

        static string Get(Dictionary<string, object> map, string key)
        {
            return map != null && map.ContainsKey(key) && map[key] != null ? Convert.ToString(map[key]) : null;
        }

        /// <summary>One RDP session on the VM, with its channel agent once started.</summary>
        class Session
        {
            readonly GatewayServer server;
            readonly Reader reader;
            bool loggedIn, agent;
            string pendingProgram;

            public string User { get; private set; } = "";

            public Session(GatewayServer server, Reader reader)
            {
                this.server = server;
                this.reader = reader;
            }

            public void Run()
            {
                try
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] words = line.Split(new[] { ' ' }, 4);
                        if (words[0] == "LOGIN" && words.Length == 4) Login(words[1], words[2]);
                        else if (words[0] == "START" && loggedIn) StartProgram(line.Substring(6));
                        else if (words[0] == "START") pendingProgram = line.Substring(6);
                        else if (words[0] == "CHAN" && agent && words.Length > 2) Channel(line.Substring(6 + words[1].Length));
                        else if (words[0] == "KEYS" && loggedIn) server.Note(string.Format("keys to {0}:{1}", User, line.Substring(4)));
                        else if (words[0] == "BYE") break;
                    }
                }
                catch (Exception) { }
                Close();
                server.Note(string.Format("RDP session of {0} ended", User));
            }

            void Login(string user, string password)
            {
                var accounts = (Dictionary<string, object>)server.Load("platform.json")["accounts"];
                if (!accounts.Values.Cast<Dictionary<string, object>>().SelectMany(Accounts).Any(a => a.Key == user && a.Value == password))
                {
                    server.Note("RDP login refused for " + user);
                    Send("BYE 0 2055");
                    return;
                }
                List<Session> replaced;
                lock (server.sessions)
                {
                    replaced = server.sessions.Where(s => s.User == user).ToList();
                    server.sessions.Add(this);
                }
                User = user;
                loggedIn = true;
                replaced.ForEach(s => s.End("5"));
                Send("LOGIN_OK");
                server.Note("RDP login of " + user);
                if (pendingProgram != null) StartProgram(pendingProgram);
            }

            void StartProgram(string program)
            {
                server.Note(string.Format("RemoteApp of {0} starts {1}", User, program));
                if (program.EndsWith("DCloudVirtualChannel.exe", StringComparison.OrdinalIgnoreCase))
                {
                    agent = true;
                    Send("CHAN DZ {\"msgType\":\"INIT\"}");
                }
            }

            /// <summary>One client message: "msgType|bodySize|URL-encoded JSON&amp;".</summary>
            void Channel(string data)
            {
                string[] parts = data.TrimEnd('&').Split(new[] { '|' }, 3);
                int number = int.Parse(parts[0]);
                string name = number > 0 && number < MessageNames.Length ? MessageNames[number] : number.ToString();
                if (parts.Length < 3 || int.Parse(parts[1]) != parts[2].Length)
                {
                    server.Note(string.Format("DZ {0} {1}: body size {2} does not match", User, name, parts.Length > 1 ? parts[1] : "?"));
                    return;
                }
                string body = WebUtility.UrlDecode(parts[2]);
                server.Note(string.Format("DZ {0} {1} {2}", User, name, body));
                var command = (Dictionary<string, object>)json.DeserializeObject(body);
                if (name != "EXCUTE" && name != "VP_EXCUTE" && (name != "INIT" || string.IsNullOrEmpty(Get(command, "appID")))) return;

                string program = name != "VP_EXCUTE" ? Get(command, "appID") : Path.GetFileName((Get(command, "fileName") ?? "").Replace('\\', '/'));
                var vm = server.Load("vm.json");
                var programs = vm.ContainsKey("programs") ? (Dictionary<string, object>)vm["programs"] : new Dictionary<string, object>();
                string answer = Get(programs, program ?? "") ?? "NOT_INSTALL";
                server.Note(string.Format("VM runs {0}: {1}", program, answer));
                if (answer != "NONE")
                    Send("CHAN DZ " + json.Serialize(new Dictionary<string, object> { ["msgType"] = answer, ["vcGuid"] = Get(command, "vcGuid") }));
            }

            public void Send(string line)
            {
                try { reader.Write(line.Replace("\n", "") + "\n"); } catch (Exception) { }
            }

            /// <summary>The VM ends the session with an extended reason (5 replaced, 1/2/3 server side), then waits for the client to go.</summary>
            public void End(string extendedReason)
            {
                server.Note(string.Format("VM ends the session of {0}, reason {1}", User, extendedReason));
                Send("BYE " + extendedReason + " 3");
                lock (server.sessions) server.sessions.Remove(this);
                new Thread(() => { Thread.Sleep(5000); Close(); }) { IsBackground = true }.Start();
            }

            public void Close()
            {
                lock (server.sessions) server.sessions.Remove(this);
                try { reader.Socket.Close(); } catch { }
            }
        }

        /// <summary>A buffered reader of one connection: JSON objects found by their braces, lines, exact byte counts.</summary>
        class Reader
        {
            readonly byte[] buffer = new byte[65536];
            int start, end;
            readonly object writeLock = new object();

            public Socket Socket { get; }

            public Reader(Socket socket)
            {
                Socket = socket;
            }

            bool Fill()
            {
                if (start == end) start = end = 0;
                if (end == buffer.Length)
                {
                    Buffer.BlockCopy(buffer, start, buffer, 0, end - start);
                    end -= start;
                    start = 0;
                }
                int read = Socket.Receive(buffer, end, buffer.Length - end, SocketFlags.None);
                end += read;
                return read > 0;
            }

            public int Peek()
            {
                return start < end || Fill() ? buffer[start] : -1;
            }

            public string ReadJson()
            {
                var bytes = new List<byte>();
                int depth = 0;
                bool inString = false, escape = false;
                while (true)
                {
                    if (start == end && !Fill()) throw new IOException("closed inside a JSON object");
                    byte b = buffer[start++];
                    if (depth == 0 && b != '{') continue;
                    bytes.Add(b);
                    if (inString)
                    {
                        if (escape) escape = false;
                        else if (b == '\\') escape = true;
                        else if (b == '"') inString = false;
                    }
                    else if (b == '"') inString = true;
                    else if (b == '{') depth++;
                    else if (b == '}' && --depth == 0) return Encoding.UTF8.GetString(bytes.ToArray());
                }
            }

            public string ReadLine()
            {
                var bytes = new List<byte>();
                while (true)
                {
                    if (start == end && !Fill()) return bytes.Count > 0 ? Encoding.UTF8.GetString(bytes.ToArray()) : null;
                    byte b = buffer[start++];
                    if (b == '\n') return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
                    bytes.Add(b);
                }
            }

            public byte[] ReadExactly(int count)
            {
                byte[] result = new byte[count];
                for (int done = 0; done < count;)
                {
                    if (start == end && !Fill()) throw new IOException("closed early");
                    int n = Math.Min(count - done, end - start);
                    Buffer.BlockCopy(buffer, start, result, done, n);
                    start += n;
                    done += n;
                }
                return result;
            }

            /// <summary>What is buffered and all that follows, to another stream.</summary>
            public void CopyTo(Stream target)
            {
                do
                {
                    target.Write(buffer, start, end - start);
                    start = end;
                } while (Fill());
            }

            public void Write(string text)
            {
                Write(Encoding.UTF8.GetBytes(text));
            }

            public void Write(byte[] bytes)
            {
                lock (writeLock) Socket.Send(bytes);
            }
        }
    }
}
