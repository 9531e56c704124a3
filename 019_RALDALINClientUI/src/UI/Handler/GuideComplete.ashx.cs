/*
 * Reads and saves the setup guide for the logged-in shop. GetGuideList combines the current
 * config, the shop's authority JSON and the ERP price lists into a GuideViewModel, and fills a
 * section only when its authority or price flag allows it. Each section is a selected value
 * together with its option list. SaveConfigGuide takes that model back as JSON from the "model"
 * request parameter and copies it onto a clone of the current config. It then validates prices and
 * order type, saves the config and the order-type extended setting, and resets the base price time
 * when a price id changed.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.Model;
using RALDALIN.Client.UI.Models.Guide;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.ExtCfg;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase;
namespace RALDALIN.Client.UI.UI.Handler
{
    /// <summary>
    /// GuideComplete 的摘要说明
    /// </summary>
    public class GuideComplete : BaseHandler
    {
        public override void handler(HttpContext context)
        {
            throw new ApiException("不支持的接口类型");
        }

        public void GetGuideList()
        {
            // The authority flags are stored as JSON text on the shop; each section below is built
            // only when its flag is exactly the string "1".
            Model.APIResult.Authority Auth = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Model.APIResult.Authority>();
            var sysConfig = GetRaldalinConfig();
            // ERP-specific config object, used further down to turn stored rec values into Btype,
            // Etype, Ktype, Stype and Dtype records.
            var config = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            IDataBase DB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            GuideViewModel model = new GuideViewModel();
            // Enum names mapped to descriptions; this one dictionary supplies the options for both
            // product and customer sync.
            var dictionary = EnumHelper.GetNamesAndDes<EnumGuideSyncSetting>();
            if (Auth.isSyncProduct == "1")
            {
                // Keys are the numeric enum values as strings so they can match
                // sysConfig.isSyncProduct.ToString(); for example, a stored 2 selects the option
                // whose enum value is 2.
                List<KeyAndValue> keyAndValues = (dictionary.Select(i => new KeyAndValue()
                {
                    Key = i.Key.GetMemberValue<EnumGuideSyncSetting, int>().ToString(),
                    Value = i.Value
                })).ToList();
                SelectSetting sel = new SelectSetting()
                {
                    Value = sysConfig.isSyncProduct.ToString(),
                    List = keyAndValues
                };
                model.ProductSyncSetting = sel;
            }
            //价格
            bool isPrice = this.getIsPrice();
            bool isMktPrice = this.getIsMktPrice();
            bool isCostPrice = this.getIsCostPrice();
            IProduct syncProduct = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());

            // Sale and market price share the list from GetPriceItemResult, while cost price uses
            // its own list from GetCostPriceItemResult.
            var prices = syncProduct.GetPriceItemResult(DB, LoginUser.getLoginShopId);
            var costPrices = syncProduct.GetCostPriceItemResult(DB, LoginUser.getLoginShopId);
            List<KeyAndValue> salMktValtues = prices.Select(i => new KeyAndValue()
            {
                Key = i.PriceId.ToString(),
                Value = i.priceName
            }).ToList();
            List<KeyAndValue> costValtues = costPrices.Select(i => new KeyAndValue()
            {
                Key = i.PriceId.ToString(),
                Value = i.priceName
            }).ToList();

            // Stays null, leaving model.PriceSyncSetting null, when none of the three price kinds
            // is enabled; the first enabled kind creates it.
            PriceSyncSetting priceSync =null;
            if (isPrice)
            {
                // A stored sale price id that is not in the ERP list is reset to 0 before display.
                // Example: PriceType 5 with options "1" and "2" is shown as 0.
                if (salMktValtues.Find(i => i.Key == sysConfig.PriceType.ToString()) == null)
                {
                    sysConfig.PriceType = 0;//所选的销售价格不存在则将销
                }
                SelectSetting sel = new SelectSetting()
                {
                    Value = sysConfig.PriceType.ToString(),
                    List = salMktValtues
                };
                if (priceSync == null)
                {
                    priceSync = new PriceSyncSetting();
                }
                priceSync.SalePriceSetting = sel;
            }
            if (isMktPrice)
            {
                // The market price is checked against the same sale/market list as the sale price.
                if (salMktValtues.Find(i => i.Key == sysConfig.MktPriceType.ToString()) == null)
                {
                    sysConfig.MktPriceType = 0;//所选的市场价格不存在则将销
                }
                SelectSetting sel = new SelectSetting()
                {
                    Value = sysConfig.MktPriceType.ToString(),
                    List = salMktValtues
                };
                if (priceSync == null)
                {
                    priceSync = new PriceSyncSetting();
                }
                priceSync.MktPriceSetting = sel;
            }
            if (isCostPrice)
            {
                // The cost price is checked only against the cost price list.
                if (costValtues.Find(i => i.Key == sysConfig.CostPriceType.ToString()) == null)
                {
                    sysConfig.CostPriceType = 0;//所选的成本价格不存在则将销
                }
                SelectSetting sel = new SelectSetting()
                {
                    Value = sysConfig.CostPriceType.ToString(),
                    List = costValtues
                };
                if (priceSync == null)
                {
                    priceSync = new PriceSyncSetting();
                }
                priceSync.CostPriceSetting = sel;
            }
            model.PriceSyncSetting = priceSync;
            if (Auth.isSyncStorage == "1")
            {
                StorageStockSyncSetting syncSetting = new StorageStockSyncSetting();
                // Storage and stock sync are plain booleans, offered as two fixed options, "0" and
                // "1".
                List<KeyAndValue> uniValtues = new List<KeyAndValue>()
                {
                    new KeyAndValue()
                    {
                        Key = "0",
                        Value = "不同步"
                    },
                    new KeyAndValue()
                    {
                        Key = "1",
                        Value = "同步"
                    }
                };

                SelectSetting sel = new SelectSetting()
                {
                    Value = sysConfig.isSyncStorage ? "1" : "0",
                    List = uniValtues
                };
                //库存同步
                SelectSetting selStock = new SelectSetting()
                {
                    Value = sysConfig.isSyncStock ? "1" : "0",
                    List = uniValtues
                };
                syncSetting.StorageSyncSetting = sel;
                syncSetting.StockSyncSetting = selStock;
                model.StorageStockSyncSetting = syncSetting;
            }
            if (Auth.isSyncCustomer == "1")
            {
                List<KeyAndValue> keyAndValues = dictionary.Select(i => new KeyAndValue()
                {
                    Key = i.Key.GetMemberValue<EnumGuideSyncSetting, int>().ToString(),
                    Value = i.Value
                }).ToList();
                // The customer section reuses the enum option list and also carries
                // SyncCustomerType.
                CustomerSyncSetting sel = new CustomerSyncSetting()
                {
                    Value = sysConfig.isSyncCustomer.ToString(),
                    List = keyAndValues,
                    SyncCustomerType = sysConfig.SyncCustomerType.ToString()
                };
                model.CustomerSyncSetting = sel;
            }
            // Unlike the sections above, order settings are always returned; each type starts as
            // null and is filled only when its stored rec is non-empty.
            OrderSyncSetting orderSet = new OrderSyncSetting();
            orderSet.OrderTypeSetting = null;
            orderSet.Stype = null;
            orderSet.Btype = null;
            orderSet.Etype = null;
            orderSet.Ktype = null;
            orderSet.Dtype = null;

            // If no DownLoadOrderType entry exists, the selected Value below is null and the page
            // shows no selection.
            var raldalinConfigExt = RaldalinExtConfigList.Find(i => i.KeyWord.Equals(EnumIdentification.DownLoadOrderType.ToString()));

            List<KeyAndValue> keyAndValue = RaldalinModuleXMLHelper.Instance().GetKayAndValueList(EnumIdentification.DownLoadOrderType.ToString());

            SelectSetting orderType = new SelectSetting()
            {
                Value = raldalinConfigExt?.KeyValue,
                List = keyAndValue
            };

            orderSet.OrderTypeSetting = orderType;


            if (!string.IsNullOrEmpty(sysConfig.Brec))
            {
                orderSet.Btype = config.GetBtypeInfoByBrec(DB, sysConfig.Brec);
            }
            if (!string.IsNullOrEmpty(sysConfig.Erec))
            {
                orderSet.Etype = config.GetEmployeeInfoByErec(DB, sysConfig.Erec);
            }
            if (!string.IsNullOrEmpty(sysConfig.Krec))
            {
                orderSet.Ktype = config.GetKtypeInfoByKrec(DB, sysConfig.Krec);
            }
            if (!string.IsNullOrEmpty(sysConfig.Srec))
            {
                // Stype is resolved only for A8, V1, V3 or QP logins; other logins get null even
                // when Srec is set.
                if (LoginUser.IsA8() || LoginUser.IsV1() || LoginUser.IsV3() || LoginUser.IsQP())
                {
                    orderSet.Stype = config.GetStypeInfoBySrec(DB, sysConfig.Srec);
                }
            }
            if (!string.IsNullOrEmpty(sysConfig.Drec))
            {
                orderSet.Dtype = config.GetDtypeInfoByDrec(DB, sysConfig.Drec);
            }

            model.OrderInfoSetting = orderSet;
            write(model, true);
        }
        public void SaveConfigGuide()
        {
            string modelJson = WebHelper.GetRequestParam("model");
            GuideViewModel model = modelJson.ParseFormJson<GuideViewModel>();
            if (model == null)
            {
                throw new ApiException("参数不合法");
            }
            IDataBase DB = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var curConfig = GetRaldalinConfig();
            // Edits go to a clone so curConfig keeps the old values for the price-change and
            // order-type comparisons below.
            var toConfig = (RaldalinConfig)curConfig.Clone();
            toConfig.shopID = LoginUser.getLoginShopId;
            // A posted null type clears the stored rec, because ?. yields null.
            toConfig.Erec = model.OrderInfoSetting.Etype?.Erec.ToString();
            toConfig.Brec = model.OrderInfoSetting.Btype?.Brec.ToString();
            toConfig.Krec = model.OrderInfoSetting.Ktype?.Krec.ToString();
            toConfig.Drec = model.OrderInfoSetting.Dtype?.Drec.ToString();
            // V1 and V3 ignore the posted Stype. Srec comes from the ERP record with ID "00001",
            // and falls back to "2" when that record is missing or its Srec is not positive.
            if (LoginUser.IsV3() || LoginUser.IsV1())
            {
                var stype = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetStypeInfoBySTypeID(DB, "00001");
                toConfig.Srec = stype != null && stype.Srec > 0 ? stype.Srec.ToString() : "2";
            }
            else
            {
                // Other ERP types keep the cloned Srec unless the posted Stype has a positive
                // Srec.
                StypeInfo stype = model.OrderInfoSetting.Stype;
                if (stype != null && stype.Srec > 0)
                {
                    toConfig.Srec = stype.Srec.ToString();
                }
            }

            // "true" or "1" maps to 1 and "2" maps to 2. Anything else, including an absent
            // section, maps to 0, so leaving out the product section turns product sync off.
            switch (model.ProductSyncSetting?.Value.ToLower())
            {
                case "true":
                case "1":
                    toConfig.isSyncProduct = 1;
                    break;
                case "2":
                    toConfig.isSyncProduct = 2;
                    break;
                default:
                    toConfig.isSyncProduct = 0;
                    break;
            }
            // Same mapping as product sync: an absent customer section sets isSyncCustomer to 0.
            switch (model.CustomerSyncSetting?.Value.ToLower())
            {
                case "true":
                case "1":
                    toConfig.isSyncCustomer = 1;
                    break;
                case "2":
                    toConfig.isSyncCustomer = 2;
                    break;
                default:
                    toConfig.isSyncCustomer = 0;
                    break;
            }
            //仓库库存设置
            if (model.StorageStockSyncSetting?.StorageSyncSetting != null)
            {
                // Storage and stock flags change only when their section is posted; otherwise the
                // cloned value is kept.
                toConfig.isSyncStorage = model.StorageStockSyncSetting.StorageSyncSetting.Value.ToBool();
            }
            //库存设置
            if (model.StorageStockSyncSetting?.StockSyncSetting != null)
            {
                toConfig.isSyncStock = model.StorageStockSyncSetting.StockSyncSetting.Value.ToBool();
            }
            //先设置销售价格
            if (model.PriceSyncSetting?.SalePriceSetting != null)
            {
                // The sale price must be non-blank and must be one of the keys in the option list
                // posted with it.
                string set = model.PriceSyncSetting.SalePriceSetting.Value;
                if (string.IsNullOrWhiteSpace(set))
                {
                    throw new ApiException("销售价不能为空");
                }
                var list = model.PriceSyncSetting.SalePriceSetting.List.Select(i => i.Key);
                if (!list.Contains(set))
                {
                    throw new ApiException("请重新选择销售价");
                }
                // Each validated price id is stored as an int; the comparison below uses these
                // ints.
                toConfig.PriceType = set.ToInt();
            }
            //设置市场价
            if (model.PriceSyncSetting?.MktPriceSetting != null)
            {
                string mkt = model.PriceSyncSetting.MktPriceSetting.Value;
                if (string.IsNullOrWhiteSpace(mkt))
                {
                    throw new ApiException("市场价不能为空");
                }
                var list = model.PriceSyncSetting.MktPriceSetting.List.Select(i => i.Key);
                if (!list.Contains(mkt))
                {
                    throw new ApiException("请重新选择市场价");
                }
                toConfig.MktPriceType = mkt.ToInt();
            }
            //设置成本价
            if (model.PriceSyncSetting?.CostPriceSetting != null)
            {
                string cost = model.PriceSyncSetting.CostPriceSetting.Value;
                if (string.IsNullOrWhiteSpace(cost))
                {
                    throw new ApiException("成本价不能为空");
                }
                var list = model.PriceSyncSetting.CostPriceSetting.List.Select(i => i.Key);
                if (!list.Contains(cost))
                {
                    throw new ApiException("请重新选择成本价");
                }
                toConfig.CostPriceType = cost.ToInt();
            }
            /***价格是否被修改返回值***/
            bool isPriceSyncChange = curConfig.MktPriceType != toConfig.MktPriceType ||
                curConfig.CostPriceType != toConfig.CostPriceType ||
                curConfig.PriceType != toConfig.PriceType;
            /*** E ***/
            RaldalinDal raldalinDal = new RaldalinDal();
            // The ERP type is read from app settings keyed by shop ID, not from the login. It
            // chooses the catalogue that the order type is matched against.
            string erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");

            //订单类型不能为空 
            if (model.OrderInfoSetting.OrderTypeSetting == null || string.IsNullOrWhiteSpace(model.OrderInfoSetting.OrderTypeSetting.Value))
            {
                // Order type is required, while every other section is optional.
                throw new ApiException("请选择同步订单类型");
            }
            // Only this one extended setting is saved. The posted order type passes through
            // GetMemberName<DownLoadOrderTypeEnum> before it becomes the KeyValue that is compared
            // and stored.
            List<ExtendedConfig> reqConfigList = new List<ExtendedConfig>()
            {
                new ExtendedConfig()
                {
                    Identification = EnumIdentification.DownLoadOrderType.ToString(),//订单类型
                    Value = model.OrderInfoSetting.OrderTypeSetting.Value.GetMemberName<DownLoadOrderTypeEnum>()
                }
            };

            //查询原值
            var erpTypeConfigList = ExtendedConfig.Get(erpType);
            List<RaldalinExtConfig> raldalinExtConfigList = null;
            if (reqConfigList != null && erpTypeConfigList != null)
            {
                // The inner join on Identification keeps only settings that the ERP catalogue
                // lists. If DownLoadOrderType is missing there, the list is empty and the change
                // check below finds nothing.
                raldalinExtConfigList = erpTypeConfigList
                    .Join(reqConfigList, curExtendedConfig => curExtendedConfig.Identification,
                        pageExtendedConfig => pageExtendedConfig.Identification, (curExtendedConfig, pageExtendedConfig) =>
                            new RaldalinExtConfig()
                            {
                                KeyValue = pageExtendedConfig.Value,
                                KeyWord = curExtendedConfig.Identification,
                                ShopId = toConfig.shopID,
                                KeyDesc = curExtendedConfig.Descript
                            }).ToList();

                var keyWordModelItem = raldalinExtConfigList.Find(x => x.KeyWord == EnumIdentification.DownLoadOrderType.ToString());
                var localConfigItem = curConfig.ExtInfo != null ? curConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.DownLoadOrderType.ToString()) : null;

                // A change of order type is checked against pending orders only when a non-empty
                // value was stored before; a first-time choice skips this check.
                if (keyWordModelItem != null && localConfigItem != null && !string.IsNullOrEmpty(localConfigItem.KeyValue) && keyWordModelItem.KeyValue != localConfigItem.KeyValue)
                {
                    var raldalinOrderDal = new RaldalinOrderDal();
                    if (raldalinOrderDal.GetUnCallBackCount(DB, LoginUser.getLoginShopId) > 0)
                    {
                        // Returns before UpdateConfig, so none of the other posted settings are
                        // saved either.
                        writeError(-1, "订单还未回写完成前不可以切换订单下载类型");
                        return;
                    }
                }
            }

            // Extended settings are saved only after the main config update succeeds.
            bool bo = raldalinDal.UpdateConfig(DB, toConfig);
            if (bo && raldalinExtConfigList != null)
            {
                raldalinDal.SaveExtConfig(DB, raldalinExtConfigList);
            }

            // The base price time is reset only when the update succeeded and at least one of the
            // sale, market or cost price ids differs from curConfig.
            if (bo && isPriceSyncChange)
            {
                //更新重置比价
                new RaldalinPriceTraceDal().UpdateRaldalinBasePriceTime(DB, LoginUser.getLoginShopId);
            }
            // The client receives only the UpdateConfig result.
            write(bo, true);
        }
    }
}
