/*
 * Pushes ERP stock quantities for one shop to the online service and records the service's per-SKU
 * outcome in the local database. A timer tick enters TimeCallBack, which guards the run with a
 * per-shop flag in SyncTag. It then either hands the work to SyncStorageMulti or runs doSync,
 * which pulls stock rows from the version-specific ERP provider and passes them to SetStock.
 * SetStock splits the rows into batches of ten, and PostItemsToServer sends each batch through
 * SetEcShopStock and stores the reply through the FZ, SP or default writer chosen by ERP version.
 * The sendFailMsg field carries any per-SKU failure from the batches back to TimeCallBack, which
 * sends a single push message after the run.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Linq;
namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步库存
    /// </summary>
    public class SyncStorage : BaseServiceWork
    {
        /// <summary>
        /// Set by PostItemsToServer when any SKU in a reply has state "0". TimeCallBack clears it
        /// before a run and reads it afterwards, so it reflects only that run.
        /// UploadStockByEcshopSkuIds can also set it, but nothing on that path reads it.
        /// </summary>
        private bool sendFailMsg;

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_data"></param>
        public SyncStorage(object _data)
            : base(_data)
        {

        }
        #endregion

        #region 时间回调方法
        /// <summary>
        /// 时间回调方法
        /// </summary>
        /// <param name="obj"></param>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // Another run for this shop is still marked as in progress, so this tick is skipped.
            // The flag is kept per shop, so other shops still run.
            if (SyncTag.getSyncStockState(cfg.shopID))
            {
                return;
            }
            try
            {
                if (!cfg.isSyncStock)
                {
                    // Returning from inside the try still runs the finally block, which clears the
                    // flag as well.
                    SyncTag.setSyncStockState(false, cfg.shopID);
                    return;
                }
                // Reset per run so that a failure from an earlier run does not trigger a new push
                // message.
                sendFailMsg = false;
                SyncTag.setSyncStockState(true, cfg.shopID);
                var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                // Multi-mode shops are handled entirely by SyncStorageMulti with the same config,
                // and doSync is not run for them.
                if (Utils.MultiHelper.IsOpenMultiByShopId(cfg.shopID))
                {
                    new SyncStorageMulti(cfg).TimeCallBack(cfg);
                }
                else
                {
                    doSync(db, cfg);
                }
                if (sendFailMsg)
                {
                    // One push with empty text is sent per run, however many batches reported
                    // failures.
                    Utils.MsgPushHelper.instance(cfg).SendStockFail("");
                }

            }
            catch (Exception ex)
            {
                WriteLog(cfg, "同步库存", ex.Message, ex);
            }
            finally
            {
                // Runs on every exit path, including the early return and exceptions, so a failed
                // run does not leave the shop blocked for later ticks.
                SyncTag.setSyncStockState(false, cfg.shopID);
            }
        }
        #endregion
        #region 同步库存
        /// <summary>
        /// 同步库存
        /// </summary>
        protected virtual bool doSync(IDataBase db, RaldalinConfig raldalinConfig)
        {
            var Stock = global::RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetStock(raldalinConfig.shopID.ToString());
            var raldalinDal = global::RALDALIN.Client.Business.Sync.RALDALIN.FactoryQCTDB.GetRaldalinDal(raldalinConfig.shopID);
            int shopID = raldalinConfig.shopID;
            // This timestamp is read before any stock is fetched and is passed to
            // UpdateStorageTime only after the loop ends. The value saved is therefore the one
            // taken before fetching began.
            string storageTime = raldalinDal.GetDBTS(db, "");
            int pageSize = 500;
            QueryStockCanParam queryParam = new QueryStockCanParam();
            queryParam.shopID = shopID;
            queryParam.ErpProductName = "";
            queryParam.ErpProductNo = "";
            queryParam.ErpStorageNo = "";
            queryParam.ErpStorageName = "";
            // Rows are filtered from the shop's last saved StorageTime, which the timestamp read
            // above replaces when this run finishes.
            queryParam.StorageTime = raldalinConfig.StorageTime;
            // pageCurrent is never advanced in this loop, so every pass requests page 1 with
            // identical parameters.
            queryParam.pageCurrent = 1;
            queryParam.pageSize = pageSize;
            queryParam.isSyncTask = true;
            // Caps the passes. currentCount starts at 1 and the stop test runs after each pass as
            // currentCount > 10, so at most 11 fetches happen: pass 11 sees 11 > 10 and stops.
            int circuleCount = 10;
            int currentCount = 1;
            bool hasData = true;
            do
            {
                var stockCanResult = Stock.GetStockCan(db, queryParam);
                var stockList = stockCanResult.data;

                //设置库存
                SetStock(db, stockList, raldalinConfig, shopID);
                #region 时间间隔
                // Short pause between passes against the ERP provider.
                ThreadHelper.Sleep(10);
                #endregion
                // The loop ends when the pass cap is exceeded or the reply carries no rows.
                if (currentCount > circuleCount || stockCanResult == null || stockCanResult.data == null || stockCanResult.data.Count == 0)
                    hasData = false;
                currentCount++;
            } while (hasData);
            // The result goes back to TimeCallBack, which ignores it.
            return raldalinDal.UpdateStorageTime(db, shopID, storageTime);
        }
        #endregion

        #region 上传指定订单商品的库存
        /// <summary>
        /// 上传指定订单商品的库存
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="OrderId"></param>
        public void UploadStockByOrderId(RaldalinConfig raldalinConfig, string OrderId)
        {
            var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            RaldalinNewOrderItemsDal orderItemsDal = new RaldalinNewOrderItemsDal();
            // Gathers the goodsID of each item on the order into a comma-separated list and uses
            // it as the EcShop SKU id filter for the upload below.
            string EcShopSkuIds = orderItemsDal.GetItemsByOrderId(db, OrderId, raldalinConfig.shopID.ToString()).Select(x => x.goodsID.ToString()).ToJoinString(',');
            UploadStockByEcshopSkuIds(raldalinConfig, EcShopSkuIds);
        }
        #endregion

        #region 上传指定的库存
        /// <summary>
        /// 上传指定的库存
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="EcShopSkuIds"></param>
        public void UploadStockByEcshopSkuIds(RaldalinConfig raldalinConfig, string EcShopSkuIds)
        {
            // Nothing is fetched or posted when stock sync is switched off for the shop.
            if (!raldalinConfig.isSyncStock)
                return;
            if (string.IsNullOrEmpty(EcShopSkuIds))
                return;
            var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            var Stock = global::RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetStock(raldalinConfig.shopID.ToString());
            QueryStockCanParam queryParam = new QueryStockCanParam();
            queryParam.shopID = raldalinConfig.shopID;
            queryParam.ErpProductName = "";
            queryParam.ErpProductNo = "";
            queryParam.ErpStorageNo = "";
            queryParam.ErpStorageName = "";
            queryParam.StorageTime = raldalinConfig.StorageTime;
            queryParam.pageCurrent = 1;
            queryParam.pageSize = 500;
            // Unlike doSync, this query is limited to the given SKU ids and pages forward.
            queryParam.EcshopSkuIds = EcShopSkuIds;
            queryParam.isSyncTask = true;
            var stockList = new List<StockInfo>();
            PageResult<List<StockInfo>> stockCanResult;
            // Pages until a reply is empty or pageCurrent passes the pageCount of the last reply;
            // for example, pageCount 3 fetches pages 1, 2 and 3. All rows are gathered before
            // anything is posted.
            do
            {
                stockCanResult = Stock.GetStockCan(db, queryParam);
                if (stockCanResult == null || stockCanResult.data == null || stockCanResult.data.Count == 0) break;
                stockList.AddRange(stockCanResult.data);
                queryParam.pageCurrent++;
                ThreadHelper.Sleep(100);
            } while (queryParam.pageCurrent <= stockCanResult.pageCount);
            // The whole collected list goes through SetStock once, which still splits it into
            // batches of ten.
            SetStock(db, stockList, raldalinConfig, raldalinConfig.shopID);
        }
        #endregion
        #region 同步库存调到线上ERP仓库
        /// <summary>
        /// 同步库存调到线上ERP仓库
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <param name="updateStockParamList"></param>
        private CoreAPIResult<UpdateSkuStockResult> SetEcShopStock(RaldalinConfig raldalinConfig, List<StockInfo> updateStockParamList)
        {
            RaldalinServiceAPI api = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);
            System.Collections.Generic.Dictionary<string, string> param = new System.Collections.Generic.Dictionary<string, string>();
            //拼装参数
            string skuIds = "";
            string storageIds = "";
            string skuQtys = "";
            string ownerIDs = "";
            string costPrices = "";

            // Builds five comma-joined lists in item order, so the n-th entry of each list belongs
            // to the same stock row. For example, rows (sku 11, storage 5) and (sku 12, storage 6)
            // give skuId "11,12" and storageID "5,6".
            foreach (var item in updateStockParamList)
            {
                skuIds = skuIds + item.EcShopSkuID + ",";
                storageIds = storageIds + item.EcShopStorageID + ",";
                skuQtys = skuQtys + item.Qty.RemoveInvalid0() + ",";
                ownerIDs = ownerIDs + item.OwnerID + ",";
                // A blank ERP cost price is sent as -1 so that the lists keep the same number of
                // entries.
                costPrices = costPrices + (!string.IsNullOrWhiteSpace(item.ErpCostPrice) ? item.ErpCostPrice : "-1") + ",";
            }
            // TrimEnd drops the trailing comma left by the loop.
            param["skuId"] = skuIds.TrimEnd(',');
            param["storageID"] = storageIds.TrimEnd(',');
            param["qty"] = skuQtys.TrimEnd(',');
            param["ownerID"] = ownerIDs.TrimEnd(',');
            param["costPrice"] = costPrices.TrimEnd(',');
            // The StockMode key is added only when GetStockMode is true; otherwise it is left out
            // entirely.
            if (GetStockMode(raldalinConfig))
            {
                param["StockMode"] = "1";
            }
            return api.UpdateSkuStock(param);
        }
        #endregion

        #region 获取库存模式
        /// <summary>
        /// 获取库存模式
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        private bool GetStockMode(RaldalinConfig raldalinConfig)
        {
            // True only when the sync type is 虚拟库存 and the s15 entry is either absent or converts
            // to true. An s15 entry that converts to false turns the mode off.
            if (raldalinConfig.StockSyncType != StockSyncTypeEnum.虚拟库存)
            {
                return false;
            }
            var s15ext = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.s15_推普通件品为可用库存.ToString());
            if (s15ext != null && !s15ext.KeyValue.ToBoolean())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取显示模式
        /// </summary>
        /// <param name="raldalinConfig"></param>
        /// <returns></returns>
        private bool IsShowStockMode(RaldalinConfig raldalinConfig)
        {
            // Reads the sync type from the d22 entry in ExtInfo instead of StockSyncType; a
            // missing entry counts as 0.
            var stockSyncExt = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.d22_库存同步类型.ToString());
            int stockSyncType = stockSyncExt == null ? 0 : (int)stockSyncExt.KeyValue.ToEnum<StockSyncTypeEnum>();
            var s15ext = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.s15_推普通件品为可用库存.ToString());
            bool s15 = s15ext == null ? false : s15ext.KeyValue.ToBoolean();
            // True only for type 1 when s15 is absent or false, so the virtual-stock remark
            // appears when s15 is not set to true.
            if (stockSyncType == 1 && !s15)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region 同步库存到本地
        /// <summary>
        /// 同步库存到本地
        /// </summary>
        /// <param name="UpdateSkuStockResult"></param>
        /// <param name="paramList"></param>
        /// <param name="shopid"></param>
        /// <returns></returns>
        private bool SetErpStock(IDataBase db, CoreAPIResult<UpdateSkuStockResult> UpdateSkuStockResult, List<StockInfo> paramList, int shopid, RaldalinConfig raldalinConfig)
        {
            bool result = false;//返回标志            
            // Returns false when the call failed or returned no list. A list with no rows also
            // gives false, because the loop never runs.
            if (UpdateSkuStockResult.code != 0 || UpdateSkuStockResult.result.skuStockList == null)
            {
                return result;
            }
            foreach (skuStockModel updateSkuStock in UpdateSkuStockResult.result.skuStockList)
            {
                RaldalinDal raldalinDal = new RaldalinDal();
                // Pairs the reply row with its request row by owner, SKU and storage, compared as
                // strings.
                var param = paramList.Find(x => x.OwnerID.ToString() == updateSkuStock.ownerID && x.EcShopSkuID.ToString() == updateSkuStock.skuId && x.EcShopStorageID.ToString() == updateSkuStock.storageID);
                string goodsID = raldalinDal.GetErpGoodsId(db, updateSkuStock.skuId, updateSkuStock.ownerID, shopid);
                // When the DAL finds no ERP goods id (empty or "0"), the id already on the request
                // row is used.
                if (string.IsNullOrEmpty(goodsID) || goodsID == "0")
                {
                    goodsID = param.ErpProductID;
                }
                int storageID = raldalinDal.GetErpStorageID(db, updateSkuStock.storageID, shopid).ToInt32IfNull(0);
                // Writes the resolved ids back onto the request row, which AddRaldalinStock then
                // stores.
                param.ErpProductID = goodsID;
                param.ErpStorageID = storageID.ToString();
                param.shopId = shopid;
                #region 备注添加虚拟库存明细
                string message = updateSkuStock.msg;
                if (IsShowStockMode(raldalinConfig))
                {
                    // Appends the ERP virtual quantity, the online unshipped quantity and the
                    // quantity actually sent to the service's message, or uses it alone when there
                    // is no message.
                    string remark = " ERP虚拟库存量" + param.VirtualQty + ",线上未发货占用量：" + param.RaldalinDraftQty + ",实际同步数量：" + param.Qty;
                    message = string.IsNullOrEmpty(message) ? remark : message + remark;
                }
                #endregion
                // The local record is keyed by ERP goods, ERP storage and EcShop SKU; a missing
                // record is inserted, an existing one is updated with the reply's newQty.
                RaldalinStock raldalinStock = raldalinDal.GetRaldalinStock(db, goodsID, storageID, param.EcShopSkuID, shopid);
                if (raldalinStock == null)
                {
                    raldalinDal.AddRaldalinStock(db, param, updateSkuStock.state.ToInt32IfNull(0), message);
                }
                else
                {
                    raldalinStock.ErpCostPrice = param.ErpCostPrice;
                    raldalinDal.UpdateRaldalinStock(db, raldalinStock, updateSkuStock.newQty, shopid, updateSkuStock.state.ToInt32IfNull(0), param.RaldalinUpdateTime, message);
                }
                // Rows are stored whatever their state, and the method returns true once any row
                // has been handled.
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 同步库存到本地
        /// </summary>
        /// <param name="UpdateSkuStockResult"></param>
        /// <param name="paramList"></param>
        /// <param name="shopid"></param>
        /// <returns></returns>
        private bool FZSetErpStock(IDataBase db, CoreAPIResult<UpdateSkuStockResult> UpdateSkuStockResult, List<StockInfo> paramList, int shopid)
        {
            bool result = false;//返回标志            
            if (UpdateSkuStockResult.code != 0 || UpdateSkuStockResult.result.skuStockList == null)
            {
                return result;
            }
            foreach (skuStockModel updateSkuStock in UpdateSkuStockResult.result.skuStockList)
            {
                // Only rows with state "1" are stored here; rows with other states are skipped,
                // unlike in SetErpStock.
                if (updateSkuStock.state != "1") continue;
                var raldalinDal = new RaldalinDal();
                var param = paramList.Find(x => x.OwnerID.ToString() == updateSkuStock.ownerID && x.EcShopSkuID.ToString() == updateSkuStock.skuId && x.EcShopStorageID.ToString() == updateSkuStock.storageID);
                string goodsID = raldalinDal.GetFZErpGoodsId(db, updateSkuStock.skuId, updateSkuStock.ownerID, shopid);
                if (string.IsNullOrEmpty(goodsID) || goodsID == "0")
                {
                    goodsID = param.ErpProductID;
                }
                int storageID = Convert.ToInt32(raldalinDal.GetErpStorageID(db, updateSkuStock.storageID, shopid));
                // FZ records are keyed by goods, storage, size and color, and a new record takes
                // the reply's newQty.
                var raldalinStock = raldalinDal.GetFZRaldalinStock(db, goodsID, storageID, param.ErpSizeId, param.ErpColorId, shopid);
                if (raldalinStock == null)
                {
                    raldalinDal.AddFZRaldalinStock(db, goodsID, storageID, param.ErpSizeId, param.ErpColorId, shopid, updateSkuStock.newQty);
                }
                else
                {
                    raldalinStock.ErpCostPrice = param.ErpCostPrice;
                    // Passes 0 as the update time, where the default writer passes the row's
                    // RaldalinUpdateTime.
                    raldalinDal.UpdateRaldalinStock(db, raldalinStock, updateSkuStock.newQty, shopid, updateSkuStock.state.ToInt32IfNull(0), 0, updateSkuStock.msg);
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 同步库存到本地
        /// </summary>
        /// <param name="UpdateSkuStockResult"></param>
        /// <param name="paramList"></param>
        /// <param name="shopid"></param>
        /// <returns></returns>
        private bool SPSetErpStock(IDataBase db, CoreAPIResult<UpdateSkuStockResult> UpdateSkuStockResult, List<StockInfo> paramList, int shopid)
        {
            bool result = false;//返回标志            
            if (UpdateSkuStockResult.code != 0 || UpdateSkuStockResult.result.skuStockList == null)
            {
                return result;
            }
            foreach (skuStockModel updateSkuStock in UpdateSkuStockResult.result.skuStockList)
            {
                if (updateSkuStock.state != "1") continue;
                var raldalinDal = new RaldalinDal();
                var param = paramList.Find(x => x.OwnerID.ToString() == updateSkuStock.ownerID && x.EcShopSkuID.ToString() == updateSkuStock.skuId && x.EcShopStorageID.ToString() == updateSkuStock.storageID);
                string goodsID = raldalinDal.GetSpecErpGoodsId(db, updateSkuStock.skuId, updateSkuStock.ownerID, shopid);
                if (string.IsNullOrEmpty(goodsID) || goodsID == "0")
                {
                    goodsID = param.ErpProductID;
                }
                int storageID = Convert.ToInt32(raldalinDal.GetErpStorageID(db, updateSkuStock.storageID, shopid));
                // Copies the resolved ids and the reply's quantity, state and message onto the
                // request row, because AddSPRaldalinStock receives only that row.
                param.ErpProductID = goodsID;
                param.ErpStorageID = storageID.ToString();
                param.EcShopSkuID = updateSkuStock.skuId;
                param.shopId = shopid;
                param.Qty = updateSkuStock.newQty;
                param.State = updateSkuStock.state.ToInt32IfNull(0);
                param.Msg = updateSkuStock.msg;
                // SP records are keyed by goods, storage and ErpKWId.
                var raldalinStock = raldalinDal.GetSPRaldalinStock(db, goodsID, storageID, param.ErpKWId, shopid);
                if (raldalinStock == null)
                {
                    raldalinDal.AddSPRaldalinStock(db, param);
                }
                else
                {
                    raldalinStock.ErpCostPrice = param.ErpCostPrice;
                    raldalinDal.UpdateRaldalinStock(db, raldalinStock, updateSkuStock.newQty, shopid, updateSkuStock.state.ToInt32IfNull(0), 0, updateSkuStock.msg);
                }
                result = true;
            }
            return result;
        }
        /// <summary>
        /// 设置库存
        /// </summary>
        /// <param name="updateStockParamAllList"></param>
        /// <returns></returns>
        public bool SetStock(IDataBase db, List<StockInfo> updateStockParamAllList, RaldalinConfig raldalinConfig, int shopID)
        {
            // Null or empty input gives false. Disabled stock sync gives true without posting
            // anything.
            if (updateStockParamAllList == null || !updateStockParamAllList.Any()) return false;
            if (!raldalinConfig.isSyncStock)
            {
                return true;
            }
            try
            {
                bool result = false;
                List<StockInfo> updateStockParamList = new List<StockInfo>();
                // num is 1-based. A batch is sent at every tenth row and at the last row, so 23
                // rows are sent as batches of 10, 10 and 3.
                int num = 1;
                int totalCount = updateStockParamAllList.Count;
                foreach (StockInfo updateSkuStock in updateStockParamAllList)
                {
                    updateStockParamList.Add(updateSkuStock);
                    if (num % 10 == 0 || num == totalCount)
                    {
                        // result is overwritten per batch, so the return value reflects only the
                        // last batch. The ref list comes back as a new empty list, ready for the
                        // next batch.
                        PostItemsToServer(db, raldalinConfig, shopID, ref result, ref updateStockParamList);
                    }
                    num++;
                }
                return result;
            }
            catch
            {
                // Failures inside a batch are caught in PostItemsToServer; this catch returns
                // false for anything else.
                return false;
            }
        }

        /// <summary>
        /// 传10个商品库存到线上、同步到erp本地
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="shopID"></param>
        /// <param name="result"></param>
        /// <param name="updateStockParamList"></param>
        private void PostItemsToServer(IDataBase db, RaldalinConfig raldalinConfig, int shopID, ref bool result, ref List<StockInfo> updateStockParamList)
        {
            try
            {
                // 1.更新线上库存
                CoreAPIResult<UpdateSkuStockResult> UpdateSkuStockResult = SetEcShopStock(raldalinConfig, updateStockParamList);
                // Any reply row with state "0" marks the run for a failure push in TimeCallBack.
                if (UpdateSkuStockResult != null && UpdateSkuStockResult.result != null)
                {
                    if (UpdateSkuStockResult.result.skuStockList.FindAll(x => x.state == "0").Count() > 0)
                    {
                        sendFailMsg = true;
                    }
                }
                // 2.更新erp库存
                if (Utils.ErpVersion.IsFZ(shopID.ToString()))
                {
                    result = FZSetErpStock(db, UpdateSkuStockResult, updateStockParamList, shopID);
                }
                else if (Utils.ErpVersion.IsSP(shopID.ToString()))
                {
                    result = SPSetErpStock(db, UpdateSkuStockResult, updateStockParamList, shopID);
                }
                else
                {
                    result = SetErpStock(db, UpdateSkuStockResult, updateStockParamList, shopID, raldalinConfig);
                }
                // The list is replaced here and in the catch block, so rows from a failed batch
                // are not carried into the next one.
                updateStockParamList = new List<StockInfo>();
            }
            catch (Exception ex)
            {
                // On an exception, result keeps the value from the previous batch.
                ILog log = LogHelper.GetLogger();
                log.Caption = string.Format("=同步库存失败shopid:{0}=", shopID);
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(ex);
                updateStockParamList = new List<StockInfo>();
            }
        }
        #endregion

    }
}
