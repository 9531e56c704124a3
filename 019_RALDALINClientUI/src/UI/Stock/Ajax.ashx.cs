/*
 * Serves the AJAX calls of the stock and warehouse sync pages for the logged-in shop. handler
 * reads the "mth" request parameter and dispatches to one private action; each action builds its
 * inputs from request parameters and the shop id, calls a data-access, stock or sync object bound
 * to that shop's database, and writes one JSON object back. The warehouse actions read and change
 * the relations between ERP warehouses and the merchant backend's warehouses, the stock actions
 * list or push product stock, and the class actions hand their parsed requests to ISType. The
 * public methods are not listed in the switch. Three of them share two keys in a per-shop SQLite
 * cache and must run in order: GetAllEcShopStorageId, then GetDeletedStorageIdList, then
 * LogicDeleteRaldalinStorageRelationByEcShopStorageId. The rest edit two comma-joined warehouse id
 * lists kept in the shop's extended configuration.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Request;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace RALDALIN.Client.UI.UI.Stock
{
    /// <summary>
    /// Most actions pick their database, stock object and config by LoginUser.getLoginShopId, so
    /// the rows they read and write belong to the logged-in shop.
    /// </summary>
    public class Ajax : BaseHandler
    {
        /// <summary>
        /// 第一次启动时根据店铺ID缓存所有线上商家ID的Key
        /// </summary>
        private const string ALLECSHOPSTORAGEIDCACHEKEY = "all_ecshop_storageid_cache_key";
        /// <summary>
        /// 本次同步从线上获取到的已经删除的仓库ID集合的Key
        /// </summary>
        private const string ECSHOPDELETEDSTORAGEIDCACHEKEY = "ecshop_deleted_storageid_cache_key";
        public override void handler(HttpContext context)
        {
            // Lowercased so that any casing of the method name reaches the same case; every case
            // label below is written in lowercase.
            string mth = WebHelper.GetRequestParam("mth").ToLower();
            // A value with no matching case falls through, and nothing is written to the response
            // from here.
            switch (mth)
            {
                case "geterpstorage"://获取ERP仓库,与本地仓库匹配后的信息
                    GetErpStorage();
                    break;
                case "closestoragerelations":
                    CloseStorageRelations();
                    break;
                case "getecshopstorage":
                    GetEcShopStorage();
                    break;
                case "checkecshopstorage":
                    CheckEcShopStorage();
                    break;
                case "setstoragerelations":
                    SetStorageRelations();
                    break;
                case "getstockcannot":
                    GetStockCanNot();
                    break;
                case "getstockcan":
                    GetStockCan();
                    break;
                case "getstypelist"://获取分类匹配分页列表信息
                    GetSTypeList();
                    break;
                case "addqctstypedefaultstock"://添加同步分类的默认库存
                    AddRaldalinStypeDefaultStock();
                    break;
                case "deleteqctstypedefaultstock"://删除分类设置的默认库存
                    DeleteRaldalinStypeDefaultStock();
                    break;
                case "syncstock"://同步单个快麦仓库商品至商家后台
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
        /// 获取合并ERP仓库信息
        /// </summary>
        private void GetErpStorage()
        {
            string EcShopStorageNo = WebHelper.GetRequestParam("EcShopStorageNo");
            string EcShopStorageName = WebHelper.GetRequestParam("EcShopStorageName");
            string RelationsType = WebHelper.GetRequestParam("RelationsType");
            string StypeType = WebHelper.GetRequestParam("StypeType");//是否有商品
            // The page size is fixed at 15 on the server. Only the page number comes from the
            // client, with 0 passed to ToInt as the fallback.
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalRecord;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // SyncFactory returns the IStock for this shop's ERP; the paged queries of the stock
            // and warehouse actions go through it.
            IStock _stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            RaldalinConfig _config = GetRaldalinConfig();
            // When deletion sync is off, this step runs before the list query, so whatever it
            // changes in the relations already shows in the page returned below.
            if (!_config.isSyncDeleteStorage)
            {
                _stock.GetErpDeleteRaldalinStorageRelations(_db, LoginUser.getLoginShopId);
            }
            // totalRecord is filled only through this out parameter and goes back unchanged in the
            // response.
            List<RaldalinStorageRelations> list = _stock.GetRaldalinStorageRelations(_db, EcShopStorageNo, EcShopStorageName, RelationsType, StypeType, LoginUser.getLoginShopId, pageCurrent, pageSize, out totalRecord);
            // isSyncStorage and isA8 travel with the page so the client can decide what to offer
            // for each row.
            WebHelper.ResponseWrite(new
            {
                pageSize,
                totalRecord,
                data = list,
                isSyncStorage = _config.isSyncStorage,//允许插入ERP仓库至商家后台
                isA8 = LoginUser.IsA8()
            }.GetJsonByObj());
        }
        /// <summary>
        /// 解除仓库匹配关系
        /// </summary>
        private void CloseStorageRelations()
        {
            // The ID is passed to the DAL as the raw request string, scoped by shop id, and the
            // DAL's boolean goes back as state.
            string ID = WebHelper.GetRequestParam("ID");
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            bool flag = _dal.ClearStorageRelations(_db, ID, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new { state = flag }.GetJsonByObj());
        }
        /// <summary>
        /// 获取商家后台的仓库列表
        /// </summary>
        private void GetEcShopStorage()
        {
            string EcShopStorageNo = WebHelper.GetRequestParam("EcShopStorageNo");
            string EcShopStorageName = WebHelper.GetRequestParam("EcShopStorageName");
            string pageCurrent = WebHelper.GetRequestParam("pageCurrent");
            int pageSize = 10;


            // The backend list is fetched live from the remote service with the logged-in shop's
            // app secret and access token, not from the local database.
            RaldalinServiceAPI _api = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.getInfo.AccessToken, LoginUser.getLoginShopId);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic["storageNo"] = EcShopStorageNo;
            dic["storageName"] = EcShopStorageName;
            // The page number is sent as the raw request string, without the integer parsing the
            // other actions use, and the page size here is 10 rather than 15.
            dic["page"] = pageCurrent;
            dic["pageSize"] = pageSize.ToString();
            CoreAPIResult<StorageResult> _result = _api.GetStorageList(dic);
            // If the service returns no result, totalRecord falls back to the string "0" and
            // listData to an empty list, so the client always gets both fields.
            WebHelper.ResponseWrite(new
            {
                pageSize,
                totalRecord = _result.result?.total ?? "0",
                listData = _result.result?.storageList ?? new List<StorageModel>()
            }.GetJsonByObj());
        }
        /// <summary>
        /// 检测商家后台的仓库是否已被匹配
        /// </summary>
        private void CheckEcShopStorage()
        {
            Authority _authority = LoginUser.GetLoginShop.EcshopAuthorityText.ParseFormJson<Authority>();
            RaldalinConfig _config = GetRaldalinConfig();//Client数据库的配置信息
            // Short-circuit: with multi-warehouse matching switched on in the shop's authority
            // ("1") and both insert and update warehouse sync off, the answer is data 0 and no
            // database check runs. If either sync flag is on, the DAL check below decides.
            if (_authority.isOpenMatchMutiStorage == "1" && !_config.isSyncStorage && !_config.isSyncUpdateStorage)
            {
                WebHelper.ResponseWrite(new { data = 0 }.GetJsonByObj());
                return;
            }
            string EcShopStorageID = WebHelper.GetRequestParam("EcShopStorageID");
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            // Whatever message string the DAL returns for this backend warehouse id is passed back
            // unchanged as data.
            string message = _dal.CheckEcShopStorage(_db, EcShopStorageID, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new { data = message }.GetJsonByObj());
        }
        /// <summary>
        /// 建立快麦仓库与商家后台仓库的匹配关系
        /// </summary>
        private void SetStorageRelations()
        {
            RaldalinStorageRelations _model = new RaldalinStorageRelations();
            // A missing or non-numeric ERP warehouse id is parsed with 0 as the fallback; the
            // other fields stay as the raw request strings.
            _model.ErpStorageID = WebHelper.GetRequestParam("ErpStorageID").ToInt(0);
            _model.ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            _model.ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            _model.EcShopStorageID = WebHelper.GetRequestParam("EcShopStorageID");
            _model.EcShopStorageNo = WebHelper.GetRequestParam("EcShopStorageNo");
            _model.EcShopStorageName = WebHelper.GetRequestParam("EcShopStorageName");
            string Type = WebHelper.GetRequestParam("Type");//类型:0 完全一致匹配,1 合并仓库匹配,2 直接插入后台
            _model.ShopID = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            // Type is not parsed here; the DAL receives the raw string together with the model.
            bool flag = _dal.SetStorageRelations(_db, _model, Type);
            // On success the shop's storage time is reset to "0", the same call resetStorageTime
            // makes. GetStockCan later passes StorageTime into its query parameters.
            if (flag)
            {
                _dal.UpdateStorageTime(_db, _model.ShopID, "0");
            }
            WebHelper.ResponseWrite(new
            {
                state = flag
            }.GetJsonByObj());
        }
        /// <summary>
        /// 获取匹配的正确仓库列表
        /// </summary>
        private void GetStorageCan()
        {
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            // Starts at 1 so that, when every warehouse sync flag is off, the client receives
            // totalRecord 1 along with null data.
            int TotalRecord = 1;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var _dal = new RaldalinDal();
            // The config is read through the DAL with the shop id, instead of the
            // GetRaldalinConfig helper used by other actions.
            RaldalinConfig _config = _dal.GetRaldalinConfig(_db, LoginUser.getLoginShopId.ToString());
            IStock _stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());

            int shopID = LoginUser.getLoginShopId;
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            // Any one of the insert, update or delete warehouse sync flags is enough to list
            // matched warehouses; the same OR is sent back as isSyncStorage.
            if (_config.isSyncStorage || _config.isSyncUpdateStorage || _config.isSyncDeleteStorage)
            {
                list = _stock.GetStorageCan(_db, ErpStorageNo, ErpStorageName, shopID, pageCurrent, pageSize, out TotalRecord);
            }
            else
            {
                list = null;
            }
            WebHelper.ResponseWrite(new
            {
                pageSize,
                totalRecord = TotalRecord,
                data = list,
                isSyncStorage = _config.isSyncStorage || _config.isSyncUpdateStorage || _config.isSyncDeleteStorage
            }.GetJsonByObj());
        }
        /// <summary>
        /// 获取不匹配正确的仓库列表
        /// </summary>
        private void GetStorageCanNot()
        {
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            string ReasonType = WebHelper.GetRequestParam("ReasonType");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalRecord = 1;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig _config = GetRaldalinConfig();
            IStock _stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int ShopID = LoginUser.getLoginShopId;
            List<RaldalinStorageRelations> list = new List<RaldalinStorageRelations>();
            // When all three warehouse sync flags are off, the response carries null data and the
            // initial totalRecord of 1, and no query runs.
            if (!_config.isSyncStorage && !_config.isSyncUpdateStorage && !_config.isSyncDeleteStorage)
            {
                list = null;
                WebHelper.ResponseWrite(new { pageSize, totalRecord, data = list }.GetJsonByObj());
                return;
            }
            // Builds the allowed reason codes: 4 and 5 always, plus 1, 2 and 3 for the enabled
            // insert, update and delete flags. For example, insert and delete on gives "4,5,1,3".
            string ReasonType_def = "4,5";//正常不匹配原因
            if (_config.isSyncStorage) { ReasonType_def += ",1"; }
            if (_config.isSyncUpdateStorage) { ReasonType_def += ",2"; }
            if (_config.isSyncDeleteStorage) { ReasonType_def += ",3"; }

            // A requested reason other than "0" or empty must be one of the allowed codes. Asking
            // for "2" while update sync is off returns null data without querying.
            if (ReasonType != "0" && ReasonType != "" && !ReasonType_def.Split(',').Contains(ReasonType))
            {
                list = null;
                WebHelper.ResponseWrite(new { pageSize, totalRecord, data = list }.GetJsonByObj());
                return;
            }
            // A single valid reason narrows the filter to that code alone, while "0" or empty
            // keeps the whole allowed list built above.
            if (ReasonType != "0" && ReasonType != "")
            {
                ReasonType_def = ReasonType;
            }
            list = _stock.GetStorageCanNot(_db, ErpStorageNo, ErpStorageName, ReasonType_def, ShopID, pageCurrent, pageSize, out totalRecord);
            // Reasons 1 to 4 get a fixed explanatory message. Reason 4 embeds the message text the
            // query returned, and any other reason keeps that text as it came from the query.
            foreach (RaldalinStorageRelations item in list)
            {
                if (item.Reason == "1")
                {
                    item.message = "ERP新增的仓库,后台系统已查询到,等待同步中!";
                }
                else if (item.Reason == "2")
                {
                    item.message = "ERP修改的仓库,后台系统已查询到,等待同步中!";
                }
                else if (item.Reason == "3")
                {
                    item.message = "ERP删除的仓库,后台系统已查询到,等待同步中!";
                }
                else if (item.Reason == "4")
                {
                    item.message = "ERP重复的仓库,该条信息在ERP中【" + item.message + "】,同步系统将自动排除,请在ERP中修改重复的信息!";
                }
            }
            WebHelper.ResponseWrite(new
            {
                pageSize,
                totalRecord,
                data = list,
                isSyncStorage = _config.isSyncStorage || _config.isSyncUpdateStorage || _config.isSyncDeleteStorage
            }.GetJsonByObj());
        }
        /// <summary>
        /// 重置不正确匹配的前一天的时间为0
        /// </summary>
        private void resetStorageCanNot()
        {
            string ErpStorageID = WebHelper.GetRequestParam("ErpStorageID");
            // The database and the delete are keyed by config.shopID taken from the config, rather
            // than directly by LoginUser.getLoginShopId.
            RaldalinConfig config = GetRaldalinConfig();
            var _db = MyDBHelper.DataBaseHelper.GetDB(config.shopID.ToString());
            var _dal = new RaldalinDal();
            // Removes the failure record for this ERP warehouse id; true becomes state 1 and false
            // becomes state 0.
            bool result = _dal.DeleteStorageFail(_db, ErpStorageID, config.shopID);

            WebHelper.ResponseWrite(new
            {
                state = result ? 1 : 0
            }.GetJsonByObj());
        }
        /// <summary>
        /// 直接同步仓库
        /// </summary>
        public void syncStorage()
        {
            // Runs the add-warehouse sync pass synchronously inside the request.
            RaldalinConfig config = GetRaldalinConfig();
            // State 1 is written only after TimeCallBack returns. Nothing is caught here, so an
            // exception leaves the method before any response is written.
            new SyncAddStorage(config).TimeCallBack(config);
            WebHelper.ResponseWrite(new
            {
                state = 1
            }.GetJsonByObj());
        }
        /// <summary>
        /// 获取已匹配仓库的商品
        /// </summary>
        private void GetStockCanNot()
        {
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalRecord;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IStock _stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            RaldalinConfig _config = GetRaldalinConfig();
            // Filters by the ERP product and warehouse number and name; the match total arrives
            // through the out parameter.
            List<StockInfo> data = _stock.GetStockCanNot(_db, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopId, pageCurrent, pageSize, out totalRecord);
            WebHelper.ResponseWrite(new
            {
                pageSize,
                totalRecord,
                data,
                isSyncStock = _config.isSyncStock
            }.GetJsonByObj());
        }
        /// <summary>
        /// 获取未匹配仓库的商品
        /// </summary>
        private void GetStockCan()
        {
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            RaldalinDal _raldalin = new RaldalinDal();
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The config is loaded before the query because its StorageTime and ExtInfo both feed
            // into this action.
            RaldalinConfig _config = _raldalin.GetRaldalinConfig(_db, LoginUser.getLoginShopId.ToString());
            IStock _stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int ShopId = LoginUser.getLoginShopId;

            QueryStockCanParam param = new QueryStockCanParam();
            param.ErpProductNo = ErpProductNo;
            param.ErpProductName = ErpProductName;
            param.ErpStorageNo = ErpStorageNo;
            param.ErpStorageName = ErpStorageName;
            // The shop's stored StorageTime goes into the query parameters, so the rows returned
            // depend on the last value saved by SetStorageRelations or resetStorageTime.
            param.StorageTime = _config.StorageTime;
            param.shopID = ShopId;
            param.pageCurrent = pageCurrent;
            param.pageSize = pageSize;

            // Unlike the other list actions, this query takes one parameter object and returns a
            // PageResult carrying both a page count and a row count.
            PageResult<List<StockInfo>> pageResult = _stock.GetStockCan(_db, param);

            //查找店铺扩展配置中是否开启同步实际库存
            var syncActualIsChecked = _config.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.StockSyncType.ToString() && x.KeyValue == StockSyncTypeEnum.明细明仓.ToString()) != null ? true : false;

            // Here totalRecord carries pageResult.pageCount and the row count goes out as
            // recordTotal, so totalRecord has a different meaning than in the other list
            // responses.
            WebHelper.ResponseWrite(new
            {
                pageSize = pageResult.pageSize,
                totalRecord = pageResult.pageCount,
                data = pageResult.data,
                recordTotal=pageResult.rowCount,
                isSyncStock = _config.isSyncStock,//允许插入ERP商品
                IsOpenMatchMutiGoods = _config.IsOpenMatchMutiGoods,
                IsSyncErpCostPriceWhileSyncStock = _config.IsSyncErpCostPriceWhileSyncStock,//允许通过快麦成本价进行同步
                syncActualIsChecked  //是否开启了同步实际库存
            }.GetJsonByObj());
        }
        /// <summary>
        /// 同步库存
        /// </summary>
        private void SyncStock()
        {
            // The client sends one stock row as JSON in the "data" parameter.
            StockInfo model = WebHelper.GetRequestParam("data").ParseFormJson<StockInfo>();
            if (model == null)
            {
                // An unparseable or missing row is rejected with this ApiException code before any
                // database work.
                throw new ApiException(3000001);
            }

            // The single row is wrapped in a list so that the batch method SetStock can be reused
            // for a one-item push.
            List<StockInfo> models = new List<StockInfo>() { model };
            int ShopId = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            RaldalinConfig config = _dal.GetRaldalinConfig(_db, LoginUser.getLoginShopId.ToString());
            SyncStorage Sync = new SyncStorage(config);
            // Whatever SetStock returns is sent back as state without change.
            WebHelper.ResponseWrite(new { state = Sync.SetStock(_db, models, config, ShopId) }.GetJsonByObj());
        }
        /// <summary>
        /// 获取不正确匹配商品列表
        /// </summary>
        private void GetStockAlready()
        {
            string ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string ErpStorageNo = WebHelper.GetRequestParam("ErpStorageNo");
            string ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            string ErpStorageName = WebHelper.GetRequestParam("ErpStorageName");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = 15;
            int totalRecord;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IStock _stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            RaldalinConfig _config = GetRaldalinConfig();
            // The totals arrive through the out parameter, as in GetStockCanNot; the response also
            // carries the goods-matching and cost-price flags from the config.
            List<StockInfo> data = _stock.GetStockAlready(_db, ErpProductNo, ErpProductName, ErpStorageNo, ErpStorageName, shopId, pageCurrent, pageSize, out totalRecord);
            WebHelper.ResponseWrite(new
            {
                pageSize,
                totalRecord,
                data,
                isSyncStock = _config.isSyncStock,
                IsOpenMatchMutiGoods = _config.IsOpenMatchMutiGoods,
                IsSyncErpCostPriceWhileSyncStock = _config.IsSyncErpCostPriceWhileSyncStock
            }.GetJsonByObj());
        }
        /// <summary>
        /// 重置仓库和商品的同步时间
        /// </summary>
        private void resetStorageTime()
        {
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var _dal = new RaldalinDal();
            // Resets the shop's storage time to "0", the value GetStockCan later reads as
            // StorageTime.
            bool flag = _dal.UpdateStorageTime(_db, LoginUser.getLoginShopId, "0");
            //根据当前用户shopid清除缓存
            _dal.DeleteAllStock(_db, LoginUser.getLoginShopId);
            WebHelper.ResponseWrite(new
            {
                state = flag ? 1 : 0
            }.GetJsonByObj());
        }

        /// <summary>
        /// Runs a full stock sync pass synchronously within the request.
        /// </summary>
        public void SyncBatchStock()
        {
            int shopid = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(shopid.ToString());
            RaldalinDal _dal = new RaldalinDal();
            RaldalinConfig config = _dal.GetRaldalinConfig(_db, shopid.ToString());
            object _obj;
            try
            {
                // State 0 means TimeCallBack returned. Any exception is caught and turned into
                // state -1 carrying the exception message instead of ending the request.
                new SyncStorage(config).TimeCallBack(config);
                _obj = new
                {
                    state = 0
                };
            }
            catch(Exception e)
            {
                _obj = new
                {
                    state = -1,
                    msg = e.Message
                };
            }
            WebHelper.ResponseWrite(_obj.GetJsonByObj());
        }

        /// <summary>
        /// 获取分类匹配分页列表信息
        /// </summary>
        private void GetSTypeList()
        {

            ISType _sType = SyncFactory.GetSType(LoginUser.getLoginShopId.ToString());
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The paging and filter request arrives as JSON in the "request" parameter.
            STypeRequest request = WebHelper.GetRequestParam("request").ParseFormJson<STypeRequest>();
            // The shop id is always overwritten from the login, so a shop id sent by the client
            // has no effect.
            request.shopId = LoginUser.getLoginShopId;
            WebHelper.ResponseWrite(_sType.GetSTypePageList(request, _db).GetJsonByObj());
        }
        /// <summary>
        /// 添加同步分类的默认库存
        /// </summary>
        private void AddRaldalinStypeDefaultStock()
        {
            ISType _sType = SyncFactory.GetSType(LoginUser.getLoginShopId.ToString());
            AddRaldalinStypeDefaultStockRequest request = WebHelper.GetRequestParam("request").ParseFormJson<AddRaldalinStypeDefaultStockRequest>();
            // The shop id is overwritten from the login before the request reaches ISType, as in
            // the other class actions.
            request.shopId = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            WebHelper.ResponseWrite(_sType.AddRaldalinStypeDefaultStock(request, _db).GetJsonByObj());
        }

        /// <summary>
        /// 删除分类设置的默认库存
        /// </summary>
        private void DeleteRaldalinStypeDefaultStock()
        {
            ISType _sType = SyncFactory.GetSType(LoginUser.getLoginShopId.ToString());
            DeleteRaldalinStypeDefaultStockRequest request = WebHelper.GetRequestParam("request").ParseFormJson<DeleteRaldalinStypeDefaultStockRequest>();
            // Same overwrite as in the add action; ISType gets the logged-in shop's id whatever
            // the client sent.
            request.shopId = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            WebHelper.ResponseWrite(_sType.DeleteRaldalinStypeDefaultStock(request, _db).GetJsonByObj());
        }

        /// <summary>
        /// First step of the three-call sequence: it rebuilds the cached list of all backend
        /// warehouse ids that GetDeletedStorageIdList reads.
        /// </summary>
        public void GetAllEcShopStorageId()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // The old entry is removed first, so an empty DAL result leaves no stale list in the
            // cache for the next step.
            CacheSQLiteHelper.Instance.Delete(shopId, ALLECSHOPSTORAGEIDCACHEKEY);

            RaldalinDal dal = new RaldalinDal();
            var list = dal.GetAllEcShopStorageId(db, shopId);
            if (list == null || !list.Any())
            {
                // With no ids found, 0 is written and nothing is cached.
                write(0);
                return;
            }

            CacheSQLiteHelper.Instance.Set(shopId, ALLECSHOPSTORAGEIDCACHEKEY, list);
            // The client receives the number of ids cached, for example 12 for twelve warehouses.
            write(list.Count);
        }

        public void GetDeletedStorageIdList()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinConfig config = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());

            var syncAddStorage = new SyncGetEcDeleteStorage(config);
            // The previous deleted-id list is cleared before recomputing. An empty result then
            // leaves no entry, and LogicDeleteRaldalinStorageRelationByEcShopStorageId treats that
            // as nothing deleted.
            CacheSQLiteHelper.Instance.Delete(shopId, ECSHOPDELETEDSTORAGEIDCACHEKEY);
            // Depends on GetAllEcShopStorageId having run. With nothing cached under that key, 0
            // is written and the deleted-id entry stays empty.
            var allStorageIdList = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ALLECSHOPSTORAGEIDCACHEKEY);
            if (allStorageIdList == null || !allStorageIdList.Any())
            {
                write(0);
                return;
            }
            // Compares the cached full id list against the backend and returns the ids it reports
            // as deleted.
            var list = syncAddStorage.GetDeletedStorageIdList(db, allStorageIdList, config);
            if (list == null || !list.Any())
            {
                write(0);
                return;
            }
            // Cached for LogicDeleteRaldalinStorageRelationByEcShopStorageId, and the count goes
            // back to the client.
            CacheSQLiteHelper.Instance.Set(shopId, ECSHOPDELETEDSTORAGEIDCACHEKEY, list);

            write(list.Count);
        }

        public void LogicDeleteRaldalinStorageRelationByEcShopStorageId()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal dal = new RaldalinDal();
            // Reads the ids left by GetDeletedStorageIdList in the same shop's cache.
            var list = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ECSHOPDELETEDSTORAGEIDCACHEKEY);
            if (list == null || !list.Any())
            {
                // No deleted ids means the shop's ec-deleted flags on the relations are reset, and
                // the DAL's boolean is written back.
                bool finalResult = dal.ResetAllIsEcDeleteRaldalinStorageRelation(db, shopId);

                write(finalResult);
                return;
            }

            // With a non-empty list, relations tied to those backend warehouse ids are marked
            // deleted logically; rows are not removed here.
            bool flag = dal.LogicDeleteRaldalinStorageRelationByEcShopStorageId(db, shopId, list);

            write(flag);
        }

        public void GetKtypePageList()
        {
            // The keyword is read from a parameter spelled "keywrod", so the client must send it
            // under that name.
            string keyword = WebHelper.GetRequestParam("keywrod");
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt();
            int excludeKId = WebHelper.GetRequestParam("excludeKId").ToInt();
            // The page size defaults to 10 when the client sends none.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(10);

            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IStock _stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            RaldalinConfig config = GetRaldalinConfig();
            bool excludeKIds = false;
            string kIds = "";
            // excludeKId selects the filter: 0 or less sends an empty KIds with excludeKIds false,
            // 1 excludes the configured ids, and 2 or more sends the same ids with excludeKIds
            // false.
            if (excludeKId > 0)
            {
                // The configured ids come from the ExcludeStockQtyKIds entry of the shop's
                // extended configuration.
                var item = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ExcludeStockQtyKIds.ToString());
                kIds = item != null ? item.KeyValue : "";
                excludeKIds = excludeKId == 1;
                // An empty configured list is replaced with "-1", so the query still gets a
                // non-empty id list when a filter is requested.
                kIds = string.IsNullOrEmpty(kIds) ? "-1" : kIds;
            }
            QueryKtypeInfoParam queryParam = new QueryKtypeInfoParam()
            {
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
                KIds = kIds,
                excludeKIds = excludeKIds
            };
            var list = _stock.GetKtypePageList(db, queryParam);

            // totalRecord is the row count of the PageResult, not a page count.
            WebHelper.ResponseWrite(new { pageSize, totalRecord = list.rowCount, data = list.data }.GetJsonByObj());
        }

        public void AddExcludeStockQty()
        {
            string kid = WebHelper.GetRequestParam("kid");
            // A missing kid ends the call with error code 1 and saves nothing.
            if (string.IsNullOrEmpty(kid))
            {
                writeError(1, "请提供参数信息");
                return;
            }
            int shopId = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            // Loads the current comma-joined exclusion list for this shop, if the entry exists.
            RaldalinExtConfig item = _dal.GetRaldalinExtConfig(_db, shopId, EnumIdentification.ExcludeStockQtyKIds.ToString());
            List<string> list = new List<string>();
            if (item != null && !string.IsNullOrEmpty(item.KeyValue))
            {
                list = item.KeyValue.Split(',').ToList();
            }
            // Adding an id already present changes nothing. For example, "3,5" plus "5" stays
            // "3,5", while plus "7" becomes "3,5,7".
            if (!list.Contains(kid))
            {
                list.Add(kid);
            }
            // The whole list is rebuilt and saved as one entry under the fixed keyword and
            // description, replacing the stored value.
            RaldalinExtConfig extconfig = new RaldalinExtConfig();
            extconfig.ShopId = shopId;
            extconfig.KeyValue = list.ToJoinString(',');
            extconfig.KeyWord = EnumIdentification.ExcludeStockQtyKIds.ToString();
            extconfig.KeyDesc = "同步实际库存总和时不包含以下仓库的数量";
            _dal.SaveExtConfig(_db, extconfig);
            write("设置成功");
        }

        public void DeleteExcludeStockQty()
        {
            string kid = WebHelper.GetRequestParam("kid");
            if (string.IsNullOrEmpty(kid))
            {
                writeError(1, "请提供参数信息");
                return;
            }
            int shopId = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            RaldalinExtConfig item = _dal.GetRaldalinExtConfig(_db, shopId, EnumIdentification.ExcludeStockQtyKIds.ToString());
            List<string> list = new List<string>();
            if (item != null && !string.IsNullOrEmpty(item.KeyValue))
            {
                list = item.KeyValue.Split(',').ToList();
            }

            // Unlike the add action, kid may hold several comma-separated ids. For example,
            // "3,5,7" minus "5,9" leaves "3,7", and an id that is not present is ignored.
            var remoteIds = kid.Split(',');
            foreach (var id in remoteIds)
            {
                if (list.Contains(id))
                {
                    list.Remove(id);
                }
            }

            // The remaining list is saved even when it is empty, so removing every id stores an
            // empty join under the same keyword.
            RaldalinExtConfig extconfig = new RaldalinExtConfig();
            extconfig.ShopId = shopId;
            extconfig.KeyValue = list.ToJoinString(',');
            extconfig.KeyWord = EnumIdentification.ExcludeStockQtyKIds.ToString();
            extconfig.KeyDesc = "同步实际库存总和时不包含以下仓库的数量";
            _dal.SaveExtConfig(_db, extconfig);
            write("设置成功");
        }

        /// <summary>
        /// Same paging and filter logic as GetKtypePageList, but the id list comes from the
        /// UpStockKtypeId configuration entry.
        /// </summary>
        public void GetUpKtypePageList()
        {
            string keyword = WebHelper.GetRequestParam("keywrod");
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt();
            int excludeKId = WebHelper.GetRequestParam("excludeKId").ToInt();
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(10);

            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IStock _stock = SyncFactory.GetStock(LoginUser.getLoginShopId.ToString());
            int shopId = LoginUser.getLoginShopId;
            RaldalinConfig config = GetRaldalinConfig();
            bool excludeKIds = false;
            string kIds = "";
            if (excludeKId > 0)
            {
                // The "-1" replacement below applies here too when the UpStockKtypeId entry is
                // missing or empty.
                var item = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.UpStockKtypeId.ToString());
                kIds = item != null ? item.KeyValue : "";
                excludeKIds = excludeKId == 1;
                kIds = string.IsNullOrEmpty(kIds) ? "-1" : kIds;
            }
            QueryKtypeInfoParam queryParam = new QueryKtypeInfoParam()
            {
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
                KIds = kIds,
                excludeKIds = excludeKIds
            };
            var list = _stock.GetKtypePageList(db, queryParam);

            // As in GetKtypePageList, totalRecord carries the row count.
            WebHelper.ResponseWrite(new { pageSize, totalRecord = list.rowCount, data = list.data }.GetJsonByObj());
        }

        /// <summary>
        /// Same append-if-absent logic as AddExcludeStockQty, applied to the UpStockKtypeId list.
        /// </summary>
        public void AddUpStockQty()
        {
            string kid = WebHelper.GetRequestParam("kid");
            if (string.IsNullOrEmpty(kid))
            {
                writeError(1, "请提供参数信息");
                return;
            }
            int shopId = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            RaldalinExtConfig item = _dal.GetRaldalinExtConfig(_db, shopId, EnumIdentification.UpStockKtypeId.ToString());
            List<string> list = new List<string>();
            if (item != null && !string.IsNullOrEmpty(item.KeyValue))
            {
                list = item.KeyValue.Split(',').ToList();
            }
            if (!list.Contains(kid))
            {
                list.Add(kid);
            }
            // Saved under the UpStockKtypeId keyword, with its own fixed description replacing the
            // previous one.
            RaldalinExtConfig extconfig = new RaldalinExtConfig();
            extconfig.ShopId = shopId;
            extconfig.KeyValue = list.ToJoinString(',');
            extconfig.KeyWord = EnumIdentification.UpStockKtypeId.ToString();
            extconfig.KeyDesc = "上载仓库相关联的单据";
            _dal.SaveExtConfig(_db, extconfig);
            write("设置成功");
        }

        /// <summary>
        /// Same comma-split removal as DeleteExcludeStockQty, applied to the UpStockKtypeId list.
        /// </summary>
        public void DeleteUpStockQty()
        {
            string kid = WebHelper.GetRequestParam("kid");
            if (string.IsNullOrEmpty(kid))
            {
                writeError(1, "请提供参数信息");
                return;
            }
            int shopId = LoginUser.getLoginShopId;
            var _db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal _dal = new RaldalinDal();
            RaldalinExtConfig item = _dal.GetRaldalinExtConfig(_db, shopId, EnumIdentification.UpStockKtypeId.ToString());
            List<string> list = new List<string>();
            if (item != null && !string.IsNullOrEmpty(item.KeyValue))
            {
                list = item.KeyValue.Split(',').ToList();
            }

            // Each id in kid is removed once if present, and an id that is not in the list changes
            // nothing.
            var remoteIds = kid.Split(',');
            foreach (var id in remoteIds)
            {
                if (list.Contains(id))
                {
                    list.Remove(id);
                }
            }

            // The rebuilt list replaces the stored UpStockKtypeId value, and an empty list is
            // saved as well.
            RaldalinExtConfig extconfig = new RaldalinExtConfig();
            extconfig.ShopId = shopId;
            extconfig.KeyValue = list.ToJoinString(',');
            extconfig.KeyWord = EnumIdentification.UpStockKtypeId.ToString();
            extconfig.KeyDesc = "上载仓库相关联的单据";
            _dal.SaveExtConfig(_db, extconfig);
            write("设置成功");
        }
    }
}
