using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void UpdaterHandsTheRequestWithTokenDomainAndKeyToTheAgent()
        {
            // A folder of its own, where a recording stand-in takes DSDM.exe's place.
            string folder = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                foreach (string file in new[] { "DSDM.Updater.exe", "DSMUpdateAgent.exe" })
                    File.Copy(Path.Combine(TestUtil.BinFolder, file), Path.Combine(folder, file));
                File.Copy(Path.Combine(TestUtil.BinFolder, "StandInInstaller.exe"), Path.Combine(folder, "DSDM.exe"));

                // After command-line splitting the first argument is {"Gubun":"EB","Name":"a
                // \"b\""} and the rest are token, domain and key. The agent must get Token, Domain
                // and HashKey first, then the request's own fields, with the inner quotes still
                // escaped.
                TestUtil.RunProgram(Path.Combine(folder, "DSDM.Updater.exe"),
                    "\"{\\\"Gubun\\\":\\\"EB\\\",\\\"Name\\\":\\\"a \\\\\\\"b\\\\\\\"\\\"}\" tok http://127.0.0.1:9 key");

                Assert.Equal("DSDM.exe {\"Token\":\"tok\",\"Domain\":\"http://127.0.0.1:9\",\"HashKey\":\"key\",\"Gubun\":\"EB\",\"Name\":\"a \\\"b\\\"\"}",
                    File.ReadAllText(Path.Combine(folder, "installed.txt")).Trim());
            }
            finally
            {
                // The recursive delete also takes the copied executables and installed.txt.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void EmptyRequestEndsInAMessageBox()
        {
            var main = System.Reflection.Assembly.LoadFrom(Path.Combine(TestUtil.BinFolder, "DSDM.Updater.exe")).GetType("DSDM.Updater.Program");
            // An empty string as the only argument must end in a message box being shown, not in
            // an exception.
            string shown = TestUtil.CloseMessageBox(() => TestUtil.Call(main, "Main", new object[] { new[] { "" } }));
            Assert.NotNull(shown);
        }
    }
}
