// Stand-in for DSMUpdateAgent.exe, the outside updater (not the product's code). It updates nothing:
// started as DSMUpdateAgent.exe "10501" "" "40" "" "<program>" "<message>", it starts <program>
// with <message> as that program's one argument and waits for it. Exit code: the program's, or 1
// when it can't be started.
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace DSMUpdateAgent
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.Error.WriteLine("DSMUpdateAgent: expected 6 arguments, got {0}", args.Length);
                return 1;
            }
            try
            {
                // One quoted argument, with the same quoting as DSDM.Updater's.
                string argument = "\"" + Regex.Replace(args[5], @"(\\*)""", "$1$1\\\"") + "\"";
                using (Process program = Process.Start(args[4], argument))
                {
                    program.WaitForExit();
                    return program.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("DSMUpdateAgent: could not start {0}: {1}", args[4], ex.Message);
                return 1;
            }
        }
    }
}
