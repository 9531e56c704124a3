namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 资产分布
    /// </summary>
    public class ReportGetAssetDistributionResult
    {
        /// <summary>
        /// 库存物洗金额
        /// </summary>
        public decimal stockAmount { get; set; }

        /// <summary>
        /// 应收账款
        /// </summary>
        public decimal ARTotal { get; set; }

        /// <summary>
        /// 现金&存款
        /// </summary>
        public decimal cashDeposit { get; set; }

        /// <summary>
        /// 资产总计
        /// </summary>
        public decimal totalAssets
        {
            // Computed on every read and never stored. For example, 500 + 300 + 200 = 1000.
            get { return stockAmount + ARTotal + cashDeposit; }
        }
    }
}
