using System;
using System.Security.Cryptography;
using System.Text;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 加密解密辅助类。文本一律按UTF-8编码，哈希结果为小写十六进制。
    /// </summary>
    public static class EncryptHelper
    {
        #region MD5

        /// <summary>
        /// 32位MD5
        /// </summary>
        public static string MD5By32(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        /// <summary>
        /// 16位MD5：32位结果的第9到第24位
        /// </summary>
        public static string MD5By16(string text)
        {
            // These are characters 9 to 24 of the 32-digit hex string, i.e. the middle 8 bytes of
            // the hash.
            return MD5By32(text).Substring(8, 16);
        }

        /// <summary>
        /// HMAC-MD5签名，32位
        /// </summary>
        public static string HMAC32(string text, string secret)
        {
            // A null secret is used as an empty key.
            using (HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(secret ?? string.Empty)))
            {
                return ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
            }
        }

        #endregion

        #region AES

        /// <summary>
        /// AES加密，结果为Base64。密钥按UTF-8取字节，补0或截断到16、24或32字节；向量补0或截断到16字节。
        /// </summary>
        /// <param name="text">明文</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">向量</param>
        /// <param name="mode">加密模式，默认CBC</param>
        public static string EncryptAES(string text, string key, string iv, CipherMode mode = CipherMode.CBC)
        {
            // Empty text returns empty instead of encrypting to a padding-only block.
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            using (Aes aes = CreateAes(key, iv, mode))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// AES解密，密文为 EncryptAES 的Base64结果
        /// </summary>
        public static string DecryptAES(string text, string key, string iv, CipherMode mode = CipherMode.CBC)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            using (Aes aes = CreateAes(key, iv, mode))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                // Malformed Base64 throws FormatException here.
                byte[] data = Convert.FromBase64String(text);
                // Decryption needs the same key, iv and mode. A mismatch usually fails the PKCS7
                // padding check with a CryptographicException.
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes CreateAes(string key, string iv, CipherMode mode)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key ?? string.Empty);
            // Size counts UTF-8 bytes, not characters: 6 Chinese characters are 18 bytes and give
            // a 24-byte key. Beyond 32 bytes, only the first 32 count.
            int keySize = keyBytes.Length <= 16 ? 16 : (keyBytes.Length <= 24 ? 24 : 32);

            Aes aes = Aes.Create();
            aes.Mode = mode;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = FitBytes(keyBytes, keySize);
            // In ECB mode the IV is set but not used.
            aes.IV = FitBytes(Encoding.UTF8.GetBytes(iv ?? string.Empty), 16);
            return aes;
        }

        private static byte[] FitBytes(byte[] source, int length)
        {
            // Short input is zero-filled and long input truncated, e.g. a 5-byte key becomes 16
            // bytes ending in 11 zeros.
            byte[] result = new byte[length];
            Array.Copy(source, result, Math.Min(source.Length, length));
            return result;
        }

        #endregion

        #region DES

        /// <summary>
        /// DES加密，结果为十六进制（同 DESEncrypt.Encrypt）
        /// </summary>
        public static string EncodeDES(string text, string key)
        {
            return Raldalin.DESEncrypt.DESEncrypt.Encrypt(text, key);
        }

        /// <summary>
        /// DES解密（同 DESEncrypt.Decrypt）
        /// </summary>
        public static string DecodeDES(string text, string key)
        {
            return Raldalin.DESEncrypt.DESEncrypt.Decrypt(text, key);
        }

        #endregion

        #region Base64

        /// <summary>
        /// Base64编码
        /// </summary>
        public static string EncodeBase64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
        }

        /// <summary>
        /// Base64解码
        /// </summary>
        public static string DecodeBase64(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }

        #endregion

        private static string ToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // "x2" gives two lowercase digits per byte, so a 16-byte MD5 becomes 32
                // characters.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
