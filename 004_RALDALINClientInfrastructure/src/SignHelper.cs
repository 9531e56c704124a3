/*
 * Builds MD5 request signatures: the parts are sorted in place, joined with no separator, followed
 * by "secret=" and the secret, hashed as UTF-8 and returned as lowercase hex. GetAccessTokenSign
 * runs appid and timestamp pairs through the same path.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using RALDALIN.Client.Infrastructure;
/***************************************************************
 *  数据签名生成类
 ****************************************************************/
namespace RALDALIN.Client.Infrastructure
{
    public static class SignHelper
    {
        public static string Sign(string[] ary, string secret)
        {
            return GetMD5(getSignStr(ary, secret)).ToLower();
        }

        public static string getSignStr(string[] ary, string secret)
        {
            // Sorting changes the caller's array, and it makes the signature independent of input
            // order, e.g. {"timestamp=1","appid=a"} yields "appid=atimestamp=1secret=" plus the
            // secret.
            Array.Sort(ary);
            var sb = new StringBuilder();
            for (int i = 0, l = ary.Length; i < l; i++)
            {
                sb.Append(ary[i]);
            }

            return sb.ToString() + "secret=" + secret;
        }

        public static string GetMD5(string encryptString)
        {
            byte[] result = Encoding.GetEncoding("UTF-8").GetBytes(encryptString);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] output = md5.ComputeHash(result);
            // BitConverter gives dash-separated uppercase hex; removing the dashes leaves 32
            // characters, which Sign then lowercases.
            var token = BitConverter.ToString(output).Replace("-", "");

            return token;
        }

        public static string GetAccessTokenSign(string appId, string secret, string timestamp)
        {
            return Sign(
                new[]
                {
                    string.Format("appid={0}", appId),
                    string.Format("timestamp={0}", timestamp)
                }, secret);
        }
    }
}
