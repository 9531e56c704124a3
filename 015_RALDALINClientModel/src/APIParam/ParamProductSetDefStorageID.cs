/*
 * Sends a batch of default-warehouse assignments. The wrapper holds a list, and each entry ties an
 * external ID, a product ID and a SKU ID to one warehouse ID, all as strings.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    public class ParamProductSetDefStorageID
    {
        public List<ProductDefStorageID> List { get; set; }
    }

    public class ProductDefStorageID
    {
        /// <summary>
        /// 外部ID
        /// </summary>
        public string EcShopOutID { get; set; }

        /// <summary>
        /// 商品ID
        /// </summary>
        public string EcShopProductId { get; set; }

        /// <summary>
        /// skuID
        /// </summary>
        public string EcShopSkuId { get; set; }

        /// <summary>
        /// 仓库ID
        /// </summary>
        public string EcShopStorageID { get; set; }
    }
}
