/*
 * Computes the signature header that SELDAZOHttpRequestBase attaches to every request.
 * GetSignature concatenates the trimmed appId and appSecret, the timestamp, the trimmed nonce and,
 * when a body exists, its JSON. It then sorts all the characters by code and passes the sorted
 * string to GetMD5, which returns the hex digest. appId, appSecret and nonce must be non-null,
 * since each one is trimmed.
 */
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace RALDALIN.SDK.SELDAZO
{
    /// <summary>
    /// The sort lambda converts chars to int, so a - b orders them by UTF-16 code without overflow;
    /// for example, "ba1" becomes "1ab" before hashing.
    /// </summary>
    public class SignHelper
    {
        /// <summary>
        /// 参加签名加密规则 MD5(字符升序排列(appId+appSecret+timestamp+nonce+json))
        /// </summary>
        /// <param name="appId">合作商id</param>
        /// <param name="appSecret">合作商秘钥</param>
        /// <param name="timeStamp">时间戳(毫秒)</param>
        /// <param name="nonce">随机字符串</param>
        /// <param name="postObj">内容</param>
        /// <returns>MD5(字符升序排列(appId+appSecret+timestamp+nonce+json))</returns>
        public static string GetSignature(string appId, string appSecret, long timeStamp, string nonce, object postObj)
        {

            //1、将 appId、appSecret、timestamp、nonce四个值按顺序拼接
            //变量定义： appId 合作商id
            ////appSecret 合作商秘钥
            ////json 所有参数值，按字段的类型和名称，按序转换为json字串

            string msg = appId.Trim() + appSecret.Trim() + timeStamp.ToString() + nonce.Trim();

            //2、将所有参数值转换为json字串
            if (postObj != null)
            {
                // The body's JSON is appended after the nonce; with a null body the string ends at
                // the nonce.
                msg += postObj.GetJsonByObj();
            }

            //3、对2中的字符串进行字符数组拆分
            List<char> list = msg.ToArray().ToList();
            //4、对拆分后的字符数组进行，字典顺序、升序排列 
            list.Sort((a, b) => a - b);
            //5、进行拼接，获取字符串
            msg = string.Join("", list);

            //6、对5 进行md5加密
            return GetMD5(msg);
        }

        /// <summary>
        /// MD5加密
        /// </summary>
        /// <param name="encryptString">明文</param>
        /// <returns></returns>
        static string GetMD5(string encryptString)
        {
            // The string is encoded as UTF-8, so each non-ASCII character from the JSON
            // contributes several bytes.
            byte[] bEncrypt = System.Text.Encoding.GetEncoding("UTF-8").GetBytes(encryptString);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // BitConverter.ToString gives uppercase pairs such as "0F-A1", and removing the dashes
            // leaves the 32-character hex digest.
            string encryptResult = BitConverter.ToString(md5.ComputeHash(bEncrypt)).Replace("-", "");
            encryptResult.ToUpper();
            return encryptResult;
        }


   
    }
}
