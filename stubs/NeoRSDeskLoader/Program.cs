// Stand-in for the local NeoRS desk loader (NeoRSDeskLoader.exe, an outside program
// that DCloudHelper.RunLocalApplication starts with "DubleSecretDesk<token>" or nothing): it appends
// the arguments it was given, one call per line, to <its own file name>.args beside itself.
using System;
using System.IO;
using System.Reflection;

namespace NeoRSDeskLoader
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            File.AppendAllText(Path.ChangeExtension(self, ".args"), string.Join(" ", args) + Environment.NewLine);
        }
    }
}
