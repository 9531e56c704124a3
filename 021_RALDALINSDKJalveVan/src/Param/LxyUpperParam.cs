using System.Collections.Generic;

namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// Header fields shared by purchase, transfer and delivery requests. The lists start out empty
    /// and Memo starts as an empty string, so they go out as empty values, not null, unless the
    /// caller clears them.
    /// </summary>
    public class IndexParamBase
    {
        /// <summary>
        /// 单据日期必填
        /// </summary>
        public string VoucherDate { get; set; }
        /// <summary>
        /// Caller-side document number, sent with the service's own Code.
        /// </summary>
        public string ExternalCode { get; set; }
        /// <summary>
        /// Document number on the service side.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Starts as true, so it is sent as true unless a caller sets it to false.
        /// </summary>
        public bool IsModifiedCode { get; set; } = true;
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; } = string.Empty;
        /// <summary>
        ///动态属性keys
        /// </summary>
        public List<string> DynamicPropertyKeys { get; set; } = new List<string>();
        /// <summary>
        /// 动态属性
        /// </summary>
        public List<string> DynamicPropertyValues { get; set; } = new List<string>();
        /// <summary>
        /// 部门
        /// </summary>
        public CodeDTO Department { get; set; }

    }

    /// <summary>
    /// Code-only reference, used for department, clerk, warehouses, settle style and delivery mode
    /// alike.
    /// </summary>
    public class CodeDTO
    {
        /// <summary>
        /// Code of the referenced record.
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// Name-only reference, used where a record is looked up by name, such as the bank account in
    /// ArrivalMultiSettle.
    /// </summary>
    public class NameDTO
    {
        /// <summary>
        /// Name of the referenced record.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Code-only reference used for inventory, partner, customer and invoice type.
    /// </summary>
    public class CodeReferenceDTO
    {
        /// <summary>
        /// Code of the referenced record.
        /// </summary>
        public string Code { get; set; }

    }

    /// <summary>
    /// Business type, referenced by code.
    /// </summary>
    public class BusiTypeDTO
    {
        /// <summary>
        /// Business type code.
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// Warehouse reference that can carry an ID, a code, or both.
    /// </summary>
    public class WarehouseDTO
    {
        /// <summary>
        /// ID is a string here, not a number.
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Warehouse code.
        /// </summary>
        public string Code { get; set; }
    }

    /// <summary>
    /// Code reference used for both the payment type and the transport type.
    /// </summary>
    public class ReciveTypeDTO
    {
        /// <summary>
        /// Code of the chosen type.
        /// </summary>
        public string Code { get; set; }

    }

    /// <summary>
    /// Line fields shared by the purchase, transfer and delivery detail types.
    /// </summary>
    public class DetailsParamBase
    {
        /// <summary>
        /// Item on the line, referenced by code.
        /// </summary>
        public CodeReferenceDTO Inventory { get; set; }
        /// <summary>
        /// Main unit, referenced by name.
        /// </summary>
        public UnitParam Unit { get; set; }
        /// <summary>
        /// 辅助单位
        /// </summary>
        public UnitParam Unit2 { get; set; }
        /// <summary>
        /// 票面数量
        /// </summary>
        public decimal Quantity { get; set; }
    }

    /// <summary>
    /// Unit referenced by name.
    /// </summary>
    public class UnitParam
    {
        /// <summary>
        /// Unit name.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Storage location on a line. Quantity is a string here, unlike the decimal quantities on the
    /// line itself.
    /// </summary>
    public class inventoryLocations
    {
        /// <summary>
        /// Location code.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Quantity held as text.
        /// </summary>
        public string Quantity { get; set; }
    }

    /// <summary>
    /// 采购订单参数model
    /// </summary>
    public class PurchaseCreateParam : IndexParamBase
    {
        /// <summary>
        /// 发票类型 数据类型String 长度64
        /// </summary>
        public CodeReferenceDTO InvoiceType { get; set; }
        /// <summary>
        /// 业务类型 数据类型String 长度64
        /// </summary>
        public BusiTypeDTO BusinessType { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public WarehouseDTO Warehouse { get; set; }
        /// <summary>
        /// 通知日期
        /// </summary>
        public string PayDate { get; set; } = "";
        /// <summary>
        /// 采购员
        /// </summary>
        public CodeDTO Clerk { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public CodeReferenceDTO Partner { get; set; }
        /// <summary>
        /// 收货地址
        /// </summary>
        public string AcceptAddress { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string LinkMan { get; set; }
        /// <summary>
        /// 联系人电话
        /// </summary>
        public string LinkTelphone { get; set; }
        /// <summary>
        /// 运输方式
        /// </summary>
        public ReciveTypeDTO PayType { get; set; }
        /// <summary>
        /// 运往地
        /// </summary>
        public CodeDTO DeliveryMode { get; set; }
        /// <summary>
        /// 价税合计
        /// </summary>
        public decimal? OrigPaymentAmount { get; set; }
        /// <summary>
        /// 本次收款总额
        /// </summary>
        public decimal? PaymentCashAmount { get; set; }
        /// <summary>
        /// 采购订单明细列表
        /// </summary>
        public List<PurchaseDetailsParam> VoucherDetails { get; set; }
        /// <summary>
        /// 表头多次结算
        /// </summary>
        public List<ArrivalMultiSettle> ArrivalMultiSettleDetails { get; set; }

    }
    /// <summary>
    /// One settlement row in a header settlement list, shared by purchase and sale delivery. The
    /// bank account goes by name, the settle style by code.
    /// </summary>
    public class ArrivalMultiSettle
    {
        /// <summary>
        /// Code of the settlement row.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Settle style, by code.
        /// </summary>
        public CodeDTO SettleStyle { get; set; }
        /// <summary>
        /// Bank account, by name.
        /// </summary>
        public NameDTO BankAccount { get; set; }
        /// <summary>
        /// Non-nullable, so a row left unset is sent with an amount of 0.
        /// </summary>
        public decimal origAmount { get; set; }
        /// <summary>
        /// Number of the document this row settles.
        /// </summary>
        public string documentCode { get; set; }

    }

    /// <summary>
    /// Purchase order line. The decimal fields are non-nullable, so any left unset go out as 0. The
    /// batch and date strings start as empty strings, not null.
    /// </summary>
    public class PurchaseDetailsParam : DetailsParamBase
    {
        /// <summary>
        /// 换算率
        /// </summary>
        public decimal UnitExchangeRate { get; set; }
        /// <summary>
        /// 税额 必填
        /// </summary>
        public decimal OrigTaxAmount { get; set; }
        /// <summary>
        /// 折扣额
        /// </summary>
        public decimal OrigDiscount { get; set; }
        /// <summary>
        /// 是否折扣
        /// </summary>
        public bool IsPresent { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public WarehouseDTO Warehouse { get; set; }
        /// <summary>
        /// 库位
        /// </summary>
        public inventoryLocations inventoryLocations { get; set; }
        /// <summary>
        /// 批号
        /// </summary>
        public string Batch { get; set; } = string.Empty;
        /// <summary>
        /// 失效日期
        /// </summary>
        public string ExpiryDate { get; set; } = string.Empty;
        /// <summary>
        /// 生产日期
        /// </summary>
        public string ProductionDate { get; set; } = string.Empty;
        /// <summary>
        /// 明细通知日期
        /// </summary>
        public string AcceptDate { get; set; } = "";
    }

    /// <summary>
    /// 调拨单参数model
    /// </summary>
    public class TransVoucherCreateParam : IndexParamBase
    {
        /// <summary>
        /// 业务类型 数据类型String 长度64
        /// </summary>
        public CodeDTO BusiType { get; set; }
        /// <summary>
        /// 仓库 数据类型String 长度64
        /// </summary>
        public CodeDTO OutWarehouse { get; set; }
        /// <summary>
        /// 调入仓库
        /// </summary>
        public CodeDTO InWarehouse { get; set; }
        /// <summary>
        /// 调拨单明细列表
        /// </summary>
        public List<TransDetailsDetailsParam> TransDetails { get; set; }
    }

    /// <summary>
    /// Transfer line. Its three decimals are non-nullable and go out as 0 when unset.
    /// </summary>
    public class TransDetailsDetailsParam : DetailsParamBase
    {
        /// <summary>
        /// 换算率
        /// </summary>
        public decimal ChangeRate { get; set; }
        /// <summary>
        /// 调出库位
        /// </summary>
        public decimal OutAmount { get; set; }
        /// <summary>
        /// 调入库位
        /// </summary>
        public decimal InAmount { get; set; }

    }

    /// <summary>
    /// Sale order line. It does not derive from DetailsParamBase, so it has no Unit2 and declares
    /// its own Inventory, Unit and Quantity.
    /// </summary>
    public class SaleOrderDetailsParam
    {
        /// <summary>
        /// Item on the line, by code.
        /// </summary>
        public CodeReferenceDTO Inventory { get; set; }
        /// <summary>
        /// Unit, by name.
        /// </summary>
        public UnitParam Unit { get; set; }
        /// <summary>
        /// 数量 必填
        /// </summary>
        public decimal Quantity { get; set; }
        /// <summary>
        /// 价税总额 必填
        /// </summary>
        public decimal OrigTaxAmount { get; set; }
        /// <summary>
        /// 是否折扣
        /// </summary>
        public bool IsPresent { get; set; }
        /// <summary>
        /// 仓库 数据类型String
        /// </summary>
        public inventoryLocations inventoryLocations { get; set; }
        /// <summary>
        /// 最新采购价含税单价
        /// </summary>
        public decimal? LatestPOrigTaxPrice { get; set; }
        /// <summary>
        /// 最新销售价
        /// </summary>
        public decimal? LatestSaleOrigTaxPrice { get; set; }
        /// <summary>
        /// Warehouse for this line.
        /// </summary>
        public WarehouseDTO Warehouse { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string DetailMemo { get; set; }
    }

    /// <summary>
    /// 销售订单参数model
    /// </summary>
    public class SaleOrderParam
    {
        /// <summary>
        /// Document date for the sale order.
        /// </summary>
        public string VoucherDate { get; set; }
        /// <summary>
        /// Caller-side document number.
        /// </summary>
        public string ExternalCode { get; set; }
        /// <summary>
        /// Document number on the service side.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 来往单位 外部交易单位编码
        /// </summary>
        public CodeReferenceDTO Customer { get; set; }
        /// <summary>
        /// 送货地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 收货人姓名
        /// </summary>
        public string LinkMan { get; set; }
        /// <summary>
        /// 收货人电话
        /// </summary>
        public string ContactPhone { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Memo { get; set; }
        /// <summary>
        /// 动态属性名称字符串
        /// </summary>
        public List<string> DynamicPropertyKeys { get; set; } = new List<string>();
        /// <summary>
        /// 动态属性对应字符串
        /// </summary>
        public List<string> DynamicPropertyValues { get; set; } = new List<string>();
        /// <summary>
        /// 销售订单明细列表
        /// </summary>
        public List<SaleOrderDetailsParam> SaleOrderDetails { get; set; }
        /// <summary>
        /// 价税合计
        /// </summary>
        public decimal OrigAllowances { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>
        public BusiTypeDTO BusinessType { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public WarehouseDTO Warehouse { get; set; }
        /// <summary>
        /// 收款方式
        /// </summary>
        public ReciveTypeDTO ReciveType { get; set; }
        /// <summary>
        /// 销售员
        /// </summary>
        public CodeDTO Clerk { get; set; }
        /// <summary>
        /// 部门
        /// </summary>
        public CodeDTO Department { get; set; }

    }

    /// <summary>
    /// 销售发货参数model
    /// </summary>
    public class SaleDeliveryCreateParam : IndexParamBase
    {
        /// <summary>
        /// 发票类型
        /// </summary>
        public CodeReferenceDTO InvoiceType { get; set; }
        /// <summary>
        /// 业务类型
        /// </summary>
        public BusiTypeDTO BusinessType { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public WarehouseDTO Warehouse { get; set; }
        /// <summary>
        /// 开票日期
        /// </summary>
        public string SendDate { get; set; } = "";

        /// <summary>
        /// 销售员
        /// </summary>
        public CodeDTO Clerk { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public CodeReferenceDTO Customer { get; set; }
        /// <summary>
        /// 仓库地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 收货人姓名
        /// </summary>
        public string LinkMan { get; set; }
        /// <summary>
        /// 收货人电话
        /// </summary>
        public string ContactPhone { get; set; }
        /// <summary>
        /// 发货日期
        /// </summary>
        public string DeliveryDate { get; set; } = "";
        /// <summary>
        /// 销售发货明细
        /// </summary>
        public List<SaleDeliveryDetailsParam> SaleDeliveryDetails { get; set; }
        /// <summary>
        /// 销售发货总额
        /// </summary>
        public decimal OrigAllowances { get; set; }
        /// <summary>
        /// 到期日期
        /// </summary>
        public string RecivingMaturity { get; set; } = "";
        /// <summary>
        /// 收款方式
        /// </summary>
        public ReciveTypeDTO ReciveType { get; set; }
        /// <summary>
        /// 送货人
        /// </summary>
        public CodeDTO SendPerson { get; set; }
        /// <summary>
        /// 预收抵扣本次收款额
        /// </summary>
        public decimal? OrigPreReceiveAmount { get; set; }
        /// <summary>
        /// 预收抵扣本次收款额
        /// </summary>
        public decimal? PreReceiveAmount { get; set; }
        /// <summary>
        /// 表头收款明细
        /// </summary>
        public List<ArrivalMultiSettle> SaleDeliverySettlements { get; set; }
        /// <summary>
        /// 是否随行就市
        /// </summary>
        public bool? IsPriceTrace { get; set; }

    }

    public class SaleDeliveryDetailsParam : DetailsParamBase
    {
        /// <summary>
        /// 换算率
        /// </summary>
        public decimal UnitExchangeRate { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal OrigTaxAmount { get; set; }
        /// <summary>
        /// 折扣额
        /// </summary>
        public decimal? OrigDiscount { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? OrigPrice { get; set; }
        /// <summary>
        /// 折扣率
        /// </summary>
        public decimal? DiscountRate { get; set; }
        /// <summary>
        /// 折扣额
        /// </summary>
        public decimal? OrigDiscountAmount { get; set; }
        /// <summary>
        /// 含税单价
        /// </summary>
        public decimal? OrigTaxPrice { get; set; }
        /// <summary>
        /// Discounted price for the line; null leaves it unset.
        /// </summary>
        public decimal? OrigDiscountPrice { get; set; }
        /// <summary>
        /// Tax amount for the line; null leaves it unset.
        /// </summary>
        public decimal? OrigTax { get; set; }
        /// <summary>
        /// 是否折扣
        /// </summary>
        public bool IsPresent { get; set; }
        /// <summary>
        /// 仓库
        /// </summary>
        public WarehouseDTO Warehouse { get; set; }
        /// <summary>
        /// 库位 数据类型String
        /// </summary>
        public inventoryLocations inventoryLocations { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal? TaxRate { get; set; }
        /// <summary>
        /// Latest purchase price including tax; null leaves it unset.
        /// </summary>
        public decimal? LatestPOrigTaxPrice { get; set; }
        /// <summary>
        /// 最新销售价
        /// </summary>
        public decimal? LatestSaleOrigTaxPrice { get; set; }
        /// <summary>
        /// 批号
        /// </summary>
        public string Batch { get; set; } = string.Empty;
        /// <summary>
        /// 失效日期
        /// </summary>
        public string ExpiryDate { get; set; } = string.Empty;
        /// <summary>
        /// 生产日期
        /// </summary>
        public string ProductionDate { get; set; } = string.Empty;
        /// <summary>
        /// 明细备注
        /// </summary>
        public string DetailMemo { get; set; } = string.Empty;
        /// <summary>
        /// 商品条码
        /// </summary>
        public string InventoryBarCode { get; set; }

    }
    /// <summary>
    /// 销售发货-发货明细对象
    /// </summary>
    public class SaleDeliveryDetailsParamV2 : SaleDeliveryDetailsParam
    {
        /// <summary>
        /// 发货金额
        /// </summary>
        public new decimal OrigTaxAmount { get; set; }
    }
}
