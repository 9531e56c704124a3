using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    public class YHHDBDeryptHelper
    {
        /// <summary>
        /// 数据库连接信息解密方法
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public YHHDBInfoResult HHComDecrypt(string str)
        {
            //先aes解密，再转换为实体
            var s = AesDecrypt(str);
             return s.ParseFormJson<YHHDBInfoResult>();
        }

        protected string HHComDecrypt(string Source, byte[] iv, byte[] key)
        {
            //先base64转换，再des解密
            byte[] bytesource = Convert.FromBase64String(Source);
            // The parameter named iv is used as the key and key as the IV, so callers must pass
            // them in that order. DES needs 8-byte arrays.
            DESCryptoServiceProvider dp = new DESCryptoServiceProvider();
            dp.Key = iv;
            dp.IV = key;

            MemoryStream ms = new MemoryStream(bytesource, 0, bytesource.Length);
            ICryptoTransform ct = dp.CreateDecryptor();

            return new StreamReader(new CryptoStream(ms, ct, CryptoStreamMode.Read), Encoding.UTF8).ReadToEnd();
        }

        private static string strkey = "YOUR_AES_KEY_PLACEHOLDER_32CHARS";
        private static string strIv = "YOUR_AES_IV_HERE";

        /// <summary>
        /// AES 解密
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string AesDecrypt(string value)
        {
            // Short keys are padded on the right with the character '0' up to 16 characters.
            char padding = '0';
            return AesDecrypt(value, strkey, strIv, Encoding.UTF8, padding);
        }

        /// <summary>
        /// AES 解密
        /// </summary>
        /// <param name="value"></param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <param name="encoding"></param>
        /// <param name="padding"></param>
        /// <returns></returns>
        public string AesDecrypt(string value, string key, string iv, Encoding encoding, char padding, CipherMode cipherMode = CipherMode.CBC)
        {
            // A blank input or key returns an empty string instead of throwing; bad Base64 or bad
            // padding still throws.
            if (string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(key))
            {
                return string.Empty;
            }
            RijndaelManaged rijndaelManaged = CreateRijndaelManaged(key, iv, encoding, padding, cipherMode);
            using (var transform = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV))
            {
                return GetDecryptResult(value, encoding, transform);
            }
        }
        private static string GetDecryptResult(string value, Encoding encoding, ICryptoTransform transform)
        {
            var decrypted = Convert.FromBase64String(value);
            var source = transform.TransformFinalBlock(decrypted, 0, decrypted.Length);
            return encoding.GetString(source);
        }
        /// <summary>
        /// 创建AES加解密的实例
        /// </summary>
        /// <param name="key"></param>
        /// <param name="ivstr"></param>
        /// <param name="encoding"></param>
        /// <param name="padding"></param>
        /// <param name="cipherMode"></param>
        /// <returns></returns>
        private static RijndaelManaged CreateRijndaelManaged(string key, string ivstr, Encoding encoding, char padding, CipherMode cipherMode = CipherMode.CBC)
        {
            // The IV uses the system default encoding while the key uses the given encoding; in
            // CBC mode the IV must come to 16 bytes.
            byte[] iv = System.Text.Encoding.Default.GetBytes(ivstr);



            // Key lengths of exactly 16, 24 and 32 are used as they are. Lengths 17–23 are cut to
            // 16, 25–31 to 24, and over 32 to 32. A multibyte encoding can still produce an
            // invalid byte length.
            if (key.Length < 16)
            {
                key = key.PadRight(16, padding);
            }
            else if (key.Length > 16 && key.Length < 24)
            {
                key = key.Substring(0, 16);
            }
            else if (key.Length > 24 && key.Length < 32)
            {
                key = key.Substring(0, 24);
            }
            else if (key.Length > 32)
            {
                key = key.Substring(0, 32);
            }

            return new RijndaelManaged
            {
                Key = encoding.GetBytes(key),
                Mode = cipherMode,
                Padding = PaddingMode.PKCS7,
                IV = iv
            };
        }

        byte[] iv = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        byte[] key = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    }


    /// <summary>
    /// 数据库连接信息实体
    /// </summary>
    public class YHHDBInfoResult
    {
        /// <summary>
        /// 外网服务器地址
        /// </summary>
        public string OuterAddress { get; set; }

        /// <summary>
        /// 外网服务器端口
        /// </summary>
        public int OuterPort { get; set; }

        /// <summary>
        /// 内网服务器地址
        /// </summary>
        public string InnerAddress { get; set; }

        /// <summary>
        /// 内网服务器端口
        /// </summary>
        public int InnerPort { get; set; }

        /// <summary>
        /// 数据库用户名
        /// </summary>
        public string DbUser { get; set; }

        /// <summary>
        /// 数据库密码
        /// </summary>
        public string Password { get; set; }
    }
}
