/*
 * Defines the connector's configurable options and turns them into a displayable list.
 * BaseExtendedConfig declares each option as a string property labelled by both a
 * DescriptionAttribute and the NameAttribute declared here. ExtendedConfig.Get maps an ERP type
 * key to one ExtendConfig class and passes it to GetConfigs, which reflects over its public
 * properties. Each property becomes one ExtendedConfig entry holding the property name, the Name
 * label and the Description text; Value and option stay unset. PushMsgConfig holds a notification
 * endpoint, a push type and one bool per event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using RALDALIN.Client.Infrastructure.Extension;


namespace RALDALIN.Client.Model.ExtCfg
{
    /// <summary>
    /// Carries the short label that GetConfigs copies into ExtendedConfig.Name; with no
    /// AttributeUsage it takes the defaults, one per member on any target.
    /// </summary>
    public class NameAttribute : Attribute
    {
        /// <summary>
        /// Stores the label as given; no check is made, so null or empty labels pass through.
        /// </summary>
        public NameAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Has a public setter, so the label can also be changed after construction.
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// Every option is a string, including on/off switches and counts, so readers parse values
    /// themselves. isBillDraft and isABillDraft share the same Name label, so a list built from
    /// this type shows that label twice while Identification keeps them apart.
    /// </summary>
    [Serializable]
    public class BaseExtendedConfig
    {
        /// <summary>
        /// Erp接口地址
        /// </summary>
        [Description("Erp接口地址")]
        [Name("Erp接口地址")]
        public string ErpApiUrl { get; set; }

        /// <summary>
        /// Erp接口接入信息
        /// </summary>
        [Description("Erp接口接入信息")]
        [Name("Erp接口接入信息")]
        public string ErpAppId { get; set; }

        /// <summary>
        /// Erp接口秘钥
        /// </summary>
        [Description("Erp接口秘钥")]
        [Name("Erp接口秘钥")]
        public string ErpAppSecret { get; set; }

        /// <summary>
        /// Erp接口所需登录凭证
        /// </summary>
        [Description("Erp接口所需登录凭证")]
        [Name("Erp接口所需登录凭证")]
        public string ErpApiToken { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        [Description("制单人标识")]
        [Name("ETypeName")]
        public string ETypeId { get; set; }

        /// <summary>
        /// 是否下载转账汇款的订单
        /// </summary>
        [Description("是否直接下载转账汇款的订单")]
        [Name("下载转账订单")]
        public string isDownOrderZZHK { get; set; }

        /// <summary>
        /// 收款单
        /// </summary>
        [Description("同步收款单")]
        [Name("下载收款单")]
        public string isDownPayBill { get; set; }

        /// <summary>
        /// 退款单
        /// </summary>
        [Description("同步退款单")]
        [Name("下载退款单")]
        public string isDownRefundBill { get; set; }

        /// <summary>
        /// 下载收款单时的生成方式
        /// </summary>
        [Description("下载收款单时生成的方式")]
        [Name("生成收款方式")]
        public string PayBillWayType { get; set; }

        /// <summary>
        /// 订单下载时自动匹配商品单位信息
        /// </summary>
        [Description("订单下载时订单商品自动对应商品单位信息")]
        [Name("自动匹配商品单位")]
        public string isMatchUnit { get; set; }

        /// <summary>
        /// 摘要信息同步
        /// </summary>
        [Description("摘要信息同步")]
        [Name("摘要信息同步")]
        public string SummaryInformation { get; set; }

        /// <summary>
        /// 行摘要信息同步
        /// </summary>
        [Description("行摘要信息同步")]
        [Name("行摘要信息同步")]
        public string RowSummaryInformation { get; set; }


        /// <summary>
        /// 同步单据类型
        /// </summary>
        [Description("同步订单类型")]
        [Name("同步订单类型")]
        public string DownLoadOrderType { get; set; }


        /// <summary>
        /// 销售出库单是否是草稿
        /// </summary>
        [Description("销售出库单是否是草稿")]
        [Name("直接过账")]
        public string isBillDraft { get; set; }


        /// <summary>
        /// 收款单是否是草稿
        /// </summary>
        [Description("收款单是否是草稿")]
        [Name("直接过账")]
        public string isABillDraft { get; set; }

        /// <summary>
        /// 订单下载时自动匹配仓库
        /// </summary>
        [Description("订单下载时订单自动对应订单信息中的仓库信息")]
        [Name("自动匹配仓库")]
        public string isMatchWarehouse { get; set; }


        /// <summary>
        /// 订单下载时自动读取批次/批号规则
        /// </summary>
        [Description("订单下载时订单自动读取批次/批号规则")]
        [Name("批次读取规则")]
        public string BillGoodsBatchType { get; set; }


        /// <summary>
        /// 客户下载后的目录
        /// </summary>
        [Description("客户下载后的目录")]
        [Name("客户下载后的目录")]
        public string CustomerParent { get; set; }


        /// <summary>
        /// 新客户前缀
        /// </summary>
        [Description("新客户前缀")]
        [Name("新客户前缀")]
        public string CustomerPrefix { get; set; }


        /// <summary>
        /// 手动上传的自定义字段
        /// </summary>
        [Description("手动上传自定义字段")]
        [Name("手动上传自定义字段")]
        public string CustomFields { get; set; }


        /// <summary>
        /// 根据线上零售价自动计算出折扣=线上实际购买价格/线上零售价格
        /// </summary>
        [Description("根据线上零售价自动计算出折扣（折扣=线上实际购买价格/线上零售价格）")]
        [Name("根据线上零售价自动计算出折扣")]
        public string CalculationDiscount { get; set; }


        /// <summary>
        /// 拆单
        /// </summary>
        [Description("订单是否进行拆单")]
        [Name("订单是否拆单")]
        public string isSplitBill { get; set; }

        /// <summary>
        /// 同步订单收款状态
        /// </summary>
        [Description("同步订单收款状态")]
        [Name("同步订单收款状态")]
        public string isSyncOrderPayState { get; set; }

        /// <summary>
        /// 同步订单终止状态
        /// </summary>
        [Description("同步订单终止状态")]
        [Name("同步订单终止状态")]
        public string isSyncOrderStopOutStorage { get; set; }
        
        /// <summary>
        /// 开启多向匹配
        /// </summary>
        [Description("是否允许ERP商品对应商城多货品")]
        [Name("是否允许ERP商品对应商城多货品")]
        public string isOpenMatchMutiGoods { get; set; }

        /// <summary>
        /// 消息推送配置
        /// </summary>
        [Description("消息推送配置")]
        [Name("消息推送配置")]
        public string MsgPushCfg { get; set; }
        
        /// <summary>
        /// 订单是否只传一次
        /// </summary>
        [Description("订单仅同步一次")]
        [Name("订单仅同步一次")]
        public string isSyncOrderOnlyOne { get; set; }
        
        /// <summary>
        /// 是否开启同步库存时同步成本单价
        /// </summary>
        [Description("是否开启同步库存时同步成本单价")]
        [Name("是否开启同步库存时同步成本单价")]
        public string IsSyncErpCostPriceWhileSyncStock { get; set; }
        
        /// <summary>
        /// 是否开启同步移库单
        /// </summary>
        [Description("是否开启同步移库单")]
        [Name("是否开启同步移库单")]
        public string isSyncMoveBill { get; set; }
        /// <summary>
        /// 是否开启同步采购退货单
        /// </summary>
        [Description("是否开启同步采购退货单")]
        [Name("是否开启同步采购退货单")]
        public string isSyncBuyReturn { get; set; }
        
        /// <summary>
        /// 基础信息有优惠时自动标记为促销价
        /// </summary>
        [Description("有优惠时自动标记为促销价")]
        [Name("有优惠时自动标记为促销价")]
        public string IsMarkPromoPrice { get; set; }
        
        /// <summary>
        /// Options without a summary rely on these two attributes alone for their label and
        /// description.
        /// </summary>
        [Description("商品多条码")]
        [Name("商品多条码")]
        public string IsMultipleBarCodes { get; set; }

        /// <summary>
        /// Stored as a string like every other option in this class.
        /// </summary>
        [Description("基础信息默认货主")]
        [Name("基础信息默认货主")]
        public string BaseInfoOwner { get;set; }

        /// <summary>
        /// Labelled only by its Description and Name attributes.
        /// </summary>
        [Description("自动下载新客户是否关联业务员")]
        [Name("自动下载新客户是否关联业务员")]
        public string AutoDownLoadCustomerRelatedEmp { get; set; }
        /// <summary>
        /// Per its description, a value above zero is the maximum retry count; being a string, it
        /// must be parsed before any comparison.
        /// </summary>
        [Description("退货失败重写次数，大于0表示最多重试次数")]
        [Name("退货失败重写次数，大于0表示最多重试次数")]
        public string ReturnOrderFaildRetryTimes { get; set; }
    }

    /// <summary>
    /// One option row: the property it came from, its labels, and slots for a value and extra
    /// options.
    /// </summary>
    [Serializable]
    public class ExtendedConfig
    {
        /// <summary>
        /// Set by GetConfigs to the property's name, the only field that identifies the property
        /// exactly.
        /// </summary>
        public string Identification { get; set; }

        public string Name { get; set; }

        public string Descript { get; set; }

        /// <summary>
        /// GetConfigs never fills this; it stays null until set elsewhere.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Typed as object, so any shape fits; GetConfigs leaves it null.
        /// </summary>
        public object option { get; set; }


        /// <summary>
        /// Returns the option list for an ERP type key.
        /// </summary>
        public static List<ExtendedConfig> Get(string key)
        {
            // Matching is exact and case-sensitive; a null key matches no case and falls through
            // to the empty list.
            switch (key)
            {
                // Each key maps to one ExtendConfig class whose properties become the list.
                case "ixsaVanA8":
                    return GetConfigs(typeof(ExtendConfig.A8ExtendConfig));
                case "HH":
                    return GetConfigs(typeof(ExtendConfig.HHExtendConfig));
                case "HHPG":
                    return GetConfigs(typeof(ExtendConfig.HHPGExtendConfig));
                case "HHErp":
                    return GetConfigs(typeof(ExtendConfig.HHErpExtendConfig));
                case "SYREREX":
                    return GetConfigs(typeof(ExtendConfig.SYREREXErpExtendConfig));
                case "SymeVia":
                    return GetConfigs(typeof(ExtendConfig.SymeViaExtendConfig));
                case "YZKD":
                    return GetConfigs(typeof(ExtendConfig.YZKDExtendConfig));
                case "ixsaVanV3":
                    return GetConfigs(typeof(ExtendConfig.IxsaVanV3ExtendConfig));
                case "ixsaVanV1":
                    return GetConfigs(typeof(ExtendConfig.IxsaVanV1ExtendConfig));
                case "ixsaVanS3":
                    return GetConfigs(typeof(ExtendConfig.IxsaVanS3ExtendConfig));
                case "SP":
                    return GetConfigs(typeof(ExtendConfig.SPExtendConfig));
                case "D9":
                    return GetConfigs(typeof(ExtendConfig.IxsaVanD9ExtendConfig));
                case "CM":
                    return GetConfigs(typeof(ExtendConfig.CMExtendConfig));
                // "GM" and "GMPRO" share one config class, so both keys yield the same list.
                case "GM":
                case "GMPRO":
                    return GetConfigs(typeof(ExtendConfig.GMExtendConfig));
                // "MY" and "FZ" both resolve to FZExtendConfig, while "FZDRP" has its own class.
                case "MY":
                case "FZ":
                    return GetConfigs(typeof(ExtendConfig.FZExtendConfig));
                case "FZDRP":
                    return GetConfigs(typeof(ExtendConfig.FZDRPExtendConfig));
                case "QF":
                    return GetConfigs(typeof(ExtendConfig.QFExtendConfig));
                case "QFQX":
                    return GetConfigs(typeof(ExtendConfig.QFQXExtendConfig));
                case "QP":
                    return GetConfigs(typeof(ExtendConfig.QPExtendConfig));
                case "QP1S":
                    return GetConfigs(typeof(ExtendConfig.QP1SExtendConfig));
                case "QP2S":
                    return GetConfigs(typeof(ExtendConfig.QP2SExtendConfig));
                case "YY":
                    return GetConfigs(typeof(ExtendConfig.YYExtendConfig));
                case "AlneRix":
                    return GetConfigs(typeof(ExtendConfig.AlneRixExtendConfig));
                case "JalveVan":
                    return GetConfigs(typeof(ExtendConfig.JalveVanExtendConfig));
                case "YYU8":
                    return GetConfigs(typeof(ExtendConfig.YYU8ExtendConfig));
                case "KingdeeK3":
                    return GetConfigs(typeof(ExtendConfig.KingdeeK3ExtendConfig));
                case "KingdeeKIS":
                    return GetConfigs(typeof(ExtendConfig.KingdeeKISExtendConfig));
                case "ZYJS":
                    return GetConfigs(typeof(ExtendConfig.ZYJSExtendConfig));
                case "HYSW":
                    return GetConfigs(typeof(ExtendConfig.HYSWExtendConfig));
                case "BelvaLix":
                    return GetConfigs(typeof(ExtendConfig.BelvaLixExtendConfig));
            }

            // Unknown keys yield a new empty list rather than null, so callers can iterate without
            // a null check.
            return new List<ExtendedConfig>();
        }
       
        /// <summary>
        /// Builds one entry for every public property of the given type, in the order GetProperties
        /// returns them, which is not guaranteed to be declaration order.
        /// </summary>
        public static List<ExtendedConfig> GetConfigs(Type type)
        {
            // Fresh list per call, so callers may change it without affecting later calls.
            var lifcfg = new List<ExtendedConfig>();
            foreach (var o in type.GetProperties())
            {
                // The property name goes into Identification. For example, ErpApiUrl on
                // BaseExtendedConfig gives Identification "ErpApiUrl" with Name and Descript both
                // "Erp接口地址".
                var excfg = new ExtendedConfig { Identification = o.Name, };
                // Only the first NameAttribute and first DescriptionAttribute found are used;
                // inherit is passed as false.
                var arrname = o.GetCustomAttributes(typeof(NameAttribute), false);
                var arrdesc = o.GetCustomAttributes(typeof(DescriptionAttribute), false);
                // A property without the attribute keeps Name null rather than falling back to its
                // property name.
                if (arrname.Length > 0)
                {
                    excfg.Name = ((NameAttribute)arrname[0]).Name;
                }

                // A property without a DescriptionAttribute likewise keeps Descript null.
                if (arrdesc.Length > 0)
                {
                    excfg.Descript = ((DescriptionAttribute)arrdesc[0]).Description;
                }
                // Added even when both attributes are missing, so every public property appears in
                // the result.
                lifcfg.Add(excfg);
            }
            return lifcfg;
        }

        /// <summary>
        /// Private helper that loads the list of SupportErp entries from an XML file under
        /// app_data.
        /// </summary>
        static List<SupportErp> GetSupportErps()
        {
            // Parsing is done by the PareFormXMLByPath extension on the app-relative path string,
            // called with false.
            return
                "~/app_data/SupportErp.xml".PareFormXMLByPath<List<SupportErp>>(false);
        }
        
    }
    
    /// <summary>
    /// Notification settings: where to send, which push type, and one switch per success or failure
    /// event.
    /// </summary>
    [Serializable]
    public class PushMsgConfig
    {
        /// <summary>
        /// 消息通知API
        /// </summary>
        public string APIUrl { get; set; }

        /// <summary>
        /// 推送类型
        /// </summary>
        public PushMsgType PushType { get; set; }


        /// <summary>
        /// 订单生成成功
        /// </summary>
        public bool OrderAdd { get; set; }

        /// <summary>
        /// 订单生成失败
        /// </summary>
        public bool OrderAddFail { get; set; }

        /// <summary>
        /// 订单作废/退款/未发货时取消失败
        /// </summary>
        public bool OrderDeliverFail { get; set; }

        /// <summary>
        /// 收款单生成成功
        /// </summary>
        public bool ABillAdd { get; set; }

        /// <summary>
        /// 收款单生成失败
        /// </summary>
        public bool ABillAddFail { get; set; }

        /// <summary>
        /// 收款失败
        /// </summary>
        public bool ABillReceiptFail { get; set; }

        /// <summary>
        /// 商品批量失败
        /// </summary>
        public bool ProductFail { get; set; }

        /// <summary>
        /// 客户批量失败
        /// </summary>
        public bool CustomerFail { get; set; }

        /// <summary>
        /// 库存批量失败
        /// </summary>
        public bool StockFail { get; set; }

        /// <summary>
        /// 基础价失败
        /// </summary>
        public bool BasePriceFail { get; set; }

        /// <summary>
        /// 变价单失败
        /// </summary>
        public bool PrePriceFail { get; set; }

        /// <summary>
        /// 出库单失败
        /// </summary>
        public bool UploadOutBillFail { get; set; }

        /// <summary>
        /// 入库单失败
        /// </summary>
        public bool UploadInBillFail { get; set; }

        /// <summary>
        /// 退货入库失败
        /// </summary>
        public bool CallBackBillFail { get; set; }
    }
}
