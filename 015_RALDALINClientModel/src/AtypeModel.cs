namespace RALDALIN.Client.Model
{
    /// <summary>
    /// Province (area) record from the ERP, linked to a storefront shop. A parid of a higher
    /// province forms the tree, and sonnum holds the child count.
    /// </summary>
    public class AtypeModel
    {
        /// <summary>
        /// 省区ID
        /// </summary>
        public string aTypeId { get; set; }

        /// <summary>
        ///    省区编号
        /// </summary>
        public string aRec { get; set; }

        /// <summary>
        /// 省区名称
        /// </summary>
        public string aFullname { get; set; }

        /// <summary>
        /// 上级省区ID
        /// </summary>
        public string parid { get; set; }

        /// <summary>
        /// 拼音码
        /// </summary>
        public string aUserCode { get; set; }

        /// <summary>
        /// 子集
        /// </summary>
        public int sonnum { get; set; }

        /// <summary>
        /// 终端店铺ID
        /// </summary>
        public string EcShopAID { get; set; }

        /// <summary>
        /// 终端店铺编号
        /// </summary>
        public string EcShopANo { get; set; }

        /// <summary>
        /// 终端店铺名称
        /// </summary>
        public string EcShopAName { get; set; }
        /// <summary>
        ///   店铺Id
        /// </summary>
        public int shopId { get; set; }
    }
}
