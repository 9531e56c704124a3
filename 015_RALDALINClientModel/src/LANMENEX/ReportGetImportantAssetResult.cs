namespace RALDALIN.Client.Model.LANMENEX {
    /// <summary>
    /// Asset overview for one query. All four figures are decimal, so a value that is missing from
    /// the payload deserializes as 0 rather than null.
    /// </summary>
    public class ReportGetImportantAssetResult {
        /// <summary>
        /// 资金余额
        /// </summary>
        public decimal moneyBalance { get; set; }
        /// <summary>
        /// 商品数据
        /// </summary>
        public decimal stockBalance { get; set; }
        /// <summary>
        /// 客户欠款
        /// </summary>
        public decimal customerOwe { get; set; }
        /// <summary>
        /// 供应商欠款
        /// </summary>
        public decimal supplierOwe { get; set; }
    }
}
