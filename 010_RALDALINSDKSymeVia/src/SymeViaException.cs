/*
 * An exception carrying a numeric code, -1 by default, plus a typed reader for the standard
 * Exception.Data dictionary. String values are returned as stored, and any other type is rebuilt
 * from the entry's JSON text.
 */
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Linq;

namespace RALDALIN.SDK.SymeVia
{
    public class SymeViaException : Exception
    {
        private int code; //返回代码

        public SymeViaException(string msg = "星河商贸专版异常", int code = -1)
            : base(msg)
        {
            this.code = code;
        }

        public int Code
        {
            get { return code; }
        }

        /// <summary>
        /// 获取指定key的值 扩展属性
        ///     如果期望类型是string则直接返回存储的值 否则会先从json转化成期望类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public T GetDataValue<T>(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }
            // A missing key and a key stored with a null value both yield default(T), so null for
            // reference types and 0 for int.
            if (!Data.Contains(key)
                || Data[key] == null)
            {
                return default(T);
            }
            if (typeof(T) == typeof(string))
            {
                // A plain cast: if a non-string value is stored under the key, asking for string
                // throws InvalidCastException.
                return (T)Data[key];
            }
            // Non-string targets go through ToString, so the stored value must print as JSON that
            // ParseFormJson can read into T.
            return Data[key].ToString().ParseFormJson<T>();
        }
    }
}
