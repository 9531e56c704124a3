namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// One category row of the category analysis. Every figure, counts included, is a string and
    /// must be parsed before it can be summed or sorted as a number.
    /// </summary>
    public class ReportGetProductCategoryAnalysisResult
    {
        /// <summary>
        /// 商品类别Id
        /// </summary>
        public string categoryId { get; set; }
        /// <summary>
        /// 商品类别编码
        /// </summary>
        public string categoryNo { get; set; }
        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string categoryName { get; set; }
        /// <summary>
        /// 分类销售数量
        /// </summary>
        public string categorySalesNum { get; set; }
        /// <summary>
        /// 单据笔数
        /// </summary>
        public string categoryBillNum { get; set; }
        /// <summary>
        /// 分类销售总额
        /// </summary>
        public string categorySalesTotal { get; set; }

    }
}
