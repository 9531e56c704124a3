using Newtonsoft.Json;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：“网上销售”的订单明细
    /// </summary>
    public class OrderDetailRequest
    {
        /// <summary>
        /// 网上销售单行号
        /// </summary>
        [JsonProperty(PropertyName = "网上销售单行号")]
        public int OnlineSalesLineNumber { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        [JsonProperty(PropertyName = "商品编号")]
        public string GoodNumber { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        [JsonProperty(PropertyName = "商品名称")]
        public string GoodsName { get; set; }
        /// <summary>
        /// 销售价
        /// </summary>
        [JsonProperty(PropertyName = "销售价")]
        public decimal SalesPrice { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        [JsonProperty(PropertyName = "数量")]
        public decimal Number { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        [JsonProperty(PropertyName = "金额")]
        public decimal Price { get; set; }
    }
}
