// Stand-in for the local programs 006 starts (not the product's code): the storage explorer client
// (dCloud.explorer.Client_<type>.exe, which DCloudCore.RunStorageExplorer starts with "randomKey seqNum
// tokenID serverURL") and, copied by the build under that name, the NeoRS desk loader (NeoRSDeskLoader.exe,
// which DCloudHelper.RunLocalApplication starts with "DubleSecretDesk<token>" or nothing). It appends the
// arguments it was given, one call per line, to <its own file name>.args beside itself.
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
