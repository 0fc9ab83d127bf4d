/*
 * Shows a form of checkboxes, each with a run button, and runs AutoInstall.exe from the
 * application's startup folder with short codes as its command-line arguments. A run button passes
 * its one code straight to fileExecute. The install button collects the codes of every ticked box
 * through setParam, group by group, and passes them as one space-separated string. The select-all
 * box ticks or clears the nine boxes outside the MSXML group, while setMsxml stops the combined
 * MSXML choice and the SP2/SP3 choices from being selected together. fileExecute sets and clears
 * the shared bRun flag around each run.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

namespace ProgramInstall
{
    public class frmProgramInstall : Form
    {
        /// <summary>
        /// Set while fileExecute has a process started and is waiting on it, so any call made
        /// during that time returns without starting a second one. It is cleared after the wait or
        /// after the error message.
        /// </summary>
        bool bRun;    

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox chk_I_MSXMLALL;
        private System.Windows.Forms.CheckBox chk_J_MSXMLSP2;
        private System.Windows.Forms.CheckBox chk_K_MSXMLSP3;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btn_B_XecurePlugIn;
        private System.Windows.Forms.Button btn_A_Xecure;
        private System.Windows.Forms.CheckBox chk_B_XecurePlugIn;
        private System.Windows.Forms.CheckBox chk_A_Xecure;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Button btn_H_MagicLine;
        private System.Windows.Forms.Button btn_G_Delfino;
        private System.Windows.Forms.CheckBox chk_G_Delfino;
        private System.Windows.Forms.CheckBox chk_H_MagicLine;
        private System.Windows.Forms.CheckBox chk_E_TouchEnKey;
        private System.Windows.Forms.CheckBox chk_F_TouchEnKeyUnInstall;
        private System.Windows.Forms.Button btn_E_TouchEnKey;
        private System.Windows.Forms.Button btn_F_TouchEnKeyUnInstall;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btn_D_Initech7;
        private System.Windows.Forms.Button btn_C_Initech6_SCSK;
        private System.Windows.Forms.CheckBox chk_D_Initech7;
        private System.Windows.Forms.CheckBox chk_C_Initech6;
        private System.Windows.Forms.Button btn_K_MSXMLSP3;
        private System.Windows.Forms.Button btn_J_MSXMLSP2;
        private System.Windows.Forms.Button btn_I_MSXMLALL;
        private System.Windows.Forms.CheckBox chk_Z_ALL;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Button btn_L_MoaSignS;
        private System.Windows.Forms.CheckBox chk_L_MoaSignS;

        public frmProgramInstall()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Applies the select-all state to the nine boxes outside groupBox5. The three MSXML boxes
        /// keep whatever state they had, so they must be chosen directly. None of the nine has a
        /// CheckedChanged handler, so these assignments set off nothing further.
        /// </summary>
        private void chk_Z_ALL_CheckedChanged(object sender, EventArgs e)
        {
            if (chk_Z_ALL.Checked)
            {
                chk_A_Xecure.Checked = true;
                chk_B_XecurePlugIn.Checked = true;
                chk_C_Initech6.Checked = true;
                chk_D_Initech7.Checked = true;
                chk_E_TouchEnKey.Checked = true;
                chk_F_TouchEnKeyUnInstall.Checked = true;
                chk_G_Delfino.Checked = true;
                chk_H_MagicLine.Checked = true;
                chk_L_MoaSignS.Checked = true;
            }
            else
            {
                chk_A_Xecure.Checked = false;
                chk_B_XecurePlugIn.Checked = false;
                chk_C_Initech6.Checked = false;
                chk_D_Initech7.Checked = false;
                chk_E_TouchEnKey.Checked = false;
                chk_F_TouchEnKeyUnInstall.Checked = false;
                chk_G_Delfino.Checked = false;
                chk_H_MagicLine.Checked = false;
                chk_L_MoaSignS.Checked = false;
            }
        }

        /// <summary>
        /// All three MSXML boxes share setMsxml, so a change to any one of them re-checks the whole
        /// group.
        /// </summary>
        private void chk_I_MSXMLALL_CheckedChanged(object sender, EventArgs e)
        {
            setMsxml();
        }

        private void chk_J_MSXMLSP2_CheckedChanged(object sender, EventArgs e)
        {
            setMsxml();
        }

        private void chk_K_MSXMLSP3_CheckedChanged(object sender, EventArgs e)
        {
            setMsxml();
        }

        void setMsxml()
        {
            if (chk_I_MSXMLALL.Checked)
            {
                chk_J_MSXMLSP2.Checked = false; chk_J_MSXMLSP2.Enabled = false; btn_J_MSXMLSP2.Enabled = false;
                chk_K_MSXMLSP3.Checked = false; chk_K_MSXMLSP3.Enabled = false; btn_K_MSXMLSP3.Enabled = false;
            }
            else
            {
                chk_J_MSXMLSP2.Enabled = true; btn_J_MSXMLSP2.Enabled = true;
                chk_K_MSXMLSP3.Enabled = true; btn_K_MSXMLSP3.Enabled = true;
            }

            if (chk_J_MSXMLSP2.Checked == true || chk_K_MSXMLSP3.Checked == true)
            {
                chk_I_MSXMLALL.Checked = false; chk_I_MSXMLALL.Enabled = false; btn_I_MSXMLALL.Enabled = false;
            }
            else
            {
                chk_I_MSXMLALL.Enabled = true; btn_I_MSXMLALL.Enabled = true;
            }
        }
        #region 개별실행
        /// <summary>
        /// Each button here runs AutoInstall.exe with only its own code, whether or not the
        /// matching box is ticked.
        /// </summary>
        private void btn_A_Xecure_Click(object sender, EventArgs e)
        {
            fileExecute("XW");
        }

        private void btn_B_XecurePlugIn_Click(object sender, EventArgs e)
        {
            fileExecute("XWP");
        }

        private void btn_C_Initech6_SCSK_Click(object sender, EventArgs e)
        {
            fileExecute("I6");
        }

        private void btn_D_Initech7_Click(object sender, EventArgs e)
        {
            fileExecute("I7");
        }

        private void btn_E_TouchEnKey_Click(object sender, EventArgs e)
        {
            fileExecute("TK");
        }

        private void btn_F_TouchEnKeyUnInstall_Click(object sender, EventArgs e)
        {
            fileExecute("TKU");
        }

        private void btn_G_Delfino_Click(object sender, EventArgs e)
        {
            fileExecute("DELF");
        }

        private void btn_H_MagicLine_Click(object sender, EventArgs e)
        {
            fileExecute("ML");
        }

        /// <summary>
        /// setMsxml disables this button while SP2 or SP3 is ticked, so this single run cannot be
        /// started then.
        /// </summary>
        private void btn_I_MSXMLALL_Click(object sender, EventArgs e)
        {
            fileExecute("XML");
        }

        private void btn_J_MSXMLSP2_Click(object sender, EventArgs e)
        {
            fileExecute("XML2");
        }

        private void btn_K_MSXMLSP3_Click(object sender, EventArgs e)
        {
            fileExecute("XML3");
        }

        private void btn_L_MoaSignS_Click(object sender, EventArgs e)
        {
            fileExecute("MOA");
        }
        #endregion

        /// <summary>
        /// Builds one argument string from the ticked boxes and hands it to a single
        /// AutoInstall.exe run. The codes follow group order 1 to 5, then the order each group's
        /// Controls were added in. For example, ticking everything except MSXML gives "XWP XW I7 I6
        /// TKU TK MOA DELF ML".
        /// </summary>
        private void btnInstall_Click(object sender, EventArgs e)
        {
            string strParam = string.Empty;

            strParam = setParam(this.groupBox1.Controls);
            strParam += setParam(this.groupBox2.Controls);
            strParam += setParam(this.groupBox3.Controls);
            strParam += setParam(this.groupBox4.Controls);
            strParam += setParam(this.groupBox5.Controls);
            // Every code from setParam ends in a space, so Trim drops the last one. With nothing
            // ticked the result is empty, and fileExecute returns without running anything.
            strParam = strParam.Trim();

            fileExecute(strParam);
        }

        /// <summary>
        /// Walks one group's controls in collection order and appends the code of each ticked
        /// checkbox, followed by a space, so results from several groups can be joined directly. A
        /// CheckBox's ToString text contains its full type name, so the test passes over the
        /// buttons and labels. A checkbox whose name matches no case adds nothing.
        /// </summary>
        string setParam(Control.ControlCollection controls)
        {
            string strParam = string.Empty;
            foreach (Control c in controls)
            {
                if (c.ToString().Contains("System.Windows.Forms.CheckBox"))
                {
                    switch (c.Name)
                    {
                        case "chk_A_Xecure":
                            if (((CheckBox)c).Checked)
                            { strParam += "XW "; }
                            break;
                        case "chk_B_XecurePlugIn":
                            if (((CheckBox)c).Checked)
                            { strParam += "XWP "; }
                            break;
                        case "chk_C_Initech6":
                            if (((CheckBox)c).Checked)
                            { strParam += "I6 "; }
                            break;
                        case "chk_D_Initech7":
                            if (((CheckBox)c).Checked)
                            { strParam += "I7 "; }
                            break;
                        case "chk_E_TouchEnKey":
                            if (((CheckBox)c).Checked)
                            { strParam += "TK "; }
                            break;
                        case "chk_F_TouchEnKeyUnInstall":
                            if (((CheckBox)c).Checked)
                            { strParam += "TKU "; }
                            break;
                        case "chk_G_Delfino":
                            if (((CheckBox)c).Checked)
                            { strParam += "DELF "; }
                            break;
                        case "chk_H_MagicLine":
                            if (((CheckBox)c).Checked)
                            { strParam += "ML "; }
                            break;
                        case "chk_L_MoaSignS":
                            if (((CheckBox)c).Checked)
                            { strParam += "MOA "; }
                            break;
                        case "chk_I_MSXMLALL":
                            if (((CheckBox)c).Checked)
                            { strParam += "XML "; }
                            break;
                        case "chk_J_MSXMLSP2":
                            if (((CheckBox)c).Checked)
                            { strParam += "XML2 "; }
                            break;
                        case "chk_K_MSXMLSP3":
                            if (((CheckBox)c).Checked)
                            { strParam += "XML3 "; }
                            break;
                    }
                }
            }
            return strParam;
        }

        void fileExecute(string strParam)
        {
            // A null or empty string means no code was chosen, so no process is started.
            if (string.IsNullOrEmpty(strParam)) return;

            //중복여부 체크
            if (bRun == false)
            {
                bRun = true;

                strParam = strParam.Trim();
                try
                {
                    Process proc = new Process();
                    // The executable is looked for in the folder of this program's own executable,
                    // not in the current directory.
                    proc.StartInfo.FileName = Application.StartupPath + @"\AutoInstall.exe";
                    proc.StartInfo.Arguments = strParam;
                    proc.Start();
                    // Blocks the calling thread for up to 240000 ms (four minutes) while the
                    // installer runs; every caller here is a UI event handler, so that thread is
                    // the UI thread. If the installer is still running at the limit, the wait
                    // simply ends and the process keeps running while bRun is cleared.
                    proc.WaitForExit(240000);
                    proc.Dispose();
                }
                catch (Exception ex)
                {
                    // A failure to start, such as a missing executable, is shown in a message box.
                    // Execution then falls through to clear bRun, so later clicks still work.
                    MessageBox.Show("AutoInstall.exe 파일 실행중 오류가 발생하였습니다. " + ex.Message);
                }
                bRun = false;
            }
        }

        /// <summary>
        /// Disposes the designer component container when one exists, then lets the Form release
        /// its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and wires the event handlers. The order of each
        /// groupBox's Controls.Add calls sets the order in which setParam visits the boxes, and so
        /// the order of the codes passed to AutoInstall.exe.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.btn_K_MSXMLSP3 = new System.Windows.Forms.Button();
            this.btn_J_MSXMLSP2 = new System.Windows.Forms.Button();
            this.btn_I_MSXMLALL = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.chk_I_MSXMLALL = new System.Windows.Forms.CheckBox();
            this.chk_J_MSXMLSP2 = new System.Windows.Forms.CheckBox();
            this.chk_K_MSXMLSP3 = new System.Windows.Forms.CheckBox();
            this.btnInstall = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btn_B_XecurePlugIn = new System.Windows.Forms.Button();
            this.btn_A_Xecure = new System.Windows.Forms.Button();
            this.chk_B_XecurePlugIn = new System.Windows.Forms.CheckBox();
            this.chk_A_Xecure = new System.Windows.Forms.CheckBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.btn_H_MagicLine = new System.Windows.Forms.Button();
            this.btn_G_Delfino = new System.Windows.Forms.Button();
            this.chk_G_Delfino = new System.Windows.Forms.CheckBox();
            this.chk_H_MagicLine = new System.Windows.Forms.CheckBox();
            this.chk_E_TouchEnKey = new System.Windows.Forms.CheckBox();
            this.chk_F_TouchEnKeyUnInstall = new System.Windows.Forms.CheckBox();
            this.btn_E_TouchEnKey = new System.Windows.Forms.Button();
            this.btn_F_TouchEnKeyUnInstall = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.btn_D_Initech7 = new System.Windows.Forms.Button();
            this.btn_C_Initech6_SCSK = new System.Windows.Forms.Button();
            this.chk_D_Initech7 = new System.Windows.Forms.CheckBox();
            this.chk_C_Initech6 = new System.Windows.Forms.CheckBox();
            this.chk_Z_ALL = new System.Windows.Forms.CheckBox();
            this.label14 = new System.Windows.Forms.Label();
            this.btn_L_MoaSignS = new System.Windows.Forms.Button();
            this.chk_L_MoaSignS = new System.Windows.Forms.CheckBox();
            this.groupBox5.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.btn_K_MSXMLSP3);
            this.groupBox5.Controls.Add(this.btn_J_MSXMLSP2);
            this.groupBox5.Controls.Add(this.btn_I_MSXMLALL);
            this.groupBox5.Controls.Add(this.label9);
            this.groupBox5.Controls.Add(this.chk_I_MSXMLALL);
            this.groupBox5.Controls.Add(this.chk_J_MSXMLSP2);
            this.groupBox5.Controls.Add(this.chk_K_MSXMLSP3);
            this.groupBox5.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.groupBox5.Location = new System.Drawing.Point(249, 106);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(237, 103);
            this.groupBox5.TabIndex = 5;
            this.groupBox5.TabStop = false;
            // 
            // btn_K_MSXMLSP3
            // 
            this.btn_K_MSXMLSP3.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_K_MSXMLSP3.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_K_MSXMLSP3.Location = new System.Drawing.Point(170, 77);
            this.btn_K_MSXMLSP3.Name = "btn_K_MSXMLSP3";
            this.btn_K_MSXMLSP3.Size = new System.Drawing.Size(59, 19);
            this.btn_K_MSXMLSP3.TabIndex = 21;
            this.btn_K_MSXMLSP3.Text = "실행";
            this.btn_K_MSXMLSP3.UseVisualStyleBackColor = true;
            this.btn_K_MSXMLSP3.Click += new System.EventHandler(this.btn_K_MSXMLSP3_Click);
            // 
            // btn_J_MSXMLSP2
            // 
            this.btn_J_MSXMLSP2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_J_MSXMLSP2.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_J_MSXMLSP2.Location = new System.Drawing.Point(170, 55);
            this.btn_J_MSXMLSP2.Name = "btn_J_MSXMLSP2";
            this.btn_J_MSXMLSP2.Size = new System.Drawing.Size(59, 19);
            this.btn_J_MSXMLSP2.TabIndex = 19;
            this.btn_J_MSXMLSP2.Text = "실행";
            this.btn_J_MSXMLSP2.UseVisualStyleBackColor = true;
            this.btn_J_MSXMLSP2.Click += new System.EventHandler(this.btn_J_MSXMLSP2_Click);
            // 
            // btn_I_MSXMLALL
            // 
            this.btn_I_MSXMLALL.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_I_MSXMLALL.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_I_MSXMLALL.Location = new System.Drawing.Point(170, 10);
            this.btn_I_MSXMLALL.Name = "btn_I_MSXMLALL";
            this.btn_I_MSXMLALL.Size = new System.Drawing.Size(59, 19);
            this.btn_I_MSXMLALL.TabIndex = 23;
            this.btn_I_MSXMLALL.Text = "실행";
            this.btn_I_MSXMLALL.UseVisualStyleBackColor = true;
            this.btn_I_MSXMLALL.Click += new System.EventHandler(this.btn_I_MSXMLALL_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.label9.Location = new System.Drawing.Point(22, 35);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(210, 12);
            this.label9.TabIndex = 44;
            this.label9.Text = "└ MSXML 4.0 SP2 와 SP3 같이 설치";
            // 
            // chk_I_MSXMLALL
            // 
            this.chk_I_MSXMLALL.AutoSize = true;
            this.chk_I_MSXMLALL.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_I_MSXMLALL.Location = new System.Drawing.Point(6, 13);
            this.chk_I_MSXMLALL.Name = "chk_I_MSXMLALL";
            this.chk_I_MSXMLALL.Size = new System.Drawing.Size(122, 16);
            this.chk_I_MSXMLALL.TabIndex = 22;
            this.chk_I_MSXMLALL.Text = "10. MSXML 4.0";
            this.chk_I_MSXMLALL.UseVisualStyleBackColor = true;
            this.chk_I_MSXMLALL.CheckedChanged += new System.EventHandler(this.chk_I_MSXMLALL_CheckedChanged);
            // 
            // chk_J_MSXMLSP2
            // 
            this.chk_J_MSXMLSP2.AutoSize = true;
            this.chk_J_MSXMLSP2.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_J_MSXMLSP2.Location = new System.Drawing.Point(6, 57);
            this.chk_J_MSXMLSP2.Name = "chk_J_MSXMLSP2";
            this.chk_J_MSXMLSP2.Size = new System.Drawing.Size(152, 16);
            this.chk_J_MSXMLSP2.TabIndex = 18;
            this.chk_J_MSXMLSP2.Text = "11. MSXML 4.0 SP2";
            this.chk_J_MSXMLSP2.UseVisualStyleBackColor = true;
            this.chk_J_MSXMLSP2.CheckedChanged += new System.EventHandler(this.chk_J_MSXMLSP2_CheckedChanged);
            // 
            // chk_K_MSXMLSP3
            // 
            this.chk_K_MSXMLSP3.AutoSize = true;
            this.chk_K_MSXMLSP3.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_K_MSXMLSP3.Location = new System.Drawing.Point(6, 79);
            this.chk_K_MSXMLSP3.Name = "chk_K_MSXMLSP3";
            this.chk_K_MSXMLSP3.Size = new System.Drawing.Size(152, 16);
            this.chk_K_MSXMLSP3.TabIndex = 20;
            this.chk_K_MSXMLSP3.Text = "12. MSXML 4.0 SP3";
            this.chk_K_MSXMLSP3.UseVisualStyleBackColor = true;
            this.chk_K_MSXMLSP3.CheckedChanged += new System.EventHandler(this.chk_K_MSXMLSP3_CheckedChanged);
            // 
            // btnInstall
            // 
            this.btnInstall.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnInstall.Location = new System.Drawing.Point(6, 215);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(480, 22);
            this.btnInstall.TabIndex = 6;
            this.btnInstall.Text = "선택 실행";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btn_B_XecurePlugIn);
            this.groupBox1.Controls.Add(this.btn_A_Xecure);
            this.groupBox1.Controls.Add(this.chk_B_XecurePlugIn);
            this.groupBox1.Controls.Add(this.chk_A_Xecure);
            this.groupBox1.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.groupBox1.Location = new System.Drawing.Point(6, 16);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(237, 63);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            // 
            // btn_B_XecurePlugIn
            // 
            this.btn_B_XecurePlugIn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_B_XecurePlugIn.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_B_XecurePlugIn.Location = new System.Drawing.Point(170, 36);
            this.btn_B_XecurePlugIn.Name = "btn_B_XecurePlugIn";
            this.btn_B_XecurePlugIn.Size = new System.Drawing.Size(59, 19);
            this.btn_B_XecurePlugIn.TabIndex = 5;
            this.btn_B_XecurePlugIn.Text = "실행";
            this.btn_B_XecurePlugIn.UseVisualStyleBackColor = true;
            this.btn_B_XecurePlugIn.Click += new System.EventHandler(this.btn_B_XecurePlugIn_Click);
            // 
            // btn_A_Xecure
            // 
            this.btn_A_Xecure.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_A_Xecure.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_A_Xecure.Location = new System.Drawing.Point(170, 14);
            this.btn_A_Xecure.Name = "btn_A_Xecure";
            this.btn_A_Xecure.Size = new System.Drawing.Size(59, 19);
            this.btn_A_Xecure.TabIndex = 3;
            this.btn_A_Xecure.Text = "실행";
            this.btn_A_Xecure.UseVisualStyleBackColor = true;
            this.btn_A_Xecure.Click += new System.EventHandler(this.btn_A_Xecure_Click);
            // 
            // chk_B_XecurePlugIn
            // 
            this.chk_B_XecurePlugIn.AutoSize = true;
            this.chk_B_XecurePlugIn.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_B_XecurePlugIn.Location = new System.Drawing.Point(6, 39);
            this.chk_B_XecurePlugIn.Name = "chk_B_XecurePlugIn";
            this.chk_B_XecurePlugIn.Size = new System.Drawing.Size(133, 16);
            this.chk_B_XecurePlugIn.TabIndex = 4;
            this.chk_B_XecurePlugIn.Text = "2. Xecure PlugIn";
            this.chk_B_XecurePlugIn.UseVisualStyleBackColor = true;
            // 
            // chk_A_Xecure
            // 
            this.chk_A_Xecure.AutoSize = true;
            this.chk_A_Xecure.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_A_Xecure.Location = new System.Drawing.Point(6, 17);
            this.chk_A_Xecure.Name = "chk_A_Xecure";
            this.chk_A_Xecure.Size = new System.Drawing.Size(87, 16);
            this.chk_A_Xecure.TabIndex = 2;
            this.chk_A_Xecure.Text = "1. Xecure";
            this.chk_A_Xecure.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.btn_L_MoaSignS);
            this.groupBox4.Controls.Add(this.chk_L_MoaSignS);
            this.groupBox4.Controls.Add(this.btn_H_MagicLine);
            this.groupBox4.Controls.Add(this.btn_G_Delfino);
            this.groupBox4.Controls.Add(this.chk_G_Delfino);
            this.groupBox4.Controls.Add(this.chk_H_MagicLine);
            this.groupBox4.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.groupBox4.Location = new System.Drawing.Point(249, 16);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(237, 87);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            // 
            // btn_H_MagicLine
            // 
            this.btn_H_MagicLine.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_H_MagicLine.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_H_MagicLine.Location = new System.Drawing.Point(170, 60);
            this.btn_H_MagicLine.Name = "btn_H_MagicLine";
            this.btn_H_MagicLine.Size = new System.Drawing.Size(59, 19);
            this.btn_H_MagicLine.TabIndex = 17;
            this.btn_H_MagicLine.Text = "실행";
            this.btn_H_MagicLine.UseVisualStyleBackColor = true;
            this.btn_H_MagicLine.Click += new System.EventHandler(this.btn_H_MagicLine_Click);
            // 
            // btn_G_Delfino
            // 
            this.btn_G_Delfino.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_G_Delfino.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_G_Delfino.Location = new System.Drawing.Point(170, 14);
            this.btn_G_Delfino.Name = "btn_G_Delfino";
            this.btn_G_Delfino.Size = new System.Drawing.Size(59, 19);
            this.btn_G_Delfino.TabIndex = 15;
            this.btn_G_Delfino.Text = "실행";
            this.btn_G_Delfino.UseVisualStyleBackColor = true;
            this.btn_G_Delfino.Click += new System.EventHandler(this.btn_G_Delfino_Click);
            // 
            // chk_G_Delfino
            // 
            this.chk_G_Delfino.AutoSize = true;
            this.chk_G_Delfino.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_G_Delfino.Location = new System.Drawing.Point(6, 16);
            this.chk_G_Delfino.Name = "chk_G_Delfino";
            this.chk_G_Delfino.Size = new System.Drawing.Size(155, 16);
            this.chk_G_Delfino.TabIndex = 14;
            this.chk_G_Delfino.Text = "7. 국민은행 - Delfino";
            this.chk_G_Delfino.UseVisualStyleBackColor = true;
            // 
            // chk_H_MagicLine
            // 
            this.chk_H_MagicLine.AutoSize = true;
            this.chk_H_MagicLine.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_H_MagicLine.Location = new System.Drawing.Point(6, 62);
            this.chk_H_MagicLine.Name = "chk_H_MagicLine";
            this.chk_H_MagicLine.Size = new System.Drawing.Size(165, 16);
            this.chk_H_MagicLine.TabIndex = 16;
            this.chk_H_MagicLine.Text = "9. 홈택스 - MagicLine";
            this.chk_H_MagicLine.UseVisualStyleBackColor = true;
            // 
            // chk_E_TouchEnKey
            // 
            this.chk_E_TouchEnKey.AutoSize = true;
            this.chk_E_TouchEnKey.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_E_TouchEnKey.Location = new System.Drawing.Point(6, 17);
            this.chk_E_TouchEnKey.Name = "chk_E_TouchEnKey";
            this.chk_E_TouchEnKey.Size = new System.Drawing.Size(124, 16);
            this.chk_E_TouchEnKey.TabIndex = 10;
            this.chk_E_TouchEnKey.Text = "5. TouchEnKey";
            this.chk_E_TouchEnKey.UseVisualStyleBackColor = true;
            // 
            // chk_F_TouchEnKeyUnInstall
            // 
            this.chk_F_TouchEnKeyUnInstall.AutoSize = true;
            this.chk_F_TouchEnKeyUnInstall.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_F_TouchEnKeyUnInstall.Location = new System.Drawing.Point(6, 39);
            this.chk_F_TouchEnKeyUnInstall.Name = "chk_F_TouchEnKeyUnInstall";
            this.chk_F_TouchEnKeyUnInstall.Size = new System.Drawing.Size(155, 16);
            this.chk_F_TouchEnKeyUnInstall.TabIndex = 12;
            this.chk_F_TouchEnKeyUnInstall.Text = "6. TouchEnKey 삭제";
            this.chk_F_TouchEnKeyUnInstall.UseVisualStyleBackColor = true;
            // 
            // btn_E_TouchEnKey
            // 
            this.btn_E_TouchEnKey.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_E_TouchEnKey.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_E_TouchEnKey.Location = new System.Drawing.Point(170, 14);
            this.btn_E_TouchEnKey.Name = "btn_E_TouchEnKey";
            this.btn_E_TouchEnKey.Size = new System.Drawing.Size(59, 19);
            this.btn_E_TouchEnKey.TabIndex = 11;
            this.btn_E_TouchEnKey.Text = "실행";
            this.btn_E_TouchEnKey.UseVisualStyleBackColor = true;
            this.btn_E_TouchEnKey.Click += new System.EventHandler(this.btn_E_TouchEnKey_Click);
            // 
            // btn_F_TouchEnKeyUnInstall
            // 
            this.btn_F_TouchEnKeyUnInstall.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_F_TouchEnKeyUnInstall.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_F_TouchEnKeyUnInstall.Location = new System.Drawing.Point(170, 36);
            this.btn_F_TouchEnKeyUnInstall.Name = "btn_F_TouchEnKeyUnInstall";
            this.btn_F_TouchEnKeyUnInstall.Size = new System.Drawing.Size(59, 19);
            this.btn_F_TouchEnKeyUnInstall.TabIndex = 13;
            this.btn_F_TouchEnKeyUnInstall.Text = "실행";
            this.btn_F_TouchEnKeyUnInstall.UseVisualStyleBackColor = true;
            this.btn_F_TouchEnKeyUnInstall.Click += new System.EventHandler(this.btn_F_TouchEnKeyUnInstall_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btn_F_TouchEnKeyUnInstall);
            this.groupBox3.Controls.Add(this.btn_E_TouchEnKey);
            this.groupBox3.Controls.Add(this.chk_F_TouchEnKeyUnInstall);
            this.groupBox3.Controls.Add(this.chk_E_TouchEnKey);
            this.groupBox3.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.groupBox3.Location = new System.Drawing.Point(6, 146);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(237, 63);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btn_D_Initech7);
            this.groupBox2.Controls.Add(this.btn_C_Initech6_SCSK);
            this.groupBox2.Controls.Add(this.chk_D_Initech7);
            this.groupBox2.Controls.Add(this.chk_C_Initech6);
            this.groupBox2.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.groupBox2.Location = new System.Drawing.Point(6, 81);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(237, 63);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            // 
            // btn_D_Initech7
            // 
            this.btn_D_Initech7.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_D_Initech7.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_D_Initech7.Location = new System.Drawing.Point(170, 36);
            this.btn_D_Initech7.Name = "btn_D_Initech7";
            this.btn_D_Initech7.Size = new System.Drawing.Size(59, 19);
            this.btn_D_Initech7.TabIndex = 9;
            this.btn_D_Initech7.Text = "실행";
            this.btn_D_Initech7.UseVisualStyleBackColor = true;
            this.btn_D_Initech7.Click += new System.EventHandler(this.btn_D_Initech7_Click);
            // 
            // btn_C_Initech6_SCSK
            // 
            this.btn_C_Initech6_SCSK.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_C_Initech6_SCSK.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_C_Initech6_SCSK.Location = new System.Drawing.Point(170, 14);
            this.btn_C_Initech6_SCSK.Name = "btn_C_Initech6_SCSK";
            this.btn_C_Initech6_SCSK.Size = new System.Drawing.Size(59, 19);
            this.btn_C_Initech6_SCSK.TabIndex = 7;
            this.btn_C_Initech6_SCSK.Text = "실행";
            this.btn_C_Initech6_SCSK.UseVisualStyleBackColor = true;
            this.btn_C_Initech6_SCSK.Click += new System.EventHandler(this.btn_C_Initech6_SCSK_Click);
            // 
            // chk_D_Initech7
            // 
            this.chk_D_Initech7.AutoSize = true;
            this.chk_D_Initech7.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_D_Initech7.Location = new System.Drawing.Point(6, 38);
            this.chk_D_Initech7.Name = "chk_D_Initech7";
            this.chk_D_Initech7.Size = new System.Drawing.Size(92, 16);
            this.chk_D_Initech7.TabIndex = 8;
            this.chk_D_Initech7.Text = "4. Initech7";
            this.chk_D_Initech7.UseVisualStyleBackColor = true;
            // 
            // chk_C_Initech6
            // 
            this.chk_C_Initech6.AutoSize = true;
            this.chk_C_Initech6.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_C_Initech6.Location = new System.Drawing.Point(6, 16);
            this.chk_C_Initech6.Name = "chk_C_Initech6";
            this.chk_C_Initech6.Size = new System.Drawing.Size(92, 16);
            this.chk_C_Initech6.TabIndex = 6;
            this.chk_C_Initech6.Text = "3. Initech6";
            this.chk_C_Initech6.UseVisualStyleBackColor = true;
            // 
            // chk_Z_ALL
            // 
            this.chk_Z_ALL.AutoSize = true;
            this.chk_Z_ALL.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_Z_ALL.Location = new System.Drawing.Point(12, 5);
            this.chk_Z_ALL.Name = "chk_Z_ALL";
            this.chk_Z_ALL.Size = new System.Drawing.Size(76, 16);
            this.chk_Z_ALL.TabIndex = 1;
            this.chk_Z_ALL.Text = "전체선택";
            this.chk_Z_ALL.UseVisualStyleBackColor = true;
            this.chk_Z_ALL.CheckedChanged += new System.EventHandler(this.chk_Z_ALL_CheckedChanged);
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(84, 6);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(300, 12);
            this.label14.TabIndex = 47;
            this.label14.Text = "- 암호화 모듈 전체선택, MSXML 4.0 은 직접 선택가능";
            // 
            // btn_L_MoaSignS
            // 
            this.btn_L_MoaSignS.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btn_L_MoaSignS.Font = new System.Drawing.Font("굴림", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.btn_L_MoaSignS.Location = new System.Drawing.Point(170, 37);
            this.btn_L_MoaSignS.Name = "btn_L_MoaSignS";
            this.btn_L_MoaSignS.Size = new System.Drawing.Size(59, 19);
            this.btn_L_MoaSignS.TabIndex = 19;
            this.btn_L_MoaSignS.Text = "실행";
            this.btn_L_MoaSignS.UseVisualStyleBackColor = true;
            this.btn_L_MoaSignS.Click += new System.EventHandler(this.btn_L_MoaSignS_Click);
            // 
            // chk_L_MoaSignS
            // 
            this.chk_L_MoaSignS.AutoSize = true;
            this.chk_L_MoaSignS.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.chk_L_MoaSignS.Location = new System.Drawing.Point(6, 39);
            this.chk_L_MoaSignS.Name = "chk_L_MoaSignS";
            this.chk_L_MoaSignS.Size = new System.Drawing.Size(167, 16);
            this.chk_L_MoaSignS.TabIndex = 18;
            this.chk_L_MoaSignS.Text = "8. 대구은행 - MoaSign";
            this.chk_L_MoaSignS.UseVisualStyleBackColor = true;
            // 
            // frmProgramInstall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(492, 244);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.chk_Z_ALL);
            this.Controls.Add(this.btnInstall);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBox5);
            this.Name = "frmProgramInstall";
            this.Text = "암호화 모듈 설치";
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
