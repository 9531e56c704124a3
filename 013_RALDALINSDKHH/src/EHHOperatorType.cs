using System.ComponentModel;

namespace RALDALIN.SDK.HH
{
    /// <summary>
    /// 操作方式
    /// </summary>
    public enum EHHOperatorType
    {
        /// <summary>
        /// 未知
        /// </summary>
        [Description("未知")]
        Unknown = 0,

        /// <summary>
        /// 增加
        /// </summary>
        [Description("增")]
        add = 1,

        /// <summary>
        /// 删除
        /// </summary>
        [Description("删")]
        del = 2,

        /// <summary>
        /// 修改
        /// </summary>
        [Description("改")]
        mod = 3,

        /// <summary>
        /// 停用
        /// </summary>
        [Description("停用")]
        stop = 4,

        /// <summary>
        /// 红冲
        /// </summary>
        [Description("红冲")]
        red = 5,

        /// <summary>
        /// 搬移
        /// </summary>
        [Description("搬移")]
        move = 6
    }
}
