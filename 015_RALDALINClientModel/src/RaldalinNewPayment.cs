using System;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// 支付单信息
    /// </summary>
    public class RaldalinNewPayment
    {
        /// <summary>
        /// 表记录Id
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 店铺ID
        /// </summary>
        public int shopID { get; set; }

        /// <summary>
        /// 支付交易号
        /// </summary>
        public string payID { get; set; }
        /// <summary>
        /// 支付单号
        /// </summary>
        public string payNO { get; set; }
        /// <summary>
        /// 用户编号
        /// </summary>
        public string userCode { get; set; }
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// Erp支付单号
        /// </summary>
        public string erpPayNo { get; set; }

        /// <summary>
        /// 订单总价
        /// </summary>
        public decimal money { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string payMent { get; set; }
        /// <summary>
        /// 支付回传单号
        /// </summary>
        public string payCallbackNumber { get; set; }

        /// <summary>
        /// 支付类型名称
        /// </summary>
        public string bizTypeName { get; set; }
        /// <summary>
        /// 订单创建时间
        /// </summary>
        public DateTime createTime { get; set; }
        /// <summary>
        /// Raw payment payload as received, kept alongside the parsed fields above.
        /// </summary>
        public string json { get; set; }
    }
}
