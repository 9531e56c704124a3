using System;
using System.ComponentModel;

namespace RALDALIN.SDK.BelvaLix.Enum
{
    /// <summary>
    /// Enum CodeEnum
    /// </summary>
    [Serializable]
    public enum CodeEnum
    {
        /// <summary>
        /// 成功.
        /// </summary>
        [Description("成功")]
        Success = 000,

        /// <summary>
        /// 非法调用.
        /// </summary>
        [Description("非法调用")]
        IllegalInvocation = 1001,

        /// <summary>
        /// 不支持的接口类型.
        /// </summary>
        [Description("不支持的接口类型")]
        UnsupportedTypes = 1002,

        /// <summary>
        /// 未知的接收系统.
        /// </summary>
        [Description("未知的接收系统")]
        Unknown = 1003,

        /// <summary>
        /// 数据接收失败.
        /// </summary>
        [Description("数据接收失败")]
        AcceptFali = 1004,

        /// <summary>
        /// ERP解析参数异常.
        /// </summary>
        [Description("数据格式错误,解析失败")]
        FormatError = 1005,

        /// <summary>
        /// 自定义错误描述.
        /// </summary>
        [Description("自定义错误描述")]
        CustomDescript = 9999,

        /// <summary>
        /// 记录重复.
        /// </summary>
        [Description("记录重复")]
        记录重复 = 10000
    }
}
