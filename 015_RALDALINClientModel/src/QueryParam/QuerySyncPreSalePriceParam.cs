/*
 * Paged query for pre-sale prices, filtered by ERP product name and number and by price type.
 */
namespace RALDALIN.Client.Model.QueryParam
{
    public class QuerySyncPreSalePriceParam : QueryPageParam
    {
        public string ErpProductName { get; set; }
        public string ErpProductNo { get; set; }
        /// <summary>
        /// 价格类型 0明细价格，10基准价格
        /// </summary>
        public int PriceType { get; set; }
    }
}
