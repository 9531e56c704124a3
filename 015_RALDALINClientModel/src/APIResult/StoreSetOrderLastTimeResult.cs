namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 消除最后一次订单时间的路径
    /// </summary>
    public class StoreSetOrderLastTimeResult
    {
        /// <summary>
        /// 店鋪ID
        /// </summary>
        public string sid { get; set; }
        /// <summary>
        /// 操作状态
        /// </summary>
        public string s { get; set; }
    }
}
