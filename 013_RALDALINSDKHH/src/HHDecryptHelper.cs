/*
 * Decrypts Base64-encoded AES-CBC payloads back into text, using one of two fixed key and IV
 * pairs: one for push messages and one for the distribution ERP. Both one-argument methods pass
 * their pair into the three-argument DecryptByAES. That method never throws. Blank input comes
 * back unchanged. Any failure is written to the trace log, and the input string is returned as it
 * was.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 辉煌加密解密工具类
    /// </summary>
    public class HHDecryptHelper
    {
        /// <summary>
        /// 推送加密key
        /// </summary>
        const string aeskey = @"PUSH_AES_KEY_16B";
        /// <summary>
        /// 推送加密iv
        /// </summary>
        const string aesiv = @"PUSH_AES_IV_16BY";


        /// <summary>
        /// 分销ERP加密key
        /// </summary>
        const string ixsavan_aeskey = @"IXSAVAN_AESKEY16";
        /// <summary>
        /// 分销ERP加密iv
        /// </summary>
        const string ixsavan_aesiv = @"IXSAVAN_AES_IV16";

        #region AES解密方法

        /// <summary>
        /// Within this overload, the aeskey and aesiv parameters hide the class constants of the
        /// same names, so only the values passed in are used. The one-argument wrappers pass the
        /// constants explicitly.
        /// </summary>
        public static string DecryptByAES(string input, string aeskey, string aesiv)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }
            try
            {
                // Input that is not valid Base64 throws here and ends in the catch, so it is
                // returned unchanged.
                var bytes = Convert.FromBase64String(input);
                using (var aes = new RijndaelManaged())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.BlockSize = 128;
                    // The UTF-8 byte length of the key must be 16, 24 or 32, and that of the IV
                    // must be 16. Any other length makes the assignment throw, which again gives
                    // back the input.
                    aes.Key = Encoding.UTF8.GetBytes(aeskey);
                    aes.IV = Encoding.UTF8.GetBytes(aesiv);

                    var aesDecryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream ms = new MemoryStream(bytes))
                    {
                        using (CryptoStream cs = new CryptoStream(ms, aesDecryptor, CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(cs))
                            {
                                // StreamReader decodes the plaintext bytes as UTF-8 unless a byte
                                // order mark says otherwise.
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                writeLog("推送AES解密失败", ex);
                // Callers get the ciphertext back on failure, so a returned value is not proof
                // that decryption succeeded; only the log shows the difference.
                return input;
            }
        }

        /// <summary>
        /// AES解密
        /// </summary>
        /// <param name="input">input</param>
        /// <returns>string</returns>
        public static string DecryptByAES(string input)
        {
            return DecryptByAES(input, aeskey, aesiv);
        }

        public static string IxsaVanDecryptByAES(string input)
        {
            return DecryptByAES(input, ixsavan_aeskey, ixsavan_aesiv);
        }

        private static void writeLog(string title, Exception ex)
        {
            var logger = LogHelper.GetLogger();
            logger.Caption = title;
            logger.WriteTraceLog(ex);
        }

        #endregion
    }
}
