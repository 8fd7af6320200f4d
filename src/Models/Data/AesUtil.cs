/*
 * Encrypts and decrypts strings with AES, returning the ciphertext as Base64. Both directions
 * build the cipher the same way, so a value decrypts only with the same key and iv strings. Any
 * exception is logged and returns an empty string instead of being thrown.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RalmeRo.Models.Data
{
    /// <summary>
    /// AES 加解密（记忆密码用）；iv 为空时由 key 导出
    /// </summary>
    internal class AesUtil
    {
        private static Aes buildAes(string key, string iv)
        {
            Aes aes = Aes.Create();
            // SHA-256 always yields 32 bytes, so any key string becomes an AES-256 key.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            // MD5 yields 16 bytes, matching the AES block size. When iv is null or empty, the key
            // text is hashed instead.
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(string.IsNullOrEmpty(iv) ? key : iv));
            return aes;
        }

        public static string Encrypt(string text, string key, string iv)
        {
            try
            {
                using Aes aes = buildAes(key, iv);
                byte[] data = Encoding.UTF8.GetBytes(text);
                // Aes.Create defaults to CBC mode with PKCS7 padding, and the encrypted bytes are
                // returned as Base64.
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "AesUtil.Encrypt error!");
                return string.Empty;
            }
        }

        public static string Decrypt(string text, string key, string iv)
        {
            try
            {
                using Aes aes = buildAes(key, iv);
                // Input that is not valid Base64 throws here. The error is caught, logged and
                // turned into an empty string.
                byte[] data = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
            }
            catch (Exception ex)
            {
                QiLog.error(ex, "AesUtil.Decrypt error!");
                return string.Empty;
            }
        }
    }
}
