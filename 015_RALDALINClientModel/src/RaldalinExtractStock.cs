/*
 * Extends RaldalinExtractStockBase with a shop id, sync flag and count, message, raw source text
 * and share flags for syncing. A delete variant adds ERP warehouse id and number, and a separate
 * type holds a total quantity with a row count.
 */
using Newtonsoft.Json;
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinExtractStock : RaldalinExtractStockBase
    {
        public int Id { get; set; }
        public int ShopId { get; set; }
        /// <summary>
        /// 同步状态 0：未同步 1：成功
        /// </summary>
        public int IsSync { get; set; }
        /// <summary>
        /// 同步次数
        /// </summary>
        public int SyncCount { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 原始单据
        /// </summary>
        public string OriginalInfo { get; set; }
        /// <summary>
        /// 是否共享库存
        /// </summary>
        public Boolean IsNeedShare { get; set; }
        public int ShareStatus { get; set; }

        /// <summary>
        /// Both timestamps default to local DateTime.Now when the object is built. When
        /// Newtonsoft.Json deserialises, it overwrites them only if the JSON supplies them.
        /// </summary>
        public DateTime UpdateTime { get; set; } = DateTime.Now;

        public DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 是否更新库存为0
        /// </summary>
        [JsonIgnore]
        public bool IsNeedPostZero { get; set; }

        public string ErpProductCategoryId { get; set; } = "";
        public int WarningType { get; set; }
    }
    public class RaldalinExtractDeleteStockInfo : RaldalinExtractStock
    {
        public string ErpWarehouseId { get; set; }
        public string ErpWarehouseNo { get; set; }
    }
    public class RaldalinExtractStockCount
    {
        public decimal TotalQty { get; set; }
        public int RowLines { get; set; }
    }
}
