using System;

namespace RALDALIN.SDK.BelvaLix.Enum
{
    /// <summary>
    /// Enum OrderState
    /// </summary>
    [Serializable]
    public enum OrderState
    {
        /// <summary> 待发货. </summary>
        待发货 = 0,

        /// <summary> 已取消. </summary>
        已取消 = 1,

        /// <summary> 已发货. </summary>
        已发货 = 2,

        /// <summary> 已发货但数量有取消或者差异. </summary>
        已发货但数量有取消或者差异 = 3,

        /// <summary> 正在发货中. </summary>
        正在发货中 = 4,

        /// <summary> 已审核. </summary>
        已审核 = 5,

        /// <summary> 已出库. </summary>
        已出库 = 6
    }
}
