// Stand-in for CAPICOM's EncryptedData (Windows COM): AES-256-CBC with a key derived from the secret
// (PBKDF2, SHA-1, 1000 rounds, salt and IV random and prepended to the cipher text), Base64 out with
// line breaks as CAPICOM writes it. Only the members 006 calls.
using System;
using System.Security.Cryptography;
using System.Text;

namespace CAPICOM
{
    public enum CAPICOM_ENCRYPTION_ALGORITHM
    {
        CAPICOM_ENCRYPTION_ALGORITHM_RC2 = 0,
        CAPICOM_ENCRYPTION_ALGORITHM_RC4 = 1,
        CAPICOM_ENCRYPTION_ALGORITHM_DES = 2,
        CAPICOM_ENCRYPTION_ALGORITHM_3DES = 3,
        CAPICOM_ENCRYPTION_ALGORITHM_AES = 4,
    }

    public enum CAPICOM_SECRET_TYPE
    {
        CAPICOM_SECRET_PASSWORD = 0,
    }

    public enum CAPICOM_ENCODING_TYPE
    {
        CAPICOM_ENCODE_BASE64 = 0,
        CAPICOM_ENCODE_BINARY = 1,
    }

    public class Algorithm
    {
        public CAPICOM_ENCRYPTION_ALGORITHM Name { get; set; } = CAPICOM_ENCRYPTION_ALGORITHM.CAPICOM_ENCRYPTION_ALGORITHM_RC2;
    }

    public class EncryptedData
    {
        private string secret;

        public Algorithm Algorithm { get; } = new Algorithm();

        public string Content { get; set; }

        public void SetSecret(string newVal, CAPICOM_SECRET_TYPE secretType = CAPICOM_SECRET_TYPE.CAPICOM_SECRET_PASSWORD)
        {
            secret = newVal;
        }

        public string Encrypt(CAPICOM_ENCODING_TYPE encodingType = CAPICOM_ENCODING_TYPE.CAPICOM_ENCODE_BASE64)
        {
            // Only AES works here, while CAPICOM also encrypts with RC2, RC4, DES and 3DES.
            if (Algorithm.Name != CAPICOM_ENCRYPTION_ALGORITHM.CAPICOM_ENCRYPTION_ALGORITHM_AES)
                throw new NotSupportedException("only AES is available");
            if (secret == null)
                throw new InvalidOperationException("secret not set");

            byte[] salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            using (Aes aes = Aes.Create())
            {
                aes.Key = new Rfc2898DeriveBytes(secret, salt, 1000).GetBytes(32);
                aes.GenerateIV();
                byte[] plain = Encoding.Unicode.GetBytes(Content ?? string.Empty);
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor()) cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                byte[] blob = new byte[salt.Length + aes.IV.Length + cipher.Length];
                salt.CopyTo(blob, 0);
                aes.IV.CopyTo(blob, salt.Length);
                cipher.CopyTo(blob, salt.Length + aes.IV.Length);
                // The output is always Base64 because encodingType is ignored; CAPICOM gives
                // binary output for CAPICOM_ENCODE_BINARY.
                return Convert.ToBase64String(blob, Base64FormattingOptions.InsertLineBreaks) + "\r\n";
            }
        }
    }
}
