/*
 * Request body for InboundOrderAdd, posted to api/inbound/order/add and signed with its JSON, made
 * of header fields plus a details list. Money and weight stay strings, while each detail's
 * quantity is an int.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.SELDAZO.ModelParam
{
    public class WMSParamInboundOrderAdd
    {
        public string trackingNumber { get; set; }
        public string statusText { get; set; }
        public string orderType { get; set; }
        public string consignorCode { get; set; }
        public string consignor_Id { get; set; }
        public string consignorName { get; set; }
        public string storage_Id { get; set; }
        public string storageName { get; set; }
        public string provider_Id { get; set; }
        public string providerCode { get; set; }
        public string providerShortName { get; set; }
        /// <summary>
        /// totalMoney and totalWeight are not computed from the details; the caller supplies both.
        /// </summary>
        public string totalMoney { get; set; }
        public string totalWeight { get; set; }
        public string userTrueName { get; set; }
        public string remark { get; set; }
        public string applyDate { get; set; }
        /// <summary>
        /// This list is null until set, as with any reference property.
        /// </summary>
        public List<WMSParamInboundOrderAddDetails> details { get; set; }
    }

    public class WMSParamInboundOrderAddDetails
    {
        public string productCode { get; set; }
        public string productName { get; set; }
        public string productModel { get; set; }
        public string productSpec { get; set; }
        /// <summary>
        /// This is an int, so an unset quantity is 0 rather than null.
        /// </summary>
        public int quantity { get; set; }
        public string purchasePrice { get; set; }
        public string smallUnit { get; set; }
        public string batchNumber { get; set; }
        public string remark { get; set; }
        public string sourceId { get; set; }

        public string sourceListID { get; set; }
    }
}
