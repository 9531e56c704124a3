namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 客户营业情况返回参数对象
    /// </summary>
    public class ReportGetCustomerBizInfoListPageResult : ApiPageResult<ReportGetCustomerBizInfoListResult>
    {
        /// <summary>
        /// 客户累计销售次数
        /// </summary>
        public decimal salesNumTotal { get; set; }
        /// <summary>
        /// 笔数
        /// </summary>
        public int billNumTotal { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal salesAmountTotal { get; set; }
        /// <summary>
        /// 含税金额
        /// </summary>
        public decimal salesAmountTaxedTotal { get; set; }
        /// <summary>
        /// 毛利润
        /// </summary>
        public decimal grossProfitTotal { get; set; }
        /// <summary>
        /// 当月订单数量
        /// </summary>
        public decimal currentMonthBillNumTotal { get; set; }
        /// <summary>
        /// 当月订单金额
        /// </summary>
        public decimal currentMonthBillAmountTotal { get; set; }
        /// <summary>
        /// 上月订单数量
        /// </summary>
        public decimal pastMonthBillNumTotal { get; set; }
        /// <summary>
        /// 上月订单金额
        /// </summary>
        public decimal pastMonthBillAmountTotal { get; set; }
        /// <summary>
        /// 应收账款
        /// </summary>
        public decimal arTotal { get; set; }
    }
}
