/*
 * Decrypts a Base64 AES-CBC string with PKCS7 padding, using a key and IV held as text, and
 * returns the UTF-8 plaintext. Until both are set, and on any failure, the result is an empty
 * string, so a caller cannot tell a failure from an empty plaintext.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace IxdeNia.Helpers.Context
{
    /// <summary>
    /// 服务器下发密钥的解密（AES-CBC, PKCS7, Base64）。密钥由宿主通过 TSChinesePurchaseInitHelper.SetPayKey 提供；
    /// 未提供或解密失败时返回空字符串。
    /// </summary>
    public static class AesHelper
    {
        /// <summary>
        /// Used as raw UTF-8 bytes, so its byte length must be 16, 24 or 32; any other length
        /// throws inside Decrypt and yields an empty string.
        /// </summary>
        internal static string Key { get; set; }

        /// <summary>
        /// Its UTF-8 form must be 16 bytes, the AES block size.
        /// </summary>
        internal static string IV { get; set; }

        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(Key) || string.IsNullOrEmpty(IV))
            {
                return string.Empty;
            }
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(Key);
                    aes.IV = Encoding.UTF8.GetBytes(IV);
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    // Malformed Base64 throws a FormatException here, which the catch turns into
                    // an empty string.
                    byte[] input = Convert.FromBase64String(value);
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        // A wrong key, IV or padding throws a CryptographicException, also caught.
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
                    }
                }
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("AesHelper Decrypt:", ex);
                return string.Empty;
            }
        }
    }
}
