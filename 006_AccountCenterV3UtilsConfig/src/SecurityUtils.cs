/*
 * Encrypts strings with AES and checks password strength. Encrypt/Decrypt and
 * EncryptConfig/DecryptConfig share EncryptWithKey and DecryptWithKey and differ only in the key,
 * so text encrypted by one pair cannot be read by the other. The cache decrypt swallows failures
 * and returns its input, while the config decrypt lets them propagate. ValidatePasswordStrength is
 * the null test of GetPasswordValidationFailureReason.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace AccountCenterV3.Utils
{
    /// <summary>
    /// 加密与密码强度工具：本地缓存（Token、记住的密码）和配置文件各用一把 AES 密钥，
    /// 密文为 Base64(随机 IV + AES-CBC 密文)。
    /// </summary>
    public static class SecurityUtils
    {
        private const int MinPasswordLength = 8;
        private const int MaxPasswordLength = 100;

        /// <summary>
        /// SHA-256 yields 32 bytes, so both are AES-256 keys; derived from fixed strings at type
        /// initialisation, they are the same in every process, so stored values decrypt after a
        /// restart.
        /// </summary>
        private static readonly byte[] CacheKey = DeriveKey("AccountCenterV3.LocalCache");
        private static readonly byte[] ConfigKey = DeriveKey("AccountCenterV3.ConfigFile");

        /// <summary>
        /// 加密本地缓存内容
        /// </summary>
        public static string Encrypt(string plainText)
        {
            return EncryptWithKey(plainText, CacheKey);
        }

        /// <summary>
        /// 解密本地缓存内容；失败时原样返回输入
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            try
            {
                return DecryptWithKey(cipherText, CacheKey);
            }
            catch (Exception)
            {
                // Any failure, including text that is not Base64 or is too short, returns the
                // input unchanged, so a value stored as plain text still reads back.
                return cipherText;
            }
        }

        /// <summary>
        /// 加密配置文件内容
        /// </summary>
        public static string EncryptConfig(string plainText)
        {
            return EncryptWithKey(plainText, ConfigKey);
        }

        /// <summary>
        /// 解密配置文件内容；内容无法解密时抛出异常
        /// </summary>
        public static string DecryptConfig(string cipherText)
        {
            return DecryptWithKey(cipherText, ConfigKey);
        }

        /// <summary>
        /// 密码强度：8-100 个字符，数字、字母、符号至少包含两种
        /// </summary>
        public static bool ValidatePasswordStrength(string password)
        {
            return GetPasswordValidationFailureReason(password) == null;
        }

        /// <summary>
        /// 返回密码不符合强度规则的原因；符合时返回 null
        /// </summary>
        public static string GetPasswordValidationFailureReason(string password)
        {
            if (string.IsNullOrEmpty(password))
                return "Password is empty";
            if (password.Length < MinPasswordLength)
                return $"Password is shorter than {MinPasswordLength} characters";
            if (password.Length > MaxPasswordLength)
                return $"Password is longer than {MaxPasswordLength} characters";

            // Each kind counts once: "abcdefgh" scores 1 and fails, "abcd1234" scores 2 and
            // passes. Whitespace counts toward length but toward no kind, and IsDigit and IsLetter
            // also accept non-Latin digits and letters.
            int kinds = (password.Any(char.IsDigit) ? 1 : 0)
                + (password.Any(char.IsLetter) ? 1 : 0)
                + (password.Any(c => !char.IsLetterOrDigit(c) && !char.IsWhiteSpace(c)) ? 1 : 0);
            if (kinds < 2)
                return "Password must combine at least 2 of numbers, letters, symbols";

            return null;
        }

        private static byte[] DeriveKey(string purpose)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(purpose));
            }
        }

        private static string EncryptWithKey(string plainText, byte[] key)
        {
            if (plainText == null)
                return null;

            using (var aes = Aes.Create())
            {
                aes.Key = key;
                // A fresh random IV per call makes the same text encrypt differently each time; it
                // goes ahead of the cipher text so DecryptWithKey can recover it.
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plainBytes = Encoding.UTF8.GetBytes(plainText);
                    // Aes.Create defaults to CBC with PKCS7 padding, so the output is whole
                    // 16-byte blocks: 5 bytes of text give 16, 32 with the IV, 44 Base64
                    // characters.
                    var cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipherBytes).ToArray());
                }
            }
        }

        private static string DecryptWithKey(string cipherText, byte[] key)
        {
            if (cipherText == null)
                return null;

            var data = Convert.FromBase64String(cipherText.Trim());
            using (var aes = Aes.Create())
            {
                // BlockSize is 128 bits, so the first 16 bytes are the IV; data of 16 bytes or
                // fewer holds no cipher block and is refused.
                var iv = new byte[aes.BlockSize / 8];
                if (data.Length <= iv.Length)
                    throw new CryptographicException("Cipher text is too short.");

                Array.Copy(data, iv, iv.Length);
                aes.Key = key;
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var plainBytes = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }
    }
}
