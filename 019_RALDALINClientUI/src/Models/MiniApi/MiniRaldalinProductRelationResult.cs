namespace RALDALIN.Client.UI.Models.MiniApi
{
    /// <summary>
    /// 商品的关系{货号,电商商品ID,款号，电商SKU}
    /// </summary>
    public class MiniRaldalinProductRelationResult
    {
        /// <summary>
        /// ERP商品ID-货号
        /// </summary>
        public string erpProductId { get; set; }
        /// <summary>
        /// ERP商品NO-款号
        /// </summary>
        public string erpProductNo { get; set; }
        /// <summary>
        /// ERP商品Name
        /// </summary>
        public string erpProductName { get; set; }
        /// <summary>
        /// 电商 SKU
        /// </summary>
        public string ecProductNo { get; set; }
        /// <summary>
        /// 电商商品Name
        /// </summary>
        public string ecProductName { get; set; }

    }
}
