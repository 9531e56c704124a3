namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Reply to an order update, carrying the new trade status and update time.
    /// </summary>
    public class OderUpdateResult
    {
        /// <summary>
        /// 订单ID
        /// </summary>
        public string orderID { get; set; }

        /// <summary>
        /// 更新时间 yyyy-MM-dd hh:mm:ss
        /// </summary>
        public string updateTime { get; set; }

        /// <summary>
        /// 交易状态
        /// </summary>
        public string tradeStatus { get; set; }
    }
}
