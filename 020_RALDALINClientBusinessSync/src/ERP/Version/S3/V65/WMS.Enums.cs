namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V65
{
    /// <summary>
    /// Codes of the WMSException the callbacks throw; the other pieces of WMS write the same
    /// cases as -1 (bill number/detail/callback failure) and -2 (product or unit not found).
    /// </summary>
    public enum ExceptionTypeEnum
    {
        OtherException = -1,
        ShopDataError = -2
    }

    /// <summary>
    /// Keys of the custom quantity-field pairs; WMS.CustomFieldsAndMoveBill.cs reads them back as "InQty" and "OutQty".
    /// </summary>
    public enum QyFieldType
    {
        InQty,
        OutQty
    }

    /// <summary>
    /// Bill direction passed to IsBackToPass as orderType (RaldalinUpOrderBillConfig.OrderType):
    /// a sale goes out, 2.
    /// </summary>
    public enum QueryObject
    {
        Sale = 2
    }

    /// <summary>
    /// RaldalinUpOrderBillConfig.OrderType of the stock-out bills (1 in, 2 out).
    /// </summary>
    public enum EnumUpOrderBillType
    {
        STOCK_OUT = 2
    }

    /// <summary>
    /// OrderUsing filter of the stock-out configs read for cancelled bills: the enabled ones, 1.
    /// </summary>
    public enum EnumConfigStockType
    {
        OUT = 1
    }
}
