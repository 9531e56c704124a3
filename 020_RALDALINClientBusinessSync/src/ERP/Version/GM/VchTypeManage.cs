namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// GM voucher types (VchType) the adapters pass by name.
    /// </summary>
    public enum VchTypeManage
    {
        /// <summary>进货退货单 (Base.WMS.BuyReturnVchtype)</summary>
        采购退货 = 6
    }
}
