namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    /// <summary>
    /// 价格类型：配置里的 PriceType、CostPriceType、MktPriceType 取这些值，对应 t_ICItem 的价格列
    /// </summary>
    public enum PriceType
    {
        /// <summary>分销价 FXSPrice</summary>
        PT_FXS = 0,
        /// <summary>采购价 FCGPrice</summary>
        PT_CG = 1,
    }
}
