/*
 * A data model with no behaviour: header auto-properties for one bill plus three lists of
 * FxERPS3BuyBackDetail rows. Some amounts are decimals and others are strings, so typed numbers
 * and raw text travel on the same object. Four properties have initializers. Every other string
 * and list starts null, and every numeric property starts at zero.
 */
using System.Collections.Generic;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    /// <summary>
    /// Derives from FxERPS3IndexBast, so an instance carries that type's members alongside the
    /// header fields below.
    /// </summary>
    public class FxERPS3BuyBackIndex : FxERPS3IndexBast
    {
        /// <summary>
        /// Starts as the text "0" rather than null, so a new object already has a value here.
        /// </summary>
        public string BillNumberId { get; set; } = "0";

        public string BillDate { get; set; }

        public string BillCode { get; set; }

        public string BillType { get; set; }

        public string MultAType { get; set; }

        /// <summary>
        /// This is a string, not a bool. It starts as the text "false", and any other text can be
        /// stored in it.
        /// </summary>
        public string IfMulAccount { get; set; } = "false";

        public string AID { get; set; }

        public string DealBID { get; set; }

        public string DealBName { get; set; }

        public string BID { get; set; }

        public string BFullName { get; set; }

        public string EID { get; set; }

        public string EFullName { get; set; }

        public string KInID { get; set; }

        public string KInFullName { get; set; }

        public string KOutID { get; set; }

        public string KFullName { get; set; }

        public string DID { get; set; }

        public string DFullName { get; set; }

        public string SID { get; set; }

        public string SFullName { get; set; }

        public string CID { get; set; }

        public string CFullName { get; set; }

        public string Rate { get; set; }

        public string Maker { get; set; }

        public string MakerName { get; set; }

        /// <summary>
        /// Defaults to true, so a new object counts as a draft unless the caller sets it to false.
        /// </summary>
        public bool Draft { get; set; } = true;

        public int CheckIndex { get; set; }

        public decimal TotalMoney { get; set; }

        public decimal NTotalMoney { get; set; }

        public decimal DiscountMoney { get; set; }

        public decimal NDiscountMoney { get; set; }

        /// <summary>
        /// Unlike DiscountMoney and TaxMoney, this amount and the other money properties down to
        /// NCompleteTotal are strings, so they keep whatever text the caller gives.
        /// </summary>
        public string ServiceDiscountMoney { get; set; }

        public string NServiceDiscountMoney { get; set; }

        public decimal TaxMoney { get; set; }

        public decimal NTaxMoney { get; set; }

        public string TotalInMoney { get; set; }

        public string NTotalInMoney { get; set; }

        public string IniCompleteTotal { get; set; }

        public string IniNCompleteTotal { get; set; }

        public string CompleteTotal { get; set; }

        public string NCompleteTotal { get; set; }

        /// <summary>
        /// 定价方案
        /// <summary>
        public string PrePriceNum { get; set; } = "0";
        
        public decimal PreferenceMoney { get; set; }

        public decimal NPreferenceMoney { get; set; }

        public decimal TotalQty { get; set; }

        public string Discount { get; set; }

        public string Tax { get; set; }

        public string Explain { get; set; }

        public string Comment { get; set; }

        public bool IsIni { get; set; }

        public string  AlertDay { get; set; }

        /// <summary>
        /// All three lists share one row type and have no initializer, so each is null until
        /// assigned and must be created before rows are added.
        /// </summary>
        public List<FxERPS3BuyBackDetail> Details { get; set; }

        public List<FxERPS3BuyBackDetail> DetailsIn { get; set; }

        public List<FxERPS3BuyBackDetail> DetailsOut { get; set; }
    }

}
