namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// One page of employee sales rows plus totals for the whole query. Because the sums sit beside
    /// the list, they do not have to match the rows on the current page.
    /// </summary>
    public class ReportGetEmployeeSaleSummaryResult<T> : ApiPageResult<T>
    {
        /// <summary>
        /// 总件数
        /// </summary>
        public decimal qtyFactSum { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
        public decimal totalFactSum { get; set; }

        /// <summary>
        /// 总税额
        /// </summary>
        public decimal taxTotalFactSum { get; set; }
    }

    /// <summary>
    /// 获取员工销售汇总
    /// </summary>
    public class ReportGetEmployeeSaleSummary
    {
        /// <summary>
        /// 员工Id
        /// </summary>
        public string empId { get; set; }

        /// <summary>
        /// 员工编码
        /// </summary>
        public string empNo { get; set; }

        /// <summary>
        /// 员工名称
        /// </summary>
        public string empName { get; set; }

        /// <summary>
        /// 销售件数
        /// </summary>
        public decimal qtyFact { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal totalFact { get; set; }

        /// <summary>
        /// 销售税额
        /// </summary>
        public decimal taxTotalFact { get; set; }
    }
}
