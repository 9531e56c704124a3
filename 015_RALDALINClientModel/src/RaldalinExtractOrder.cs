/*
 * An ERP order row kept for extraction and sync. It adds to the shared order header a sync state
 * and count, request and response text, the upload form of the order, and quantity, SKU, row and
 * total summaries split by sharing and brand. A second class carries only the ERP keys of an order
 * to delete.
 */
using System;

namespace RALDALIN.Client.Model
{
    public class RaldalinExtractOrder : RaldalinExtractOrderBase
    {
        public int Id { get; set; }

        public int ShopId { get; set; }

        public string OrderState { get; set; }

        public string OriginalInfo { get; set; }

        public int IsSync { get; set; }

        public int SyncCount { get; set; }

        /// <summary>
        /// Both timestamps default to the local DateTime.Now at the moment the object is
        /// constructed, so a row built without explicit times carries its creation instant.
        /// </summary>
        public DateTime UpdateTime { get; set; } = DateTime.Now;

        public DateTime CreateTime { get; set; } = DateTime.Now;

        public string Message { get; set; }

        public string ReqParam { get; set; }

        public string Response { get; set; }

        /// <summary>
        /// The full upload shape of the order; RaldalinUploadExtractOrder.Copy goes the other way,
        /// building a RaldalinExtractOrder from that shape.
        /// </summary>
        public RaldalinUploadExtractOrder UploadExtractOrder { get; set; }

        public decimal DetailQty { get; set; }

        public int DetailSkuCount { get; set; }

        public int DetailRowCount { get; set; }

        public decimal DetailTotal { get; set; }

        public int ShareStatus { get; set; }

        public decimal SharedDetailQty { get; set; }

        public decimal SharedDetailTotal { get; set; }

        public int SharedSkuCount { get; set; }

        public int SharedDetailRowCount { get; set; }


        public decimal UnShareBrandQty { get; set; }

        public decimal UnShareBrandTotal { get; set; }

        public int UnShareBrandSkuCount { get; set; }

        public int UnShareBrandRowCount { get; set; }

        public decimal SharedUnBrandQty { get; set; }

        public decimal SharedUnBrandTotal { get; set; }

        public int SharedUnBrandSkuCount { get; set; }

        public int SharedUnBrandRowCount { get; set; }
        public string Dataversion { get; set; }
    }

    public class RaldalinExtractDeleteOrderInfo
    {
        /// <summary>
        /// Nullable, so it may be absent while the ERP type, ID and number are still set.
        /// </summary>
        public long? Id { get; set; }

        public string ErpOrderType { get; set; }

        public string ErpOrderId { get; set; }

        public string ErpOrderNo { get; set; }
    }
}
