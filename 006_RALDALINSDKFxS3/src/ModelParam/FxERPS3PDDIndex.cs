/*
 * A data model for a bill whose header and rows are made entirely of string properties, including
 * Draft, Qty, MQty, StockQty and the other figures. Nothing converts or checks these values, so
 * any text can be stored. The Details list of FxERPS3PDDDetail rows is null until assigned.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    /// <summary>
    /// Unlike FxERPS3BuyBackIndex and FxERPS3OtherBillIndex, this class derives from no base type.
    /// </summary>
    public class FxERPS3PDDIndex
    {
        public string BillNumberID { get; set; }

        public string BillDate { get; set; }

        public string BillCode { get; set; }

        public string BillType { get; set; }

        /// <summary>
        /// A string, so the draft flag is held as text rather than as the bool used by the other
        /// bill headers in this namespace.
        /// </summary>
        public string Draft { get; set; }

        public string Maker { get; set; }

        public string MakerName { get; set; }

        public string KID { get; set; }

        public string KFullName { get; set; }

        public string SID { get; set; }

        public string SFullName { get; set; }

        public string EID { get; set; }

        public string EFullName { get; set; }

        public string Comment { get; set; }

        public string IfSerialCheck { get; set; }

        public string StockQtyEndDate { get; set; }



        public List<FxERPS3PDDDetail> Details { get; set; }
    }

    public class FxERPS3PDDDetail
    {
        public string __RowIndex { get; set; }

        public string BillNumberID { get; set; }

        public string KID { get; set; }

        public string CargoFullName { get; set; }

        public string PID { get; set; }

        public string SID { get; set; }

        public string SFullName { get; set; }

        public string CostingMethod { get; set; }

        public string UserCode { get; set; }

        public string FullName { get; set; }

        /// <summary>
        /// Every quantity on this row is a string, so comparing Qty with StockQty first needs a
        /// numeric conversion.
        /// </summary>
        public string Qty { get; set; }

        public string MQty { get; set; }

        public string FloatQty { get; set; }

        public string ID { get; set; }

        public string GoodsNumber { get; set; }

        public string ProduceDate { get; set; }

        public string ValidDate { get; set; }

        public string GoodsCostPrice { get; set; }

        public string GoodsCostOrder { get; set; }

        public string StockQty { get; set; }

        public string StockFloatQty { get; set; }

        public string CargoID { get; set; }

        public string ItemID { get; set; }



        public string Stockmqty { get; set; }

        public string Serial { get; set; }

        public string IfSerial { get; set; }

        public string SerialLength { get; set; }


        public string Remarks1 { get; set; }


        public string Remarks2 { get; set; }

    }
}
