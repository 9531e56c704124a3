using System.Collections.Generic;

namespace RALDALIN.Client.Model.ErpAPI
{
    /// <summary>
    /// Connection settings for the accounting system. The appId and secret travel with this object,
    /// so it should not be logged or serialized as a whole.
    /// </summary>
    public class SymeViaLoginUser
    {
        public string apiUrl { get; set; }
        public string database { get; set; }     
        public int shopId { get; set; }
        public string appId { get; set; }
        public string secret { get; set; }
    }
    /// <summary>
    /// 天灵单据保存请求参数
    /// </summary>
    public class SymeViaBillAddParam
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public int Vchcode { get; set; }

        /// <summary>
        /// Date and the other text fields go out exactly as given. Nothing in this class checks
        /// their format.
        /// </summary>
        public string Date { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// ifcheck and checke are public fields, not properties. Newtonsoft.Json still serializes
        /// public fields, so they are sent with the properties. Turning them into properties keeps
        /// the JSON the same.
        /// </summary>
        public string ifcheck;
        public string checke;
        public string VchType { get; set; }
        /// <summary>
        /// 制单备注
        /// </summary>
        public string Summary { get; set; }
        /// <summary>
        /// 单据备注
        /// </summary>
        public string Comment { get; set; }
        public string BTypeId { get; set; }
        /// <summary>
        /// 往来户id
        /// </summary>
        public string gatherbtypeid { get; set; }
        public string zctypeid { get; set; }
        public string ETypeId { get; set; }
        public string KTypeId { get; set; }
        public string KTypeId2 { get; set; }
        public string Atypeid { get; set; }
        public string Period { get; set; }
        public string accounte { get; set; }
        public string inputno { get; set; }
        public string szPostNo { get; set; }
        /// <summary>
        /// draft is an int flag here. SymeViaOrderBillAddParam documents it as 0 save, 1 save and
        /// audit.
        /// </summary>
        public int draft { get; set; }
        public string redword { get; set; }
        public int nAttach { get; set; }
        public int nBillType { get; set; }
        public string szGatheringDate { get; set; }
        public string DeptID { get; set; }
        public string PRTypeid  { get; set; }
        /// <summary>
        /// 付款状态 -1:未付款, 0:未付清,1:已付清
        /// </summary>
        public int VchtypeState { get; set; }
        public int VIPCardID { get; set; }
        public int VIPDisCount { get; set; }
        public int DefDiscount { get; set; }
        /// <summary>
        /// nTotal is a decimal, so amounts keep their exact cents, for example 12.30 stays 12.30
        /// with no binary rounding.
        /// </summary>
        public decimal nTotal { get; set; }
        public int SaveCardID { get; set; }
        public string guid { get; set; }

        /// <summary>
        /// 不考虑
        /// </summary>
        public string fctypeid { get; set; }
        /// <summary>
        /// 不考虑
        /// </summary>
        public decimal fcrate { get; set; }
        /// <summary>
        /// 省id
        /// </summary>
        public string province { get; set; }
        /// <summary>
        /// 市id
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// 县/地区id
        /// </summary>
        public string region { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string btypeholder { get; set; }
        /// <summary>
        /// 联系号码
        /// </summary>
        public string btypetel { get; set; }

        /// <summary>
        /// 是否E店单
        /// </summary>
        public int iseo { get; set; }
        /// <summary>
        /// 1:批发单
        /// 2：普通分销直接收款
        /// 3：普通分销没有直接收款
        /// 4：总代销售单
        /// 5：总代配送单
        /// 11：总代分销直接收款
        /// 12：总代分销没有收款
        /// </summary>
        public int ordertype { get; set; }

        /// <summary>
        /// 1:普通订单
        /// 2：批发订单
        /// </summary>
        public int orderclass { get; set; }

        /// <summary>
        /// 原订单号（E店）
        /// </summary>
        public string eoorderno { get; set; }

        /// <summary>
        /// 原订单时间（E店）
        /// </summary>
        public string eocreatedatetime { get; set; }

        /// <summary>
        /// 单据明细
        /// </summary> 
        public List<SymeViaBillAddParamDetail> details { get; set; }
        /// <summary>
        /// 是否自动审核
        /// </summary>
        public bool IsAutoPass { get; set; }
    }

    /// <summary>
    /// One line of a bill. The quantity, price and cost fields here are decimals, unlike the string
    /// fields in SymeViaOrderBillAddParamDetail.
    /// </summary>
    public class SymeViaBillAddParamDetail
    {
        public int szrowid { get; set; }
        public int colrowno { get; set; }
        public string AtypeId { get; set; }
        public string BTypeId { get; set; }
        public string ETypeId { get; set; }
        public string KtypeId { get; set; }
        public string KtypeId2 { get; set; }
        public string kwtypeid { get; set; }
        public string PtypeId { get; set; }
        /// <summary>
        /// qty, price and total are independent decimals. Nothing here enforces total = qty *
        /// price, for example 3 * 4.50 = 13.50, so the caller must fill them consistently.
        /// </summary>
        public decimal qty { get; set; }
        public decimal discount { get; set; }
        public decimal discountprice { get; set; }
        public decimal costtotal { get; set; }
        public decimal costprice { get; set; }
        public string blockno { get; set; }
        public string goodsorderid { get; set; }
        public decimal price { get; set; }
        public decimal total { get; set; }
        public string prodate { get; set; }
        public decimal taxprice { get; set; }
        public decimal taxtotal { get; set; }
        public decimal tax { get; set; }
        public string date { get; set; }
        public string usedtype { get; set; }
        public string period { get; set; }
        public decimal tax_total { get; set; }
        public decimal discounttotal { get; set; }
        public decimal dassqty { get; set; }
        public decimal dassprice { get; set; }
        public decimal dassdiscountprice { get; set; }
        public decimal dasstaxprice { get; set; }
        /// <summary>
        /// dunitrate sits beside dassqty and dassprice. It is a decimal, so a rate such as 12
        /// carries no rounding.
        /// </summary>
        public decimal dunitrate { get; set; }
        public string ncostmode { get; set; }
        public string unit { get; set; }
        public string OrderDlyCode { get; set; }
        public string OrderCode { get; set; }
        public string OrderVchtype { get; set; }
        public string dInvoceTotal { get; set; }
        public string DeptID { get; set; }
        public decimal RetailPrice { get; set; }
        public int nPstatus { get; set; }
        public string pgManCode { get; set; }
        public string PjobManCode { get; set; }
        public string ndlyorder { get; set; }
        public string UsefulEndDate { get; set; }
        public string GoodsBatchID { get; set; }
        public string szUbarcode { get; set; }
        public string fctypeid { get; set; }
        public decimal fcrate { get; set; }
        public decimal fctotal { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// 天灵单据明细标识
        /// </summary>
        public string marsDetialId { get; set; }
    }

    /// <summary>
    /// Order counterpart of SymeViaBillAddParam. It has fewer party ids and adds DTypeId,
    /// nYearPeriod and AuditState.
    /// </summary>
    public class SymeViaOrderBillAddParam
    {
        /// <summary>
        /// 单据号
        /// </summary>
        public int Vchcode { get; set; }

        public string Date { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// These are public fields as well. Newtonsoft.Json serializes them just like the
        /// properties.
        /// </summary>
        public string ifcheck;
        public string checke;
        public string VchType { get; set; }
        /// <summary>
        /// 制单备注
        /// </summary>
        public string Summary { get; set; }
        /// <summary>
        /// 单据备注
        /// </summary>
        public string Comment { get; set; }
        public string BTypeId { get; set; }
        public string ETypeId { get; set; }
        public string KTypeId { get; set; }
        public string KTypeId2 { get; set; }
        public string Period { get; set; }
        public string accounte { get; set; }
        public string inputno { get; set; }
        /// <summary>
        /// 0保存 1保存并审核
        /// </summary>
        public int draft { get; set; }
        /// <summary>
        /// 是否整单折扣
        /// </summary>
        public int DefDiscount { get; set; }
        public string redword { get; set; }
        public string szGatheringDate { get; set; }
        public decimal nTotal { get; set; }
        /// <summary>
        /// nYearPeriod is an int here but a string in the detail class. Convert explicitly when
        /// copying it between the two.
        /// </summary>
        public int nYearPeriod { get; set; }
        /// <summary>
        /// 区域ID
        /// </summary>
        public string DTypeId { get; set; }

        public decimal fcrate { get; set; }
        public decimal fctotal { get; set; }
        public string fctypeid { get; set; }
        /// <summary>
        /// 省id
        /// </summary>
        public string province { get; set; }
        /// <summary>
        /// 市id
        /// </summary>
        public string city { get; set; }
        /// <summary>
        /// 县/地区id
        /// </summary>
        public string region { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string address { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string btypeholder { get; set; }
        /// <summary>
        /// 联系号码
        /// </summary>
        public string btypetel { get; set; }

        /// <summary>
        ///  0待审核 1已审核
        /// </summary>
        public int AuditState { get; set; }
        /// <summary>
        /// 单据明细
        /// </summary> 
        public List<SymeViaOrderBillAddParamDetail> details { get; set; }
        /// <summary>
        /// 是否自动审核
        /// </summary>
        public bool IsAutoPass { get; set; }
    }

    /// <summary>
    /// Field names here are lower case, while SymeViaBillAddParamDetail uses mixed case.
    /// Newtonsoft.Json writes each name as declared, so renaming a member changes the JSON key.
    /// </summary>
    public class SymeViaOrderBillAddParamDetail
    {
        /// <summary>
        /// szrowid, colrowno and atypeid are public fields, so they are still serialized.
        /// </summary>
        public int szrowid;
        public int colrowno;
        public string atypeid;
        public string BTypeId { get; set; }

        public string ETypeId { get; set; }

        public decimal fcrate { get; set; }

        public decimal fctotal { get; set; }

        public string customer { get; set; }

        public string bomtype { get; set; }

        public string bomvchcode { get; set; }

        public string sltypeid { get; set; }

        public string fctypeid { get; set; }

        public string pjobmancode { get; set; }

        public string pgholqty { get; set; }

        public string dpgholinqty { get; set; }

        public string prodate { get; set; }
        public string usefulenddate { get; set; }

        public string goodsbatchid { get; set; }

        public string szubarcode { get; set; }

        public int npstatus { get; set; }

        public string nyearperiod { get; set; }

        public string sideqty { get; set; }

        public string pgmancode { get; set; }

        public string snmancode { get; set; }

        public string kwmancode { get; set; }

        public string vchtype { get; set; }

        public string ncostmode { get; set; }

        public string unit { get; set; }

        public string ordercode { get; set; }

        public string orderdlycode { get; set; }

        public string ordervchtype { get; set; }

        public decimal discounttotal { get; set; }

        public decimal dassqty { get; set; }

        public decimal dassprice { get; set; }

        public decimal dassdiscountprice { get; set; }


        public decimal dasstaxprice { get; set; }


        public decimal dunitrate { get; set; }


        public string comment { get; set; }

        public string date { get; set; }
        public string usedtype { get; set; }

        public string period { get; set; }

        public decimal tax_total { get; set; }

        public decimal tax { get; set; }

        public decimal price { get; set; }

        public decimal total { get; set; }

        public string jhdate { get; set; }

        public decimal taxprice { get; set; }
        public decimal taxtotal { get; set; }
        public decimal discount { get; set; }
        public decimal discountprice { get; set; }
        /// <summary>
        /// costtotal, costprice and qty are strings here, unlike the decimals in
        /// SymeViaBillAddParamDetail. Format the numbers to text before assigning them.
        /// </summary>
        public string costtotal { get; set; }
        public string costprice { get; set; }
        public string blockno { get; set; }
        public string goodsorderid { get; set; }
        public string szprojectid { get; set; }
        public string ktypeid { get; set; }
        public string ktypeid2 { get; set; }
        public string kwtypeid { get; set; }
        public string ptypeid { get; set; }
        public string qty { get; set; }
    }


    /// <summary>
    /// 天灵作废单据参数
    /// </summary>
    public class SymeViaBillCancelParam
    {
        //kfly.VchCode_823  是  825带入的，不可修改。
        public int Vchcode { get; set; }
        //kfly.BillCode_45  是  825带入的，不可修改。
        public string Number { get; set; }
    }
}
