/*
 * Plain data holders for one sale receipt as carried in a response: a header with party, stock and
 * staff codes, double amounts and user-defined slots, plus three child lists. detail rows (表体字段)
 * and gatherdetail rows (付款明细) each carry an account code trio and a total, while orderdetail rows
 * (核销来源单据) name a source bill through their source fields and carry that bill's amounts. The types
 * hold no logic, so nothing here checks that row totals add up to the header total.
 */
using System.Collections.Generic;
namespace RALDALIN.SDK.RENMETRA.Model
{
    /// <summary>
    /// Header record; when a value is never set, rownum, vchcode, vchtype and the other int fields
    /// stay 0, the doubles 0.0 and every string null.
    /// </summary>
    public class RENMETRASaleReceipt  
    {
        #region 表头字段
		/// <summary>
		/// Money fields here (total, billtotal, mltotal) are double, so fractional amounts in a
		/// response fit them.
		/// </summary>
		public int rownum { get; set; }
        /// <summary>
        /// vchcode and vchtype reappear under the same names on detail and gather rows, so those
        /// rows can be grouped under their header; orderdetail rows use sourcevchcode and
        /// sourcevchtype instead.
        /// </summary>
        public int vchcode { get; set; }
		public int vchtype { get; set; }
		/// <summary>
		/// date, savetime and gatheringdate are plain strings; no format is parsed or checked here,
		/// so callers must parse them themselves.
		/// </summary>
		public string date { get; set; }
		public string number { get; set; }
		public string btypeid { get; set; }
		public string busercode { get; set; }
		public string bfullname { get; set; }
		public string settlebtypeid { get; set; }
		public string settlebusercode { get; set; }
		public string settlebfullname { get; set; }
		public string ktypeid { get; set; }
		public string kusercode { get; set; }
		public string kfullname { get; set; }
		public string ktypeid2 { get; set; }
		public string k2usercode { get; set; }
		public string k2fullname { get; set; }
		public string etypeid { get; set; }
		public string eusercode { get; set; }
		public string efullname { get; set; }
		public string etypeid2 { get; set; }
		public string e2usercode { get; set; }
		public string e2fullname { get; set; }
		public string dtypeid { get; set; }
		public string dusercode { get; set; }
		public string dfullname { get; set; }
		public string mtypeid { get; set; }
		public string musercode { get; set; }
		public string mfullname { get; set; }
		/// <summary>
		/// total and billtotal are double, like the order-detail type's bill totals, so cents are
		/// kept.
		/// </summary>
		public double total { get; set; }
		public double billtotal { get; set; }
		public string summary { get; set; }
		public string gatheringdate { get; set; }
		public string userdefined01 { get; set; }
		public string userdefined02 { get; set; }
		public string userdefined03 { get; set; }
		public string userdefined04 { get; set; }
		public string userdefined05 { get; set; }
		public string userdefined06 { get; set; }
		public string userdefined07 { get; set; }
		public string userdefined08 { get; set; }
		public string userdefined09 { get; set; }
		public string userdefined10 { get; set; }
		public string userdefined11 { get; set; }
		public string userdefined12 { get; set; }
		public string userdefined13 { get; set; }
		/// <summary>
		/// userdefined14 to 16 are int while 01 to 13 are string, so only whole numbers fit these
		/// three.
		/// </summary>
		public int userdefined14 { get; set; }
		public int userdefined15 { get; set; }
		public int userdefined16 { get; set; }
		public string inputno { get; set; }
		public string savetime { get; set; }
		public int difatype { get; set; }
		public string difatypename { get; set; }
		public string atypeid { get; set; }
		public double mltotal { get; set; }
        public string source1 { get; set; }
        public string source2 { get; set; }

