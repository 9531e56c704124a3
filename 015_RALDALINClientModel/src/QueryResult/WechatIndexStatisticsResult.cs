namespace RALDALIN.Client.Model.QueryResult
{
    /// <summary>
    /// Daily counts shown on the mobile index page.
    /// </summary>
    public class WechatIndexStatisticsResult
    {
        /// <summary>
        /// 失败订单数
        /// </summary>
        public int failBilLCount { get; set; }
        /// <summary>
        /// 失败商品数
        /// </summary>
        public int failProductCount { get; set; }
        /// <summary>
        /// 今日更新共享 商品数
        /// </summary>
        public int sharedSkuRowCount { get; set; }
        /// <summary>
        /// 今日共享成功商品数
        /// </summary>
        public int sharedProductCount { get; set; }
        /// <summary>
        /// 今日更新库存数
        /// </summary>
        public int sharedStockRowCount { get; set; }
    }
}
