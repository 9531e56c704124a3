namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Sale
{
    /// <summary>
    /// Stored procedures of the HH sync database that the sale-order adapter calls by name
    /// (GetDataTableByProc / GetDataSetByProc take the member's name).
    /// </summary>
    public enum EnumProc
    {
        Raldalin_GetExOrderRepairList,
        Raldalin_GetOrderRepairList,
        RALDALIN_OrderPayStateList,
        Raldalin_Order_GetProductSalesHistory
    }
}
