/*
 * Exception whose message combines an error-code table with a caller message. The table here holds
 * only code -1, so any other code adds no prefix.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.CustomEx
{
    /// <summary>
    /// 商品自定义异常
    /// </summary>
    public class CustomProductException : Exception
    {
        protected Dictionary<int, string> _defindedError;
        /// <summary>
        /// 错误码
        /// </summary>
        public int ErrorCode
        {
            get;
            protected set;
        }
      

        public CustomProductException()
            : base()
        {

        }
        /// <summary>
        /// A constructor given only msg uses code -1, so its message becomes "查询异常" followed by a
        /// space and msg, or "查询异常" alone when msg is blank.
        /// </summary>
        public CustomProductException(string msg)
            : this(-1, msg)
        {
        }
        public CustomProductException(int errorCode)
            : this(errorCode, "")
        {
        }

        /// <summary>
        /// The message is computed on a separate instance made by the parameterless constructor,
        /// because the object under construction cannot run instance methods before base(...). The
        /// table used is therefore always this class's own.
        /// </summary>
        public CustomProductException(int errorCode, string msg)
            : base(new CustomProductException().GetCodeMsg(errorCode, msg))
        {
            this.ErrorCode = errorCode;

        }
   
        /// <summary>
        /// 错误列表
        /// </summary>
        public virtual Dictionary<int, string> DefindedError
        {
            get
            {
                if (_defindedError == null)
                {
                    //预留的接口错误范围
                    _defindedError = new Dictionary
                       <int, string>()
                       {
                            {-1, "查询异常"},
                       };

                }
                return _defindedError;
            }
        }

        /// <summary>
        /// 获取对应的错误prefix+msg
        /// </summary>
        /// <param name="code">定义的错误码</param>
        /// <param name="msg">错误信息异常信息</param>
        /// <returns></returns>
        public string GetCodeMsg(int code, string msg)
        {
            string result = null;
            bool b = DefindedError.TryGetValue(code, out result);

            // Example: code 3 with a blank msg has no table entry and gives "未知错误"; code 3 with
            // "x" gives "x".
            if (!b && string.IsNullOrWhiteSpace(msg))
            {
                return "未知错误";
            }
            else if (!string.IsNullOrWhiteSpace(result) && !string.IsNullOrWhiteSpace(msg))
            {
                return result + " " + msg;
            }
            else if (!string.IsNullOrWhiteSpace(result))
            {
                return result;
            }
            else
            {
                return msg;
            }
        }
    }
}
