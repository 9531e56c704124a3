using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 业务员客户营业统计返回参数对象
    /// </summary>
    public class ReportGetEmpSalesPerformanceListPageResult : ApiPageResult<ReportGetEmpSalesPerformanceListResult>
    {
        /// <summary>
        /// EC 员工累计销售数量
        /// </summary>
        public decimal salesNumTotal { get; set; }
        /// <summary>
        /// EC 员工笔数汇总
        /// </summary>
        public int billNumTotal { get; set; }
        /// <summary>
        /// EC 员工销售总额
        /// </summary>
        public decimal salesAmountTotal { get; set; }
        /// <summary>
        /// EC 员工未税总额
        /// </summary>
        public decimal salesAmountTaxedTotal { get; set; }
        /// <summary>
        /// 销售总毛利
        /// </summary>
        public decimal grossProfitTotal { get; set; }
    }
}
