using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Logistics result for one merchant order, which may carry several waybills.
    /// </summary>
    public class ResultLogisticsInfo
    {
        /// <summary>
        /// 商户订单号
        /// </summary>
        public string OrderNo { get; set; }
        /// <summary>
        /// 陆运运单号
        /// </summary>
        public string LogisticsOrderNo { get; set; }
        /// <summary>
        /// 物流信息列表
        /// </summary>
        public List<WayBill> WayBills { get; set; }
    }


    /// <summary>
    ///  物流信息
    /// </summary>
    public class WayBill
    {
        /// <summary>
        /// 快递公司编码
        /// </summary>
        public string ExpressCode { get; set; }

        /// <summary>
        /// 快递公司名称
        /// </summary>
        public string ExpressName { get; set; }

        /// <summary>
        /// 快递单号
        /// </summary>
        public string ExpressNo { get; set; }
        /// <summary>
        /// 订单当前状态
        /// 0在途中、1已揽收、2疑难、3已签收、 4退签、5派件中、6退回
        /// </summary>
        public string OrderStatus { get; set; }
        /// <summary>
        /// 轨迹集合
        /// </summary>
        public List<Tracking> Trackings { get; set; }

    }


    /// <summary>
    /// 跟踪信息
    /// </summary>
    public class Tracking
    {
        /// <summary>
        /// 节点短描述
        /// </summary>
        public string NodeDesc { get; set; }

        /// <summary>
        /// 轨迹完整长描述
        /// </summary>
        public string NodeFullDesc { get; set; }

        /// <summary>
        /// 轨迹「格林尼治」时间
        /// </summary>
        public string AcceptTime { get; set; }

        /// <summary>
        /// 始发仓库号
        /// </summary>
        public string FromWarehouseCode { get; set; }

        /// <summary>
        /// 始发仓库
        /// </summary>
        public string FromWarehouseName { get; set; }
        /// <summary>
        /// 始发城市
        /// </summary>
        public string FromCity { get; set; }

        /// <summary>
        /// 目的城市
        /// </summary>
        public string NextCity { get; set; }
    }
}
