/*
 * Returns the MD5 digest of a string as 32 uppercase hex characters without dashes;
 * ParameterInformation.GetDic uses it to sign requests.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace RALDALIN.SDK.BelvaLix
{
    /// <summary>
    /// MD5摘要算法
    /// 示例：
    /// string eText= Md5Helper.GetMd5("要加密的字符串","UTF-8");
    /// </summary>
    public static class Md5Helper
    {
        public static string GetMd5(string encypStr, string charset)
        {
            MD5CryptoServiceProvider m5 = new MD5CryptoServiceProvider();

            //创建md5对象
            byte[] inputBye;
            //使用指定编码方式把字符串转化为字节数组．
            try
            {
                inputBye = Encoding.GetEncoding(charset).GetBytes(encypStr);
            }
            catch (Exception ex)
            {
                // An unknown charset name makes GetEncoding throw, so the text is hashed as UTF-8
                // instead.
                inputBye = Encoding.GetEncoding("UTF-8").GetBytes(encypStr);
            }
            byte[] outputBye = m5.ComputeHash(inputBye);

            return BitConverter.ToString(outputBye).Replace("-", "").ToUpper();
        }
    }
}
