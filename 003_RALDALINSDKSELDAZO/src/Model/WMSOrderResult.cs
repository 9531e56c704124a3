namespace RALDALIN.SDK.SELDAZO.Model
{
    /// <summary>
    /// 出入库单结果
    /// </summary>
    public class WMSOrderResult
    {
        /// <summary>
        /// The numeric id of the created order, parsed from the reply JSON.
        /// </summary>
        public int order_Id { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string orderCode { get; set; }
    }
}
