/*
 * Holds one shop's sync settings between an online store and an ERP. It has plain flags and
 * identifiers set from outside, plus many read-only properties worked out on each read from the
 * ExtInfo key/value list. The ExtInfo-backed getters mostly share one path: return a fixed default
 * when ExtInfo is null, find the first entry whose KeyWord equals an EnumIdentification member
 * name, return the default when there is none, and otherwise convert KeyValue with a helper such
 * as ToEnum, ToBoolean or ParseFormJson. AuthorityObj is the only property that caches its result,
 * so changes to ExtInfo show in the others at once. Clone gives a shallow copy that shares its
 * lists and cached objects with the original.
 */
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Model
{
    /// <summary>
    /// SchemePrefix below ends in two dots, which is the SQL Server database..table form that uses
    /// the default schema, so a bare table name is appended straight after it.
    /// </summary>
    [Serializable]
    public class RaldalinConfig : ICloneable
    {
        /// <summary>
        /// 本地同步库（SQL Server）表名前缀
        /// </summary>
        public const string SchemePrefix = "raldalin_sys_data..";

        public int ID { get; set; }
        public int userID { get; set; }
        public string userName { get; set; }

        public int shopID { get; set; }
        public string shopName { get; set; }
        public int ecshopType { get; set; }
        public string shopUrl { get; set; }
        public string appKey { get; set; }
        public string appSecret { get; set; }
        public string AccessToken { get; set; }
        public string ErpCode { get; set; }
        public string ErpName { get; set; }
        public string Erec { get; set; }
        public string Brec { get; set; }
        public string Krec { get; set; }
        public string Drec { get; set; }
        public string Srec { get; set; }


        public bool isSyncOrder { get; set; }
        public bool isSyncOrderState { get; set; }
        public bool isSyncOrderModify { get; set; }
        public bool isSyncOrderCallBack { get; set; }


        public bool isSyncStock { get; set; }
        public string orderState { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until assigned. Clone copies the reference, so a
        /// clone and its source edit the same RaldalinConfigExtcfg.
        /// </summary>
        public RaldalinConfigExtcfg extCfg { get; set; }

        /// <summary>
        /// An int, unlike the bool switches around it, so it can hold values other than 0 and 1. No
        /// meaning for those values is fixed in this class.
        /// </summary>
        public int isSyncProduct { get; set; }
        public bool isSyncProductCategory { get; set; }
        /// <summary>
        /// 初始化货品
        /// </summary>
        public bool InitProduct { get; set; }
        /// <summary>
        /// 初始化库存
        /// </summary>
        public bool InitStock { get; set; }

        public bool isSyncStorage { get; set; }

        /// <summary>
        /// Also an int rather than a bool, like isSyncProduct.
        /// </summary>
        public int isSyncCustomer { get; set; }

        public bool IsUpgrade { get; set; }
        public string PriceTraceTime { get; set; }
        public int PriceTraceIndexPage { get; set; }
        /// <summary>
        /// Raw JSON that AuthorityObj parses. Once AuthorityObj has produced a non-null object,
        /// later changes to this string are not reflected there.
        /// </summary>
        public string Authority { get; set; }
        /// <summary>
        /// 是否同步货品更新
        /// </summary>
        public bool isSyncUpdateProduct { get; set; }
        /// <summary>
        /// 是否同步货品删除
        /// </summary>
        public bool isSyncDeleteProduct { get; set; }
        /// <summary>
        /// 是否同步货品状态
        /// </summary>
        public bool isSyncProductStatus { get; set; }

        /// <summary>
        /// 是否同步仓库更新
        /// </summary>
        public bool isSyncUpdateStorage { get; set; }
        /// <summary>
        /// 是否同步仓库删除
        /// </summary>
        public bool isSyncDeleteStorage { get; set; }

        /// <summary>
        /// 是否同步会员更新
        /// </summary>
        public bool isSyncUpdateCustomer { get; set; }
        /// <summary>
        /// 是否同步会员删除
        /// </summary>
        public bool isSyncDeleteCustomer { get; set; }

        /// <summary>
        /// 是否上传波次预拣单
        /// </summary>
        public bool isSyncWaveOrder { get; set; }

        /// <summary>
        /// 是否同步采购单
        /// </summary>
        public bool isSyncBuy { get; set; }

        /// <summary>
        /// 是否同步供应商
        /// </summary>
        public bool isSyncSupplier { get; set; }
        /// <summary>
        /// 是否同步供应商更新
        /// </summary>
        public bool isSyncUpdateSupplier { get; set; }
        /// <summary>
        /// 是否同步供应商删除
        /// </summary>
        public bool isSyncDeleteSupplier { get; set; }

        public int PriceType { get; set; }

        public int MktPriceType { get; set; }
        public int CostPriceType { get; set; }
        /// <summary>
        /// 是否同步业务员
        /// </summary>
        public bool isSyncEmployee { get; set; }
        /// <summary>
        /// 是否同步业务员更新
        /// </summary>
        public bool isSyncUpdateEmployee { get; set; }
        /// <summary>
        /// 是否同步业务员删除
        /// </summary>
        public bool isSyncDeleteEmployee { get; set; }
        /// <summary>
        /// 是否同步商品价格
        /// </summary>
        public bool isSyncProductPrice { get; set; }
        /// <summary>
        /// 是否编辑商品的多时中的基本价格
        /// </summary>
        public bool isSyncProductBasePrice { get; set; }

        /// <summary>
        /// Compares the raw KeyValue with the name SalesSlip exactly, using a case-sensitive match.
        /// SalesSlip2 therefore gives false here, and the per-shop ERP type is not looked at.
        /// </summary>
        [Obsolete("不含千方的判断，请使用IsOutWarehouseOrder字段")]
        public bool isSaleOrder
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                RaldalinExtConfig raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.DownLoadOrderType.ToString());
                if (raldalinExtConfig != null)
                {
                    if (raldalinExtConfig.KeyValue == DownLoadOrderTypeEnum.SalesSlip.ToString())
                    {
                        return true;
                    }
                }
                return false;
            }
        }


        /// <summary>
        /// Reads the shop's erpType from app settings on every call, keyed by shopID. Under QF,
        /// both SalesSlip and SalesSlip2 count. Under any other type, only SalesWarehousingReceipt
        /// counts. Example: with ExtInfo null, DownLoadOrderType is SalesWarehousingReceipt, so the
        /// result is false under QF and true otherwise.
        /// </summary>
        public bool IsOutWarehouseOrder
        {
            get
            {
                var bol = false;
                bol = EnumHelper.GetInstance<EnumErpType>(WebConfigHelper.GetappSettings(this.shopID.ToString(), "erpType")) == EnumErpType.QF
                ? (DownLoadOrderType == DownLoadOrderTypeEnum.SalesSlip2 ||
                DownLoadOrderType == DownLoadOrderTypeEnum.SalesSlip)
                : DownLoadOrderType == DownLoadOrderTypeEnum.SalesWarehousingReceipt;
                return bol;
            }
        }
        /// <summary>
        /// 下载订单单据类型
        /// </summary>
        public DownLoadOrderTypeEnum DownLoadOrderType
        {
            get
            {
                if (ExtInfo == null)
                {
                    return DownLoadOrderTypeEnum.SalesWarehousingReceipt;
                }
                RaldalinExtConfig raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.DownLoadOrderType.ToString());
                // A null or empty KeyValue is caught here and never reaches ToEnum. ToEnum is
                // given the same SalesWarehousingReceipt value as its fallback, so every route
                // ends in the same default.
                if (raldalinExtConfig != null && !string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
                {
                    return raldalinExtConfig.KeyValue.ToEnum(DownLoadOrderTypeEnum.SalesWarehousingReceipt);
                }
                return DownLoadOrderTypeEnum.SalesWarehousingReceipt;
            }
        }

        /// <summary>
        /// The source for every key-based property in this class. List.Find returns the first
        /// match, so if two entries share a KeyWord only the earlier one is used. KeyWord matching
        /// is an ordinal, case-sensitive string comparison.
        /// </summary>
        public List<RaldalinExtConfig> ExtInfo { get; set; }

        public string StorageTime { get; set; }

        /// <summary>
        /// 订单单据类型 <see cref="OrderTaxTypeEnum"/>
        /// </summary>
        public int OrderTaxType { get; set; }

        /// <summary>
        /// 同步类型
        /// </summary>
        public PriceSyncTypeEnum PriceSyncType
        {
            get
            {
                if (ExtInfo == null)
                {
                    return PriceSyncTypeEnum.AllUnit;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.PriceSyncType.ToString());
                if (raldalinExtConfig == null)
                {
                    return PriceSyncTypeEnum.AllUnit;
                }
                // There is no empty-value check before this call, unlike DownLoadOrderType. A
                // present entry with a null or empty KeyValue is handed to ToEnum with AllUnit as
                // the fallback.
                return raldalinExtConfig.KeyValue.ToEnum(PriceSyncTypeEnum.AllUnit);
            }
        }

        public ESyncCustomerType SyncCustomerType
        {
            get
            {
                if (ExtInfo == null)
                {
                    return ESyncCustomerType.Customer;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.SyncCustomerType.ToString());
                return raldalinExtConfig?.KeyValue?.ToEnum(ESyncCustomerType.Customer) ?? default(ESyncCustomerType);
            }
        }

        /// <summary>
        /// Cache for AuthorityObj. It stays null until a parse returns an object. Clone copies this
        /// reference, so a clone shares the parsed authority.
        /// </summary>
        private APIResult.Authority _authorityobj = null;
        public APIResult.Authority AuthorityObj
        {
            get
            {
                if (_authorityobj != null)
                {
                    return _authorityobj;
                }
                // Parsed lazily on first read. If parsing yields null, nothing is cached and the
                // next read parses again.
                var data = Authority.ParseFormJson<APIResult.Authority>();
                _authorityobj = data;
                return _authorityobj;
            }
        }
        //客户信息提取起始时间
        public DateTime ExtractOrderStartTime
        {
            get
            {
                // The floor is 90 days before the current local time, and it is recomputed on
                // every read, so the result moves with the clock. A stored time of 10 days ago is
                // returned as is, while 120 days ago is raised to 90 days ago.
                var now = DateTime.Now.AddDays(-90);
                if (ExtInfo == null)
                {
                    return now;
                }
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.ExtractOrderStartTime.ToString());
                if (t == null)
                {
                    return now;
                }
                // Whenever ToDateTimeIfNull falls back, it returns the floor itself, so the
                // comparison below leaves it unchanged.
                var data = t.KeyValue.ToDateTimeIfNull(now);
                if (data < now)
                    return now;
                return data;
            }
        }
        //客户发送订单时间
        public int isSyncCustomerOrderLastTime
        {
            get
            {
                if (ExtInfo == null)
                {
                    return 0;
                }
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.isSyncCustomerOrderLastTime.ToString());
                if (t == null)
                {
                    return 0;
                }
                // Returns an int despite the is prefix. 0 is both the result for a missing entry
                // and the fallback given to the converter.
                return t.KeyValue.ToInt32IfNullOrEmpty(0);
            }
        }

        /// <summary>
        /// 是否多对一匹配货品，打开即是多对一（一个ERP货品可以匹配多个商城货品）
        /// </summary>
        public bool IsOpenMatchMutiGoods
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                // The key starts with a lowercase i, unlike the property name, so searching
                // ExtInfo by the property name finds nothing.
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.isOpenMatchMutiGoods.ToString());
                if(t==null)
                {
                    return false;
                }
                return t.KeyValue.ToBoolean(false);
            }
        }

        public bool IsSyncErpCostPriceWhileSyncStock
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsSyncErpCostPriceWhileSyncStock.ToString());
                if (t == null)
                {
                    return false;
                }
                return t.KeyValue.ToBoolean(false);
            }
        }
        public EnumMultiBillSplitType MultiBillSplitType
        {
            get
            {
                if (ExtInfo == null)
                {
                    return EnumMultiBillSplitType.none;
                }
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.MultiBillSplitType.ToString());
                if (t == null)
                {
                    return EnumMultiBillSplitType.none;
                }
                // A null ExtInfo, a missing entry and the ToEnum fallback all give none.
                return t.KeyValue.ToEnum(EnumMultiBillSplitType.none);
            }
        }

        /// <summary>
        /// 是否只抓起一个订单
        /// </summary>
        public bool isSyncOrderOnlyOne
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.isSyncOrderOnlyOne.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }

        /// <summary>
        /// 是否只抓起一个退货单
        /// </summary>
        public bool isSyncReturnedOrderOnlyOne
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.isSyncReturnedOrderOnlyOne.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }

        /// <summary>
        /// 是否支持回写运单号的时候修改订单
        /// 
        /// 是订单回调的回写时，如果订单作废或拆分或合并，也会修改订单
        /// 这个不分作废，拆分，合并，修改等，只要ERP单号改变了，则重新修改订单
        /// </summary>
        public bool isSyncOrderCallBackModifyOrder
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.isSyncOrderCallBackModifyOrder.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }

        /// <summary>
        /// 跳过ERP单据审核
        /// </summary>
        public bool IsSkipErpBillAudit
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsSkipErpBillAudit.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }

        /// <summary>
        /// 不提交ERP单据审核
        /// </summary>
        public bool IsNotSubmitErpBillAudit
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsNotSubmitErpBillAudit.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }
        /// <summary>
        /// 订单出库仓库黑名单
        /// </summary>
        public List<TypeIdAndName> ExceptWarehouse
        {
            get
            {
                if (ExtInfo == null)
                {
                    return null;
                }
                // Deserialized from the JSON in KeyValue on every read, with no caching. Edits to
                // the returned list are not written back to ExtInfo. Each missing step gives null,
                // so callers must check for null before use.
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.ExceptWarehouse.ToString());
                if (raldalinExtConfig == null)
                {
                    return null;
                }
                var t = raldalinExtConfig.KeyValue;
                if (t == null)
                {
                    return null;
                }
                return t.ParseFormJson<List<TypeIdAndName>>();
            }
        }

        /// <summary>
        /// 退单创建入库单时过滤仓库
        /// </summary>
        public List<TypeIdAndName> ReturnOrderExceptWarehouse
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return null;
                }
                // Same steps as ExceptWarehouse but under its own key. This list is only used for
                // return orders, so the two can differ.
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.ReturnOrderExceptWarehouse.ToString());
                if (raldalinExtConfig == null)
                {
                    return null;
                }
                var t = raldalinExtConfig.KeyValue;
                if (t == null)
                {
                    return null;
                }
                return t.ParseFormJson<List<TypeIdAndName>>();
            }
        }
        /// <summary>
        /// 单据头自定义字段关系
        /// </summary>
        public List<BillCustomFieldRelation> BillHeaderCustomFieldRelation
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return null;
                }
                // Header and body field relations come from separate keys, so one can be set
                // without the other. Both are parsed again on each read.
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.BillHeaderCustomFieldRelation.ToString());
                if (raldalinExtConfig == null)
                {
                    return null;
                }
                var t = raldalinExtConfig.KeyValue;
                if (t == null)
                {
                    return null;
                }
                return t.ParseFormJson<List<BillCustomFieldRelation>>();
            }
        }

        public List<BillCustomFieldRelation> BillBodyCustomFieldRelation
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return null;
                }
                // Same steps as BillHeaderCustomFieldRelation, under the body key.
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.BillBodyCustomFieldRelation.ToString());
                if (raldalinExtConfig == null)
                {
                    return null;
                }
                var t = raldalinExtConfig.KeyValue;
                if (t == null)
                {
                    return null;
                }
                return t.ParseFormJson<List<BillCustomFieldRelation>>();
            }
        }

        public List<string> NotVerifyCode
        {
            get
            {
                // Gives an empty list when ExtInfo is null, but null when the entry or its value
                // is missing. Callers therefore need both a null check and an emptiness check.
                if (this.ExtInfo == null)
                {
                    return new List<string>();
                }
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.NotVerifyCode.ToString());
                if (t == null)
                {
                    return null;
                }
                var txt = t.KeyValue;
                if (txt == null)
                {
                    return null;
                }
                // Items are split on commas without trimming, so "A, B" yields "A" and " B".
                return txt.Split(',').ToList();
            }
        }

        /// <summary>
        /// 摘要或备注
        /// </summary>
        public int SummaryOrComment
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return 1;
                }
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.SummaryOrComment.ToString());
                if (t == null)
                {
                    return 1;
                }
                // Defaults to 1 at every step. The int is returned as a raw code, and no meaning
                // for it is set here.
                return t.KeyValue.ToInt32IfNull(1);
            }
        }

        public StockSyncTypeEnum StockSyncType
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return StockSyncTypeEnum.ActualQty;
                }
                // A null ExtInfo, a missing entry and the ToEnum fallback all give ActualQty.
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.StockSyncType.ToString());
                if (t == null)
                {
                    return StockSyncTypeEnum.ActualQty;
                }
                return t.KeyValue.ToEnum(StockSyncTypeEnum.ActualQty);
            }
        }

        public StockSyncUnitType StockSyncUnitType
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return StockSyncUnitType.BaseUnit;
                }
                var t = ExtInfo.Find(x => x.KeyWord == EnumIdentification.StockSyncUnitType.ToString());
                if (t == null)
                {
                    // A missing key gives BaseUnit, like the other fallbacks.
                    return StockSyncUnitType.BaseUnit;
                }
                return t.KeyValue.ToEnum(StockSyncUnitType.BaseUnit);
            }
        }

        /// <summary>
        /// 虚拟商品是否扣库存
        /// </summary>
        public bool IsVirtualQtyIsDeductStock
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return false;
                }
                // The key is VirtualQtyIsDeductStock, without the property's Is prefix.
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.VirtualQtyIsDeductStock.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }

        /// <summary>
        /// 下载客户资料时，是否下载客户关联的业务员
        /// </summary>
        public bool IsAutoDownLoadCustomerRelatedEmp
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return false;
                }
                // The key is AutoDownLoadCustomerRelatedEmp, without the property's Is prefix.
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoDownLoadCustomerRelatedEmp.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }
        /// <summary>
        /// 抓取退货单从第几天失败重试
        /// </summary>
        public int ReturnOrderFaildRetryTimes
        {
            get
            {
                if (ExtInfo == null)
                {
                    return 0;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.ReturnOrderFaildRetryTimes.ToString());
                if (raldalinExtConfig == null)
                {
                    return 0;
                }
                // Defaults to 0, which ToInt32IfNull also uses as its fallback.
                return raldalinExtConfig.KeyValue.ToInt32IfNull(0);
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies one level deep. ExtInfo, UpOrderBillConfig, extCfg, currentDB
            // and the cached authority stay shared, so editing a list through the clone also
            // changes the original. Assign new instances to separate the two copies.
            return MemberwiseClone();
        }

        /// <summary>
        /// Typed as object, so callers must cast it. A clone refers to the same instance.
        /// </summary>
        public object currentDB { get; set; }

        public string sqliteFilePath { get; set; }


        /// <summary>
        /// 单据配置
        /// </summary>
        public List<RaldalinUpOrderBillConfig> UpOrderBillConfig { get; set; }

        /// <summary>
        /// 是否存在上传入库单
        /// </summary>
        public bool isUpInStock
        {
            get
            {
                // True when at least one bill config has OrderType 1 with OrderUsing set. A null
                // list gives false. Changing the list changes the result at once, because nothing
                // is cached.
                if (this.UpOrderBillConfig != null && this.UpOrderBillConfig.Where(p => p.OrderType == 1 && p.OrderUsing == true).Any())
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 是否存在上传出库单
        /// </summary>
        public bool isUpOutStock
        {
            get
            {
                // Same test as isUpInStock, but for OrderType 2. A single config entry can only
                // match one of the two.
                if (this.UpOrderBillConfig != null && this.UpOrderBillConfig.Where(p => p.OrderType == 2 && p.OrderUsing == true).Any())
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 是否开启货品的运营归属
        /// </summary>
        public bool IsOpenProductCargo
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return false;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsOpenProductCargo.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }

        /// <summary>
        /// 货品只下载辅计量单位
        /// </summary>
        public bool IsProductOnlySyncSideUnit
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return false;
                }
                // The key is ProductOnlySyncSideUnit, without the property's Is prefix.
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.ProductOnlySyncSideUnit.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }
        /// <summary>
        /// 开启数据推送
        /// </summary>
        public bool IsOpenDataPush
        {
            get
            {
                if (this.ExtInfo == null)
                {
                    return false;
                }
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsOpenDataPush.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }


        /// <summary>
        /// 计算退货单
        /// </summary>
        public bool CalculateReturnedOrder
        {
            get
            {
                if (ExtInfo == null)
                {
                    return false;
                }
                // Off unless a present entry's KeyValue converts to true.
                var raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.CalculateReturnedOrder.ToString());
                if (raldalinExtConfig == null)
                {
                    return false;
                }
                return raldalinExtConfig.KeyValue.ToBoolean(false);
            }
        }

        /// <summary>
        /// 可提取退货订单类型
        /// </summary>
        public DownLoadReturnedOrderTypeEnum DownLoadReturnedOrderType
        {
            get
            {
                if (ExtInfo == null)
                {
                    return DownLoadReturnedOrderTypeEnum.XSTHD;
                }
                RaldalinExtConfig raldalinExtConfig = ExtInfo.Find(x => x.KeyWord == EnumIdentification.DownLoadReturnedOrderType.ToString());
                // Same steps as DownLoadOrderType. A null ExtInfo, a missing entry, or a null or
                // empty KeyValue all give XSTHD before ToEnum is reached.
                if (raldalinExtConfig != null && !string.IsNullOrEmpty(raldalinExtConfig.KeyValue))
                {
                    return raldalinExtConfig.KeyValue.ToEnum(DownLoadReturnedOrderTypeEnum.XSTHD);
                }
                return DownLoadReturnedOrderTypeEnum.XSTHD;
            }
        }
    }
}
