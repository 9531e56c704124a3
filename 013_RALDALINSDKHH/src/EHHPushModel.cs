using System.ComponentModel;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 推送模式
    /// </summary>
    public enum EHHPushModel
    {
        /// <summary>
        /// 未知
        /// </summary>
        [Description("未知")]
        Unknown = 0,

        /// <summary>
        /// 基本信息
        /// </summary>
        [Description("基本信息")]
        @base,

        /// <summary>
        /// 单据
        /// </summary>
        [Description("单据")]
        bill,
    }
}
