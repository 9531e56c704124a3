namespace RALDALIN.Client.Business.Sync.ERP.Version.GM
{
    /// <summary>
    /// RaldalinUpOrderBillConfig.OrderType: 1 the in-bills, 2 the out-bills.
    /// </summary>
    public enum UpOrderTypeEnum
    {
        @out = 2
    }
}
