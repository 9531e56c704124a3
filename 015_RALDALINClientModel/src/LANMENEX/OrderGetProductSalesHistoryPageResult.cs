namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 分页返回结果集
    /// </summary>
    public class OrderGetProductSalesHistoryPageResult: ApiPageResult<OrderGetProductSalesHistoryResult>
    {
       /// <summary>
       /// 计量单位
       /// </summary>
        public string unit { get; set; }

        /// <summary>
        /// 平均售单价
        /// </summary>
        public decimal averagePrice { get; set; }

        /// <summary>
        /// 最高售单价
        /// </summary>
        public decimal maxPrice { get; set; }

        /// <summary>
        /// 最低售单价
        /// </summary>
        public decimal minPrice { get; set; } 
    }
}
