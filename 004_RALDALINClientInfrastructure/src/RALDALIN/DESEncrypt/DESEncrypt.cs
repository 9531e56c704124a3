/*
 * Encrypts and decrypts text with DES in the provider's default mode and padding, taking both key
 * and IV from an MD5 hash of a key string. Encrypt returns the ciphertext as uppercase hex, and
 * Decrypt reverses each step. The single-argument overloads use a fixed built-in key string.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography; 
using System.IO;
using System.Web.Security;

namespace Raldalin.DESEncrypt
{
    public class DESEncrypt
    {
        public DESEncrypt()
        {
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static string Encrypt(string Text)
        {
            return Encrypt(Text, "YOUR_DES_KEY");
        }

        /// <summary>
        /// 加密数据
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string Encrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray;
            inputByteArray = System.Text.Encoding.Default.GetBytes(Text);
            // Key and IV are both the first 8 characters of the MD5 hex string of sKey; those 8
            // single-byte characters give the 8 bytes DES needs.
            des.Key = System.Text.Encoding.Default.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = System.Text.Encoding.Default.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock pads the last block, so 5 input bytes become one 8-byte block and 16
            // hex characters.
            cs.FlushFinalBlock();
            StringBuilder ret = new StringBuilder();
            foreach (byte b in ms.ToArray())
            {
                // Each byte becomes two uppercase hex digits, which is the form Decrypt reads
                // back.
                ret.AppendFormat("{0:X2}", b);
            }
            return ret.ToString();
        }

        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="Text"></param>
        /// <returns></returns>
        public static string Decrypt(string Text)
        {
            return Decrypt(Text, "YOUR_DES_KEY");
        }
        /// <summary>
        /// 解密数据
        /// </summary>
        /// <param name="Text"></param>
        /// <param name="sKey"></param>
        /// <returns></returns>
        public static string Decrypt(string Text, string sKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // Every two characters make one byte; with odd-length text the last character is
            // ignored, and a non-hex pair throws.
            int len = Text.Length / 2;
            byte[] inputByteArray = new byte[len];
            int x, i;
            for (x = 0; x < len; x++)
            {
                i = Convert.ToInt32(Text.Substring(x * 2, 2), 16);
                inputByteArray[x] = (byte)i;
            }

            des.Key = System.Text.Encoding.Default.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            des.IV = System.Text.Encoding.Default.GetBytes(FormsAuthentication.HashPasswordForStoringInConfigFile(sKey, "md5").Substring(0, 8));
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            cs.FlushFinalBlock();
            // The plaintext bytes are decoded with Encoding.Default, so text round-trips only when
            // both sides use the same default encoding.
            return System.Text.Encoding.Default.GetString(ms.ToArray());
        }
    }
}
