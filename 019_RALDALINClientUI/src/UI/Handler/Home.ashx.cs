/*
 * Serves the home page for the logged-in shop: to-do counts with menu links, an order-source
 * report, login and version details, the menu with an order-bill flag, and forwarding a user
 * suggestion to a portal service. Each public action reads the shop id from LoginUser, gathers
 * data from the shop's database, settings or menu XML, and answers through write or writeError.
 * GetTodoStatistic and GetMenu both read the same menu tree, searched recursively by authority in
 * GetNode and hasOrderBill. GetOrderSource keeps results in CacheManager, keyed per shop and
 * requested date range. The overridden handler only throws, so results come from the named public
 * methods.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.Report;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.UI.Handler
{
    /// <summary>
    /// Home 的摘要说明
    /// </summary>
    public class Home : BaseHandler
    {

        /// <summary>
        /// For shop 12 this gives "GetOrderSourceCache_12", to which GetOrderSource appends the raw
        /// start and end request values.
        /// </summary>
        private string _getOrderSourceCacheKey(int shopid)
        {
            return string.Format("GetOrderSourceCache_{0}", shopid);
        }


        public override void handler(HttpContext context)
        {
            throw new ApiException("未实现该方法");
        }

        /// <summary>
        /// 首页统计
        /// </summary>
        public void GetTodoStatistic()
        {
            // Counts come from the shop's own database, chosen by the shop id string; each count
            // is then given a link from the menu tree so the page can open the matching list.
            var shopid = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
            RaldalinReportDal _qctdal = new RaldalinReportDal();
            RaldalinGetTodoStatisticResult model = _qctdal.GetTodoStatistic(db, shopid);

            List<MenuModel> menuList = RaldalinModuleXMLHelper.Instance().GetMenu();

            // Lookups compare authority without regard to case; a missing node returns null, and
            // the ?. operators below then leave Name and Path null instead of throwing.
            var _orderbill = GetNode("orderbill", menuList);
            var _product = GetNode("product", menuList);
            var _basePrice = GetNode("basePrice", menuList);
            var _prePrice = GetNode("prePrice", menuList);
            var _tracePrice = GetNode("tracePrice", menuList);
            var _customer = GetNode("customer", menuList);

            // Order total, sync failures and send-goods failures all link to the single order-bill
            // menu entry; product and customer counts likewise share one entry each.
            model.OrderTotalUrl = new BaseMenuModel { Name = _orderbill?.name, Path = _orderbill?.path };
            model.OrderSyncFailedCountUrl = new BaseMenuModel { Name = _orderbill?.name, Path = _orderbill?.path };
            model.OrderSendGoodsFailedCountUrl = new BaseMenuModel { Name = _orderbill?.name, Path = _orderbill?.path };

            model.ProductTotalUrl = new BaseMenuModel { Name = _product?.name, Path = _product?.path };
            model.ProductSyncFailedCountUrl = new BaseMenuModel { Name = _product?.name, Path = _product?.path };


            model.BasePriceSyncFailedCountUrl = new BaseMenuModel { Name = _basePrice?.name, Path = _basePrice?.path };
            model.PreSalePriceSyncFailedCountUrl = new BaseMenuModel { Name = _prePrice?.name, Path = _prePrice?.path };
            model.PriceTraceSyncFailedCountUrl = new BaseMenuModel { Name = _tracePrice?.name, Path = _tracePrice?.path };

            model.CustomerTotalUrl = new BaseMenuModel { Name = _customer?.name, Path = _customer?.path };
            model.CustomerSyncFailedCountUrl = new BaseMenuModel { Name = _customer?.name, Path = _customer?.path };

            write(model, true);
        }

        /// <summary>
        /// Checks the whole current level before descending, so with [A whose children hold X, X]
        /// the top-level X is returned rather than the nested one.
        /// </summary>
        private MenuModel GetNode(string name, List<MenuModel> list)
        {
            if (list == null || !list.Any())
            {
                return null;
            }

            name=name.ToLower();
            var model = list.Find(i => i.authority.ToLower().Equals(name));
            if (model != null)
            {
                return model;
            }

            // _model is only assigned for items flagged hasChild, so children of items without
            // that flag are never searched; the loop stops at the first subtree that yields a
            // match.
            MenuModel _model = null;
            foreach (var i in list)
            {
                if (i.hasChild)
                {
                    _model = GetNode(name, i.children);
                }

                if (_model != null)
                {
                    break;
                }
            }

            return _model;
        }


        public void GetOrderSource()
        {
            //默认取9个月前
            var start = WebHelper.GetRequestParam("start").ToDateTimeIfNull(DateTime.Now.AddMonths(-9));
            // A missing end defaults to now; the cache key uses the raw parameters, so every
            // request without start and end shares the key "GetOrderSourceCache_5__" for shop 5,
            // although the default start shifts with the clock.
            var end = WebHelper.GetRequestParam("end").ToDateTimeIfNull(DateTime.Now);

            var isCacheStr = WebHelper.GetRequestParam("isCache");
            // true is passed as the fallback, so leaving isCache out allows a cached result.
            var isCache = isCacheStr.ToBoolean(true);

            var shopid = LoginUser.getLoginShopId;
            // The cache key holds the shop id and the requested start and end dates, so each
            // date range is cached separately until it expires.
            var cacheKey = string.Format("{0}_{1}_{2}", _getOrderSourceCacheKey(shopid), WebHelper.GetRequestParam("start"), WebHelper.GetRequestParam("end"));
            var rsModel = CacheManager.GetCache<RaldalinGetOrderSourceResult>(cacheKey);
            // The database is queried when debugging, when the caller passes isCache=false, or
            // when nothing is cached; each query overwrites the cached entry of its range.
            if ((isDebug || !isCache) || rsModel == null)
            {//调试模式，非缓存，未缓存
                var db = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
                // The shop's configuration is loaded from its database and passed to the report
                // query together with the date range.
                var config = new RaldalinDal().GetRaldalinConfig(db, shopid.ToString());
                RaldalinReportDal _qctdal = new RaldalinReportDal();
                rsModel = _qctdal.GetOrderSource(db, config, start, end);

                CacheManager.SetCache(cacheKey, rsModel,600);
            }

            write(rsModel, true);
        }


        public void GetLoginInfo()
        {
            var model = new
            {
                username = LoginUser.getInfo.UserName,
                shoptitle = LoginUser.GetLoginShop.EcshopName,
                shopid = LoginUser.getLoginShopId
            };
            write(model, true);
        }

        public void GetVersion()
        {
            // Both values are read from the shop-specific app settings; the database name is
            // returned as instanceCode, and databaseSize is always sent as an empty string.
            string version = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "VersionName");
            string shopCode = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "dbname");


            string expire = LoginUser.GetLoginShop.Expire;
            string databaseSize = "";


            string instanceCode = shopCode;

            string expireTime = expire;

            var model = new
            {
                version,
                databaseSize,
                instanceCode,
                expireTime = expireTime.ToDateTimeIfNull().ToString("yyyy-MM-dd")
            };

            write(model, true);
        }

        public void GetMenu()
        {
            List<MenuModel> list = RaldalinModuleXMLHelper.Instance().GetMenu();


            var shopid = LoginUser.getLoginShopId;

            // The ERP type and the configured version code pick one supported-version entry; both
            // must exist in SuppportErp, since version.multi is read with no null check.
            EnumErpType eunmCfrpType = ErpVersion.GetErpType(shopid.ToString());
            var erpVersion = WebConfigHelper.GetappSettings(shopid.ToString(), "Version");

            SupportErpVersion version = SuppportErpHelper.SuppportErp.Find(x => x.erpType == eunmCfrpType.ToString()).version.Find(x => x.versionCode == erpVersion);

            // The flag is true only when the user may sync orders, the version is not multi (a
            // missing value counts as false), and the menu holds an orderbill node; isSyncOrder
            // true with multi "true" gives false.
            var hasShopOrderbills = LoginUser.GetLoginAuthority.isSyncOrder.ToBool();
            hasShopOrderbills = hasShopOrderbills && !version.multi.ToBoolean(false);
            hasShopOrderbills = hasShopOrderbills && hasOrderBill(list);

            var model = new { menus = list, erpType = eunmCfrpType.ToString(), hasShopOrderbills };

            write(model, true);
        }

        /// <summary>
        /// Depth-first search matching authority "orderbill" in any case; a null or empty children
        /// list ends that branch with false, and unlike GetNode no hasChild flag is needed.
        /// </summary>
        private bool hasOrderBill(List<MenuModel> list)
        {
            if (list == null || list.Count == 0)
            {
                return false;
            }

            foreach (var m in list)
            {
                if (m.authority.ToLower()== "orderbill")
                {
                    return true;
                }
                else if (hasOrderBill(m.children))
                {
                    return true;
                }
            }

            return false;

        }


        public void SubmitSuggestion()
        {
            var content = WebHelper.GetRequestParam("comment");


            // Empty or whitespace-only text is rejected with error code 1 before any network call.
            if (string.IsNullOrEmpty(content) || content.Trim() == "")
            {
                writeError(1, "未填写需求内容");
                return;
            }

            // Used only when the portalUrl site setting is empty; "/Suggestion/Add" is appended to
            // whichever base is chosen.
            string url = "http://portal.example";

            var webHost = WebConfigHelper.GetSiteAppSetting("portalUrl");
            if (!string.IsNullOrEmpty(webHost))
            {
                url = webHost;
            }


            // Sends shop id, shop name, user id and comment as POST form data; an empty response
            // leaves result null through ?., which is then turned into an ApiException.
            var result= new RALDALIN.Client.Infrastructure.HttpClient(url + "/Suggestion/Add")
            {
                PostingData =
                {
                    ["shopId"] = LoginUser.getLoginShopId.ToString(),
                    ["shopName"] = LoginUser.GetLoginShop.EcshopName,
                    ["userId"] = LoginUser.getInfo.ID.ToString(),
                    ["comment"] = content
                },
                Verb = HttpVerb.POST
            }.GetString()?.ParseFormJson<CoreAPIResult>();


            if (result == null)
            {
                throw new ApiException("接口序列化错误");
            }

            // Any non-zero code is a failure; the service's message is passed on, with a fallback
            // text when it is null.
            if (result.code != 0)
            {
                throw new ApiException(result.message ?? "未知错误");
            }

            write("提交成功", true);
        }
    }
}
