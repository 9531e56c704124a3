/*
 * Describes a buy bill header: identifiers and flags as strings, money and quantity totals as
 * decimals, and a Details list of FxERPS3BuyDetail rows. It inherits the productIsUpdate flag and
 * the productUpdateMessage text from FxERPS3IndexBast. FeeAccount and FeeDetails start as empty
 * lists, but Details starts null, so code reading Details must assign or null-check it first.
 * Nothing here sums the rows into the header totals.
 */
namespace RALDALIN.SDK.FxS3.ModelParam
{
    public class FxERPS3BuyIndex : FxERPS3IndexBast
    {
        /// <summary>
        /// BillNumberId defaults to "0", the same text FxERPS3BuyDetail uses, so a fresh header and
        /// fresh rows agree on this value.
        /// </summary>
        public string BillNumberId { get; set; } = "0";
        public string BillDate { get; set; }
        public string BillCode { get; set; }
        public string BillType { get; set; }
        public string AID { get; set; }
        /// <summary>
        /// IfMulAccount is a string initialised to "false" rather than a bool, so it accepts any
        /// text.
        /// </summary>
        public string IfMulAccount { get; set; } = "false";
        public string DealBID { get; set; }
        public string DealBName { get; set; }
        public string BID { get; set; }
        public string BFullName { get; set; }
        public string EID { get; set; }
        public string EFullName { get; set; }
        public string KInID { get; set; }
        public string KInFullName { get; set; }
        public string DID { get; set; }
        public string DFullName { get; set; }
        public string SID { get; set; }
        public string SFullName { get; set; }
        public string CID { get; set; }
        public string CFullName { get; set; }
        public string Rate { get; set; }
        public string AFullName { get; set; } = "";
        public string Maker { get; set; }
        public string MakerName { get; set; }
        /// <summary>
        /// The header totals are independent decimals defaulting to 0. No code here recomputes them
        /// from Details, so whoever fills the object must keep them consistent with the rows.
        /// </summary>
        public decimal TotalMoney { get; set; }
        public decimal NTotalMoney { get; set; }
        public decimal DiscountMoney { get; set; }
        public decimal NDiscountMoney { get; set; }
        public decimal ServiceDiscountMoney { get; set; }
        public decimal NServiceDiscountMoney { get; set; }
        public decimal TaxMoney { get; set; }
        public decimal NTaxMoney { get; set; }
        public decimal TotalInMoney { get; set; }
        public decimal NTotalInMoney { get; set; }
        public decimal IniCompleteTotal { get; set; }
        public decimal IniNCompleteTotal { get; set; }
        public decimal CompleteTotal { get; set; }
        public decimal NCompleteTotal { get; set; }
        public decimal PreferenceMoney { get; set; }
        public decimal NPreferenceMoney { get; set; }
        public decimal TotalQty { get; set; }
        public string Discount { get; set; }
        public string Tax { get; set; }
        /// <summary>
        /// Draft and IsIni are text flags initialised to "true" and "false", matching the string
        /// flags on FxERPS3BuyDetail.
        /// </summary>
        public string Draft { get; set; } = "true";
        public string IsIni { get; set; } = "false";
        public string Explain { get; set; }
        public string Comment { get; set; }
        public string AlertDay { get; set; }
        /// <summary>
        /// PrePriceNum is kept as the text "0" by default.
        /// </summary>
        public string PrePriceNum { get; set; } = "0";
        public string CheckIndex { get; set; }
        public string MultAType { get; set; }
        /// <summary>
        /// OrderBillType "0" and OrderBillNumberID "-1" mirror the defaults on FxERPS3BuyDetail
        /// rows.
        /// </summary>
        public string OrderBillType { get; set; } = "0";
        public string OrderBillNumberID { get; set; } = "-1";
        /// <summary>
        /// Each instance gets its own new List&lt;string&gt; for FeeAccount and FeeDetails, so
        /// items can be added straight away without a null check.
        /// </summary>
        public System.Collections.Generic.List<string> FeeAccount { get; set; } = new System.Collections.Generic.List<string>();
        public System.Collections.Generic.List<string> FeeDetails { get; set; } = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Details has no initializer and is null on a new instance, unlike the two fee lists
        /// above.
        /// </summary>
        public System.Collections.Generic.List<FxERPS3BuyDetail> Details { get; set; }
        /// <summary>
        /// FeeTotalInMoney is a separate decimal defaulting to 0 and is not tied to TotalInMoney by
        /// any code here.
        /// </summary>
        public decimal FeeTotalInMoney { get; set; }

    }
}
