namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Values run 0 to 5 in pairs, with each even value ascending and the next odd value descending
    /// on the same measure, so SaleNum 0 pairs with SaleNumDesc 1.
    /// </summary>
    public enum ReportGetProductAnalysisSortType
    {
        /// <summary>
        /// 销售数量升序
        /// </summary>
        [System.ComponentModel.Description("销售数量升序")]
        SaleNum = 0,
        /// <summary>
        /// 销售数量降序
        /// </summary>
        [System.ComponentModel.Description("销售数量降序")]
        SaleNumDesc = 1,
        /// <summary>
        /// 单据数量升序
        /// </summary>
        [System.ComponentModel.Description("单据数量升序")]
        BillNum = 2,
        /// <summary>
        /// 单据数量降序
        /// </summary>
        [System.ComponentModel.Description("单据数量降序")]
        BillNumDesc = 3,
        /// <summary>
        /// 销售金额升序
        /// </summary>
        [System.ComponentModel.Description("销售金额升序")]
        SaleTotal = 4,
        /// <summary>
        /// 销售金额降序
        /// </summary>
        [System.ComponentModel.Description("销售金额降序")]
        SaleTotalDesc = 5
    }
}
