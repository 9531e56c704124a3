using System.Collections.Generic;

namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// Here the payload is wrapped under purchaseOrderDTO rather than the dto envelope of
    /// BaseParam.
    /// </summary>
    public class PurchaseOrderCreateParam
    {
        /// <summary>
        /// 采购订单 DTO
        /// </summary>
        public Purchaseorderdto purchaseOrderDTO { get; set; }
    }
    public class Purchaseorderdto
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
        public PurchaseOrderPartner Partner { get; set; }
        /// <summary>
        /// 交货方式
        /// </summary>
        public PurchaseOrderBusinesstype BusinessType { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string LinkMan { get; set; }
        /// <summary>
        /// 采购联系电话
        /// </summary>
        public string ContactPhone { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
        /// <summary>
        /// 采购订单从 DTO
        /// </summary>
        public List<PurchaseOrderVoucherdetail> VoucherDetails { get; set; }
        /// <summary>
        /// Non-nullable, so these go out as 0 when not set, unlike the nullable amounts in other
        /// requests.
        /// </summary>
        public decimal OrigEarnestMoney { get; set; }
        public decimal EarnestMoney { get; set; }
    }
    public class PurchaseOrderPartner
    {
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string Code { get; set; }
    }
    public class PurchaseOrderBusinesstype
    {
        /// <summary>
        /// 业务类型编码
        /// </summary>
        public string Code { get; set; }
    }
    /// <summary>
    /// All amounts in a line are non-nullable decimals, so unset values go out as 0 and not as
    /// absent.
    /// </summary>
    public class PurchaseOrderVoucherdetail
    {
        /// <summary>
        /// 存货
        /// </summary>
        public PurchaseOrderInventory Inventory { get; set; }
        /// <summary>
        /// 订货单位
        /// </summary>
        public PurchaseOrderUnit Unit { get; set; }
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
    }
    public class PurchaseOrderInventory
    {
        /// <summary>
        /// 存货编码
        /// </summary>
        public string Code { get; set; }
    }
    public class PurchaseOrderUnit
    {
        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string Name { get; set; }
    }
}
