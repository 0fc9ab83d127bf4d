using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DSDM.Class
{
    /// <summary>
    /// Decrypt: the request's credential fields (AES-256-ECB, the scraping key that 008 also uses).
    /// Encrypt_Agent: the local agent's payload, which 008 opens with AES_decrypt (AES-256-CBC, zero IV).
    /// </summary>
    public static class AESCihper
    {
        private static readonly byte[] ScrapingKey = Encoding.UTF8.GetBytes("AES_SCRAPPING_KEY_PLACEHOLDER_32");
        private static readonly byte[] AgentKey = Encoding.UTF8.GetBytes("AES_DEFAULT_KEY_PLACEHOLDER_0032");

        /// <summary>
        /// Text that is not such a cipher (empty, or plain) is returned as it is.
        /// </summary>
        public static string Decrypt(string input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            try
            {
                return Encoding.UTF8.GetString(Transform(CipherMode.ECB, ScrapingKey, false, Convert.FromBase64String(input)));
            }
            catch
            {
                return input;
            }
        }

        public static string Encrypt_Agent(string input)
        {
            return Convert.ToBase64String(Transform(CipherMode.CBC, AgentKey, true, Encoding.UTF8.GetBytes(input)));
        }

        private static byte[] Transform(CipherMode mode, byte[] key, bool encrypt, byte[] data)
        {
            using (RijndaelManaged aes = new RijndaelManaged())
            {
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = mode;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = new byte[16];

                using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                    }
                    return ms.ToArray();
                }
            }
        }
    }
}
