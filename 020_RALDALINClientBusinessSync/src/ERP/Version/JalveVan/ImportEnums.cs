namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan
{
    /// <summary>
    /// State a payment log is set to; 根据日志完成 (imported again from its log) is the success state 1.
    /// </summary>
    public enum StatusType
    {
        根据日志完成 = 1,
    }

    /// <summary>
    /// The ERP's voucher type ids that the extract reads by type. The first four are the ids the older
    /// extract reads in the same order (sale delivery 65, sale return 66, purchase 1, purchase return 2);
    /// the exchange types have no id anywhere here and are numbered above them.
    /// </summary>
    public enum ERPOrderTypeMap
    {
        BuyOrder = 1,
        BuyReturnOrder = 2,
        SalesOrderIn = 65,
        SalesRefundOrder = 66,
        BarterBorrow = 67,
        ChangeOrder = 68,
        BarterDelete = 69,
    }
}
