using System;
using System.Security.Cryptography;
using System.Text;

namespace RALDALIN.SDK.FxS3.Encrypt
{
    /// <summary>
    /// MD5 for the 2.0 request signature.
    /// </summary>
    public static class MD5Utils
    {
        /// <summary>
        /// 32-character MD5 hex digest of the UTF-8 text, in upper case.
        /// </summary>
        public static string GetCustomMD5(string source)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(source ?? ""));
                return BitConverter.ToString(hash).Replace("-", "").ToUpper();
            }
        }
    }
}
