/*
 * A data model for one bill: a header class with a Details list of FxERPS3OtherBillDetail rows,
 * both made only of auto-properties. The header holds TotalMoney and TotalQty as strings, while
 * each row holds Qty, Price, Total, MQty, MUnitRate and MPrice as decimals. No code here ties the
 * text totals to the numeric rows.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    /// <summary>
    /// Derives from FxERPS3IndexBast. Draft has no initializer, so unlike FxERPS3BuyBackIndex.Draft
    /// it starts as false.
    /// </summary>
    public class FxERPS3OtherBillIndex : FxERPS3IndexBast
    {
        public string BillNumberId { get; set; }

        public string BillDate { get; set; }

        public string BillCode { get; set; }

        public string BillType { get; set; }

        public string BID { get; set; }

        public string BFullName { get; set; }
        public string DealBID { get; set; }
        public string DealBName { get; set; }

        public string EID { get; set; }

        public string EFullName { get; set; }

        public string KInID { get; set; }

        public string KInFullName { get; set; }

        public string KOutID { get; set; }

        public string KOutFullName { get; set; }

        public string DID { get; set; }

        public string DFullName { get; set; }

        public string SID { get; set; }

        public string SFullName { get; set; }


        public string Maker { get; set; }


        public string MakerName { get; set; }

        public string TotalMoney { get; set; }

        public string TotalQty { get; set; }

        public string Explain { get; set; }

        public string Comment { get; set; }

        public bool Draft { get; set; }

        public string OtherInOutType { get; set; }
        /// <summary>
        /// 元单据类型
        /// </summary>
        public string MultAType { get; set; }

        /// <summary>
        /// Null until assigned; nothing in this class creates the list.
        /// </summary>
        public List<FxERPS3OtherBillDetail> Details { get; set; }
        /// <summary>
        /// 是否不进行预警
        /// </summary>
        public bool SkipVirtualStock { get; set; } = false;
        /// <summary>
        /// 是否不进行审核成本调整
        /// </summary>
        public bool SkipCostPrice { get; set; } = false;
    }

    public class FxERPS3OtherBillDetail
    {
        /// <summary>
        /// An int here, while the property of the same name is a string on FxERPS3PDDDetail and
        /// FxERPS3MoveBillDetail.
        /// </summary>
        public int __RowIndex { get; set; }

        public string BillNumberID { get; set; }

        public string PID { get; set; }

        public string CostingMethod { get; set; }

        public string UserCode { get; set; }

        public string FullName { get; set; }

        public string KID { get; set; }

        public string KFullName { get; set; }

        public string Remarks { get; set; }

        public string ID { get; set; }

        public string InputCostPrice { get; set; }

        /// <summary>
        /// These three start as empty strings rather than null, so a row that never sets them still
        /// holds "" for each.
        /// </summary>
        public string GoodsNumber { get; set; } = "";

        public string ProduceDate { get; set; } = "";

        public string ValidDate { get; set; } = "";

        public string GoodsCostPrice { get; set; }

        public string IsInputCostPrice { get; set; }

        public string SID { get; set; }

        public decimal Qty { get; set; }

        public decimal Price { get; set; }

        public decimal Total { get; set; }

        public string IsBaseUnitID { get; set; }

        public string UID { get; set; }

        public string MUID { get; set; }

        public decimal MQty { get; set; }

        public decimal MUnitRate { get; set; }

        public string MUnitMsg { get; set; }

        public decimal MPrice { get; set; }

        public string FloatUID { get; set; }

        /// <summary>
        /// FloatUnitRate and FloatQty are strings, whereas the main-unit MUnitRate and MQty above
        /// are decimals.
        /// </summary>
        public string FloatUnitRate { get; set; }

        public string FloatUnitMsg { get; set; }

        public string FloatUnit { get; set; }

        public string FloatQty { get; set; }

        public string CargoID { get; set; }

        public string CargoFullName { get; set; }

        public string ItemID { get; set; }

        public bool Draft { get; set; }

        /// <summary>
        /// IsIni, IfSerial and SerialLength are strings on this row, but FxERPS3Detail holds all
        /// three as ints.
        /// </summary>
        public string IsIni { get; set; }

        public string Serial { get; set; }

        public string IfSerial { get; set; }

        public string SerialLength { get; set; }


        public string Remarks1 { get; set; }


        public string Remarks2 { get; set; }

    }
}
