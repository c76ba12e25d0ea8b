/*
 * Encrypts and decrypts strings with AES using key and IV text from the caller. Both public
 * methods build a configured Aes through Create, run one TransformFinalBlock, and convert through
 * UTF-8 and Base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Nature.Common.Security
{
    /// <summary>
    /// AES（CBC，PKCS7）加解密，密文为 Base64。key 与 iv 取 UTF-8 字节：
    /// key 补零或截断到 16/24/32 字节，iv 补零或截断到 16 字节。
    /// </summary>
    public class AESHelper
    {
        public static string AESEncrypt(string plainText, string key, string iv)
        {
            using (Aes aes = Create(key, iv))
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string AESDecrypt(string cipherText, string key, string iv)
        {
            using (Aes aes = Create(key, iv))
            using (ICryptoTransform transform = aes.CreateDecryptor())
            {
                // Text that is not valid Base64 throws FormatException here, before any decryption
                // is attempted.
                byte[] data = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(transform.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes Create(string key, string iv)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // The key size follows the UTF-8 byte length. For example, 10 bytes are padded to 16,
            // 20 bytes are padded to 24, and 40 bytes are cut to 32.
            aes.Key = Fit(keyBytes, keyBytes.Length <= 16 ? 16 : keyBytes.Length <= 24 ? 24 : 32);
            aes.IV = Fit(Encoding.UTF8.GetBytes(iv), 16);
            return aes;
        }

        private static byte[] Fit(byte[] bytes, int length)
        {
            byte[] result = new byte[length];
            Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            return result;
        }
    }
}
