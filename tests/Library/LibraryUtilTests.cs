using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;
using Zalvinor.Quamevel.Library;
using Zalvinor.Quamevel.Log;

namespace Tests
{
    public class LibraryUtilTests
    {
        /// <summary>Runs the action on a new thread of the given apartment and waits for it.</summary>
        static void OnThread(ApartmentState apartment, Action action)
        {
            Exception error = null;
            // Errors are carried back to the caller so xUnit sees them; an exception left
            // unhandled on a plain thread would end the process.
            var thread = new Thread(() => { try { action(); } catch (Exception ex) { error = ex; } });
            thread.SetApartmentState(apartment);
            thread.Start();
            thread.Join();
            if (error != null) throw error;
        }

        [Fact]
        public void GlobalTypeStoresTheCultureOfTheFirstCallForItsDomain()
        {
            // A fresh domain gives a registry key of its own, so the first call really is the
            // first.
            string domain = "test-" + Guid.NewGuid().ToString("N");
            try
            {
                OnThread(ApartmentState.MTA, () =>
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("ko-KR");
                    Assert.Equal("ko-KR", GlobalSettingUtil.GetGlobalType(domain));
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    // The culture stored by the first call wins over the thread's current one.
                    Assert.Equal("ko-KR", GlobalSettingUtil.GetGlobalType(domain));

                    GlobalSettingUtil.SetLocalizable("ja-JP");
                    Assert.Equal("ja-JP", Thread.CurrentThread.CurrentUICulture.Name);
                });
            }
            finally
            {
                // Removes what the first call stored under HKCU; false means no throw when the key
                // is absent.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\melralia\dcloud\" + domain, false);
            }
        }

        [Fact]
        public void IniGetAndSetEndInTheRethrownKernel32Error()
        {
            string ini = Path.Combine(Path.GetTempPath(), "test.ini");
            // Where kernel32 can't be loaded, both calls rethrow as a plain Exception whose
            // message names the DllNotFoundException.
            Assert.Contains("DllNotFoundException", Assert.Throws<Exception>(() => INIUtil.SetiniValue(ini, "S", "K", "V")).Message);
            Assert.Contains("DllNotFoundException", Assert.Throws<Exception>(() => INIUtil.GetiniValue("S", "K", ini)).Message);
        }

        [Fact]
        public void ParallelWaitsForAllActionsAndThrowsTheirErrors()
        {
            // Run from both apartment kinds. done must be 2 on return, so Invoke waits even for
            // the action that sleeps.
            foreach (ApartmentState apartment in new[] { ApartmentState.MTA, ApartmentState.STA })
                OnThread(apartment, () =>
                {
                    int done = 0;
                    DCloudParallel.Invoke(() => Interlocked.Increment(ref done), () => { Thread.Sleep(100); Interlocked.Increment(ref done); });
                    Assert.Equal(2, done);
                });

            // A failing action surfaces as an AggregateException carrying its error as
            // InnerException.
            var error = Assert.Throws<AggregateException>(() => DCloudParallel.Invoke(() => { }, () => throw new IOException("send failed")));
            Assert.Equal("send failed", error.InnerException.Message);
        }

        [Fact]
        public void LogWritesBothWaysUnderItsPathAndDeletesOldFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "quamevel-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Files are named <name>_<yyyyMMdd>.log inside the given path, which needs its
                // trailing separator.
                QuamevelLog.initLogger("ScrapingAgent", folder + Path.DirectorySeparatorChar, folder);
                QuamevelLog.LogWrite(typeof(LibraryUtilTests), QuamevelLog.Level.Error, "upload failed");
                QuamevelLog log = QuamevelLog.Instance();
                // Moves the instance's logger to user1_<yyyyMMdd>.log in the same folder.
                log.SetLogPath(folder + Path.DirectorySeparatorChar, "user1");
                log.logger.Info("connected");

                string today = DateTime.Now.ToString("yyyyMMdd");
                Assert.Contains("[ERROR] LibraryUtilTests - upload failed", File.ReadAllText(Path.Combine(folder, "ScrapingAgent_" + today + ".log")));
                Assert.Contains("[INFO] connected", File.ReadAllText(Path.Combine(folder, "user1_" + today + ".log")));

                string old = Path.Combine(folder, "user1_20000101.log");
                File.WriteAllText(old, "old");
                // Six days old against the five kept below, so only this file goes and the two
                // written today remain.
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-6));
                QuamevelLog.Delete(folder, 5);
                Assert.Equal(2, Directory.GetFiles(folder).Length);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
