namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 资金分布查询结果
    /// </summary>
    public class ReportGetMoneyDistributionResult
    {
        /// <summary>
        /// 现金
        /// </summary>
        public decimal stockCach { get; set; }
        /// <summary>
        /// 银行存款
        /// </summary>
        public decimal bankDeposit { get; set; }
    }
}
