using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    ///  支付单同步日志
    /// </summary>
    public class RALDALINPaymentLog
    {
        /// <summary>
        /// Empty constructor. Every field starts at its default, so createTime and updateTime are
        /// DateTime.MinValue until set.
        /// </summary>
        public RALDALINPaymentLog()
        {

        }
        /// <summary>
        ///主键Id
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 店铺Id
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 支付单号
        /// </summary>
        public string payNo { get; set; }

        /// <summary>
        /// erp支付单号
        /// </summary>
        public string ErpPayNO { get; set; }

        /// <summary>
        /// erp创建支付单状态
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// 是否同步成功
        /// </summary>
        public int syncStatus { get; set; }

        /// <summary>
        /// 同步内容
        /// </summary>
        public string content { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string desc { get; set; }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime createTime { get; set; }

        /// <summary>
        /// 批次Id
        /// </summary>
        public int JobbatchId { get; set; }

        /// <summary>
        /// 同步次数
        /// </summary>
        public int syncCount { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public DateTime updateTime { get; set; }

        /// <summary>
        /// 反馈信息
        /// </summary>
        public string  message { get; set; }
    }
}
