using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// One SKU row of the product analysis. grossProfitRate is worked out on demand from
    /// grossProfit and skuSalesDiscountTotal unless a non-zero rate has been stored.
    /// </summary>
    public class ReportGetProductAnalysisResult
    {
        /// <summary>
        /// Backing value for grossProfitRate. 0 is treated as "not yet computed", so a real rate of
        /// exactly 0 is recomputed on every read.
        /// </summary>
        private decimal _grossProfitRate = 0;
        /// <summary>
        /// 中间库sku编码
        /// </summary>
        public string skuId { get; set; }
        /// <summary>
        /// 中间库sku编码
        /// </summary>
        public string skuNo { get; set; }
        /// <summary>
        /// 中间库sku名称
        /// </summary>
        public string skuName { get; set; }
        /// <summary>
        /// 弘象Erp　sku
        /// </summary>
        public string ecShopSkuID { get; set; }
        /// <summary>
        /// 弘象Erp　sku编码
        /// </summary>
        public string ecShopSkuNo { get; set; }
        /// <summary>
        /// 弘象Erp sku名称
        /// </summary>
        public string ecShopSkuName { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public string skuSalesNum { get; set; }
        /// <summary>
        /// 单据张数
        /// </summary>
        public int skuBillNum { set; get; }
        /// <summary>
        /// 销售合计 == 金额
        /// </summary>
        public decimal skuSalesTotal { set; get; }
        /// <summary>
        /// 未优惠前的金额
        /// </summary>
        public decimal skuSalesUNTotal { set; get; }
        /// <summary>
        /// 优惠后的金额
        /// </summary>
        public decimal skuSalesDiscountTotal { set; get; }

        /// <summary>
        /// 总金额
        /// </summary>
        public decimal skuSalesTaxedTotal { set; get; }
        /// <summary>
        /// 甸出成本
        /// </summary>
        public decimal costAmount { set; get; }
        /// <summary>
        /// 销售毛利
        /// </summary>
        public decimal grossProfit { set; get; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal grossProfitRate {
            get
            {
                // Once a non-zero rate is cached, later changes to grossProfit or
                // skuSalesDiscountTotal no longer affect the value returned.
                if ( this._grossProfitRate == 0)
                {
                    // Avoids dividing by zero. It returns 0 without caching, so the rate is
                    // computed once the total is set.
                    if (skuSalesDiscountTotal== 0)
                    {
                        return 0;
                    }
                    // Profit over discounted sales, kept to 4 decimal places. Example: grossProfit
                    // 25 and skuSalesDiscountTotal 80 give 0.3125.
                    this._grossProfitRate = (grossProfit / skuSalesDiscountTotal).ToKeepDecimalPlaces(4, true);
                }
                return this._grossProfitRate;
                 
            }
            set
            {
                // Setting 0 clears the cache, and the next read derives the rate again.
                this._grossProfitRate = value ;
            }
        }
        /// <summary>
        /// 商品排序
        /// </summary>
        public int sortNum { get; set; } 
    }

    /// <summary>
    /// Paged query for product analysis. The id lists and the time range are strings, passed on as
    /// given.
    /// </summary>
    public class ReportGetProductAnalysisParam : BasePageRequest
    {
        /// <summary>
        /// 客户编码
        /// </summary>
        public string ecCusIds { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string ecSkuIds { get; set; }
        /// <summary>
        ///  客户erpId（参考用）
        /// </summary>
        public  string erpCustomerId { set; get; }
        /// <summary>
        /// 客户编码（参考用）
        /// </summary>
        public string erpCustomerNo { set; get; }
        /// <summary>
        /// 弘象客户编码
        /// </summary>
        public string ecCustomerId { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>
        public string keyword { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        public string startTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public string endTime { get; set; }
        /// <summary>
        /// 单据类型（暂无意义）
        /// </summary>
        public string billType { get; set; }
        /// <summary>
        /// 按数量；按单据张数；按金额；按毛利
        /// </summary>
        public string sortType { set; get; }

        /// <summary>
        /// 通过classSort排序 已新增的为升序，未新增的为降序 默认0查询所有
        /// </summary>
        public int byEcSkuIdsSort { get; set; }

        /// <summary>
        /// Hide-zero switch, kept as an int rather than a bool.
        /// </summary>
        public int isHideZero { set; get; }
    }
    /// <summary>
    /// One page of product analysis rows. The totals cover the whole query, not only the rows in
    /// list.
    /// </summary>
    public class ReportGetProductAnalysisPageResult : ApiPageResult<ReportGetProductAnalysisResult>
    {
        /// <summary>
        /// 商品总数量
        /// </summary>
        public decimal salesNumTotal { set; get; }
        /// <summary>
        /// 单据总张数
        /// </summary>
        public int billNumTotal { set; get; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal salesAmountTotal { set; get; }

        /// <summary>
        /// 优惠后金额总和
        /// </summary>
        public decimal salesAmountTaxedTotal { set; get; }
        /// <summary>
        /// 毛利总和
        /// </summary>
        public decimal grossProfitTotal { set; get; }

    }
}
