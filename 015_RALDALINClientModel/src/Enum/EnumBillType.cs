namespace RALDALIN.Client.Model.Enum
{
    /// <summary>
    /// ERP单据类型（Vchtype）
    /// </summary>
    public enum EnumBillType
    {
        /// <summary>
        /// 预付-应付
        /// </summary>
        APlan = 4,
        销售出库 = 11,
        /// <summary>
        /// 收款单
        /// </summary>
        SaleGathering = 4,
    }
}
