/*
 * Item of the list returned by GetProduct and GetProductBySkuNo: id and code.
 */
namespace RALDALIN.SDK.SELDAZO.Model
{
    public class ProductResult
    {
        public string Product_Id { get; set; }
        public string ProductCode { get; set; }
    }
}
