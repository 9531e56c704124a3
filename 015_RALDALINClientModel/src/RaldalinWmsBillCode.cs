using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Maps an ERP/online order to its WMS outbound bill and carrier tracking number. IsSync uses 0
    /// for unsynced, 1 for synced and 2 for a sync error.
    /// </summary>
    public class RaldalinWmsBillCode
    {
        public int Id { get; set; }

        /// <summary>
        /// 店铺ID
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 源店铺ID
        /// </summary>
        public int SourceShopId { get; set; }

        /// <summary>
        /// 电商单号
        /// </summary>
        public string EcOrderNo { get; set; }

        /// <summary>
        /// ERP单号
        /// </summary>
        public string ErpOrderNo { get; set; }

        /// <summary>
        /// ERP单据类型
        /// </summary>
        public string ErpBillType { get; set; }

        /// <summary>
        /// WMS已出库单号
        /// </summary>
        public string WmsBillCode { get; set; }

        /// <summary>
        /// 物流公司名称
        /// </summary>
        public string TMSName { get; set; }

        /// <summary>
        /// 物流公司物流单号
        /// </summary>
        public string TMSBillCode { get; set; }

        /// <summary>
        /// 0:未同步,1:已同步;2:同步异常
        /// </summary>
        public int IsSync { get; set; }

        /// <summary>
        /// Number of sync attempts made so far.
        /// </summary>
        public int SyncCount { get; set; }

        /// <summary>
        /// Both timestamps default to the local clock when the object is built, not to any ERP
        /// time.
        /// </summary>
        public DateTime UpdateTime { get; set; } = DateTime.Now;

        public DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Defaults to 1. Other values are not defined here.
        /// </summary>
        public int SyncType { get; set; } = 1;

        /// <summary>
        /// The empty-string defaults keep these fields from being null when serialized.
        /// </summary>
        public string SignUrl { get; set; } = "";

        /// <summary>
        /// WMS的出库单状态
        /// </summary>
        public string WmsStatus { get; set; } = "";

        /// <summary>
        /// 返回结果数据
        /// </summary>
        public string Message { get; set; } = "";
    }
}
