namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// #### 付款类型
    /// </summary>
    public enum PaybizType
    {
        /// <summary>
        /// #### 订单付款
        /// </summary>
        Order,

        /// <summary>
        /// #### 充值付款
        /// </summary>
        Recharge,

        /// <summary>
        /// Fixed at 9999 to stay apart from the implicit 0 and 1 above it.
        /// </summary>
        Other = 9999
    }
}
