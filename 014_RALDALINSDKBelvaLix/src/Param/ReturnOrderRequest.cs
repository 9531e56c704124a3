/*
 * Builds the body of a return-order request, which Json.NET writes with Chinese key names from
 * JsonProperty attributes. It carries institution, online sales order number, merchant, receiving
 * address, remarks and per-line details.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALDALIN.SDK.BelvaLix.Param
{
    public class ReturnOrderRequest
    {


        [JsonProperty(PropertyName = "公司机构")]
        public string CorporateInstitutions { get; set; }

        [JsonProperty(PropertyName = "网上销售单号")]
        public string OnlineSalesOrderNumber { get; set; }

        [JsonProperty(PropertyName = "客商编号")]
        public string BusinessNumber { get; set; }

        [JsonProperty(PropertyName = "客商名称")]
        public string MerchantName { get; set; }

        [JsonProperty(PropertyName = "收货地址编号")]
        public string ReceivingAddressNumber { get; set; }

        [JsonProperty(PropertyName = "收货地址名称")]
        public string ReceivingAddressName { get; set; }

        [JsonProperty(PropertyName = "退货备注")]
        public string ReturnRemarks { get; set; }

        /// <summary>
        /// With default Json.NET settings, a null list is written as a null value rather than left
        /// out.
        /// </summary>
        [JsonProperty(PropertyName = "明细")]
        public List<ReturnOrderDetailRequest> Details { get; set; }


    }
}
