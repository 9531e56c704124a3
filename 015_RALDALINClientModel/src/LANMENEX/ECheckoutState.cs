using System.ComponentModel;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 账本检查-账套状态类型
    /// </summary>
    public enum ECheckoutState
    {
        /// <summary>
        /// 全部
        /// </summary>
        [Description("全部")]
        All = 0,

        /// <summary>
        /// 已结账
        /// </summary>
        [Description("已结账")]
        HasCheckout = 1,

        /// <summary>
        /// 未结账
        /// </summary>
        [Description("未结账")]
        NotCheckout = 2,
        全部 = All,
        未结清 = 4,
        combixBill = 5,
    }
}
