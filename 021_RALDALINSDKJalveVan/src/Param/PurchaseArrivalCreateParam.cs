using System.Collections.Generic;

namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// Sent unwrapped: header fields sit at the root of the body, not under a dto key.
    /// </summary>
    public class PurchaseArrivalCreateParam
    {
        /// <summary>
        /// 单号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 填制日期
        /// </summary>
        public string VoucherDate { get; set; }
        /// <summary>
        /// 票据类型
        /// </summary>
        public CodeReferenceDTO InvoiceType { get; set; }
        /// <summary>
        /// 外部单据号
        /// </summary>
        public string ExternalCode { get; set; }
        /// <summary>
        /// 交货方式
        /// </summary>
        public PurchaseArrivalBusinesstype BusinessType { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public PurchaseArrivalPartner Partner { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public PurchaseArrivalWarehouse Warehouse { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
        /// <summary>
        /// 单据体
        /// </summary>
        public List<PurchaseArrivalVoucherdetail> VoucherDetails { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public CodeDTO Clerk { get; set; }
        /// <summary>
        /// 部门
        /// </summary>
        public CodeDTO Department { get; set; }
        /// <summary>
        /// Settlement lines for multiple payment methods; each one references its bank account by
        /// Name and carries an amount in the original currency.
        /// </summary>
        public List<PurchaseArrivalArrivalmultisettledetail> ArrivalMultiSettleDetails { get; set; }
    }
    /// <summary>
    /// No property in this file uses this type; InvoiceType uses CodeReferenceDTO.
    /// </summary>
    public class PurchaseArrivalInvoicetype
    {
        public string Code { get; set; }
    }

    public class PurchaseArrivalBusinesstype
    {
        public string Code { get; set; }
    }

    public class PurchaseArrivalPartner
    {
        public string Code { get; set; }
    }

    public class PurchaseArrivalWarehouse
    {
        public string Code { get; set; }
    }

    public class PurchaseArrivalVoucherdetail
    {
        /// <summary>
        /// 存货
        /// </summary>
        public PurchaseArrivalInventory Inventory { get; set; }
        /// <summary>
        /// 订货单位
        /// </summary>
        public PurchaseArrivalUnit Unit { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Quantity { get; set; }
        /// <summary>
        /// 价税合计金额
        /// </summary>
        public decimal OrigTaxAmount { get; set; }
        /// <summary>
        /// 折扣金额
        /// </summary>
        public decimal OrigDiscountAmount { get; set; }
        /// <summary>
        /// 含税单价
        /// </summary>
        public decimal OrigDiscountPrice { get; set; }
        /// <summary>
        /// 增值税率
        /// </summary>
        public decimal? TaxRate { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public WarehouseDTO Warehouse { get; set; }
    }


    public class PurchaseArrivalInventory
    {
        /// <summary>
        /// 存货编码
        /// </summary>
        public string Code { get; set; }
    }
    public class PurchaseArrivalUnit
    {
        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string Name { get; set; }
    }
    public class PurchaseArrivalArrivalmultisettledetail
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 结算方式
        /// </summary>
        public PurchaseArrivalSettlestyle SettleStyle { get; set; }
        /// <summary>
        /// 银行账户
        /// </summary>
        public PurchaseArrivalBankaccount BankAccount { get; set; }
        /// <summary>
        /// 原币金额
        /// </summary>
        public decimal origAmount { get; set; }
        /// <summary>
        /// 票据号
        /// </summary>
        public string documentCode { get; set; }
    }
    public class PurchaseArrivalSettlestyle
    {
        /// <summary>
        /// 结算方式编码
        /// </summary>
        public string Code { get; set; }
    }

    public class PurchaseArrivalBankaccount
    {
        /// <summary>
        /// 银行账户名称
        /// </summary>
        public string Name { get; set; }
    }
}
