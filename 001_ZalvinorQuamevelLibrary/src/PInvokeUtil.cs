using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// Win32 API 선언 모음 (kernel32, user32). Windows 가 아닌 OS 에서는 호출 시 DllNotFoundException 이 발생한다.
    /// </summary>
    public class PInvokeUtil
    {
        /// <summary>
        /// GetWindowLong 의 확장 스타일 인덱스
        /// </summary>
        public const int GWL_EXSTYLE = -20;

        /// <summary>
        /// 마지막 입력 시각 정보
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("user32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);

        [DllImport("user32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
    }
}
