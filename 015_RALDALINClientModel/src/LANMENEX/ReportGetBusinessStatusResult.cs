namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 获取经营状况返回参数
    /// </summary>
    public class ReportGetBusinessStatusResult
    {
        /// <summary>
        /// 客户购买数量
        /// </summary>
        public int buyCustomerCount { get; set; }

        /// <summary>
        /// 月账单数量
        /// </summary>
        public int billCount { get; set; }

        /// <summary>
        /// 月账单金额统计
        /// </summary>
        public decimal billTotal { get; set; }

        /// <summary>
        /// 月收入额
        /// </summary>
        public decimal incomeMonth { get; set; }

        /// <summary>
        /// 总收入额
        /// </summary>
        public decimal incomeTotal { get; set; }

        /// <summary>
        /// 月支出额
        /// </summary>
        public decimal outlayMonth { get; set; }

        /// <summary>
        /// 总支出额
        /// </summary>
        public decimal outlayTotal { get; set; }

        /// <summary>
        /// 月赢利
        /// </summary>
        public decimal profitsMonth
        {
            // Computed on every read. For example, 8000 - 5000 = 3000, and the result is negative
            // when spending exceeds income.
            get { return incomeMonth - outlayMonth; }
        }

        /// <summary>
        /// 总赢利
        /// </summary>
        public decimal profitsTotal
        {
            // Same rule as profitsMonth, applied to the overall totals. For example, 20000 - 26000
            // = -6000.
            get { return incomeTotal - outlayTotal; }
        }
    }
}
