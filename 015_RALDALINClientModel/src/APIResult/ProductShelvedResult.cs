namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// productIds is one string, not a list, so multiple ids come joined in the text.
    /// </summary>
    public class ProductShelvedResult
    {
        /// <summary>
        /// 商品Id
        /// </summary>
        public string productIds { get; set; }

        /// <summary>
        /// 状态码（200:操作成功）
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// 结果提示
        /// </summary>
        public string message { get; set; }
    }
}
