/*
 * Serves the product-management requests of the multi-database setup: each public method reads its
 * inputs from the request, picks a shop database through DataBaseHelper, calls the data layer or
 * sync helpers, and writes a JSON reply. The matching calls save or close a link between a shop
 * SKU and an ERP product, and hand stock resets to background threads that push a zero quantity to
 * every storage of the shop. Three calls form a pipeline through a per-shop SQLite cache:
 * GetAllEcShopSkuId stores all platform SKU ids, GetDeletedSkuIdList reads them and stores the
 * deleted ones, and LogicDeleteRaldalinProductRelationByEcShopSkuId reads those, so they must run
 * in that order. Other calls page ERP products, customers and failed sync items, start sync runs,
 * and append match failures to an Excel export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Excel;
using RALDALIN.Client.Model.ExportResult;
using System.Web.Script.Serialization;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.ShopProduct;

namespace RALDALIN.Client.UI.UI.Products
{
    /// <summary>
    /// +----------------------------------------------------------------------
    /// | 描述：分布式数据库版-商品管理
    /// +----------------------------------------------------------------------
    /// </summary>
    public class MultiAjax : MultiBaseHandler
    {
        #region 缓存键
        /// <summary>
        /// 导出商品信息缓存key
        /// </summary>
        private const string _exportProductCacheKey = "export_product_cache_key";

        /// <summary>
        /// 星空【无法同步的商品信息】CacheKey
        /// </summary>
        private const string _exportProductCanNotCacheKey = "export_product_can_not_cache_key";

        /// <summary>
        /// 设置关系-导出结果 缓存Key
        /// </summary>
        private const string _exportSetShopProductRelationsCacheKey = "export_setshopproductrelations_cache_key";

        /// <summary>
        /// 商品上传ERP-结果 缓存key
        /// </summary>
        private const string _exportResultUploadErpCacheKey = "export_result_uploaderp";

        /// <summary>
        /// 导出无法上架的商品信息
        /// </summary>
        private const string _exportSetShopProductShelvedCacheKey = "export_setshopproductshelved_cache_key";

        /// <summary>
        /// Cache key for the full list of platform SKU ids written by GetAllEcShopSkuId and read by
        /// GetDeletedSkuIdList; it is stored per shop, so shops never share the list.
        /// </summary>
        private const string ALLECSHOPSKUIDCACHEKEY = "all_ecshop_skuid_cache_key";
        /// <summary>
        /// Cache key for the deleted SKU ids written by GetDeletedSkuIdList and consumed by
        /// LogicDeleteRaldalinProductRelationByEcShopSkuId.
        /// </summary>
        private const string ECSHOPDELETEDSKUIDCACHEKEY = "ecshop_deleted_skuid_cache_key";
        #endregion

        #region CheckEcShopProduct 验证电商商品匹配状态
        /// <summary>
        /// 验证电商商品匹配状态
        /// </summary>
        public void CheckEcShopProduct()
        {
            // With multi-goods matching on, the check is skipped and the reply carries null
            // instead of the result/_Sku object, so the page must handle both shapes.
            if (GetRaldalinConfig().IsOpenMatchMutiGoods)
            {
                write(null, true);
                return;
            }
            // Both values come from the request as strings and are passed on unchanged; no check
            // for empty values happens here.
            string EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
            string ownerID = WebHelper.GetRequestParam("ownerID");

            RaldalinMultiProductRelations result = CheckEcShopProduct(EcShopSkuID, ownerID);

            // Only the value 1 asks for the platform SKU details; a missing or non-numeric value
            // falls back to 0 and _Sku stays null in the reply.
            int showSkuInfo = WebHelper.GetRequestParam("showSkuInfo").ToInt32IfNull(0);
            CoreAPIResult<SkuListResult> _Sku = null;
            if (showSkuInfo == 1)
            {
                // Queries page 1 with page size 2, filtered by the same SKU id, so the platform
                // lookup returns at most two SKUs for display next to the match result.
                _Sku = GetEcShopSkuList("", "", "1", "2", EcShopSkuID);
            }

            var data = new { result = result, _Sku = _Sku };
            write(data, true);

        }

        /// <summary>
        /// Runs the match check against the login shop's database but with the master
        /// configuration, so shop-platform settings come from the master even when the request
        /// targets a sub-database.
        /// </summary>
        private RaldalinMultiProductRelations CheckEcShopProduct(string EcShopSkuID, string ownerID)
        {
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());//当前商品所在的数据库
            RaldalinConfig cfg = GetMasterRaldalinConfig();//店铺平台信息

            return new RaldalinDal().CheckEcShopProduct(db, cfg, EcShopSkuID, ownerID);
        }

        /// <summary>
        /// 获取平台上商品列表
        /// </summary>
        /// <returns></returns>
        private CoreAPIResult<SkuListResult> GetEcShopSkuList(string EcShopSkuNo, string EcShopSkuName, string pageCurrent, string pageSize, string skuID = "")
        {
            // Any failure of the remote call, or a reply without a result or SKU list, ends with a
            // null return, so callers must treat null as "no data" rather than an empty page.
            CoreAPIResult<SkuListResult> rt = null;

            try
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                RaldalinServiceAPI client = new RaldalinServiceAPI(LoginUser.getInfo.appsercet, LoginUser.AccessToken, LoginUser.getLoginShopId);
                dic["number"] = EcShopSkuNo;
                dic["skuNmae"] = EcShopSkuName;
                dic["page"] = pageCurrent;
                dic["pageSize"] = pageSize.ToString();
                // The skuID filter is only sent when given; an empty value leaves the key out so
                // the query matches by number and name alone.
                if (!String.IsNullOrEmpty(skuID))
                {
                    dic["skuID"] = skuID;
                }
                rt = client.GetSkuList(dic);

            }
            catch (Exception e)
            {
                ILog log = new LogHelper();
                log.WriteTraceLog(e);
                rt = null;
            }

            if (rt == null || rt.result == null || rt.result.skuList == null)
            {
                return null;
            }

            //规格处理
            foreach (SkuModel i in rt.result.skuList)
            {
                // Rewrites each specification into a compact display form: entries are split on
                // ';', each entry on ':', and only entries with at least four parts keep their
                // third and fourth parts. Example: "a:b:Color:Red;c:d:Size:L" becomes
                // "(Color:Red,Size:L)"; if no entry has four parts the result is "()".
                if (i.specification != null)
                {
                    string[] _arr = i.specification.Split(';');
                    string _stand = "(";
                    foreach (string j in _arr)
                    {
                        string[] _s = j.Split(':');
                        if (_s.Length >= 4)
                        {
                            _stand += _s[2] + ":" + _s[3] + ",";
                        }
                    }
                    // Drops the trailing comma left by the last kept entry before closing the
                    // bracket, so "(Color:Red," becomes "(Color:Red)".
                    _stand = _stand.TrimEnd(','); _stand += ")";
                    i.specification = _stand;
                }
            }

            return rt;
        }
        #endregion

        /// <summary>
        /// 中止商品匹配
        /// </summary>
        public void CloseProductRelations()
        {
            string productRelationsId = WebHelper.GetRequestParam("ID");
            // A positive dbInfoId switches the connection to that sub-database; 0, missing or
            // non-numeric input keeps the login shop's default database.
            int dbInfoId = WebHelper.GetRequestParam("dbInfoId").ToInt32IfNullOrEmpty(0);
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            if (dbInfoId > 0)
            {
                db.MultiDb = db.GetMultiDb(dbInfoId);
            }
            RaldalinDal dal = new RaldalinDal();
            RaldalinConfig raldalinConfig = GetMasterRaldalinConfig();
            // The relation is loaded before the close call, and this loaded object is what the
            // background task later uses to build the stock reset.
            var pinfo = dal.GetProductRelations(db, productRelationsId, LoginUser.getLoginShopId);


            bool result = dal.CloseProductRelations(db, productRelationsId, LoginUser.getLoginShopId);
            if (result)
            {
                // The stock reset only runs when the close succeeded, and it runs on a separate
                // thread, so the reply is sent without waiting for the stock push; the database
                // object is handed in as the thread state.
                ThreadHelper.StartNew(o =>
                {
                    IDataBase dbs = (IDataBase)o;
                    resetStockByProductRelation(dbs, raldalinConfig, pinfo);
                }, db);
            }
            write(result, true);
        }

        /// <summary>
        /// 根据匹配重置库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="qctconfig"></param>
        /// <param name="pinfo"></param>
        private void resetStockByProductRelation(IDataBase db, RaldalinConfig qctconfig, RaldalinProductRelations pinfo)
        {
            // A relation that could not be loaded leaves nothing to reset, so the method quietly
            // does nothing.
            if (pinfo == null)
            {
                return;
            }
            int shopId = pinfo.shopID;
            // One zero-quantity stock record is built for each storage relation of the shop; if
            // the shop has no storages, an empty list is still passed to SetStock.
            List<RaldalinStorageRelations> stores = new RaldalinDal().GetStoreage(db, shopId);

            List<StockInfo> infoList = new List<StockInfo>();
            foreach (var item in stores)
            {
                StockInfo stockInfo = new StockInfo();
                stockInfo.ErpProductID = pinfo.ErpProductID;
                stockInfo.EcShopSkuID = pinfo.EcShopSkuID;
                stockInfo.EcShopStorageID = item.EcShopStorageID;
                // Quantity is sent as the string "0", and size and color ids are 0, so the whole
                // SKU is zeroed in every storage rather than a single size or color.
                stockInfo.Qty = "0";
                stockInfo.OwnerID = pinfo.OwnerID;
                stockInfo.ErpSizeId = 0;
                stockInfo.ErpColorId = 0;
                infoList.Add(stockInfo);
            }

            new SyncHelper.SyncStorage(qctconfig).SetStock(db, infoList, qctconfig, shopId);
        }

        /// <summary>
        /// 匹配多个
        /// </summary>
        public void SetProductRelationsByList()
        {
            string json = WebHelper.GetRequestParam("list");
            string type = WebHelper.GetRequestParam("Type");
            // Each entry of the posted JSON array becomes one relation; the shop id is forced to
            // the login shop below, whatever the client sent.
            List<RaldalinProductRelations> list = json.ParseFormJson<List<RaldalinProductRelations>>();
            RaldalinConfig cfg = GetMasterRaldalinConfig();
            foreach (RaldalinProductRelations item in list)
            {
                item.shopID = LoginUser.getLoginShopId;
                // Each item is queued for a background stock reset before its relation is saved,
                // so the reset and the save run side by side with no ordering between them.
                ThreadPool.QueueUserWorkItem(new WaitCallback(restStock), item);

                IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
                // The save works on the value returned by item.copy() rather than on the item the
                // background reset is reading.
                RaldalinProductRelations raldalin = item.copy();
                RaldalinDal productDal = new RaldalinDal();
                bool result = productDal.SetProductRelationsMulti(db, cfg, raldalin, type);
            }
            // The reply is always result 1, whatever each SetProductRelationsMulti call returned
            // for its item.
            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj(), false);

        }

        /// <summary>
        /// 设置关系-新增或者编辑关系对象
        /// </summary>
        public void SetProductRelations()
        {
            RaldalinProductRelations pr = new RaldalinProductRelations();
            string erpProductId = WebHelper.GetRequestParam("ErpProductID");
            int shopId = LoginUser.getLoginShopId;
            pr.ErpProductID = erpProductId;
            pr.ErpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            pr.ErpProductName = WebHelper.GetRequestParam("ErpProductName");
            pr.EcShopProductID = WebHelper.GetRequestParam("EcShopProductID");
            //商城货品ID，非多库存，前端传的之前的id（用于修改操作）
            pr.EcShopSkuID = WebHelper.GetRequestParam("OldEcShopSkuID");
            //商城货品编号
            pr.EcShopSkuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            pr.EcShopSkuName = WebHelper.GetRequestParam("EcShopSkuName");
            pr.EcShopSpecification = WebHelper.GetRequestParam("EcShopSpecification");
            // An owner id that is missing falls back to 0.
            pr.OwnerID = WebHelper.GetRequestParam("OwnerID").ToInt32IfNull(0);
            pr.OwnerNo = WebHelper.GetRequestParam("OwnerNo");
            pr.OwnerName = WebHelper.GetRequestParam("OwnerName");
            string type = WebHelper.GetRequestParam("Type");
            pr.shopID = shopId;
            // The reset of the old SKU's stock is queued before the new relation is saved; both
            // run independently of each other.
            ThreadPool.QueueUserWorkItem(new WaitCallback(restStock), pr);

            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The multi-goods flag is read from the current shop's configuration, while the save
            // below uses the master configuration.
            RaldalinConfig raldalinConfig = GetRaldalinConfig();
            RaldalinProductRelations productRelations = pr.Copy<RaldalinProductRelations>();
            // Only the saved copy gets the new SKU id; pr keeps the old id for the queued reset.
            productRelations.EcShopSkuID = WebHelper.GetRequestParam("EcShopSkuID");
            productRelations.IsMutiRelation = raldalinConfig.IsOpenMatchMutiGoods;
            RaldalinDal dal = new RaldalinDal();
            RaldalinConfig cfg = GetMasterRaldalinConfig();
            var result = dal.SetProductRelationsMulti(db, cfg, productRelations, type);

            write(result, false);

        }

        /// <summary>
        /// 重置单个商品正负为0
        /// </summary>
        /// <param name="param"></param>
        private void restStock(object param)
        {
            // Runs on a thread-pool thread, so it rebuilds the database and configuration from the
            // shop id stored in the relation instead of the request context, and every exception
            // is swallowed so a failed reset cannot bring down the worker.
            try
            {
                RaldalinProductRelations pr = (RaldalinProductRelations)param;
                int shopId = pr.shopID;
                IDataBase db = DataBaseHelper.GetDB(pr.shopID.ToString());
                RaldalinDal dal = new RaldalinDal();
                List<RaldalinStorageRelations> stores = dal.GetStoreage(db, pr.shopID);
                RaldalinConfig raldalinCfg = dal.GetRaldalinConfig(db, shopId.ToString());
                List<StockInfo> infoList = new List<StockInfo>();
                foreach (var item in stores)
                {
                    StockInfo stockInfo = new StockInfo();
                    // Unlike resetStockByProductRelation, no ERP product id is set here; the
                    // records are keyed by shop SKU id, storage and owner only.
                    stockInfo.EcShopSkuID = pr.EcShopSkuID;
                    stockInfo.EcShopStorageID = item.EcShopStorageID;
                    stockInfo.Qty = "0";
                    stockInfo.OwnerID = pr.OwnerID;
                    stockInfo.ErpSizeId = 0;
                    stockInfo.ErpColorId = 0;
                    infoList.Add(stockInfo);
                }

                new SyncHelper.SyncStorage(raldalinCfg).SetStock(db, infoList, raldalinCfg, shopId);
            }
            catch
            {
                //忽略异常
            }
        }

        /// <summary>
        /// 无法匹配的商品信息
        /// </summary>
        public void GetProductCanNot()
        {
            string erpProductNo = WebHelper.GetRequestParam("ErpProductNo");
            string erpProductName = WebHelper.GetRequestParam("ErpProductName");
            string reasonType = WebHelper.GetRequestParam("ReasonType");
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            // Page size is fixed at 15 for this list; iTotal is overwritten by whichever query
            // branch runs below.
            int pageSize = 15;
            int iTotal = 1;
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig CfgM = GetMasterRaldalinConfig();

            // The sync flag for the page is on when any of the four product sync options is on.
            bool IsSync = CfgM.isSyncProduct > 0 || CfgM.isSyncUpdateProduct || CfgM.isSyncDeleteProduct || CfgM.isSyncProductStatus;
            //多库存分单规则是按客服，子库情况下不显示失败商品
            if (MultiHelper.GetBillSplitRule(CfgM) == EnumMultiBillSplitType.Customer && db.MultiDb.IsMaster == 0)
            {
                // With the customer-based bill split rule, a sub-database (IsMaster equal to 0)
                // never shows the sync option.
                IsSync = false;
            }

            int shopId = LoginUser.getLoginShopId;
            List<RaldalinProductRelations> list = new List<RaldalinProductRelations>();

            // Builds the comma list of reason codes that may be shown: 4, 5 and 9 are always
            // included, and each enabled sync option adds its pair. Example: add-sync on and
            // status-sync on gives "4,5,9,1,6,10,11".
            string canSyncType = "4,5,9,";
            if (CfgM.isSyncProduct > 0)
            {
                canSyncType += "1,6,";

            }
            if (CfgM.isSyncUpdateProduct)
            {
                canSyncType += "2,7,";
            }

            if (CfgM.isSyncDeleteProduct)
            {
                canSyncType += "3,8,";
            }
            if (CfgM.isSyncProductStatus)
            {
                canSyncType += "10,11,";
            }
            canSyncType = canSyncType.TrimEnd(',');
            // No filter, or "0", means all allowed codes; any other value that is not found inside
            // the allowed list is replaced by "999".
            if (string.IsNullOrEmpty(reasonType))
            {
                reasonType = canSyncType;
            }
            else
            {
                if (reasonType == "0")
                {
                    reasonType = canSyncType;
                }
                // This is a plain substring test on the comma list. Example: with update sync off
                // the list is "4,5,9", so a filter of "7" is not found and becomes "999".
                if (!canSyncType.Contains(reasonType))
                {
                    reasonType = "999";
                }
            }

            // A value of 2 for isSyncProduct selects the custom-view data source, which returns
            // the list and count together; other values use the standard source with an out
            // parameter for the total.
            if (CfgM.isSyncProduct == 2)//自定义视图
            {
                var data = SyncFactory.GetProduct2(LoginUser.getLoginShopId.ToString()).GetProductCanNot(db, CfgM, erpProductNo, erpProductName, reasonType, pageCurrent, pageSize);
                list = data.list;
                iTotal = data.count;
            }
            else
            {
                list = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString()).GetProductCanNot(db, CfgM, erpProductNo, erpProductName, reasonType, shopId, pageCurrent, pageSize, out iTotal);
            }


            // Replaces each numeric reason code with its display text. Codes 1, 2, 3 and 10 are
            // pending items and also get a waiting message; 4 and 5 get a duplicate warning; 6, 7,
            // 8 and 11 only get a failure label; 9 puts its whole explanation into Reason. Any
            // other code is left as it is.
            foreach (RaldalinProductRelations item in list)
            {
                switch (item.Reason)
                {
                    case "1":
                        item.Reason = "新增";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;
                    case "2":
                        item.Reason = "修改";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;
                    case "3":
                        item.Reason = "删除";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;
                    case "4":
                        item.Reason = "编号重复";
                        item.message = "该条信息在ERP中编号重复,同步系统将自动排除,请在ERP中修改重复的信息!";
                        break;
                    case "5":
                        item.Reason = "名称重复";
                        item.message = "该条信息在ERP中名称重复,同步系统将自动排除,请在ERP中修改重复的信息!";
                        break;
                    case "6":
                        item.Reason = "新增失败";
                        break;
                    case "7":
                        item.Reason = "修改失败";
                        break;
                    case "8":
                        item.Reason = "删除失败";
                        break;
                    case "9":
                        item.Reason = "该条信息编号为空,全程通同步时不允许编号为空,请在ERP中为该商品添加编号信息!";
                        break;
                    case "10":
                        item.Reason = "状态";
                        item.message = "后台系统已查询到,等待同步中!";
                        break;
                    case "11":
                        item.Reason = "状态同步失败";
                        break;
                }
            }

            // rowCount and pageSize feed the pager on the page; IsSync tells the page whether to
            // offer sync actions.
            var rstData = new
            {
                pageSize = pageSize,
                rowCount = iTotal,  //分页控件需要的
                list = list,//分页数据
                IsSync = IsSync
            };
            WebHelper.ResponseWrite(rstData.GetJsonByObj(), true);
        }


        /// <summary>
        /// 同步商品
        /// </summary>
        public void syncProduct()
        {
            RaldalinConfig raldalinCfg = GetMasterRaldalinConfig();
            object result = null;
            try
            {
                // Add, update and delete sync run one after another on the request thread, each
                // only when its option is on; status sync is not started here.
                if (raldalinCfg.isSyncProduct > 0)
                {
                    new SyncHelper.SyncAddProduct(raldalinCfg).TimeCallBack(raldalinCfg);
                }

                if (raldalinCfg.isSyncUpdateProduct)
                {
                    new SyncHelper.SyncUpdateProduct(raldalinCfg).TimeCallBack(raldalinCfg);
                }

                if (raldalinCfg.isSyncDeleteProduct)
                {
                    new SyncHelper.SyncDeleteProduct(raldalinCfg).TimeCallBack(raldalinCfg);
                }
                result = new { state = 0 };
            }
            catch (Exception ex)
            {
                // An exception from any step stops the later steps and returns state -1 with the
                // message; state 0 means every enabled step finished.
                result = new { state = -1, msg = ex.Message };
            }


            WebHelper.ResponseWrite(result.GetJsonByObj(), true);
        }


        #region 上架商品

        /// <summary>
        /// 获取星空商品列表
        /// </summary>
        public void GetSelectProductList()
        {
            // The database is picked by the configuration's shop id, while the product source is
            // picked by the login shop id.
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            IProduct2 dal = SyncFactory.GetProduct2(LoginUser.getLoginShopId.ToString());
            // Page index defaults to 1 and page size to 10 when the values are missing; the
            // keyword is read from the request key "keywrod".
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            string parentId = WebHelper.GetRequestParam("parentId");
            string keyword = WebHelper.GetRequestParam("keywrod");
            var responseData = dal.GetPtypeList(db, cfg.shopID, pageIndex, pageSize, parentId, keyword);

            WebHelper.ResponseWrite(responseData.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取星空商品列表
        /// </summary>
        public void GetSelectProductListChecked()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            string parentId = WebHelper.GetRequestParam("parentId");
            string keyword = WebHelper.GetRequestParam("keywrod");
            // Returns the products already added to the intermediate sync table, filtered by
            // keyword only.
            var responseData = new RaldalinDal().GetRaldalinSyncProductList(db, cfg.shopID, pageIndex, pageSize, keyword);
            WebHelper.ResponseWrite(responseData.GetJsonByObj(), true);
        }

        /// <summary>
        /// 添加星空中间表，调用新增商品
        /// </summary>
        public void AddRaldalinSyncProduct()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            IProduct2 dal = SyncFactory.GetProduct2(LoginUser.getLoginShopId.ToString());
            string pId = WebHelper.GetRequestParam("pId");

            // Adds the product given by pId to the intermediate table for the login shop; the
            // boolean result is returned as is.
            WebHelper.ResponseWrite(new { result = dal.AddRaldalinSyncProduct(db, LoginUser.getLoginShopId, pId) }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 星空按商品删除基本资料中的反冲
        /// </summary>
        public void DeleteRaldalinSyncProduct()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            string pId = WebHelper.GetRequestParam("pId");

            RaldalinDal dal = new RaldalinDal();
            // Removes the product from the intermediate table for the configuration's shop and
            // returns the data layer's result.
            WebHelper.ResponseWrite(new { result = dal.DeleteRaldalinSyncProduct(db, cfg.shopID, pId) }.GetJsonByObj(), true);
        }
        #endregion

        /// <summary>
        /// ERP商品列表页面
        /// </summary>
        public void GetErpProduct()
        {
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            IProduct dal = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            string skuNo = WebHelper.GetRequestParam("EcShopSkuNo");
            // selectType is passed on as the RelationsType filter; every filter value is passed as
            // a string, even when empty.
            string val = WebHelper.GetRequestParam("selectType");
            string ecShopState = WebHelper.GetRequestParam("ecShopState");
            string parID = WebHelper.GetRequestParam("parID");
            string standard = WebHelper.GetRequestParam("Standard");
            string modeltype = WebHelper.GetRequestParam("ModelType");
            // Page index falls back to 0 here, unlike the list calls above that default to 1; page
            // size defaults to 15.
            int pageCurrent = WebHelper.GetRequestParam("pageCurrent").ToInt(0);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(15);
            bool isShowStop = WebHelper.GetRequestParam("isShowStop").ToBool();
            var shopId = LoginUser.getLoginShopId;
            var multiDbId = WebHelper.GetRequestParam("multiDbId").ToInt32();
            var dicWhere = new Dictionary<string, string>();
            dicWhere.Add("EcShopSkuNo", skuNo);
            dicWhere.Add("RelationsType", val);
            dicWhere.Add("EcShopState", ecShopState);
            dicWhere.Add("ParID", parID);
            dicWhere.Add("Standard", standard);
            dicWhere.Add("ModelType", modeltype);
            dicWhere.Add("isShowStop", isShowStop.ToString());
            var param = new QueryPageParam()
            {
                shopId = shopId,
                MultiDbId = multiDbId,
                pageIndex = pageCurrent,
                pageSize = pageSize,
                dicWhere = dicWhere,
            };
            // param.rowCount is read after this call for the pager, and nothing in this method
            // sets it, so the query call is what fills it.
            var list = dal.GetRaldalinProductRelations(db, param);
            RaldalinConfig cfg = GetMasterRaldalinConfig();
            //检测启用有订单模式下允许修改商品对应规则
            var billSplitRule = MultiHelper.GetBillSplitRule(cfg);
            Boolean isSync = cfg.isSyncProduct > 0;
            //多库存分单规则是按客服，子库情况下不显示失败商品
            if (billSplitRule == EnumMultiBillSplitType.Customer && db.MultiDb.IsMaster != 1)
            {
                isSync = false;
            }

            var rstData = new
            {
                pageSize = pageSize,
                rowCount = param.rowCount,  //分页控件需要的
                pageCount = pageHelper.getPageCount(param.rowCount, pageSize),
                list = list,//分页数据
                isSync = isSync,
                IsMutiRelation = cfg.IsOpenMatchMutiGoods, //是否多商品匹配
            };

            WebHelper.ResponseWrite(rstData.GetJsonByObj(), true);
        }
        #region 客户列表
        /// <summary>
        /// 获取星空客户列表
        /// </summary>
        public void GetSelectCustomerList()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            string parentId = WebHelper.GetRequestParam("parentId");
            string keyword = WebHelper.GetRequestParam("keywrod");
            // The parent id filter travels in dicWhere under "ParentId"; the configuration is
            // passed along so the router can choose the data source.
            QueryPageParam queryParam = new QueryPageParam()
            {
                shopId = LoginUser.getLoginShopId,
                cfg = cfg,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
                dicWhere = new Dictionary<string, string>() { { "ParentId", parentId } },
            };
            var responseData = CustomerMemberRouter.GetSelectCustomerList(db, queryParam);
            WebHelper.ResponseWrite(responseData.GetJsonByObj(), true);
        }

        /// <summary>
        /// 获取星空客户列表
        /// </summary>
        public void GetSelectCustomerListChecked()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            ICustomer2 dal = SyncFactory.GetCustomer2(LoginUser.getLoginShopId.ToString());
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNull(10);
            string parentId = WebHelper.GetRequestParam("parentId");
            string keyword = WebHelper.GetRequestParam("keywrod");
            // Lists customers already added to the intermediate sync table, filtered by keyword
            // only; paging defaults are 1 and 10.
            var responseData = new RaldalinDal().GetRaldalinSyncCustomerList(db, cfg.shopID, pageIndex, pageSize, keyword);
            WebHelper.ResponseWrite(responseData.GetJsonByObj(), true);
        }

        /// <summary>
        /// 添加星空中间表，调用新增客户
        /// </summary>
        public void AddRaldalinSyncCustomer()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            string pId = WebHelper.GetRequestParam("pId");
            // Adds the customer given by pId to the intermediate table and replies with the
            // boolean result.
            bool result = CustomerMemberRouter.AddRaldalinSyncCustomer(db, cfg, pId);
            WebHelper.ResponseWrite(new { result = result }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 星空按客户删除基本资料中的反冲
        /// </summary>
        public void DeleteRaldalinSyncCustomer()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            string pId = WebHelper.GetRequestParam("pId");
            RaldalinDal dal = new RaldalinDal();
            // Removes the customer from the intermediate table for the configuration's shop and
            // returns the data layer's result.
            WebHelper.ResponseWrite(new { result = dal.DeleteRaldalinSyncCustomer(db, cfg.shopID, pId) }.GetJsonByObj(), true);
        }
        #endregion


        /// <summary>
        /// 获取电商商品SKU ID数据
        /// </summary>
        public void GetAllEcShopSkuId()
        {
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IProduct dal = SyncFactory.GetProduct(shopId.ToString());
            //删除本地缓存（取消因为重复点击【获取电商商品数据按钮】带来的缓存脏数据）
            CacheSQLiteHelper.Instance.Delete(shopId, ALLECSHOPSKUIDCACHEKEY);

            var res = dal.GetAllEcShopSkuId(db, shopId);
            // Replies with the number of SKU ids found, 0 when none; the list itself is only kept
            // in the cache for GetDeletedSkuIdList.
            if (res == null || !res.Any())
            {
                write(0, true);
            }
            else
            {
                //更新本地缓存
                CacheSQLiteHelper.Instance.Set(shopId, ALLECSHOPSKUIDCACHEKEY, res);

                write(res.Count, true);
            }
        }

        public void GetDeletedSkuIdList()
        {
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinConfig cfg = GetMasterRaldalinConfig();
            SyncHelper.SyncGetEcDeleteProduct downloader = new SyncHelper.SyncGetEcDeleteProduct(cfg);

            //删除本地缓存（取消因为重复点击【获取电商商品数据按钮】带来的缓存脏数据）
            CacheSQLiteHelper.Instance.Delete(shopId, ECSHOPDELETEDSKUIDCACHEKEY);

            //获取平台所有的skuid
            var allEcShopSkuIdList = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ALLECSHOPSKUIDCACHEKEY);
            // Without the list from GetAllEcShopSkuId this step cannot run and replies 0, so
            // GetAllEcShopSkuId must be called first.
            if (allEcShopSkuIdList == null || !allEcShopSkuIdList.Any())
            {
                write(0, true);
            }
            else
            {
                //获取平台已删除的sku id
                var res = downloader.GetDeletedSkuIdList(db, allEcShopSkuIdList, cfg);
                if (res == null || !res.Any())
                {
                    write(0, true);
                }
                else
                {
                    //更新本地缓存
                    CacheSQLiteHelper.Instance.Set(shopId, ECSHOPDELETEDSKUIDCACHEKEY, res);
                    write(res.Count, true);
                }
            }
        }

        public void LogicDeleteRaldalinProductRelationByEcShopSkuId()
        {
            int shopId = LoginUser.getLoginShopId;
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            IProduct dal = SyncFactory.GetProduct(shopId.ToString());

            // Reads the ids cached by GetDeletedSkuIdList; this is the last step of the three-call
            // sequence.
            var deletedSkuIdList = CacheSQLiteHelper.Instance.Get<List<int>>(shopId, ECSHOPDELETEDSKUIDCACHEKEY);
            //如果没有则重置erp同步到前台的数据
            if (deletedSkuIdList == null || !deletedSkuIdList.Any())
            {
                var res = dal.ResetAllIsEcDeleteRaldalinProductRelation(db, shopId);
                write(res, true);
            }
            else
            {
                //将平台删除的数据删除（修改is_ecdelete的值）
                var res = dal.LogicDeleteRaldalinProductRelationByEcShopSkuId(db, shopId, deletedSkuIdList);
                write(res, true);
            }
        }

        private void DeleteRaldalinProductRelationByErpIsDelete()
        {
            // The shop id is read on the request thread and captured by the background lambda,
            // which rebuilds its own database and configuration from it.
            int shopId = LoginUser.getLoginShopId;

            ThreadHelper.StartNew(() =>
            {
                IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
                RaldalinDal dal = new RaldalinDal();
                RaldalinConfig cfg = dal.GetRaldalinConfig(db, shopId.ToString());
                // Each product returned by GetDeleteProduct for the shop, with 0 as the last
                // argument, is passed one by one to DeleteProductSuccess.
                var ls = SyncFactory.GetProduct(shopId.ToString()).GetDeleteProduct(db, shopId, 0);
                foreach (var item in ls)
                {
                    dal.DeleteProductSuccess(db, item, cfg);
                }
            });
        }

        /// <summary>
        /// 触发商品上下架
        /// </summary>
        public void TriggerUpdateProduct()
        {
            string erpProductID = WebHelper.GetRequestParam("ErpProductID");
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinDal dal = new RaldalinDal();
            // Marks the ERP product for an update run; the reply is always result 1, since the
            // call's outcome is not checked.
            dal.TriggerProductUpdate(db, cfg.shopID, erpProductID);
            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj(), true);
        }


        #region 设置关系-Excel导入

        /// <summary>
        /// 设置关系-匹配批量商品
        /// </summary>
        public void SetShopProductRelations()
        {
            IDataBase db = DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The shop SKUs to match come as a JSON array in "ShopSkus"; the matcher returns
            // success and failure counts plus one error row per failed SKU.
            List<ShopProductInfoDto> shopSkus = WebHelper.GetRequestParam("ShopSkus").ParseFormJson<List<ShopProductInfoDto>>();
            IProduct dal = SyncFactory.GetProduct(LoginUser.getLoginShopId.ToString());
            RaldalinConfig cfg = GetRaldalinConfig();
            ProductMatchResult result = dal.MatchProductsMulti(db, cfg, new ProductMatchParam() { shopId = LoginUser.getLoginShopId, ShopSkus = shopSkus });

            List<ShopProductViewModelResult> errorList = result.ErrorList;

            int successNum = result.SuccessNum;
            int failNum = result.FailNum;

            //保存错误信息到Excel
            if (errorList.Any())
            {
                int shopId = LoginUser.getLoginShopId;
                ExportResult model = ExportHelper.Instance.GetExportResult<ExportResult>(shopId, _exportSetShopProductRelationsCacheKey);
                try
                {
                    ExcelData excelData = _buildErrorExcel(errorList, model.PhysicsPath);
                    ExcelDataResult writeResult = ExcelHelper.Instance.AppendData(excelData);
                    // A failed append is turned into an exception so it takes the same path as
                    // other errors: the export record is marked failed with the message and stored
                    // back under the same key.
                    if (!writeResult.isSuccess)
                    {
                        throw new Exception(writeResult.msg);
                    }
                }
                catch (Exception ex)
                {
                    ILog log = new LogHelper();
                    model.State = ExportStateType.Failture;
                    model.ErrorMsg = ex.Message;
                    ExportHelper.Instance.SetExportResult(shopId, _exportSetShopProductRelationsCacheKey, model);
                    log.WriteTraceLog(ex);
                }
            }

            // The counts are returned even when writing the error file failed; the failure only
            // shows up in the export record.
            var data = new { successNum = successNum, failNum = failNum };

            WebHelper.ResponseWrite(data.GetJsonByObj(), true);

        }

        /// <summary>
        /// 构建错误信息的Excel数据结构
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private ExcelData _buildErrorExcel(List<ShopProductViewModelResult> list, string filePath)
        {
            ExcelData excelData = new ExcelData();
            // An empty or null list gives an ExcelData with no file path, sheet or rows.
            if (list == null || !list.Any())
            {
                return excelData;
            }

            excelData.filePath = filePath;
            excelData.sheetName = "匹配失败商品信息";
            // The six header columns line up with the six values taken from each failed row below,
            // in the same order: SKU number, SKU name, specification, owner number, owner name and
            // failure message.
            excelData.RowHead = new List<string>() { "对应商城货品编号", "对应商城货品名称", "规格", "商品拥有者编号", "商品拥有者名称", "失败原因" };
            excelData.RowData = list.Select(i => new List<string>()
            {
                i.EcShopSkuNo,
                i.EcShopSkuName,
                i.EcShopSpecification,
                i.OwnerNo,
                i.OwnerName,
                i.Message
            }).ToList();
            return excelData;
        }
        #endregion

        #region 分布式数据库商品同步

        public void deleteFail()
        {
            string erpProductID = WebHelper.GetRequestParam("ErpProductID");
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            // Clears the failed sync state of a single ERP product and returns the data layer's
            // result.
            WebHelper.ResponseWrite(new { result = new RaldalinDal().DeleteProductFail(db, erpProductID, cfg.shopID) }.GetJsonByObj(), true);
        }
        public void resetProduct()
        {
            RaldalinConfig cfg = GetRaldalinConfig();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // The overload without a product id is called for the whole shop; the reply is always
            // result 1.
            new RaldalinDal().DeleteProductFail(db, cfg.shopID);
            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj(), true);

        }
        #endregion

    }
}
