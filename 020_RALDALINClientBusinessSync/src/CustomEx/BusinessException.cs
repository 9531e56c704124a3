/*
 * Exception with an integer code (default -1) and a message, plus GetDataValue, which reads the
 * inherited Data dictionary: when T is string the stored object is cast directly, and any other
 * type is parsed as JSON from the stored value's ToString.
 */
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.CustomEx
{
    /// <summary>
    /// 平台异常接口实现
    /// </summary>
    public class BusinessException : Exception
    {
        private int code;
        /// <summary>
        /// 业务异常
        /// </summary>
        /// <param name="msg">出错原因</param>
        /// <param name="code">出错标识</param>
        public BusinessException(string msg = "业务层错误", int code = -1)
            : base(msg)
        {
            this.code = code;
        }
        /// <summary>
        /// 业务中的错误标识
        /// </summary>
        public int Code
        {
            get { return code; }
        }
        /// <summary>
        /// 存储值
        /// </summary>
        /// <typeparam name="T">返回的类型</typeparam>
        /// <param name="key">键</param>
        /// <returns></returns>
        public T GetDataValue<T>(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }
            // A missing key or a null value gives default(T), for example null for classes and 0
            // for int, rather than an exception.
            if (!Data.Contains(key) || Data[key] == null)
            {
                return default(T);
            }
            var type = typeof(T);

            // The direct cast means an object that is not a string, stored under the key, throws
            // InvalidCastException when read as string.
            if (type == typeof(string))//正常值
            {
                return (T)Data[key];
            }
            else//自定义类型
            {
                //json格式的实体值
                string jsonString = Data[key].ToString();
                return jsonString.ParseFormJson<T>();
            }
        }
    }
}
