namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 结果集
    /// </summary>
    public class OrderGetProductSalesHistoryResult
    {
        /// <summary>
        /// 订单主表ID
        /// </summary>
        public string  orderId { get; set; }

        /// <summary>
        /// 单据日期
        /// </summary>
        public string orderDate { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string orderCode { get; set; }

        /// <summary>
        /// ERP货品ID
        /// </summary>
        public string skuId { get; set; }

        /// <summary>
        /// ERP货品编码
        /// </summary>
        public string skuNo { get; set; }

        /// <summary>
        /// ERP货品名称
        /// </summary>
        public string skuName { get; set; }



        /// <summary>
        /// Online shop SKU id, code and name, matched to the ERP sku fields above.
        /// </summary>
        public string ecShopSkuID { get; set; }


        public string ecShopSkuNo { get; set; }

        /// <summary>
        /// Quantity, total and average price below are strings and must be parsed before any
        /// arithmetic.
        /// </summary>
        public string ecShopSkuName { get; set; }


        /// <summary>
        /// 单位
        /// </summary>
        public string skuUnit { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public string skuQty { get; set; }

        /// <summary>
        /// 销售总额
        /// </summary>
        public string skuTotal { get; set; }

        /// <summary>
        /// 销售均价
        /// </summary>
        public string skuAveragePrice { get; set; }

    }
}
