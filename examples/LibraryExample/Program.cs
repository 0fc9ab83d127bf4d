// Example host of the 001 library: one job per run, given by the first argument.
//   info [resource name | text]   Form_Info with that message (a resource name such as Print_Unauthorized takes its text)
//   confirm [first line]          Form_Confirm2
//   status [seconds]              Form_Status; with seconds, another thread calls CloseForm after that time
//   global <domain> [culture]     GlobalSettingUtil.GetGlobalType (and SetLocalizable)
//   icon <server url> <domain> <app file name> [overlay]   IconImageUtil.IconImageCreate
//   shortcut <target> <folder>    both IconImageUtil.CreateShortCut forms
//   ini <file>                    INIUtil.SetiniValue / GetiniValue
//   parallel                      DCloudParallel.Invoke
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Zalvinor.Quamevel.Library;

namespace LibraryExample
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // With no argument, the job is empty and falls to the usage text with exit code 2.
            string job = args.Length > 0 ? args[0] : "";
            // Only optional arguments go through Arg; a missing required one makes args[i] throw,
            // giving exit code 1.
            string Arg(int i, string def) => args.Length > i ? args[i] : def;
            try
            {
                switch (job)
                {
                    case "info":
                        string msg = Arg(1, "");
                        // GetString gives null for a name that is not a resource, so the argument
                        // is then shown as plain text.
                        msg = Zalvinor.Quamevel.Library.Properties.Resources.ResourceManager.GetString(msg) ?? msg;
                        var info = new Form_Info(msg, "example.local");
                        info.ConnectionCloseEvent += () => Console.WriteLine("ConnectionCloseEvent");
                        info.ShowDialog();
                        Console.WriteLine("IsClose={0} IsCancel={1}", info.IsClose, info.IsCancel);
                        break;
                    case "confirm":
                        var confirm = args.Length > 1 ? new Form_Confirm2(args[1], "example.local") : new Form_Confirm2("example.local");
                        confirm.ConnectionCloseEvent += () => Console.WriteLine("ConnectionCloseEvent");
                        confirm.ShowDialog();
                        Console.WriteLine("IsClose={0} IsCancel={1}", confirm.IsClose, confirm.IsCancel);
                        break;
                    case "status":
                        var status = new Form_Status("example.local");
                        if (args.Length > 1)
                        {
                            // A non-numeric value throws here and exits with code 1.
                            int seconds = int.Parse(args[1]);
                            // The countdown starts once the dialog is visible. CloseForm is called
                            // from this other thread, and being a foreground thread it keeps the
                            // process alive until the time runs out.
                            status.Shown += (s, e) => new Thread(() => { Thread.Sleep(seconds * 1000); status.CloseForm(); }).Start();
                        }
                        status.ShowDialog();
                        Console.WriteLine("closed");
                        break;
                    case "global":
                        if (args.Length > 2)
                        {
                            // The culture is set before GetGlobalType, so that call runs under it.
                            GlobalSettingUtil.SetLocalizable(args[2]);
                            Console.WriteLine("UI culture: {0}", Thread.CurrentThread.CurrentUICulture.Name);
                        }
                        Console.WriteLine("globalType: {0}", GlobalSettingUtil.GetGlobalType(args[1]));
                        break;
                    case "icon":
                        string domain = args[2];
                        // The .ico goes to <system drive>:\Melralia\DCloud\icon\<domain>\, which the installed client already has.
                        string folder = Path.Combine(ResourcesUtil.GetSystemDriveLabel() + ":", "Melralia", "DCloud", "icon", domain);
                        // This ensures GetFiles below finds a folder even if no icon gets written.
                        Directory.CreateDirectory(folder);
                        var images = new ImageList { ImageSize = new System.Drawing.Size(32, 32) };
                        bool isIconDefault = false;
                        // Argument order: app file name, overlay, image list, server url, domain.
                        IconImageUtil.IconImageCreate(args[3], Arg(4, ""), ref images, args[1], domain, false, ref isIconDefault);
                        foreach (string file in Directory.GetFiles(folder))
                            Console.WriteLine("{0} ({1} bytes)", file, new FileInfo(file).Length);
                        Console.WriteLine("images: {0}, isIconDefault: {1}", images.Images.Count, isIconDefault);
                        break;
                    case "shortcut":
                        Console.WriteLine("desktop: {0}", IconImageUtil.CreateShortCut(args[1], "/example", args[1], "LibraryExample"));
                        Console.WriteLine("path: {0}", IconImageUtil.CreateShortCut(args[1], Path.Combine(args[2], "LibraryExample.lnk"), "/example", args[1], "example shortcut", args[2]));
                        break;
                    case "ini":
                        // The value is written and then read back from the same section and key to
                        // show the round trip.
                        INIUtil.SetiniValue(args[1], "Example", "Key", "Value");
                        Console.WriteLine("Key: {0}", INIUtil.GetiniValue("Example", "Key", args[1]));
                        break;
                    case "parallel":
                        int done = 0;
                        // Interlocked is used because the actions may run on other threads. A
                        // count of 2 shows Invoke waited for both, including the 200 ms one.
                        DCloudParallel.Invoke(() => Interlocked.Increment(ref done), () => { Thread.Sleep(200); Interlocked.Increment(ref done); });
                        // The apartment is printed because Main runs as STAThread.
                        Console.WriteLine("apartment: {0}, finished actions on return: {1}", Thread.CurrentThread.GetApartmentState(), done);
                        break;
                    default:
                        Console.WriteLine("jobs: info, confirm, status, global, icon, shortcut, ini, parallel (see Program.cs)");
                        // Exit codes are 0 on success, 1 on an exception and 2 for an unknown job.
                        return 2;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
