using RALDALIN.Client.Model.APIParam;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    #region WMS API接口调用返回
    /// <summary>
    /// WMS API接口调用返回
    /// </summary>
    public class ResultBase
    {
        /// <summary>
        /// 错误编码
        /// <para>0-成功，非0-失败</para>
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 错误消息
        /// </summary> 
        public string message { get; set; }
    }
    /// <summary>
    /// WMS API接口调用返回
    /// </summary>
    public class CoreAPIResult<T> : ResultBase
    {
        /// <summary>
        /// 通用结果值
        /// </summary> 
        public T result { get; set; }
    }

    /// <summary>
    /// WMS API接口调用返回
    /// </summary>
    public class CoreAPIResult : ResultBase
    {
        /// <summary>
        /// 通用结果值
        /// </summary> 
        public string result { get; set; }
    }


    /// <summary>
    /// 订单脱敏数据
    /// </summary>
    public class BIBillGetDesensitizeDataResult : ResultBase 
    { 
        /// <summary>
        /// Holds the desensitized values. This hides the base class's string result, so callers
        /// must use this type to see the list.
        /// </summary>
        public List<string> result { get; set; }
        /// <summary>
        /// Items that passed the normal limit and were not returned in result.
        /// </summary>
        public List<string> blackList { get; set; } //黑名单，超过了普通限制
    }

    /// <summary>
    /// 重试推送API执行返回
    /// </summary>
    public class ExtractRedoResult : CoreAPIResult
    {
        /// <summary>
        /// 重试状态
        /// </summary>
        /// <para>1 重试开启中</para>
        /// <para>11 重试开启中,启动失败</para>
        /// <para>12 操作过于频繁,请间隔XX分钟获取</para>
        /// <para>13 有重试未推送ERP,不能开启</para>
        /// <para>14 有重试未推送平台,不能开启</para>
        /// <para>15 其他</para>  
        public int redoStatus { get; set; }
    }

    #endregion
}
