/*
 * Holds the settlement-mode and freight-apportioning enums.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    #region 枚举

    public enum HHSettlementModesEnum
    {
        ByBill = 0,
        ByMoney,
        BySKU
    }

    /// <summary>
    /// 运费分摊方式
    /// </summary>
    public enum EnumFreightDistributeType
    {
        /// <summary>
        /// Numbering starts at 1, so default(EnumFreightDistributeType) is 0 and names no member.
        /// </summary>
        Qty=1,          //按数量
        DisMoney=2,     //按折后金额
        TaxedMoney=3    //按含税金额
    }

    #endregion
}
