/*
 * Stock query for the real-time stock interface; the JsonProperty names are the field names the
 * ERP receives. BaseApi.GetGoodsStock splits Details by CorporateInstitutions and sends one
 * request per organization.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：“网上销售”的单据商品实时库存参数定义
    /// </summary>
    public class GoodsStockRequest
    {
        /// <summary>
        /// 明细
        /// </summary>
        [JsonProperty(PropertyName = "明细")]
        public List<GoodsStockDetailRequest> Details { get; set; }
    }
    public class GoodsStockDetailRequest
    {
        /// <summary>
        /// 公司机构
        /// </summary>
        [JsonProperty(PropertyName = "公司机构")]
        public string CorporateInstitutions { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        [JsonProperty(PropertyName = "商品编号")]
        public string GoodsNumber { get; set; }
    }
}
