namespace RALDALIN.Client.Model.APIResult
{
    /// <summary>
    /// Result of a product update, keyed by outID so the caller can match each reply to the row it
    /// sent.
    /// </summary>
    public class UpdateProductResult
    {
        /// <summary>
        /// 外部编号
        /// </summary>
        public string outID { get; set; }
        /// <summary>
        /// productID
        /// </summary>
        public string productID { get; set; }
        /// <summary>
        /// skuID
        /// </summary>
        public string skuID { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit { get; set; }
        /// <summary>
        /// 更新状态
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string message { get; set; }
    }
}
