/*
 * Input for product matching: shop SKU rows plus a shop ID.
 */
using RALDALIN.Client.Model.ShopProduct;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.QueryParam
{
    public class ProductMatchParam
    {
        public List<ShopProductInfoDto> ShopSkus { get; set; }
        public int shopId { get; set; }
    }
}
