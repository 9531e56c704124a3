/*
 * Pulls return orders for one shop from the remote service and imports the ones still needed into
 * the local store, on a timer. TimeCallBack runs each pass under a per-shop busy flag. getBatch
 * works out a time window, getReturnedOrder pages through the API, and addBatch records a job
 * batch row with the fetched count. insertIntoDb then filters the list in place and imports what
 * is left. The filter helpers share that one list object and shrink it by removing entries already
 * stored or already retried too often.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncGetReturnedOrder : BaseServiceWork
    {
        public SyncGetReturnedOrder(object _data) : base(_data)// 退货单同步操作
        {

        }

        public override void TimeCallBack(object obj)
        {
            // The cast sits outside the try, so a wrong argument type throws to the caller and
            // leaves the busy flag untouched.
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;
            // If a run is already in progress for this shop, this call does nothing; returning
            // before the try keeps the finally from clearing the other run's flag.
            if (SyncTag.getSyncReturnedBillState(raldalinConfig.shopID)) return;
            try
            {
                // Set inside the try so the finally below clears it even when the feature is off
                // or a step throws.
                SyncTag.setSyncReturnedBillState(true, raldalinConfig.shopID);
                if (raldalinConfig.extCfg.isSyncReturnedOrder)
                {
                    // 获取同步批次
                    RaldalinReturnedOrderJobbatch batchModel = this.getBatch(raldalinConfig);

                    // 获取退货单列表
                    ReturnedResult returnedOrderResults = this.getReturnedOrder(batchModel, raldalinConfig);

                    // The batch row is written even when the fetch returned null; it is then
                    // stored with a count of zero before the early return below.
                    batchModel = this.addBatch(raldalinConfig, batchModel, returnedOrderResults);

                    // A null result means an API page came back with a non-zero code; an ID below
                    // 1 means no batch row id was obtained. Either way nothing is imported.
                    if (returnedOrderResults == null || batchModel.ID < 1) return;

                    // 生成退货单
                    this.insertIntoDb(returnedOrderResults.returnedOrderList, raldalinConfig, batchModel.ID);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged rather than rethrown, so one failing run does not stop
                // later timer calls.
                WriteLog(raldalinConfig, "同步退货单", e.Message, e);
            }
            finally
            {
                SyncTag.setSyncReturnedBillState(false, raldalinConfig.shopID);
            }

        }

        /// <summary>
        /// Builds the next batch window from the shop's stored batch record. With no record the
        /// window starts at 1970-01-01; otherwise it starts one second after the stored EndTime, so
        /// consecutive windows don't overlap. The end is five seconds before now, e.g. a run at
        /// 10:00:00 ends the window at 09:59:55.
        /// </summary>
        public RaldalinReturnedOrderJobbatch getBatch(RaldalinConfig raldalinConfig)
        {

            DateTime dtNow = DateTime.Now;
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            RaldalinReturnedOrderDal dal = new RaldalinReturnedOrderDal();
            RaldalinReturnedOrderJobbatch batchModel = dal.GetJobbatch(db, raldalinConfig.shopID);
            if (batchModel == null)
            {
                batchModel = new RaldalinReturnedOrderJobbatch();
                batchModel.BeginTime = DateTime.Parse("1970-01-01 00:00:00");
                batchModel.EndTime = dtNow.AddSeconds(-5);
            }
            else
            {
                batchModel.BeginTime = batchModel.EndTime.AddSeconds(1);
                batchModel.EndTime = dtNow.AddSeconds(-5);
            }
            return batchModel;
        }
        // 订单获取
        public ReturnedResult getReturnedOrder(RaldalinReturnedOrderJobbatch batchModel, RaldalinConfig raldalinConfig, string returnedOrderID = "")
        {
            ReturnedResult result = new ReturnedResult();
            result.returnedOrderList = new List<returnedOrderListResult>();
            var parameters = new Dictionary<string, string>();
            // With a specific ID the query covers the past year and filters by that ID only;
            // without one it covers the last five days and asks only for orders in the
            // BUYER_SEND_GOODS state. Both windows are taken from the current clock.
            if (!string.IsNullOrEmpty(returnedOrderID))
            {
                parameters["startTime"] = DateTime.Now.AddYears(-1).ToString("yyyy-MM-dd HH:mm:ss");
                parameters["endTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                parameters["returnedOrderID"] = returnedOrderID;
            }
            else
            {
                parameters["startTime"] = DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd HH:mm:ss");
                parameters["endTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                parameters["returnedOrderState"] = "BUYER_SEND_GOODS";
            }

            parameters["timeType"] = "0";
            parameters["pageSize"] = "50";
            if (raldalinConfig.CalculateReturnedOrder)
            {
                parameters["CalculateReturnedOrder"] = "1";
            }
            // pageCount starts at 1 so the first page is always requested; each response then
            // replaces it with the server's count, e.g. 120 orders at 50 per page gives 3 and
            // calls for pages 1, 2 and 3.
            var pageCount = 1;
            var page = 1;
            while (page <= pageCount)
            {
                parameters["page"] = page.ToString();
                var returned = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID);

                var res = returned.ReturnedOrderGetAll(parameters);
                // A non-zero code on any page abandons the whole fetch and returns null,
                // discarding pages already collected, so the caller never imports a partial list.
                if (res.code != 0)
                {
                    return null;
                }
                if (res != null && res.code == 0 && res.result.returnedOrderList != null)
                {
                    result.returnedOrderList.AddRange(res.result.returnedOrderList);
                }
                // total and pageCount are overwritten on every page, so the last page fetched
                // supplies both.
                result.total = res.result.total;
                pageCount = res.result.pageCount;
                page += 1;
            }
            return result;
        }

        public RaldalinReturnedOrderJobbatch addBatch(RaldalinConfig raldalinConfig, RaldalinReturnedOrderJobbatch model, ReturnedResult returnedOrder)
        {
            int dataCount = returnedOrder != null ? returnedOrder.returnedOrderList.Count : 0;
            model.DataCount = dataCount;
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            RaldalinReturnedOrderDal dal = new RaldalinReturnedOrderDal();
            // AddJobBatch returns the new row's id, which becomes the batch id for the import;
            // TimeCallBack skips the import when it is below 1.
            int Id = dal.AddJobBatch(db, raldalinConfig.shopID, model.BeginTime, model.EndTime, model.DataCount);
            model.ID = Id;
            return model;
        }

        // 生成退货单
        public void insertIntoDb(List<returnedOrderListResult> returnedOrders, RaldalinConfig raldalinConfig, int JobbatchId)
        {
            // Only-one mode is honoured only for a real batch id; a JobbatchId of -1 falls back to
            // the general existence check.
            var isSyncReturnedOrderOnlyOne = raldalinConfig.isSyncReturnedOrderOnlyOne && JobbatchId != -1;
            IOrder dal = SyncFactory.GetOrder(raldalinConfig.shopID.ToString());
            // Both filter steps remove entries from returnedOrders in place, so the import below
            // receives only what neither step removed.
            this.removeReturnedOrders(dal, raldalinConfig, returnedOrders, isSyncReturnedOrderOnlyOne);
            this.removeReturnedOrdersByFailedCfg(dal, raldalinConfig, returnedOrders, raldalinConfig.ReturnOrderFaildRetryTimes);
            dal.ImportReturnedOrder(raldalinConfig, JobbatchId, returnedOrders);
        }

        public int removeReturnedOrders(IOrder dal, RaldalinConfig cfg, List<returnedOrderListResult> returnedOrders, bool isSyncReturnedOrderOnlyOne)
        {
            // Chooses where existence is checked: the new-order table through RaldalinOrderDal in
            // only-one mode, otherwise the shop's IOrder implementation.
            if (isSyncReturnedOrderOnlyOne)
            {
                return removeRaldalinNewReturnedOrder(dal, cfg, returnedOrders);
            }
            return removeReturnedOrders(dal, cfg, returnedOrders);
        }
        private int removeRaldalinNewReturnedOrder(IOrder dal, RaldalinConfig cfg, List<returnedOrderListResult> returnedOrders)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOrderDal orderdal = new RaldalinOrderDal();
            List<string> returnedOrderIds = new List<string>();
            int removeNum = 0;
            // Walking from the end lets removeOrders delete entries without shifting indices still
            // to be visited: each ID in a chunk comes from an index at or above i, so removals
            // only move later items.
            for (var i = returnedOrders.Count - 1; i > -1; i--)
            {
                returnedOrderIds.Add(returnedOrders[i].returnedOrderID);
                // IDs are checked in chunks of 50, and the last shorter chunk is flushed at i ==
                // 0. For 120 orders, queries go out at i = 70, 20 and 0 with 50, 50 and 20 IDs.
                if (returnedOrderIds.Count == 50 || i == 0)
                {
                    if (returnedOrderIds.Count > 0)
                    {
                        var existsList = orderdal.GetExistsRaldalinNewReturnedOrder(db, cfg.shopID, returnedOrderIds);
                        removeNum += this.removeOrders(existsList, returnedOrders);
                        returnedOrderIds.Clear();
                    }
                }
            }
            return removeNum;
        }
        public int removeReturnedOrders(IOrder dal, RaldalinConfig cfg, List<returnedOrderListResult> returnedOrders)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            List<string> returnedOrderIds = new List<string>();
            int removeNum = 0;
            // Same backward, 50-ID chunking as removeRaldalinNewReturnedOrder, but existence is
            // asked of the shop's IOrder implementation.
            for (var i = returnedOrders.Count - 1; i > -1; i--)
            {
                returnedOrderIds.Add(returnedOrders[i].returnedOrderID);
                if (returnedOrderIds.Count == 50 || i == 0)
                {
                    if (returnedOrderIds.Count > 0)
                    {
                        var existsList = dal.GetExistsReturnedOrder(db, cfg.shopID, returnedOrderIds);
                        removeNum += this.removeOrders(existsList, returnedOrders);
                        returnedOrderIds.Clear();
                    }
                }
            }
            return removeNum;
        }

        /// <summary>
        /// Removes from orders each entry whose returnedOrderID appears in existsList and returns
        /// how many went; a null or empty orders list returns 0 at once.
        /// </summary>
        public int removeOrders(List<RaldalinReturnedOrder> existsList, List<returnedOrderListResult> orders)
        {
            if (orders == null || orders.Count == 0) return 0;
            int num = 0;
            foreach (var item in existsList)
            {
                // Find returns the first match only, so each existing record removes at most one
                // entry.
                var deleteModel = orders.Find(x => x.returnedOrderID == item.returnedOrderID);
                if (deleteModel != null)
                {
                    orders.Remove(deleteModel);
                    num += 1;
                }
            }
            return num;
        }

        private void removeReturnedOrdersByFailedCfg(IOrder dal, RaldalinConfig cfg, List<returnedOrderListResult> returnedOrders, int returnOrderFaildRetryTimes)
        {
            // A limit of zero or less turns this filter off, and orders are imported regardless of
            // earlier failures.
            if (returnOrderFaildRetryTimes <= 0) return;
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinReturnedOrderDal reOrderDal = new RaldalinReturnedOrderDal();
            List<string> returnedOrderIds = new List<string>();
            int removeNum = 0;
            for (var i = returnedOrders.Count - 1; i > -1; i--)
            {
                returnedOrderIds.Add(returnedOrders[i].returnedOrderID);
                if (returnedOrderIds.Count == 50 || i == 0)
                {
                    if (returnedOrderIds.Count > 0)
                    {
                        // Each log row returned for this chunk carries a syncCount, which decides
                        // below whether retries are used up.
                        var existsList = reOrderDal.RaldalinReturnedOrderLogList(db, cfg.shopID, returnedOrderIds);
                        removeNum += this.removeOrders(existsList, returnedOrders, returnOrderFaildRetryTimes);
                        returnedOrderIds.Clear();
                    }
                }
            }
        }
        private int removeOrders(List<RALDALINReturnedOrderLog> existsList, List<returnedOrderListResult> orders, int returnOrderFaildRetryTimes)
        {
            if (orders == null || orders.Count == 0) return 0;
            int num = 0;
            foreach (var item in existsList)
            {
                // An order is dropped once its log shows syncCount at or above the limit: with a
                // limit of 3, a count of 3 removes it and a count of 2 keeps it for another try.
                var deleteModel = orders.Find(x => x.returnedOrderID == item.ReturnedOrderId && item.syncCount >= returnOrderFaildRetryTimes);
                if (deleteModel != null)
                {
                    orders.Remove(deleteModel);
                    num += 1;
                }
            }
            return num;
        }
    }
}
