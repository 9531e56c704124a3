/*
 * Builds the JSON body for updating an EC order and its line items with Newtonsoft.Json.
 * Properties marked JsonIgnore are kept on the objects but left out of the serialized output.
 * These include the ERP order ID and number and the ERP product name and number. itemsQty is
 * computed from orderItems rather than set, so it matches the list being sent. Amounts and
 * quantities are strings, written exactly as the caller formats them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RALDALIN.Client.Model.APIParam
{
    public class ParamUpdateEcOrderIndex
    {
        /// <summary>
        /// UpdataTag, erpOrderId and erpOrderNo are skipped by the serializer, so setting them
        /// changes nothing in the request body.
        /// </summary>
        [JsonIgnore]
        public string UpdataTag { get; set; }

        [JsonIgnore]
        public string erpOrderId { get; set; }

        [JsonIgnore]
        public string erpOrderNo { get; set; }

        public string orderID { get; set; }

        public string userID { get; set; }

        /// <summary>
        /// Derived, not stored: three items give 3, and a null orderItems gives 0 instead of
        /// throwing. Newtonsoft still writes it because it has a public getter.
        /// </summary>
        public int itemsQty => orderItems?.Count ?? 0;

        public string addName { get; set; }

        public string addProvince { get; set; }

        public string addCity { get; set; }

        public string addDistrict { get; set; }

        public string addStreet { get; set; }

        public string addAddr { get; set; }

        public string addZip { get; set; }

        public string addTel { get; set; }

        public string addMobile { get; set; }

        public string dlyFee { get; set; }

        public string itemsFee { get; set; }

        public string pmtFee { get; set; }

        public string couponFaceValue { get; set; }

        public string finalFee { get; set; }

        public string payStatus { get; set; }

        public string buyerMemo { get; set; }

        public string sellerMemo { get; set; }

        public string payMent { get; set; }

        public string payMannerID { get; set; }

        public string taxcompany { get; set; }

        public string taxFee { get; set; }

        public string dlyCorpCode { get; set; }

        public string waybill { get; set; }

        public string salesmanID { get; set; }

        public string StorageId { get; set; }

        /// <summary>
        /// Each item has its own orderID, and nothing here copies the header orderID into the
        /// items, so callers set both.
        /// </summary>
        public List<ParamUpdateEcOrderItem> orderItems { get; set; }

        public List<object> customizeFields { get; set; }
    }

    public class ParamUpdateEcOrderItem
    {
        /// <summary>
        /// This and the next three properties are left out of each serialized item, so the ERP
        /// product name and number, productType and erpOrderId never reach the body.
        /// </summary>
        [JsonIgnore]
        public string ErpProductName { get; set; }

        [JsonIgnore]
        public string ErpProductNo { get; set; }

        [JsonIgnore]
        public string productType { get; set; }

        [JsonIgnore]
        public string erpOrderId { get; set; }

        public string orderID { get; set; }

        public string orderItemID { get; set; }

        public string skuId { get; set; }

        public string productID { get; set; }

        public string cost { get; set; }

        public string pmtFee { get; set; }

        public string couponFaceValue { get; set; }

        public string mktPrice { get; set; }

        public string price { get; set; }

        public string taxedPrice { get; set; }

        public string disPrice { get; set; }

        public string qty { get; set; }

        public string deliverQty { get; set; }

        public string unit { get; set; }

        public string maxMktPrice { get; set; }

        public string maxPrice { get; set; }

        public string maxTaxedPrice { get; set; }

        public string maxQty { get; set; }

        public string maxUnitRate { get; set; }

        public string maxUnit { get; set; }
        /// <summary>
        /// 销售总价
        /// </summary>
        public string mktTotal { get; set; }
        /// <summary>
        /// net侧实际售价
        /// </summary>
        public string total { get; set; }

        public string taxedTotal { get; set; }

        public string StorageId { get; set; }

        public string buyerMemo { get; set; }
    }
}
