namespace RALDALIN.Client.Model.Report
{
    /// <summary>
    /// Counters for today's to-do panel.
    /// </summary>
    public class RaldalinGetTodoStatistic
    {
        /// <summary>
        /// 获取数值类型: 3、今日待办统计
        /// 订单统计 
        /// 开单总量
        /// </summary>
        public int OrderTotal { get; set; }
        /// <summary>
        /// 开单失败
        /// </summary>
        public int OrderSyncFailedCount { get; set; }
        /// <summary>
        /// 发货失败
        /// </summary>
        public int OrderSendGoodsFailedCount { get; set; }
        /// <summary>
        /// 商品统计 商品总量
        /// </summary>
        public int ProductTotal { get; set; }
        /// <summary>
        /// 共享失败
        /// </summary>
        public int ProductSyncFailedCount { get; set; }
        /// <summary>
        /// 基础售价失败
        /// </summary>
        public int BasePriceSyncFailedCount { get; set; }
        /// <summary>
        /// 预售售价失败
        /// </summary>
        public int PreSalePriceSyncFailedCount { get; set; }
        /// <summary>
        /// 跟踪更新售价失败
        /// </summary>
        public int PriceTraceSyncFailedCount { get; set; }
        /// <summary>
        /// 会员统计
        /// </summary>
        public int CustomerTotal { get; set; }
        /// <summary>
        /// Members whose sync failed.
        /// </summary>
        public int CustomerSyncFailedCount { get; set; }
    }
}
