using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 订单同步批次
    /// </summary>
    public class RaldalinBuyJobbatch
    {
        /// <summary>
        /// Id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 店铺ID
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 遍历的开始时间
        /// </summary>
        public DateTime BeginTime { get; set; }

        /// <summary>
        /// 遍历订单的结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 遍历的订单个数
        /// </summary>
        public int DataCount { get; set; }

        /// <summary>
        /// 遍历出现失败的订单个数
        /// </summary>
        public int failCount { get; set; }

        /// <summary>
        /// 遍历成功的订单个数
        /// </summary>
        public int successCount { get; set; }

        /// <summary>
        /// 遍历的并存在于erp的订单个数
        /// </summary>
        public int existCount { get; set; }

    }
}
