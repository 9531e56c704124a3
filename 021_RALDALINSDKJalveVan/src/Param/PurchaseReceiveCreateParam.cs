using System.Collections.Generic;

namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// Wrapped under "dto", matching the shape of BaseParam&lt;PurchaseReceivedto&gt;.
    /// </summary>
    public class PurchaseReceiveCreateParam
    {
        public PurchaseReceivedto dto { get; set; }
    }
    public class PurchaseReceivedto
    {
        /// <summary>
        /// 填制日期
        /// </summary>
        public string VoucherDate { get; set; }
        /// <summary>
        /// 外部单据号
        /// </summary>
        public string ExternalCode { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public PurchaseReceivePartner Partner { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
        /// <summary>
        /// 进仓单明细列表
        /// </summary>
        public List<PurchaseReceiveVoucherdetail> RDRecordDetails { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public PurchaseReceiveVoucherType VoucherType { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public PurchaseReceiveWarehouse Warehouse { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>
        public PurchaseReceiveBusiType BusiType { get; set; }
    }
    public class PurchaseReceiveBusiType
    {
        public string Code { get; set; }
    }

    public class PurchaseReceivePartner
    {
        public string Code { get; set; }
    }

    public class PurchaseReceiveVoucherType
    {
        public string Code { get; set; }
    }
    public class PurchaseReceiveWarehouse
    {
        public string Code { get; set; }
    }
    /// <summary>
    /// No property in this file uses this type; BusiType uses PurchaseReceiveBusiType.
    /// </summary>
    public class PurchaseReceiveBusinesstype
    {
        public string Code { get; set; }
    }
    /// <summary>
    /// Every numeric field is a non-nullable decimal, so anything unset is sent as 0.
    /// </summary>
    public class PurchaseReceiveVoucherdetail
    {
        /// <summary>
        /// 存货
        /// </summary>
        public PurchaseReceiveInventory Inventory { get; set; }
        /// <summary>
        /// 订货单位
        /// </summary>
        public PurchaseReceiveUnit Unit { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Quantity { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal DiscountRate { get; set; }
        /// <summary>
        /// 增值税率
        /// </summary>
        public decimal TaxRate { get; set; }
        /// <summary>
        /// 含税单价
        /// </summary>
        public decimal OrigDiscountPrice { get; set; }
        /// <summary>
        /// 来货数量
        /// </summary>
        public decimal ArrivalQuantity { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal Amount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal TaxAmount { get; set; }
        /// <summary>
        /// 含税单价
        /// </summary>
        public decimal TaxPrice { get; set; }
        /// <summary>
        /// 税
        /// </summary>
        public decimal Tax { get; set; }
    }
    public class PurchaseReceiveInventory
    {
        /// <summary>
        /// 存货编码
        /// </summary>
        public string Code { get; set; }
    }
    public class PurchaseReceiveUnit
    {
        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string Name { get; set; }
    }
}
