namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// 商品 批量添加商品 分类
    /// </summary>
    public class ProductBatchAddCategoryResult
    {
        /// <summary>
        /// 分类ID
        /// </summary>
        public string categoryId { get; set; }

        /// <summary>
        /// 分类编号
        /// </summary>
        public string categoryCode { get; set; }

        /// <summary>
        /// 分类名称
        /// </summary>
        public string categoryName { get; set; }

        /// <summary>
        /// 操作状态码(200:操作成功)
        /// </summary>
        public int state { get; set; }

        /// <summary>
        /// 结果提示
        /// </summary>
        public string message { get; set; }
    }
}
