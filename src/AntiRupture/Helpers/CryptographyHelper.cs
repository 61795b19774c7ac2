using System;
using System.Security.Cryptography;
using System.Text;

namespace AntiRupture
{
    /// <summary>
    /// Criptografia AES dos valores guardados pelo app (texto em Base64).
    /// </summary>
    public static class CryptographyHelper
    {
        private const int IV_SIZE = 16;

        /// <summary>
        /// Encrypts the text with AES (the key is the SHA-256 of the key text; a random IV goes in front of the cipher text).
        /// </summary>
        /// <param name="text">Text to be encrypted.</param>
        /// <param name="key">Key text.</param>
        /// <returns>IV + cipher text, in Base64.</returns>
        public static string Encrypt(string text, string key)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(text);

            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.GenerateIV();

                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

                    byte[] result = new byte[aes.IV.Length + cipherBytes.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipherBytes, 0, result, aes.IV.Length, cipherBytes.Length);

                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// Decrypts a text made by Encrypt. The Base64 text may hold whitespace and line breaks.
        /// </summary>
        /// <param name="base64">IV + cipher text, in Base64.</param>
        /// <param name="key">Key text.</param>
        /// <returns>The plain text.</returns>
        public static string Decrypt(string base64, string key)
        {
            //Convert ignora espaços e quebras de linha (Base64 do Android).
            byte[] data = Convert.FromBase64String(base64);

            byte[] iv = new byte[IV_SIZE];
            Buffer.BlockCopy(data, 0, iv, 0, IV_SIZE);

            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.IV = iv;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plainBytes = decryptor.TransformFinalBlock(data, IV_SIZE, data.Length - IV_SIZE);

                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }

        private static byte[] DeriveKey(string key)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.UTF8.GetBytes(key ?? String.Empty));
            }
        }
    }
}
