namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 滞销商品
    /// </summary>
    public class ReportGetBigDataUnsaleProduct
    {
        /// <summary>
        /// 商品货号
        /// </summary>
        public string productNo { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string productName { get; set; }

        /// <summary>
        /// 库存
        /// </summary>
        public decimal stockQty { get; set; }

        /// <summary>
        /// 滞销天数
        /// </summary>
        public int unsaleDays { get; set; }
    }
}
