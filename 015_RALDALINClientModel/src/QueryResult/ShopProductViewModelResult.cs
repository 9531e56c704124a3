/*
 * A shop product row plus a reason message. ProductMatchResult lists its failures with this type.
 */
namespace RALDALIN.Client.Model.QueryResult
{
    public class ShopProductViewModelResult: RALDALIN.Client.Model.ShopProduct.ShopProductInfoDto
    {
        /// <summary>
        /// 原因
        /// </summary>
        public string Message { get; set; }
    }
}
