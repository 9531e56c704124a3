/*
 * Data models for two mirror-image bills and their shared row types. FxERPS3TLDIndex and
 * FxERPS3LLDIndex have the same properties except the location pairs: the first has KInID with
 * WOutId, the second KOutID with WInId. Each holds a Products list of FxERPS3ProductsDetail and a
 * Details list of FxERPS3Detail. The two row types share RelativeProductRowID and the TaskBill
 * fields by name, but nothing here fills or links them. Unlike FxERPS3BuyBackIndex and
 * FxERPS3PDDIndex, these headers use int for BillNumberId, BillType, SID and Maker.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    public class FxERPS3TLDIndex
    {
        /// <summary>
        /// An int that starts at 0, while FxERPS3BuyBackIndex holds the same property as a string
        /// defaulting to "0".
        /// </summary>
        public int BillNumberId { get; set; }

        public string BillDate { get; set; }

        public string BillCode { get; set; }

        public bool Draft { get; set; }

        /// <summary>
        /// An int, not a bool, so any integer can be stored here; it starts at 0.
        /// </summary>
        public int IfGetLastMatr { get; set; }

        public int BillType { get; set; }

        public int SID { get; set; }

        public string SFullName { get; set; }

        public string KInID { get; set; }

        public string KInFullName { get; set; }

        public string WOutId { get; set; }

        public string WOutFullName { get; set; }

        public string EID { get; set; }

        public string EFullName { get; set; }

        public string DID { get; set; }

        public string DFullName { get; set; }

        /// <summary>
        /// Maker is an int here but a string on FxERPS3BuyBackIndex, FxERPS3OtherBillIndex and
        /// FxERPS3PDDIndex, while MakerName stays a string.
        /// </summary>
        public int Maker { get; set; }

        public string MakerName { get; set; }

        /// <summary>
        /// The totals are strings even though the rows hold Qty and CostTotal as decimals.
        /// </summary>
        public string TotalMoney { get; set; }

        public string TotalQty { get; set; }

        public string Explain { get; set; }

        public string Comment { get; set; }

        public string Reviser { get; set; }

        public string ReviserName { get; set; }

        public bool IsIni { get; set; }

        public string OtherInOutType { get; set; }

        bool SkipVirtualStock { get; set; } = true;

        /// <summary>
        /// Neither list has an initializer, so both are null until assigned.
        /// </summary>
        public List<FxERPS3ProductsDetail> Products { get; set; }

        public List<FxERPS3Detail> Details { get; set; }
    }

    /// <summary>
    /// This class is separate from FxERPS3TLDIndex and shares no base type with it, so any change
    /// to a common property has to be copied between the two by hand.
    /// </summary>
    public class FxERPS3LLDIndex
    {
        public int BillNumberId { get; set; }

        public string BillDate { get; set; }

        public string BillCode { get; set; }

        public bool Draft { get; set; }

        public int IfGetLastMatr { get; set; }

        public int BillType { get; set; }

        public int SID { get; set; }

        public string SFullName { get; set; }

        public string KOutID { get; set; }

        public string KOutFullName { get; set; }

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

        bool SkipVirtualStock { get; set; } = true;

        public List<FxERPS3ProductsDetail> Products { get; set; }

        public List<FxERPS3Detail> Details { get; set; }
    }

    /// <summary>
    /// Holds SID, ItemId, CostingMethod, UID and FloatUID as ints and FloatUnitRate and FloatQty as
    /// decimals. FxERPS3Detail keeps FloatUID, FloatUnitRate and FloatQty as strings, so these
    /// values need converting when copied from one row type to the other.
    /// </summary>
    public class FxERPS3ProductsDetail
    {
        public int __RowIndex { get; set; }

        public int BillType { get; set; }

        public string BillNumberId { get; set; }

        public string Id { get; set; }

        public string PID { get; set; }

        public int SID { get; set; }

        public int ItemId { get; set; }

        public string ItemName { get; set; }

        public int CostingMethod { get; set; }

        public string UserCode { get; set; }

        public string FullName { get; set; }

        public decimal Qty { get; set; }

        public int UID { get; set; }

        public int FloatUID { get; set; }

        public decimal FloatUnitRate { get; set; }

        public string FloatUnit { get; set; }

        public string FloatUnitMsg { get; set; }

        public decimal FloatQty { get; set; }

        public bool IsService { get; set; }

        public string GoodsNumber { get; set; }

        public string ProduceDate { get; set; }

        public string ValidDate { get; set; }

        public decimal GoodsCostPrice { get; set; }

        public string Remarks { get; set; }

        public string RelativeProductRowID { get; set; }
        
        public string TaskBillNumberID { get; set; }
        
        public string TaskBillType { get; set; }
        
        public string TaskBillID { get; set; }

        public bool Draft { get; set; }

        public string ProcedureType { get; set; }

        public int SelfMadeType { get; set; }
    }
    /// <summary>
    /// Besides the fields it shares with FxERPS3ProductsDetail, this row adds KID, CargoID, WID,
    /// CostPrice, CostTotal, the Procedure fields and TaskBillCode, which the product row lacks.
    /// </summary>
    public class FxERPS3Detail
    {
        public int __RowIndex { get; set; }

        public string BillNumberId { get; set; }

        public string PID { get; set; }

        public int CostingMethod { get; set; }

        public string UserCode { get; set; }

        public string FullName { get; set; }

        public bool IsService { get; set; }

        public string Id { get; set; }

        public int SelfMadeType { get; set; }

        public int SID { get; set; }

        public int ItemId { get; set; }

        public string ItemTypeid { get; set; }

        public string ItemName { get; set; }

        public string GoodsNumber { get; set; }

        public string ProduceDate { get; set; }

        public string ValidDate { get; set; }

        public int UID { get; set; }

        public string Unit { get; set; }

        public decimal Qty { get; set; }

        public string KID { get; set; }
        public string KFullName { get; set; }

        public string CargoID { get; set; }

        public string CargoFullname { get; set; }

        public decimal CostPrice { get; set; }

        public decimal CostTotal { get; set; }

        public string WFullName { get; set; }

        public string WID { get; set; }

        public decimal InputCostPrice { get; set; }

        public int MUID { get; set; }

        public string MUnit { get; set; }

        /// <summary>
        /// A decimal, like InputCostPrice above, whereas the property of the same name is a string
        /// on FxERPS3OtherBillDetail and FxERPS3MoveBillDetail.
        /// </summary>
        public decimal IsInputCostPrice { get; set; }

        public string MunitCode { get; set; }

        /// <summary>
        /// IsBaseUnitID is an int here but a string on FxERPS3OtherBillDetail.
        /// </summary>
        public int IsBaseUnitID { get; set; }

        public decimal MUnitRate { get; set; }

        public string MUnitMsg { get; set; }

        public decimal MQty { get; set; }

        public decimal TaskQty { get; set; }

        public decimal TaskFloatQty { get; set; }

        public decimal AddFloatQty { get; set; }

        public decimal AddQty { get; set; }

        public string FloatUID { get; set; }

        public string FloatUnitRate { get; set; }

        public string FloatUnitMsg { get; set; }

        public string FloatUnit { get; set; }

        public string FloatQty { get; set; }

        public bool Draft { get; set; }

        public string Remarks { get; set; }

        public string RelativeProductRowID { get; set; }

        public string MFullName { get; set; }

        public string MUserCode { get; set; }

        public int BillType { get; set; }

        /// <summary>
        /// IfSerial and SerialLength are ints here but strings on FxERPS3OtherBillDetail and
        /// FxERPS3PDDDetail.
        /// </summary>
        public int IfSerial { get; set; }

        public int SerialLength { get; set; }

        public string IfUseGoodsNum { get; set; }

        public string Remarks1 { get; set; }

        public string Remarks2 { get; set; }

        /// <summary>
        /// IsIni is an int on this row but a bool on both headers in this file.
        /// </summary>
        public int IsIni { get; set; }

        public string MaterialSource { get; set; }

        public string Serial { get; set; }

        public string ProcedureUsercode { get; set; }

        public string ProcedureFullname { get; set; }

        public string ProcedureID { get; set; }
        
        public string TaskBillNumberID { get; set; }
        
        public string TaskBillType { get; set; }
        
        public string TaskBillID { get; set; }
        public string TaskBillCode { get; set; }
    }
}
