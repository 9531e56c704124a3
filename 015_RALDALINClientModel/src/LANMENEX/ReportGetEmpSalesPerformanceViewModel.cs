namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Online and offline totals and quantities are held separately. No combined figure is derived
    /// here.
    /// </summary>
    public class ReportGetEmpSalesPerformanceViewModel
    {
        /// <summary>
        /// 线上单总金额
        /// </summary>
        public decimal OnLineTotal { get; set; }
        /// <summary>
        /// 线上单总数量
        /// </summary>
        public decimal OnLineQty { get; set; }
        /// <summary>
        /// 线下单总金额
        /// </summary>
        public decimal OffLineTotal { get; set; }
        /// <summary>
        /// 线下单总数量
        /// </summary>
        public decimal OffLineQty { get; set; }
        /// <summary>
        /// 新增客户数
        /// </summary>
        public int addCustomerCount { get; set; }
        /// <summary>
        /// 购买客户数
        /// </summary>
        public int buyCustomerCount { get; set; }
    }

    /// <summary>
    /// 金额分布数据
    /// </summary>
    public class TotalDate
    {
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal Total { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string Date { get; set; }
    }

    /// <summary>
    /// 数量分布数据
    /// </summary>
    public class QtyDate
    {
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Qty { get; set; }
        /// <summary>
        /// 日期
        /// </summary>
        public string Date { get; set; }
    }

}
