using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalvinor.Quamevel.Library
{
    /// <summary>
    /// 서버가 세션 랜덤키로 암호화한 값의 복호화 (AES-256-CBC, 키 = SHA-256(랜덤키), IV = MD5(랜덤키))
    /// </summary>
    public static class SecurityUtil
    {
        public static string DecryptAes(string value, string key)
        {
            // value must be Base64. A wrong key usually surfaces as a CryptographicException from
            // the padding check.
            byte[] cipher = Convert.FromBase64String(value);
            using (Aes aes = Aes.Create())
            {
                // SHA-256 gives 32 bytes for an AES-256 key, and MD5 gives 16 bytes, the AES block
                // size, for the IV. The same random key always yields the same key and IV.
                aes.Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.IV = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(key));
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
        }
    }
}
