/*
 * Builds an INI-style text report of the local machine and its usable printers. GetPrinterInfo
 * writes a [Common] section, then for each installed printer starts a worker thread running
 * GetPrintProperty and polls a completion flag, so one slow driver query is abandoned after a
 * timeout rather than blocking the loop. The worker reads the printer's level-2 data through the
 * winspool OpenPrinter, GetPrinter and ClosePrinter calls and skips printers whose status flags
 * mark them unusable. For the rest it appends a section with the port, the default flag and the
 * paper sizes in millimetres. The current printer name, the completion flag and the report builder
 * are fields shared between the caller and the worker thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using Zalvinor.Quamevel.Library;


namespace Zalvinor.Quamevel.Control
{
    /// <summary>
    /// Printer 정보 Class
    /// </summary>
    internal class PrinterInfo
    {
        #region import winspool.drv
        #region Struct
        /// <summary>
        /// GetPrinterProperty passes a default instance of this struct to OpenPrinter, with no data
        /// type, device mode or access value filled in.
        /// </summary>
        public struct PrinterDefaults
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        /// <summary>
        /// The field order and the string marshaling must match the native level-2 printer record,
        /// because GetPrinterProperty copies the native buffer into this struct with
        /// PtrToStructure; reordering or dropping a field shifts every value after it.
        /// </summary>
        public struct PrinterInfo2
        {
            [MarshalAs(UnmanagedType.LPTStr)]
            public string ServerName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string PrinterName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string ShareName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string PortName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string DriverName;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Comment;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Location;
            public IntPtr DevMode;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string SepFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string PrintProcessor;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Datatype;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string Parameters;
            public IntPtr SecurityDescriptor;
            public UInt32 Attributes;
            public UInt32 Priority;
            public UInt32 DefaultPriority;
            public UInt32 StartTime;
            public UInt32 UntilTime;
            public UInt32 Status;
            public UInt32 Jobs;
            public UInt32 AveragePpm;
        }
        #endregion

        /// <summary>
        /// CharSet.Auto picks the Unicode entry points on current Windows, which matches the LPTStr
        /// strings in the structs.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto)]
        public static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPTStr)] string printerName, out IntPtr printerHandle, ref PrinterDefaults printerDefaults);

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code of the size query in
        /// GetPrinterProperty.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool GetPrinter(IntPtr printerHandle, int level, IntPtr printerData, int bufferSize, ref int printerDataSize);

        [DllImport("winspool.drv", CharSet = CharSet.Auto)]
        public static extern bool ClosePrinter(IntPtr printerHandle);
        #endregion

        #region Printer Status Value
        /// <summary> 바빠요</summary>
        private const int PRINTER_STATUS_BUSY = 0x00000200;
        /// <summary> 프린터의 문이 열렸어요. (잉크 카트릿지 교환 등)</summary>
        private const int PRINTER_STATUS_DOOR_OPEN = 0x00400000;
        /// <summary> 프린터에 문제가 생겼어요</summary>
        private const int PRINTER_STATUS_ERROR = 0x00000002;
        /// <summary> 프린터가 초기화 중이에요</summary>
        private const int PRINTER_STATUS_INITIALIZING = 0x00008000;
        /// <summary> 프린터가 인쇄중이에요</summary>
        private const int PRINTER_STATUS_IO_ACTIVE = 0x00000100;
        /// <summary> 용지 주입 대기</summary>
        private const int PRINTER_STATUS_MANUAL_FEED = 0x00000020;
        /// <summary> 이용할 수 없어요</summary>
        private const int PRINTER_STATUS_NOT_AVAILABLE = 0x00001000;
        /// <summary> 프린터에 잉크가 없어요</summary>
        private const int PRINTER_STATUS_NO_TONER = 0x00040000;
        /// <summary> 프린터는 고장난건 아니지만 전원이 켜져 있지 않아요</summary>
        private const int PRINTER_STATUS_OFFLINE = 0x00000080;
        /// <summary> 출력물 넘침</summary>
        private const int PRINTER_STATUS_OUTPUT_BIN_FULL = 0x00000800;
        /// <summary> 프린터 메모리/대기열이 꽉찼어요. 몇분뒤에 다시 시도하세요.</summary>
        private const int PRINTER_STATUS_OUT_OF_MEMORY = 0x00200000;
        /// <summary> 페이지가 라인에서 떨어졌어요.</summary>
        private const int PRINTER_STATUS_PAGE_PUNT = 0x00080000;
        /// <summary> 용지가 프린터에 걸렸어요.</summary>
        private const int PRINTER_STATUS_PAPER_JAM = 0x00000008;
        /// <summary> 용지 하나도 없어요</summary>
        private const int PRINTER_STATUS_PAPER_OUT = 0x00000010;
        /// <summary> 용지에 문제가 생겼어요</summary>
        private const int PRINTER_STATUS_PAPER_PROBLEM = 0x00000040;
        /// <summary> 프린터가 일시정지 되어 있어요</summary>
        private const int PRINTER_STATUS_PAUSED = 0x00000001;
        /// <summary> 삭제 대기 중</summary>
        private const int PRINTER_STATUS_PENDING_DELETION = 0x00000004;
        /// <summary> 절전모드 (프린터 모델에 따라 PRINTER_STATUS_OFFLINE 값일 수 있음)</summary>
        private const int PRINTER_STATUS_POWER_SAVE = 0x01000000;
        /// <summary> 프린트 중 </summary>
        private const int PRINTER_STATUS_PRINTING = 0x00000400;
        /// <summary>무언가 진행 중</summary>
        private const int PRINTER_STATUS_PROCESSING = 0x00004000;
        /// <summary> 연결이 끊겼어요</summary>
        private const int PRINTER_STATUS_SERVER_OFFLINE = 0x02000000;
        /// <summary> 서버 상태 알수 없음</summary>
        private const int PRINTER_STATUS_SERVER_UNKNOWN = 0x00800000;
        /// <summary> 잉크 떨어져서 잉크 넣으라는 신호</summary>
        private const int PRINTER_STATUS_TONER_LOW = 0x00020000;
        /// <summary> 프린터 문제가 발생하여 스스로 처리할수 없어요</summary>
        private const int PRINTER_STATUS_USER_INTERVENTION = 0x00100000;
        /// <summary> 인쇄 대기중</summary>
        private const int PRINTER_STATUS_WAITING = 0x00002000;
        /// <summary> 예열 중</summary>
        private const int PRINTER_STATUS_WARMING_UP = 0x00010000;
        #endregion

        #region Variable
        /// <summary> 프린터 </summary>
        private const string PRINTER = "printer";

        /// <summary> PrinterInfo2 </summary>
        private PrinterInfo2 printerInfo;

        /// <summary>
        /// Holds the name of the printer being read. GetPrinterInfo sets it before each worker
        /// starts, and both the worker and the error logs read it.
        /// </summary>
        private string printNM = string.Empty;

        /// <summary> Printer 정보 </summary>
        private StringBuilder printInfoText;

        /// <summary> Printer값을 받아서 초기화한다. </summary>
        private bool resPrint = false;

        /// <summary> classType </summary>
        private Type classType;

        /// <summary> ConnectionInfo Instance </summary>
        private ConnectionInfo connectionInfo = ConnectionInfo.Instance();

        /// <summary> 인쇄도 폼 정보 받아올때 잠기 방지 </summary>
        private readonly object lockThis = new object();
        #endregion

        /// <summary>
        /// 프린트 정보 가져오기
        /// </summary>
        public string GetPrinterInfo()
        {
            classType = typeof(PrinterInfo);
            connectionInfo.quamevelLog.logger.Info("프린트 정보 가져오는 작업을 시작합니다.");
            connectionInfo.LogSystemSend("프린트 정보 가져오는 작업을 시작합니다.");

            // A fresh builder is created on each call, so the returned text covers only this run;
            // worker threads append their sections to it.
            printInfoText = new StringBuilder();

            try
            {
                printInfoText.AppendLine("[Common]");
                printInfoText.AppendLine("LocalComputerName=" + Environment.MachineName);
                printInfoText.AppendLine("LocalIp=" + ResourcesUtil.GetLocalIP());
                printInfoText.AppendLine("System32=" + Environment.SystemDirectory);
                // The drive label is followed by ":\", so a label of C gives SystemDrive=C:\.
                printInfoText.AppendLine("SystemDrive=" + ResourcesUtil.GetSystemDriveLabel() + ":\\");

                // Printers are handled one at a time. The lock keeps another GetPrinterInfo call
                // on the same instance from changing printNM or resPrint while a worker is using
                // them.
                foreach (string strPrinter in PrinterSettings.InstalledPrinters)
                {
                    try
                    {
                        lock (lockThis)
                        {
                            resPrint = false;
                            printNM = strPrinter;

                            // The query runs on its own thread so that a driver that hangs can be
                            // abandoned by the polling loop below.
                            Thread thread = new Thread(new ThreadStart(GetPrintProperty));
                            thread.Start();

                            // Polls every 500 ms for up to 2000 rounds, about 1000 seconds in all.
                            // Once resPrint is set, the worker is aborted and the loop stops. If
                            // the last round passes with no result, the worker is aborted and the
                            // next printer is tried.
                            for (int i = 0; i < 2000; i++)
                            {
                                if (resPrint == false)
                                {
                                    if (i >= 1999)
                                        thread.Abort();

                                    Thread.Sleep(500);
                                }
                                else
                                {
                                    // resPrint is the worker's last assignment, so the worker has
                                    // normally returned by now, and Abort on a finished thread has
                                    // no effect.
                                    thread.Abort();
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Rethrowing leaves the foreach, so one failing printer stops the
                        // remaining ones; the outer catch logs the error with the current printer
                        // name.
                        throw new Exception(e.ToString());
                    }
                }

                connectionInfo.LogSystemSend("프린트 정보 가져오는 작업이 완료되었습니다.");
            }
            catch (ArgumentOutOfRangeException argumentOutOfRangeException)
            {
                connectionInfo.quamevelLog.logger.Error(string.Format("{0} : {1}", printNM, argumentOutOfRangeException.ToString()));
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(string.Format("{0} : {1}", printNM, e.ToString()));
            }

            // The text is returned even after an error and holds whatever sections were written
            // before it.
            return printInfoText.ToString();
        }

        /// <summary>
        /// 현재 PC에 있는 프린터들의 이름을 찾아서 프린터 정보를 넣는다.
        /// </summary>
        private void GetPrintProperty()
        {
            try
            {
                /////////////////////// 파일 정보 시작
                if (!GetPrinterProperty(printNM, ref printerInfo))
                {
                    // A printer whose data cannot be read is left out, and resPrint is still set
                    // so the poller knows the worker is done.
                    resPrint = true;
                    return;
                }

                ////////////////////// 파일 정보 완료

                //////////////////////프린터 상태 시작
                PrinterSettings printerSetting = new PrinterSettings
                {
                    PrinterName = printNM
                };
                ////////////////////// 프린터 상태 완료

                // Status is a set of flags: any one of these, whatever else is set with it, leaves the printer out.
                if ((printerInfo.Status & PRINTER_STATUS_ERROR) != 0 ||
                    (printerInfo.Status & PRINTER_STATUS_NOT_AVAILABLE) != 0 ||
                    (printerInfo.Status & PRINTER_STATUS_OFFLINE) != 0 ||
                    (printerInfo.Status & PRINTER_STATUS_SERVER_OFFLINE) != 0 ||
                    (printerInfo.Status & PRINTER_STATUS_SERVER_UNKNOWN) != 0 ||
                    (printerInfo.Status & PRINTER_STATUS_OUT_OF_MEMORY) != 0 ||
                    (printerInfo.Status & PRINTER_STATUS_POWER_SAVE) != 0 ||  // 절전모드 상태 일때
                    (printerInfo.Status & PRINTER_STATUS_USER_INTERVENTION) != 0 ||
                    printNM.Contains("ezPDF"))
                {
                    // Printers with any listed status flag, and names containing the excluded
                    // substring, add no section at all.
                    resPrint = true;
                    return;
                }

                printInfoText.AppendLine("[" + printNM + "]");

                printInfoText.AppendLine("Port=" + printerInfo.PortName);
                // bool.ToString().ToUpper() writes the flag as TRUE or FALSE.
                printInfoText.AppendLine("Default=" + printerSetting.IsDefaultPrinter.ToString().ToUpper());

                string paperSizeList = "";
                string paperNumber = "";

                foreach (PaperSize paperSize in printerSetting.PaperSizes)
                {
                    // Sizes whose Kind is not a defined PaperKind value are skipped, so they
                    // appear in neither the Paper list nor the PaperNumber list.
                    if (Enum.IsDefined(paperSize.Kind.GetType(), paperSize.Kind))
                    {
                        // Width and Height are in hundredths of an inch. Multiplying by 2.54 gives
                        // tenths of a millimetre, which is rounded up, divided by 10 and rounded
                        // to whole millimetres. For A4 at 827 x 1169: 2100.58 becomes 2101, then
                        // 210.1, then 210, and 2969.26 becomes 2970, then 297, so the entry is
                        // A4;210;297.
                        paperSizeList += string.Format(",,,{0};{1};{2}",
                            paperSize.PaperName, Math.Round((Math.Ceiling((paperSize.Width * 2.54)) / 10), 0), Math.Round(Math.Ceiling((paperSize.Height * 2.54)) / 10, 0));

                        // RawKind values are appended in the same order as the Paper entries, so
                        // the two lists line up by position.
                        paperNumber = paperNumber + "," + paperSize.RawKind.ToString();
                    }
                }

                // Each entry begins with its separator (",,," for Paper, "," for PaperNumber), dropped before the first one;
                // with no entry both lines stay empty.
                paperSizeList = paperSizeList.Length > 0 ? paperSizeList.Substring(3) : paperSizeList;
                printInfoText.AppendLine("Paper=" + paperSizeList);

                paperNumber = paperNumber.Length > 0 ? paperNumber.Substring(1) : paperNumber;
                printInfoText.AppendLine("PaperNumber=" + paperNumber);

                // This is set only after every append, so the poller's abort cannot cut a section
                // short.
                resPrint = true;
            }
            catch (Exception e)
            {
                // Errors are logged and still mark the worker done, so the poller moves on at its
                // next check instead of waiting out the full timeout.
                connectionInfo.quamevelLog.logger.Error(string.Format("{0} : {1}", printNM, e.ToString()));
                resPrint = true;
            }
        }

        /// <summary>
        /// PrinterName 값을 넣어서 printerinfo2 값을 불러옴
        /// </summary>
        /// <param name="printerUncName"> PrinterName </param>
        /// <param name="refPrinterInfo2"> 출력된 Printer 정보 </param>
        /// <returns> 성공여부 </returns>
        private bool GetPrinterProperty(string printerUncName, ref PrinterInfo2 refPrinterInfo2)
        {
            // Uses a two-call pattern. The first GetPrinter call, with no buffer, only reports the
            // needed size in pcbNeeded; the second fills a buffer of that size.
            IntPtr printerHandle = new IntPtr();
            PrinterDefaults printerDefaults = new PrinterDefaults();

            bool result = false;

            try
            {
                if (!OpenPrinter(printerUncName, out printerHandle, ref printerDefaults))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                int pcbNeeded = 0;
                // The return value is not checked here; the size query is judged by the last error
                // code instead.
                GetPrinter(printerHandle, 2, IntPtr.Zero, 0, ref pcbNeeded);

                // The data is read only when the size query fails with 0x7A and reports a positive
                // size. Any other outcome, including a size query that succeeds, returns false.
                if (Marshal.GetLastWin32Error() == 0x7A)
                {
                    if (pcbNeeded > 0)
                    {
                        // The unmanaged buffer holds the record and the strings it points to, so
                        // it must stay allocated until PtrToStructure has copied them into managed
                        // strings.
                        IntPtr pAddr = Marshal.AllocHGlobal(pcbNeeded);

                        GetPrinter(printerHandle, 2, pAddr, pcbNeeded, ref pcbNeeded);
                        refPrinterInfo2 = (PrinterInfo2)Marshal.PtrToStructure(pAddr, typeof(PrinterInfo2));

                        Marshal.FreeHGlobal(pAddr);

                        result = true;
                    }
                    else
                    {
                        result = false;
                    }
                }
            }
            catch (Exception e)
            {
                connectionInfo.quamevelLog.logger.Error(string.Format("{0} : {1}", printerUncName, e.ToString()));
                result = false;
            }
            finally
            {
                // This runs even when OpenPrinter failed, in which case the handle is still zero.
                ClosePrinter(printerHandle);
            }

            return result;
        }
    }
}
