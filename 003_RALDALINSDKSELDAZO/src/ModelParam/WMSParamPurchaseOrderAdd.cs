/*
 * Request body for Purchase_Order, which posts it to api/Purchase_Order/Add and includes its JSON
 * in the signature. Every header field is a string, quantities, money, rates, dates and status
 * flags included. The order lines travel in Purchase_OrderList as WMSParamPurchaseOrderAddListItem
 * objects.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.SELDAZO.ModelParam
{
    public class WMSParamPurchaseOrderAdd
    {
        /// <summary>
        /// Order_Id and OrderCode are separate strings, and neither one is generated here.
        /// </summary>
        public string Order_Id { get; set; }
        public string OrderCode { get; set; }
        public string OrderType { get; set; }
        public string Consignor_Id { get; set; }
        public string ConsignorCode { get; set; }
        public string ConsignorName { get; set; }
        public string Storage_Id { get; set; }
        public string StorageName { get; set; }
        public string User_Id { get; set; }
        public string UserTrueName { get; set; }
        public string Dept_Id { get; set; }
        public string DeptName { get; set; }
        public string ApplyDate { get; set; }
        public string Provider_Id { get; set; }
        public string ProviderCode { get; set; }
        public string ProviderShortName { get; set; }
        public string TrackingNumber { get; set; }
        /// <summary>
        /// No total in this class is derived from the lines: TotalQuantity, TotalMoney and the
        /// other sums are sent exactly as the caller sets them.
        /// </summary>
        public string TotalQuantity { get; set; }
        public string ProductionStatus { get; set; }
        public string StatusText { get; set; }
        public string Rate { get; set; }
        public string ArrivedDate { get; set; }
        public string ExpressFee { get; set; }
        public string TotalMoney { get; set; }
        public string TotalPaidMoney { get; set; }
        public string Refund { get; set; }
        public string FinStatusID { get; set; }
        public string FinStatusText { get; set; }
        public string TotalRateMoney { get; set; }
        public string StatusID { get; set; }
        public string IsChecking { get; set; }
        public string IsArrivalProcess { get; set; }
        public string Auditor { get; set; }
        public string Auditing { get; set; }
        public string AuditDate { get; set; }
        public string Remark { get; set; }
        public string CorpURL { get; set; }
        public string IsCiqDeclare { get; set; }
        public string ExternalNo { get; set; }
        public string ExternalNo2 { get; set; }
        public string SourceId { get; set; }
        public string Creator { get; set; }
        public string CreateDate { get; set; }
        public string Modifier { get; set; }
        public string ModifyDate { get; set; }
        public string ReturnOrderCode { get; set; }
        public string ReturnStatusText { get; set; }
        public string ReturnStatusID { get; set; }
        public string Enable { get; set; }
        public string CreateID { get; set; }
        public string ModifyID { get; set; }
        /// <summary>
        /// This list is null until set, as with any reference property. Each item's own Order_Id is
        /// not filled from the header's, so the caller sets both.
        /// </summary>
        public List<WMSParamPurchaseOrderAddListItem> Purchase_OrderList { get; set; }
        /// <summary>
        /// RecordAction appears on the header and on each line, and each one is set independently.
        /// </summary>
        public string RecordAction { get; set; }
    }
}
