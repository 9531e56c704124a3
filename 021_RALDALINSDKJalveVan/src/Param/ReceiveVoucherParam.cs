using System.Collections.Generic;

namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// 收款单参数
    /// </summary>
    public class ReceiveVoucherParam
    {
        /// <summary>
        /// 价税合计
        /// </summary>
        public string OrigAllowances { get; set; }

        /// <summary>
        /// 是否收款
        /// </summary>
        public bool IsReceiveFlag { get; set; } = true;

        /// <summary>
        /// 汇率
        /// </summary>
        public decimal? ExchangeRate { get; set; }

        /// <summary>
        /// 动态属性值
        /// </summary>
        public List<ReceiveVoucherDynamicpropertyvalue> DynamicPropertyValues { get; set; }

        /// <summary>
        /// 销售订单号
        /// </summary>
        public string SaleOrderCode { get; set; }
 
        /// <summary>
        /// 是否部分核销
        /// </summary>
        public bool IsPartCancel { get; set; }

        /// <summary>
        /// 动态属性Key
        /// </summary>
        public List<ReceiveVoucherDynamicpropertykey> DynamicPropertyKeys { get; set; }

        /// <summary>
        /// 业务类型
        /// </summary>
        public ReceiveVoucherBusitype BusiType { get; set; }

        /// <summary>
        /// 是否核销原单
        /// </summary>
        public bool IsCancelOriginal { get; set; }
 
        /// <summary>
        /// 项目
        /// </summary>
        public ReceiveVoucherProject Project { get; set; }

        /// <summary>
        /// 部门
        /// </summary>
        public ReceiveVoucherDepartment Department { get; set; }

        /// <summary>
        /// 单据日期 必传
        /// </summary>
        public string VoucherDate { get; set; }
 
        /// <summary>
        /// 收款单明细列表
        /// </summary>
        public List<ReceiveVoucherDetail> Details { get; set; }

        /// <summary>
        /// 币种
        /// </summary>
        public ReceiveVoucherCurrency Currency { get; set; }

        /// <summary>
        /// 采购销售单号
        /// </summary>
        public string PurchaseOrderCode { get; set; }

        /// <summary>
        /// 往来单位
        /// </summary>
        public ReceiveVoucherPartner Partner { get; set; }

        /// <summary>
        /// 业务员
        /// </summary>
        public ReceiveVoucherPerson Person { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public ReceiveVoucherVoucherstate VoucherState { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }

        /// <summary>
        /// 表头收款明细
        /// </summary>
        public List<ReceiveVoucherArapmultisettledetail> ArapMultiSettleDetails { get; set; }
 
        /// <summary>
        /// 外部单据号
        /// </summary>
        public string ExternalCode { get; set; }
    }

    /// <summary>
    /// 业务类型
    /// </summary>
    public class ReceiveVoucherBusitype
    {
        /// <summary>
        /// 业务类型代码
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// 项目
    /// </summary>
    public class ReceiveVoucherProject
    {
        /// <summary>
        /// Lower-case name, unlike the Code properties beside it, so a case-sensitive serializer
        /// emits "code" here but "Code" elsewhere; renaming it changes the posted key.
        /// </summary>
        public string code { get; set; }
    }

    /// <summary>
    /// 部门
    /// </summary>
    public class ReceiveVoucherDepartment
    {
        /// <summary>
        /// 部门代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 部门名称
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 币种
    /// </summary>
    public class ReceiveVoucherCurrency
    {
        /// <summary>
        /// 币种代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 币种名称
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 往来单位
    /// </summary>
    public class ReceiveVoucherPartner
    {
        /// <summary>
        /// 往来单位代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 往来单位名称
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 业务员
    /// </summary>
    public class ReceiveVoucherPerson
    {
        /// <summary>
        /// 业务员代码
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// 单据状态
    /// </summary>
    public class ReceiveVoucherVoucherstate
    {
        /// <summary>
        /// 单据状态代码
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// Has no members, so any list of these can carry only empty objects; the count of items is the
    /// only thing it conveys.
    /// </summary>
    public class ReceiveVoucherDynamicpropertyvalue
    {
    }

    /// <summary>
    /// Also has no members; items of a DynamicPropertyKeys list serialize as empty objects.
    /// </summary>
    public class ReceiveVoucherDynamicpropertykey
    {
    }

    /// <summary>
    /// 收款单明细列表
    /// </summary>
    public class ReceiveVoucherDetail
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string VoucherCode { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public string OrigCurrentAmount { get; set; }

        /// <summary>
        /// 单据ID
        /// </summary>
        public int? VoucherDetailID { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public ReceiveVoucherVouchertype VoucherType { get; set; }
    }

    /// <summary>
    /// Voucher type of the document a detail line settles against, identified only by code.
    /// </summary>
    public class ReceiveVoucherVouchertype
    {
        /// <summary>
        /// The code of that voucher type.
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// 表头收款明细
    /// </summary>
    public class ReceiveVoucherArapmultisettledetail
    {

        /// <summary>
        /// 结算金额
        /// </summary>
        public decimal OrigAmount { get; set; }

        /// <summary>
        /// 结算方式
        /// </summary>
        public ReceiveVoucherSettlestyle SettleStyle { get; set; }

        /// <summary>
        /// Bank account the settlement amount goes to, identified by name, not by code.
        /// </summary>
        public ReceiveVoucherBankaccount BankAccount { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
    }

    /// <summary>
    /// 结算方式
    /// </summary>
    public class ReceiveVoucherSettlestyle
    {
        /// <summary>
        /// 结算方式代码
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// 银行账号
    /// </summary>
    public class ReceiveVoucherBankaccount
    {
        /// <summary>
        /// Account name as the service knows it; there is no code field on this type.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 收款单返回结果
    /// </summary>
    public class ReceiveVoucherResult
    {

        /// <summary>
        /// Lower-case names here match the response keys as they stand. Code is an int, unlike the
        /// string code in ResultBase, so one result class cannot be used for both replies.
        /// </summary>
        public int code { get; set; }

        /// <summary>
        /// Message text returned alongside the code.
        /// </summary>
        public string message { get; set; }
       
        /// <summary>
        /// Stays null when the reply carries no data, so callers check for null before reading it.
        /// </summary>
        public List<ReceiveVoucherData> data { get; set; } 
    }

    /// <summary>
    /// 收款单法能结果详细
    /// </summary>
    public class ReceiveVoucherData
    {
        /// <summary>
        /// ID值
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 时间戳
        /// </summary>
        public string Ts { get; set; }

        /// <summary>
        /// 单据编号
        /// </summary>
        public string Code { get; set; }
    }
}
