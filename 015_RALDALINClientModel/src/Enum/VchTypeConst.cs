namespace RALDALIN.Client.Model
{
    /// <summary>
    /// ERP bill types (VchType) that some upload kinds are posted as; the number is in the name.
    /// </summary>
    public static class VchTypeConst
    {
        /// <summary>
        /// 外卖订单 posted as VchType 7
        /// </summary>
        public const int TakeOutOrder_7 = 7;
        /// <summary>
        /// 外卖退单 posted as VchType 8
        /// </summary>
        public const int TakeOutOrderReturn_8 = 8;
    }
}
