/*
 * Data shapes for syncing payment bills. RaldalinNewABill carries one payment and its raw json,
 * RaldalinABillJobbatch counts one run, and QCTABillLog records each payment's outcome under a
 * JobbatchId. The remaining classes hold heartbeat details, the extraction schedule, and a
 * per-shop setting for pushing batch or serial numbers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALDALIN.Client.Model
{
    public class RaldalinNewABill
    {
        /// <summary>
        /// This is a public field, not a property. Tools that bind only to properties will skip it,
        /// while Newtonsoft.Json serialises public fields by default.
        /// </summary>
        public string bizBillNo;
        public int ID { get; set; }
        public int shopID { get; set; }
        public string payID { get; set; }
        public string payNO { get; set; }
        public string userCode { get; set; }
        public string userName { get; set; }
        public string erpPayNo { get; set; }
        public decimal money { get; set; }
        public string payMent { get; set; }
        public string payCallbackNumber { get; set; }
        /// <summary>
        /// Starts at 1 for every new object, so a bill whose type is never set reads as 1 rather
        /// than 0.
        /// </summary>
        public int erpPayBillType { get; set; } = 1;
        public string bizTypeName { get; set; }
        /// <summary>
        /// Nullable, so an unset creation time stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? createTime { get; set; }
        public string json { get; set; }
    }
    public class RaldalinABillJobbatch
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
    /// <summary>
    /// Same layout as the order log without order ids or nested lists. The empty constructor leaves
    /// every member at its default.
    /// </summary>
    public class QCTABillLog
    {
        public QCTABillLog()
        {

        }
        public int ID { get; set; }
        public int shopID { get; set; }
        public string payNo { get; set; }
        public string ErpPayNO { get; set; }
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
    }
    public class ExtractHeartBeat
    {
        public int shopId { get; set; }
        /// <summary>
        /// 店铺名称
        /// </summary>
        public string shopName { get; set; }
        /// <summary>
        /// 最后一次心跳请求
        /// </summary>
        public DateTime lastRequest { get; set; }
        /// <summary>
        /// 最后一次请求心跳的IP
        /// </summary>
        public string requestIP { get; set; }
        /// <summary>
        /// 最后一次请求心跳的MAC地址
        /// </summary>
        public string requestMac { get; set; }
        /// <summary>
        /// 拉取是否需要更新
        /// </summary>
        public string extractConfigUpdateTime { get; set; }
    }
    /// <summary>
    /// detailTime has no initialiser and is null until set. inventoryFrequency and billFrequency
    /// default to 0.
    /// </summary>
    public class shopExtractConfig
    {
        /// <summary>
        /// 拉取方式
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 详细时间点
        /// </summary>
        public List<int> detailTime { get; set; }
        public int inventoryFrequency { get; set; }
        public int billFrequency { get; set; }
        /// <summary>
        /// 配置更新时间
        /// </summary>
        public string extractConfigUpdateTime { get; set; }
    }
    /// <summary>
    /// The default of 0 for type matches the documented no-push case, so a freshly built instance
    /// means nothing is pushed.
    /// </summary>
    public class RaldalinToEcShopGoodsBatchNo
    {
        /// <summary>
        /// 店铺
        /// </summary>
        public int EcShopId { get; set; }
        /// <summary>
        /// 自定义字段
        /// </summary>
        public string ProductCustomField { get; set; }
        /// <summary>
        /// 对应展示的字段
        /// </summary>
        public string ShowField { get; set; }
        /// <summary>
        /// 对应展示格式转换
        /// </summary>
        public string ShowFormat { get; set; }
        /// <summary>
        /// 0不需要推送 1批次 2序列号
        /// </summary>
        public int type { get; set; }
    }
}
