namespace RALDALIN.Client.Model.ShopProduct
{
    /// <summary>
    /// Online-shop SKU together with its ERP product. Owner fields identify the trading partner the
    /// SKU belongs to.
    /// </summary>
    public class ShopProductInfoDto
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public string ErpProductID { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string ErpProductName { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string ErpProductNo { get; set; }

        /// <summary>
        /// 电商商品ID
        /// </summary>
        public string EcShopProductID { get; set; }

        /// <summary>
        /// 商品sku编码
        /// </summary>
        public string EcShopSkuNo { get; set; }

        /// <summary>
        /// 商品sku名称
        /// </summary>
        public string EcShopSkuName { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string EcShopSpecification { get; set; }

        /// <summary>
        /// 往来单位ID
        /// </summary>

        public string OwnerID { set; get; }

        /// <summary>
        /// 往来单位编码
        /// </summary>
        public string OwnerNo { set; get; }

        /// <summary>
        /// 往来单位名称
        /// </summary>
        public string OwnerName { set; get; }
        /// <summary>
        /// 电商skuId
        /// </summary>
        public string EcShopSkuID { get; set; }
    }
}
