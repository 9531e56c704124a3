using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 退单
    /// </summary>
    public class RaldalinRefundBill
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 店铺Id
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 退单编号
        /// </summary>
        public string RefundNo { get; set; }
        /// <summary>
        /// ERP退单编号
        /// </summary>
        public string ErpRefundNo { get; set; }

        /// <summary>
        /// 用户编号
        /// </summary>
        public string UserCode { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 退单金额
        /// </summary>
        public decimal RefundFee { get; set; }

        /// <summary>
        /// 退单状态
        /// </summary>
        public string RefundOrderStatus { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// JSON数据
        /// </summary>
        public string Json { get; set; }
    }

    /// <summary>
    /// 退单同步批次
    /// </summary>
    public class RaldalinRefundBillJobbatch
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

    /// <summary>
    /// 同步退单日志
    /// </summary>
    public class RaldalinRefundBillLog
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 店铺Id
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// 退单编号
        /// </summary>
        public string RefundNo { get; set; }

        /// <summary>
        /// ERP退单编号
        /// </summary>
        public string ErpRefundNo { get; set; }

        /// <summary>
        /// ERP创建退单失败状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 同步内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Desc { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime UpdateTime { get; set; }

        /// <summary>
        /// 批次Id
        /// </summary>
        public int JobbatchId { get; set; }

        /// <summary>
        /// 同步次数
        /// </summary>
        public int SyncCount { get; set; }
    }
}
