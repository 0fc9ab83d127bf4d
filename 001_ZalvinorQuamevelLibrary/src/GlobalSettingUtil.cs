/*
 * Language helpers. One sets the calling thread's UI culture; another reads a per-server language
 * name from the current user's registry and stores the thread's culture there when none is set.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace Zalvinor.Quamevel.Library
{
    public class GlobalSettingUtil
    {
        public static void SetLocalizable(string cultureInfo)
        {
            // Only the current thread is affected. An unknown culture name makes the CultureInfo
            // constructor throw.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureInfo);
        }

        public static void GlobalTypeWrite(string serverDomain)
        {
        }

        /// <summary>
        /// 언어값 가져오기
        ///1. 서버별 사용자 언어 설정 값
        ///2. 설정 값이 없으면 현재 스레드의 언어값 (설정 값으로 저장)
        /// </summary>
        /// <returns></returns>
        public static string GetGlobalType(string serverDomain)
        {
            string culture = RegistryUtil.RegistryRead(RegistryBasicKey.CURRENT_USER, string.Format(@"Software\melralia\dcloud\{0}", serverDomain), "globalType");
            // "NULL" and the empty string both count as unset. The fallback culture is written
            // back so that later calls return the same name.
            if (culture == "NULL" || culture == "")
            {
                culture = Thread.CurrentThread.CurrentCulture.Name;
                RegistryUtil.RegistryWrite(RegistryBasicKey.CURRENT_USER, string.Format(@"Software\melralia\dcloud\{0}", serverDomain), "globalType", culture, Microsoft.Win32.RegistryValueKind.String);
            }
            return culture;
        }
    }
}
