using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 货品价格查询参数
    /// </summary>
    public class PtypePriceQueryParam
    {
        /// <summary>
        /// 电商Erp货品Id
        /// </summary>
        public string ecProductId { get; set; }

        /// <summary>
        /// 电商Erp货品Sku Id
        /// </summary>
        public string ecSkuId { get; set; }

        /// <summary>
        /// 查询价格类型 0
        /// </summary>
        public int PriceType { get; set; }

        /// <summary>
        /// 查询指定单位的数量
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        ///shopId
        /// </summary>
        public int shopId { get; set; }
    }
}
