namespace RALDALIN.Client.Model.ErpStore
{
    /// <summary>
    /// Online shop supplier linked to an ERP trading party by code.
    /// </summary>
    public class SupplierInfoDto
    {
      
        /// <summary>
        /// 电商供应商Id
        /// </summary>
        public string EcShopSupplierID { get; set; }
        /// <summary>
        /// 电商供应商编码
        /// </summary>
        public string EcShopSupplierNo { get; set; }
        /// <summary>
        /// 电商供应商名称
        /// </summary>
        public string EcShopSupplierName { get; set; }
        /// <summary>
        /// ERP往来户编码
        /// </summary>
        public string ErpBtypeNo { get; set; }
    }
}
