namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan
{
    /// <summary>
    /// Direction of an uploaded bill, as stored in RaldalinUpOrderBillConfig.OrderType: 1 inbound, 2 outbound.
    /// </summary>
    public enum RALDALINBillType
    {
        In = 1,
        Out = 2,
    }

    /// <summary>
    /// Which upload configs a query reads. The cancel query of inbound bills passes CancelEnum as the
    /// config's OrderType filter, so it reads the inbound (1) configs.
    /// </summary>
    public enum QueryType
    {
        CancelEnum = 1,
    }
}
