/*
 * Paged query filtering only by ERP product name and number.
 */
namespace RALDALIN.Client.Model.QueryParam
{
    public class QueryUnSyncPreSalePriceParam : QueryPageParam
    {
        public string ErpProductName { get; set; }
        public string ErpProductNo { get; set; }
    }
}
