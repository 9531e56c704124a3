/*
 * Request body for a price lookup: header fields for one bill plus the list of products to price,
 * serialized with Json.NET.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RALDALIN.Client.Model.LANMENEX
{
    /// <summary>
    /// 根据往来户查询商品价格
    /// </summary>
    public class BillPTypePriceParam
    {
        /// <summary>
        /// The JsonProperty attribute maps OwnerName to the JSON key owner.
        /// </summary>
        [JsonProperty("owner")]
        public string OwnerName { get; set; }//owner
        public string orderTypeCode { get; set; }//orderTypeCode
        public string billDate { get; set; }//billDate
        public string userNo { get; set; }
        public string userType { get; set; }
        public string warehouseNo { get; set; }
        public string warehouseName { get; set; }

        /// <summary>
        /// Each entry identifies one product by skuId, skuNo and skuName.
        /// </summary>
        public List<BillPTypeListParam> products { get; set; }//products

    }
}
