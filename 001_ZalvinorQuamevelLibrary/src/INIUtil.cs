using System;

using System.Text;
using System.Security;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// INI 파일을 제어하기 위한 유틸 Class
    /// </summary>
    public class INIUtil
    {
        /// <summary>
        /// INI 파일에서 섹션과 키에 해당하는 값을 가져온다.
        /// </summary>
        /// <param name="section">IniFile 의 섹션명</param>
        /// <param name="key">섹션명에 해당하는 키</param>
        /// <param name="iniPath">IniFile 의 위치</param>
        /// <returns>검색된 값을 리턴합니다.</returns>
        public static String GetiniValue(String section, String key, String iniPath)
        {
            try
            {
                // At most 1023 characters plus the terminator are returned, and longer values are
                // cut off.
                StringBuilder temp = new StringBuilder(1024);
                // A missing file, section or key yields the "" default, never null.
                PInvokeUtil.GetPrivateProfileString(section, key, "", temp, 1024, iniPath);

                return temp.ToString();
            }
            catch (Exception ex)
            {
                // The original exception type is lost, and callers see only System.Exception
                // carrying its full text.
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// INI 파일에서 섹션과 키에 해당하는 값을 설정한다. 
        /// </summary>
        /// <param name="iniPath">Ini 파일의 위치</param>
        /// <param name="section">Ini 파일의 Section</param>
        /// <param name="key">Ini 파일의 Key</param>
        /// <param name="value">Ini 파일의 설정값</param>
        public static void SetiniValue(String iniPath, String section, String key, String value)
        {
            try
            {
                // The argument order differs from GetiniValue, with the path first here. A missing
                // file or section is created by the API, and a null value removes the key.
                PInvokeUtil.WritePrivateProfileString(section, key, value, iniPath);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
    }
}
