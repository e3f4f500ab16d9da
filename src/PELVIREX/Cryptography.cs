using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PELVIREX
{
    /// <summary>
    /// Encryption of the texts the app stores (the settings password): AES with the app's key, the
    /// result as Base64.
    /// </summary>
    public static class Cryptography
    {
        private static readonly byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes("PELVIREX.Settings.Key"));
        private static readonly byte[] iv = MD5.HashData(Encoding.UTF8.GetBytes("PELVIREX.Settings.IV"));

        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(cipher);
            }
        }

        /// <summary>
        /// The text Encrypt was given; a text that is not an encrypted one is given back as it is.
        /// </summary>
        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;
                    byte[] cipher = Convert.FromBase64String(text);
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (FormatException)
            {
                return text;
            }
            catch (CryptographicException)
            {
                return text;
            }
        }
    }
}
