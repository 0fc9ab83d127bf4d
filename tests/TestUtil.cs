using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

// The parts share one install folder (bin/) and its files, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class TestUtil
    {
        /// <summary>The install folder the suite builds into, where Tests.dll sits too.</summary>
        public static readonly string BinFolder = Path.GetDirectoryName(typeof(TestUtil).Assembly.Location);

        /// <summary>A private field or property of a form or class, read by reflection.</summary>
        public static T Get<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            FieldInfo field = type.GetField(name, flags);
            return (T)(field != null ? field.GetValue(instance) : type.GetProperty(name, flags).GetValue(instance));
        }

        /// <summary>Calls a private method of an object or static class.</summary>
        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            return type.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .Invoke(target is Type ? null : target, args);
        }

        /// <summary>Runs the action on this thread while a timer closes the first message box it shows; returns that box's text, or null.</summary>
        public static string CloseMessageBox(Action action)
        {
            string shown = null;
            using (var closer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                closer.Tick += (s, e) =>
                {
                    foreach (System.Windows.Forms.Form box in System.Windows.Forms.Application.OpenForms)
                    {
                        if (box.GetType().Name != "MessageBoxForm") continue;
                        shown = Get<string>(box, "msgbox_text");
                        box.Close();
                        closer.Stop();
                        return;
                    }
                };
                closer.Start();
                action();
            }
            return shown;
        }

        /// <summary>Runs a program of the install folder under Mono, as its start command does, and returns its exit code.</summary>
        public static int RunProgram(string exe, string arguments, int timeoutMs = 60000)
        {
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                if (!process.WaitForExit(timeoutMs)) { process.Kill(); throw new TimeoutException(exe + " " + arguments); }
                return process.ExitCode;
            }
        }
    }
}
