/*
 * Signs requests by sorting "name=value" strings, joining them with no separator, appending
 * "secret=" and the secret, and hashing the result with MD5 into lowercase hex.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace RALDALIN.SDK
{
    public static class SignHelper
    {
        /// <summary>
        /// 对请求的SysStemParam中的所有属性及参数属性名进行排序,
        /// 然将所有的参数名和参数值串在一起.
        /// 走MD5加密.
        /// </summary>
        public static string Sign(string[] ary, string secret)
        {
            string val = getSignStr(ary, secret);

            // GetMD5 returns uppercase hex, so lowercasing here sets the final case of the
            // signature.
            return GetMD5(val).ToLower();
        }

        /// <summary>
        /// 组装待加密的字符串
        /// </summary>
        public static string getSignStr(string[] ary, string secret)
        {
            // This sorts the caller's array in place with the default culture-sensitive string
            // comparer.
            Array.Sort(ary);
            var query = new StringBuilder();

            var length = ary.Length;
            for (var i = 0; i < length; i++)
            {
                query.Append(ary[i]);
            }
            // For example, ["b=2","a=1"] with secret "s" gives "a=1b=2secret=s".
            return query.ToString() + "secret=" + secret;
        }


        public static string GetMD5(string encryptString)
        {
            byte[] bytes = Encoding.GetEncoding("UTF-8").GetBytes(encryptString);
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            // The 16-byte hash becomes 32 uppercase hex characters once the dashes are removed.
            string str = BitConverter.ToString(x.ComputeHash(bytes)).Replace("-", "");
            str.ToLower();
            return str;
        }

        /// <summary>
        /// 获取访问令牌老的方式
        /// </summary>
        public static string GetAccessTokenSign(string appId, string secret, string timestamp)
        {
            // The two fixed pairs sort so that appid comes before timestamp.
            return SignHelper.Sign(new string[]{
                   string.Format("appid={0}",appId),
                   string.Format("timestamp={0}",timestamp)
            }, secret);
        }
    }
}
