/*
 * Exception for WMS interface errors that prefixes a caller message with the text for its code (-4
 * to -1). It keeps the code in ErrorCode and, when given, an ERP bill code in ErpBillCode. Unlike
 * the other code-table exceptions, GetCodeMsg leaves a message alone when it already contains the
 * prefix. Wrapping an existing WMSException's Message in a new one with the same code therefore
 * does not repeat the prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.CustomEx
{
    /// <summary>
    /// WMS异常抽象类
    /// </summary>
    public class WMSException : Exception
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
        public string ErpBillCode
        {
            get;
            protected set;
        }

        public WMSException()
            : base()
        {

        }
        public WMSException(string msg)
            : this(-1, msg)
        {
        }
        public WMSException(int errorCode)
            : this(errorCode, "")
        {
        }

        /// <summary>
        /// A separate instance from the parameterless constructor computes the message, since the
        /// instance under construction cannot run methods before base(...).
        /// </summary>
        public WMSException(int errorCode, string msg)
            : base(new WMSException().GetCodeMsg(errorCode, msg))
        {
            this.ErrorCode = errorCode;

        }
        /// <summary>
        /// Same message rule as above; only this constructor sets ErpBillCode, which the other
        /// constructors leave null.
        /// </summary>
        public WMSException(int errorCode, string msg, string erpBillCode)
            : base(new WMSException().GetCodeMsg(errorCode, msg))
        {
            this.ErrorCode = errorCode;
            this.ErpBillCode = erpBillCode;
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
                            {-4, "ERP接口错误"},
                            {-3,"错误信息"},
                            {-2,"参数错误"},
                            {-1,"接口错误"},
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

            if (!b && string.IsNullOrWhiteSpace(msg))
            {
                return "未知错误";
            }
            else if (!string.IsNullOrWhiteSpace(result) && !string.IsNullOrWhiteSpace(msg))
            {
                // Example: code -1 with msg "接口错误 x" already holds the prefix and is returned as
                // is, instead of becoming "接口错误 接口错误 x".
                if (msg.Contains(result))//防止出现重复的情况
                {
                    return msg;
                }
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
