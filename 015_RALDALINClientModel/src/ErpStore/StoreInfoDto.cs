namespace RALDALIN.Client.Model.ErpStore
{
    /// <summary>
    /// Online shop store linked to an ERP trading party by code.
    /// </summary>
    public class StoreInfoDto
    {
        /// <summary>
        /// 电商店铺Id
        /// </summary>
        public string EcShopStoreID { get; set; }
        /// <summary>
        /// 电商店铺编码
        /// </summary>
        public string EcShopStoreNo { get; set; }
        /// <summary>
        /// 电商店铺名称
        /// </summary>
        public string EcShopStoreName { get; set; }
        /// <summary>
        /// ERP往来户编码
        /// </summary>
        public string ErpBtypeNo { get; set; }
    }
}
