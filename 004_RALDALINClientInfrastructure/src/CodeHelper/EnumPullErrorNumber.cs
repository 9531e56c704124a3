namespace RALDALIN.Client.Infrastructure.CodeHelper
{
    /// <summary>
    /// Status written to the order log when an order is pulled into the ERP; the values are the
    /// ones the adapters write as plain numbers (1 imported, 2 failed, 3 exception).
    /// </summary>
    public enum EnumPullOrderErrorNumber
    {
        Success = 1,
        NormalOperateFail = 2,
        Exception = 3
    }

    /// <summary>
    /// Status written to the returned-order log, as the adapters write it in plain numbers
    /// (1 imported, 2 ERP config missing, 5 detail/SKU failure, 6 failed, 7 exception).
    /// </summary>
    public enum EnumPullReturnedOrderErrorNumber
    {
        Success = 1,
        GetErpConfigFail = 2,
        GetShopSkuFail = 5,
        NormalOperateFail = 6,
        Exception = 7
    }
}
