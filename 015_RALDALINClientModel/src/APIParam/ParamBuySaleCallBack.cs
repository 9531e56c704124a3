using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    /// <summary>
    /// 采购入库单回传
    /// </summary>
    public class ParamBuyCallBack
    {
        /// <summary>
        /// WMS订单号
        /// </summary>
        public string WMSBillNo { get; set; }

        /// <summary>
        /// ERP单号
        /// </summary>
        public string ERPBillNo { get; set; }

        /// <summary>
        /// 执行明细列表
        /// </summary>
        public List<ParamBuyCallBackDetail> detail { get; set; }

        /// <summary>
        /// 执行备注
        /// </summary>
        public string remark { get; set; }
    }

    /// <summary>
    /// 单据行执行内容反馈
    /// </summary>
    public class ParamBuyCallBackDetail
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string skuNo { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public string qty { get; set; }
    }

    /// <summary>
    /// 销售出库单回传
    /// </summary>
    public class ParamSaleCallBack
    {
        /// <summary>
        /// WMS订单号
        /// </summary>
        public string WMSBillNo { get; set; }

        /// <summary>
        /// ERP单号
        /// </summary>
        public string ERPBillNo { get; set; }

        /// <summary>
        /// TMS单号
        /// </summary>
        public string TMSBillNo { get; set; }

        /// <summary>
        /// 执行明细列表
        /// </summary>
        public List<ParamSaleCallBackDetail> detail { get; set; }

        /// <summary>
        /// 执行备注
        /// </summary>
        public string remark { get; set; }
    }

    /// <summary>
    /// 销售单据行执行内容反馈
    /// </summary>
    public class ParamSaleCallBackDetail
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string skuNo { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public string qty { get; set; }
    }
}
