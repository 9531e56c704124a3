namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Delivery time reported against a returned order, kept as a raw string.
    /// </summary>
    public class VendorDelivery
    {
        /// <summary>
        /// 退单ID
        /// </summary>
        public string returnedOrderID { get; set; }

        /// <summary>
        /// 发货时间
        /// </summary>
        public string deliveryTime { get; set; }
    }
}
