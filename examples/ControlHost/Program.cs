// Host example for 006: stands for the desktop host that the portal page drives. It creates one
// DCloudCore and reads standard input, one call per line: the method (or property) name, then its
// arguments separated by spaces ("" for an empty one, "a b" for one with spaces). Each answer is
// printed as "=> answer". "quit" (or the end of input) ends the host.
//   mono bin/ControlHost.exe < session.txt
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Zalvinor.Quamevel.Control;

namespace ControlHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main()
        {
            var core = new DCloudCore();
            // As the desktop host does: DCloudCore tells it that the session ended (after a forced log-off).
            core.DisconnectionEvent += () => Console.WriteLine("DisconnectionEvent: the session has ended");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                List<string> words = Split(line);
                if (words.Count == 0 || words[0].StartsWith("#")) continue;
                if (words[0] == "quit") break;
                Console.WriteLine("=> " + Call(core, words[0], words.Skip(1).ToArray()));
            }
            // Not Environment.Exit: Mono 6.8 suspends every other thread there first, and deadlocks now and then with one that is
            // being handed a contended lock (DCloudCore's log-system requests, sent one at a time), so that the host never ends.
            _exit(0);
            return 0;
        }

        [DllImport("libc")]
        private static extern void _exit(int status);

        private static string Call(DCloudCore core, string name, string[] args)
        {
            try
            {
                PropertyInfo property = typeof(DCloudCore).GetProperty(name);
                if (property != null && args.Length == 0) return Convert.ToString(property.GetValue(core));

                MethodInfo method = typeof(DCloudCore).GetMethods()
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
                if (method == null) return string.Format("no method {0} with {1} arguments", name, args.Length);
                object result = method.Invoke(core, args);
                return method.ReturnType == typeof(void) ? "(done)" : Convert.ToString(result);
            }
            catch (TargetInvocationException ex)
            {
                return "exception " + ex.InnerException;
            }
        }

        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (c == ' ' && !quoted) { if (any) words.Add(word.ToString()); word.Clear(); any = false; }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }
    }
}
