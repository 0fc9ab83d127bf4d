using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class AutoInstallTests
    {
        /// <summary>
        /// Each installer run appends its name to this file, one line per run, in the order they
        /// ran.
        /// </summary>
        static readonly string Installed = Path.Combine(TestUtil.BinFolder, "installed.txt");

        /// <summary>Today's log of AutoInstall, beside it in Log/.</summary>
        static string LogText()
        {
            // The file name carries today's date, so a run that crosses midnight writes to another
            // file.
            string log = Path.Combine(TestUtil.BinFolder, "Log", "TALROVIO_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>Runs AutoInstall.exe with the codes; returns the stand-in installers it ran, in order, and what it logged.</summary>
        static (string[] ran, string log) RunAutoInstall(string codes)
        {
            // The file is deleted first, so a run that starts nothing returns an empty list.
            File.Delete(Installed);
            // The log is shared across runs and tests; only the text added after this length
            // belongs to this run.
            int logLength = LogText().Length;
            Assert.Equal(0, TestUtil.RunProgram(Path.Combine(TestUtil.BinFolder, "AutoInstall.exe"), codes));
            return (File.Exists(Installed) ? File.ReadAllLines(Installed) : new string[0], LogText().Substring(logLength));
        }

        [Fact]
        public void CodesRunTheirInstallersInTheFixedOrderThenExit()
        {
            // 005 (외환은행) stands for TouchEnKey, INIS70, xw_install and delfino-g3; codes are upper-cased,
            // unknown ones ignored, and the uninstaller (TKU) runs before every installer.
            var (ran, log) = RunAutoInstall("xml3 005 NOPE TKU");

            Assert.Equal(new[] { "TouchEnKeyUnInst.exe", "xw_install.exe", "INIS70.exe", "TouchEnKey_Installer_32bit_3.1.0.18.exe",
                "delfino-g3.exe", "msxml_sp3.msi" }, ran);
            Assert.Contains("xw_install, SchedulerService 프로세스 종료", log);
            Assert.Contains("msxml_sp3 설치 완료", log);
            Assert.Contains("자동설치 프로그램 종료", log);
        }

        [Fact]
        public void NoCodesRunTheDefaultSet()
        {
            var (ran, log) = RunAutoInstall("");

            Assert.Equal(new[] { "TouchEnKeyUnInst.exe", "NTSMagicLineMBXSetup.exe", "INIS60.exe", "INIS70.exe", "INIS_EX.exe", "SCSKInst.exe",
                "TouchEnKey_Installer_32bit_3.1.0.18.exe", "xw_install.exe", "ebz_MoaSignEXSetup.exe", "delfino.exe", "delfino-g3.exe",
                "astx_setup.exe", "AnySign_Installer.exe", "I3GSvcManager.exe" }, ran);
            Assert.Contains("xw_setup, xw_install 프로세스 종료", log);
        }

        [Fact]
        public void MissingInstallerIsLoggedAndTheRestStillRun()
        {
            string installer = Path.Combine(TestUtil.BinFolder, "INIS60.exe");
            // The installer is moved aside and restored in finally, so later tests find it again.
            File.Move(installer, installer + ".away");
            try
            {
                var (ran, log) = RunAutoInstall("XW I6 I7");

                Assert.Equal(new[] { "xw_install.exe", "INIS70.exe" }, ran);
                Assert.Contains("INIS60.exe 파일을 다시 확인해 주시길 바랍니다.", log);
                Assert.DoesNotContain("INIS60 설치 완료", log);
            }
            finally
            {
                File.Move(installer + ".away", installer);
            }
        }

        [Fact]
        public void FormAnswersWhileAnInstallerRuns()
        {
            // INIS70 stands in as a script that takes 3 s; meanwhile the form still handles its messages.
            string installer = Path.Combine(TestUtil.BinFolder, "INIS70.exe");
            File.Move(installer, installer + ".away");
            try
            {
                File.WriteAllText(installer, "#!/bin/sh\nsleep 3\n");
                // The script needs the execute bit before it can be started as a program.
                System.Diagnostics.Process.Start("chmod", "+x " + installer).WaitForExit();
                AutoInstall.frmAutoInstall form = null;
                var ui = new Thread(() => { form = new AutoInstall.frmAutoInstall(); form.SetParam(new[] { "I7" }); System.Windows.Forms.Application.Run(form); });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                // This waits up to 10 s for the label to show that the install has started.
                for (int i = 0; i < 100 && (form == null || TestUtil.Get<System.Windows.Forms.Label>(form, "label1").Text != "INIS70 설치 시작"); i++) Thread.Sleep(100);

                // A no-op BeginInvoke completes only if the UI thread pumps messages during the 3
                // s install; the 1.5 s limit is shorter than that.
                Assert.True(form.BeginInvoke((Action)(() => { })).AsyncWaitHandle.WaitOne(1500), "the form did not answer while the installer ran");
                Assert.True(ui.Join(30000), "AutoInstall did not end");
            }
            finally
            {
                File.Delete(installer);
                File.Move(installer + ".away", installer);
            }
        }

        [Fact]
        public void SecondCopyIsRefusedAndLogged()
        {
            // Mono's named mutexes don't cross processes, so the running copy's mutex is held in this process.
            using (var running = new Mutex(true, "AutoInstall"))
            {
                int logLength = LogText().Length;
                var main = typeof(AutoInstall.frmAutoInstall).Assembly.GetType("AutoInstall.Program");
                TestUtil.Call(main, "Main", new object[] { new[] { "XW" } });

                Assert.Contains("해당프로그램이 이미 실행중입니다.", LogText().Substring(logLength));
                // It is released on this thread, which owns it.
                running.ReleaseMutex();
            }
        }
    }
}
