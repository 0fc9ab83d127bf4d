// Stand-in for the storage explorer client (dCloud.explorer.Client_<type>.exe, an outside program
// that DCloudCore.RunStorageExplorer starts with "randomKey seqNum tokenID serverURL"): it appends
// the arguments it was given, one call per line, to <its own file name>.args beside itself.
using System;
using System.IO;
using System.Reflection;

namespace ExplorerClient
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
