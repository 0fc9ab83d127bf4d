using System;
using System.IO;
using System.Windows.Forms;
using ProgramInstall;
using Xunit;

namespace Tests
{
    public class ProgramInstallTests
    {
        /// <summary>
        /// This is the same file that AutoInstallTests reads; the installers run by AutoInstall.exe
        /// write to it.
        /// </summary>
        static readonly string Installed = Path.Combine(TestUtil.BinFolder, "installed.txt");

        static CheckBox Box(Form form, string name) => TestUtil.Get<CheckBox>(form, name);

        /// <summary>Clicks a button of the form and returns the stand-in installers that AutoInstall.exe ran for it.</summary>
        static string[] Click(Form form, string button)
        {
            // The file is deleted first, so a click that starts nothing returns an empty array.
            File.Delete(Installed);
            // The file is read right after the click, so the result depends on the click waiting
            // for AutoInstall.exe to exit.
            TestUtil.Get<Button>(form, button).PerformClick();
            return File.Exists(Installed) ? File.ReadAllLines(Installed) : new string[0];
        }

        [Fact]
        public void SelectAllTicksTheNineModulesAndLeavesMsxml()
        {
            using (var form = new frmProgramInstall())
            {
                form.Show();
                Box(form, "chk_Z_ALL").Checked = true;

                string[] modules = { "chk_A_Xecure", "chk_B_XecurePlugIn", "chk_C_Initech6", "chk_D_Initech7", "chk_E_TouchEnKey",
                    "chk_F_TouchEnKeyUnInstall", "chk_G_Delfino", "chk_H_MagicLine", "chk_L_MoaSignS" };
                Assert.All(modules, name => Assert.True(Box(form, name).Checked));
                // Select all leaves the MSXML box alone.
                Assert.False(Box(form, "chk_I_MSXMLALL").Checked);

                Box(form, "chk_Z_ALL").Checked = false;
                Assert.All(modules, name => Assert.False(Box(form, name).Checked));
            }
        }

        [Fact]
        public void MsxmlBoxesExcludeEachOther()
        {
            using (var form = new frmProgramInstall())
            {
                form.Show();
                Box(form, "chk_J_MSXMLSP2").Checked = true;
                // With SP2 ticked, the all-MSXML box and its button are disabled.
                Assert.False(Box(form, "chk_I_MSXMLALL").Enabled);
                Assert.False(TestUtil.Get<Button>(form, "btn_I_MSXMLALL").Enabled);

                Box(form, "chk_J_MSXMLSP2").Checked = false;
                Box(form, "chk_I_MSXMLALL").Checked = true;
                Assert.False(Box(form, "chk_J_MSXMLSP2").Enabled);
                Assert.False(Box(form, "chk_K_MSXMLSP3").Enabled);
                // The ticked box itself stays enabled.
                Assert.True(Box(form, "chk_I_MSXMLALL").Enabled);
            }
        }

        [Fact]
        public void ButtonsStartAutoInstallWithTheirCodes()
        {
            using (var form = new frmProgramInstall())
            {
                form.Show();
                Assert.Equal(new[] { "xw_install.exe" }, Click(form, "btn_A_Xecure"));
                Assert.Equal(new[] { "TouchEnKeyUnInst.exe" }, Click(form, "btn_F_TouchEnKeyUnInstall"));

                // Nothing ticked: "선택 실행" starts nothing.
                Assert.Empty(Click(form, "btnInstall"));

                Box(form, "chk_D_Initech7").Checked = true;
                Box(form, "chk_L_MoaSignS").Checked = true;
                Box(form, "chk_K_MSXMLSP3").Checked = true;
                // The result follows AutoInstall's fixed order, not the order the boxes were
                // ticked, with MSXML last.
                Assert.Equal(new[] { "INIS70.exe", "ebz_MoaSignEXSetup.exe", "msxml_sp3.msi" }, Click(form, "btnInstall"));
            }
        }

        [Fact]
        public void FailedStartShowsItsMessage()
        {
            string autoInstall = Path.Combine(TestUtil.BinFolder, "AutoInstall.exe");
            // AutoInstall.exe is moved aside so starting it fails, and it is restored in finally.
            File.Move(autoInstall, autoInstall + ".away");
            try
            {
                using (var form = new frmProgramInstall())
                {
                    form.Show();
                    string shown = TestUtil.CloseMessageBox(() => Click(form, "btn_A_Xecure"));
                    Assert.StartsWith("AutoInstall.exe 파일 실행중 오류가 발생하였습니다.", shown);
                }
            }
            finally
            {
                File.Move(autoInstall + ".away", autoInstall);
            }
        }
    }
}
