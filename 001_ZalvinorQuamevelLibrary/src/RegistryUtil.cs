using Microsoft.Win32;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 레지스트리 루트 키
    /// </summary>
    public enum RegistryBasicKey
    {
        CURRENT_USER,
        HKLM
    }

    /// <summary>
    /// 레지스트리 읽기/쓰기 Util Class
    /// </summary>
    public class RegistryUtil
    {
        private static RegistryKey GetRoot(RegistryBasicKey root)
        {
            return root == RegistryBasicKey.HKLM ? Registry.LocalMachine : Registry.CurrentUser;
        }

        /// <summary>
        /// 레지스트리 값 읽기
        /// </summary>
        /// <returns>값 문자열. 키나 값이 없으면 "NULL"</returns>
        public static string RegistryRead(RegistryBasicKey root, string subKey, string valueName)
        {
            using (RegistryKey key = GetRoot(root).OpenSubKey(subKey))
            {
                object value = key?.GetValue(valueName);
                return value == null ? "NULL" : value.ToString();
            }
        }

        /// <summary>
        /// 레지스트리 값 쓰기 (키가 없으면 만든다)
        /// </summary>
        public static void RegistryWrite(RegistryBasicKey root, string subKey, string valueName, object value, RegistryValueKind kind)
        {
            using (RegistryKey key = GetRoot(root).CreateSubKey(subKey))
            {
                key.SetValue(valueName, value, kind);
            }
        }
    }
}
