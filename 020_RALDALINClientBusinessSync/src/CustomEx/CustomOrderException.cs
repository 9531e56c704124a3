/*
 * Exception for sales-outbound and return-inbound bills that keeps the caller message unchanged
 * along with an integer code (default -1). It reads typed values from the inherited Data
 * dictionary, casting strings directly and parsing other types as JSON.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.CustomEx
{
    /// <summary>
    /// 销售出库、退货入库单 自定义异常
    /// </summary>
    public class CustomOrderException : Exception
    {
        private int code;
        /// <summary>
        /// 业务异常
        /// </summary>
        /// <param name="msg">出错原因</param>
        /// <param name="code">出错标识</param>
        public CustomOrderException(string msg, int code = -1)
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
            //存储不存在
            if (!Data.Contains(key) || Data[key] == null)
            {
                // Missing keys and null values give default(T) instead of throwing.
                return default(T);
            }
            //返回值为字符
            var type = typeof(T);
            if (type == typeof(string))//正常值
            {
                // Works only when the stored object really is a string; anything else throws
                // InvalidCastException.
                return (T)Data[key];
            }
            else //自定义类型
            {
                //json格式的实体值
                string jsonString = Data[key].ToString();
                // Works only if ToString of the stored object yields JSON that ParseFormJson can
                // read as T.
                return jsonString.ParseFormJson<T>();
            }
        }
    }
}
