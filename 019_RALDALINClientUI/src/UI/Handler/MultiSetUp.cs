/*
 * Manages a shop's multiple databases and their sync settings over HTTP. It registers, lists and
 * removes child databases, sets up a child database and its config row, and reads or saves price,
 * order-download and base-data sync settings. Most public methods take request parameters through
 * WebHelper, open the master database with MyDBHelper.DataBaseHelper.GetDB keyed by the logged-in
 * shop ID, then answer with the inherited write or writeError, or throw ApiException. Saves clone
 * the current RaldalinConfig, apply request values to the clone and persist it with UpdateConfig.
 * Extended key/value settings are saved only when that update returns true. Many switches are
 * allowed only when the shop's Authority JSON has the flag at "1" and RaldalinModuleXMLHelper
 * lists the matching item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.Model.Price;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.UI.Models.SetUp;
using RALDALIN.Client.UI.Models.Guide;
using RALDALIN.Client.Model.Enum;
using System.Web.Script.Serialization;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Model.CustomField;
using RALDALIN.Client.Model.ExtCfg;
namespace RALDALIN.Client.UI.UI.Handler
{
    /// <summary>
    /// Public methods are the endpoints. The class uses members it does not declare (currentctx,
    /// write, writeError, GetRaldalinConfig, GetMasterRaldalinConfig, RaldalinExtConfigList), so
    /// they come from MultiBaseHandler.
    /// </summary>
    public  class MultiSetUp : MultiBaseHandler
    {
        /// <summary>
        /// The generic entry point always throws, so the base dispatch must route requests to one
        /// of the named public methods instead.
        /// </summary>
        public override void handler(HttpContext context)
        {
            throw new ApiException("不支持的接口类型");
        }
        /// <summary>
        /// 检查并初始化子账套
        /// </summary>
        public void InitMultiChildDB()
        {
            // A missing or non-numeric childDBId must not reach the lookup, so the check below
            // rejects every value under 1, including zero and negatives.
            var childDbId = WebHelper.GetRequestParam("childDBId").ToInt32IfNull();
            if (childDbId < 1)
            {
                throw new ApiException("请传入正确的参数");
            }
            var shopid = LoginUser.getLoginShopId;
            var DB = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
            // Looks up the registered child row by both shop ID and child ID. Its server, user,
            // name and encrypted password are the inputs for the connection set up below.
            var info = new RaldalinMultiDBInfoDal().GetRaldalinMultiDBInfo(DB, shopid, childDbId);
            var curAppSettingsPath = HttpContext.Current.Server.MapPath("~/App_Data/User/" + shopid + @"/Web.config");
            var databaseName = info.dbName;
            var databaseSource = info.dbServer;
            var databaseID = info.dbUser;
            // Stored passwords are AES-encrypted with the logged-in user's appsercet and appId as
            // key material, the same pair SetMultiDB uses to encrypt. The helper needs the plain
            // text, so it is decrypted here.
            var databasePwd = EncryptHelper.DecryptAES(info.dbPsw, LoginUser.getInfo.appsercet, LoginUser.getInfo.appId);
            var initHelper = new MyDBHelper.DBScriptInitHelper(shopid, LoginUser.GetLoginShop.EcshopAuthorityText);
            // Subscribed before SetDB so that any script message raised during setup is sent on
            // through ExecSqlEvent to writInfo, which streams it to the client as a JSON chunk.
            initHelper.ExecSqlEvent += new DBScriptHandler(ExecSqlEvent);
            initHelper.SetDB(false, databaseSource, databaseID, databasePwd, databaseName);
            // Progress is streamed in order: a status chunk, then the child config row is written,
            // then a final empty chunk with isEnd true closes the response.
            writInfo("读取对应配置信息中...", false);
            initChildDBShopCfg(shopid, databaseName);
            // Passing true ends the response, so this must stay the last step. Nothing placed
            // after it in this method would run.
            writInfo("", true);
        }
        /// <summary>
        /// 初始化多账套设置
        /// </summary>
        private bool initChildDBShopCfg(int sid, string dbName)
        {
            // The master handle is resolved first, and GetMultiDb then switches to the child
            // database by name. The config row is therefore added to the child, not to the master.
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            db = db.GetMultiDb(dbName).DB;
            var qctdal = new RaldalinDal();
            var cfg = new RaldalinConfig();
            // appKey, appSecret and AccessToken receive fixed marker text, not real credentials,
            // so the child's config row holds no secrets of its own.
            cfg.shopName = "---Please Use Master db info ---";
            cfg.appKey = "---Please Use Master db info AppKey---";
            cfg.appSecret = "---Please Use Master's db info AppSecret---";
            cfg.userID = LoginUser.getInfo.ID;
            cfg.userName = LoginUser.getInfo.UserName;
            cfg.AccessToken = "---Please Use Master's db info Token---";
            cfg.shopID = sid;
            // Overwrites the userID set a few lines above. The login shop's UserID is the value
            // that gets stored, and shopName is likewise replaced by EcshopName on the next line.
            cfg.userID = LoginUser.GetLoginShop.UserID;
            cfg.shopName = LoginUser.GetLoginShop.EcshopName;
            cfg.shopUrl = LoginUser.GetLoginShop.EcshopUrl;
            // ErpCode and ErpName carry a fixed marker for child rows instead of the ERP's own
            // code and name.
            cfg.ErpCode = "--child db--";
            cfg.ErpName = "--child db--";
            // Copies the shop's current authority JSON into the child's config.
            cfg.Authority = LoginUser.GetLoginShop.EcshopAuthorityText;
            // Returns AddConfig's result. InitMultiChildDB ignores it and ends the response either
            // way.
            return qctdal.AddConfig(db, cfg);
        }
        /// <summary>
        /// The isSuccess flag is not used. Every script message is written as a non-final chunk, so
        /// the response stays open for later messages.
        /// </summary>
        private void ExecSqlEvent(string msg, bool isSuccess)
        {
            writInfo(msg, false);
        }
        /// <summary>
        /// 记录信息
        /// </summary>
        private void writInfo(string info, bool isEnd = false)
        {
            // Each call writes exactly one JSON object with code 0 and the message. The client
            // therefore receives a series of such objects over a single response.
            var result = new { code = 0, msg = info };
            // Clear drops only output that is still buffered. Chunks already sent by an earlier
            // Flush stay with the client.
            currentctx.Response.Clear();
            currentctx.Response.ContentType = "application/json;";
            currentctx.Response.Write(result.GetJsonByObj());
            // Flushing after every message sends progress immediately instead of holding it until
            // the request finishes.
            currentctx.Response.Flush();
            if (isEnd)
            {
                // Response.End stops request processing, so it is only called for the final chunk.
                currentctx.Response.End();
            }
        }

        /// <summary>
        /// 多账套列表
        /// </summary>
        public void GetMultiDBList()
        {
            var shopid = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
            // Paging defaults are page 1 and 50 rows when the parameter is missing or empty.
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            // showPassword defaults to false, which makes the list below hide connection details.
            var showPassword = WebHelper.GetRequestParam("showPassword").ToBoolean(false);
            var multiDBInfoDal = new RaldalinMultiDBInfoDal();
            var request = new BasePageRequest { shopId = shopid, pageIndex = pageIndex, pageSize = pageSize, };
            var data = multiDBInfoDal.GetRaldalinMultiDBInfoList(db, request);
            // The copy is taken and cached before the two loops below decrypt passwords and blank
            // fields in data.data.
            var result = data.data.Copy<List<RaldalinMultiDBInfo>>();

            // This XML cache is what GetMultiDbConfig reads to find the master row. Listing the
            // databases is what refreshes it.
            RaldalinMultiXMLHelper.Instance.SaveMultiDbList(shopid, result);
            data.data?.ForEach(i =>
            {
                // Decrypts with the same appsercet/appId pair that SetMultiDB uses to encrypt.
                // When showPassword is true the client receives the plain password.
                i.dbPsw = EncryptHelper.DecryptAES(i.dbPsw, LoginUser.getInfo.appsercet, LoginUser.getInfo.appId);
            });

            data.data?.ForEach(i =>
            {
                // Without showPassword, the user, server, password, port, remark and type are
                // blanked on every row, leaving only identifying fields such as the database name.
                if (!showPassword)
                {
                    i.dbUser = "";
                    i.dbServer = "";
                    i.dbPsw = "";
                    i.port = 0;
                    i.Remark = "";
                    i.dbType = "";
                }
            });
            // Writes the whole page result object returned by the DAL, not just its row list.
            write(data);
        }

        /// <summary>
        /// 获取多账套选择列表
        /// </summary>
        public void GetMultiDBListSelect()
        {
            var shopid = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1);
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(50);
            var showPassword = WebHelper.GetRequestParam("showPassword").ToBoolean(false);
            var multiDBInfoDal = new RaldalinMultiDBInfoDal();
            var request = new BasePageRequest { shopId = shopid, pageIndex = pageIndex, pageSize = pageSize, };
            var data = multiDBInfoDal.GetRaldalinMultiDBInfoList(db, request);
            // Unlike GetMultiDBList, a missing result is an error here instead of an empty answer.
            if (data == null || data.data == null)
            {
                throw new ApiException("多账套列表无数据");
            }
            var result = data.data;
            // No decryption happens in this method. With showPassword true, dbPsw is returned in
            // its stored, encrypted form.
            result.ForEach(i =>
            {
                if (!showPassword)
                {
                    i.dbUser = "";
                    i.dbServer = "";
                    i.dbPsw = "";
                    i.port = 0;
                    i.Remark = "";
                    i.dbType = "";
                }
            });
            // Only the row list is written, without the surrounding page object.
            write(result);
        }

        /// <summary>
        /// 获取单个账户信息
        /// </summary>
        public void GetMultiDBInfo()
        {
            // The model arrives as JSON in the "model" parameter. Only its dbServer and dbName are
            // used for the lookup.
            var model = WebHelper.GetRequestParam("model").ParseFormJson<RaldalinMultiDBInfo>();

            if (model == null)
            {
                throw new ApiException("参数不能为空");
            }
            var shopid = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());

            // The row is found by shop, server and database name and written as returned, with no
            // blanking of connection fields.
            var data = new RaldalinMultiDBInfoDal().GetRaldalinMultiDBInfo(db, shopid, model.dbServer, model.dbName);
            write(data);
        }

        /// <summary>
        /// 连接多账套库
        /// </summary>
        public void SetMultiDB()
        {
            // Both new and existing entries arrive as one JSON object in the "data" parameter.
            var model = WebHelper.GetRequestParam("data").ParseFormJson<RaldalinMultiDBInfo>();
            if (model == null)
            {
                throw new ApiException("参数不能为空");
            }
            var shopid = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
            var multiDBInfoDal = new RaldalinMultiDBInfoDal();
            // Only the first 50 registered rows are fetched. The limit check below sees just this
            // page.
            var request = new BasePageRequest { shopId = LoginUser.getLoginShopId, pageIndex = 1, pageSize = 50 };
            var data = multiDBInfoDal.GetRaldalinMultiDBInfoList(db, request);
            // More than 9 rows means at least 10 already exist. A new name would be the 11th, so
            // it is rejected unless the name matches an existing entry, which counts as an update.
            // Example: 10 rows, posted name "db11" absent → throws. Posted "DB3" with a stored
            // "db3" → allowed, since both sides are lowercased.
            if (data != null && data.data != null && data.data.Count() > 9)
            {
                var hasConnectDb = data.data.Find(x => x.dbName.ToLower() == model.dbName.ToLower());
                if (hasConnectDb == null)
                {
                    throw new ApiException("最大可添加10个账套对接");
                }
            }
            // The posted password may be either encrypted or plain. Decryption is tried, and if it
            // throws, the posted value is kept as plain text.
            var dbPsw = model.dbPsw;
            try
            {
                dbPsw = EncryptHelper.DecryptAES(model.dbPsw, LoginUser.getInfo.appsercet, LoginUser.getInfo.appId);
            }
            catch
            {
            }
            // The connection is tested before anything is saved. dbType is parsed with ToEnum,
            // with SqlServer passed as the default type.
            if (!DataBaseHelper.ValidateConn(model.dbServer, model.dbUser, dbPsw, model.dbName, model.dbType.ToEnum( Infrastructure.DataBase.FactoryDBType.SqlServer)))
            {
                throw new ApiException("数据库连接失败！请检查配置");
            }
            // Checks the server's database version with the same decrypted password. It throws a
            // plain Exception rather than ApiException.
            if(!DataBaseHelper.checkSupportDBServerVersion(model.dbType.ToEnum(Infrastructure.DataBase.FactoryDBType.SqlServer), model.dbServer, model.dbUser, dbPsw))
            {
                throw new Exception("当前的多账套数据库版本过低！");
            }
            // The shop ID always comes from the login, whatever the client sent, so an entry is
            // saved only under the caller's own shop.
            model.shopId = LoginUser.getLoginShopId;
            // Re-encrypts the password. The stored form is encrypted whether the client posted
            // plain or encrypted text.
            model.dbPsw = EncryptHelper.EncryptAES(dbPsw, LoginUser.getInfo.appsercet, LoginUser.getInfo.appId);
            if (!multiDBInfoDal.SaveRaldalinMultiDBInfo(db, model))
            {
                throw new ApiException("设置网店多账套失败");
            }
            write(true);
        }

        public void DeleteMultiDB()
        {
            // A missing ID becomes 0, which the check below rejects along with negatives.
            var dbId = WebHelper.GetRequestParam("ID").ToInt32IfNullOrEmpty(0);
            if (dbId <= 0)
            {
                throw new ApiException("参数不能为空");
            }

            #region 子账套拆分设置开关判断 
            // Removal is blocked while the master config has any customer, stock, storage,
            // product, employee or price sync switch on. The groups are checked in order and the
            // first one found on gives the error. isSyncCustomer and isSyncProduct are integers
            // where any value above 0 means on.
            var raldalinConfig = GetMasterRaldalinConfig();
            if (raldalinConfig.isSyncCustomer > 0 || raldalinConfig.isSyncDeleteCustomer || raldalinConfig.isSyncUpdateCustomer)
            {
                throw new ApiException("请关闭客户同步");
            }
            if (raldalinConfig.isSyncStock)
            {
                throw new ApiException("请关闭库存同步");
            }
            if (raldalinConfig.isSyncStorage || raldalinConfig.isSyncUpdateStorage || raldalinConfig.isSyncDeleteStorage)
            {
                throw new ApiException("请关闭仓库同步");
            }
            if (raldalinConfig.isSyncProduct > 0 || raldalinConfig.isSyncUpdateProduct || raldalinConfig.isSyncDeleteProduct)
            {
                throw new ApiException("请关闭商品同步");
            }
            if (raldalinConfig.isSyncEmployee || raldalinConfig.isSyncDeleteEmployee || raldalinConfig.isSyncUpdateEmployee)
            {
                throw new ApiException("请关闭职员同步");
            }
            if (raldalinConfig.isSyncProductBasePrice || raldalinConfig.isSyncProductPrice)
            {
                throw new ApiException("请关闭价格同步");
            }
            #endregion
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // Deletes by both shop ID and entry ID. A false result becomes an ApiException.
            var result = new RaldalinMultiDBInfoDal().DeleteRaldalinMultiDBInfo(db, LoginUser.getLoginShopId, dbId);
            if (!result)
            {
                throw new ApiException("删除网店多账套失败");
            }
            write(true);
        }

        public void GetMultiDbConfig()
        {
            var shopId = LoginUser.getLoginShopId;
            var masterDb = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // The ERP-specific config service for this shop supplies the list of databases the ERP
            // offers below.
            var erpConfig = SyncFactory.GetMultiConfig(shopId.ToString());
            // Reads the SetMultiDbShowField value under the MultiDbConfig section of the module
            // XML. The null-conditionals give null when the section or key is absent, and the
            // value is then split on commas.
            var setMultiDbShowField = RaldalinModuleXMLHelper.Instance(shopId).GetKayAndValueList("MultiDbConfig")?.FirstOrDefault(i => i.Key == "SetMultiDbShowField")?.Value;
            var multiDbShowFieldList = setMultiDbShowField.ToStringList(',');
            //主账套
            var masterDbInfo = RaldalinMultiXMLHelper.Instance.GetMultiDbList(shopId)?.Find(i => i.IsMaster > 0);
            if (masterDbInfo == null)
            {
                throw new ApiException("主账套不存在，请重新初始化");
            }

            //erp账套列表
            var erpDbList = erpConfig.GetMultiDbList(masterDbInfo);
            var multiDBInfoDal = new RaldalinMultiDBInfoDal();
            // Reads up to 100 registered rows and removes every ERP database already registered,
            // so AddItem holds only ones not yet added. Example: the ERP offers A, B, C and A is
            // registered → AddItem is B, C. The name match is exact and case-sensitive.
            var request = new BasePageRequest { shopId = shopId, pageIndex = 1, pageSize = 100 };
            var data = multiDBInfoDal.GetRaldalinMultiDBInfoList(masterDb, request);
            if (data != null && data.data != null && data.data.Count > 0)
            {
                var existDbName = data.data.Select(i => i.dbName).ToList();
                erpDbList.RemoveAll(i => existDbName.Contains(i.dbName));
            }

            var result = new { MultiDbShowFieldList = multiDbShowFieldList, MasterInfo = masterDbInfo, AddItem = erpDbList };
            write(result);
        }

        public void GetPriceConfigInfo()
        {
            int shopID = LoginUser.getLoginShopId;
            var masterDb = MyDBHelper.DataBaseHelper.GetDB(shopID.ToString());
            var iProduct = SyncFactory.GetProduct(shopID.ToString());
            // Authority flags are parsed from the login shop's JSON. They are strings, and "1"
            // means the feature is licensed.
            Authority author = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();

            RaldalinConfig raldalinConfig = GetRaldalinConfig();
            // One price option list serves both the market price and the sale price dropdowns.
            // Cost prices have their own list.
            var priceList = iProduct.GetPriceItemResult(masterDb,  shopID);
            //价格跟踪配置 成本价
            var costPricelist = iProduct.GetCostPriceItemResult(masterDb,  shopID);
            //价格跟踪配置 扩展配置
            int isSyncPriceTrace = 0;
            // extCfg may be absent. Price tracing then reports 0.
            if(null != raldalinConfig.extCfg)
            {
                isSyncPriceTrace = raldalinConfig.extCfg.isSyncPriceTrace;
            }
            //价格跟踪配置 价格同步设置 价格同步方式
            var Sources = DefaultData.GetDropDownBoxData(EnumIdentification.PriceSyncType.ToString());
            // Each dropdown's current value is stored in ExtInfo under the enum member's name as
            // KeyWord. A missing entry falls back to a default, here the name of
            // PriceSyncTypeEnum.Default.
            var sourceValue = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceSyncType.ToString())?.KeyValue;
            if (sourceValue == null)
            {
                sourceValue = PriceSyncTypeEnum.Default.ToString();
            }
            //价格跟踪配置 销售价更新方式
            var mOptions = DefaultData.GetDropDownBoxData(EnumIdentification.PriceTrackSyncType.ToString());
            var allOptions = DefaultData.GetDropDownBoxData(EnumIdentification.PriceSourseEnum.ToString());
            var cupOptions = DefaultData.GetDropDownBoxData(EnumIdentification.PriceTrackSyncSource.ToString());
            var mValue = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTrackSyncType.ToString())?.KeyValue;
            if (mValue == null)
            {
                // default(PriceTrackSyncTypeEnum) is the member with value 0, and its name string
                // becomes the selected value.
                mValue = default(PriceTrackSyncTypeEnum).ToString();
            }

            // No default is set here. When the value is empty, the result below selects the option
            // whose Key equals PriceSourseEnum.erp's name, if one exists.
            var allValue = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceSourseEnum.ToString())?.KeyValue;

            var cupValue = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.PriceTrackSyncSource.ToString())?.KeyValue;

            if (cupValue == null)
            {
                cupValue = default(PriceTrackSyncSourceEnum).ToString();
            }

            // The value stored under the QueryWithSKU key drives BranchPrice.Value. A missing or
            // empty value leaves it false.
            var tempValue = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinExtConfigQueryWithSKU.ToString())?.KeyValue;
            var isSyncBranchPrice = false;
            if(!string.IsNullOrEmpty(tempValue))
            {
                isSyncBranchPrice = tempValue.ToBoolean(false);
            }

            // Product price is offered only when the authority flag is "1" and the module lists
            // the item. It is then forced off when the split type is ByProduct. Example: licensed
            // and listed, but split ByProduct → IsOpen false.
            var isOpenProductPrice = author.isSyncProductPrice == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncProductPrice");
            var splitType = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.MultiBillSplitType.ToString());
            if (splitType != null)
            {
                if (splitType.KeyValue.Equals(RALDALIN.Client.Model.Enum.EnumMultiBillSplitType.ByProduct.ToString()))
                {
                    isOpenProductPrice = false;
                }
            }

            // Each IsOpen combines the authority flag with a module item. BranchPrice uses the
            // isSyncPriceTrace authority flag together with the isSyncBranchPrice module item.
            var result = new
            {
                Price = new
                {
                    IsOpenBasePrice = author.isSyncProductBasePrice == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncProductBasePrice"),
                    isSyncProductBasePrice = raldalinConfig.isSyncProductBasePrice,
                    CupPirceType = new { Options = costPricelist, Value = raldalinConfig.CostPriceType },
                    MarketPriceType = new { Options = priceList, Value = raldalinConfig.MktPriceType },
                    PriceType = new { Options = priceList, Value = raldalinConfig.PriceType },
                    Types = new { Options = Sources, Value = sourceValue },
                    Sources = new { Options = mOptions, Value = mValue },
                    All = new { Options = allOptions, Value = !string.IsNullOrEmpty(allValue) ? allValue : allOptions.Find(x => x.Key == PriceSourseEnum.erp.ToString())?.Key },
                    isSyncPriceTraceSource = new { Options = cupOptions, Value = cupValue },
                },
                ProductPrice = new
                {
                    IsOpen = isOpenProductPrice,
                    Value = raldalinConfig.isSyncProductPrice,
                },
                PriceTrace = new
                {
                    IsOpen = author.isSyncPriceTrace == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncPriceTrace"),
                    Value = isSyncPriceTrace,
                },
                BranchPrice = new
                {
                    IsOpen = author.isSyncPriceTrace == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncBranchPrice"),
                    Value = isSyncBranchPrice,
                }
            };
            write(result);
        }

        public void SavePriceConfig()
        {
            Authority author = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();

            var masterDb = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalinDal = new RaldalinDal();
            // The loaded config is kept untouched so that its price types can be compared with the
            // saved ones at the end. All changes go to the clone.
            var raldalinConfig = GetRaldalinConfig();
            var dbRaldalinConfig = (RaldalinConfig)raldalinConfig.Clone();
            if(null == dbRaldalinConfig.extCfg)
            {
                dbRaldalinConfig.extCfg = new RaldalinConfigExtcfg();
            }
            //新增单据价格跟踪
            switch (WebHelper.GetRequestParam("isSyncPriceTrace").ToLower())
            {
                case "true":
                case "1":
                    dbRaldalinConfig.extCfg.isSyncPriceTrace = 1;
                    break;
                case "2":
                    dbRaldalinConfig.extCfg.isSyncPriceTrace = 2;
                    break;
                default:
                    dbRaldalinConfig.extCfg.isSyncPriceTrace = 0;
                    break;
            }
            // Price tracing is forced to 0 unless both the authority flag and the module item
            // allow it, whatever the request asked for.
            if (author.isSyncPriceTrace != "1" || !RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncPriceTrace"))
            {
                dbRaldalinConfig.extCfg.isSyncPriceTrace = 0;
            }
            dbRaldalinConfig.PriceType = WebHelper.GetRequestParam("PriceType").ToInt();//网店销售价
            dbRaldalinConfig.MktPriceType = WebHelper.GetRequestParam("MktPriceType").ToInt();//网店市场价
            dbRaldalinConfig.CostPriceType = WebHelper.GetRequestParam("CostPriceType").ToInt();//网店成本价
            // Each sync switch is saved as on only when the request asks for it and both the
            // authority flag and the module item allow it.
            dbRaldalinConfig.isSyncProductPrice = WebHelper.GetRequestParam("isSyncProductPrice").ToBool() && author.isSyncProductPrice == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncProductPrice");
            //价格跟踪
            dbRaldalinConfig.isSyncProductBasePrice = WebHelper.GetRequestParam("isSyncProductBasePrice").ToBool() && author.isSyncProductBasePrice == "1" && RaldalinModuleXMLHelper.Instance().IsContainsSetItem("isSyncProductBasePrice");
            var result = raldalinDal.UpdateConfig(masterDb, dbRaldalinConfig);

            if (!result)
            {
                throw new ApiException("保存失败");
            }

            //扩展字段【业务、业务员、开户行、账号、库房、仓位】
            string erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");
            // The page posts its extended settings as a JSON list of identification/value pairs.
            var extendedConfigs = WebHelper.GetRequestParam("extendedConfig").ParseFormJson<List<ExtendedConfig>>();

            // The join keeps only identifications defined for this shop's erpType and takes
            // KeyDesc from that definition. Definitions the page did not send are left alone.
            // Example: definitions {A, B}, page {B, C} → only B is saved.
            var settingExtendedConfigs = ExtendedConfig.Get(erpType);
            List<RaldalinExtConfig> raldalinExtConfigs = null;
            if (extendedConfigs != null && settingExtendedConfigs != null)
                raldalinExtConfigs = (from curExtendedConfig in settingExtendedConfigs
                                 join pageExtendedConfig in extendedConfigs
                                 on curExtendedConfig.Identification equals pageExtendedConfig.Identification
                                 select new RaldalinExtConfig()
                                 {
                                     KeyValue = pageExtendedConfig.Value,
                                     KeyWord = curExtendedConfig.Identification,
                                     ShopId = dbRaldalinConfig.shopID,
                                     KeyDesc = curExtendedConfig.Descript,
                                 }).ToList();
            // result is always true here, because a false update has already thrown above.
            if (result && raldalinExtConfigs != null)
            {
                raldalinDal.SaveExtConfig(masterDb, raldalinExtConfigs);
            }
            // If any of the three price type numbers changed, the base price time is updated so
            // price tracking follows the new types. Example: PriceType 1 → 2 triggers it, while
            // saving the same types does not.
            if (result && (raldalinConfig.MktPriceType != dbRaldalinConfig.MktPriceType
                || raldalinConfig.CostPriceType != dbRaldalinConfig.CostPriceType || raldalinConfig.PriceType != dbRaldalinConfig.PriceType))
            {
                new RaldalinPriceTraceDal().UpdateRaldalinBasePriceTime(masterDb ,LoginUser.getLoginShopId);
            }
            write(1);
        }

        /// <summary>
        /// 保存订单下载配置
        /// </summary>
        public void SaveSplitBillConfig()
        {
            int shopID = LoginUser.getLoginShopId;
            IDataBase masterDb = MyDBHelper.DataBaseHelper.GetDB(shopID.ToString());
            // Without child databases nothing is checked or saved, and the method still answers 1.
            if (masterDb.MultiDbList != null && masterDb.MultiDbList.Count > 0)
            {
                string erpType = WebConfigHelper.GetappSettings(shopID.ToString(), "erpType");
                var hasUnCallBackOrder = false;
                var extendedConfigs = WebHelper.GetRequestParam("extendedConfig").ParseFormJson<List<ExtendedConfig>>();
                var settingExtendedConfigs = ExtendedConfig.Get(erpType);
                List<RaldalinExtConfig> raldalinExtConfigs = null;
                if (extendedConfigs != null && settingExtendedConfigs != null)
                {
                    // Same join as the other saves, but null or whitespace values are stored as an
                    // empty string.
                    raldalinExtConfigs = (from curExtendedConfig in settingExtendedConfigs
                                     join pageExtendedConfig in extendedConfigs
                                     on curExtendedConfig.Identification equals pageExtendedConfig.Identification
                                     select new RaldalinExtConfig()
                                     {
                                         KeyValue = StringExtension.IsNullOrWhiteSpace(pageExtendedConfig.Value) ? "" : pageExtendedConfig.Value,
                                         KeyWord = curExtendedConfig.Identification,
                                         ShopId = shopID,
                                         KeyDesc = curExtendedConfig.Descript,
                                     }).ToList();
                    // The newly posted mode value is compared with each child's stored mode below.
                    var settleDataType = raldalinExtConfigs.Find(x => x.KeyWord == EnumIdentification.RaldalinExtConfigMode.ToString());
                    // A child whose stored mode is non-empty and differs from the new one blocks
                    // the change while it still has orders not yet called back. Example: child
                    // mode X, new mode Y, 3 pending orders → error. A child with an empty stored
                    // mode never blocks.
                    masterDb.MultiDbList.ForEach(i => {
                        var childDbType = GetRaldalinConfig(i.DB).ExtInfo?.Find(x => x.KeyWord == EnumIdentification.RaldalinExtConfigMode.ToString());
                        if(null != settleDataType && null != childDbType && !string.IsNullOrEmpty(childDbType.KeyValue)
                            && settleDataType.KeyValue != childDbType.KeyValue)
                        {
                            var _count = new RaldalinOrderDal().GetUnCallBackCount(i.DB, LoginUser.getLoginShopId);
                            if(_count > 0)
                            {
                                writeError(1, "订单还未回写完成前不可以切换订单下载类型");
                                hasUnCallBackOrder = true;
                            }
                        }
                    });
                }
                // If any child blocked the change, no child is saved and only the error already
                // written is returned.
                if (hasUnCallBackOrder)
                {
                    return;
                }
                // Each child is saved on its own. An exception in one is logged with the shop ID
                // and the loop moves on to the next, and the response is still 1.
                masterDb.MultiDbList.ForEach(i => {
                    try
                    {
                        SaveSplitBillConfigMulti(i.DB, raldalinExtConfigs);
                    }
                    catch (Exception exi)
                    {
                        // The inner exception's message is preferred because it usually carries
                        // the underlying cause.
                        string eMsg = null != exi.InnerException ? exi.InnerException.Message : exi.Message;
                        var log = LogHelper.GetLogger();
                        log.Caption = $"==账套拆分基础设置保存失败，shopid:{LoginUser.getLoginShopId}==";
                        log.Content.AppendNewLine(eMsg);
                        log.WriteTraceLog(exi.InnerException ?? exi);
                    }
                });
            }

            write(1);
        }
        private void SaveSplitBillConfigMulti(IDataBase db, List<RaldalinExtConfig> raldalinExtConfigs)
        {
            // Works on a clone of that child's own config and forces its shop ID to the logged-in
            // shop.
            var raldalinConfig = (RaldalinConfig)GetRaldalinConfig(db).Clone();
            raldalinConfig.shopID = LoginUser.getLoginShopId;
            var raldalinDal = new RaldalinDal();
            // For CM or GM shops, the freight calculation rule value is removed from this child
            // before the new settings are written.
            if (LoginUser.IsCM() || LoginUser.IsGM())
            {
                raldalinDal.DeleteRaldalinExtConfigValue(db, LoginUser.getLoginShopId, EnumIdentification.RaldalinExtFreightCalculateRule.ToString());
            }

            // These switches are read from the same request for every child, so all children
            // receive identical order settings.
            raldalinConfig.isSyncOrder = WebHelper.GetRequestParam("isSyncOrder").ToBool();
            raldalinConfig.isSyncOrderCallBack = WebHelper.GetRequestParam("isSyncOrderCallBack").ToBool();
            raldalinConfig.isSyncWaveOrder = WebHelper.GetRequestParam("isSyncWaveOrder").ToBool();
            raldalinConfig.isSyncBuy = WebHelper.GetRequestParam("isSyncBuy").ToBool();

            // extCfg is created when absent. In both branches price tracing is set to 0, so saving
            // split settings always turns it off in the children.
            if (raldalinConfig.extCfg == null)
            {
                raldalinConfig.extCfg = new RaldalinConfigExtcfg
                {
                    dlyFeePrec = WebHelper.GetRequestParam("dlyFeePrec"),
                    isSyncCancel = WebHelper.GetRequestParam("isSyncCancel").ToBool()?1:0,
                    isSyncReturnedOrder = WebHelper.GetRequestParam("isSyncReturnedOrder").ToBool(),
                    isSyncReturnedOrderCallBack = WebHelper.GetRequestParam("isSyncReturnedOrderCallBack").ToBool(),
                    isSyncPriceTrace = 0,
                    isSyncMember = WebHelper.GetRequestParam("isSyncMember").ToBool()?1:0
                };
            }
            else
            {
                raldalinConfig.extCfg.dlyFeePrec = WebHelper.GetRequestParam("dlyFeePrec");
                raldalinConfig.extCfg.isSyncCancel = WebHelper.GetRequestParam("isSyncCancel").ToBool() ? 1 : 0;
                raldalinConfig.extCfg.isSyncReturnedOrder = WebHelper.GetRequestParam("isSyncReturnedOrder").ToBool();
                raldalinConfig.extCfg.isSyncReturnedOrderCallBack = WebHelper.GetRequestParam("isSyncReturnedOrderCallBack").ToBool();
                raldalinConfig.extCfg.isSyncPriceTrace = 0;
                raldalinConfig.extCfg.isSyncMember = WebHelper.GetRequestParam("isSyncMember").ToBool() ? 1 : 0;
            }
            if (null != raldalinExtConfigs)
            {
                var multiBillSplitType = raldalinExtConfigs.Find(x => x.KeyWord == EnumIdentification.MultiBillSplitType.ToString());
                if (null != multiBillSplitType)
                {
                    // Splitting by product turns off customer sync, customer update and delete,
                    // and product price sync. This matches GetPriceConfigInfo hiding product price
                    // in that mode.
                    if (multiBillSplitType.KeyValue.Equals(RALDALIN.Client.Model.Enum.EnumMultiBillSplitType.ByProduct.ToString()))
                    {
                        raldalinConfig.isSyncCustomer = (int)CustomerTypeEnum.不同步;
                        raldalinConfig.isSyncUpdateCustomer = false;
                        raldalinConfig.isSyncDeleteCustomer = false;
                        raldalinConfig.isSyncProductPrice = false;
                    }
                }
            }
            // Extended values are written only when the config update succeeds.
            var result = raldalinDal.UpdateConfig(db, raldalinConfig);
            if (result && raldalinExtConfigs != null)
            {
                raldalinDal.SaveExtConfig(db, raldalinExtConfigs);
            }
        }

        /// <summary>
        /// 订单下载配置信息
        /// </summary>
        public void GetBillConfigInfo()
        {
            var erpBill = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString());
            var masterDb = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig raldalinConfig = GetRaldalinConfig();
            var erec = "";
            var eName = "";
            // Each stored record ID is looked up in the ERP. If the record is found, both the ID
            // and its full name are returned. If not, both stay empty, so a record that no longer
            // exists shows as unset. The same pattern follows for the B, K and D types.
            if (!string.IsNullOrEmpty(raldalinConfig.Erec))
            {
                var iemp = erpBill.GetEmployeeInfoByErec(masterDb, raldalinConfig.Erec.ToString());
                eName = iemp != null ? iemp.EFullName.ToString() : "";
                erec = iemp != null ? raldalinConfig.Erec.ToString() : "";
            }
            var brec = "";
            var bName = "";
            if (!string.IsNullOrEmpty(raldalinConfig.Brec))
            {
                var ibtype = erpBill.GetBtypeInfoByBrec(masterDb, raldalinConfig.Brec);
                bName = ibtype != null ? ibtype.BFullName.ToString() : "";
                brec = ibtype != null ? raldalinConfig.Brec.ToString() : "";
            }
            var krec = "";
            var kName = "";
            if (!string.IsNullOrEmpty(raldalinConfig.Krec))
            {
                var ib = erpBill.GetKtypeInfoByKrec(masterDb, raldalinConfig.Krec);
                kName = ib != null ? ib.KFullName.ToString() : "";
                krec = ib != null ? raldalinConfig.Krec.ToString() : "";
            }
            var drec = "";
            var dName = "";
            if (!string.IsNullOrEmpty(raldalinConfig.Drec))
            {
                var ib = erpBill.GetDtypeInfoByDrec(masterDb, raldalinConfig.Drec);
                dName = ib != null ? ib.DFullName.ToString() : "";
                drec = ib != null ? raldalinConfig.Drec.ToString() : "";
            }

            var styleName = "";
            var srec="";
            var StypeID="";
            // The S type is resolved only when the module lists IsStype. The same flag sets
            // Srec.IsShow in the result.
            if (RaldalinModuleXMLHelper.Instance().IsContainsSetItem("IsStype"))
            {
                var iss = erpBill.GetStypeInfoBySrec(masterDb, raldalinConfig.Srec);
                styleName = iss != null ? iss.SFullName.ToString() : "";
                StypeID = iss != null ? iss.StypeID.ToString() : "";
                srec = iss != null ? raldalinConfig.Srec : "";
            }

            // A default extCfg with both return-order flags false lets the result below read
            // extCfg fields without null checks. It is not saved here.
            if (null == raldalinConfig.extCfg)
            {
                raldalinConfig.extCfg = new RaldalinConfigExtcfg()
                {
                    isSyncReturnedOrder = false,
                    isSyncReturnedOrderCallBack = false
                };
            }
            var erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");
            var extendedConfigs = ExtendedConfig.Get(erpType);
            // Fills each ERP extended setting's dropdown options. Custom-field settings get the
            // shop's custom fields, or an empty list if loading failed. ERP dropdown data, where
            // the ERP has any for an identification, replaces those options.
            foreach (var it in extendedConfigs)
            {
                // Unknown identifications fall back to Erec, which matches no case below, so they
                // get no custom-field options.
                var iKey = StringExtension.ToEnum(it.Identification, EnumIdentification.Erec);
                switch (iKey)
                {
                    case EnumIdentification.CustomFieldOrder:
                    case EnumIdentification.CustomFieldOrderHeader:
                        var customField = GetCustomField(masterDb, raldalinConfig.shopID);
                        it.option = customField ?? new List<RALDALIN.Client.Model.CustomField.CustomFieldData>();
                        break;
                }
                if (DefaultData.GetDropDownBoxDataList(erpType).ContainsKey(it.Identification))
                {
                    it.option = DefaultData.GetDropDownBoxData(erpType, it.Identification);
                }
            }
            // The freight rule value is treated as an employee record ID. Its full name is placed
            // in ext1 so the page can show a name next to the ID.
            var freightCalculateRule =raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinExtFreightCalculateRule.ToString());
            if(freightCalculateRule != null)
            {
                if (!string.IsNullOrEmpty(freightCalculateRule.KeyValue))
                {
                    string eName2 = "";
                    var iemp = erpBill.GetEmployeeInfoByErec(masterDb, freightCalculateRule.KeyValue);
                    eName2 = iemp != null ? iemp.EFullName : "";

                    raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinExtFreightCalculateRule.ToString()).ext1 = eName2;
                }
            }
            string odlyFeePrecName = "";
            if (!string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec))
            {
                // dlyFeePrec is a product record ID. Its full name is looked up for display, and
                // an empty value skips the lookup.
                var ib = erpBill.GetPtypeInfoByPrec(masterDb, raldalinConfig.extCfg.dlyFeePrec);
                odlyFeePrecName = (ib != null ? ib.PFullName.ToString() : "");
            }
            // The value is read from the inherited RaldalinExtConfigList, but the resolved
            // customer name is written onto the matching entry of raldalinConfig.ExtInfo.
            var tempExtConfig_ItemID = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == EnumIdentification.RaldalinExtConfigItemId.ToString());
            if (tempExtConfig_ItemID != null && !string.IsNullOrEmpty(tempExtConfig_ItemID.KeyValue))
            {
                var iemp = RALDALIN.Client.Business.Sync.ERP.Version.CustomerMemberRouter.GetBtypeInfoByBTypeID(masterDb, raldalinConfig, tempExtConfig_ItemID.KeyValue);
                raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinExtConfigItemId.ToString()).ext1 = iemp != null ? iemp.BFullName : "";
            }

            var tempExtConfig_TagID = RaldalinExtConfigList?.FirstOrDefault(x => x.KeyWord == EnumIdentification.RaldalinExtConfigTagID.ToString());
            if (tempExtConfig_TagID != null && !string.IsNullOrEmpty(tempExtConfig_TagID.KeyValue))
            {
                // The tag ID is resolved through the shop's A-type service, and its full name goes
                // into that entry's ext1.
                var typeService = SyncFactory.GetAtype(LoginUser.getLoginShopId.ToString());
                var atype = typeService.GetAtypeById(masterDb, tempExtConfig_TagID.KeyValue);
                raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinExtConfigTagID.ToString()).ext1 = atype != null ? atype.aFullname.ToString() : "";
            }
            // The erpType property carries the description of the OrderTaxType value, not the ERP
            // type.
            var result = new
            {
                erpType = EnumHelper.GetMemberDescription<OrderTaxType>(raldalinConfig.OrderTaxType),
                Erec = new { Erec = erec, Ename = eName },
                Brec = new { Brec = brec, BName = bName },
                Krec = new { Krec = krec, KName = kName },
                Drec = new { Drec = drec, DName = dName },
                Srec = new { Srec = srec, SName = styleName, StypeID = StypeID, IsShow = RaldalinModuleXMLHelper.Instance().IsContainsSetItem("IsStype") },
                dlyFeePrec = new { dlyFeePrec = raldalinConfig.extCfg.dlyFeePrec, Name = odlyFeePrecName, IsShow = true, IsOpen = !string.IsNullOrEmpty(raldalinConfig.extCfg.dlyFeePrec) },
                extendedConfigs = extendedConfigs,
                raldalinExtConfigs = raldalinConfig.ExtInfo,
                isSyncOrder = raldalinConfig.isSyncOrder,
                isSyncOrderCallBack = raldalinConfig.isSyncOrderCallBack,
                isSyncWaveOrder = raldalinConfig.isSyncWaveOrder,
                isSyncCancel = raldalinConfig.extCfg.isSyncCancel == 1,
                isSyncReturnedOrder = raldalinConfig.extCfg.isSyncReturnedOrder,
                isSyncReturnedOrderCallBack = raldalinConfig.extCfg.isSyncReturnedOrderCallBack,
                orderState = raldalinConfig.orderState,
                authorityText = LoginUser.GetLoginShop.EcshopAuthorityText
            };
            write(result);
        }

        public void SaveBillConfig()
        {
            var masterDb = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalinConfig = GetRaldalinConfig();
            var dbRaldalinConfig = (RaldalinConfig)raldalinConfig.Clone();
            dbRaldalinConfig.shopID = LoginUser.getLoginShopId;
            #region 订单配置更新
            // Record IDs are stored as posted, without a lookup. GetBillConfigInfo later blanks
            // any that no longer resolve.
            dbRaldalinConfig.Erec = WebHelper.GetRequestParam("Erec");
            dbRaldalinConfig.Brec = WebHelper.GetRequestParam("Brec");
            dbRaldalinConfig.Krec = WebHelper.GetRequestParam("Krec");
            dbRaldalinConfig.Drec = WebHelper.GetRequestParam("Drec");
            // V3 and V1 shops do not take Srec from the request. It comes from the ERP S type with
            // ID "00001", falling back to "2" when that type is missing or its Srec is not
            // positive. Example: Srec 5 → "5". No S type → "2".
            if (LoginUser.IsV3() || LoginUser.IsV1())
            {
                var stype = SyncFactory.GetConfig(LoginUser.getLoginShopId.ToString()).GetStypeInfoBySTypeID(masterDb, "00001");
                dbRaldalinConfig.Srec = stype != null && stype.Srec > 0 ? stype.Srec.ToString() : "2";
            }
            else
            {
                dbRaldalinConfig.Srec = WebHelper.GetRequestParam("Srec");
            }
            // For CM or GM shops the stored freight rule value is deleted before the new extended
            // values are saved.
            if (LoginUser.IsCM() || LoginUser.IsGM())
            {
                new RaldalinDal().DeleteRaldalinExtConfigValue(masterDb, LoginUser.getLoginShopId, EnumIdentification.RaldalinExtFreightCalculateRule.ToString());
            }
            #endregion
            var raldalinDal = new RaldalinDal();
            //保存其他配置
            string erpType = WebConfigHelper.GetappSettings(LoginUser.getLoginShopId.ToString(), "erpType");
            var extendedConfigs = WebHelper.GetRequestParam("extendedConfig").ParseFormJson<List<ExtendedConfig>>();
            var settingExtendedConfigs = ExtendedConfig.Get(erpType);
            List<RaldalinExtConfig> raldalinExtConfigs = null;
            // The join keeps only identifications defined for the shop's erpType. Values are
            // stored as posted, including null.
            if (extendedConfigs != null && settingExtendedConfigs != null)
                raldalinExtConfigs = (from curExtendedConfig in settingExtendedConfigs
                                 join pageExtendedConfig in extendedConfigs
                                 on curExtendedConfig.Identification equals pageExtendedConfig.Identification
                                 select new RaldalinExtConfig()
                                 {
                                     KeyValue = pageExtendedConfig.Value,
                                     KeyWord = curExtendedConfig.Identification,
                                     ShopId = dbRaldalinConfig.shopID,
                                     KeyDesc = curExtendedConfig.Descript,
                                 }).ToList();

            // The ES-modifiable value is cleared unless the authority's isSyncOrderModify is "1".
            // When the authority JSON does not parse, the posted value is kept.
            if (raldalinExtConfigs != null && raldalinExtConfigs.Find(p => p.KeyWord == EnumIdentification.RaldalinExtConfigESModifiable.ToString()) is RaldalinExtConfig tempExtConifg)
            {
                var raldalinAuthonty = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();
                if (null != raldalinAuthonty && raldalinAuthonty.isSyncOrderModify != "1")
                {
                    tempExtConifg.KeyValue = "";
                }
            }
            if (raldalinExtConfigs != null && raldalinExtConfigs.Find(x => x.KeyWord == EnumIdentification.MultiBillSplitType.ToString()) is RaldalinExtConfig raldalinExtConfig)
            {
                // A change counts only when a non-empty split type is already stored and the
                // posted one differs. The first value may always be set freely.
                if (raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.MultiBillSplitType.ToString()) is RaldalinExtConfig curExtConfig
                    && !string.IsNullOrEmpty(curExtConfig.KeyValue)
                    && raldalinExtConfig.KeyValue != curExtConfig.KeyValue)
                {
                    // The split type cannot change while the master still has orders not yet
                    // called back. The error is written and the method returns before any save.
                    if (new RaldalinOrderDal().GetUnCallBackCount(masterDb, LoginUser.getLoginShopId) > 0)
                    {
                        writeError(1, "订单还未回写完成前不可以切换单据是否拆单");
                        return;
                    }
                }
            }
            // Extended values are saved only when the config update succeeds.
            if (raldalinDal.UpdateConfig(masterDb, dbRaldalinConfig) && raldalinExtConfigs != null)
            {
                raldalinDal.SaveExtConfig(masterDb, raldalinExtConfigs);
            }

            write(1);
        }
        private List<CustomFieldData> GetCustomField(IDataBase db ,int shop)
        {
            try
            {
                // The list is cached per session under "CustomField". Only a non-empty cached list
                // is reused.
                var field = WebHelper.GetSession<List<CustomFieldData>>("CustomField");
                if (field != null && field.Count > 0)
                {
                    return field;
                }
                field = SyncFactory.GetConfig(shop.ToString()).GetCustomFieldDataHeader(db,"");
                if (field == null)
                {
                    field = new List<CustomFieldData>();
                }
                // Inserts a placeholder entry with an empty DataField at the top so the dropdown
                // starts with a "please select" choice. It also means the cached list is never
                // empty, so later calls reuse it.
                field.Insert(0, new CustomFieldData() { DataField = "", Label = "请选择" });
                WebHelper.SetSession<List<CustomFieldData>>("CustomField", field);
                return field;
            }
            catch (Exception)
            {
                // Any failure while reading the session or the ERP gives null. The caller
                // substitutes an empty list.
                return null;
            }
        }
        /// <summary>
        /// 获取基础资料同步配置信息
        /// </summary>
        public  void GetBaseInfoSyncConfig()
        {
            var shop = LoginUser.GetLoginShop;
            // The authority comes from the current login shop. The stored config's Authority is
            // the copy saved when the switches were last reconciled.
            Authority author = shop.EcshopAuthorityText.ParseFormJson<Authority>();//缓存权限

            var raldalinConfig = GetRaldalinConfig();//数据库权限
            var raldalinDal = new RaldalinDal();
            var dbManager = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The raw JSON strings are compared, so any textual difference triggers
            // reconciliation, even one that parses to the same flags.
            if (shop.EcshopAuthorityText != raldalinConfig.Authority)
            {
                //保存最新的权限
                Authority oldAuthor = raldalinConfig.Authority.ParseFormJson<Authority>();
                raldalinConfig.Authority = shop.EcshopAuthorityText;
                //权限有配置变化，需要把开关关闭
                if (oldAuthor.isSyncProduct != author.isSyncProduct)
                {
                    raldalinConfig.isSyncProduct = (int)ProductTypeEnum.不同步;
                }
                if (oldAuthor.isSyncUpdateProduct != author.isSyncUpdateProduct)
                {
                    raldalinConfig.isSyncUpdateProduct = false;
                }
                if (oldAuthor.isSyncDeleteProduct != author.isSyncDeleteProduct)
                {
                    raldalinConfig.isSyncDeleteProduct = false;
                }
                if (oldAuthor.isSyncProductStatus != author.isSyncProductStatus)
                {
                    raldalinConfig.isSyncProductStatus = false;
                }
                if (oldAuthor.isSyncStorage != author.isSyncStorage)
                {
                    raldalinConfig.isSyncStorage = false;
                }
                if (oldAuthor.isSyncUpdateStorage != author.isSyncUpdateStorage)
                {
                    raldalinConfig.isSyncUpdateStorage = false;
                }
                if (oldAuthor.isSyncDeleteStorage != author.isSyncDeleteStorage)
                {
                    raldalinConfig.isSyncDeleteStorage = false;
                }
                if (oldAuthor.isSyncOrder != author.isSyncOrder)
                {
                    raldalinConfig.isSyncOrder = false;
                }
                if (oldAuthor.isSyncOrderCallBack != author.isSyncOrderCallBack)
                {
                    raldalinConfig.isSyncOrderCallBack = false;
                }
                if (oldAuthor.isSyncStock != author.isSyncStock)
                {
                    raldalinConfig.isSyncStock = false;
                }
                if (oldAuthor.isSyncCustomer != author.isSyncCustomer)
                {
                    raldalinConfig.isSyncCustomer = (int)CustomerTypeEnum.不同步;
                }
                if (oldAuthor.isSyncUpdateCustomer != author.isSyncUpdateCustomer)
                {
                    raldalinConfig.isSyncUpdateCustomer = false;
                }
                if (oldAuthor.isSyncDeleteCustomer != author.isSyncDeleteCustomer)
                {
                    raldalinConfig.isSyncDeleteCustomer = false;
                }
                if (oldAuthor.isSyncSupplier != author.isSyncSupplier)
                {
                    raldalinConfig.isSyncSupplier = false;
                }
                if (oldAuthor.isSyncDeleteSupplier != author.isSyncDeleteSupplier)
                {
                    raldalinConfig.isSyncDeleteSupplier = false;
                }
                if (oldAuthor.isSyncUpdateSupplier != author.isSyncUpdateSupplier)
                {
                    raldalinConfig.isSyncUpdateSupplier = false;
                }
                if (oldAuthor.isSyncEmployee != author.isSyncEmployee)
                {
                    raldalinConfig.isSyncEmployee = false;
                }
                if (oldAuthor.isSyncUpdateEmployee != author.isSyncUpdateEmployee)
                {
                    raldalinConfig.isSyncUpdateEmployee = false;
                }
                if (oldAuthor.isSyncDeleteEmployee != author.isSyncDeleteEmployee)
                {
                    raldalinConfig.isSyncDeleteEmployee = false;
                }
                if (oldAuthor.isSyncWaveOrder != author.isSyncWaveOrder)
                {
                    raldalinConfig.isSyncWaveOrder = false;
                }
                // When extCfg is missing, a fresh default is created and the price trace, cancel
                // and return-order checks are skipped.
                if (null == raldalinConfig.extCfg)
                {
                    raldalinConfig.extCfg = new RaldalinConfigExtcfg();
                }
                else
                {
                    if (oldAuthor.isSyncPriceTrace != author.isSyncPriceTrace)
                    {
                        raldalinConfig.extCfg.isSyncPriceTrace = 0;
                    }
                    if (oldAuthor.isSyncCancel != author.isSyncCancel)
                    {
                        raldalinConfig.extCfg.isSyncCancel = 0;
                    }
                    if (oldAuthor.isSyncReturnedOrder != author.isSyncReturnedOrder)
                    {
                        raldalinConfig.extCfg.isSyncReturnedOrder = false;
                    }
                    if (oldAuthor.isSyncReturnedOrderCallBack != author.isSyncReturnedOrderCallBack)
                    {
                        raldalinConfig.extCfg.isSyncReturnedOrderCallBack = false;
                    }
                }
                // The new authority and the switches turned off are persisted. The operation log
                // is written whatever UpdateConfig returns.
                raldalinDal.UpdateConfig(dbManager, raldalinConfig);
                writeOptLog(dbManager, raldalinConfig);
            }

            // The response reflects the reconciled values, so switches closed just now already
            // show as off.
            var result = new
            {
                isSyncProduct = raldalinConfig.isSyncProduct,
                isSyncUpdateProduct = raldalinConfig.isSyncUpdateProduct,
                isSyncDeleteProduct = raldalinConfig.isSyncDeleteProduct,
                isSyncCustomer = raldalinConfig.isSyncCustomer,
                isSyncUpdateCustomer = raldalinConfig.isSyncUpdateCustomer,
                isSyncDeleteCustomer = raldalinConfig.isSyncDeleteCustomer,
                isSyncStorage = raldalinConfig.isSyncStorage,
                isSyncUpdateStorage = raldalinConfig.isSyncUpdateStorage,
                isSyncDeleteStorage = raldalinConfig.isSyncDeleteStorage,
                isSyncStock = raldalinConfig.isSyncStock,
                isSyncSupplier = raldalinConfig.isSyncSupplier,
                isSyncUpdateSupplier = raldalinConfig.isSyncUpdateSupplier,
                isSyncDeleteSupplier = raldalinConfig.isSyncDeleteSupplier,
                isSyncEmployee = raldalinConfig.isSyncEmployee,
                isSyncUpdateEmployee = raldalinConfig.isSyncUpdateEmployee,
                isSyncDeleteEmployee = raldalinConfig.isSyncDeleteEmployee,
                MultiBillSplitType = raldalinConfig.MultiBillSplitType.ToString(),
                ErPType = ErpVersion.GetErpType(LoginUser.getLoginShopId.ToString()).ToString(),
                author = author,
                queryCustomerField = RaldalinModuleXMLHelper.Instance().customFieldList,
                extendedConfig = raldalinConfig.ExtInfo
            };
            write(result);
        }

        /// <summary>
        /// 记录操作日志
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">配置</param>
        private void writeOptLog(IDataBase db, RaldalinConfig cfg)
        {
            // The log body is a clone with appSecret and AccessToken blanked on the clone, so the
            // serialized config omits them while cfg keeps its values.
            var log = new RaldalinOperationLogDal();
            var logCfg = (RaldalinConfig)cfg.Clone();
            logCfg.appSecret = "";
            logCfg.AccessToken = "";
            // Entries are tagged keyword "AuthorityChanged" in module "config", with a fixed IP
            // and empty paths, since no web request details are captured here.
            var opt = new RaldalinOperationLog
            {
                shopId = cfg.shopID,
                keyword = "AuthorityChanged",
                module = "config",
                createTime = DateTime.Now,
                webPath = "",
                rawUrl = "",
                IP = "0.0.0.0",
                OperationInfo = "监测到权限变化，同步开关配置自动关闭",
                reqbody = logCfg.GetJsonByObj()
            };
            log.AddLog(db, opt);
        }


        public  void SaveBaseInfoSyncConfig()
        {
            var model = WebHelper.GetRequestParam("model").ParseFormJson<SetUpBaseInfoSyncSetting>();

            if (model == null)
            {
                throw new ApiException("参数不合法");
            }
            var shopid = LoginUser.getLoginShopId;
            var masterDb = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
            var raldalinDal = new RaldalinDal();
            // Loads the config directly through the DAL by shop ID instead of through the
            // inherited helper.
            var raldalinConfig = raldalinDal.GetRaldalinConfig(masterDb, shopid.ToString());
            var dbRaldalinConfig = (RaldalinConfig)raldalinConfig.Clone();
            dbRaldalinConfig.shopID = shopid;
            // Turning multi-goods matching on forces every product sync switch off. Saving with it
            // off deletes the shop's existing multi-product relations on each save.
            if (model.isOpenMatchMutiGoods)
            {
                model.isSyncProduct = 0;
                model.isSyncUpdateProduct = false;
                model.isSyncDeleteProduct = false;
                model.isSyncProductStatus = false;
            }
            else
            {
                raldalinDal.DeleteMutiProductRelation(masterDb, shopid);
            }

            dbRaldalinConfig.isSyncProduct = model.isSyncProduct;
            dbRaldalinConfig.isSyncUpdateProduct = model.isSyncUpdateProduct;
            dbRaldalinConfig.isSyncDeleteProduct = model.isSyncDeleteProduct;
            dbRaldalinConfig.isSyncProductStatus = model.isSyncProductStatus;

            dbRaldalinConfig.isSyncCustomer = model.isSyncCustomer;
            dbRaldalinConfig.isSyncUpdateCustomer = model.isSyncUpdateCustomer;
            dbRaldalinConfig.isSyncDeleteCustomer = model.isSyncDeleteCustomer;
            dbRaldalinConfig.isSyncStorage = model.isSyncStorage;
            dbRaldalinConfig.isSyncUpdateStorage = model.isSyncUpdateStorage;
            dbRaldalinConfig.isSyncDeleteStorage = model.isSyncDeleteStorage;
            dbRaldalinConfig.isSyncStock = model.isSyncStock;
            dbRaldalinConfig.isSyncSupplier = model.isSyncSupplier;
            dbRaldalinConfig.isSyncUpdateSupplier = model.isSyncUpdateSupplier;
            dbRaldalinConfig.isSyncDeleteSupplier = model.isSyncDeleteSupplier;
            dbRaldalinConfig.isSyncEmployee = model.isSyncEmployee;
            dbRaldalinConfig.isSyncUpdateEmployee = model.isSyncUpdateEmployee;
            dbRaldalinConfig.isSyncDeleteEmployee = model.isSyncDeleteEmployee;

            // A missing field list is treated as empty, which stores an empty queryCustomerField
            // value.
            if(model.customerField== null)
            {
                model.customerField = new List<string>(); 
            }

            // Keeps only codes known to the module's customFieldList, in the module's order.
            // Example: module [A, B, C], posted [C, X, A] → "A,C".
            var modelCustomerField = (from i in RaldalinModuleXMLHelper.Instance().customFieldList where model.customerField.Contains(i.Code) select i).ToList();
            // These seven settings are built on the server rather than taken from a posted list.
            // Booleans become text through ToIntByBoolean.
            var settingExtendedConfigs = new List<ExtendedConfig>()
                {
                    new ExtendedConfig { Identification = EnumIdentification.queryCustomerField.ToString(), Value = modelCustomerField!=null && modelCustomerField.Any()? string.Join(",", modelCustomerField.Select(i => i.Code)):"" },
                    new ExtendedConfig { Identification = EnumIdentification.RaldalinExtConfigProductNameFormat.ToString(), Value = model.productNameFormat },
                    new ExtendedConfig { Identification = EnumIdentification.RaldalinExtConfigStockSyncType.ToString(), Value = model.StockSyncType },
                    new ExtendedConfig { Identification = EnumIdentification.RaldalinExtConfigintegerCustomerType.ToString(), Value = model.SyncCustomerType },
                    new ExtendedConfig { Identification = EnumIdentification.RaldalinExtConfigIsOpenMatchMutiGoods.ToString(), Value = model.isOpenMatchMutiGoods.ToIntByBoolean()+"" },
                    new ExtendedConfig { Identification = EnumIdentification.RaldalinExtIsSyncCustomerOrderLastTimeSP.ToString(), Value = model.isSyncCustomerOrderLastTime.ToIntByBoolean()+"" },
                    new ExtendedConfig { Identification = EnumIdentification.RaldalinExtStockSyncUnit.ToString(), Value = model.StockSyncUnitType }
                };

            string erpType = WebConfigHelper.GetappSettings(shopid.ToString(), "erpType");
            var settingExtendedConfigs2 = ExtendedConfig.Get(erpType);
            List<RaldalinExtConfig> extList = null;
            // The join keeps only those of the seven keys that are defined for the shop's erpType.
            // Null or empty values are stored as an empty string.
            if (settingExtendedConfigs != null && settingExtendedConfigs2 != null)
                extList = (from curExtendedConfig in settingExtendedConfigs2
                           join pageExtendedConfig in settingExtendedConfigs
                           on curExtendedConfig.Identification equals pageExtendedConfig.Identification
                           select new RaldalinExtConfig()
                           {
                               KeyValue = string.IsNullOrEmpty(pageExtendedConfig.Value) ? "" : pageExtendedConfig.Value,
                               KeyWord = curExtendedConfig.Identification,
                               ShopId = dbRaldalinConfig.shopID,
                               KeyDesc = curExtendedConfig.Descript,
                           }).ToList();

            // The response is UpdateConfig's boolean. Extended values are saved only when it is
            // true.
            var result = raldalinDal.UpdateConfig(masterDb, dbRaldalinConfig);
            if (result && extList != null)
            {
                raldalinDal.SaveExtConfig(masterDb, extList);
            }
            write(result);
        }

        /// <summary>
        /// 变更用户类型时需要显示密码并删除客户类型，并删除已生成的客户。
        /// </summary>
        public void SwitchCustomerType()
        {
            var password = WebHelper.GetRequestParam("password");
            // An empty or whitespace password is rejected before any database or login call.
            if (string.IsNullOrWhiteSpace(password))
            {
                writeError(-1, "密码为空");
                return;
            }

            var masterDb = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalinDal = new RaldalinDal();
            var raldalinConfig = raldalinDal.GetRaldalinConfig(masterDb, LoginUser.getLoginShopId.ToString());
            CoreAPI api = new CoreAPI();
            // The password is checked by logging in again as the current user. A code other than 0
            // means it is wrong, and nothing is changed.
            var loginResult = api.Login(LoginUser.getInfo.UserName, password);
            if(loginResult.code != 0)
            {
                writeError(-1, "登录密码不正确");
                return;
            }

            // Customer sync must be off and saved first. Any of create, update or delete still on
            // blocks the switch.
            if (raldalinConfig.isSyncDeleteCustomer || raldalinConfig.isSyncCustomer > 0 || raldalinConfig.isSyncUpdateCustomer)
            {
                writeError(-1, "请先关闭客户自动同步功能并点击保存，保存成功后再次尝试切换客户类型！");
                return;
            }

            // The customer item ID and tag ID extended values are reset to empty, with KeyDesc
            // taken from each enum member's description.
            List<RaldalinExtConfig> extList = new List<RaldalinExtConfig>();
            extList.Add(new RaldalinExtConfig()
            {
                ShopId = LoginUser.getLoginShopId,
                KeyWord = EnumIdentification.RaldalinExtConfigItemId.ToString(),
                KeyValue = "",
                KeyDesc = EnumHelper.GetMemberDescription<EnumIdentification>(EnumIdentification.RaldalinExtConfigItemId)
            });
            extList.Add(new RaldalinExtConfig()
            {
                ShopId = LoginUser.getLoginShopId,
                KeyWord = EnumIdentification.RaldalinExtConfigTagID.ToString(),
                KeyValue = "",
                KeyDesc = EnumHelper.GetMemberDescription<EnumIdentification>(EnumIdentification.RaldalinExtConfigTagID)
            });
            // The steps run in order: extended values cleared, customer base data deleted,
            // customer sync relations deleted, custom price trace rows deleted. Each step runs
            // without checking the one before.
            raldalinDal.SaveExtConfig(masterDb, extList);
            //删除基础资料
            raldalinDal.DeleteRaldalinCustomer(masterDb, LoginUser.getLoginShopId);
            //删除关系
            raldalinDal.DeleteRaldalinSyncCustomer(masterDb, LoginUser.getLoginShopId);
            //删除自定义价格
            new RaldalinPriceTraceDal().DeleteRaldalinPriceTrace(masterDb, LoginUser.getLoginShopId);
            write(true);
        }

        /// <summary>
        /// 检查密码与当前登录用户的密码是否一致
        /// </summary>
        public void CheckPassword()
        {
            // Runs the same password check as SwitchCustomerType and changes nothing, answering
            // true when the password matches.
            var password = WebHelper.GetRequestParam("password");
            if (string.IsNullOrWhiteSpace(password))
            {
                writeError(-1, "密码为空");
                return;
            }
            CoreAPI api = new CoreAPI();
            var loginResult = api.Login(LoginUser.getInfo.UserName, password);
            if (loginResult.code != 0)
            {
                writeError(-1, "登录密码不正确");
                return;
            }

            write(true);
        }
    }
}
