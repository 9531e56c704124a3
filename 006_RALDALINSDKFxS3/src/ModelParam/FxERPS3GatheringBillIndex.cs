/*
 * Models a gathering bill header with a Details list of FxERPS3GatheringBillDetail rows and a
 * MultAType list. Unlike the other bill classes, BillNumberId, BillType, CID, Draft, SettleStyle
 * and SettleState are int. TotalMoney and NTotalMoney are strings, while Rate and the preference
 * amounts are decimal. Neither list has an initializer, so both are null until assigned.
 */
using System.Collections.Generic;
using System.Web;

namespace RALDALIN.SDK.FxS3.ModelParam
{
    public class FxERPS3GatheringBillIndex
    {
        /// <summary>
        /// BillNumberId is an int, so an unset header reads 0 rather than null or "-1".
        /// </summary>
        public int BillNumberId { get; set; }
        public string BillDate { get; set; }
        public string BillCode { get; set; }
        public int BillType { get; set; }
        public string BID { get; set; }
        public string BFullName { get; set; }
        public string DealBID { get; set; }
        public string DealBName { get; set; }
        public string EID { get; set; }
        public string EFullName { get; set; }
        public string DID { get; set; }
        public string DFullName { get; set; }
        public string AID { get; set; }
        public string SID { get; set; }
        public string SFullName { get; set; }
        public int CID { get; set; }
        public string CFullName { get; set; }
        public decimal Rate { get; set; }
        public string Maker { get; set; }
        public string MakerName { get; set; }
        /// <summary>
        /// TotalMoney and NTotalMoney hold text, whereas PreferenceMoney and NPreferenceMoney right
        /// below are decimal.
        /// </summary>
        public string TotalMoney { get; set; }
        public string NTotalMoney { get; set; }
        public decimal PreferenceMoney { get; set; }
        public decimal NPreferenceMoney { get; set; }
        public string Comment { get; set; }
        public string Explain { get; set; }
        /// <summary>
        /// Draft is an int here and defaults to 0. Other bill classes use a bool or a string for
        /// the same name.
        /// </summary>
        public int Draft { get; set; }
        public List<FxERPS3GatheringBillMultAType> MultAType { get; set; }
        public int SettleStyle { get; set; }
        public int SettleState { get; set; }
        public List<FxERPS3GatheringBillDetail> Details { get; set; }
     }
    public class FxERPS3GatheringBillMultAType {
    }
    /// <summary>
    /// One gathering bill row. BillNumberID, __RowIndex, ID and Draft are ints defaulting to 0. The
    /// OrderBill strings have no initializer and are null until set, unlike the "-1" defaults in
    /// the buy classes.
    /// </summary>
    public class FxERPS3GatheringBillDetail {
       public int BillNumberID { get; set; }
	   public int __RowIndex { get; set; }
       public int ID{ get; set; }
       public string AID { get; set; }
       public string FullName { get; set; }
       public string UserCode { get; set; }
       public string Remarks { get; set; }
       public string TeamNo { get; set; }
       public string SID { get; set; }
       public string VipID { get; set; }
       public string OrderBillId { get; set; }
       public string OrderBillNumberID { get; set; }
       public string OrderBillType { get; set; }
       /// <summary>
       /// Total, NTotal, CZYEMoney and BalanceChargeMoney are decimals defaulting to 0. No code
       /// here relates them to each other.
       /// </summary>
       public decimal Total { get; set; }
       public decimal NTotal { get; set; }
       public decimal CZYEMoney { get; set; }
       public decimal BalanceChargeMoney { get; set; }
       public int Draft { get; set; }
		   
	}
}
