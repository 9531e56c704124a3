namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 排序类型
    /// </summary>
    public enum OrderGetProductSalesHistoryType
    {
        /// <summary>
        /// 单据日期降序
        /// </summary>
        BillDateDesc,

        /// <summary>
        /// 单据日期
        /// </summary>
        BillDate,

        /// <summary>
        /// 数量降序
        /// </summary>
        QtyDesc,

        /// <summary>
        /// 数量
        /// </summary>
        Qty,

        /// <summary>
        /// 单价降序
        /// </summary>
        PriceDesc,

        /// <summary>
        /// 单价
        /// </summary>
        Price,
        saleNum = 6,
    }
}
