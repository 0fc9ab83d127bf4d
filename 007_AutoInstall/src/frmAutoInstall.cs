using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;

namespace AutoInstall
{
  /// <summary>
  /// frmAutoInstall에 대한 요약 설명입니다.
  /// </summary>
  public partial class frmAutoInstall : System.Windows.Forms.Form
  {
    #region 열거형

        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
            SMTO_ERRORONEXIT = 0x20
        }

    private const int WM_GETTEXT = 0x000D;
    private const int BM_CLICK = 0x00F5;
    private const int WM_CLOSE = 0x0010;
    private const int WM_KEYDOWN = 0x0100;

    #endregion 열거형

    #region 윈도우 핸들 관련 (DLL Import)
    [DllImport("kernel32", EntryPoint = "TerminateProcess")]
    public static extern bool TerminateProcess(IntPtr hProcess, int exitCode);
    [DllImport("user32.dll", SetLastError = true)]
    static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    [DllImport("user32.dll")]
    static extern int FindWindowEx(
        int hWnd,     // parent window
        int hWnd2,   // child window
        string lpsz1,  // class name
        string lpsz2  // window name
        );
    [DllImport("user32.dll")]
    static extern int SendMessage(
    int hWnd,  // Handle to the window
    int wMsg,  // Message
    int wParam,  // First message parameter
    IntPtr lParam  // Second message parameter or structure
    );
    [DllImport("user32.dll", EntryPoint = "PostMessageA")]
    static extern int PostMessage(
        int hWnd,  // Handle to the window
        int msg,  // Message
        int wParam,  // First message parameter
        IntPtr lParam  // Second message parameter or structure
        );
    
