namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 签收返回数据
    /// </summary>
    public class OrderReceiptResult
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string orderID { get; set; }

        /// <summary>
        /// 送达时间 ，"yyyy-MM-dd hh:mm:ss"
        /// </summary>
        public string receiptTime { get; set; }

        /// <summary>
        /// 交易状态
        /// </summary>
        public string tradeStatus { get; set; }
    }
}
