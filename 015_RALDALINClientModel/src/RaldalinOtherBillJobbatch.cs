using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 单据同步批次
    /// </summary>
    public class RaldalinOtherBillJobbatch
    {
        /// <summary>
        /// 数据主键
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 店铺ID
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string BillType { get; set; }

        /// <summary>
        /// 遍历的开始时间
        /// </summary>
        public DateTime BeginTime { get; set; }

        /// <summary>
        /// 遍历的结束时间
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 遍历的个数
        /// </summary>
        public int DataCount { get; set; }

        /// <summary>
        /// 遍历的失败个数
        /// </summary>
        public int FailCount { get; set; }

        /// <summary>
        /// 遍历的成功个数
        /// </summary>
        public int SuccessCount { get; set; }

        /// <summary>
        /// 遍历的并存在于erp的个数
        /// </summary>
        public int ExistCount { get; set; }
    }
}