    [DllImport("user32.dll")]
    public static extern bool IsWindowVisible(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    public static extern bool SendMessageTimeout(
    int windowHandle,
    int Msg,
    int wParam,
    StringBuilder lParam,
    SendMessageTimeoutFlags flags,
    uint timeout,
    out IntPtr result
        );

    #endregion 윈도우 핸들 관련 (DLL Import)

    #region 글로벌 변수
    private string[] inputDatas;
    private string[,] sInput;

    private bool bRunPending = false;
    private bool bInstallDone = false;
    private bool bTKEnc = false;    // 터치엔키 제거 완료 메세지 확인 여부
    private bool bAST = false;    // ASTX에 따른 재부팅 필요 여부

    #endregion 글로벌 변수

    public frmAutoInstall()
    {
      InitializeComponent();
    }

    public void SetParam(string[] value)
    {
      bRunPending = true;
      this.inputDatas = value;
    }

    #region TimerTick Event Handler
    private void timer1_Tick(object sender, System.EventArgs e)
    {
      if (bRunPending) {
          bRunPending = false;
          timer1.Enabled = false;

          Run();
      }
    }
    #endregion TimerTick Event Handler

    #region .NET Form Handler
    private void Form1_Load(object sender, System.EventArgs e)
    {
      this.timer1.Enabled = true;

      this.label1.Text = "";

      progressBar1.Style = ProgressBarStyle.Marquee;
      progressBar1.MarqueeAnimationSpeed = 25;
    }
    #endregion .NET Form Handler

    #region Thread SendData 컨트롤 생성함수
    private void SendData()
    {
      int wHandle = 0;    // WindowHandle
      int btnhandle = 0;    // ButtonHandle

      try
      {
        bInstallDone = false;
        bAST = false;
        // Polls until Run sets bInstallDone after the last installer returns; each pass scans every row
        // of sInput, so dialogs from any installer are handled in whatever order they appear.
        while (!bInstallDone)
        {
          Application.DoEvents();

          // Each sInput row is {window class, window title, button class, button text, mode}.
          // Titles must match exactly, so rows that differ only by a trailing space are separate
          // entries for separate dialogs.
          for (int i = 0; i <= sInput.GetUpperBound(0); i++)
          {
            wHandle = (int)FindWindow(sInput[i, 0], sInput[i, 1]);

            if (wHandle != 0)
            {
              btnhandle = 0;
              if (sInput[i, 1] == "NTSMagicLineMBX Setup")
                Logger.Instance.WriteLine("NTSMagicLineMBX 설치시 암호화모듈을 사용중이어서 설치실패");

              // Mode "0" finds the button directly under the dialog, "1" one level deeper under a
              // "Button" container, "2" inside a nested "#32770" pane, "3" clicks only after a
              // mode "2" row has set bAST, and "4" closes the window instead of clicking.
              switch (sInput[i, 4])
              {
                case "0":
                  btnhandle = FindWindowEx(wHandle, 0, sInput[i, 2], sInput[i, 3]);
                  break;
                case "1":
                  btnhandle = FindWindowEx(wHandle, 0, "Button", null);
                  btnhandle = FindWindowEx(btnhandle, 0, sInput[i, 2], sInput[i, 3]);
                  break;
                case "2":
                  btnhandle = FindWindowEx(wHandle, 0, "#32770", null);
                  if (btnhandle == 0)
                  {
                    // No nested pane or button means the restart choice was not offered, so bAST
                    // lets the matching mode "3" row click its button on a later pass.
                    bAST = true;
                    break;
                  }
                  btnhandle = FindWindowEx(btnhandle, 0, sInput[i, 2], sInput[i, 3]);
                  if (btnhandle == 0)
                  {
                    bAST = true;
                    Logger.Instance.WriteLine(sInput[i, 2] + " :: " + sInput[i, 3] + " :: " + btnhandle + " :: 재부팅요망");
                  }
                  break;
                case "3":
                  if (!bAST)
                    break;
                  btnhandle = FindWindowEx(wHandle, 0, sInput[i, 2], sInput[i, 3]);
                  break;
                case "4":
                  // WM_CLOSE is posted twice with a message pump between, in case the window
                  // ignores or misses the first one.
                  PostMessage(wHandle, WM_CLOSE, 0, IntPtr.Zero);
                  Application.DoEvents();
                  PostMessage(wHandle, WM_CLOSE, 0, IntPtr.Zero);
                  break;

              }

              // The removal-complete text appears in the "TouchEn key" dialog; bTKEnc stays true
              // for the rest of the loop and gates the uninstaller's close button below.
              if (sInput[i, 1] == "TouchEn key")
                if (FindWindowEx(wHandle, 0, "Static", "정상적으로 제거되었습니다.") != 0)    // 삭제 완료 메세지
                  bTKEnc = true;

              // Gives the dialog time to settle before the button is clicked.
              System.Threading.Thread.Sleep(100);
              if (btnhandle != 0)
              {
                // The uninstaller's close button is pressed only once the removal message has been
                // seen, so uninstalling is not cut short.
                if (sInput[i, 1] == "TouchEn Key UnInstaller" && sInput[i, 3] == "종료")
                {
                  if (bTKEnc)
                  {
                    // BM_CLICK is posted twice with a pump between; a second click on a button
                    // that has already closed its dialog has no effect.
                    PostMessage(btnhandle, BM_CLICK, 0, IntPtr.Zero);
                    Application.DoEvents();
                    PostMessage(btnhandle, BM_CLICK, 0, IntPtr.Zero);
                  }
                }
                else
                {
                  PostMessage(btnhandle, BM_CLICK, 0, IntPtr.Zero);
                  Application.DoEvents();
                  PostMessage(btnhandle, BM_CLICK, 0, IntPtr.Zero);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException(ex);
      }
    }
    #endregion Thread SendData 컨트롤 생성함수

    #region Thread ClickEvent 컨트롤 생성함수
    /// <summary>
    /// Watches for up to 30 seconds (30000 ms of TickCount) for a "#32770" dialog titled "인증서 선택"
    /// and presses its cancel button; on timeout it returns without clicking.
    /// </summary>
    private void ClickEvent()
    {
      try
      {
        // "인증서 선택" 창이 떠있을 경우 "취소" 버튼 클릭
        int dlgHandle = 0;
        int btnHandle = 0;
        StringBuilder titleBuilder = new StringBuilder(257);
        int timeStart = Environment.TickCount;
        while (true)
        {
          // 정해진 시간 내에 팝업창을 감지 못하면 return;
          if (Environment.TickCount - timeStart > 30000)
          {
            return;
          }
          // 첫번째 핸들을 찾은 후 다음 핸들을 차례로 찾아 "#32770" 창을 찾아냅니다.
          if (dlgHandle != 0)
            dlgHandle = FindWindowEx(0, dlgHandle, "#32770", null);
          else
            dlgHandle = (int)FindWindow("#32770", null);

          if (dlgHandle != 0)
          {
            // 찾은 핸들의 제목으로 "인증서 선택" 창인지 확인합니다.
            IntPtr result = IntPtr.Zero;
            // The timeout with SMTO_ABORTIFHUNG keeps a hung window from stalling the scan for
            // more than one second. The capacity of 257 bounds the title copied into the builder.
            SendMessageTimeout(dlgHandle, WM_GETTEXT, titleBuilder.Capacity, titleBuilder, SendMessageTimeoutFlags.SMTO_BLOCK | SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out result);
            if (titleBuilder.ToString().Trim() == "인증서 선택")
            {
              break;
            }
          }
        }
        btnHandle = FindWindowEx(dlgHandle, 0, "Button", "취소");

        // Waits one second so the dialog is ready before the synchronous click.
        System.Threading.Thread.Sleep(1000);
        SendMessage(btnHandle, BM_CLICK, 0, IntPtr.Zero);
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException(ex);
      }
    }
    #endregion Thread ClickEvent 컨트롤 생성함수

    #region 신뢰할 수 있는 사이트 등록 관련
    /// <summary>
    /// Adds strUrl under the current user's ZoneMap Domains key with value 2 for the scheme strScheme,
    /// which places it in the Trusted Sites zone. If any existing subkey name already contains
    /// strUrl, nothing is written.
    /// </summary>
    private void RegSave(string strScheme, string strUrl)
    {
      bool folderCheckResult = false;

      // Throws if the key cannot be opened; Run catches and logs that, and goes on to the next
      // step.
      RegistryKey keyDomain = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains", true);
      RegistryKey key = null;
      string[] arrSubKey = keyDomain.GetSubKeyNames();

      foreach (string folder in arrSubKey)
      {
        // This is a substring test, so an existing subkey whose name only contains strUrl also
        // counts as present.
        if (folder.Contains(strUrl))
          folderCheckResult = true;
      }

      if (!folderCheckResult)
      {
        key = keyDomain.CreateSubKey(strUrl);
        key.SetValue(strScheme, 2, RegistryValueKind.DWord);
        key.Close();
      }
      keyDomain.Close();
    }
    #endregion 신뢰할 수 있는 사이트 등록 관련

    #region 프로그램 실행
    /// <summary>
    /// Starts strFileName from the folder of the calling assembly. Returns null and shows a
    /// check-the-file message if the start fails, for example when the file is missing.
    /// </summary>
    private Process fileExcute(string strFileName)
    {
      string strFilePath = string.Empty;
      // Resolved against the program's own folder, not the working directory, so the installers
      // must sit beside the executable.
      strFilePath = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) + "\\" + strFileName;

      try
      {
        Process pro = new Process();
        pro.StartInfo.FileName = strFilePath;
        pro.Start();
        label1.Text = strFileName + " 파일 설치를 시작합니다.";
        return pro;
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException(ex);
        Logger.Instance.WriteLine(strFileName + " 파일을 다시 확인해 주시길 바랍니다.");
        label1.Text = strFileName + " 파일을 다시 확인해 주시길 바랍니다.";
        return null;
      }
    }
    #endregion 프로그램 실행

    #region Main 로직
    private void Run()
    {
      // Each entry is {scheme, domain} for RegSave.
      string[][] arrSite =
        {
          new string[]{ "about", "security_MobileScheduler.exe" },
          new string[]{ "https", "wooribank.com" }
        };
      Logger.Instance.WriteLine("'신뢰할 수 있는 사이트' 추가");
      try
      {
        foreach (string[] lstSite in arrSite)
          RegSave(lstSite[0], lstSite[1]);
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException(ex);
      }

      // 스마트에이 설치 유인물 스마트에이 설치 시 AutoClick.Exe 프로그램이 실행되도록 수정 Start
      try
      {
        Process pro = new Process();
        // Writes to HKLM Run, which needs administrator rights; without them the error is caught
        // and logged, and installation still goes on.
        RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
        string AutoClickPath = @"C:\LorraBex\SmartAPlus\SBookScheduler\AutoClick.exe";
        // The first path that exists is registered for startup and launched; if neither exists,
        // nothing is done.
        if (File.Exists(AutoClickPath))
        {
          regKey.SetValue("AutoClick", AutoClickPath); // 레지스트리 시작프로그램 강제 등록
          pro.StartInfo.FileName = AutoClickPath;
          pro.Start();
        }
        else
        {
          AutoClickPath = @"C:\NeoICube\AutoClick.exe";
          if (File.Exists(AutoClickPath))
          {
            regKey.SetValue("AutoClick", AutoClickPath);
            pro.StartInfo.FileName = AutoClickPath;
            pro.Start();
          }
        }
      }
      catch (Exception ex)
      {
        Logger.Instance.WriteException(ex);
      }
      // 스마트에이 설치 유인물 스마트에이 설치 시 AutoClick.Exe 프로그램이 실행되도록 수정 End

      bool bProcess = false;

      // Exe entries run before msi-list entries; the flag in [0] must be the string "true" or the
      // entry is skipped.
      List<string[]> arrExeList = new List<string[]>();
      //실행형은 ["실행형플래그", "파일명"], 이렇게 구성
      List<string[]> arrMsiList = new List<string[]>();
      //msi형은 ["msi형플래그", "파일명"], 이렇게 구성

      if (inputDatas.Length == 0)
      {
        arrMsiList.Add(new string[] { "true", "NTSMagicLineMBXSetup" });
        arrMsiList.Add(new string[] { "true", "INIS60" });
        arrMsiList.Add(new string[] { "true", "INIS70" });
        arrMsiList.Add(new string[] { "true", "INIS_EX" });
        arrMsiList.Add(new string[] { "true", "SCSKInst" });
        arrMsiList.Add(new string[] { "true", "TouchEnKey_Installer_32bit_3.1.0.18" });
        arrMsiList.Add(new string[] { "true", "xw_install" });
        arrMsiList.Add(new string[] { "true", "ebz_MoaSignEXSetup" });
        arrMsiList.Add(new string[] { "true", "delfino" });
        arrMsiList.Add(new string[] { "true", "delfino-g3" });
        arrMsiList.Add(new string[] { "true", "astx_setup" });
        arrMsiList.Add(new string[] { "true", "AnySign_Installer" });
        arrMsiList.Add(new string[] { "true", "I3GSvcManager" });
        arrExeList.Add(new string[] { "true", "TouchEnKeyUnInst" });
      }
      else
      {
        bool bXW = false;
        bool bXWP = false;
        bool bINI6 = false;
        bool bINI7 = false;
        bool bML = false;
        bool bTK = false;
        bool bDELF = false;
        bool bDELFG3 = false;
        bool bIEX = false;
        bool bASTX = false;
        bool bANY = false;
        bool bMOA = false;
        bool bSK = false;
        bool bI3G = false;
        bool bXML2 = false;
        bool bXML3 = false;
        bool bTKU = false;

        // Codes and names are matched after ToUpper, so module codes like "ml" work in any case.
        // Unknown codes are ignored, and repeats only set the same flag again, so each installer
        // is added at most once.
        foreach (string strInput in inputDatas)
        {
          switch (strInput.ToUpper())
          {
            case "01":
            case "국민카드":
              bASTX = true;
              break;
            case "03":
            case "신한카드":
            case "12":
            case "현대카드":
            case "13":
            case "삼성카드":
            case "28":
            case "우리카드":
              bTK = true;
              // bProcess adds SchedulerService to the processes stopped before installing.
              bProcess = true;
              break;
            case "04":
            case "비씨카드":
              bIEX = true;
              break;
            case "19":
            case "농협카드":
            case "30":
            case "광주카드":
              bINI6 = true;
              break;
            case "05":
            case "외환카드":
            case "21":
            case "하나카드":
            case "26":
            case "씨티카드":
              bINI7 = true;
              break;
            case "32":
            case "전북카드":
              bTK = true;
              bXW = true;
              bProcess = true;
              break;
            case "002":
            case "산업은행":
            case "071":
            case "우체국":
              bANY = true;
              break;
            case "003":
            case "기업은행":
            case "048":
            case "신협":
              bTK = true;
              bDELFG3 = true;
              bProcess = true;
              break;
            case "005":
            case "외환은행":
              bTK = true;
              bINI7 = true;
              bXW = true;
              bDELFG3 = true;
              bProcess = true;
              break;
            case "007":
            case "수협":
            case "011":
            case "농협":
              bIEX = true;
              break;
            case "020":
            case "우리은행":
            case "037":
            case "전북은행":
              bTK = true;
              bANY = true;
              bProcess = true;
              break;
            case "023":
            case "SC은행":
              bINI6 = true;
              bINI7 = true;
              break;
            case "027":
            case "씨티은행":
              bTK = true;
              bI3G = true;
              bDELFG3 = true;
              bProcess = true;
              break;
            case "031":
            case "대구은행":
              bTK = true;
              bProcess = true;
              break;
            case "032":
            case "부산은행":
            case "034":
            case "광주은행":
            case "035":
            case "제주은행":
              bINI6 = true;
              break;
            case "039":
            case "경남은행":
            case "045":
            case "새마을금고":
            case "004":
            case "국민은행":
              bDELFG3 = true;
              break;
            case "081":
            case "하나은행":
              bTK = true;
              bINI7 = true;
              bDELFG3 = true;
              bProcess = true;
              break;
            case "088":
            case "신한은행":
              bINI7 = true;
              break;
            case "71":
            case "이세로":
            case "73":
            case "현금영수증":
            case "75":
            case "홈택스":
            case "77":
            case "휴폐업조회":
              bML = true;
              break;
            case "ML":
              bML = true;
              break;
            case "I6":
              bINI6 = true;
              break;
            case "IEX":
              bIEX = true;
              break;
            case "I7":
              bINI7 = true;
              break;
            case "MOA":
              bMOA = true;
              break;
            case "SK":
              bSK = true;
              break;
            case "TK":
              bTK = true;
              bProcess = true;
              break;
            case "XW":
              bXW = true;
              break;
            case "XWP":
              bXWP = true;
              break;
            case "TKU":
              bTKU = true;
              bProcess = true;
              break;
            case "DELF":
              bDELF = true;
              break;
            case "DELFG3":
              bDELFG3 = true;
              break;
            // "XML" selects both the SP2 and the SP3 parser installers.
            case "XML":
              bXML2 = true;
              bXML3 = true;
              break;
            case "XML2":
              bXML2 = true;
              break;
            case "XML3":
              bXML3 = true;
              break;
            case "AST":
              bASTX = true;
              break;
            case "ANY":
              bANY = true;
              break;
            case "I3G":
              bI3G = true;
              break;
          }
        }

        // This order of checks sets the install order, for example xw_install before INIS60.
        if (bXW)
          arrMsiList.Add(new string[] { "true", "xw_install" });
        if (bXWP)
          arrMsiList.Add(new string[] { "true", "xwcup_install_windows_x86" });
        if (bINI6)
          arrMsiList.Add(new string[] { "true", "INIS60" });
        if (bINI7)
          arrMsiList.Add(new string[] { "true", "INIS70" });
        if (bML)
          arrMsiList.Add(new string[] { "true", "NTSMagicLineMBXSetup" });
        if (bTK)
          arrMsiList.Add(new string[] { "true", "TouchEnKey_Installer_32bit_3.1.0.18" });
        if (bDELF)
          arrMsiList.Add(new string[] { "true", "delfino" });
        if (bDELFG3)
          arrMsiList.Add(new string[] { "true", "delfino-g3" });
        if (bIEX)
          arrMsiList.Add(new string[] { "true", "INIS_EX" });
        if (bASTX)
          arrMsiList.Add(new string[] { "true", "astx_setup" });
        if (bANY)
          arrMsiList.Add(new string[] { "true", "AnySign_Installer" });
        if (bMOA)
          arrMsiList.Add(new string[] { "true", "ebz_MoaSignEXSetup" });
        if (bSK)
          arrMsiList.Add(new string[] { "true", "SCSKInst" });
        if (bXML2)
          arrMsiList.Add(new string[] { "true", "msxml_sp2" });
        if (bXML3)
          arrMsiList.Add(new string[] { "true", "msxml_sp3" });
        if (bI3G)
          arrMsiList.Add(new string[] { "true", "I3GSvcManager" });
        if (bTKU)
          arrExeList.Add(new string[] { "true", "TouchEnKeyUnInst" });
      }

      //Init SInput
      sInput = new string[,]
                {
                   {"#32770", "파일 열기 - 보안 경고", "Button"	, "실행(&R)", "0"},					//InitXWeb
                   {"#32770", "INISAFEWeb6.4 프로세스 종료", "Button", "확인", "0"},						//INISAFEWeb6.4 프로세스 종료
                   {"#32770", "INISAFE Web Client v6.4", "Button", "확인", "0"},							//Init60
                   {"#32770", "INISAFE Web Client v6.4", "Button", "무시(&I)", "0"},						//Init60
                   {"#32770", "INISAFE Web Client v6.4 ", "Button", "닫음", "0"},						//Init60
                   {"#32770", "INISAFE SFilter Client 7.2 설치: 설치 완료", "Button", "닫음", "0"},	//Init70
                   {"#32770", "INISAFE SFilter Client 7.2 설치", "Button", "예(&Y)", "0"},				//Init70
                   {"#32770", "INISAFE SFilter v7.2 Error", "Button", "확인", "0"},						//Init70
                   {"#32770", "INISAFE Web(CrossWeb) EX Client v1: 설치 완료", "Button", "닫음", "0"},			//INIS_EX
                   {"#32770", "INISAFE Web(CrossWeb) EX Client 프로세스 종료 - INIExtensionClient.dll", "Button", "확인", "0"},	//INIS_EX
                   {"#32770", "INISAFE Web(CrossWeb) EX Client 프로세스 종료 - INISAFETrayEX.exe", "Button", "확인", "0"},		//INIS_EX
                   {"#32770", "INISAFE MoaSign S v1.0 설치 ", "Button", "동의", "0"},		//TK_MoaS
                   {"#32770", "INISAFE MoaSign S v1.0 설치 ", "Button", "닫음", "0"},		//TK_MoaS
                   {"#32770", "INISAFE MoaSign S v1.0 설치", "Button", "확인", "0"},		//TK_MoaS
                   {"#32770", "INISAFE MoaSign EX v1.0 설치 ", "Button", "동의", "0"},	//TK_MoaE
                   {"#32770", "INISAFE MoaSign EX v1.0 설치 ", "Button", "닫음", "0"},	//TK_MoaE
                   {"#32770", "INISAFE MoaSign EX v1.0 설치", "Button", "확인", "0"},		//TK_MoaE
                   {"#32770", "SCSKInst", "Button", "확인", "0"},							//SCSK
                   {"#32770", "TouchEn Key", "Button", "확인", "0"},						//TouchEn_Key
                   {"#32770", "TouchEn key", "Button", "확인", "0"},						//TouchEn_Key
                   {"#32770", "Install XecureWeb Control", "Button", "확인", "0"},			//XW
                   {"#32770", "XecureWeb Unified Plug-in", "Button", "확인", "0"},		//XW
                   {"#32770", "XecureWeb Unified Plug-in", "Button", "예(&Y)", "0"},		//XW
                   {"#32770", "XecureWeb Install", "Button", "확인", "0"},	//XWP
                   {"TWizardForm", "설치 - Delfino-x86", "TNewButton", "다음(&N) >", "0"},	//DELF32
                   {"TWizardForm", "설치 - Delfino-x86", "TNewButton", "설치(&I)", "0"},		//DELF32
                   {"TWizardForm", "설치 - Delfino-x86", "TNewButton", "완료(&F)", "0"},		//DELF32
                   {"TWizardForm", "설치 - Delfino (x86)", "TNewButton", "다음(&N) >", "0"},			//DELF32
                   {"TWizardForm", "설치 - Delfino (x86)", "TNewButton", "설치(&I)", "0"},					//DELF32
                   {"TWizardForm", "설치 - Delfino (x86)", "TNewButton", "완료(&F)", "0"},					//DELF32
                   {"TWizardForm", "설치 - Delfino G3 (x86)", "TNewButton", "다음(&N) >", "0"},			//DELF32
                   {"MsiDialogCloseClass", "MSXML 4.0 SP2 파서 및 SDK 설치", "Button", "종료", "0"},		//XML
                   {"MsiDialogCloseClass", "MSXML 4.0 SP2 파서 및 SDK 설치", "Button", "다음(&N)>", "0"},	//XML
                   {"MsiDialogCloseClass", "MSXML 4.0 SP2 파서 및 SDK 사용권 계약", "Button", "동의함(&A)", "1"},	//XML
                   {"MsiDialogCloseClass", "MSXML 4.0 SP2 파서 및 SDK 사용권 계약", "Button", "다음(&N)>", "0"},	//XML
                   {"MsiDialogCloseClass", "MSXML 4.0 SP2 파서 및 SDK 설치", "Button", "설치 복구", "0"},	//XML
                   {"MsiDialogCloseClass", "MSXML 4.0 SP2 파서 및 SDK 설치", "Button", "설치(&I)", "0"},	//XML
                   {"MsiDialogCloseClass", "MSXML 4.0 SP2 파서 및 SDK 설치", "Button", "표준 설치", "0"},	//XML
                   {"MsiDialogCloseClass", "MSXML 4.0 SP2 파서 및 SDK 설치", "Button", "마침(&F)", "0"},	//XML
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 설치", "Button", "종료", "0"},			//XML2
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 설치", "Button", "다음(&N)>", "0"},		//XML2
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 사용권 계약", "Button", "동의함(&A)", "1"},		//XML2
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 사용권 계약", "Button", "다음(&N)>", "0"},	//XML2
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 설치", "Button", "설치 복구", "0"},		//XML2
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 설치", "Button", "설치(&I)", "0"},		//XML2
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 설치", "Button", "표준 설치", "0"},		//XML2
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 설치", "Button", "무시(&I)", "0"},			//XML2
                   {"MsiDialogCloseClass", "MSXML 4.0 SP3 Parser 설치", "Button", "마침(&F)", "0"},			//XML2
                   {"MsiDialogCloseClass", "설치 관리자 정보", "Button", "확인", "0"},

                   {"#32770", "NTSMagicLineMBX Setup", "Button", "예(&Y)", "0"},				//NTSMagicLineMBXSetup

                   {"#32770", "AhnLab Safe Transaction 설치", "Button", "확인", "0"},	//AhnAStx
                   {"#32770", "AhnLab Safe Transaction 설치", "Button", "다음 >", "0"},	//AhnAStx
                   {"#32770", "AhnLab Safe Transaction 설치 ", "Button", "설치", "0"},		//AhnAStx
                   {"#32770", "AhnLab Safe Transaction 설치 ", "Button", "지금 다시 시작 안 함", "2"},	//AhnAStx
                   {"#32770", "AhnLab Safe Transaction 설치 ", "Button", "마침", "3"},		//AhnAStx

                   {"#32770", "Internet Explorer 11", "Button", "나중에 다시 확인(&A)", "0"},		//TRUSTED SITE
                   {"IEFrame", "Internet Explorer 보안 강화 구성 사용 안 함 - Internet Explorer", "", "", "4"},		//TRUSTED SITE

                   {"#32770", "AnySign4PC 1.1.0.7 설치", "Button", "확인", "0"},						//AnySign
                   {"#32770", "TouchEn Key UnInstaller", "Button", "종료", "0"},				//TouchEnKeyUnInst
                   {"#32770", "I3GSvcManager", "Button", "확인", "0"},				//I3GSvcManager
                 };

      // The dialog clicker runs on its own thread while this thread starts each installer and
      // waits for it.
      Thread t = new Thread(new ThreadStart(SendData));
      t.Start();

      string[] arrList;

      // Running instances of these processes are stopped first so the installers can replace files
      // they have in use.
      if (bProcess)
      {
        Logger.Instance.WriteLine("iexplore, INISAFEWeb60Tray, InitechSHTTPTrayAgent, ClientSM, XCrSvr, xw_setup, xw_install, SchedulerService 프로세스 종료");
        arrList = "iexplore,INISAFEWeb60Tray,InitechSHTTPTrayAgent,ClientSM,XCrSvr,xw_setup,xw_install,SchedulerService".Split(',');
      }
      else
      {
        Logger.Instance.WriteLine("iexplore, INISAFEWeb60Tray, InitechSHTTPTrayAgent, ClientSM, XCrSvr, xw_setup, xw_install 프로세스 종료");
        arrList = "iexplore,INISAFEWeb60Tray,InitechSHTTPTrayAgent,ClientSM,XCrSvr,xw_setup,xw_install".Split(',');
      }


      foreach (string listStr in arrList)
      {
        // A process that exits or refuses to die raises an exception that is logged, and the next
        // one is still tried.
        foreach (Process Item in Process.GetProcessesByName(listStr))
        {
          try
          {
            Item.Kill();
            Application.DoEvents();
          }
          catch (Exception ex)
          {
            Logger.Instance.WriteException(ex);
          }
        }
      }

      foreach (string[] strArrList in arrExeList)
      {
        try
        {
          if (strArrList[0] == "true")
          {
            Process pro = fileExcute(strArrList[1] + ".exe");
            if (pro != null)
            {
              label1.Text = strArrList[1] + ".exe 파일 실행중 입니다.";
              Logger.Instance.WriteLine(label1.Text);

              // Gives the uninstaller 300 ms to show its window before its delete button is
              // pressed; if the window or button is absent, the handle is 0 and the click does
              // nothing.
              System.Threading.Thread.Sleep(300);

              //TouchEn Key UnInstaller
              int exeWindowHandle = (int)FindWindow("#32770", "TouchEn Key UnInstaller");
              int btn = FindWindowEx(exeWindowHandle, 0, "Button", "삭제");
              SendMessage(btn, BM_CLICK, 0, System.IntPtr.Zero);

              // Each program gets at most 180000 ms, which is 3 minutes, before it is killed, so
              // one hung installer cannot block the rest. The form keeps handling its messages meanwhile.
              for (int waited = 0; !pro.WaitForExit(100) && waited < 180000; waited += 100) Application.DoEvents();
              if (pro.HasExited)
              {
                label1.Text = strArrList[1] + " 파일 실행 완료";
                Logger.Instance.WriteLine(label1.Text);
              }
              else
              {
                pro.Kill();
                Application.DoEvents();
                Logger.Instance.WriteLine(strArrList[1] + " 파일 실행 시간이 3분을 초과하여 실행파일 강제종료");
              }
            }
          }
        }
        catch (Exception ex)
        {
          Logger.Instance.WriteLine(strArrList[1] + " 실행 도중 오류 발생. " + ex.Message);
        }
      }

      foreach (string[] strArrList in arrMsiList)
      {
        try
        {
          if (strArrList[0] == "true")
          {
            string strExcuteFile;
            // Names containing "XML" are started as .msi packages, and all others as .exe files.
            if (strArrList[1].ToUpper().Contains("XML"))
              strExcuteFile = strArrList[1] + ".msi";
            else
              strExcuteFile = strArrList[1] + ".exe";
            Process pro = fileExcute(strExcuteFile);
            if (pro != null)
            {
              label1.Text = strArrList[1] + " 설치 시작";
              Logger.Instance.WriteLine(label1.Text);

              for (int waited = 0; !pro.WaitForExit(100) && waited < 180000; waited += 100) Application.DoEvents();
              if (pro.HasExited)
              {
                label1.Text = strArrList[1] + " 설치 완료";
                Logger.Instance.WriteLine(label1.Text);
              }
              else
              {
                pro.Kill();
                Application.DoEvents();
                Logger.Instance.WriteLine(strArrList[1] + " 설치 시간이 3분을 초과하여 실행파일 강제종료");
              }
            }
          }
        }
        catch (Exception ex)
        {
          Logger.Instance.WriteLine(strArrList[1] + " 설치 도중 오류 발생. " + ex.Message);
        }
      }

      Logger.Instance.WriteLine("자동설치 프로그램 종료");

      // Ends the clicker loop before the thread is aborted and the application exits.
      bInstallDone = true;
      t.Abort();
      t = null;

      Application.Exit();
    }
    #endregion Main 로직
  }

}
