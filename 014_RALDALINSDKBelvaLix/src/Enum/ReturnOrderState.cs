using System;

namespace RALDALIN.SDK.BelvaLix.Enum
{
    /// <summary>
    /// Enum ReturnOrderState
    /// </summary>
    [Serializable]
    public enum ReturnOrderState
    {
        /// <summary> 待退货. </summary>
        待退货 = 0,

        /// <summary> 正在退货中. </summary>
        正在退货中 = 1,

        /// <summary> 已退货. </summary>
        已退货 = 2,

        /// <summary> 已退货但数量有差异. </summary>
        已退货但数量有差异 = 3,

        /// <summary> 已审核. </summary>
        已审核 = 4,

        /// <summary> 已取消. </summary>
        已取消 = 5
    }
}
