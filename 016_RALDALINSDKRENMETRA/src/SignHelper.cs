/*
 * Signs requests by hashing sorted key-value pairs followed by a secret, and draws random digit
 * strings from one shared cryptographic generator.
 */
using RALDALIN.Client.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RALDALIN.SDK.RENMETRA
{
    public class SignHelper
    {
        private static readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();

        /// <summary>
        /// 生成签名字符串(MD5(按key的字母顺序把参数和值拼成键值对+SercretKey))
        /// </summary>
        /// <param name="dic">待加密的参数</param>
        /// <param name="signKey">密钥</param>
        /// <returns></returns>
        public static string GetSignature(Dictionary<string, string> dic, string signKey)
        {
            List<string> akeys = new List<string>();
            foreach (var kv in dic)
            {
                akeys.Add(kv.Key);
            }
            // Keys are sorted with the default string comparer, and each pair is appended as key
            // then value with no separator, followed by the secret. For example, {RandamStr:r,
            // AppKey:a} with secret s hashes "AppKeyaRandamStrrs", and an empty dictionary hashes
            // only the secret.
            akeys.Sort();//默认升序排列

            StringBuilder strBui = new StringBuilder();
            for (int i = 0, count = akeys.Count; i < count; i++)
            {
                strBui.AppendFormat("{0}{1}", akeys[i], dic[akeys[i]]);
            }
            strBui.Append(signKey);
            return EncryptHelper.MD5By32(strBui.ToString());
        }

        /// <summary>
        /// 生成随机数接口
        /// </summary>
        public static string Get11bitRandomNumber()
        {
            // Five digits from 0 to 99998 plus six digits from 0 to 999998, each zero-padded,
            // always give 11 characters; for example, 42 and 7 yield "00042000007".
            return NextRandom(99999).ToString("D5") + NextRandom(999999).ToString("D6");
        }

        private static int NextRandom(int maxValue)
        {
            var bytes = new byte[4];
            lock (rng)
            {
                rng.GetBytes(bytes);
            }
            // Four shared-generator bytes form an unsigned value, which is reduced modulo maxValue
            // into the range 0 to maxValue-1. maxValue must be positive, because zero throws
            // DivideByZeroException.
            return (int)(BitConverter.ToUInt32(bytes, 0) % (uint)maxValue);
        }
    }
}
