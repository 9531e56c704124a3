/*
 * Methods of an HTTP handler that read and save the synchronization settings of the logged-in
 * shop. Most methods follow the same pattern: read request parameters with WebHelper, open the
 * shop database with DataBaseHelper.GetDB using the shop id, load the shared RaldalinConfig, and
 * answer with write or writeError. Save methods clone the loaded config, overwrite fields from the
 * request, and persist it with RaldalinDal.UpdateConfig. Key/value extension entries are stored
 * separately with SaveExtConfig, usually after being inner-joined against
 * ExtendedConfig.Get(erpType) so only identifications defined for the shop's ERP type are kept.
 * Feature switches are gated by the shop's authority JSON together with RaldalinModuleXMLHelper
 * set-items.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Version.JalveVan;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ExtCfg;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Models.SetUp;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.UI.Handler
{
    /// <summary>
    /// 参数设置
    /// </summary>
    public class SetUp : BaseHandler
    {
        /// <summary>
        /// The overridden entry point serves no request.
        /// </summary>
        public override void handler(HttpContext context)
        {
            // Every call through this entry throws, whatever the context holds.
            throw new ApiException("不支持的接口类型");
        }

        /// <summary>
        /// 基础资料完成状态获取
        /// </summary>
        public void GetGuideCompleteState()
        {
            // The per-shop app setting "isimport" counts as complete only when it is exactly "1".
            // Any other value, including a missing one, yields false.
            var IsComplete = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "isimport") == "1";
            write(IsComplete);
        }

        /// <summary>
        /// 基础资料完成状态保存
        /// </summary>
        public void SaveGuideCompleteState()
        {
            // A missing or empty "state" becomes 0. The number is stored as its decimal text, so
            // only state=1 reads back as complete in GetGuideCompleteState; for example, 2 is
            // stored as "2" and reads as false.
            var state = WebHelper.GetRequestParam("state").ToInt32IfNullOrEmpty(0);
            WebConfigHelper.SetShopAppSetting(LoginUser.getLoginShopId, "isimport", state.ToString());
            write(true);
        }

        /// <summary>
        /// 基础参数设置-获取其他店铺
        /// </summary>
        public void GetShopList()
        {
            // Lists the current user's shops minus the 微信商城 and 微店 shop types. Only ID, name and
            // URL go to the page.
            var list = new CoreAPI().GetShopListByUserId(LoginUser.getInfo.ID).Where(q => q.EcshopType != (int)EnumShopType.微信商城 && q.EcshopType != (int)EnumShopType.微店).Select(q => new { ID = q.ID, EcshopName = q.EcshopName, EcshopUrl = q.EcshopUrl });
            write(list);
        }

        #region 基础参数设置-价格配置

        /// <summary>
        /// 获取价格配置信息
        /// </summary>
        public void GetPriceConfigInfo()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            // The product provider is chosen per shop, so the price item lists depend on the
            // shop's ERP type.
            var productIProduct = SyncFactory.GetProduct(shopId.ToString());
            var authority = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();
            var raldalinConfig = GetRaldalinConfig();
            // The same priceItems list feeds both the market-price and the sale-price dropdowns in
            // the response.
            var priceItems = productIProduct.GetPriceItemResult(db, shopId);
            var costPriceItems = productIProduct.GetCostPriceItemResult(db, shopId);

            // Stays 0 when extCfg is absent. Otherwise it is the stored trace mode, which
            // SavePriceConfig only ever sets to 0, 1 or 2.
            var trackIsSync = 0;
            if (raldalinConfig.extCfg != null)
            {
                trackIsSync = raldalinConfig.extCfg.isSyncPriceTrace;
            }

            var priceSyncTypes = DefaultData.GetDropDownBoxData(EnumIdentification.PriceSyncType.ToString());
            // Each saved choice is looked up in ExtInfo by KeyWord. When ExtInfo is null or has no
            // such entry, the enum default applies: ByLevel here, AllCustomerGroup for the track
            // type, an empty string for the source, and SalePrice for the track source.
            var priceSyncType = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceSyncType.ToString())?.KeyValue ?? PriceSyncTypeEnum.ByLevel.ToString();
            var priceTrackSyncTypes = DefaultData.GetDropDownBoxData(EnumIdentification.PriceTrackSyncType.ToString());
            var priceSources = DefaultData.GetDropDownBoxData(EnumIdentification.PriceSourse.ToString());
            var priceTrackSyncTypeDefault = DefaultData.GetDropDownBoxData(EnumIdentification.PriceTrackSyncSource.ToString());
            var priceTrackSyncType = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTrackSyncType.ToString())?.KeyValue ?? PriceTrackSyncTypeEnum.AllCustomerGroup.ToString();
            // An empty source is resolved inside the response to the key of the 系统销售价 option, if
            // that option is in the dropdown list.
            var priceSource = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceSourse.ToString())?.KeyValue ?? "";
            var priceTrackSync = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTrackSyncSource.ToString())?.KeyValue ?? PriceTrackSyncSourceEnum.SalePrice.ToString();
            // The branch-price flag is stored as text. A missing or empty value leaves
            // isSyncBranchPrice false; any other value goes through ToBoolean.
            var isSyncBranchPriceValue = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsSyncBranchPrice.ToString())?.KeyValue;
            var isSyncBranchPrice = false;
            if (!string.IsNullOrEmpty(isSyncBranchPriceValue))
            {
                isSyncBranchPrice = isSyncBranchPriceValue.ToBoolean();
            }
            // The price benchmark comes from the per-shop ERP config provider and is passed to the
            // page unchanged.
            var erpPriceBenchmark = SyncFactory.GetConfig(shopId.ToString()).GetErpPriceBenchmark(db, shopId);
            // Every dropdown pairs its choices (items) with the current value (erpsetvalue). Each
            // visibility flag needs two things: the shop authority field equal to "1", and the
            // matching set-item in the module XML. The branch-price flag combines the
            // isSyncPriceTrace authority with the isSyncBranchPrice set-item.
            dynamic res = new
        {
            price = new
            {
                isSyncProductBasePrice = (authority.isSyncProductBasePrice == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncProductBasePrice")) ? true : false,
                isSyncProductBasePriceValue = raldalinConfig.isSyncProductBasePrice,
                costpriceItems = new
        {
            items = costPriceItems,
            erpsetvalue = raldalinConfig.CostPriceType
        },
        priceMarketingItems = new
        {
            items = priceItems,
            erpsetvalue = raldalinConfig.MktPriceType
        },
        priceItems = new
        {
            items = priceItems,
            erpsetvalue = raldalinConfig.PriceType
        },

        priceSyncTypes = new
        {
            items = priceSyncTypes,
            erpsetvalue = priceSyncType
        },
        priceTrackSyncTypes = new
        {
            items = priceTrackSyncTypes,
            erpsetvalue = priceTrackSyncType
        },
        priceSources = new
        {
            items = priceSources,
            erpsetvalue = !string.IsNullOrEmpty(priceSource) ? priceSource : priceSources.Find(x => x.Key == PriceSourseEnum.系统销售价.ToString())?.Key

        },
        priceTrackSyncTypeDefault = new
        {
            items = priceTrackSyncTypeDefault,
            erpsetvalue = priceTrackSync
        },
    },
    traceUpdate = new
    {
        isShow = (authority.isSyncProductPrice == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncProductPrice")) ? true : false,
        value = raldalinConfig.isSyncProductPrice
    },
    traceIsSync = new
    {
        isShow = (authority.isSyncPriceTrace == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncPriceTrace")) ? true : false,
        value = trackIsSync
    },
    //组织机构类型同步
    currentBranchSync = new
    {
        isShow = (authority.isSyncPriceTrace == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncBranchPrice")) ? true : false,
        value = isSyncBranchPrice
    },
    erpPriceBenchmarkSyncType = erpPriceBenchmark

};
            write(res);
        }

        /// <summary>
        /// 价格配置保存
        /// </summary>
        public void SavePriceConfig()
        {
            // Authority is re-read from the logged-in shop on every save, so the request cannot
            // enable a switch the shop lacks.
            var authority = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // Edits go to the clone. oldConfig keeps the earlier price types, which are compared
            // after the save to decide whether the base-price time is updated.
            var oldConfig = GetRaldalinConfig();
            var config = (RaldalinConfig)oldConfig.Clone();
            // extCfg may be absent on older configs. It is created here so the switch below can
            // assign isSyncPriceTrace.
            if (config.extCfg == null)
            {
                config.extCfg = new RaldalinConfigExtcfg();
            }

            // Mapping after lowercasing: "true" or "1" gives 1, "2" gives 2, and anything else,
            // including an empty value, gives 0.
            switch (WebHelper.GetRequestParam("isSyncPriceTrace").ToLower())
            {
                case "true":
                case "1":
                    config.extCfg.isSyncPriceTrace = 1;//同步价格表明细
                    break;
                case "2":
                    config.extCfg.isSyncPriceTrace = 2;//同步当前机构价
                    break;
                default:
                    config.extCfg.isSyncPriceTrace = 0; //不同步
                    break;
            }
            // Without both the authority flag and the module set-item, the trace mode is forced to
            // 0 whatever the request asked for.
            if (!(authority.isSyncPriceTrace == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncPriceTrace")))
            {
                config.extCfg.isSyncPriceTrace = 0;
            }



            // The three price-type ids come straight from the request and are compared with
            // oldConfig further down.
            config.PriceType = WebHelper.GetRequestParam("PriceType").ToInt();
            config.MktPriceType = WebHelper.GetRequestParam("MktPriceType").ToInt();
            config.CostPriceType = WebHelper.GetRequestParam("CostPriceType").ToInt();


            // The retail-price switch is on only when all three hold: the request says true, the
            // authority value is "1", and the module XML contains the item.
            config.isSyncProductPrice = WebHelper.GetRequestParam("isSyncProductPrice").ToBool() && authority.isSyncProductPrice == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncProductPrice"); //启用同步零售价
            config.isSyncProductBasePrice = WebHelper.GetRequestParam("isSyncProductBasePrice").ToBool() && authority.isSyncProductBasePrice == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncProductBasePrice");
            var raldalinDal = new RaldalinDal();
            // The main config is written first. A failure throws here, so neither the extension
            // entries nor the base-price time are touched.
            var ret = raldalinDal.UpdateConfig(db, config);
            if (!ret)
            {
                throw new ApiException("保存失败");
            }


            // The ERP type from the per-shop app settings selects which extension identifications
            // are valid.
            var erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");
            //同步配置中的自定义扩展参数
            var pageExtendedConfigs = WebHelper.GetRequestParam("extendedConfig").ParseFormJson<List<ExtendedConfig>>();
            // The join is an inner join on Identification. If the page sends PriceSyncType plus an
            // identification not defined for this ERP type, only PriceSyncType is saved. A null
            // list on either side skips extension saving.
            var curExtendedConfigs = ExtendedConfig.Get(erpType);
            List<RaldalinExtConfig> raldalinExtConfigs = null;
            if (pageExtendedConfigs != null && curExtendedConfigs != null)
            {
                raldalinExtConfigs = curExtendedConfigs.Join(pageExtendedConfigs,
                    curExtendedConfig => curExtendedConfig.Identification,
                    pageExtendedConfig => pageExtendedConfig.Identification,
                    (curExtendedConfig, pageExtendedConfig) => new RaldalinExtConfig()
                    {
                        KeyValue = pageExtendedConfig.Value,
                        KeyWord = curExtendedConfig.Identification,
                        ShopId = config.shopID,
                        KeyDesc = curExtendedConfig.Descript
                    }
                    ).ToList();
            }
            // Reached only after UpdateConfig succeeded, because a failure threw above.
            if (ret && raldalinExtConfigs != null)
            {
                raldalinDal.SaveExtConfig(db, raldalinExtConfigs);
            }

            // 基础价格变更
            var isSaveBasePriceTraceTrigger = oldConfig.MktPriceType != config.MktPriceType || oldConfig.CostPriceType != config.CostPriceType || oldConfig.PriceType != config.PriceType;
            // Any change among MktPriceType, CostPriceType and PriceType triggers the update. For
            // example, PriceType going from 1 to 2 refreshes the stored base-price time for the
            // shop.
            if (ret && isSaveBasePriceTraceTrigger)
            {
                new RaldalinPriceTraceDal().UpdateRaldalinBasePriceTime(db, LoginUser.getLoginShopId);
            }
            write(1);
        }

        #endregion

        #region 基础参数设置-业务单据设置

        /// <summary>
        /// 获取业务单据配置信息
        /// </summary>        
        public void GetBillConfigInfo()
        {
            // The ERP config provider resolves the stored reference ids into display names for
            // each selector on the page.
            IConfig configIConfig = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalinConfig = GetRaldalinConfig();
            var employeeName = "";
            var employee = "";
            // For each stored reference (employee, unit, warehouse, department), an empty id
            // leaves both the id and the name empty. An id whose lookup returns null is also
            // blanked, so the page shows no selection instead of an unknown id.
            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                EtypeInfo mEtypeInfo = configIConfig.GetEmployeeInfoByErec(db, raldalinConfig.Erec);
                employeeName = mEtypeInfo != null ? mEtypeInfo.EFullName.ToString() : "";
                employee = mEtypeInfo != null ? raldalinConfig.Erec.ToString() : "";
            }

            var salesName = "";
            var sales = "";
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                BtypeInfo mBTypeInfo = configIConfig.GetBtypeInfoByBrec(db, raldalinConfig.Brec);
                salesName = mBTypeInfo != null ? mBTypeInfo.BFullName.ToString() : "";
                sales = mBTypeInfo != null ? raldalinConfig.Brec.ToString() : "";
            }

            var warehouseName = "";
            var warehouse = "";
            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                KtypeInfo kTypeInfo = configIConfig.GetKtypeInfoByKrec(db, raldalinConfig.Krec);
                warehouseName = kTypeInfo != null ? kTypeInfo.KFullName.ToString() : "";
                warehouse = kTypeInfo != null ? raldalinConfig.Krec.ToString() : "";
            }

            var depName = "";
            var dep = "";
            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                DtypeInfo dTypeInfo = configIConfig.GetDtypeInfoByDrec(db, raldalinConfig.Drec);
                depName = dTypeInfo != null ? dTypeInfo.DFullName.ToString() : "";
                dep = dTypeInfo != null ? raldalinConfig.Drec.ToString() : "";
            }
            var companyname = "";
            var stypeid = "";
            var company = "";
            // The company selector is resolved only when the module XML has the IsStype item. The
            // returned StypeID travels with the name for the page.
            if (RaldalinModuleXMLHelper.Instance().IsContainsSetItem("IsStype"))
            {
                StypeInfo sTypeInfo = configIConfig.GetStypeInfoBySrec(db, raldalinConfig.Srec);
                companyname = sTypeInfo != null ? sTypeInfo.SFullName.ToString() : "";
                stypeid = sTypeInfo != null ? sTypeInfo.StypeID.ToString() : "";
                company = sTypeInfo != null ? raldalinConfig.Srec : "";
            }
            // The defaulted extCfg exists only in memory for building this response. Nothing here
            // saves it.
            if (raldalinConfig.extCfg == null)
            {
                raldalinConfig.extCfg = new RaldalinConfigExtcfg()
                {
                    isSyncReturnedOrder = false,
                    isSyncReturnedOrderCallBack = false
                };
            }



            var erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");
            // The definitions for the ERP type are returned as erpFormat, after their option lists
            // are filled in below.
            var curExtendedConfigs = ExtendedConfig.Get(erpType);

            var versionName = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "Version");
            foreach (var curExtendedConfig in curExtendedConfigs)
            {
                // An identification that does not parse falls back to default(EnumIdentification),
                // so it matches neither special case below.
                var identification = curExtendedConfig.Identification.ToEnum(default(EnumIdentification));

                // The two date/number field selectors get the ERP header custom fields.
                // GetCustomField returns null on any exception, which becomes an empty option
                // list.
                if (identification == EnumIdentification.ReturnedOrderOrderNoField || identification == EnumIdentification.OrderStockOutDateField)
                {
                    var customFieldList = GetCustomField(db, raldalinConfig.shopID);
                    curExtendedConfig.option = customFieldList ?? new List<CustomFieldData>();
                }
                // A dropdown defined in DefaultData for this ERP type replaces any option list set
                // just above, because it is assigned afterwards.
                if (DefaultData.GetDropDownBoxDataList(erpType).ContainsKey(curExtendedConfig.Identification))
                {
                    curExtendedConfig.option = DefaultData.GetDropDownBoxData(erpType, curExtendedConfig.Identification);
                }
            }
            // 销售员修改名称显示
            var saleName = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SaleMan.ToString());
            // SaleMan stores an employee id. Its ext1 receives the employee's full name for
            // display, or an empty string when the lookup finds nothing.
            if (saleName != null && !string.IsNullOrEmpty(saleName.KeyValue))
            {
                var employeeDisplayName = "";
                EtypeInfo employeeInfo = configIConfig.GetEmployeeInfoByErec(db, saleName.KeyValue);
                employeeDisplayName = employeeInfo != null ? employeeInfo.EFullName : "";
                raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SaleMan.ToString()).ext1 = employeeDisplayName;
            }
            //运费商品 修改名称显示
            var dlyFeePrec = "";
            // Only the stored product id is kept in extCfg. The product's full name is looked up
            // here and sent as KeyWord in transportationExpenses.
            if (!string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
            {
                var ptype = configIConfig.GetPtypeInfoByPrec(db, raldalinConfig.extCfg.dlyFeePrec);
                dlyFeePrec = ptype != null ? ptype.PFullName.ToString() : "";
            }

            // GetCusParent rewrites the CusParent entry of raldalinConfig.ExtInfo in memory, so
            // the page gets a display name in ext1.
            GetCusParent(db, raldalinConfig, erpType, RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == EnumIdentification.CusParent.ToString()));
            // 运费单据类型 修改名称显示
            var feeWarehouseType = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == EnumIdentification.FeeSaleType.ToString());
            // FeeSaleType stores an account type id. Its ext1 receives the account type's full
            // name, or an empty string when the id is not found.
            if (feeWarehouseType != null && !(string.IsNullOrEmpty(feeWarehouseType.KeyValue)))
            {
                var atypeModel = SyncFactory.GetAtype(LoginUser.getLoginShopId.ToString()).GetAtypeById(db, feeWarehouseType.KeyValue);
                var saleNames = atypeModel != null ? atypeModel.aFullname.ToString() : "";
                raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.FeeSaleType.ToString()).ext1 = saleNames;
            }

            var authorityText = LoginUser.GetLoginShop.EcshopAuthorityText;
            var yyLoginUrl = "";
            // The version number is read by stripping "JalveVan.V" from the Version setting.
            // "JalveVan.V170" gives 170 and builds the login URL; "JalveVan.V16" gives 16 and
            // leaves the URL empty.
            if (LoginUser.IsJalveVan() && versionName.Replace("JalveVan.V", "").ToInt32IfNullOrEmpty(0) >= 170)
            {
                var tcloudConfig = RaldalinConfigHelper.GetTCloudConfig();
                yyLoginUrl = tcloudConfig.AppOpenUrl + "?appKey=" + tcloudConfig.AppKey;
            }
            // OrderTaxType is stored as an int and sent as its enum description. isSyncCancel is
            // stored as an int and sent as true only when it equals 1. The fee-product selector is
            // disabled once a product id is set.
            var res = new
            {
                erpType,
                versionName,
                url = yyLoginUrl,
                orderTaxType = ((OrderTaxType)raldalinConfig.OrderTaxType).GetMemberDescription(),
                employee = new { Erec = employee, EFullName = employeeName },
                sales = new { Brec = sales, BFullName = salesName },
                warehouse = new { Krec = warehouse, KFullName = warehouseName },
                dep = new { Drec = dep, DFullName = depName },
                company = new { Srec = company, SFullName = companyname, StypeID = stypeid, isShow = RaldalinModuleXMLHelper.Instance().IsContainsSetItem("IsStype") },
                transportationExpenses = new { KeyValue = raldalinConfig.extCfg.dlyFeePrec, KeyWord = dlyFeePrec, IsSetDateShow = true, Disabled = !string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec) },
                erpFormat = curExtendedConfigs,
                extConfigInfos = raldalinConfig.ExtInfo,
                isSyncOrder = raldalinConfig.isSyncOrder,
                isSyncOrderCallBack = raldalinConfig.isSyncOrderCallBack,
                isSyncWaveOrder = raldalinConfig.isSyncWaveOrder,
                isSyncCancel = raldalinConfig.extCfg.isSyncCancel == 1,
                isSyncReturnedOrder = raldalinConfig.extCfg.isSyncReturnedOrder,
                isSyncReturnedOrderCallBack = raldalinConfig.extCfg.isSyncReturnedOrderCallBack,
                isSyncBuy = raldalinConfig.isSyncBuy,
                orderState = raldalinConfig.orderState,
                AuthorityText = authorityText
            };
            write(res);
        }

        /// <summary>
        /// 保存业务单据配置信息
        /// </summary>
        public void SaveBillConfig()
        {

            // Works on a clone so oldConfig keeps the previous ExtInfo for the order-type and
            // split-order change checks below.
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var oldConfig = GetRaldalinConfig();
            var config = (RaldalinConfig)oldConfig.Clone();
            config.shopID = LoginUser.getLoginShopId;
            config.Erec = WebHelper.GetRequestParam("Erec");
            config.Brec = WebHelper.GetRequestParam("Brec");
            config.Krec = WebHelper.GetRequestParam("Krec");
            config.Drec = WebHelper.GetRequestParam("Drec");
            config.orderState = WebHelper.GetRequestParam("orderState");

            // On V3 and V1 the company is not taken from the page. It is the Srec of the STypeID
            // "00001" record, or "2" when that record is missing or its Srec is not positive.
            if (LoginUser.IsV3() || LoginUser.IsV1())
            {
                var stype = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetStypeInfoBySTypeID(db, "00001");
                config.Srec = stype != null && stype.Srec > 0 ? stype.Srec.ToString() : "2";
            }
            else
            {
                config.Srec = WebHelper.GetRequestParam("Srec");
            }
            // Runs before any check that can end the request early, so on CM and GM this extension
            // value is deleted even when the save is later rejected.
            if (LoginUser.IsCM() || LoginUser.IsGM())
            {
                new RaldalinDal().DeleteRaldalinExtConfigValue(db, LoginUser.getLoginShopId, EnumIdentification.ReturnedOrderTypeODropShip.ToString());
            }

            config.isSyncOrder = WebHelper.GetRequestParam("isSyncOrder").ToBool();
            config.isSyncOrderCallBack = WebHelper.GetRequestParam("isSyncOrderCallBack").ToBool();
            config.isSyncWaveOrder = WebHelper.GetRequestParam("isSyncWaveOrder").ToBool();
            config.isSyncBuy = WebHelper.GetRequestParam("isSyncBuy").ToBool();

            // A newly created extCfg starts with isSyncPriceTrace 0. An existing one keeps its
            // trace mode, because this page does not edit it.
            if (config.extCfg == null)
            {
                config.extCfg = new RaldalinConfigExtcfg()
                {
                    dlyFeePrec = WebHelper.GetRequestParam("dlyFeePrec"),
                    isSyncCancel = WebHelper.GetRequestParam("isSyncCancel").ToBool() ? 1 : 0,
                    isSyncReturnedOrder = WebHelper.GetRequestParam("isSyncReturnedOrder").ToBool(),
                    isSyncReturnedOrderCallBack = WebHelper.GetRequestParam("isSyncReturnedOrderCallBack").ToBool(),
                    isSyncPriceTrace = 0,
                    isSyncMember = WebHelper.GetRequestParam("isSyncMember").ToBool() ? 1 : 0
                };
            }
            else
            {
                config.extCfg.dlyFeePrec = WebHelper.GetRequestParam("dlyFeePrec");
                config.extCfg.isSyncCancel = WebHelper.GetRequestParam("isSyncCancel").ToBool() ? 1 : 0;
                config.extCfg.isSyncReturnedOrder = WebHelper.GetRequestParam("isSyncReturnedOrder").ToBool();
                config.extCfg.isSyncReturnedOrderCallBack = WebHelper.GetRequestParam("isSyncReturnedOrderCallBack").ToBool();
                config.extCfg.isSyncMember = WebHelper.GetRequestParam("isSyncMember").ToBool() ? 1 : 0;
            }
            var raldalinDal = new RaldalinDal();
            var erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");

            //同步配置中的自定义扩展参数
            var pageExtendedConfigs = WebHelper.GetRequestParam("extendedConfig").ParseFormJson<List<ExtendedConfig>>();
            // Definitions for the shop's ERP type limit which submitted identifications are
            // stored.
            var curExtendedConfigs = ExtendedConfig.Get(erpType);

            // CheckSupportModules writes its own error response. Returning here leaves the
            // database untouched.
            if (!CheckSupportModules(config, pageExtendedConfigs))
            {
                return;
            }

            List<RaldalinExtConfig> raldalinExtConfigs = null;
            if (pageExtendedConfigs != null && curExtendedConfigs != null)
            {
                // Blank submitted values are stored as "". Only identifications present both in
                // the ERP definitions and in the page list are kept.
                raldalinExtConfigs = curExtendedConfigs.Join(pageExtendedConfigs,
                    curExtendedConfig => curExtendedConfig.Identification,
                    pageExtendedConfig => pageExtendedConfig.Identification,
                    (curExtendedConfig, pageExtendedConfig) => new RaldalinExtConfig()
                    {
                        KeyValue = pageExtendedConfig.Value.IsNullOrWhiteSpace() ? "" : pageExtendedConfig.Value,
                        KeyWord = curExtendedConfig.Identification,
                        ShopId = config.shopID,
                        KeyDesc = curExtendedConfig.Descript
                    }).ToList();

                // 切换订单下载方式时判断是否存在回传中的订单，如果存在则不允许操作
                var orderTypes = raldalinExtConfigs.Find(x => x.KeyWord == EnumIdentification.OrderType.ToString());
                // Changing the order download type is blocked only when all of these hold: a
                // non-empty old value exists, the new value differs, and the shop has orders whose
                // callback is unfinished. For example, old "1", new "2" and 3 pending orders end
                // with an error and nothing saved. Setting the type for the first time always
                // passes.
                var oldOrderTypes = oldConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.OrderType.ToString());
                if (orderTypes != null && oldOrderTypes != null && !string.IsNullOrEmpty(oldOrderTypes.KeyValue) && orderTypes.KeyValue != oldOrderTypes.KeyValue
                    && new RaldalinOrderDal().GetUnCallBackCount(db, LoginUser.getLoginShopId) > 0)
                {
                    writeError(1, "订单还未回写完成前不可以切换订单下载类型");
                    return;
                }


                // 修改单监听开关需有对应权限
                var isSyncOrderModify = raldalinExtConfigs.Find(p => p.KeyWord == EnumIdentification.OrderModifySyncToERP.ToString());
                // Without the isSyncOrderModify authority equal to "1", the value is blanked
                // before saving, whatever the page sent.
                if (isSyncOrderModify != null)
                {
                    var authorityText = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();
                    if (authorityText.isSyncOrderModify != "1")
                    {
                        isSyncOrderModify.KeyValue = "";
                    }
                }

                // 切换单据是否拆单 如果存在回传中的订单，如果存在则不允许操作
                var isSplitOrder = raldalinExtConfigs.Find(x => x.KeyWord == EnumIdentification.isSplitOrder.ToString());
                var oldIsSplitOrder = oldConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.isSplitOrder.ToString());
                // Same rule as the order-type change above, applied to switching bill splitting on
                // or off.
                if (isSplitOrder != null && oldIsSplitOrder != null && !string.IsNullOrEmpty(oldIsSplitOrder.KeyValue) && isSplitOrder.KeyValue != oldIsSplitOrder.KeyValue
                    && new RaldalinOrderDal().GetUnCallBackCount(db, LoginUser.getLoginShopId) > 0)
                {
                    writeError(1, "订单还未回写完成前不可以切换单据是否拆单");
                    return;
                }
            }



            // The main config is saved before the SDK check. If CheckSDK fails, the config stays
            // updated but the extension entries are not written.
            var ret = raldalinDal.UpdateConfig(db, config);
            if (ret && raldalinExtConfigs != null)
            {
                if (!CheckSDK(db, raldalinExtConfigs, config.shopID))
                {
                    return;
                }
                raldalinDal.SaveExtConfig(db, raldalinExtConfigs);
            }
            write(1);
        }

        /// <summary>
        /// Applies only to shops of type 跨境通. Every enabled feature that such a shop cannot use
        /// adds one label. If any label was added, one error lists them all, each on its own line,
        /// and false is returned. For example, wave orders plus a delivery-fee product give a
        /// two-line message. Identifications are matched without regard to case. OutStockBillType
        /// counts only when its value is "2". extCfg is non-null here, because SaveBillConfig
        /// creates it before calling.
        /// </summary>
        private bool CheckSupportModules(RaldalinConfig raldalinConfig, List<ExtendedConfig> pageExtendedConfigs)
        {
            var msgs = new List<string>();
            if (LoginUser.GetLoginShop.EcshopType == (int)EnumShopType.跨境通)
            {
                if (raldalinConfig.isSyncWaveOrder)
                {
                    msgs.Add("【 订单多次出库 】");
                }
                if (pageExtendedConfigs?.FirstOrDefault(c => c.Identification.ToLower() == EnumIdentification.isSplitOrder.ToString().ToLower() && c.Value.ToBool()) != null)
                {
                    msgs.Add("【 单据拆单 】");
                }
                if (pageExtendedConfigs?.FirstOrDefault(c => c.Identification.ToLower() == EnumIdentification.OutStockBillType.ToString().ToLower() && c.Value == "2") != null)
                {
                    msgs.Add("【 销售出库单直接过账 】");
                }
                if (!raldalinConfig.extCfg.dlyFeePrec.IsNullOrWhiteSpace())
                {
                    msgs.Add("【 将运费导为订单明细 】");
                }
                if (pageExtendedConfigs?.FirstOrDefault(c => c.Identification.ToLower() == EnumIdentification.OrderDiscountCalculation.ToString().ToLower() && c.Value.ToBool()) != null)
                {
                    msgs.Add("【 自动计算折扣 】");
                }
            }
            if (msgs.Count > 0)
            {
                writeError(1, "当前登录的应用不支持开启以下功能：" + "<br/>&nbsp;&nbsp;" + string.Join("<br/>&nbsp;&nbsp;", msgs));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only JalveVan at version 170 or above is checked against the ERP SDK. Every other ERP
        /// type returns true at once. On failure the error response is written here and the caller
        /// stops.
        /// </summary>
        private bool CheckSDK(IDataBase db, List<RaldalinExtConfig> raldalinExtConfigs, int shopID)
        {
            var versionName = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "Version");
            if (LoginUser.IsJalveVan() && versionName.Replace("JalveVan.V", "").ToInt32IfNullOrEmpty(0) >= 170)
            {
                if (!SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).CheckSDK(db, raldalinExtConfigs, shopID))
                {
                    writeError(1, "获取用户授权信息失败，请重新获取企业授权码");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The header custom-field list is cached in the session under "CustomField". A non-empty
        /// cached list is returned as is; it already carries the placeholder row. Otherwise the
        /// list is fetched with an empty bill type, given a "请选择" row at index 0, and cached. Any
        /// exception yields null.
        /// </summary>
        private List<CustomFieldData> GetCustomField(IDataBase db, int shop)
        {
            try
            {
                var customFieldList = WebHelper.GetSession<List<CustomFieldData>>("CustomField");
                if (customFieldList != null && customFieldList.Count > 0)
                {
                    return customFieldList;
                }
                customFieldList = SyncFactory.GetConfig(shop.ToString()).GetCustomFieldDataHeader(db, "");

                if (customFieldList == null)
                {
                    customFieldList = new List<CustomFieldData>();
                }
                customFieldList.Insert(0, new CustomFieldData() { DataField = "", Label = "请选择" });
                WebHelper.SetSession("CustomField", customFieldList);
                return customFieldList;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Rewrites the CusParent entry in raldalinConfig.ExtInfo for display only; nothing is
        /// saved. An absent or blank entry leaves it unchanged.
        /// </summary>
        private void GetCusParent(IDataBase db, RaldalinConfig raldalinConfig, string erpType, RaldalinExtConfig cusParent)
        {
            if (cusParent == null || cusParent.KeyValue.IsNullOrWhiteSpace())
            {
                return;
            }

            // For Ecp the value holds "id;name". "12;Main" becomes KeyValue "12" and ext1 "Main".
            // A value without ';' keeps KeyValue and sets ext1 to empty.
            string[] cusParentStrs = cusParent.KeyValue.Split(new char[] { ';' });
            //Ecp
            if (erpType == EnumErpType.Ecp.ToString())
            {
                raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CusParent.ToString()).ext1 = cusParentStrs.Length > 1 ? cusParentStrs[1] : string.Empty;
                raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CusParent.ToString()).KeyValue = cusParentStrs[0];
                return;
            }
            // For other ERP types the whole KeyValue is a unit type id. An id that no longer
            // resolves is blanked; a resolved one puts its full name into ext1.
            var btype = CustomerMemberRouter.GetBtypeInfoByBTypeID(db, raldalinConfig, cusParent.KeyValue);
            if (btype == null)
            {
                raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CusParent.ToString()).KeyValue = "";
                return;
            }
            var cusParentName = btype != null ? btype.BFullName : "";
            raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.CusParent.ToString()).ext1 = cusParentName;
        }
        #endregion

        #region  基础参数设置-基础资料同步配置

        /// <summary>
        /// 获取基础资料配置
        /// </summary>
        public void GetBaseInfoSyncConfig()
        {
            // Compares the shop's current authority JSON with the copy stored in config.Authority.
            // Any difference triggers the reset-and-save branch below before the response is
            // built.
            var loginShop = LoginUser.GetLoginShop;
            var loginAuthority = loginShop.EcshopAuthorityText.ParseFormJson<Authority>();
            var config = GetRaldalinConfig();
            var dal = new RaldalinDal();
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // Each authority field whose value changed turns its sync switch off. Granting and
            // revoking both count as a change; for example, isSyncStorage going from "1" to "0" or
            // from "0" to "1" sets config.isSyncStorage false. Switches whose authority is
            // unchanged keep their state.
            if (loginShop.EcshopAuthorityText != config.Authority)
            {
                var oldAuthority = config.Authority.ParseFormJson<Authority>();
                config.Authority = loginShop.EcshopAuthorityText;
                if (oldAuthority.isSyncProduct != loginAuthority.isSyncProduct)
                {
                    config.isSyncProduct = 0;
                }
                if (oldAuthority.isSyncUpdateProduct != loginAuthority.isSyncUpdateProduct)
                {
                    config.isSyncUpdateProduct = false;
                }
                if (oldAuthority.isSyncDeleteProduct != loginAuthority.isSyncDeleteProduct)
                {
                    config.isSyncDeleteProduct = false;
                }
                if (oldAuthority.isSyncProductStatus != loginAuthority.isSyncProductStatus)
                {
                    config.isSyncProductStatus = false;
                }
                if (oldAuthority.isSyncStorage != loginAuthority.isSyncStorage)
                {
                    config.isSyncStorage = false;
                }
                if (oldAuthority.isSyncUpdateStorage != loginAuthority.isSyncUpdateStorage)
                {
                    config.isSyncUpdateStorage = false;
                }
                if (oldAuthority.isSyncDeleteStorage != loginAuthority.isSyncDeleteStorage)
                {
                    config.isSyncDeleteStorage = false;
                }
                if (oldAuthority.isSyncOrder != loginAuthority.isSyncOrder)
                {
                    config.isSyncOrder = false;
                }
                if (oldAuthority.isSyncOrderCallBack != loginAuthority.isSyncOrderCallBack)
                {
                    config.isSyncOrderCallBack = false;
                }
                if (oldAuthority.isSyncStock != loginAuthority.isSyncStock)
                {
                    config.isSyncStock = false;
                }
                if (oldAuthority.isSyncCustomer != loginAuthority.isSyncCustomer)
                {
                    config.isSyncCustomer = 0;
                }
                if (oldAuthority.isSyncUpdateCustomer != loginAuthority.isSyncUpdateCustomer)
                {
                    config.isSyncUpdateCustomer = false;
                }
                if (oldAuthority.isSyncDeleteCustomer != loginAuthority.isSyncDeleteCustomer)
                {
                    config.isSyncDeleteCustomer = false;
                }
                if (oldAuthority.isSyncSupplier != loginAuthority.isSyncSupplier)
                {
                    config.isSyncSupplier = false;
                }
                if (oldAuthority.isSyncDeleteSupplier != loginAuthority.isSyncDeleteSupplier)
                {
                    config.isSyncDeleteSupplier = false;
                }
                if (oldAuthority.isSyncUpdateSupplier != loginAuthority.isSyncUpdateSupplier)
                {
                    config.isSyncUpdateSupplier = false;
                }
                if (oldAuthority.isSyncEmployee != loginAuthority.isSyncEmployee)
                {
                    config.isSyncEmployee = false;
                }
                if (oldAuthority.isSyncUpdateEmployee != loginAuthority.isSyncUpdateEmployee)
                {
                    config.isSyncUpdateEmployee = false;
                }
                if (oldAuthority.isSyncDeleteEmployee != loginAuthority.isSyncDeleteEmployee)
                {
                    config.isSyncDeleteEmployee = false;
                }
                if (oldAuthority.isSyncWaveOrder != loginAuthority.isSyncWaveOrder)
                {
                    config.isSyncWaveOrder = false;
                }

                // A missing extCfg is created with its defaults, and none of the four extCfg
                // switches are compared in that case.
                if (config.extCfg == null)
                {
                    config.extCfg = new RaldalinConfigExtcfg();
                }
                else
                {
                    if (oldAuthority.isSyncPriceTrace != loginAuthority.isSyncPriceTrace)
                    {
                        config.extCfg.isSyncPriceTrace = 0;
                    }
                    if (oldAuthority.isSyncCancel != loginAuthority.isSyncCancel)
                    {
                        config.extCfg.isSyncCancel = 0;
                    }
                    if (oldAuthority.isSyncReturnedOrder != loginAuthority.isSyncReturnedOrder)
                    {
                        config.extCfg.isSyncReturnedOrder = false;
                    }
                    if (oldAuthority.isSyncReturnedOrderCallBack != loginAuthority.isSyncReturnedOrderCallBack)
                    {
                        config.extCfg.isSyncReturnedOrderCallBack = false;
                    }
                }
                // The new authority text and the reset switches are saved together. The operation
                // log below is written whatever UpdateConfig returns.
                dal.UpdateConfig(db, config);

                writeOptLog(db, config);
            }

            // The selectable customer fields come from the module XML, not from the database.
            var fieldList = RaldalinModuleXMLHelper.Instance().customFieldList;
            var res = new
        {
            isSyncProduct = config.isSyncProduct,
        isSyncUpdateProduct = config.isSyncUpdateProduct,
        isSyncDeleteProduct = config.isSyncDeleteProduct,
        isSyncProductStatus = config.isSyncProductStatus,
        isSyncCustomer = config.isSyncCustomer,
        isSyncUpdateCustomer = config.isSyncUpdateCustomer,
        isSyncDeleteCustomer = config.isSyncDeleteCustomer,
        isSyncStorage = config.isSyncStorage,
        isSyncUpdateStorage = config.isSyncUpdateStorage,
        isSyncDeleteStorage = config.isSyncDeleteStorage,
        isSyncStock = config.isSyncStock,
        isSyncSupplier = config.isSyncSupplier,
        isSyncUpdateSupplier = config.isSyncUpdateSupplier,
        isSyncDeleteSupplier = config.isSyncDeleteSupplier,
        isSyncEmployee = config.isSyncEmployee,
        isSyncUpdateEmployee = config.isSyncUpdateEmployee,
        isSyncDeleteEmployee = config.isSyncDeleteEmployee,

        erpType = ErpVersion.GetErpType(LoginUser.getLoginShopId.ToString()).ToString(),
        authorityInfos = loginAuthority,
        shopType = config.ecshopType,
        customFieldList = fieldList,
        extInfo = config.ExtInfo
            };
            write(res);
        }

        /// <summary>
        /// Records the automatic switch reset under module "config" with keyword
        /// "AuthorityChanged". The whole config is serialized as the request body. Web path and URL
        /// are empty and the IP is a fixed value, because no page request caused the entry.
        /// </summary>
        private void writeOptLog(IDataBase db, RaldalinConfig cfg)
        {
            var optLogDal = new RaldalinOperationLogDal();
            var optLog = new RaldalinOperationLog
            {
                shopId = cfg.shopID,
                keyword = "AuthorityChanged",
                module = "config",
                createTime = DateTime.Now,
                webPath = "",
                rawUrl = "",
                IP = "0.0.0.0",
                OperationInfo = "监测到权限变化，同步开关配置自动关闭",
                reqbody = cfg.GetJsonByObj()
            };
            optLogDal.AddLog(db, optLog);
        }
        /// <summary>
        /// 保存基础资料配置
        /// </summary>
        public void SaveBaseInfoSyncConfig()
        {
            // The whole setting arrives as one JSON value named "model". Invalid or missing JSON
            // is rejected before any change.
            var model = WebHelper.GetRequestParam("model").ParseFormJson<SetUpBaseInfoSyncSetting>();
            if (model == null)
            {
                throw new ApiException("参数不合法");
            }

            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var raldalinDal = new RaldalinDal();
            // The config is read directly through the DAL with the shop id, then cloned and
            // edited.
            var oldConfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());
            var config = (RaldalinConfig)oldConfig.Clone();
            config.shopID = shopId;

            // 商品关联展示
            if (model.isOpenMatchMutiGoods)
            {
                // 关闭商品自动同步
                model.isSyncProduct = 0;
                // When multi-goods matching is on, all automatic product sync switches are forced
                // off. Turning matching off deletes the shop's stored multi-product relations at
                // once, before the checks below can reject the request.
                model.isSyncUpdateProduct = false;
                model.isSyncDeleteProduct = false;
                model.isSyncProductStatus = false;
            }
            else
            {
                raldalinDal.DeleteMutiProductRelation(db, shopId);
            }
            config.isSyncProduct = model.isSyncProduct;

            // With multiple accounts open, product sync needs a bill split rule. The request fails
            // while the split type is NotSpilt and product sync is greater than 0.
            if (MultiHelper.IsOpenMultiByShopId(config.shopID) && config.isSyncProduct > 0 && config.MultiBillSplitType == EnumMultiBillSplitType.NotSpilt)
                throw new ApiException("请在【设置】->【账套拆分设置】设置多账套单据拆分规则");

            config.isSyncUpdateProduct = model.isSyncUpdateProduct;
            config.isSyncDeleteProduct = model.isSyncDeleteProduct;
            config.isSyncProductStatus = model.isSyncProductStatus;
            config.isSyncCustomer = model.isSyncCustomer;

            // Same multi-account rule as above, applied to customer sync.
            if (MultiHelper.IsOpenMultiByShopId(config.shopID) && config.isSyncCustomer > 0 && config.MultiBillSplitType == EnumMultiBillSplitType.NotSpilt)
                throw new ApiException("请在【设置】->【账套拆分设置】设置多账套单据拆分规则");

            config.isSyncUpdateCustomer = model.isSyncUpdateCustomer;
            config.isSyncDeleteCustomer = model.isSyncDeleteCustomer;
            config.isSyncStorage = model.isSyncStorage;
            config.isSyncUpdateStorage = model.isSyncUpdateStorage;
            config.isSyncDeleteStorage = model.isSyncDeleteStorage;
            config.isSyncStock = model.isSyncStock;
            config.isSyncSupplier = model.isSyncSupplier;
            config.isSyncUpdateSupplier = model.isSyncUpdateSupplier;
            config.isSyncDeleteSupplier = model.isSyncDeleteSupplier;
            config.isSyncEmployee = model.isSyncEmployee;
            config.isSyncUpdateEmployee = model.isSyncUpdateEmployee;
            config.isSyncDeleteEmployee = model.isSyncDeleteEmployee;

            // A null field list is treated as empty, which stores an empty
            // IgnoreCustomerRALDALINCustomerId value.
            if (model.customerField == null)
                model.customerField = new List<string>();

            // Keeps only the module XML fields whose Code was submitted and joins their codes with
            // commas. Submitting "a" and "b" when both exist gives "a,b"; none gives "".
            var customFields = RaldalinModuleXMLHelper.Instance().customFieldList.Where(i => model.customerField.Contains(i.Code))?.ToList();
            // The extension entries are built on the server from the model, so the page cannot add
            // identifications here. Boolean values pass through ToIntByBoolean or ToString before
            // storage.
            var pageExtendedConfigs = new List<ExtendedConfig>()
                {
                    new ExtendedConfig
                    {
                        Identification = EnumIdentification.IgnoreCustomerRALDALINCustomerId.ToString(),
                        Value= (customFields !=null && customFields.Any())? string.Join(",",customFields?.Select(i=>i.Code)):"" },
                    new ExtendedConfig
                    {
                        Identification = EnumIdentification.IsSyncGoodsWithOdd.ToString(),
                        Value= model.productNameFormat
                    },
                    new ExtendedConfig
                    {
                        Identification = EnumIdentification.StockSyncType.ToString(),
                        Value= model.StockSyncType
                    },
                     new ExtendedConfig
                    {
                        Identification = EnumIdentification.VirtualQtyIsDeductStock.ToString(),
                        Value= model.VirtualQtyIsDeductStock.ToString()
                    },
                      new ExtendedConfig
                    {
                        Identification = EnumIdentification.SyncCustomerType.ToString(),
                        Value= model.SyncCustomerType
                    },
                      new ExtendedConfig
            {
                Identification = EnumIdentification.IsOpenMatchMutiGoods.ToString(),
                        Value= model.isOpenMatchMutiGoods.ToIntByBoolean().ToString()
                    },
                      new ExtendedConfig
            {
                Identification = EnumIdentification.IsSyncCustomerOrderLastTime.ToString(),
                        Value= model.isSyncCustomerOrderLastTime.ToIntByBoolean().ToString()
                    },
                    new ExtendedConfig
            {
                Identification = EnumIdentification.IsSyncErpCostPriceWhileSyncStock.ToString(),
            Value= model.IsSyncErpCostPriceWhileSyncStock.ToString().ToLower()
                    },

                     new ExtendedConfig
                {
                    Identification = EnumIdentification.UpVolume.ToString(),
                    Value= model.UpVolume
                },
                       new ExtendedConfig
                {
                    Identification = EnumIdentification.UpWeight.ToString(),
                    Value= model.UpWeight
                },
                    new ExtendedConfig
                {
                    Identification = EnumIdentification.IsOpenModifyEcShopStoreType.ToString(),
                    Value= model.IsOpenModifyEcShopStoreType
                },
                      new ExtendedConfig
                {
                    Identification = EnumIdentification.IsMultipleBarCodes.ToString(),
                    Value= model.IsMultipleBarCodes
                },
                       new ExtendedConfig
                {
                    Identification = EnumIdentification.BaseInfoOwner.ToString(),
                    Value= model.BaseInfoOwner
                },
                   new ExtendedConfig
                {
                    Identification = EnumIdentification.StockSyncUnitType.ToString(),
                    Value= model.StockSyncUnitType
                },
                     new ExtendedConfig
                {
                    Identification = EnumIdentification.ProductOnlySyncSideUnit.ToString(),
                    Value= model.ProductOnlySyncSideUnit.ToString()
                },
                  new ExtendedConfig
                {
                    Identification = EnumIdentification.IsOpenDataPush.ToString(),
                    Value= model.IsOpenDataPush.ToString()
                }
            };

            // Any other ProductOnlySyncSideUnit value leaves the wave-order switch as it is.
            if (model.ProductOnlySyncSideUnit == 1)
            {
                // 侧单位商品同步拆单订单下载：侧单位商品同步拆单订单下载和【订单多次出库】功能互斥，开启商品侧单位，自动将订单多次出库功能弹窗关闭
                config.isSyncWaveOrder = false;
            }

            // The per-shop poll settings are written before the database save, so they change even
            // if UpdateConfig fails.
            SetPollTime(shopId, model);

            var erpType = WebConfigHelper.GetappSettings(shopId.ToString(), "erpType");
            //基础资料同步中的自定义扩展参数
            var curExtendedConfigs = ExtendedConfig.Get(erpType);
            List<RaldalinExtConfig> raldalinExtConfigs = null;
            if (pageExtendedConfigs != null && curExtendedConfigs != null)
            {
                // Empty submitted values are stored as "". Identifications not defined for this
                // ERP type are dropped by the join.
                raldalinExtConfigs = curExtendedConfigs.Join(pageExtendedConfigs,
                    curExtendedConfig => curExtendedConfig.Identification,
                    pageExtendedConfig => pageExtendedConfig.Identification,
                    (curExtendedConfig, pageExtendedConfig) => new RaldalinExtConfig()
                    {
                        KeyValue = (string.IsNullOrEmpty(pageExtendedConfig.Value)) ? "" : pageExtendedConfig.Value,
                        KeyWord = curExtendedConfig.Identification,
                        ShopId = config.shopID,
                        KeyDesc = curExtendedConfig.Descript
                    }).ToList();
            }

            var ret = raldalinDal.UpdateConfig(db, config);
            if (ret && raldalinExtConfigs != null)
            {
                raldalinDal.SaveExtConfig(db, raldalinExtConfigs);
            }
            // This method answers with the UpdateConfig result rather than 1.
            write(ret);
        }

        /// <summary>
        /// When data push is on (IsOpenDataPush greater than 0), "isSyncProduct" and
        /// "isSyncStorage" get one pair of values; otherwise they get the other pair. Both are
        /// per-shop app settings.
        /// </summary>
        private static void SetPollTime(int shopId, SetUpBaseInfoSyncSetting model)
        {
            if (model.IsOpenDataPush > 0)
            {
                WebConfigHelper.SetShopAppSetting(shopId, "isSyncProduct", "40");
                WebConfigHelper.SetShopAppSetting(shopId, "isSyncStorage", "30");
            }
            else
            {
                WebConfigHelper.SetShopAppSetting(shopId, "isSyncProduct", "5");
                WebConfigHelper.SetShopAppSetting(shopId, "isSyncStorage", "10");
            }
        }

        /// <summary>
        /// 切换客户类型
        /// </summary>
        public void SwitchCustomerType()
        {
            // Switching the customer type is destructive, so the user's login password is checked
            // first through CoreAPI.Login with the current user name. Any non-zero result code is
            // rejected.
            var passwd = WebHelper.GetRequestParam("password");
            if (string.IsNullOrWhiteSpace(passwd))
            {
                writeError(-1, "密码为空");
                return;
            }
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var qdal = new RaldalinDal();
            var config = qdal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            var sdk = new CoreAPI();
            if (sdk.Login(LoginUser.getInfo.UserName, passwd).code != 0)
            {
                writeError(-1, "登录密码不正确");
                return;
            }
            // Refuses while any customer sync switch is on, so the switch cannot run against
            // deleted customer data.
            if (config.isSyncDeleteCustomer || config.isSyncCustomer > 0 || config.isSyncUpdateCustomer)
            {
                writeError(-1, "请先关闭客户自动同步功能并点击保存，保存成功后再次尝试切换客户类型！");
                return;
            }
            // Blanks both CustomerType and CusParent, then deletes the shop's customer records,
            // customer sync records and price-trace records. The page starts over with no customer
            // type chosen.
            var raldalinExtConfigs = new List<RaldalinExtConfig>();
            raldalinExtConfigs.Add(new RaldalinExtConfig()
            {
                ShopId = LoginUser.getLoginShopId,
                KeyWord = EnumIdentification.CustomerType.ToString(),
                KeyValue = "",
                KeyDesc = (EnumIdentification.CustomerType).GetMemberDescription()
            });
            raldalinExtConfigs.Add(new RaldalinExtConfig()
            {
                ShopId = LoginUser.getLoginShopId,
                KeyWord = EnumIdentification.CusParent.ToString(),
                KeyValue = "",
                KeyDesc = (EnumIdentification.CusParent).GetMemberDescription()
            });
            qdal.SaveExtConfig(db, raldalinExtConfigs);
            qdal.DeleteRaldalinCustomer(db, LoginUser.getLoginShopId);
            qdal.DeleteRaldalinSyncCustomer(db, LoginUser.getLoginShopId);
            new RaldalinPriceTraceDal().DeleteRaldalinPriceTrace(db, LoginUser.getLoginShopId);
            write(true);
        }


        /// <summary>
        /// 检查账户密码
        /// </summary>
        public void CheckPassword()
        {
            // Only verifies the password with the same login call used by SwitchCustomerType.
            // Nothing is changed.
            var passwd = WebHelper.GetRequestParam("password");
            if (string.IsNullOrWhiteSpace(passwd))
            {
                writeError(-1, "密码为空");
                return;
            }
            var sdk = new CoreAPI();
            if (sdk.Login(LoginUser.getInfo.UserName, passwd).code != 0)
            {
                writeError(-1, "登录密码不正确");
                return;
            }
            write(true);
        }
        #endregion

        #region  基础参数设置-同步日志 
        /// <summary>
        /// 获取日志列表
        /// </summary>
        public void GetOptLogList()
        {

            var keyword = WebHelper.GetRequestParam("keyword");
            var selectType = WebHelper.GetRequestParam("selectType");
            // Paging falls back to page 1 with 50 rows. selectType filters on the log's module
            // column, so "config" includes the authority-change entries written by writeOptLog.
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            var logDal = new RaldalinOperationLogDal();
            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var query = new QueryPageParam()
            {
                shopId = LoginUser.getLoginShopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
                dicWhere = new Dictionary<string, string> { { "module", selectType } }
            };
            var logList = logDal.GetList(db, query);
            write(logList);

        }
        #endregion

        #region  接入中心-消息推送


        /// <summary>
        /// 保存消息推送配置
        /// </summary>
        public void SaveMsgPushConfig()
        {
            // A new PushMsgConfig is built entirely from the request, so no field of a stored push
            // configuration carries over.
            var shopId = LoginUser.getLoginShopId;
            var config = new PushMsgConfig();
            config.APIUrl = WebHelper.GetRequestParam("APIUrl");
            // A missing or unknown PushType falls back to WeWork.
            config.PushType = WebHelper.GetRequestParam("PushType").ToEnum<PushMsgType>(PushMsgType.WeWork);
            // A blank URL skips validation. A non-blank one must be an absolute URI, otherwise the
            // Uri constructor throws. Its host, lowercased, must match the fixed host for WeWork
            // or DingDing. Other push types accept any host.
            if (!string.IsNullOrEmpty(config.APIUrl.Trim()))
            {
                var url = new Uri(config.APIUrl);
                switch (config.PushType)
                {
                    case PushMsgType.WeWork:
                        if (url.Host.ToLower() != "qyapi.weixin.qq.com")
                        {
                            throw new ApiException("接口地址不是企业微信群接口地址！请重新录入");
                        }
                        break;
                    case PushMsgType.DingDing:
                        if (url.Host.ToLower() != "oapi.dingtalk.com")
                        {
                            throw new ApiException("接口地址不是钉钉群接口地址！请重新录入");
                        }
                        break;
                    default:
                        break;
                }
            }

            config.OrderAdd = WebHelper.GetRequestParam("OrderAdd").ToBool();
            config.OrderAddFail = WebHelper.GetRequestParam("OrderAddFail").ToBool();
            config.OrderDeliverFail = WebHelper.GetRequestParam("OrderDeliverFail").ToBool();

            config.ABillAdd = WebHelper.GetRequestParam("ABillAdd").ToBool();
            config.ABillAddFail = WebHelper.GetRequestParam("ABillAddFail").ToBool();
            config.ABillReceiptFail = WebHelper.GetRequestParam("ABillReceiptFail").ToBool();

            config.ProductFail = WebHelper.GetRequestParam("ProductFail").ToBool();
            config.CustomerFail = WebHelper.GetRequestParam("CustomerFail").ToBool();
            config.StockFail = WebHelper.GetRequestParam("StockFail").ToBool();
            config.BasePriceFail = WebHelper.GetRequestParam("BasePriceFail").ToBool();
            config.PrePriceFail = WebHelper.GetRequestParam("PrePriceFail").ToBool();

            config.UploadOutBillFail = WebHelper.GetRequestParam("UploadOutBillFail").ToBool();
            config.UploadInBillFail = WebHelper.GetRequestParam("UploadInBillFail").ToBool();
            config.CallBackBillFail = WebHelper.GetRequestParam("CallBackBillFail").ToBool();

            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The whole configuration is stored as JSON under the single PushMsgConfig
            // identification. It is saved only if that identification is defined for the shop's
            // ERP type.
            List<ExtendedConfig> pageExtendedConfigs = new List<ExtendedConfig>
            {
                new ExtendedConfig() {
                    Identification = EnumIdentification.PushMsgConfig.ToString(),
                    Value=config.GetJsonByObj()
                }
            };
            var erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");
            //同步配置中的自定义扩展参数
            var curExtendedConfigs = ExtendedConfig.Get(erpType);
            List<RaldalinExtConfig> raldalinExtConfigs = null;
            if (pageExtendedConfigs != null && curExtendedConfigs != null)
            {
                raldalinExtConfigs = curExtendedConfigs.Join(pageExtendedConfigs,
                    curExtendedConfig => curExtendedConfig.Identification,
                    pageExtendedConfig => pageExtendedConfig.Identification,
                    (curExtendedConfig, pageExtendedConfig) => new RaldalinExtConfig()
                    {
                        KeyValue = pageExtendedConfig.Value,
                        KeyWord = curExtendedConfig.Identification,
                        ShopId = shopId,
                        KeyDesc = curExtendedConfig.Descript
                    }
                    ).ToList();
            }
            var raldalinDal = new RaldalinDal();
            if (raldalinExtConfigs != null)
            {
                raldalinDal.SaveExtConfig(db, raldalinExtConfigs);
            }
            // With a URL set, the shop's cached notice entries are deleted, using empty values for
            // the other filters.
            if (!config.APIUrl.IsNullOrEmpty())
            {
                CacheSQLiteHelper.Instance.DeleteNoticeInfo(shopId, "", "", "", "");
            }
            write(1);
        }

        /// <summary>
        /// 获取消息推送配置
        /// </summary>
        public void GetPushMsgConfig()
        {
            var authority = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();
            var raldalinConfig = GetRaldalinConfig();
            // A missing or empty stored value returns a default PushMsgConfig instead of null.
            var configStr = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PushMsgConfig.ToString())?.KeyValue;
            var config = new PushMsgConfig();
            if (!string.IsNullOrEmpty(configStr))
            {
                config = configStr.ParseFormJson<PushMsgConfig>();
            }
            write(config);
        }
        #endregion
        #region API对接（自定义结构配置）

        /// <summary>
        /// 获取电商自定义单据 与 ERP单据的映射关系
        /// </summary>
        public void GetBillCustomFieldRelation()
        {
            // A missing or unknown fieldType means Master, which selects the header fields and
            // header relations. Detail selects the body ones.
            var fieldType = WebHelper.GetRequestParam("fieldType").ToEnum(APIOrderCustomFieldType.Master);
            var billType = WebHelper.GetRequestParam("billType");

            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var config = SyncFactory.GetConfig(shopId.ToString());
            var raldalin = GetRaldalinConfig();

            List<CustomFieldData> erpFields = null;
            List<BillCustomFieldRelation> relations = null;
            if (fieldType == APIOrderCustomFieldType.Detail)
            {
                erpFields = config.GetCustomFieldDataBody(db, billType);
                relations = raldalin.BillBodyCustomFieldRelation;
            }
            else
            {
                erpFields = config.GetCustomFieldDataHeader(db, billType);
                relations = raldalin.BillHeaderCustomFieldRelation;
            }
            // ERP fields without a TypeName take the requested billType, so relations saved with
            // that billType can match them.
            erpFields?.ForEach(c => { c.TypeName = c.TypeName.IsNullOrWhiteSpace() ? billType : c.TypeName; });
            List<BillCustomFieldRelation> res = new List<BillCustomFieldRelation>();
            // One row per ERP field. A relation matches on erpFieldCode and on a billType that is
            // either empty or equal to the field's TypeName. The first match supplies fieldCode
            // and fieldName; unmatched fields return them as null.
            foreach (var item in erpFields ?? new List<CustomFieldData>())
            {
                var use = relations?.Find(x => x.erpFieldCode == item.DataField && (string.IsNullOrEmpty(x.billType) || x.billType == item.TypeName));
                res.Add(new BillCustomFieldRelation()
                {
                    erpFieldCode = item.DataField,
                    erpFieldName = item.Label,
                    fieldCode = use?.fieldCode,
                    fieldName = use?.fieldName,
                    fieldType = fieldType.ToString().ToLower(),
                    billType = billType,
                });
            }
            write(res);
        }

        /// <summary>
        /// 获取电商自定义单据 与 ERP单据的映射关系(获取电商平台同单据其他ERP类型的自定义结构)
        /// </summary>
        public void GetBillCustomFieldRelationByAPI()
        {
            // Same result as GetBillCustomFieldRelation, except the loaded RaldalinConfig is also
            // passed to the provider when the ERP fields are fetched.
            var fieldType = WebHelper.GetRequestParam("fieldType").ToEnum(APIOrderCustomFieldType.Master);
            var billType = WebHelper.GetRequestParam("billType");

            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var config = SyncFactory.GetConfig(shopId.ToString());
            var raldalin = GetRaldalinConfig();

            List<CustomFieldData> erpFields = null;
            List<BillCustomFieldRelation> relations = null;
            if (fieldType == APIOrderCustomFieldType.Detail)
            {
                erpFields = config.GetCustomFieldDataBody(db, billType, raldalin);
                relations = raldalin.BillBodyCustomFieldRelation;
            }
            else
            {
                erpFields = config.GetCustomFieldDataHeader(db, billType, raldalin);
                relations = raldalin.BillHeaderCustomFieldRelation;
            }
            erpFields?.ForEach(c => { c.TypeName = c.TypeName.IsNullOrWhiteSpace() ? billType : c.TypeName; });
            List<BillCustomFieldRelation> res = new List<BillCustomFieldRelation>();
            foreach (var item in erpFields ?? new List<CustomFieldData>())
            {
                var use = relations?.Find(x => x.erpFieldCode == item.DataField && (string.IsNullOrEmpty(x.billType) || x.billType == item.TypeName));
                res.Add(new BillCustomFieldRelation()
                {
                    erpFieldCode = item.DataField,
                    erpFieldName = item.Label,
                    fieldCode = use?.fieldCode,
                    fieldName = use?.fieldName,
                    fieldType = fieldType.ToString().ToLower(),
                    billType = billType,
                });
            }
            write(res);
        }



        /// <summary>
        /// 获取电商自定义表结构中可以自定义的ERP单据类型
        /// </summary>
        public void GetBillCustomBillTypes()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            // The provider lists the ERP bill types whose custom structure can be mapped.
            var list = SyncFactory.GetConfig(shopId.ToString()).GetBillCustomBillTypes(db);

            write(list);
        }

        /// <summary>
        /// 获取电商平台自定义内容
        /// </summary>
        public void GetShopCustomField()
        {
            var fieldType = WebHelper.GetRequestParam("fieldType").ToEnum(APIOrderCustomFieldType.Master);

            // The platform API is called with the user's app secret, access token and shop id.
            // category is the integer value of fieldType, 0-based per the enum.
            var api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["category"] = ((int)fieldType).ToString();
            // A null response or result gives an empty list.
            var res = api.GetOrderCustomField(dic)?.result ?? new List<APIOrderCustomFieldResult>();
            write(res);
        }

        /// <summary>
        /// 设置 电商自定义单据 与 ERP单据的映射关系
        /// </summary>
        public void SetBillCustomField()
        {
            // The relation arrives as JSON. Its fieldType chooses between the header and body
            // relation lists and their storage keyword.
            var model = WebHelper.GetRequestParam("model").ParseFormJson<BillCustomFieldRelation>();

            var fieldType = model.fieldType.ToEnum(APIOrderCustomFieldType.Master);

            var configKeyWord = EnumIdentification.BillHeaderCustomFieldRelation;

            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var raldalinDal = new RaldalinDal();
            var raldalin = raldalinDal.GetRaldalinConfig(db, shopId.ToString());

            List<BillCustomFieldRelation> relations = null;
            if (fieldType == Model.APIResult.APIOrderCustomFieldType.Detail)
            {
                relations = raldalin.BillBodyCustomFieldRelation;
                configKeyWord = EnumIdentification.BillBodyCustomFieldRelation;
            }
            else
            {
                relations = raldalin.BillHeaderCustomFieldRelation;
            }

            //先删除
            if (relations == null)
            {
                relations = new List<BillCustomFieldRelation>();
            }
            // Removes at most one relation already using this ERP field, then at most one already
            // using this shop field, each within the same or a blank billType. Then each field
            // sits in at most one pair. For example, with {ERP A, field x} stored, saving {ERP B,
            // field x} removes the A pair and adds the B pair.
            var del = relations.Find(x => x.erpFieldCode == model.erpFieldCode && (string.IsNullOrWhiteSpace(x.billType) || x.billType == model.billType));
            if (del != null)
            {
                relations.Remove(del);
            }
            del = relations.Find(x => x.fieldCode == model.fieldCode && (string.IsNullOrWhiteSpace(x.billType) || x.billType == model.billType));
            if (del != null)
            {
                relations.Remove(del);
            }
            //单个id 只能做一个配置 删除重复配置，允许不配置
            if (!string.IsNullOrEmpty(model.fieldCode))
            {
                relations.Add(model);
            }

            // The whole relation list is serialized and saved as one extension entry under the
            // header or body keyword.
            var dbConfig = new RaldalinExtConfig()
            {
                ShopId = shopId,
                KeyWord = configKeyWord.ToString(),
                KeyValue = relations.GetJsonByObj(),
                KeyDesc = configKeyWord.GetMemberDescription()
            };
            raldalinDal.SaveExtConfig(db, dbConfig);
            write(1);
        }
        #endregion
        #region 基础参数设置-业务单据设置


        /// <summary>
        /// 获取自定义字段结构
        /// </summary>
        public void GetCustomField()
        {
            var billType = WebHelper.GetRequestParam("billType");
            var IsWMSCustomFields = WebHelper.GetRequestParam("IsWMSCustomFields").ToBool();
            var IsWMSCustomFields2 = WebHelper.GetRequestParam("IsWMSCustomFields2").ToBool();
            var IsSyncWaveOrder = WebHelper.GetRequestParam("IsSyncWaveOrder").ToBool();
            var IsQtyCustomFieldsWrite = WebHelper.GetRequestParam("IsQtyCustomFieldsWrite").ToBool();
            // OrderType falls back to 1 when missing. It selects the body field set for the WMS
            // options below.
            var OrderType = WebHelper.GetRequestParam("OrderType").ToInt32IfNull(1);


            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var config = SyncFactory.GetConfig(shopId.ToString());
            //单据头
            var customFieldList = config.GetCustomFieldData(db, billType);
            // Header custom fields for the bill type, with a "请选择" placeholder at index 0 so the
            // page can show no selection.
            if (customFieldList == null)
            {
                customFieldList = new List<CustomFieldData>();
            }
            customFieldList.Insert(0, new CustomFieldData() { DataField = "", Label = "请选择" });

            //回写自定义
            var bodyCustomFieldList = new List<CustomFieldData>();
            // WMS callbacks add the ERP remark and explain fields to the header list and load the
            // body fields. The second flag appends five fixed order fields.
            if (IsWMSCustomFields)
            {
                var raldalinDal = new RaldalinDal();
                var raldalin = raldalinDal.GetRaldalinConfig(db, shopId.ToString());

                var wmsCustomFieldList = config.GetErpRemarkAndExplain(db, billType, raldalin);
                if (wmsCustomFieldList != null && wmsCustomFieldList.Count > 0)
                {
                    customFieldList.AddRange(wmsCustomFieldList);
                }

                bodyCustomFieldList = config.GetCustomFieldData(db, OrderType, raldalin);
                if (IsWMSCustomFields2)
                {
                    customFieldList.Add(new CustomFieldData() { DataField = "BillDate", Label = "下单时间" });
                    customFieldList.Add(new CustomFieldData() { DataField = "PayTime", Label = "支付时间(仅商城订单)" });
                    customFieldList.Add(new CustomFieldData() { DataField = "PayStatus", Label = "支付状态(仅商城订单)" });
                    customFieldList.Add(new CustomFieldData() { DataField = "Preferential", Label = "优惠" });
                    customFieldList.Add(new CustomFieldData() { DataField = "PaymentMoney", Label = "收款金额" });
                }
            }

            //单据体数量回写自定义
            var bodyCustomFieldList2 = new List<CustomFieldData>();
            // Quantity callback fields are loaded only on request and get their own placeholder
            // row. Otherwise the list stays empty.
            if (IsQtyCustomFieldsWrite)
            {
                bodyCustomFieldList2 = config.GetQtyCustomFieldData(db, billType, OrderType);
                bodyCustomFieldList2.Insert(0, new CustomFieldData() { DataField = "", Label = "请选择" });
            }

            var res = new
            {
                customFieldList = customFieldList,
                qtyCustomFieldList = bodyCustomFieldList2,
                orderbodyCustomFieldList = bodyCustomFieldList
            };
            write(res);
        }

        /// <summary>
        /// 获取上传权限
        /// </summary>
        public void GetUpBillAuthority()
        {
            // The upload authority flags go through ToBool. The ERP type is sent so the page can
            // adapt.
            var authority = LoginUser.GetLoginAuthority;
            var value = new
            {
                InAuthority = authority.isUpInStock.ToBool(),
                OutAuthority = authority.isUpOutStock.ToBool(),
                ErpType = LoginUser.GetErpType().ToString()
            };
            write(value);
        }

        /// <summary>
        /// 获取单据上载页面单据类型
        /// </summary>
        public void GetUpBillConfig()
        {
            var orderType = WebHelper.GetRequestParam("OrderType");
            // The upload bill types defined for the requested OrderType drive the result. Saved
            // configs are matched to them by OrderCode, and saved configs of undefined types are
            // not returned.
            var upLoadOrderTypes = DefaultData.GetUpLoadOrderType(orderType);
            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var upOrderBillConfigs = new RaldalinDal().GetRaldalinUpOrderBillConfig(db, shopId, orderType.ToInt32IfNull(-1));
            var configs = new List<RaldalinUpOrderBillConfig>();
            var version = LoginUser.GetErpType(shopId.ToString());
            foreach (var item in upLoadOrderTypes)
            {
                var setConfig = upOrderBillConfigs?.Find(p => p.OrderCode == item.OrderCode);
                if (setConfig == null)
                {
                    // A type without a saved config gets a default row starting now, formatted to
                    // the minute. It has no ID yet, and OrderType falls back to 0 here while the
                    // query above used -1.
                    setConfig = new RaldalinUpOrderBillConfig { shopID = shopId, OrderType = orderType.ToInt32IfNull(0), OrderCode = item.OrderCode, OrderName = item.OrderName, BeginTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm") };
                }
                else
                {
                    setConfig.BeginTime = setConfig.BeginTime.ToDateTimeIfNull().ToString("yyyy-MM-dd HH:mm");
                }
                setConfig.Group = item.Group;
                List<object> orderStatusRadioGroup = new List<object>();
                // OrderStatus holds "value:name" pairs separated by commas. "1:草稿,3:审核" gives two
                // radio options. An empty definition falls back to the three fixed states.
                if (!item.OrderStatus.IsNullOrEmpty())
                {
                    var orderStatus = item.OrderStatus.Split(',');
                    foreach (var status in orderStatus)
                    {
                        var statusA = status.Split(':');
                        orderStatusRadioGroup.Add(new { value = statusA[0], name = statusA[1] });
                    }
                }
                else
                {
                    orderStatusRadioGroup.Add(new { value = "1", name = "草稿" });
                    orderStatusRadioGroup.Add(new { value = "3", name = "审核" });
                    orderStatusRadioGroup.Add(new { value = "2", name = "过账" });
                }
                setConfig.OrderStatusRadioGroup = orderStatusRadioGroup;
                setConfig.IsCpBackInStock = item.IsCpBackInStock;
                setConfig.IsBackBillType = item.IsBackBillType;

                // The callback bill type options depend on the ERP type; see GetBackBillType.
                setConfig.BackBillType = GetBackBillType(item.IsBackBillType, setConfig.OrderType, version);

                setConfig.IsCollectionMoney = item.IsCollectionMoney;
                setConfig.IsBackLogisticsNo = item.IsBackLogisticsNo;
                setConfig.IsWMSCustomFields = item.IsWMSCustomFields;
                setConfig.IsWMSCustomFields2 = item.IsWMSCustomFields2;
                setConfig.IsCustomFieldsWrite = item.IsCustomFieldsWrite;
                setConfig.ShowSyncWaveOrder = item.ShowSyncWaveOrder;
                setConfig.IsGoodsBatch = item.IsGoodsBatch;
                setConfig.IsQtyCustomFieldsWrite = item.IsQtyCustomFieldsWrite;
                setConfig.IsUploadQtySet = item.IsUploadQtySet;
                setConfig.ShowBtypeMatchWarehouse = item.ShowBtypeMatchWarehouse;

                // A saved Condition is parsed, enriched and re-serialized. The CpBackInStock
                // warehouse code is resolved to its full name in CpBackInStockName, and an empty
                // BackBillType takes the first option's Value. Properties of UpOrderSetup that are
                // not listed in the new object are left out of the returned Condition.
                if (!setConfig.Condition.IsNullOrWhiteSpace())
                {
                    string res = "";

                    var setConditionModel = setConfig.Condition.ParseFormJson<UpOrderSetup>();
                    if (setConditionModel != null && !setConditionModel.CpBackInStock.IsNullOrWhiteSpace() && !setConditionModel.CpBackInStock.IsNullOrEmpty())
                    {
                        var kTypeInfos = SyncFactory.GetConfig(shopId.ToString()).GetKtypeInfoByUserCode(db, new List<string>() { setConditionModel.CpBackInStock });
                        if (kTypeInfos != null && kTypeInfos.Count > 0)
                        {
                            res = kTypeInfos[0].KFullName;
                        }
                    }
                    if (item.IsBackBillType && setConditionModel.BackBillType.IsNullOrEmpty() && setConfig.BackBillType.Count > 0)
                    {
                        setConditionModel.BackBillType = setConfig.BackBillType[0].GetFiledValue("Value").ToString();
                    }
                    var newCondition = new
                    {
                        setConditionModel.CpBackInStock,
                        CpBackInStockName = res,
                        setConditionModel.BackIsDraft,
                        setConditionModel.UploadQtySet,
                        setConditionModel.PrdouctDiffIsNoDraft,
                        setConditionModel.BackBillType,
                        setConditionModel.CallBackMark,
                        setConditionModel.MoveMode,
                        setConditionModel.CollectionMoney,
                        setConditionModel.ContactsName,
                        setConditionModel.ContactsMobile,
                        setConditionModel.ContactsAdd,
                        setConditionModel.WMSCustomFields,
                        setConditionModel.IsSyncWaveOrder,
                        setConditionModel.WmsStatus,
                        setConditionModel.Picking,
                        setConditionModel.Reviewer,
                        setConditionModel.Driver,
                        setConditionModel.DeliverMan,
                        setConditionModel.InQtyCustomField,
                        setConditionModel.OutQtyCustomField,
                        setConditionModel.BillGoodsBatchType,
                        // 回写备注
                        setConditionModel.BillRemark,
                        // 回写单号
                        setConditionModel.BillCode,
                        // 客购通匹配合作方供应链
                        setConditionModel.IsBtypeMatchWarehouse
                    };
                    setConfig.Condition = newCondition.GetJsonByObj();
                }
                else
                {
                    // Without a saved Condition, a new one carries only BackBillType: the first
                    // option's Value, or "" when there are none.
                    string cpBackInStockName = "";
                    if (item.IsBackBillType && setConfig.BackBillType.Count > 0)
                    {
                        cpBackInStockName = setConfig.BackBillType[0].GetFiledValue("Value").ToString();
                    }
                    var newCondition = new
                    {
                        BackBillType = cpBackInStockName,
                    };
                    setConfig.Condition = newCondition.GetJsonByObj();
                }


                configs.Add(setConfig);
            }
            var res2 = new
            {
                OrderBillConfig = configs,
            };
            write(res2);
        }


        /// <summary>
        /// Returns no options unless the bill type supports callback type selection. Ywerp and
        /// Sttrp offer two purchase choices for OrderType 1 and one sale choice otherwise. A8
        /// offers two choices, the second labelled for inbound when OrderType is 1 and outbound
        /// otherwise. Other ERP types get none. Each Value is an enum member name.
        /// </summary>
        private List<object> GetBackBillType(bool IsBackBillType, int OrderType, EnumErpType erpType)
        {

            List<object> res = new List<object>();
            if (!IsBackBillType)
            {
                return res;
            }
            switch (erpType)
            {
                case EnumErpType.Ywerp:
                case EnumErpType.Sttrp:
                    if (OrderType == 1)
                    {
                        res.Add(new { Value = Model.UploadBuyBillTypeEnum.采购单.ToString(), name = "回写成采购单" });
                        res.Add(new { Value = Model.UploadBuyBillTypeEnum.估价入库单.ToString(), name = "回写成估价入库单" });
                    }
                    else
                    {
                        res.Add(new { Value = Model.UploadSaleBillTypeEnum.销售出库单.ToString(), name = "回写销售出库单" });
                    }
                    break;
                case EnumErpType.A8:
                    res.Add(new { Value = Model.UploadBackBillTypeEnum.销售通知单.ToString(), name = "回写成通知单" });
                    res.Add(new { Value = Model.UploadBackBillTypeEnum.出入库单.ToString(), name = "回写成" + (OrderType == 1 ? "入库单" : "出库单") });
                    break;
            }
            return res;
        }

        /// <summary>
        /// 保存单据上载页面单据类型
        /// </summary>
        public void SetUpBillConfing()
        {
            // The whole list of upload bill configs arrives as JSON. A null or empty list is
            // rejected.
            var model = WebHelper.GetRequestParam("model").ParseFormJson<List<RaldalinUpOrderBillConfig>>();
            if (model == null || model.Count == 0)
            {
                throw new ApiException("参数不合法");
            }
            var shopId = LoginUser.getLoginShopId;
            // Within the submitted list, each non-empty Group may have at most one type with
            // OrderUsing on. If A and B share a group and both are on, the error names A and B.
            var groupList = model.Where(p => !p.Group.IsNullOrEmpty()).Select(p => p.Group).Distinct().ToList();
            if (groupList != null && groupList.Count > 0)
            {
                List<RaldalinUpOrderBillConfig> list = null;
                foreach (var item in groupList)
                {
                    list = model.Where(p => p.Group == item && p.OrderUsing == true).ToList();
                    if (list != null && list.Count > 1)
                    {
                        throw new ApiException("您设置的 " + list[0].OrderName + " 与 " + list[1].OrderName + " 互斥！</br>只能上载一种单据类型。");
                    }
                }
            }

            // Each item is also checked against the saved configs, and any conflict throws.
            // Turning A off and B on in one request still fails, because A is saved as on, so the
            // user must save A off first.
            foreach (var raldalinUpOrderBillConfig in model)
            {
                GeIsSetUpOrderConfig(shopId, raldalinUpOrderBillConfig);
            }
            var db = DataBaseHelper.GetDB(shopId.ToString());
            // An empty result writes an error with code 200, followed by the result itself.
            var msg = new RaldalinDal().SetRaldalinUpOrderBillConfig(db, shopId, model);
            if (msg == null || msg.Count == 0)
            {
                writeError(200, "设置失败");
            }
            write(msg);
        }


        /// <summary>
        /// 设置前验证
        /// </summary>
        public void CheckUpBillConfing()
        {
            // Validates one item the same way as a save, without writing. The answer is true
            // unless GeIsSetUpOrderConfig throws.
            var model = WebHelper.GetRequestParam("model").ParseFormJson<RaldalinUpOrderBillConfig>();
            if (model == null)
            {
                throw new ApiException("参数不合法");
            }
            var shopId = LoginUser.getLoginShopId;
            var msg = GeIsSetUpOrderConfig(shopId, model);
            write(msg);
        }



        /// <summary>
        /// 获取单据上载相关参数
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public bool GeIsSetUpOrderConfig(int shopId, RaldalinUpOrderBillConfig model)
        {
            // Signals every failure by throwing ApiException, so a normal return is always true.
            // The OrderType must have upload bill types defined.
            var OrderTypeList = DefaultData.GetUpLoadOrderType(model.OrderType.ToString());
            if (OrderTypeList == null || OrderTypeList.Count == 0)
            {
                throw new ApiException("该版本ERP没有配置单据类型信息。");
            }

            // Only enabling a type is checked. The OrderCode and OrderName pair must be defined,
            // and no saved type of the same non-empty Group and OrderType may already be on.
            if (model.OrderUsing)
            {
                if ((OrderTypeList.Where(p => p.OrderCode == model.OrderCode && p.OrderName == model.OrderName).Any()) == false)
                {
                    throw new ApiException("您设置的" + model.OrderName + "不允许操作。");
                }
                var OtherType = OrderTypeList.Where(p => p.Group == model.Group && !p.Group.IsNullOrEmpty() && p.OrderType == model.OrderType.ToString() && p.OrderCode != model.OrderCode).ToList();
                if (OtherType != null && OtherType != null && OtherType.Count() > 0)
                {
                    var dbConfig = DataBaseHelper.GetDB(shopId.ToString());
                    var dal = new RaldalinDal();
                    var strList = OtherType.Select(p => p.OrderCode).ToArray();

                    var data = dal.GetRaldalinUpOrderBillConfigByOrderCode(dbConfig, shopId, strList, model.OrderType);
                    if (data != null && data.Count > 0)
                    {
                        if (data.FirstOrDefault(p => p.OrderUsing == true) != null)
                        {
                            throw new ApiException("您设置的" + model.OrderName + "与 " + data.Select(p => p.OrderName).ToArray().ToJoinSqlString() + " 互斥！</br>请先关闭" + data.Select(p => p.OrderName).ToArray().ToJoinSqlString() + "保存后，再重新设置。");
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 获取单据上载配置信息
        /// </summary>
        public void GetUploadConfigInfo()
        {
            // Builds the upload page header data: ERP type, version name, ExtInfo, warehouse
            // count, login URL and two display flags.
            var erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");
            var versionName = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "Version");
            var raldalinConfig = GetRaldalinConfig();
            var upKtype = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.UpKtype.ToString());
            var upKtypeValue = upKtype != null ? upKtype.KeyValue : "";
            var upKtypeCount = 0;
            // UpKtype holds comma-separated warehouses, so "a,b,c" counts 3. A blank or missing
            // value counts 0.
            if (!upKtypeValue.IsNullOrWhiteSpace())
            {
                upKtypeCount = upKtypeValue.Split(',').Length;
            }
            var version = LoginUser.GetErpType(LoginUser.getLoginShopId.ToString());
            var yyLoginUrl = "";
            // Same version rule as GetBillConfigInfo: the number after "JalveVan.V" must be at
            // least 170, so "JalveVan.V170" builds the URL.
            if (version == EnumErpType.JalveVan && versionName.Replace("JalveVan.V", "").ToInt32IfNullOrEmpty(0) >= 170)
            {
                var tcloudConfig = RaldalinConfigHelper.GetTCloudConfig();
                yyLoginUrl = tcloudConfig.AppOpenUrl + "?appKey=" + tcloudConfig.AppKey;
            }
            var isV3 = false;
            if (version == EnumErpType.V3)
            {
                isV3 = true;
            }
            var isSetDateShow = GetIsSetDateShow(version);
            var res = new
            {
                erpType,
                versionName,
                extConfigInfos = raldalinConfig.ExtInfo,
                upKtypeCount,
                url = yyLoginUrl,
                isV3,
                isSetDateShow
            };
            write(res);
        }

        /// <summary>
        /// True only for the seven listed ERP types. Every other type hides the date setting.
        /// </summary>
        private bool GetIsSetDateShow(EnumErpType enumErpType)
        {
            var isSetDateShow = false;
            switch (enumErpType)
            {
                case EnumErpType.V3:
                case EnumErpType.V1:
                case EnumErpType.CM:
                case EnumErpType.GM:
                case EnumErpType.V3Plus:
                case EnumErpType.V1Plus:
                case EnumErpType.CMPlus:
                    isSetDateShow = true;
                    break;
            }
            return isSetDateShow;
        }

        /// <summary>
        /// 保存单据上载配置信息
        /// </summary>
        public void SaveUploadConfig()
        {
            // Unlike the other save methods, submitted entries are not joined against the ERP
            // definitions. Each identification is stored as sent, without KeyDesc. A null list
            // saves an empty list.
            var pageExtendedConfigs = WebHelper.GetRequestParam("extendedConfig").ParseFormJson<List<ExtendedConfig>>();
            var raldalinExtConfigs = new List<RaldalinExtConfig>();
            var shopid = LoginUser.getLoginShopId;
            if (pageExtendedConfigs != null)
            {
                pageExtendedConfigs.ForEach(p =>
                {
                    var raldalinExtConfig = new RaldalinExtConfig();
                    raldalinExtConfig.ShopId = shopid;
                    raldalinExtConfig.KeyWord = p.Identification;
                    raldalinExtConfig.KeyValue = p.Value;
                    raldalinExtConfigs.Add(raldalinExtConfig);
                });
            }
            var db = DataBaseHelper.GetDB(shopid.ToString());
            new RaldalinDal().SaveExtConfig(db, raldalinExtConfigs);
            write(1);
        }

        /// <summary>
        /// 基础参数-单据上载-保存高级设置(只保存高级设置 不保存基础信息 基础信息是切换的时候自动保存的)
        /// </summary>
        public void SetUpSeniorConfing()
        {
            // Only the advanced part of one saved row is replaced, selected by its ID. A missing
            // or non-positive ID is rejected.
            var id = WebHelper.GetRequestParam("ID").ToInt32IfNull(0);
            if (id <= 0)
            {
                throw new ApiException("参数出错");
            }
            var setUpOrderConfigModel = WebHelper.GetRequestParam("seniorConfig").ParseFormJson<UpOrderSetup>();
            if (setUpOrderConfigModel == null)
            {
                throw new ApiException("参数不合法");
            }

            var shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var dal = new RaldalinDal();

            var erpType = LoginUser.GetErpType(shopId.ToString());
            // For A8, an upload status other than 1 cannot call back as 销售通知单. A missing
            // OrderStatus counts as 0, so the rule also applies when it is not sent.
            if (erpType == EnumErpType.A8 && WebHelper.GetRequestParam("OrderStatus").ToInt32IfNull(0) != 1)
            {
                if (!setUpOrderConfigModel.BackBillType.IsNullOrEmpty())
                {
                    if (setUpOrderConfigModel.BackBillType == Model.UploadBackBillTypeEnum.销售通知单.ToString())
                    {
                        writeError(200, "单据上载状态非草稿，回写不能设置成通知单");
                        return;
                    }
                }
            }

            // A false result writes an error with code 200 followed by false.
            var msg = dal.SetUpSeniorConfing(db, shopId, id, setUpOrderConfigModel);
            if (!msg)
            {
                writeError(200, "设置失败");
            }
            write(msg);
        }
        #endregion

        /// <summary>
        /// 获取WMS基础参数配置
        /// </summary>
        public void GetWMSConfigInfo()
        {
            // Fixed choices for the batch selection rule. Each Key is the BillGoodsBatchTypeEnum
            // member name, and Descript explains the rule.
            var data = new
            {
                BillGoodsBatchType = new
                {
                    options = new List<DropDownBoxData>()
                    {
                        new DropDownBoxData(){ Key= Model.BillGoodsBatchTypeEnum.严格匹配回传批次.ToString(),Value="严格匹配回传批次",Descript="严格匹配回传批次"},
                        new DropDownBoxData(){ Key= Model.BillGoodsBatchTypeEnum.最早入库的批次.ToString(),Value="最早入库的批次",Descript="自动读取最早入库的批次信息"},
                        new DropDownBoxData(){ Key= Model.BillGoodsBatchTypeEnum.库存数量最多的批次.ToString(),Value="库存数量最多的批次",Descript="自动读取库存数量最多的批次信息"},
                        new DropDownBoxData(){ Key= Model.BillGoodsBatchTypeEnum.效期最近的批次.ToString(),Value="效期最近的批次",Descript="自动读取效期最近的批次信息"},
                        new DropDownBoxData(){ Key= Model.BillGoodsBatchTypeEnum.生产日期最早的批次.ToString(),Value="生产日期最早的批次",Descript="自动读取生产日期最早的批次信息"},
                    }
                }
            };
            write(data);
        }

        /// <summary>
        /// 获取OwnerSid拉取分支机构
        /// </summary>
        public void GetRaldalinOwnerRelations()
        {
            // Only A8 shops get an answer. Other ERP types, and shops without branches, return
            // without writing any response.
            if (!LoginUser.IsA8())
                return;

            var db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var stypes = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetStypeInfoListByParID(db, "");
            if (stypes == null || stypes.Count == 0)
                return;

            var mutiStoreSet = GetRaldalinConfig().ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinOwnerRelation.ToString());

            // The saved mapping is JSON under RaldalinOwnerRelation. A missing value or unparsable
            // JSON becomes an empty list.
            var ownerRelations = (mutiStoreSet?.KeyValue == null ? null : mutiStoreSet.KeyValue.ParseFormJson<List<RaldalinOwnerRelations>>()) ?? new List<RaldalinOwnerRelations>();

            List<RaldalinOwnerRelations> resRaldalinOwnerRelations = new List<RaldalinOwnerRelations>();
            RaldalinOwnerRelations temRaldalinOwnerRelation = null;
            // One row per current ERP branch, matched to the saved mapping by full name. Saved
            // names for branches no longer in the ERP are dropped, and new branches come back
            // without EcOwnerName.
            foreach (var stype in stypes)
            {
                temRaldalinOwnerRelation = new RaldalinOwnerRelations();

                temRaldalinOwnerRelation.ErpOwnerName = stype.SFullName;

                var temObj = ownerRelations.Find(p => { return p.ErpOwnerName == stype.SFullName; });

                if (temObj != null && !temObj.EcOwnerName.IsNullOrEmpty())
                {
                    temRaldalinOwnerRelation.EcOwnerName = temObj.EcOwnerName;
                }

                resRaldalinOwnerRelations.Add(temRaldalinOwnerRelation);
            }

            write(resRaldalinOwnerRelations);
        }
        public void SaveRaldalinOwnerRelations()
        {
            // The whole mapping list is saved as one JSON extension entry. An empty or missing
            // list is rejected with code 200.
            var data = WebHelper.GetRequestParam("data").ParseFormJson<List<RaldalinOwnerRelations>>();
            if (data == null || data.Count == 0)
            {
                writeError(200, "请传入分支机构对应关系");
                return;
            }

            List<RaldalinExtConfig> raldalinExtConfigs = new List<RaldalinExtConfig>();

            var raldalinExtConfig = new RaldalinExtConfig();
            raldalinExtConfig.ShopId = LoginUser.getLoginShopId;
            raldalinExtConfig.KeyWord = EnumIdentification.RaldalinOwnerRelation.ToString();
            raldalinExtConfig.KeyValue = data.GetJsonByObj();

            raldalinExtConfigs.Add(raldalinExtConfig);

            var db = DataBaseHelper.GetDB(raldalinExtConfig.ShopId.ToString());
            new RaldalinDal().SaveExtConfig(db, raldalinExtConfigs);
            write(1);
        }
    }
}
