/*
 * Holds one SKU's price for a customer type and unit, all as strings.
 */
namespace RALDALIN.Client.Model.APIParam
{
    public class ParamProductTypePrice
    {
        public string skuId { get; set; }
        public string customerTypeId { get; set; }
        public string price { get; set; }
        public string unit { get; set; }
    }
}
