/*
 * Holds the counters for one order sync run and a log row per order. A log row points to its run
 * through JobbatchId and may carry nested child logs and buy-log entries. ParentOrderId falls back
 * to OrderId when nothing is set, so a top-level order reports itself as its own parent.
 */
using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Counters for one order sync run, in the same shape as RaldalinABillJobbatch.
    /// </summary>
    public class RaldalinOrderJobbatch
    {
        public int ID { get; set; }
        public int shopID { get; set; }
        public DateTime BeginTime { get; set; }
        public DateTime EndTime { get; set; }
        public int DataCount { get; set; }
        public int failCount { get; set; }
        public int successCount { get; set; }
        public int existCount { get; set; }
    }

    public class RALDALINOrderLog
    {
        /// <summary>
        /// Null or empty here means no parent was set, and the getter then substitutes OrderId.
        /// </summary>
        private string _ParentOrderId;

        public RALDALINOrderLog()
        {
        }

        public int ID { get; set; }
        public int shopID { get; set; }
        public string OrderId { get; set; }
        public string ErpOrderId { get; set; }
        /// <summary>
        /// Example: with OrderId "A1" and nothing set, this returns "A1". After setting "P9" it
        /// returns "P9". Setting "" returns "A1" again. A parent equal to OrderId cannot be told
        /// apart from an unset one.
        /// </summary>
        public string ParentOrderId
        {
            get
            {
                if (string.IsNullOrEmpty(_ParentOrderId))
                {
                    return OrderId;
                }
                return _ParentOrderId;
            }
            set { _ParentOrderId = value; }
        }

        /// <summary>
        /// 0失败 1成功 2已存在 
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 同步状态 0未同步 1同成功 2同步失败
        /// </summary>
        public int syncStatus { get; set; }
        public string content { get; set; }
        public string desc { get; set; }
        public DateTime createTime { get; set; }
        public int JobbatchId { get; set; }
        public int syncCount { get; set; }
        public DateTime updateTime { get; set; }

        /// <summary>
        /// 同步信息
        /// </summary>
        public string message { get; set; }
        /// <summary>
        /// 0、表示未执行 1、入库已完成 2、入库出现，第三步自动出库失败 3、购单号已添加 IsAddBuyBill,
        /// 状态对应的订单是否同步完成 SyncPayState状态
        ///  0 未同
        ///  1订单已同步属
        ///  2支付单部分同步失甌
        ///  3支付单已全部同步
        ///  4订单已同步属，支付单未全部同刿
        /// </summary>
        public int IsAddBuyBill { get; set; }
        public int SyncPayState { get; set; }
        public int SyncOrderStopOutStorage { get; set; }


        /// <summary>
        /// 采购单号信息
        /// </summary>
        public System.Collections.Generic.List<RALDALINBuyLog> RALDALINBuyLog { get; set; }
        /// <summary>
        /// The empty constructor initialises neither this list nor RALDALINBuyLog, so both start
        /// null and must be checked before iterating.
        /// </summary>
        public System.Collections.Generic.List<RALDALINOrderLog> childItem { get; set; }

        public string dbName { get; set; }
    }
}
