using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 支付单同步批次
    /// </summary>
    public class RaldalinPaymentJobbatch
    {
        /// <summary>
        /// 数据主键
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
        /// 遍历支付单的结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 遍历的支付单个数
        /// </summary>
        public int DataCount { get; set; }

        /// <summary>
        /// 遍历的支付单失败个数
        /// </summary>
        public int failCount { get; set; }

        /// <summary>
        /// 遍历的支付单成功个数
        /// </summary>
        public int successCount { get; set; }

        /// <summary>
        /// 遍历的并存在于erp的支付单个数
        /// </summary>
        public int existCount { get; set; }

    }
}