        /// <summary>
        /// The three lists have no initializer and stay null until assigned, so check each one
        /// before iterating; a null list and an empty list are different states.
        /// </summary>
        public List <RENMETRASaleReceiptDetail> detail{ get; set; }
        public List <RENMETRASaleReceiptGatherDetail> gatherdetail{ get; set; }
        public List <RENMETRASaleReceiptOrderDetail> orderdetail { get; set; }
        #endregion

    }
    /// <summary>
    /// Body row: the atypeid, ausercode and afullname trio with a double total, a usedtype string
    /// and the freedom custom slots.
    /// </summary>
    public class RENMETRASaleReceiptDetail
    {
        #region 表体字段
		public int vchcode { get; set; }
        public int vchtype { get; set; }
		public int dlyorder { get; set; }
		public string usedtype { get; set; }
		public string atypeid { get; set; }
		public string ausercode { get; set; }
		public string afullname { get; set; }
		public double total { get; set; }
		public string freedom01 { get; set; }
		public string freedom02 { get; set; }
		public string freedom03 { get; set; }
		public string freedom04 { get; set; }
		public string freedom05 { get; set; }
		public string freedom06 { get; set; }
		public string freedom07 { get; set; }
		public string freedom08 { get; set; }
		public string freedom09 { get; set; }
		public string freedom10 { get; set; }
		public string freedom11 { get; set; }
		public string freedom12 { get; set; }
		public string freedom13 { get; set; }
		/// <summary>
		/// freedom14 to 16 and freedomdatedif are int while freedom01 to 13 are string; the gather
		/// and order rows split them the same way.
		/// </summary>
		public int freedom14 { get; set; }
		public int freedom15 { get; set; }
		public int freedom16 { get; set; }
		public int freedomdatedif { get; set; }
        public string source1 { get; set; }
        public string source2 { get; set; }
        #endregion
    }
    /// <summary>
    /// Holds the same fields as the body row except usedtype, so code shared between the two row
    /// types must not rely on usedtype.
    /// </summary>
    public class RENMETRASaleReceiptGatherDetail
    {
        #region 付款明细
		public int vchcode { get; set; }
        public int vchtype { get; set; }
		public int dlyorder { get; set; }
		public string atypeid { get; set; }
		public string ausercode { get; set; }
		public string afullname { get; set; }
		public double total { get; set; }
		public string freedom01 { get; set; }
		public string freedom02 { get; set; }
		public string freedom03 { get; set; }
		public string freedom04 { get; set; }
		public string freedom05 { get; set; }
		public string freedom06 { get; set; }
		public string freedom07 { get; set; }
		public string freedom08 { get; set; }
		public string freedom09 { get; set; }
		public string freedom10 { get; set; }
		public string freedom11 { get; set; }
		public string freedom12 { get; set; }
		public string freedom13 { get; set; }
		public int freedom14 { get; set; }
		public int freedom15 { get; set; }
		public int freedom16 { get; set; }
		public int freedomdatedif { get; set; }
        public string source1 { get; set; }
        public string source2 { get; set; }
        #endregion
    }
    /// <summary>
    /// Links to a source bill through sourcevchcode, sourcevchtype and sourcedlyorder instead of
    /// vchcode, and carries its own number, date and summary strings.
    /// </summary>
    public class RENMETRASaleReceiptOrderDetail
    {
        #region 核销来源单据
		public int sourcevchcode { get; set; }
        public int sourcevchtype { get; set; }
		public int sourcedlyorder { get; set; }
		/// <summary>
		/// sourcetimestamp is an int, so it only holds values within Int32 range, up to
		/// 2,147,483,647.
		/// </summary>
		public int sourcetimestamp { get; set; }
		public string number { get; set; }
		public string date { get; set; }
		public string summary { get; set; }
		public string pusercode { get; set; }
		public string pfullname { get; set; }
		public string receivebusercode { get; set; }
		public string receivebfullname { get; set; }
		/// <summary>
		/// billtotal, billbalanceedtotal, billbalancetotal, total and billcurbalancetotal are all
		/// double.
		/// </summary>
		public double billtotal { get; set; }
		public double billbalanceedtotal { get; set; }
		public double billbalancetotal { get; set; }
		public double total { get; set; }
		public double billcurbalancetotal { get; set; }
		public string freedom01 { get; set; }
		public string freedom02 { get; set; }
		public string freedom03 { get; set; }
		public string freedom04 { get; set; }
		public string freedom05 { get; set; }
		public string freedom06 { get; set; }
		public string freedom07 { get; set; }
		public string freedom08 { get; set; }
		public string freedom09 { get; set; }
		public string freedom10 { get; set; }
		public string freedom11 { get; set; }
		public string freedom12 { get; set; }
		public string freedom13 { get; set; }
		public int freedom14 { get; set; }
		public int freedom15 { get; set; }
		public int freedom16 { get; set; }
		public int freedomdatedif { get; set; }
		public string ftypeid { get; set; }
		public string ct1fullname { get; set; }
		public string stypeid { get; set; }
		public string ct2fullname { get; set; }
		public string c3typeid { get; set; }
		public string c4typeid { get; set; }
		public string blockno { get; set; }
		/// <summary>
		/// blockno and prodate are plain strings too, and no format is checked for either.
		/// </summary>
		public string prodate { get; set; }
        public string source1 { get; set; }
        public string source2 { get; set; }
        #endregion
    }
}
