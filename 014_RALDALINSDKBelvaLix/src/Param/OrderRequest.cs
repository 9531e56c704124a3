using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALDALIN.SDK.BelvaLix.Param
{
    /// <summary>
    /// 易BaseERP：“网上销售”的订单参数定义
    /// </summary>
    public class OrderRequest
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
        /// <summary>
        /// 客商编号
        /// </summary>
        [JsonProperty(PropertyName = "客商编号")]
        public string BusinessNumber { get; set; }
        /// <summary>
        /// 客商名称
        /// </summary>
        [JsonProperty(PropertyName = "客商名称")]
        public string MerchantName { get; set; }
        /// <summary>
        /// 收货地址编号
        /// </summary>
        [JsonProperty(PropertyName = "收货地址编号")]
        public string ReceivingAddressNumber { get; set; }
        /// <summary>
        /// 收货地址名称
        /// </summary>
        [JsonProperty(PropertyName = "收货地址名称")]
        public string ReceivingAddressName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        [JsonProperty(PropertyName = "备注")]
        public string Remarks { get; set; }
        /// <summary>
        /// 明细
        /// </summary>
        [JsonProperty(PropertyName = "明细")]
        public List<OrderDetailRequest> Details { get; set; }
    }
}
