using System.Collections.Generic;

namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// Request body for creating a partner, meaning a customer or supplier. Nested references are
    /// identified by Code except bank accounts, tax rate and bank info, which use Name.
    /// </summary>
    public class PartnerCreateParam
    {
        /// <summary>
        /// 客户类型设置
        /// </summary>
        public Partnertype PartnerType { get; set; }
        /// <summary>
        /// 销售部门
        /// </summary>
        public Saledepartment SaleDepartment { get; set; }
        /// <summary>
        /// 接收电子发票邮箱
        /// </summary>
        public string ElectronicInvoiceReceiveEMail { get; set; }
        /// <summary>
        /// 购货合同期限（天）
        /// </summary>
        public int? PurchaseCreditDays { get; set; }
        /// <summary>
        /// 银行账户信息
        /// </summary>
        public Partnerbankinfodto[] PartnerBankInfoDTOs { get; set; }
        /// <summary>
        /// 客户地址
        /// </summary>
        public string CustomerAddressPhone { get; set; }
        /// <summary>
        /// 物流网点
        /// </summary>
        public Logisticsnetwork LogisticsNetwork { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 采购对账日（天）
        /// </summary>
        public int? PurchaseCheckDate { get; set; }
        /// <summary>
        /// 开户银行
        /// </summary>
        public Accbank Accbank { get; set; }
        /// <summary>
        /// 结算往来单位
        /// </summary>
        public Settlementpartner SettlementPartner { get; set; }
        /// <summary>
        /// 启用门店档案
        /// </summary>
        public bool RunShop { get; set; }
        /// <summary>
        /// 停用
        /// </summary>
        public bool Disabled { get; set; }
        /// <summary>
        /// 接收电子发票手机号
        /// </summary>
        public string ElectronicInvoiceReceiveMobilePhone { get; set; }
        /// <summary>
        /// 采购含税
        /// </summary>
        public bool IsContainTaxOnPurchase { get; set; }
        /// <summary>
        /// 动态属性
        /// </summary>
        public Dynamicpropertyvalue[] DynamicPropertyValues { get; set; }
        /// <summary>
        /// 建档日期
        /// </summary>
        public string MadeRecordDate { get; set; }
        /// <summary>
        /// 发票电话
        /// </summary>
        public string InvoicePhone { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 采购合同周期（月）
        /// </summary>
        public int? PurchaseSpaceMonth { get; set; }
        /// <summary>
        /// 默认开票类型
        /// </summary>
        public Defaultinvoicetypeofpayment DefaultInvoiceTypeOfPayment { get; set; }
        /// <summary>
        /// 销售对账周期(月)
        /// </summary>
        public decimal? SaleCreditLine { get; set; }
        /// <summary>
        /// 销售对账天
        /// </summary>
        public string SaleCheckMonth { get; set; }
        /// <summary>
        /// 地区
        /// </summary>
        public District District { get; set; }
        /// <summary>
        /// 默认销售业务员
        /// </summary>
        public Saleman SaleMan { get; set; }
        /// <summary>
        /// 采购结算方式
        /// </summary>
        public Purchasesettlestyle PurchaseSettleStyle { get; set; }
        /// <summary>
        /// 默认收款银行账户
        /// </summary>
        public Defaultbankaccountofreceive DefaultBankAccountOfReceive { get; set; }
        /// <summary>
        /// 销售对账日(天)
        /// </summary>
        public string SaleCheckDate { get; set; }
        /// <summary>
        /// 自动建会员
        /// </summary>
        public bool AutoCreateMember { get; set; }
        /// <summary>
        /// 默认付款银行账号
        /// </summary>
        public Defaultbankaccountofpayment DefaultBankAccountOfPayment { get; set; }
        /// <summary>
        /// 销售结算方式
        /// </summary>
        public Salesettlestyle SaleSettleStyle { get; set; }
        /// <summary>
        /// 销售起始日期
        /// </summary>
        public string SaleStartDate { get; set; }
        /// <summary>
        /// 客户地址
        /// </summary>
        public List<Partneraddresdto> PartnerAddresDTOs { get; set; }
        /// <summary>
        /// 客户级次
        /// </summary>
        public Partnerclass PartnerClass { get; set; }
        /// <summary>
        /// 默认付款结算方式
        /// </summary>
        public Defaultsettlestyleofpayment DefaultSettleStyleOfPayment { get; set; }
        /// <summary>
        /// 销售合同期限（天）
        /// </summary>
        public int? SaleCreditDays { get; set; }
        /// <summary>
        /// 采购税率
        /// </summary>
        public Taxrate TaxRate { get; set; }
        /// <summary>
        /// 经营销售客户
        /// </summary>
        public bool SellCustomer { get; set; }
        /// <summary>
        /// 简称
        /// </summary>
        public string ShortHand { get; set; }
        /// <summary>
        /// 默认收款结算方式
        /// </summary>
        public Defaultsettlestyleofreceive DefaultSettleStyleOfReceive { get; set; }
        /// <summary>
        /// 发票抬头
        /// </summary>
        public string PartnerInvoiceName { get; set; }
        /// <summary>
        /// 采购对账周期
        /// </summary>
        public int? PurchaseCheckMonth { get; set; }
        /// <summary>
        /// 销售价格等级
        /// </summary>
        public Pricegrade PriceGrade { get; set; }
        /// <summary>
        /// 对公账户
        /// </summary>
        public string BankAccount { get; set; }
        /// <summary>
        /// 对公账户开户行
        /// </summary>
        public string eAccount { get; set; }
        /// <summary>
        /// 动态属性Key
        /// </summary>
        public Dynamicpropertykey[] DynamicPropertyKeys { get; set; }
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public string TaxRegcode { get; set; }
        /// <summary>
        /// 发票地址
        /// </summary>
        public string InvoiceAddress { get; set; }
        /// <summary>
        /// 购货合同起始日期
        /// </summary>
        public string PurchaseStartDate { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public Membertype MemberType { get; set; }
        /// <summary>
        /// 默认收款开票类型
        /// </summary>
        public Defaultinvoicetypeofreceive DefaultInvoiceTypeOfReceive { get; set; }
        /// <summary>
        /// 客户联系人
        /// </summary>
        public string Representative { get; set; }
        /// <summary>
        /// 往来单位简称
        /// </summary>
        public string PartnerAbbName { get; set; }
        /// <summary>
        /// 销售合同期限（月）
        /// </summary>
        public int? SaleSpaceMonth { get; set; }
        /// <summary>
        /// 自动取消网店订单
        /// </summary>
        public bool IsAutoCancel { get; set; }

    }

    public class Partnertype
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Saledepartment
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }

    public class Logisticsnetwork
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Accbank
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Settlementpartner
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Defaultinvoicetypeofpayment
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }

    public class District
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Saleman
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Purchasesettlestyle
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Defaultbankaccountofreceive
    {
        /// <summary>
        /// 银行账户名称
        /// </summary>
        public string Name { get; set; }
    }
    public class Defaultbankaccountofpayment
    {
        /// <summary>
        /// 银行账户名称
        /// </summary>
        public string Name { get; set; }
    }
    public class Salesettlestyle
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }

    public class Partnerclass
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Defaultsettlestyleofpayment
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Taxrate
    {
        /// <summary>
        /// 税率名称
        /// </summary>
        public string Name { get; set; }
    }

    public class Defaultsettlestyleofreceive
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Pricegrade
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Membertype
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class Defaultinvoicetypeofreceive
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    /// <summary>
    /// Bank info line: Status is an int here, while Status in Partneraddresdto is a string.
    /// </summary>
    public class Partnerbankinfodto
    {
        /// <summary>
        /// 状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 开户行
        /// </summary>
        public string PartnerBankAccount { get; set; }
        /// <summary>
        /// 是否默认银行
        /// </summary>
        public bool IsDefaultBank { get; set; }
        /// <summary>
        /// 开户行
        /// </summary>
        public Partneraccbank PartnerAccbank { get; set; }
    }
    public class Partneraccbank
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// Memberless placeholder, as with Dynamicpropertykey.
    /// </summary>
    public class Dynamicpropertyvalue
    {
    }
    /// <summary>
    /// IsDefaultAddress is a bool, so addresses that leave it unset are sent as not default.
    /// </summary>
    public class Partneraddresdto
    {
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 电子邮箱地址
        /// </summary>
        public string EmailAddr { get; set; }
        /// <summary>
        /// 职务
        /// </summary>
        public string Position { get; set; }
        /// <summary>
        /// 缺省地址
        /// </summary>
        public bool IsDefaultAddress { get; set; }
        /// <summary>
        /// QQ
        /// </summary>
        public string QqNo { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        public string Birthday { get; set; }
        /// <summary>
        /// MSN地址
        /// </summary>
        public string MsnAddress { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 联系人电话
        /// </summary>
        public string MobilePhone { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string Contact { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string ShipmentAddress { get; set; }
        /// <summary>
        /// 传真
        /// </summary>
        public string Fax { get; set; }
        /// <summary>
        /// 固话
        /// </summary>
        public string TelephoneNo { get; set; }
    }
    public class Dynamicpropertykey
    {
    }
}
