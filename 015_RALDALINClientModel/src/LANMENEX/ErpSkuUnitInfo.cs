namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// Erp Sku信息返回实体
    /// </summary>
    public class ErpSkuUnitInfo
    {
        /// <summary>
        /// /erp 货品Id
        /// </summary>
        public string skuId { get; set; }

        /// <summary>
        /// erp skuCode
        /// </summary>
        public string skuCode { get; set; }

        /// <summary>
        /// erp货品名称
        /// </summary>
        public string skuName { get; set; }

        /// <summary>
        ///erp 单位名称
        /// </summary>
        public string skuUnitName { get; set; }

        /// <summary>
        /// erp 单位比例，商品的skuCode、unit（标准单位）、unitRate为联合主键
        /// </summary>
        public decimal skuUnitRate { get; set; }

        /// <summary>
        /// ec SkuId
        /// </summary>
        public string ecSkuId { get; set; }

        /// <summary>
        /// eccsku编码
        /// </summary>
        public string ecSkuCode { get; set; }

        /// <summary>
        /// ec名称
        /// </summary>
        public string ecSkuName { get; set; }

        /// <summary>
        ///erp条码 商品的skuCode、unit（标准单位）、unitRate为联合主键
        /// </summary>
        public string barCode { get; set; }
    }
}
