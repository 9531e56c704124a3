namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Which upload bill settings (RaldalinUpOrderBillConfig.OrderType: 1 in, 2 out) a callback
    /// reads its batch handling from.
    /// </summary>
    public enum UpFlowsDirection
    {
        /// <summary>
        /// Goods leaving stock as the confirmed bill is written into the ERP: the outbound settings,
        /// where the batch choice (earliest, largest stock, nearest expiry) applies.
        /// </summary>
        OrderToErp = 2
    }
}
