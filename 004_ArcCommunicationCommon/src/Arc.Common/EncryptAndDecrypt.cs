using System;
using System.Security.Cryptography;
using System.Text;

namespace Arc.Common.Util
{
    /// <summary>
    /// Encrypts the sensor passwords stored in a template (AES, a random IV in front of the cipher
    /// text, Base64) and hashes user passwords. The key is this program's own, so passwords stored
    /// by another build cannot be read.
    /// </summary>
    public static class EncryptAndDecrypt
    {
        private static readonly byte[] AesKey =
            SHA256.HashData(Encoding.UTF8.GetBytes("ArcAir stored sensor passwords"));

        private const int HashIterations = 100000;

        /// <summary>
        /// An empty or missing value stays as it is.
        /// </summary>
        public static string EncryptAes(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return plainText;
            }

            using (var aes = Aes.Create())
            {
                aes.Key = AesKey;
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// An empty or missing value stays as it is.
        /// </summary>
        public static string DecryptAes(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            byte[] data = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            {
                aes.Key = AesKey;
                int ivLength = aes.BlockSize / 8;
                byte[] plain = aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength));
                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>
        /// PBKDF2 (SHA-256) of the password with the salt, Base64.
        /// </summary>
        public static string HashPassword(string pwd, string salt)
        {
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(pwd ?? string.Empty),
                Encoding.UTF8.GetBytes(salt ?? string.Empty), HashIterations, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(hash);
        }
    }
}
