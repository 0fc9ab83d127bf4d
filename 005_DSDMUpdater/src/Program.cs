using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace DSDM.Updater
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] arguments)
        {
            try
            {

                if (arguments == null)
                {
                    throw new ArgumentNullException();
                }

                if (arguments.Length < 1)
                {
                    throw new ArgumentException();
                }

                // Init array
                int iArgLen = 4;
                string[] args = new string[iArgLen];
                args[0] = "";
                args[1] = "";
                args[2] = "";
                args[3] = "";

                // Paramemter(args)
                // {paramaters}{token}{domain}{hashkey}

                if (arguments != null)
                {
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        // Arguments beyond the fourth are ignored. Missing ones stay empty, so the
                        // token fields are written as "".
                        if (i == iArgLen) break;
                        args[i] = arguments[i];
                    }
                }

                // Get message
                string paramaters = args[0].Substring(1);

                // token, domain, hashkey, paramaters
                string tokenJson = string.Format("\"Token\":\"{0}\",\"Domain\":\"{1}\",\"HashKey\":\"{2}\",", args[1], args[2], args[3]);

                // The first character of the first argument is dropped and replaced by "{" before
                // the token fields. For example, {"A":1} with token t, domain d and key h gives
                // {"Token":"t","Domain":"d","HashKey":"h","A":1}. An empty first argument makes
                // Substring(1) throw.
                string message = "{" + tokenJson + paramaters;

                // Escape quotes so the message stays a single argument
                if (message.Contains("\""))
                {
                    // Each quote becomes \" and the backslashes before it are doubled, so the JSON
                    // (escaped quotes included) survives as one quoted argument to the agent.
                    message = System.Text.RegularExpressions.Regex.Replace(message, @"(\\*)""", "$1$1\\\"");
                }

                // StartInfo 
                string filepath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "DSDM.exe");
                string[] argument = new string[] { "10501", "", "40", "", filepath, message };

                Process pro = new Process();
                pro.StartInfo.FileName = System.Windows.Forms.Application.StartupPath + @"\DSMUpdateAgent.exe";
                pro.StartInfo.Arguments = "\"" + argument[0] + "\" \"" + argument[1] + "\" \"" + argument[2] + "\" \"" + argument[3] + "\" \"" + argument[4] + "\" \"" + argument[5] + "\" ";
                pro.Start();
                // This blocks until the agent exits, so the launcher stays open during the update.
                pro.WaitForExit();

            }
            catch (Exception e)
            {
                // Every failure, including a missing or empty first argument, ends here as a
                // message box.
                MessageBox.Show(e.Message);

            }

        }
    }
}
