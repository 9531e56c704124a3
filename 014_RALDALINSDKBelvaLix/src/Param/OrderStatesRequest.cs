using Newtonsoft.Json;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：网上销售管理查询订单状态
    /// </summary>
    public class OrderStatesRequest
    {
        /// <summary>
        /// 公司机构
        /// </summary>
        [JsonProperty(PropertyName = "公司机构")]
        public string CorporateInstitutions { get; set; }
        /// <summary>
        /// 网上销售单号
        /// </summary>
        [JsonProperty(PropertyName = "网上销售单号")]
        public string OnlineSalesOrderNumber { get; set; }
    }
}
