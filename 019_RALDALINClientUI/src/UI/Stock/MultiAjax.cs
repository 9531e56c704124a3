/*
 * Serves the stock and storage pages of the client UI as an AJAX endpoint. handler reads the "mth"
 * request parameter, lowercases it and dispatches to one action. Each action method resolves the
 * logged-in shop id from LoginUser, opens that shop's database, and normally ends by writing a
 * JSON object through WebHelper.ResponseWrite or the base class write helpers. The actions read or
 * change ERP-to-shop storage relations, stock matching lists, supply rules and the
 * AssociatedDepots exclusion list, many of them gated by flags in the shop's RaldalinConfig. Three
 * public methods form a staged flow that shares two per-shop SQLite cache entries: synced shop
 * storage ids are cached first, then turned into deleted ids, and then used to mark relations.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.UI.UI.Stock
{
    /// <summary>
    /// 仓库关系
    /// </summary>
    public class MultiAjax : MultiBaseHandler
    {
        /// <summary>
        /// Cache key under which GetAllEcShopStorageId stores the synced shop storage ids and
        /// GetDeletedStorageIdList reads them back; every cache call also passes the shop id, so
        /// each shop has its own entry.
        /// </summary>
        private const string ALLECSHOPSTORAGEIDCACHEKEY = "all_ecshop_storageid_cache_key";
        /// <summary>
        /// Cache key for the deleted storage id list, written by GetDeletedStorageIdList and read
        /// by LogicDeleteRaldalinStorageRelationByEcShopStorageId.
        /// </summary>
        private const string ECSHOPDELETEDSTORAGEIDCACHEKEY = "ecshop_deleted_storageid_cache_key";
        /// <summary>
        /// The action name is lowercased before matching, so the request may use any casing; a
        /// value that matches no case falls through the switch and writes no response at all.
        /// </summary>
        public override void handler(System.Web.HttpContext context)
        {
            string method = WebHelper.GetRequestParam("mth").ToLower();
            switch (method)
            {
                case "geterpstorage"://获取erp仓库
                    GetErpStorage();
                    break;
                case "closestoragerelations"://忽略仓库接口
                    CloseStorageRelations();
                    break;
                case "getecshopstorage"://获取商城仓库接口
                    GetEcShopStorage();
                    break;
                case "checkecshopstorage"://检查商城仓库是否存在
                    CheckEcShopStorage();
                    break;
                case "setstoragerelations":
                    SetStorageRelations();
                    break;
                case "getstockcannot"://获取商品库存待匹配接口
                    GetStockCanNot();
                    break;
                case "getstockcan"://获取商品关联关系接口
                    GetStockCan();
                    break;
                case "getstypelist"://获取商品要货规则
                    GetSTypeList();
                    break;
                case "addqctstypedefaultstock"://新增商品要货规则
                    AddRaldalinStypeDefaultStock();
                    break;
                case "deleteqctstypedefaultstock"://删除商品要货规则
                    DeleteRaldalinStypeDefaultStock();
                    break;
                // Maps to SyncStock, which syncs the single StockInfo posted by the page, not to
                // the batch sync in SyncBatchStock.
                case "syncstock":
                    SyncStock();
                    break;
                case "getstockalready":
                    GetStockAlready();
                    break;
                case "getstoragecan":
                    GetStorageCan();
                    break;
                case "getstoragecannot":
                    GetStorageCanNot();
                    break;
                case "resetstoragecannot":
                    resetStorageCanNot();
                    break;
                case "resetstoragetime":
                    resetStorageTime();
                    break;
            }
        }

        /// <summary>
        /// 获取仓库接口
        /// </summary>
        private void GetErpStorage()
        {
            //仓库代码  
            string EcShopStorageNo = WebHelper.GetRequestParam("EcShopStorageNo");
            //仓库名称  
            string EcShopStorageName = WebHelper.GetRequestParam("EcShopStorageName");
            //关联类型
            string RelationsType = WebHelper.GetRequestParam("RelationsType");
            //类别
            string StypeType = WebHelper.GetRequestParam("StypeType");
            //页码  
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            //每页条数  
            int pageSize = 15;
            // Filled by the out parameter of GetRaldalinStorageRelations and returned as total.
            int rowCount;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IStock data = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            var config = GetMasterRaldalinConfig();
            // GetErpDeleteRaldalinStorageRelations runs only when isSyncDeleteStorage is false,
            // and it runs before the page query, so any changes it makes to the relations are
            // already visible in the list read below.
            if (!config.isSyncDeleteStorage)
            {
                data.GetErpDeleteRaldalinStorageRelations(db, LoginUser.getLoginShopId);
            }
            var shopId = LoginUser.getLoginShopId;
            //获取数据
            List<RaldalinStorageRelations> list = data.GetRaldalinStorageRelations(db, EcShopStorageNo, EcShopStorageName, RelationsType, StypeType, shopId, pageCurrent, pageSize, out rowCount);

            // The response field pageCurrent carries pageSize (15), not the requested page;
            // IsSyncStorage and IsA8 are sent so the page can adapt its controls.
            var jsonObj = new { pageCurrent = pageSize, total = rowCount, data = list, IsSyncStorage = config.isSyncStorage,IsA8=LoginUser.IsA8() };
            WebHelper.ResponseWrite(jsonObj.GetJsonByObj(), true);
        }
        /// <summary>
        ///  忽略仓库接口
        /// </summary>
        private void CloseStorageRelations()
        {
            // The ID arrives as a raw string and is passed unchanged to ClearStorageRelations,
            // scoped to the session shop; the boolean outcome is echoed as result.
            string ID = WebHelper.GetRequestParam("ID");
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalin = new RaldalinDal();
            var result = raldalin.ClearStorageRelations(db, ID, LoginUser.getLoginShopId);
            var set = new { result = result };
            WebHelper.ResponseWrite(set.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取商城仓库接口
        /// </summary>
        private void GetEcShopStorage()
        {
            //仓库代码  
            string EcShopStorageNo = WebHelper.GetRequestParam("EcShopStorageNo");
            //仓库名称  
            string EcShopStorageName = WebHelper.GetRequestParam("EcShopStorageName");
            //页码  
            string pageCurrent = WebHelper.GetRequestParam("pageCurrent");
            //每页条数  
            int pageSize = 10;

            // Reads the shop-side storages from the remote service API, built from the login
            // user's app secret, access token and shop id, rather than from the local database.
            RaldalinServiceAPI api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.getInfo.AccessToken, LoginUser.getLoginShopId);
            var condition = new Dictionary<string, string>();
            condition["storageNo"] = EcShopStorageNo;
            condition["storageName"] = EcShopStorageName;
            // The page number is forwarded as the raw request string; this list uses a page size
            // of 10, while the other lists here use 15.
            condition["page"] = pageCurrent;
            condition["pageSize"] = pageSize.ToString();
            var relsult = api.GetStorageList(condition);
            // If the API returns no result object, the null-conditional fallbacks give a total of
            // "0" and an empty list, so the page gets an empty grid instead of null.
            var set = new { pageCurrent = pageSize, total = relsult.result?.total ?? "0", data = relsult.result?.storageList ?? new List<StorageModel>() };
            WebHelper.ResponseWrite(set.GetJsonByObj(), true);
        }
        /// <summary>
        /// 检查商城仓库是否存在
        /// </summary>
        private void CheckEcShopStorage()
        {
            string EcShopStorageID = WebHelper.GetRequestParam("EcShopStorageID");
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalin = new RaldalinDal();
            // Answers with whatever CheckEcShopStorage reports for this shop storage id within the
            // session shop.
            var set = new { result = raldalin.CheckEcShopStorage(db, EcShopStorageID, LoginUser.getLoginShopId) };
            WebHelper.ResponseWrite(set.GetJsonByObj(), true);
        }
        /// <summary>
        /// 关联仓库ajax
        /// </summary>
        private void SetStorageRelations()
        {
            var relationModel = new RaldalinStorageRelations();
            // A missing or non-numeric ErpStorageID becomes 0 through ToInt(0).
            relationModel.ErpStorageID = WebHelper.GetRequestParam("ErpStorageID").ToInt(0);
            relationModel.ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            relationModel.ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            relationModel.EcShopStorageID = WebHelper.GetRequestParam("EcShopStorageID");
            relationModel.EcShopStorageNo = WebHelper.GetRequestParam("EcShopStorageNo");
            relationModel.EcShopStorageName = WebHelper.GetRequestParam("EcShopStorageName");
            // Type is not part of the model and is handed to SetStorageRelations unchanged.
            string type = WebHelper.GetRequestParam("Type");
            // The shop id always comes from the session, never from the request.
            relationModel.ShopID = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalin = new RaldalinDal();
            var result = raldalin.SetStorageRelations(db, relationModel, type);
            // Only a successful save resets the shop's storage time to "0"; this is the same reset
            // that resetStorageTime performs.
            if (result)
            {
                raldalin.UpdateStorageTime(db, relationModel.ShopID, "0");
            }
            var set = new { result = result };
            WebHelper.ResponseWrite(set.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取仓库关联接口
        /// </summary>
        private void GetStorageCan()
        {
            //仓库代码  
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            //仓库名称  
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            //页码  
            var pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            //每页条数  
            int pageSize = 15;
            // Starts at 1 so the response still has a total of 1 when the query below is skipped.
            int rowCount = 1;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // Reads the config straight from the shop database through RaldalinDal, whereas
            // GetStorageCanNot uses GetMasterRaldalinConfig.
            RaldalinConfig raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            IStock data = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            // The matched list is queried only when at least one of the add, update or delete
            // storage sync flags is set; each flag is compared with == true, so only an explicit
            // true enables it.
            if (raldalinConfig.isSyncStorage == true || raldalinConfig.isSyncUpdateStorage == true || raldalinConfig.isSyncDeleteStorage == true)
            {
                list = data.GetStorageCan(db, ErpStorageNo, ErpStorageName, shopId, pageCurrent, pageSize, out rowCount);
            }
            else
            {
                // With all three flags off, data is serialized as null and IsSyncStorage as false.
                list = null;
            }
            var set = new { pageCurrent = pageSize, total = rowCount, data = list, IsSyncStorage = raldalinConfig.isSyncStorage == true || raldalinConfig.isSyncUpdateStorage == true || raldalinConfig.isSyncDeleteStorage == true };
            WebHelper.ResponseWrite(set.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取仓库未关联接口
        /// </summary>
        private void GetStorageCanNot()
        {
            //仓库代码  
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            //仓库名称  
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            //原因类型
            string ReasonType = WebHelper.GetRequestParam("ReasonType");
            //页码  
            var pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            //每页条数  
            int pageSize = 15;
            int rowCount = 1;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            IStock data = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            // With every storage sync flag off, it answers early with null data and pageCount 1;
            // this response shape has no IsSyncStorage field.
            if (raldalinConfig.isSyncStorage != true && raldalinConfig.isSyncUpdateStorage != true && raldalinConfig.isSyncDeleteStorage != true)
            {
                list = null;
                var datass = new { pageSize = pageSize, pageCount = rowCount, data = list };
                WebHelper.ResponseWrite(datass.GetJsonByObj(), true);
                return;
            }
            // Builds the comma list of reason codes to query: 4 and 5 are always included, and 1,
            // 2 and 3 are added per enabled flag. For example, with add and delete on and update
            // off, the list is "4,5,1,3".
            var syncOperation = "4,5";
            if (raldalinConfig.isSyncStorage == true)
            {
                syncOperation += ",1";
            }
            if (raldalinConfig.isSyncUpdateStorage == true)
            {
                syncOperation += ",2";
            }
            if (raldalinConfig.isSyncDeleteStorage == true)
            {
                syncOperation += ",3";
            }
            // A specific ReasonType ("0" and empty both mean all) that is not in the enabled list
            // gets null data. For example, "2" while update sync is off returns nothing.
            if (ReasonType != "0" && ReasonType != "" && !syncOperation.Split(',').Contains(ReasonType))
            {
                list = null;
                var datass = new { pageSize = pageSize, pageCount = rowCount, data = list };
                WebHelper.ResponseWrite(datass.GetJsonByObj(), true);
                return;
            }
            // A valid specific ReasonType narrows the query to that single code.
            if (ReasonType != "0" && ReasonType != "")
            {
                syncOperation = ReasonType;
            }

            list = data.GetStorageCanNot(db, ErpStorageNo, ErpStorageName, syncOperation, shopId, pageCurrent, pageSize, out rowCount);
            // Replaces each row's message with text chosen by its Reason code; rows with reason 5
            // or any other code keep the message the query returned.
            foreach (var e in list)
            {
                if (e.Reason == "1")
                {
                    e.message = "ERP新增的仓库,后台系统已查询到,等待同步中!";
                }
                else if (e.Reason == "2")
                {
                    e.message = "ERP修改的仓库,后台系统已查询到,等待同步中!";
                }
                else if (e.Reason == "3")
                {
                    e.message = "ERP删除的仓库,后台系统已查询到,等待同步中!";
                }
                else if (e.Reason == "4")
                {
                    // For reason 4, the incoming message is embedded inside the brackets, so it
                    // must already hold the ERP-side text when this loop runs.
                    e.message = "ERP重复的仓库,该条信息在ERP中【" + e.message + "】,同步系统将自动排除,请在ERP中修改重复的信息!";
                }
            }
            // Unlike the other lists, this one returns pageSize and pageCount fields, and
            // pageCount holds the row count from the query.
            var set = new { pageSize = pageSize, pageCount = rowCount, data = list, IsSyncStorage = raldalinConfig.isSyncStorage == true || raldalinConfig.isSyncUpdateStorage == true || raldalinConfig.isSyncDeleteStorage == true };
            WebHelper.ResponseWrite(set.GetJsonByObj(), true);
        }

        /// <summary>
        /// Removes the failure record for the given ErpStorageID in the session shop through
        /// DeleteStorageFail, and reports 1 on success or 0 otherwise.
        /// </summary>
        private void resetStorageCanNot()
        {
            string id = WebHelper.GetRequestParam("ErpStorageID");
            var shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var raldalin = new RaldalinDal();
            var setresult = raldalin.DeleteStorageFail(db, id, shopId);
            var aa = new { result = setresult ? 1 : 0 };
            WebHelper.ResponseWrite(aa.GetJsonByObj(), true);
        }

        /// <summary>
        /// 仓库同步
        /// </summary>
        public void syncStorage()
        {
            // Runs the add-storage sync synchronously inside the request; result 1 is written only
            // if TimeCallBack returns, and any exception propagates out of the method.
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            new SyncAddStorage(raldalinConfig).TimeCallBack(raldalinConfig);
            var set = new { result = 1 };
            WebHelper.ResponseWrite(set.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取商品库存未匹配接口
        /// </summary>
        private void GetStockCanNot()
        {
            //商品编号  
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            //仓库代码  
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            //商品名称  
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            //仓库名称  
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            //页码  
            var pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            //每页条数  
            int pageSize = 15;
            // Filled by the out parameter of GetStockCanNot.
            int rowCount;

            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IStock data = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            // Uses GetRaldalinConfig rather than the master config, and only for the IsSyncStock
            // flag; the list query runs whatever that flag is.
            var textConfig = GetRaldalinConfig();

            //获取数据
            List<StockInfo> list = data.GetStockCanNot(db, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopId, pageCurrent, pageSize, out rowCount);

            var dataList = new { pageCurrent = pageSize, total = rowCount, data = list, IsSyncStock = textConfig.isSyncStock };
            WebHelper.ResponseWrite(dataList.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取商品库存关联接口
        /// </summary>
        private void GetStockCan()
        {
            //商品编号  
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            //仓库代码  
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            //商品名称  
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            //仓库名称  
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            //页码  
            var pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            //每页条数  
            int pageSize = 15;

            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var raldalinConfig = GetMasterRaldalinConfig();
            IStock data = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            //根据接口分页统一返回
            QueryStockCanParam queryStockCanParam = new QueryStockCanParam();
            queryStockCanParam.ErpProductNo = ErpProductNo;
            queryStockCanParam.ErpProductName = ErpProductName;
            queryStockCanParam.ErpStorageNo = ErpStorageNo;
            queryStockCanParam.ErpStorageName = ErpStorageName;
            // The master config's StorageTime is passed into the query alongside the search
            // filters.
            queryStockCanParam.StorageTime = raldalinConfig.StorageTime;
            queryStockCanParam.shopID = shopId;
            queryStockCanParam.pageCurrent = pageCurrent;
            queryStockCanParam.pageSize = pageSize;
            //获取数据
            PageResult<List<StockInfo>> list = data.GetStockCan(db, queryStockCanParam);

            // True only when ExtInfo has an entry with keyword E8DynamicType and value All; if
            // ExtInfo is null, the ?. operator makes the comparison null != null, which is false.
            var isExistE8DynamicStockFilterRule = raldalinConfig.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.E8DynamicType.ToString() && x.KeyValue == StockSyncTypeEnum.All.ToString()) != null;

            // IsOpenMatchMutiGoods and the E8 filter flag are passed through so the page can show
            // the matching options.
            var dataList = new { pageCurrent = list.pageSize, total = list.pageCount, data = list.data, totalRecord = list.rowCount, IsSyncStock = raldalinConfig.isSyncStock, IsOpenMatchMutiGoods = raldalinConfig.IsOpenMatchMutiGoods, IsExistE8DynamicStockFilterRule = isExistE8DynamicStockFilterRule };
            WebHelper.ResponseWrite(dataList.GetJsonByObj(), true);
        }

        /// <summary>
        ///  商品库存手动同步接口
        /// </summary>
        private void SyncStock()
        {
            // The data parameter is the JSON of a single StockInfo; if it parses to null,
            // ApiException 3000001 is thrown before the database is opened.
            StockInfo stock = (WebHelper.GetRequestParam("data")).ParseFormJson<StockInfo>();
            if (stock == null)
            {
                throw new Client.UI.API.ApiException(3000001);
            }
            var shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal raldalin = new RaldalinDal();

            // Reads the config fresh from the shop database, and the same config is given both to
            // the SyncStorage constructor and to SetStock.
            RaldalinConfig config = raldalin.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            List<StockInfo> st = new List<StockInfo>();
            st.Add(stock);

            // SetStock takes a list, so the single posted item is wrapped in a one-element list;
            // its return value is sent back as arg.
            var result = (new SyncStorage(config)).SetStock(db, st, config, shopId);
            var jsonobj = new { arg = result };
            WebHelper.ResponseWrite(jsonobj.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取商品库存已关联接口
        /// </summary>
        private void GetStockAlready()
        {
            //商品编号  
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            //仓库代码  
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            //商品名称  
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            //仓库名称  
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            //页码  
            var pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            //每页条数  
            int pageSize = 15;
            // Filled by the out parameter of GetStockAlready.
            int rowCount;

            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IStock data = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            var shopId = LoginUser.getLoginShopId;
            // The master config supplies only the IsSyncStock and IsOpenMatchMutiGoods flags for
            // the response.
            RaldalinConfig textConfig = GetMasterRaldalinConfig();

            //获取数据
            List<StockInfo> list = data.GetStockAlready(db, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopId, pageCurrent, pageSize, out rowCount);

            var dataList = new { pageCurrent = pageSize, total = rowCount, data = list, IsSyncStock = textConfig.isSyncStock, IsOpenMatchMutiGoods = textConfig.IsOpenMatchMutiGoods };
            WebHelper.ResponseWrite(dataList.GetJsonByObj(), true);
        }

        private void resetStorageTime()
        {
            var shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var raldalin = new RaldalinDal();
            // Resets the storage time to "0" and then deletes every stock row of the shop; the
            // reported result reflects only UpdateStorageTime, and the outcome of DeleteAllStock
            // is not checked.
            var setresult = raldalin.UpdateStorageTime(db, shopId, "0");
            raldalin.DeleteAllStock(db, shopId);
            var aa = new { result = setresult ? 1 : 0 };
            WebHelper.ResponseWrite(aa.GetJsonByObj(), true);
        }

        /// <summary>
        /// 商品库存同步
        /// </summary>
        public void SyncBatchStock()
        {
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            object obj = null;
            // Unlike syncStorage, exceptions are caught here: success writes result 0, and failure
            // writes -1 with the exception message.
            try
            {
                new SyncStorage(raldalinConfig).TimeCallBack(raldalinConfig);
                obj = new
                {
                    result = 0
                };
            }
            catch (Exception ex)
            {
                obj = new
                {
                    result = -1,
                    msg = ex.Message
                };
            }
            WebHelper.ResponseWrite(obj.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取商品要货规则接口
        /// </summary>
        private void GetSTypeList()
        {
            ISType data = SyncFactory.GetSType(LoginUser.getLoginShopId.ToString());
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The request body is JSON in the "request" parameter.
            STypeRequest request = (WebHelper.GetRequestParam("request")).ParseFormJson<STypeRequest>();
            // shopId is overwritten with the session shop, so any shop id sent by the client is
            // ignored.
            request.shopId = LoginUser.getLoginShopId;
            // The paged result from GetSTypePageList is serialized as returned.
            WebHelper.ResponseWrite(data.GetSTypePageList(request, db).GetJsonByObj(), true);
        }

        /// <summary>
        /// 新增默认补货设置接口
        /// </summary>
        private void AddRaldalinStypeDefaultStock()
        {
            ISType data = SyncFactory.GetSType(LoginUser.getLoginShopId.ToString());
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // Parsed from the "request" JSON parameter; shopId is then forced to the session shop,
            // as in GetSTypeList.
            AddRaldalinStypeDefaultStockRequest request = (WebHelper.GetRequestParam("request")).ParseFormJson<AddRaldalinStypeDefaultStockRequest>();
            request.shopId = LoginUser.getLoginShopId;
            // The add result from the supply-rule service is written unchanged.
            WebHelper.ResponseWrite(data.AddRaldalinStypeDefaultStock(request, db).GetJsonByObj(), true);
        }

        /// <summary>
        /// 删除默认补货设置接口
        /// </summary>
        private void DeleteRaldalinStypeDefaultStock()
        {
            ISType data = SyncFactory.GetSType(LoginUser.getLoginShopId.ToString());
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // Parsed from the "request" JSON parameter; shopId is then forced to the session shop.
            DeleteRaldalinStypeDefaultStockRequest request = (WebHelper.GetRequestParam("request")).ParseFormJson<DeleteRaldalinStypeDefaultStockRequest>();
            request.shopId = LoginUser.getLoginShopId;
            // The delete result from the supply-rule service is written unchanged.
            WebHelper.ResponseWrite(data.DeleteRaldalinStypeDefaultStock(request, db).GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取已经同步的商城仓库ID列表
        /// </summary>
        public void GetAllEcShopStorageId()
        {
            // This is step one of three. It caches the synced shop storage ids. Next,
            // GetDeletedStorageIdList reads that cache. Last,
            // LogicDeleteRaldalinStorageRelationByEcShopStorageId reads the deleted-id cache.
            var shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // The old cache entry is deleted first, so that if the query finds no ids, step two
            // sees an empty cache and stops with 0 instead of reusing stale ids.
            CacheSQLiteHelper.Instance.Delete(shopId, ALLECSHOPSTORAGEIDCACHEKEY);
            List<int> myAllShopStorageId = new RaldalinDal().GetAllEcShopStorageId(db, shopId);
            // An empty or null query result writes 0 and leaves the cache empty.
            if (myAllShopStorageId == null || !myAllShopStorageId.Any())
            {
                write(0, true);
                return;
            }
            CacheSQLiteHelper.Instance.Set(shopId, ALLECSHOPSTORAGEIDCACHEKEY, myAllShopStorageId);
            // Writes the number of cached ids, for example 12 when 12 synced storages were found.
            write(myAllShopStorageId.Count, true);
        }

        /// <summary>
        /// 获取移除的商城仓库Id列表
        /// </summary>
        public void GetDeletedStorageIdList()
        {
            var shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            RaldalinConfig config = dal.GetRaldalinConfig(db, shopId.ToString());
            SyncGetEcDeleteStorage syncObj = new SyncGetEcDeleteStorage(config);
            // The deleted-id cache is cleared before anything is computed, so every early exit
            // below leaves step three with no list, and step three then takes its reset path.
            CacheSQLiteHelper.Instance.Delete(shopId, ECSHOPDELETEDSTORAGEIDCACHEKEY);
            List<int> cacheAllEcShopStorageId = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ALLECSHOPSTORAGEIDCACHEKEY);
            // If step one did not run, or found no ids, the answer is 0.
            if (cacheAllEcShopStorageId == null || !cacheAllEcShopStorageId.Any())
            {
                write(0, true);
                return;
            }
            // SyncGetEcDeleteStorage compares the cached synced ids with the shop side using the
            // shop's config and returns the ids it treats as deleted.
            List<int> myDeletedStorageIds = syncObj.GetDeletedStorageIdList(db, cacheAllEcShopStorageId, config);
            if (myDeletedStorageIds == null || !myDeletedStorageIds.Any())
            {
                write(0, true);
                return;
            }
            // Writes the deleted-id count, which the page can use to decide whether step three has
            // work.
            CacheSQLiteHelper.Instance.Set(shopId, ECSHOPDELETEDSTORAGEIDCACHEKEY, myDeletedStorageIds);
            write(myDeletedStorageIds.Count, true);
        }

        /// <summary>
        /// 根据删除的仓库列表标记该仓库关系为未同步
        /// </summary>
        public void LogicDeleteRaldalinStorageRelationByEcShopStorageId()
        {
            var shopId = LoginUser.getLoginShopId;
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal dal = new RaldalinDal();

            // Reads the list that step two cached for this shop.
            List<int> cacheDeletedEcShopStorageId = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ECSHOPDELETEDSTORAGEIDCACHEKEY);
            // With no deleted ids, ResetAllIsEcDeleteRaldalinStorageRelation is called for the
            // shop instead, and its boolean result is written.
            if (cacheDeletedEcShopStorageId == null || !cacheDeletedEcShopStorageId.Any())
            {
                bool result = dal.ResetAllIsEcDeleteRaldalinStorageRelation(db, shopId);
                write(result, true);
                return;
            }
            // Marks the relations whose shop storage id is in the cached list and writes the
            // boolean outcome.
            bool logicDeleteResult = dal.LogicDeleteRaldalinStorageRelationByEcShopStorageId(db, shopId, cacheDeletedEcShopStorageId);
            write(logicDeleteResult, true);
        }

        /// <summary>
        /// 分页获取ERP仓库
        /// </summary>
        public void GetKtypePageList()
        {
            // The request parameter name "keywrod" is read exactly as spelled here.
            var keyword = WebHelper.GetRequestParam("keywrod");
            var pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(0);
            var excludeKId = WebHelper.GetRequestParam("excludeKId").ToInt(0);
            // pageSize defaults to 10 when it is missing or not numeric; pageIndex defaults to 0.
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt(10);
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            var shopId = LoginUser.getLoginShopId;

            RaldalinConfig config = GetRaldalinConfig();
            var excludeKIds = false;
            var id = "";
            // A positive excludeKId loads the AssociatedDepots id list. A value of 1 sets
            // excludeKIds to true; any other positive value passes the same ids with excludeKIds
            // false; 0 applies no id filter.
            if (excludeKId > 0)
            {
                var ext = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AssociatedDepots.ToString());
                id = ext?.KeyValue ?? "";
                excludeKIds = excludeKId == 1;
                // An empty id list becomes "-1", so the filter still has a value. For example,
                // excludeKId=1 with no saved ids sends KIds "-1" with excludeKIds true.
                id = string.IsNullOrEmpty(id) ? "-1" : id;
            }
            var param = new QueryKtypeInfoParam() { pageIndex = pageIndex, pageSize = pageSize, keyword = keyword, KIds = id, excludeKIds = excludeKIds };
            var lists = stock.GetKtypePageList(db, param);
            // As in the other lists, pageCurrent carries pageSize, and total comes from the
            // result's rowCount.
            var jsonobj = new { pageCurrent = pageSize, total = lists.rowCount, data = lists.data };
            WebHelper.ResponseWrite(jsonobj.GetJsonByObj(), true);
        }

        /// <summary>
        /// 关联ERP仓库ID
        /// </summary>
        public void AddExcludeStockQty()
        {
            var kid = WebHelper.GetRequestParam("kid");
            // A missing kid is answered with error code 1 and no change is saved.
            if (string.IsNullOrEmpty(kid))
            {
                writeError(1, "请提供参数信息");
                return;
            }
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var raldalinDal = new RaldalinDal();

            // The AssociatedDepots entry stores the excluded ERP storage ids as one comma-joined
            // string.
            RaldalinExtConfig config = raldalinDal.GetRaldalinExtConfig(db, shopId, EnumIdentification.AssociatedDepots.ToString());
            List<string> kids = new List<string>();
            if (config != null && !string.IsNullOrEmpty(config.KeyValue))
            {
                kids = config.KeyValue.Split(',').ToList();
            }
            // The id is appended only if it is not already present. For example, "3,7" plus kid
            // "7" stays "3,7", while kid "9" gives "3,7,9".
            if (!kids.Contains(kid))
            {
                kids.Add(kid);
            }
            // A new record is built with the shop, keyword and description, carrying the whole id
            // list, and handed to SaveExtConfig.
            var modify = new RaldalinExtConfig();
            modify.ShopId = shopId;
            modify.KeyValue = kids.ToJoinString(',');
            modify.KeyWord = EnumIdentification.AssociatedDepots.ToString();
            modify.KeyDesc = "同步实际库存总和时不包含以下仓库的数量";
            raldalinDal.SaveExtConfig(db, modify);
            write("设置成功", true);
        }

        /// <summary>
        /// 取消关联仓库ID
        /// </summary>
        public void DeleteExcludeStockQty()
        {
            var kid = WebHelper.GetRequestParam("kid");
            // A missing kid is answered with error code 1, as in AddExcludeStockQty.
            if (string.IsNullOrEmpty(kid))
            {
                writeError(1, "请提供参数信息");
                return;
            }
            var shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var raldalinDal = new RaldalinDal();

            RaldalinExtConfig config = raldalinDal.GetRaldalinExtConfig(db, shopId, EnumIdentification.AssociatedDepots.ToString());
            List<string> kids = new List<string>();
            if (config != null && !string.IsNullOrEmpty(config.KeyValue))
            {
                kids = config.KeyValue.Split(',').ToList();
            }
            // kid may hold several comma-separated ids, and each one is removed if present. For
            // example, "3,7,9" with kid "7,9" leaves "3".
            var split = kid.Split(',');
            foreach (var item in split)
            {
                if (kids.Contains(item))
                {
                    // List.Remove drops only the first matching entry.
                    kids.Remove(item);
                }
            }

            var modify = new RaldalinExtConfig();
            modify.ShopId = shopId;
            // Removing every id saves an empty KeyValue, which GetKtypePageList later turns into
            // "-1".
            modify.KeyValue = kids.ToJoinString(',');
            modify.KeyWord = EnumIdentification.AssociatedDepots.ToString();
            modify.KeyDesc = "同步实际库存总和时不包含以下仓库的数量";
            raldalinDal.SaveExtConfig(db, modify);
            write("设置成功", true);
        }
    }
}
