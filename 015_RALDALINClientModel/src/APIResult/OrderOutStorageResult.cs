namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 订单 
    /// </summary>
    public class OrderOutStorageResult
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderID { get; set; }

        /// <summary>
        /// 发货时间 yyyy-MM-dd hh:mm:ss
        /// </summary>
        public string sendTime { get; set; }

        /// <summary>
        /// 交易状态
        /// </summary>
        public string tradeStatus { get; set; }
    }
}
