/*
 * Carries one bill detail line as a flat set of settable properties, with some amounts typed as
 * decimal and others kept as strings, and has no logic of its own.
 * HHOrderDetailHelper.GetFreightPrice takes a list of these lines and reads AssQty, discounttotal,
 * Tax_total and PStutas to weight a freight total. It then writes each line's share back into
 * FeeTotal, InTotal and InPrice. Only a few string members start as empty strings. The other
 * reference-typed members, including the serial number list, stay null until a caller assigns
 * them.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH
{
    public class ErpBakdly
    {
        public int Vchcode { get; set; }
        public string atypeid { get; set; }
        public string btypeid { get; set; } 
        public string etypeid { get; set; }
        public string ktypeid2 { get; set; }
        public string ktypeid { get; set; }
        public string pName { get; set; }
        public string PtypeId { get; set; }
        public decimal Qty { get; set; }
        public decimal discount { get; set; }

        /// <summary>
        /// The explicit zero matches the decimal default, so a line built without setting it still
        /// reads 0.
        /// </summary>
        public decimal DiscountPrice { get; set; } = 0;

        public decimal costtotal { get; set; }
        public decimal costprice { get; set; }
        public string goodsorderID { get; set; }
        public decimal Price { get; set; }
        public decimal total { get; set; }
        public decimal TaxPrice { get; set; }
        public decimal TaxTotal { get; set; }
        public string Comment { get; set; }
        public string date { get; set; }
        public string usedtype { get; set; }
        public string period { get; set; }
        /// <summary>
        /// Weight for freight mode 3; it is summed only over lines whose PStutas is 0.
        /// </summary>
        public decimal Tax_total { get; set; }
        public decimal tax { get; set; }
        /// <summary>
        /// Weight for freight mode 2, and also the base that GetFreightPrice adds the freight share
        /// to when it sets InTotal.
        /// </summary>
        public decimal discounttotal { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, so it can be read without a null check
        /// unless a caller assigns null.
        /// </summary>
        public string Blockno { get; set; } = "";
        public int Vchtype { get; set; }
        public string ProjectID { get; set; }
        public int costmode { get; set; }
        public string redword { get; set; }
        public string unit { get; set; }
        public string OrderCode { get; set; }
        public string OrderDlyCode { get; set; }
        public string WldzGroup { get; set; }
        public string DlyOrder { get; set; }
        public decimal RetailPrice { get; set; }
        public string InvoceTotal { get; set; }
        public string Memo { get; set; }
        public string InvoceTag { get; set; }
        public string PDetail { get; set; }
        public string DeptID { get; set; }
        public string DETAILGROUP { get; set; }
        public string HandZeroCost { get; set; }
        /// <summary>
        /// GetFreightPrice lets only lines with 0 take part in amount-based allocation (modes 2 and
        /// 3). Lines with any other value are skipped there but still share freight in quantity
        /// mode.
        /// </summary>
        public int PStutas { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string VipCardId { get; set; }
        /// <summary>
        /// Weight in freight mode 1 and the divisor of InPrice, so it must be non-zero on every
        /// line that GetFreightPrice visits.
        /// </summary>
        public decimal AssQty { get; set; }
        public decimal AssPrice { get; set; }
        public decimal AssDiscountPrice { get; set; }
        public decimal AssTaxPrice { get; set; }
        public decimal UnitRate { get; set; }
        public string PromoVchcode { get; set; }
        /// <summary>
        /// Overwritten by GetFreightPrice with this line's share of the freight; the last visited
        /// line takes the remainder.
        /// </summary>
        public decimal FeeTotal { get; set; }
        /// <summary>
        /// Set to InTotal divided by AssQty after freight is allocated.
        /// </summary>
        public decimal InPrice { get; set; }
        /// <summary>
        /// Set to discounttotal plus FeeTotal after freight is allocated.
        /// </summary>
        public decimal InTotal { get; set; }
        public string YearPeriod { get; set; }
        public string SideQty { get; set; }
        public string pgholqty { get; set; }
        public string pgholInqty { get; set; }
        public string CopySdlyorder { get; set; }
        public string BillOrder { get; set; }
        public string OrderuniqueID { get; set; }
        public string ColRowNo { get; set; }
        public string ptypeidtype { get; set; }
        public string stuffTotal { get; set; }
        public string MenTotal { get; set; }
        public string ProdureTotal { get; set; }
        public string Erpdlyorder { get; set; }
        public string Physicaltoqty { get; set; }
        public string orderVchType { get; set; }
        public string upNumber { get; set; }
        public string kwtypeid { get; set; }
        public string UBarCode { get; set; }
        public string AcceptQty { get; set; }
        public string Acceptpgholqty { get; set; }
        public string AcceptpgholInqty { get; set; }
        public string AssAcceptQty { get; set; }
        public string AcceptSideQty { get; set; }
        public string uniqueID { get; set; }
        public string Sltypeid { get; set; }
        public string Sltypeid2 { get; set; }
        public string BackQty { get; set; }
        public string ProdPrice { get; set; }
        public string OtherTotal { get; set; }
        public string ptypetype { get; set; }
        public string fctypeid { get; set; }
        public string fcrate { get; set; }
        public decimal fctotal { get; set; }
        public string ProTaxRate { get; set; }
        public string ProTaxAmount { get; set; }
        public string ProInTaxPrice { get; set; }
        public string ProInTaxTotal { get; set; }
        public string customer { get; set; }
        public string bomvchcode { get; set; }
        public string bomtype { get; set; }
        public string taskqty { get; set; }
        /// <summary>
        /// ProDate, UsefulEndDate and GoodsBatchID default to empty strings, unlike most other
        /// string members here.
        /// </summary>
        public string ProDate { get; set; } = "";
        public string UsefulEndDate { get; set; } = "";
        public string GoodsBatchID { get; set; } = "";
        /// <summary>
        /// 序列号信息
        /// </summary>
        public List<string> serialNo { get; set; }
    }
}
