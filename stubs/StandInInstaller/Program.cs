// Stand-in for the security-module installers (TouchEnKey, INISAFE, Delfino, MSXML, ...) that
// AutoInstall runs from its own folder; not the product's code. The build copies this program
// under each installer's name. It "installs" by appending a line with the name it was started
// under (and the arguments it was given, if any) to installed.txt beside it, and exits.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace StandInInstaller
{
    static class Program
    {
        static void Main(string[] args)
        {
            string self = Assembly.GetEntryAssembly().Location;
            string line = string.Join(" ", new[] { Path.GetFileName(self) }.Concat(args));
            File.AppendAllText(Path.Combine(Path.GetDirectoryName(self), "installed.txt"), line + Environment.NewLine);
        }
    }
}
