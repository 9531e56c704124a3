using System;
using System.Runtime.Serialization;

namespace RALDALIN.SDK.BelvaLix.Model
{
    ///<summary>
    /// 用于解决查询
    ///</summary>
    [Serializable]
    public class GoodsResult
    {
        ///<summary>
        ///商品编号
        ///</summary>
        [DataMember(Name = "商品编号")]
        public string GoodsCode { get; set; }
        ///<summary>
        ///名称
        ///</summary>
        [DataMember(Name = "名称")]
        public string Name { get; set; }
        ///<summary>
        ///查询码
        ///</summary>
        [DataMember(Name = "查询码")]
        public string QueryCode { get; set; }
        ///<summary>
        ///自定义码
        ///</summary>
        [DataMember(Name = "自定义码")]
        public string CustomCode { get; set; }
        ///<summary>
        ///原编号
        ///</summary>
        [DataMember(Name = "原编号")]
        public string OldCode { get; set; }
        ///<summary>
        ///建档时间
        ///</summary>
        [DataMember(Name = "建档时间")]
        public string FilingTime { get; set; }
        ///<summary>
        ///规格
        ///</summary>
        [DataMember(Name = "规格")]
        public string Specifications { get; set; }
        ///<summary>
        ///通用名
        ///</summary>
        [DataMember(Name = "通用名")]
        public string GeneralName { get; set; }
        ///<summary>
        ///简称
        ///</summary>
        [DataMember(Name = "简称")]
        public string Abbreviation { get; set; }
        ///<summary>
        ///产地
        ///</summary>
        [DataMember(Name = "产地")]
        public string Area { get; set; }
        ///<summary>
        ///折扣分类
        ///</summary>
        [DataMember(Name = "折扣分类")]
        public string DiscountType { get; set; }
        ///<summary>
        ///产地查询码
        ///</summary>
        [DataMember(Name = "产地查询码")]
        public string OriginQueryCode { get; set; }
        ///<summary>
        ///批准文号
        ///</summary>
        [DataMember(Name = "批准文号")]
        public string ApprovalNumbet { get; set; }
        ///<summary>
        ///注册证号
        ///</summary>
        [DataMember(Name = "注册证号")]
        public string RegistrationCertificateNum { get; set; }
        ///<summary>
        ///注册证号有效期至
        ///</summary>
        [DataMember(Name = "注册证号有效期至")]
        public string ValidUntil { get; set; }
        ///<summary>
        ///化学名
        ///</summary>
        [DataMember(Name = "化学名")]
        public string ChemicalName { get; set; }
        ///<summary>
        ///条形码
        ///</summary>
        [DataMember(Name = "条形码")]
        public string BarCode { get; set; }
        ///<summary>
        ///税率
        ///</summary>
        [DataMember(Name = "税率")]
        public decimal TaxRate { get; set; }
        ///<summary>
        ///销项税率
        ///</summary>
        [DataMember(Name = "销项税率")]
        public decimal SalesTaxRate { get; set; }
        ///<summary>
        ///单位
        ///</summary>
        [DataMember(Name = "单位")]
        public string Unit { get; set; }
        ///<summary>
        ///剂型
        ///</summary>
        [DataMember(Name = "剂型")]
        public string DosageForm { get; set; }
        ///<summary>
        ///有效期
        ///</summary>
        [DataMember(Name = "有效期")]
        public int Validity { get; set; }
        ///<summary>
        ///采购员编号
        ///</summary>
        [DataMember(Name = "采购员编号")]
        public string PurchaserNumber { get; set; }
        ///<summary>
        ///采购员名称
        ///</summary>
        [DataMember(Name = "采购员名称")]
        public string PurchaserName { get; set; }
        ///<summary>
        ///验收类别
        ///</summary>
        [DataMember(Name = "验收类别")]
        public string AcceptanceCategory { get; set; }
        ///<summary>
        ///澄明度检查
        ///</summary>
        [DataMember(Name = "澄明度检查")]
        public string ClarityCheck { get; set; }
        ///<summary>
        ///OEM品种
        ///</summary>
        [DataMember(Name = "OEM品种")]
        public string OEMVarieties { get; set; }
        ///<summary>
        ///商品属性
        ///</summary>
        [DataMember(Name = "商品属性")]
        public string GoodsAttributes { get; set; }
        ///<summary>
        ///滞销标准
        ///</summary>
        [DataMember(Name = "滞销标准")]
        public string UnsalableStandard { get; set; }
        ///<summary>
        ///催销标准
        ///</summary>
        [DataMember(Name = "催销标准")]
        public string PromotionStandard { get; set; }
        ///<summary>
        ///养护类别
        ///</summary>
        [DataMember(Name = "养护类别")]
        public string MaintenanceCategory { get; set; }
        ///<summary>
        ///商品类别属性
        ///</summary>
        [DataMember(Name = "商品类别属性")]
        public string GoodsCategoryAttributes { get; set; }
        ///<summary>
        ///重点养护品种
        ///</summary>
        [DataMember(Name = "重点养护品种")]
        public string KeyMaintenanceVarieties { get; set; }
        ///<summary>
        ///是否OTC
        ///</summary>
        [DataMember(Name = "是否OTC")]
        public string IsOTC { get; set; }
        ///<summary>
        ///安全库存天数
        ///</summary>
        [DataMember(Name = "安全库存天数")]
        public decimal SafeInvnetoryDays { get; set; }
        ///<summary>
        ///采购提前期
        ///</summary>
        [DataMember(Name = "采购提前期")]
        public decimal PurchasingLeadTime { get; set; }
        ///<summary>
        ///国批价
        ///</summary>
        [DataMember(Name = "国批价")]
        public decimal NationalApprovalPrice { get; set; }
        ///<summary>
        ///零售价
        ///</summary>
        [DataMember(Name = "零售价")]
        public decimal RetailPrice { get; set; }
        ///<summary>
        ///最低零售价
        ///</summary>
        [DataMember(Name = "最低零售价")]
        public decimal MinimumRetailPrice { get; set; }
        ///<summary>
        ///包装
        ///</summary>
        [DataMember(Name = "包装")]
        public decimal Packing { get; set; }
        ///<summary>
        ///中包装
        ///</summary>
        [DataMember(Name = "中包装")]
        public decimal CenterPacking { get; set; }
        ///<summary>
        ///低于中包装销售
        ///</summary>
        [DataMember(Name = "低于中包装销售")]
        public string LowerThanPackageSales { get; set; }
        ///<summary>
        ///单位重量
        ///</summary>
        [DataMember(Name = "单位重量")]
        public decimal UnitWeight { get; set; }
        ///<summary>
        ///单位体积
        ///</summary>
        [DataMember(Name = "单位体积")]
        public decimal UnitVolume { get; set; }
        ///<summary>
        ///省储备品种
        ///</summary>
        [DataMember(Name = "省储备品种")]
        public string ProvincialReserveVarieties { get; set; }
        ///<summary>
        ///协议品种
        ///</summary>
        [DataMember(Name = "协议品种")]
        public string AgreedVarieties { get; set; }
        ///<summary>
        ///合格证
        ///</summary>
        [DataMember(Name = "合格证")]
        public string Certificate { get; set; }
        ///<summary>
        ///效用
        ///</summary>
        [DataMember(Name = "效用")]
        public string Utility { get; set; }
        ///<summary>
        ///注册商标
        ///</summary>
        [DataMember(Name = "注册商标")]
        public string RegisteredTrademark { get; set; }
        ///<summary>
        ///处方药
        ///</summary>
        [DataMember(Name = "处方药")]
        public string Prescription { get; set; }
        ///<summary>
        ///储存条件
        ///</summary>
        [DataMember(Name = "储存条件")]
        public string StorageConditions { get; set; }
        ///<summary>
        ///中标品种
        ///</summary>
        [DataMember(Name = "中标品种")]
        public string SuccessfulVarieties { get; set; }
        ///<summary>
        ///质量标准
        ///</summary>
        [DataMember(Name = "质量标准")]
        public string QualityStandard { get; set; }
        ///<summary>
        ///质量标准效期
        ///</summary>
        [DataMember(Name = "质量标准效期")]
        public string QualityStandardDate { get; set; }
        ///<summary>
        ///认证
        ///</summary>
        [DataMember(Name = "认证")]
        public string Authentication { get; set; }
        ///<summary>
        ///必备品种
        ///</summary>
        [DataMember(Name = "必备品种")]
        public string EssentialVarieties { get; set; }
        ///<summary>
        ///商品大类
        ///</summary>
        [DataMember(Name = "商品大类")]
        public string GoodsCategory { get; set; }
        ///<summary>
        ///养护周期
        ///</summary>
        [DataMember(Name = "养护周期")]
        public int MaintenanceCycle { get; set; }
        ///<summary>
        ///有无赠品
        ///</summary>
        [DataMember(Name = "有无赠品")]
        public string HaveGifts { get; set; }
        ///<summary>
        ///报警库存
        ///</summary>
        [DataMember(Name = "报警库存")]
        public string AlarmStock { get; set; }
        ///<summary>
        ///停售
        ///</summary>
        [DataMember(Name = "停售")]
        public string HaltTheSales { get; set; }
        ///<summary>
        ///状态
        ///</summary>
        [DataMember(Name = "状态")]
        public string State { get; set; }
        ///<summary>
        ///首营单号
        ///</summary>
        [DataMember(Name = "首营单号")]
        public string FirstBattalionNumber { get; set; }
        ///<summary>
        ///备注
        ///</summary>
        [DataMember(Name = "备注")]
        public string Remarks { get; set; }
        ///<summary>
        ///滞销
        ///</summary>
        [DataMember(Name = "滞销")]
        public string Unsalable { get; set; }
        ///<summary>
        ///是否新品
        ///</summary>
        [DataMember(Name = "是否新品")]
        public bool IsNewProduct { get; set; }
        ///<summary>
        ///是否忽略
        ///</summary>
        [DataMember(Name = "是否忽略")]
        public bool IsNeglect { get; set; }
        ///<summary>
        ///存储单元类型
        ///</summary>
        [DataMember(Name = "存储单元类型")]
        public string MemoryCellType { get; set; }
        ///<summary>
        ///计量单位类型
        ///</summary>
        [DataMember(Name = "计量单位类型")]
        public string MeasurementUnitsType { get; set; }
        ///<summary>
        ///包装单位
        ///</summary>
        [DataMember(Name = "包装单位")]
        public string PackagingUnit { get; set; }
        ///<summary>
        ///存储单元换算率
        ///</summary>
        [DataMember(Name = "存储单元换算率")]
        public int MemoryTellConversionRate { get; set; }
        ///<summary>
        ///物价编码
        ///</summary>
        [DataMember(Name = "物价编码")]
        public string PriceCoding { get; set; }
        ///<summary>
        ///是否统计品种
        ///</summary>
        [DataMember(Name = "是否统计品种")]
        public string IsStasticalVarieties { get; set; }
        ///<summary>
        ///是否重点推销品种
        ///</summary>
        [DataMember(Name = "是否重点推销品种")]
        public string IsFocusPromoteVarieties { get; set; }
        ///<summary>
        ///是否拆零销售
        ///</summary>
        [DataMember(Name = "是否拆零销售")]
        public string IsSplitUpSell { get; set; }
        ///<summary>
        ///是否医保品种
        ///</summary>
        [DataMember(Name = "是否医保品种")]
        public string IsMedicalInsuranceVarieties { get; set; }
        ///<summary>
        ///是否现金品种
        ///</summary>
        [DataMember(Name = "是否现金品种")]
        public string IsCashVariety { get; set; }
        ///<summary>
        ///是否特殊商品
        ///</summary>
        [DataMember(Name = "是否特殊商品")]
        public string IsSpecialGoods { get; set; }
        ///<summary>
        ///功效类别
        ///</summary>
        [DataMember(Name = "功效类别")]
        public string EfficacyCategory { get; set; }
        ///<summary>
        ///拆零包装率
        ///</summary>
        [DataMember(Name = "拆零包装率")]
        public decimal ZeroDisassemblyPackingRate { get; set; }
        ///<summary>
        ///拆零单位
        ///</summary>
        [DataMember(Name = "拆零单位")]
        public decimal ZeroUnit { get; set; }
        ///<summary>
        ///拆零单价
        ///</summary>
        [DataMember(Name = "拆零单价")]
        public string ZeroUnitPrice { get; set; }
        ///<summary>
        ///是否中药
        ///</summary>
        [DataMember(Name = "是否中药")]
        public string IsChineseMedicine { get; set; }
        ///<summary>
        ///分类1
        ///</summary>
        [DataMember(Name = "分类1")]
        public string Classifcation1 { get; set; }
        ///<summary>
        ///分类2
        ///</summary>
        [DataMember(Name = "分类2")]
        public string Classifcation2 { get; set; }
        ///<summary>
        ///分类3
        ///</summary>
        [DataMember(Name = "分类3")]
        public string Classifcation3 { get; set; }
        ///<summary>
        ///分类4
        ///</summary>
        [DataMember(Name = "分类4")]
        public string Classifcation4 { get; set; }
        ///<summary>
        ///分类5
        ///</summary>
        [DataMember(Name = "分类5")]
        public string Classifcation5 { get; set; }
        ///<summary>
        ///分类6
        ///</summary>
        [DataMember(Name = "分类6")]
        public string Classifcation6 { get; set; }
        ///<summary>
        ///零售最小包装数量
        ///</summary>
        [DataMember(Name = "零售最小包装数量")]
        public decimal MinimumPackagingQuantity { get; set; }
        ///<summary>
        ///是否电子监管
        ///</summary>
        [DataMember(Name = "是否电子监管")]
        public string IsElectronicSupervision { get; set; }
        ///<summary>
        ///是否唯一码监管
        ///</summary>
        [DataMember(Name = "是否唯一码监管")]
        public string IsUniqueCodeSupervision { get; set; }
        ///<summary>
        ///全球唯一码
        ///</summary>
        [DataMember(Name = "全球唯一码")]
        public string GlobalUniqueCode { get; set; }
        ///<summary>
        ///商品基础码
        ///</summary>
        [DataMember(Name = "商品基础码")]
        public string CommodityBaseCode { get; set; }
        ///<summary>
        ///允许采购
        ///</summary>
        [DataMember(Name = "允许采购")]
        public bool AllowProcurement { get; set; }
        ///<summary>
        ///允许采购退货
        ///</summary>
        [DataMember(Name = "允许采购退货")]
        public bool AllowPurchasesReturn { get; set; }
        ///<summary>
        ///允许销售
        ///</summary>
        [DataMember(Name = "允许销售")]
        public bool AllowSale { get; set; }
        ///<summary>
        ///允许销退
        ///</summary>
        [DataMember(Name = "允许销退")]
        public bool AllowRebate { get; set; }
        ///<summary>
        ///允许收货
        ///</summary>
        [DataMember(Name = "允许收货")]
        public bool AcceptanceAllowed { get; set; }
        ///<summary>
        ///允许发货
        ///</summary>
        [DataMember(Name = "允许发货")]
        public bool DeliveryAllowed { get; set; }
        ///<summary>
        ///允许付款
        ///</summary>
        [DataMember(Name = "允许付款")]
        public bool AllowPayment { get; set; }
        ///<summary>
        ///质量原因暂停
        ///</summary>
        [DataMember(Name = "质量原因暂停")]
        public bool QualityReasonSuspension { get; set; }
        ///<summary>
        ///质量管控
        ///</summary>
        [DataMember(Name = "质量管控")]
        public string QualityControl { get; set; }
        ///<summary>
        ///供应链管理信息
        ///</summary>
        [DataMember(Name = "供应链管理信息")]
        public string SupplyChainManagementInfomation { get; set; }
        ///<summary>
        ///上传状态
        ///</summary>
        [DataMember(Name = "上传状态")]
        public bool UploadStatus { get; set; }
        ///<summary>
        ///受控商品
        ///</summary>
        [DataMember(Name = "受控商品")]
        public bool ControlledGoods { get; set; }
        ///<summary>
        ///附加属性
        ///</summary>
        [DataMember(Name = "附加属性")]
        public string AdditionalAttributes { get; set; }
        ///<summary>
        ///零售最低折扣
        ///</summary>
        [DataMember(Name = "零售最低折扣")]
        public string MinimumRetailDiscount { get; set; }
        ///<summary>
        ///商品追溯码
        ///</summary>
        [DataMember(Name = "商品追溯码")]
        public string GoodsTraceabilityCode { get; set; }
        ///<summary>
        ///本位码
        ///</summary>
        [DataMember(Name = "本位码")]
        public string BitCode { get; set; }
        ///<summary>
        ///广州药监码
        ///</summary>
        [DataMember(Name = "广州药监码")]
        public string GuangZhouPharmaceuticalSupervisionCode { get; set; }
        ///<summary>
        ///生产厂商
        ///</summary>
        [DataMember(Name = "生产厂商")]
        public string Manufacturer { get; set; }
        ///<summary>
        ///是否打印验报
        ///</summary>
        [DataMember(Name = "是否打印验报")]
        public bool IsPrintNewspaperInspection { get; set; }
        ///<summary>
        ///是否打印厂检报告
        ///</summary>
        [DataMember(Name = "是否打印厂检报告")]
        public bool IsPrintFactoryInspectionReport { get; set; }
        ///<summary>
        ///是否生成电子发货单
        ///</summary>
        [DataMember(Name = "是否生成电子发货单")]
        public bool IsGenerationElectronicInvoice { get; set; }
        ///<summary>
        ///是否基药
        ///</summary>
        [DataMember(Name = "是否基药")]
        public bool IsBaseDrug { get; set; }
        ///<summary>
        ///中包装条形码
        ///</summary>
        [DataMember(Name = "中包装条形码")]
        public string PackingBarCode { get; set; }
        ///<summary>
        ///大包装条形码
        ///</summary>
        [DataMember(Name = "大包装条形码")]
        public string LargePackageBarCode { get; set; }
        ///<summary>
        ///订单品种属性
        ///</summary>
        [DataMember(Name = "订单品种属性")]
        public string OrderVarietyAttribute { get; set; }
        ///<summary>
        ///档案号
        ///</summary>
        [DataMember(Name = "档案号")]
        public string FileNumber { get; set; }
        ///<summary>
        ///是否网上销售
        ///</summary>
        [DataMember(Name = "是否网上销售")]
        public string IsOnlintSell { get; set; }
        ///<summary>
        ///网上包装规格
        ///</summary>
        [DataMember(Name = "网上包装规格")]
        public string OnlinePackagingSpecification { get; set; }
        ///<summary>
        ///商品快讯
        ///</summary>
        [DataMember(Name = "商品快讯")]
        public string GoodsNews { get; set; }
        ///<summary>
        ///医疗器械
        ///</summary>
        [DataMember(Name = "医疗器械")]
        public string MedicalEquipment { get; set; }
        ///<summary>
        ///保健食品
        ///</summary>
        [DataMember(Name = "保健食品")]
        public string HealthFood { get; set; }
        ///<summary>
        ///母婴保健
        ///</summary>
        [DataMember(Name = "母婴保健")]
        public string Healthcare { get; set; }
        ///<summary>
        ///麻醉药品
        ///</summary>
        [DataMember(Name = "麻醉药品")]
        public string NarcoticDrugs { get; set; }
        ///<summary>
        ///蛋白同化制剂
        ///</summary>
        [DataMember(Name = "蛋白同化制剂")]
        public string AnabolicAgents { get; set; }
        ///<summary>
        ///是否药品
        ///</summary>
        [DataMember(Name = "是否药品")]
        public string IsMedicines { get; set; }
        ///<summary>
        ///进口
        ///</summary>
        [DataMember(Name = "进口")]
        public string Imported { get; set; }
        ///<summary>
        ///停采
        ///</summary>
        [DataMember(Name = "停采")]
        public string StoppingMining { get; set; }
        ///<summary>
        ///双人收货
        ///</summary>
        [DataMember(Name = "双人收货")]
        public bool DoubleDelivery { get; set; }
        ///<summary>
        ///双人验收
        ///</summary>
        [DataMember(Name = "双人验收")]
        public bool DoubleAcceptance { get; set; }
        ///<summary>
        ///双人复核
        ///</summary>
        [DataMember(Name = "双人复核")]
        public bool DoubleReview { get; set; }
        ///<summary>
        ///是否打印两票制品种附件
        ///</summary>
        [DataMember(Name = "是否打印两票制品种附件")]
        public string IsPrintTwoKindsEnclosure { get; set; }
        ///<summary>
        ///管制品种
        ///</summary>
        [DataMember(Name = "管制品种")]
        public string ControlledSpecies { get; set; }
        ///<summary>
        ///管制类型
        ///</summary>
        [DataMember(Name = "管制类型")]
        public string ControlType { get; set; }
        ///<summary>
        ///管制类型名称
        ///</summary>
        [DataMember(Name = "管制类型名称")]
        public string ControlTypeName { get; set; }
        ///<summary>
        ///特药
        ///</summary>
        [DataMember(Name = "特药")]
        public string SpecialMedicine { get; set; }
        ///<summary>
        ///特药类型
        ///</summary>
        [DataMember(Name = "特药类型")]
        public string SpecialDrugType { get; set; }
        ///<summary>
        ///特药类型名称
        ///</summary>
        [DataMember(Name = "特药类型名称")]
        public string SpecialDrugTypeName { get; set; }
        ///<summary>
        ///运输时限
        ///</summary>
        [DataMember(Name = "运输时限")]
        public string TransportTimeLimit { get; set; }
        ///<summary>
        ///用药方式
        ///</summary>
        [DataMember(Name = "用药方式")]
        public string DrugUse { get; set; }
        ///<summary>
        ///首营申请人
        ///</summary>
        [DataMember(Name = "首营申请人")]
        public string LeadingApplicant { get; set; }
        ///<summary>
        ///主数据编码
        ///</summary>
        [DataMember(Name = "主数据编码")]
        public string MasterDataCoding { get; set; }
        ///<summary>
        ///主数据档案号
        ///</summary>
        [DataMember(Name = "主数据档案号")]
        public string MasterDataArchiveNumber { get; set; }
        ///<summary>
        ///EAS编码
        ///</summary>
        [DataMember(Name = "EAS编码")]
        public string EASCode { get; set; }
        ///<summary>
        ///是否灭菌批号管理
        ///</summary>
        [DataMember(Name = "是否灭菌批号管理")]
        public string IsSterilizationBatch { get; set; }
        ///<summary>
        ///金税编码
        ///</summary>
        [DataMember(Name = "金税编码")]
        public string GoldTaxCode { get; set; }
        ///<summary>
        ///包装规格
        ///</summary>
        [DataMember(Name = "包装规格")]
        public string PackingSpecification { get; set; }
        ///<summary>
        ///序列号
        ///</summary>
        [DataMember(Name = "序列号")]
        public string SerialNumber { get; set; }
        ///<summary>
        ///生产企业许可证号或备案凭证号
        ///</summary>
        [DataMember(Name = "生产企业许可证号或备案凭证号")]
        public string LicenseNumberOrCertificateNumber { get; set; }
        ///<summary>
        ///生产企业许可证号或备案凭证号发证日期
        ///</summary>
        [DataMember(Name = "生产企业许可证号或备案凭证号发证日期")]
        public string IssuanceDate { get; set; }
        ///<summary>
        ///生产企业许可证号或备案凭证号有效期至
        ///</summary>
        [DataMember(Name = "生产企业许可证号或备案凭证号有效期至")]
        public string InformationValidityPeriod { get; set; }
        ///<summary>
        ///商品别名
        ///</summary>
        [DataMember(Name = "商品别名")]
        public string GoodsAliases { get; set; }
        ///<summary>
        ///信息类别
        ///</summary>
        [DataMember(Name = "信息类别")]
        public string InformationCategories { get; set; }
        ///<summary>
        ///集团信息编号
        ///</summary>
        [DataMember(Name = "集团信息编号")]
        public string GroupInformaionNumber { get; set; }
        ///<summary>
        ///是否两票制品种
        ///</summary>
        [DataMember(Name = "是否两票制品种")]
        public string IsTwoProductsKinds { get; set; }
    }
}
