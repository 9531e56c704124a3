namespace RALDALIN.Client.Model
{
    /// <summary>
    /// One component of a combo product with its unit, price, quantity and line total. Total is
    /// stored as given and not worked out from Price times Qty.
    /// </summary>
    public class ComboPtypeInfo : PtypeInfo
    {
        /// <summary>
        /// 单位
        /// </summary>
        public int Unit { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Qty { get; set; }
        /// <summary>
        /// 总金额
        /// </summary>
        public decimal Total { get; set; }
    }
}
