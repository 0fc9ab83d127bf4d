using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 원격 데스크톱 클라이언트(mstscax.dll) 버전.
    /// 화면마다 다른 이름을 쓰므로 같은 ActiveX 컨트롤을 쓰는 이름은 같은 값이다.
    /// </summary>
    public enum RDP_PROTOCOL
    {
        RDP_61,
        RDP_70,
        RDP_71,
        RDP_80,
        RDP_81,
        RDP_10,
        RDP_7 = RDP_71,
        RDP_8 = RDP_80,
        RDP6_0 = RDP_71,
        RDP7_0 = RDP_80,
        RDP8_0 = RDP_81
    }

    /// <summary>
    /// 로컬 PC 정보(드라이브, IP/MAC, OS, RDP 버전)를 가져오는 Util Class
    /// </summary>
    public class ResourcesUtil
    {
        /// <summary>
        /// 시스템 드라이브 문자 (콜론 없이, 예: "C").
        /// Program Files 폴더의 드라이브이며, 그 경로가 없는 OS(Mono/Linux)에서는 Windows 기본 시스템 드라이브 "C".
        /// </summary>
        public static string GetSystemDriveLabel()
        {
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (programFiles.Length > 1 && programFiles[1] == ':')
            {
                return programFiles.Substring(0, 1);
            }
            return "C";
        }

        /// <summary>
        /// 로컬 IP(IPv4)와 MAC 주소. 사용 중인 첫 번째 네트워크 어댑터 기준이며, 없으면 빈 문자열.
        /// </summary>
        public static void GetLocalIPMac(ref string ip, ref string mac)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ip = address.Address.ToString();
                        mac = BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes());
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// 로컬 IP
        /// </summary>
        public static string GetLocalIP()
        {
            string ip = string.Empty;
            string mac = string.Empty;
            GetLocalIPMac(ref ip, ref mac);
            return ip;
        }

        /// <summary>
        /// 로컬 MAC 주소 (예: 00-15-5D-01-02-03)
        /// </summary>
        public static string GetLocalMac()
        {
            string ip = string.Empty;
            string mac = string.Empty;
            GetLocalIPMac(ref ip, ref mac);
            return mac;
        }

        /// <summary>
        /// OS 정보 (예: Microsoft Windows NT 10.0.19045.0 64bit)
        /// </summary>
        public static string GetOSInfo()
        {
            return string.Format("{0} {1}", Environment.OSVersion.VersionString, Environment.Is64BitOperatingSystem ? "64bit" : "32bit");
        }

        /// <summary>
        /// 설치된 원격 데스크톱 클라이언트(System32\mstscax.dll)의 파일 버전으로 RDP 버전을 판별한다.
        /// 파일이 없으면 가장 낮은 버전(RDP_61).
        /// </summary>
        public static RDP_PROTOCOL MSTSC_VersionCheck()
        {
            string mstscax = Path.Combine(Environment.SystemDirectory, "mstscax.dll");
            if (Environment.SystemDirectory == "" || File.Exists(mstscax) == false)
            {
                return RDP_PROTOCOL.RDP_61;
            }

            FileVersionInfo version = FileVersionInfo.GetVersionInfo(mstscax);
            if (version.FileMajorPart >= 10)
                return RDP_PROTOCOL.RDP_10;
            if (version.FileMajorPart == 6 && version.FileMinorPart == 3)
                return RDP_PROTOCOL.RDP_81;
            if (version.FileMajorPart == 6 && version.FileMinorPart == 2)
                return RDP_PROTOCOL.RDP_80;
            if (version.FileMajorPart == 6 && version.FileMinorPart == 1)
                return version.FileBuildPart > 7600 ? RDP_PROTOCOL.RDP_71 : RDP_PROTOCOL.RDP_70;
            return RDP_PROTOCOL.RDP_61;
        }
    }
}
