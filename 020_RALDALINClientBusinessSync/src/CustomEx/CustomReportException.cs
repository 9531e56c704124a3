/*
 * Exception for report errors whose message combines a code table with a caller message, while
 * ErrorCode keeps the code. The table holds the same five entries, -4 to 0, as the member
 * exception.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.CustomEx
{
    /// <summary>
    /// 报表自定义异常
    /// </summary>
    public class CustomReportException : Exception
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

        public CustomReportException()
            : base()
        {

        }
        public CustomReportException(string msg)
            : this(-1, msg)
        {
        }
        public CustomReportException(int errorCode)
            : this(errorCode, "")
        {
        }

        /// <summary>
        /// A throwaway instance from the parameterless constructor computes the message, because
        /// instance members are unavailable before base(...) runs. Its own table is always used,
        /// even if a subclass overrides DefindedError.
        /// </summary>
        public CustomReportException(int errorCode, string msg)
            : base(new CustomReportException().GetCodeMsg(errorCode, msg))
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
                // The table is created on first access and kept in the protected field, which
                // subclasses can also set.
                if (_defindedError == null)
                {
                    _defindedError = new Dictionary<int, string>()
                       {
                            {-4, "会员卡信息不存在"},
                            {-3, "根据会员卡号获取ERP会员积分出现未知错误"},
                            {-2,"根据会员卡号获取ERP会员积分出现错误"},
                            {-1,"查询异常"},
                            {0,"没查询到对应的会员信息"}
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

            // Example: code 0 with msg "x" gives "没查询到对应的会员信息 x"; code 12 with a blank msg gives
            // "未知错误"; code 12 with "x" gives "x".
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
