using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Order line after splitting across databases, tagged with its target database and the ERP
    /// number of its split order.
    /// </summary>
    public class RaldalinMultiNewOrderItemsSplit : RaldalinNewOrderItems
    {
        /// <summary>
        /// 库
        /// </summary>
        public string dbName { get; set; }
        /// <summary>
        /// 库ID
        /// </summary>
        public int dbInfoId { get; set; }

        /// <summary>
        /// 拆分后的orderNo
        /// </summary>
        public string erpOrderNo { get; set; }
    }
    /// <summary>
    /// One child order produced by a split, bound to a single database.
    /// </summary>
    public class RaldalinMultiNewOrderSplit : RaldalinNewOrder
    {
        public string SplitRule { get; set; }
        public string remark { get; set; }
        /// <summary>
        /// 目前数据版本日期格式时间戳
        /// </summary>
        public string dataVersion { get; set; }
        /// <summary>
        /// 库
        /// </summary>
        public string dbName { get; set; }
        /// <summary>
        /// 库ID
        /// </summary>
        public int dbInfoId { get; set; }
    }
    /// <summary>
    /// Parent order before splitting; child holds one entry per target database.
    /// </summary>
    public class RaldalinMultiNewOrder : RaldalinNewOrder
    {
        public int syncCount { get; set; }
        public string SplitRule { get; set; }
        public string remark { get; set; }
        public string dataVersion { get; set; }
        public System.Collections.Generic.List<RaldalinMultiNewOrderSplit> child { get; set; }
    }
    /// <summary>
    /// Adds nothing to RaldalinNewOrderItems; it exists as a separate type name only.
    /// </summary>
    public class RaldalinMultiNewOrderItems : RaldalinNewOrderItems
    {
    }
}
