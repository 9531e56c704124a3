/*
 * Data models for sharing ERP products with the mall. ErpShareProductRules holds a shop's sharing
 * switches, keyword strings and per-SKU allow/deny entries, and ErpShareProductRulesNew adds
 * category, brand and blacklist switches. ShareFilterParams bundles one such rule and the standard
 * keyword lists with one ERP product's category, id, code, name and brand, next to enum-typed
 * rule-type and warning slots and free-text remarks. The remaining classes are log and warning
 * rows for orders, order items and stock. Those rows store statuses and rule types as plain ints
 * and expose read-only *String properties that cast them to enums and render them through
 * ToDescription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Model.ErpProductShare
{
    /// <summary>
    /// 商城分享商品规则模型
    /// </summary>
    [Serializable]
    public class ErpShareProductRules
    { 
        /// <summary>
        /// Unlike every other member here this is a public field, not a property, so reflection
        /// over properties alone (as GetConfigs does) would not list it.
        /// </summary>
        public string DistributorCode;

        /// <summary>
        /// 是否检查分享商品ID是否包含规则（允许通过分享的数据）
        /// </summary>
        public bool IsCheckProductArray { get; set; }

        /// <summary>
        /// 允许上传ERP商品（ERP文件配置方式）
        /// </summary>
        public List<ShareRuleSKU> SKUShareRuleList { get; set; }

        /// <summary>
        /// 是否检查分享关键字规则
        /// </summary>
        public bool IsCheckProductKeyWords { get; set; }

        /// <summary>
        /// 是否检查排除关键字规则
        /// </summary>
        public bool IsCheckUnProductKeyWords { get; set; }

        /// <summary>
        /// 商品关键字规则（逗号隔离）
        /// </summary>
        public string ProductKeyWords { get; set; }

        /// <summary>
        /// 检查商品编码（启用分享关键字或排出关键字生效）
        /// </summary>
        public bool IsCheckKeywordForNo { get; set; }

        /// <summary>
        /// 检查商品名称（启用分享关键字或排出关键字生效）
        /// </summary>
        public bool IsCheckKeywordForName { get; set; }

        /// <summary>
        /// 检查品牌名称（启用分享关键字或排出关键字生效）
        /// </summary>
        public bool IsCheckKeywordForBrandName { get; set; }

        /// <summary>
        /// 默认全部商品可以分享
        /// </summary>
        public bool IsCheckAll { get; set; }

        /// <summary>
        /// 客户可用配置 是否分享客户 在原开关基础上整合而来
        /// </summary>
        public bool IsShareCustomer { get; set; }

        /// <summary>
        /// 是否允许获取全部客户对应es编码的OP
        /// </summary>
        public bool IsAllowGetAllCustomer { get; set; }
    }

    /// <summary>
    /// 商城分享商品规则模型-新版本
    /// </summary>
    public class ErpShareProductRulesNew: ErpShareProductRules
    {
        /// <summary>
        /// 是否检查不操作SKU
        /// </summary>
        public bool IsCheckBlackProductList { get; set; }
        /// <summary>
        /// 使用弘象商品编码/商品名称 和 在erp生成的SKU关联 （开源ERP 默认为skucode,搬瓜ERP默认为barcode）
        /// /// </summary>
        public string SKUCompareField { get; set; } = "";

        /// <summary>
        /// 是否检查es分类ID是否包含规则（允许通过分享分类过滤）
        /// </summary>
        public bool IsCheckFilterByProductCategory { get; set; }

        /// <summary>
        /// 是否检查品牌关键字是否包含规则（允许通过分享分类过滤）
        /// </summary>
        public bool IsCheckFilterByBrandKeywords { get; set; }

        /// <summary>
        /// 根据品牌过滤商品时 的 关键字规则（用 ‘,’隔开）
        /// </summary>
        public string FilterByBrandKeywords { get; set; }
    }

    /// <summary>
    /// 商品SKU编码(含定单规则附加)
    /// </summary>
    public class ShareRuleSKU
    {
        /// <summary>
        /// Erp商品Id
        /// </summary>
        [Description("ERP商品ID")]
        public string ProductId { get; set; } 

        /// <summary>
        /// 商品名称（可选）
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// 最后请求时间（可选）
        /// </summary>
        public DateTime OpTime { get; set; }

        /// <summary>
        /// 方式 1允许 2 禁止
        /// </summary>
        public int OpType { get; set; }

        /// <summary>
        /// 是否包含逆向订单
        /// </summary>
        public int IsIncludeReverse { get; set; }
        
    }
    
    /// <summary>
    /// Extends the per-SKU rule entry with the owning shop and ERP code and name, so it also
    /// inherits ProductId, ProductName, OpTime, OpType and IsIncludeReverse.
    /// </summary>
    public class ShareProdutInfo : ShareRuleSKU
    {
        /// <summary>
        /// Integer shop id, the same type ShopId has on the log and warning rows below.
        /// </summary>
        public int ShopId { get; set; }

        /// <summary>
        /// Erp商品编码
        /// </summary>
        [Description("ERP商品编号")]
        public string ErpProductCode { get; set; }

        /// <summary>
        /// Erp商品名称
        /// </summary>
        [Description("ERP商品名称")]
        public string ErpProductName { get; set; }  
    }

    /// <summary>
    /// Carries everything needed to judge one ERP product against one shop's rule, plus fields that
    /// hold the outcome; all members are settable and none are computed.
    /// </summary>
    public class ShareFilterParams
    {
        public int shopId { get; set; }
        /// <summary>
        /// Keyword lists kept apart from the comma-separated ProductKeyWords string on the rule;
        /// they are not read from it here.
        /// </summary>
        public List<string> StandardProductKeywords { get; set; }
        public List<string> StandardBlackProductKeywords { get; set; }
        /// <summary>
        /// Typed as the New subclass, so code using this bag can read the category, brand and
        /// blacklist switches; a plain ErpShareProductRules instance cannot be assigned here.
        /// </summary>
        public ErpShareProductRulesNew rule { get; set; }
        public string erpProductCategoryId { get; set; }
        public string erpProductId { get; set; }
        public string erpProductCode { get; set; }
        public string erpProductName { get; set; }
        public string erpBrandName { get; set; }
        public string shareRemark { get; set; }
        /// <summary>
        /// Enum-typed here, whereas the log and warning rows store ShareRuleType and WarningType as
        /// int, so values must be cast when copied into them.
        /// </summary>
        public EnumShareRuleType shareRuleType { get; set; }
        public EnumWarningType warningType { get; set; }
        public string warningTypeRemark { get; set; }
    }

    /// <summary>
    /// Order-level share log row; it is marked Serializable, unlike the item, stock and warning
    /// rows.
    /// </summary>
    [Serializable]
    public class RaldalinExtractOrderShareLog
    {
        public long Id { get; set; }

        public int ShopId { get; set; }

        public string IndexId { get; set; }

        public string OrderType { get; set; }

        public string ErpOrderId { get; set; }

        public string ErpOrderNo { get; set; }

        /// <summary>
        /// Stored as an int; the string form below is derived from it through
        /// EnumProductShareStatus.
        /// </summary>
        public int ShareStatus { get; set; }

        /// <summary>
        /// Computed on every read by casting ShareStatus to EnumProductShareStatus and calling
        /// ToDescription; it has no setter, so change ShareStatus to change it.
        /// </summary>
        public string ShareStatusString => ((EnumProductShareStatus)this.ShareStatus).ToDescription();

        public string OriginalInfo { get; set; }

        public string DataVersion { get; set; }

        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// Item-level share log row, one per ERP product line, with quantity, unit and both a share
    /// remark and a warning remark.
    /// </summary>
    public class RaldalinExtractOrderItemShareLog
    {
        public long Id { get; set; }

        public int ShopId { get; set; }

        public string IndexId { get; set; }

        public string ErpProductId { get; set; }

        public string ErpProductNo  { get; set; }

        public string ErpProductName { get; set; }

        public string UnitName { get; set; }

        /// <summary>
        /// Decimal, so fractional quantities are kept as given.
        /// </summary>
        public decimal Qty { get; set; }

        public int ShareRuleType { get; set; }

        /// <summary>
        /// Reads ShareStatus, declared further down; member order does not matter for this
        /// expression-bodied getter.
        /// </summary>
        public string ShareStatusString => ((EnumProductShareStatus)this.ShareStatus).ToDescription();

        /// <summary>
        /// Casts the stored int to EnumShareRuleType and renders it through ToDescription on every
        /// read.
        /// </summary>
        public string ShareRuleTypeString => ((EnumShareRuleType)this.ShareRuleType).ToDescription();

        public string ShareRemark { get; set; }

        public string WarningRemark { get; set; }

        public int ShareStatus { get; set; }

        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// 商品流水
    /// </summary>
    public class RaldalinExtractOrderItemAllShareLog : RaldalinExtractOrderItemShareLog
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public string OrderType { get; set; }

        /// <summary>
        /// 弘象单据Id
        /// </summary>
        public string ErpOrderId { get; set; }

        /// <summary>
        /// 弘象单据编码
        /// </summary>
        public string ErpOrderNo { get; set; }

        /// <summary>
        /// 后端定时任务同步Sync到商城
        /// </summary>
        public int isSync { get; set; }

        /// <summary>
        /// 投喂商城结果
        /// </summary>
        public string Response { get; set; }
    }

    /// <summary>
    /// Product share warning row with a counter, create and update times, and notice and ignore
    /// flags held as ints rather than bools.
    /// </summary>
    public class RaldalinExtractProductShareWarning
    {
        public long Id { get; set; }
        public int ShopId { get; set; }
        public string ErpProductId { get; set; }

        public string ErpProductNo { get; set; }

        public string ErpProductName { get; set; }

        public int ShareRuleType { get; set; }

        /// <summary>
        /// Same cast-and-describe pattern as the log rows, read-only.
        /// </summary>
        public string ShareRuleTypeString => ((EnumShareRuleType)this.ShareRuleType).ToDescription();

        public string ShareRemark { get; set; }

        /// <summary>
        /// Plain int here, while ShareFilterParams carries the same notion as EnumWarningType.
        /// </summary>
        public int WarningType { get; set; }

        public string WarningRemark { get; set; }

        public int IsNoticeAgent { get; set; }

        public int IsNoticeBrand { get; set; }

        public int IsIgnore { get; set; }

        /// <summary>
        /// Int counter, distinct from the per-row CreateTime and UpdateTime stamps.
        /// </summary>
        public int WarningCount { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }
    }

    /// <summary>
    /// Stock share log row, keyed by warehouse id, number and name as well as ERP product.
    /// </summary>
    public class RaldalinExtractStockShareLog
    {
        public long Id { get; set; }

        public int ShopId { get; set; }

        public string WarehouseId { get; set; }

        public string WarehouseNo { get; set; }

        public string WarehouseName { get; set; }

        public string ErpProductId { get; set; }

        public string ErpProductNo { get; set; }

        public string ErpProductName { get; set; }

        public string UnitName { get; set; }

        public decimal Qty { get; set; }

        public int ShareRuleType { get; set; }

        /// <summary>
        /// Derived from ShareStatus on each read, like the other log rows.
        /// </summary>
        public string ShareStatusString => ((EnumProductShareStatus)this.ShareStatus).ToDescription();

        public string ShareRuleTypeString => ((EnumShareRuleType)this.ShareRuleType).ToDescription();

        public string ShareRemark { get; set; }

        public string WarningRemark { get; set; }

        public int ShareStatus { get; set; }

        public string OriginalInfo { get; set; }

        public string DataVersion { get; set; }

        public DateTime CreateTime { get; set; }
    }

    /// <summary>
    /// Wraps one item-level log row in BillItem with the options for a manual change to its share
    /// setting.
    /// </summary>
    public class HandChangeShareConfigDto
    {
        public bool IsOperatCurrentBill { get; set; }

        public int OperateFrom { get; set; }

        /// <summary>
        /// Int, matching the int IsIncludeReverse on ShareRuleSKU.
        /// </summary>
        public int IsIncludeReverse { get; set; }

        /// <summary>
        /// Whole item log row, so its ShopId, ErpProductId and ShareRuleType travel with the
        /// request.
        /// </summary>
        public RaldalinExtractOrderItemShareLog BillItem { get; set; }
    }
}
