using System;

namespace RALDALIN.SDK.JalveVan.Param
{
    /// <summary>
    /// Generic envelope that puts the payload under a "dto" property when serialized.
    /// </summary>
    public class BaseParam<T>
    {
        /// <summary>
        /// 数据
        /// </summary>
        public T dto { get; set; }
    }
    /// <summary>
    /// Request body for inventory creation. Nullable numbers are left out or sent as null when
    /// unset; the bool flags always go out and default to false.
    /// </summary>
    public class InventoryCreateParam
    {
        /// <summary>
        /// 默认保质期(天)
        /// </summary>
        public int? NewProductPeriod { get; set; }
        /// <summary>
        /// 零售单位
        /// </summary>
        public InventoryCreateUnitbyretail UnitByRetail { get; set; }
        /// <summary>
        /// 库存单位
        /// </summary>
        public InventoryCreateUnit Unit { get; set; }
        /// <summary>
        /// 生产单位
        /// </summary>
        public InventoryCreateUnitbymanufacture UnitByManufacture { get; set; }
        /// <summary>
        /// 库存单位
        /// </summary>
        public InventoryCreateUnitbystock UnitByStock { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 最低超领库存
        /// </summary>
        public decimal? LowQuantity { get; set; }
        /// <summary>
        /// 计量类型
        /// </summary>
        public InventoryCreateUnittype UnitType { get; set; }
        /// <summary>
        /// 能否采购
        /// </summary>
        public bool IsPurchase { get; set; }
        /// <summary>
        /// 存货分类
        /// </summary>
        public InventoryCreateInventoryclass InventoryClass { get; set; }
        /// <summary>
        /// 序列号管理
        /// </summary>
        public bool IsSerialNumber { get; set; }
        /// <summary>
        /// 需要免检
        /// </summary>
        public bool IsNeedQualityInspection { get; set; }
        /// <summary>
        /// 批次管理
        /// </summary>
        public bool IsBatch { get; set; }
        /// <summary>
        /// 动态属性泛型集合
        /// </summary>
        public InventoryCreateDynamicpropertyvalue[] DynamicPropertyValues { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string InventoryDescript { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 来料检验
        /// </summary>
        public bool InmeterialInspection { get; set; }
        /// <summary>
        /// 月结成本
        /// </summary>
        public decimal? AvagCost { get; set; }
        /// <summary>
        /// 作为人力成本
        /// </summary>
        public bool IsLaborCost { get; set; }
        /// <summary>
        /// 能否销售
        /// </summary>
        public bool IsSale { get; set; }
        /// <summary>
        /// 来料检验方案
        /// </summary>
        public InventoryCreateInmeterialinspectionmethod InmeterialInspectionMethod { get; set; }
        /// <summary>
        /// 参考成本
        /// </summary>
        public decimal? InvSCost { get; set; }
        /// <summary>
        /// 计量组
        /// </summary>
        public InventoryCreateUnitgroup UnitGroup { get; set; }
        /// <summary>
        /// 委外检验
        /// </summary>
        public InventoryCreateOutsourcinginspectionmethod OutsourcingInspectionMethod { get; set; }
        /// <summary>
        /// 采购单位
        /// </summary>
        public InventoryCreateUnitbypurchase UnitByPurchase { get; set; }
        /// <summary>
        /// 质保期
        /// </summary>
        public bool IsQualityPeriod { get; set; }
        /// <summary>
        /// 新品
        /// </summary>
        public bool IsNew { get; set; }
        /// <summary>
        /// 作为物料
        /// </summary>
        public bool IsMaterial { get; set; }
        /// <summary>
        /// 末次成本
        /// </summary>
        public decimal? LatestCost { get; set; }
        /// <summary>
        /// 生产检验方案
        /// </summary>
        public InventoryCreateProductioninspectionmethod ProductionInspectionMethod { get; set; }
        /// <summary>
        /// 有效期单位
        /// </summary>
        public InventoryCreateExpiredunit ExpiredUnit { get; set; }
        /// <summary>
        /// 简称
        /// </summary>
        public string Shorthand { get; set; }
        /// <summary>
        /// 报表单位
        /// </summary>
        public InventoryCreateSubunitbyreport SubUnitByReport { get; set; }
        /// <summary>
        /// 单位阶梯价格
        /// </summary>
        public InventoryCreateInvunitpricedto[] InvUnitPriceDTOs { get; set; }
        /// <summary>
        /// 采购税率
        /// </summary>
        public InventoryCreateTaxrate TaxRate { get; set; }
        /// <summary>
        /// 存货价格
        /// </summary>
        public InventoryCreateInventorypricedto[] InventoryPriceDTOs { get; set; }
        /// <summary>
        /// 委外检验
        /// </summary>
        public bool OutsourcingInspection { get; set; }
        /// <summary>
        /// 委外检验抽样%
        /// </summary>
        public decimal? OutsourcingInspectionSamplingRate { get; set; }
        /// <summary>
        /// 产品规划类型
        /// </summary>
        public InventoryCreateProductinfo ProductInfo { get; set; }
        /// <summary>
        /// 系列品
        /// </summary>
        public bool IsSuite { get; set; }
        /// <summary>
        /// 计价方式
        /// </summary>
        public InventoryCreateValuetype ValueType { get; set; }
        /// <summary>
        /// 生产领料倒冲所有下级物料
        /// </summary>
        public bool BackflushMaterial { get; set; }
        /// <summary>
        /// 规格型号
        /// </summary>
        public string Specification { get; set; }
        /// <summary>
        /// 销售单位
        /// </summary>
        public InventoryCreateUnitbysale UnitBySale { get; set; }
        /// <summary>
        /// 自制
        /// </summary>
        public bool IsMadeSelf { get; set; }
        /// <summary>
        /// 经济批量
        /// </summary>
        public decimal? ProcureBatch { get; set; }
        /// <summary>
        /// 动态属性Key
        /// </summary>
        public InventoryCreateDynamicpropertykey[] DynamicPropertyKeys { get; set; }
        /// <summary>
        /// 外购
        /// </summary>
        public bool IsMadeRequest { get; set; }
        /// <summary>
        /// 默认条码
        /// </summary>
        public string DefaultBarCode { get; set; }
        /// <summary>
        /// 重量单位
        /// </summary>
        public InventoryCreateUnitbyloadcapacity UnitByLoadCapacity { get; set; }
        /// <summary>
        /// 生产检验
        /// </summary>
        public bool ProductionInspection { get; set; }
        /// <summary>
        /// 最高超领库存
        /// </summary>
        public decimal? TopQuantity { get; set; }
        /// <summary>
        /// 来料检验抽样%
        /// </summary>
        public decimal? InmeterialInspectionSamplingRate { get; set; }
        /// <summary>
        /// 单一单位
        /// </summary>
        public bool IsSingleUnit { get; set; }
        /// <summary>
        /// 生产检验抽样%
        /// </summary>
        public decimal? ProductionInspectionSamplingRate { get; set; }
    }

    /// <summary>
    /// Unit references are identified by Code and Name. The separate classes share the same shape
    /// only so each property gets its own type.
    /// </summary>
    public class InventoryCreateUnitbyretail
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateUnit
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateUnitbymanufacture
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateUnitbystock
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// Identified by Code only.
    /// </summary>
    public class InventoryCreateUnittype
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class InventoryCreateInventoryclass
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateInmeterialinspectionmethod
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    /// <summary>
    /// A unit group is referenced by Name only, not by Code.
    /// </summary>
    public class InventoryCreateUnitgroup
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateOutsourcinginspectionmethod
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class InventoryCreateUnitbypurchase
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateProductioninspectionmethod
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class InventoryCreateExpiredunit
    {
        /// <summary>
        /// 内部标识
        /// </summary>
        public string Id { get; set; }
    }
    public class InventoryCreateSubunitbyreport
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// Tax rate is referenced by its display Name.
    /// </summary>
    public class InventoryCreateTaxrate
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateProductinfo
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateValuetype
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
    }
    public class InventoryCreateUnitbysale
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    public class InventoryCreateUnitbyloadcapacity
    {
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// Has no members, so it always serializes as an empty object, and the array carries only a
    /// count.
    /// </summary>
    public class InventoryCreateDynamicpropertyvalue
    {
    }
    /// <summary>
    /// rateOfExchange is a string and is lower camel case, unlike most members, and its JSON name
    /// follows that spelling.
    /// </summary>
    public class InventoryCreateInvunitpricedto
    {
        /// <summary>
        /// 单位
        /// </summary>
        public InventoryCreateUnit1 Unit { get; set; }
        /// <summary>
        /// 汇率
        /// </summary>
        public string rateOfExchange { get; set; }
    }
    public class InventoryCreateUnit1
    {
        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// The numbered InvSCost fields are price slots, and the number decides which one: here 9 is
    /// retail, 10 second-tier and 1 planned price.
    /// </summary>
    public class InventoryCreateInventorypricedto
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? InvSCost9 { get; set; }
        /// <summary>
        /// 二批价
        /// </summary>
        public decimal? InvSCost10 { get; set; }
        /// <summary>
        /// 标准成本
        /// </summary>
        public decimal? InvSCost7 { get; set; }
        /// <summary>
        /// 管理用成本
        /// </summary>
        public decimal? InvSCost8 { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal? Discount { get; set; }
        /// <summary>
        /// 计划价
        /// </summary>
        public decimal? InvSCost1 { get; set; }
        /// <summary>
        /// 一批价
        /// </summary>
        public decimal? InvSCost2 { get; set; }
        /// <summary>
        /// 销售单位
        /// </summary>
        public InventoryCreateUnit2 Unit { get; set; }
        /// <summary>
        /// 会员价（保存成功后需要自行审核）
        /// </summary>
        public decimal? InvSCost5 { get; set; }
        /// <summary>
        /// 市场价（保存成功后需要自行审核）
        /// </summary>
        public decimal? InvSCost6 { get; set; }
        /// <summary>
        /// 最低售价
        /// </summary>
        public decimal? InvLSPrice { get; set; }
        /// <summary>
        /// 结算价
        /// </summary>
        public decimal? InvSCost3 { get; set; }
        /// <summary>
        /// 采购用价公式
        /// </summary>
        public decimal? PurchasePriceFormula { get; set; }
        /// <summary>
        /// 预估成本
        /// </summary>
        public decimal? InvSCost4 { get; set; }
        /// <summary>
        /// 计划售价
        /// </summary>
        public decimal? InvMPCost { get; set; }
        /// <summary>
        /// 加价率
        /// </summary>
        public decimal? MarkupRate { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remarks { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? retailPriceNew { get; set; }
        /// <summary>
        /// 零售用价公式
        /// </summary>
        public decimal? RetailPriceFormula { get; set; }
    }
    public class InventoryCreateUnit2
    {
        /// <summary>
        /// 计量单位名称
        /// </summary>
        public string Name { get; set; }
    }
    /// <summary>
    /// Also memberless, like InventoryCreateDynamicpropertyvalue.
    /// </summary>
    public class InventoryCreateDynamicpropertykey
    {
    }
}
