using Newtonsoft.Json;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：“网上销售”的退货订单明细
    /// </summary>
    public class ReturnOrderDetailRequest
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
        /// 退货价
        /// </summary>
        [JsonProperty(PropertyName = "退货价")]
        public decimal ReturnPrice { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        [JsonProperty(PropertyName = "退货数量")]
        public decimal ReturnNumber { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        [JsonProperty(PropertyName = "退货金额")]
        public decimal RefundAmount { get; set; }
    }
}
