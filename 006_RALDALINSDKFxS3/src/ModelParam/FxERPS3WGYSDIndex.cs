/*
 * A data model for one bill with two row collections: Products of FxERPS3WGYSDProduct and Details
 * of FxERPS3WGYSDDetail, all plain auto-properties with no initializers. The header carries KInID
 * and KOutID together with CargoID and WInId. Its totals are strings, while the rows hold Qty,
 * Price, Total and cost figures as decimals. The two row types share RelativeProductRowID and the
 * TaskBill fields by name, but nothing here sets or checks them.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    public class FxERPS3WGYSDIndex
    {
        public int BillNumberId { get; set; }

        public string BillDate { get; set; }

        public string BillCode { get; set; }

        public bool Draft { get; set; }

        public int IfGetLastMatr { get; set; }

        public int BillType { get; set; }

        public int SID { get; set; }

        public string SFullName { get; set; }

        public string KInID { get; set; }

        public string KInFullName { get; set; }

        public string KOutID { get; set; }

        public string KOutFullName { get; set; }

        public string CargoID { get; set; }

        public string CargoFullName { get; set; }

        public string WInId { get; set; }

        public string WInFullName { get; set; }

        public string EID { get; set; }

        public string EFullName { get; set; }

        public string DID { get; set; }

        public string DFullName { get; set; }

        public int Maker { get; set; }

        public string MakerName { get; set; }

        public string TotalMoney { get; set; }

        public string TotalQty { get; set; }

        public string Explain { get; set; }

        public string Comment { get; set; }

        public string Reviser { get; set; }

        public string ReviserName { get; set; }

        public bool IsIni { get; set; }

        public string OtherInOutType { get; set; }

        /// <summary>
        /// These flags are strings, apart from IsNormalCost, which is an int that starts at 0.
        /// </summary>
        public string IsAutoGenerateMaterBill { get; set; }

        public string IfAudit { get; set; }

        public int IsNormalCost { get; set; }

        /// <summary>
        /// A string here, while each FxERPS3WGYSDProduct row holds SelfMadeType as an int, so
        /// copying it between header and row needs a conversion.
        /// </summary>
        public string SelfMadeType { get; set; }

        public string ImportType { get; set; }

        /// <summary>
        /// Both lists are null until assigned.
        /// </summary>
        public List<FxERPS3WGYSDProduct> Products { get; set; }

        public List<FxERPS3WGYSDDetail> Details { get; set; }
    }

    /// <summary>
    /// Besides the fields it shares with FxERPS3ProductsDetail, this row adds WID, KID, CargoID,
    /// Price, Total, TaskQty, ReachQty, TaskBillCode, OtherFee, ShareRate, FinishType, ActualTime,
    /// ProductType and the serial fields.
    /// </summary>
    public class FxERPS3WGYSDProduct
    {
        public int __RowIndex { get; set; }

        public int BillType { get; set; }

        public string BillNumberId { get; set; }

        public string ID { get; set; }

        public string PID { get; set; }

        public int SID { get; set; }

        public string WFullName { get; set; }

        public string WID { get; set; }

        public string KID { get; set; }

        public string KFullName { get; set; }

        public string CargoID { get; set; }

        public string CargoFullName { get; set; }

        /// <summary>
        /// ItemID is a string on this row but an int on FxERPS3WGYSDDetail, so the same key has two
        /// types in this file.
        /// </summary>
        public string ItemID { get; set; }

        public string Itemname { get; set; }

        public decimal Qty { get; set; }

        public decimal TaskQty { get; set; }

        public decimal ReachQty { get; set; }

        public int UID { get; set; }

        public decimal Price { get; set; }

        public decimal Total { get; set; }

        public string Remarks { get; set; }

        public string TaskBillNumberID { get; set; }

        public string TaskBillCode { get; set; }

        public string TaskBillType { get; set; }

        public string TaskBillID { get; set; }

        public string IsBaseUnitID { get; set; }

        /// <summary>
        /// FloatUID is an int and FloatUnitRate and FloatQty are decimals here, while
        /// FxERPS3WGYSDDetail stores all three as strings.
        /// </summary>
        public int FloatUID { get; set; }

        public decimal FloatUnitRate { get; set; }

        public string FloatUnitMsg { get; set; }

        public decimal FloatQty { get; set; }

        public string RelativeProductRowID { get; set; }

        public int CostingMethod { get; set; }

        public string UserCode { get; set; }

        public string FullName { get; set; }

        public string GoodsNumber { get; set; }

        public string ProduceDate { get; set; }

        public string ValidDate { get; set; }

        public string FinishType { get; set; }

        public string ActualTime { get; set; }

        public int SelfMadeType { get; set; }

        public string Serial { get; set; }

        public int IfSerial { get; set; }

        public int SerialLength { get; set; }


        public string Remarks1 { get; set; }


        public string Remarks2 { get; set; }

        public decimal OtherFee { get; set; }

        public string ProcedureType { get; set; }
        public string ProductType { get; set; }
        /// <summary>
        /// A decimal with no default, so it is 0 until set.
        /// </summary>
        public decimal ShareRate { get; set; }
    }

    /// <summary>
    /// Unlike the product row, this row has MQty, MUnitRate, MUnitMsg, MUID, CostPrice, CostTotal
    /// and the Procedure fields, and it has no KID, CargoID, Price or Total.
    /// </summary>
    public class FxERPS3WGYSDDetail
    {
        public int __RowIndex { get; set; }

        public string BillNumberId { get; set; }

        public int BillType { get; set; }

        public string ID { get; set; }

        public int SID { get; set; }

        public string WID { get; set; }

        public string PID { get; set; }

        public int ItemID { get; set; }

        public decimal Qty { get; set; }

        public decimal MQty { get; set; }

        public decimal MUnitRate { get; set; }

        public string MUnitMsg { get; set; }

        public int MUID { get; set; }

        public int UID { get; set; }

        public string Remarks { get; set; }

        /// <summary>
        /// An int here but a string on FxERPS3WGYSDProduct.
        /// </summary>
        public int IsBaseUnitID { get; set; }

        public string FloatUID { get; set; }

        public string FloatUnitRate { get; set; }

        public string FloatQty { get; set; }

        public string FloatUnitMsg { get; set; }

        public string RelativeProductRowID { get; set; }

        public int CostingMethod { get; set; }

        public string UserCode { get; set; }

        public string FullName { get; set; }

        public string TaskBillNumberID { get; set; }

        public string TaskBillCode { get; set; }

        public string TaskBillType { get; set; }

        public string TaskBillID { get; set; }

        /// <summary>
        /// CostPrice and CostTotal are separate decimals; nothing here computes one from the other
        /// or from Qty.
        /// </summary>
        public decimal CostPrice { get; set; }

        public decimal CostTotal { get; set; }

        public string GoodsNumber { get; set; }

        public string ProduceDate { get; set; }

        public string ValidDate { get; set; }

        public string Serial { get; set; }

        public int IfSerial { get; set; }

        public int SerialLength { get; set; }


        public string Remarks1 { get; set; }


        public string Remarks2 { get; set; }

        public string ProcedureID { get; set; }

        public string ProcedureUsercode { get; set; }

        public string ProcedureFullname { get; set; }
    }
}
