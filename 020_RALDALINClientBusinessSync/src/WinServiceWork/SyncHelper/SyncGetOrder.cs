/*
 * Periodically pulls one shop's orders from the cloud order API over a time window, records them,
 * and writes the wanted ones into whichever local ERP order table the shop is set up for.
 * TimeCallBack drives the run. It works out the window, pages through the API, saves the window as
 * a batch row and stores the raw orders. splitDo then deletes cancelled or closed orders and
 * imports the rest. Afterwards the same split is replayed over the repair list read from the local
 * database, and a background stock upload is started for the SKUs involved. A per-shop SyncTag
 * flag keeps two runs for one shop from overlapping, and imports into the ERP tables are
 * serialised under locker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Threading.Tasks;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// Timer-driven worker for one shop. Each tick receives the shop's RaldalinConfig and runs the
    /// full download, cancel, import and stock-upload cycle.
    /// </summary>
    public class SyncGetOrder : BaseServiceWork
    {
        /// <summary>
        /// The data object is handed unchanged to BaseServiceWork.
        /// </summary>
        public SyncGetOrder(object _data)
            : base(_data)
        {
        }

        /// <summary>
        /// 定时执行的回调方法
        /// </summary>
        /// <param name="obj"></param>
        public override void TimeCallBack(object obj)
        {
            // The timer state must be the shop's RaldalinConfig; any other type makes this cast
            // throw before the try block.
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // Per-shop guard: if an earlier tick for this shop is still running, this tick only
            // logs and exits.
            if (SyncTag.getSyncOrderState(cfg.shopID))
            {
                writelog("已有订单下载队列在下载",cfg);
                return;
            }
            try
            {
                // The flag is set inside the try, so the finally block clears it on every exit
                // path, including the early return below.
                SyncTag.setSyncOrderState(true, cfg.shopID);
                // Nothing runs unless order download or cancel sync is enabled. Either one alone
                // is enough, because splitDo checks each of them separately.
                if (!(cfg.isSyncOrder || (cfg.extCfg != null && cfg.extCfg.isSyncCancel == 1)))
                    return;

                //获取时间段
                RaldalinOrderJobbatch batch = getBatch(cfg);

                //根据时间段获取订单
                OrdersListResult result = getOrders(batch, cfg);
                // DataCount is the raw number of orders fetched, before any status filtering or
                // de-duplication.
                int dataCount = result != null ? result.orders.Count : 0;
                //修改订单下载数量
                batch.DataCount = dataCount;
                //将时间段插入数据库中
                batch = addBatch(cfg, batch);
                //记录原始订单
                if (result != null && batch.ID > 0)
                {
                    // Raw orders are saved before splitDo. The save can raise UpdateOriginalEvent
                    // for changed orders, which may delete their ERP copies before the import step
                    // runs.
                    MarkRaldalinOriginalOrder(result.orders, cfg);
                    // Orders already present in the ERP table are removed from this list during
                    // import, so the list may be shorter after this call.
                    splitDo(cfg, result.orders, batch.ID);
                }
                
                //从云平台获取数据比对后插入本地数据库
                syncByLocalData(cfg);

                // The flag is cleared before the stock upload so a following tick can start while
                // the upload thread is still working. The finally block clears it a second time.
                SyncTag.setSyncOrderState(false, cfg.shopID);
                //订单上传库存
                UploadStockByOrder(cfg, result.orders);
            }
            catch (System.Exception e)
            {
                // Any exception stops the rest of the cycle, including the stock upload. It is
                // only logged, so the timer keeps firing.
                writelog(e.Message, cfg, e);
                return;
            }
            finally
            {
                SyncTag.setSyncOrderState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 订单上传库存
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="orderList"></param>
        public void UploadStockByOrder(RaldalinConfig cfg, List<OrderIndexResult> orderList)
        {
            // An empty or null order list, or stock sync switched off, means there is nothing to
            // upload.
            if (orderList == null || orderList.Count == 0)
            {
                return;
            }
            if (!cfg.isSyncStock)
            {
                return;
            }
            var skuIdList = new List<string>();
            // Orders without items add no SKUs. Each order's SKUs are de-duplicated here, and the
            // combined list is de-duplicated again below, so every SKU id is uploaded once.
            orderList.ForEach(i =>
            {
                if (i.orderItems == null || i.orderItems.Count == 0)
                { return; }
                skuIdList.AddRange(i.orderItems.Select(j => { return j.skuId; }).Distinct());
            });
            skuIdList = skuIdList.Distinct().ToList();

            // The upload runs on a separate thread, so TimeCallBack returns without waiting for
            // it. The SKU ids are passed as one comma-joined string.
            ThreadHelper.StartNew(new Action(() =>
            {

                new SyncStorage(cfg).UploadStockByEcshopSkuIds(cfg, skuIdList.ToJoinString(','));
            }));
        }

        /// <summary>
        /// Cancel handling comes before import. The same orders list feeds both branches, so an
        /// order can be both deleted and imported only if cfg.orderState selects cancelled or
        /// closed statuses.
        /// </summary>
        public void splitDo(RaldalinConfig cfg,List<OrderIndexResult> orders,int batchId)
        {
            if (cfg.extCfg != null && cfg.extCfg.isSyncCancel == 1)
            {
                // A tradeStatus that cannot be parsed falls back to FINISHED, so it is never
                // treated as cancelled. Only TRADE_CANCELED and TRADE_CLOSED reach the delete
                // step.
                var cancelOrderList = orders.Where(x => x.tradeStatus.ToEnum(OrderTradeStatusEnum.FINISHED) == OrderTradeStatusEnum.TRADE_CANCELED || x.tradeStatus.ToEnum(OrderTradeStatusEnum.FINISHED) == OrderTradeStatusEnum.TRADE_CLOSED).ToList();
                toHandlerCancelOrder(cancelOrderList, cfg);
            }
            if (cfg.isSyncOrder)
            {
                // isNeedDownOrder decides which orders go on to the ERP import.
                var orderList = orders.Where(x => isNeedDownOrder(cfg, x)).ToList();
                insertIntoDb(orderList, cfg, batchId);
            }
        }

        /// <summary>
        /// Status filter for import. A specific cfg.orderState means exact, trimmed equality. An
        /// empty value or ALL falls back to a rule that keeps only orders awaiting shipment.
        /// </summary>
        public bool isNeedDownOrder(RaldalinConfig cfg,OrderIndexResult item)
        {
            // Example: orderState "WAIT_BUYER_PAY" keeps only orders whose trimmed tradeStatus is
            // exactly that string.
            if (!string.IsNullOrEmpty(cfg.orderState) && cfg.orderState != OrderTradeStatusEnum.ALL.ToString())
            {
                return item.tradeStatus.Trim() == cfg.orderState.Trim();
            }
            else
            {
                // Default rule traced: status WAIT_SELLER_SEND_GOODS with payStatus "1" and
                // payMent "1" is kept. Payment "1" with payStatus "0" is dropped. Any payMent
                // other than "1" is kept whatever payStatus says. Every other status is dropped.
                if (item.tradeStatus == "WAIT_SELLER_SEND_GOODS")
                {
                    if (item.payStatus == "1" && item.payMent == 1.ToString())
                    {
                        return true;
                    }
                    //WAIT_SELLER_SEND_GOODS的货到付款订单要下载，nopayment_confirm标志结算状态非e网第三方线上支付都要下载
                    else if (item.payMent != 1.ToString())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Second pass over orders taken from the local database rather than the API. The batch id
        /// 0 marks these imports as not tied to a download window.
        /// </summary>
        private void syncByLocalData(RaldalinConfig cfg)
        {
            // The modification check runs first, so ERP orders whose source changed are deleted
            // before the repair list is re-imported.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            //是否同步订单修改
            syncModifyByLocalData(db,cfg);
            //从云平台获取的数据同步到本地数据库
            List<RaldalinNewOrder> list= SyncFactory.GetOrder(cfg.shopID.ToString()).GetRepairList(db, cfg);
            // Local rows become API-shaped orders so they can go through the same splitDo path as
            // freshly downloaded ones.
            List<OrderIndexResult> orders = ConverToOrderList(list);
            splitDo(cfg, orders, 0);
        }

        /// <summary>
        /// Replays the modification check for rows the original-order store reports as modified.
        /// Each row carries both its current JSON and the previous JSON.
        /// </summary>
        private void syncModifyByLocalData(IDataBase db,RaldalinConfig cfg)
        {
            // Does nothing unless the modify-sync option has a non-blank value.
            if (!IsOpenSyncOrderModify(cfg))
                return;
            RaldalinOriginalOrderDal dal = new RaldalinOriginalOrderDal();
            PageResult<List<RaldalinNewOrder>> result = dal.GetOrderModifyList(db, new QueryPageParam() { shopId = cfg.shopID});
            if (result == null || result.data == null || result.data.Count ==0)
                return;

            // The old side is built from the row's OldOriginalInfo, so UpdateUpdateOriginalChange
            // compares the two JSON snapshots stored on the same row.
            OrderIndexResult item = null;
            RaldalinNewOrder newInfo = null;
            RaldalinNewOrder oldInfo = null;
            foreach (var i in result.data)
            {
                item = i.OriginalInfo.ParseFormJson<OrderIndexResult>();
                newInfo = i;
                oldInfo = new RaldalinNewOrder() { orderID=i.orderID,shopID=i.shopID,OriginalInfo=i.OldOriginalInfo};
                UpdateUpdateOriginalChange(db, cfg, item, newInfo, oldInfo);
            }
        }

        /// <summary>
        /// Rows whose JSON fails to parse are skipped silently. The result can therefore hold fewer
        /// orders than tmpdata.
        /// </summary>
        private List<OrderIndexResult> ConverToOrderList(List<RaldalinNewOrder> tmpdata)
        {
            List<OrderIndexResult> orders = new List<OrderIndexResult>();
            OrderIndexResult item;
            foreach (var i in tmpdata)
            {
                try
                {
                    item = i.OriginalInfo.ParseFormJson<OrderIndexResult>();
                    // The local OrderState overrides the JSON status only when it parses to a
                    // different enum value. An unparsable OrderState falls back to the original
                    // status, so the JSON value stays. Example: JSON "WAIT_SELLER_SEND_GOODS" with
                    // local "TRADE_CANCELED" becomes TRADE_CANCELED and is then picked up by the
                    // cancel branch of splitDo.
                    OrderTradeStatusEnum orgTradeStatus= item.tradeStatus.ToEnum(OrderTradeStatusEnum.FINISHED);
                    OrderTradeStatusEnum newTradeState= i.OrderState.ToEnum(orgTradeStatus);
                    if (orgTradeStatus != newTradeState)
                    {
                        item.tradeStatus = i.OrderState;
                    }
                    orders.Add(item);
                }
                catch { }
            }
            return orders;
        }

        /// <summary>
        /// 删除作废订单
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="cfg"></param>
        private void toHandlerCancelOrder(List<OrderIndexResult> orders,RaldalinConfig cfg)
        {
            // An empty or null list returns at once, so no task is started.
            if (orders == null||!orders.Any())
                return;
            //同步等待执行结束：e店宝取消订单失败后会发订单发货信息，这时触发发货时订单未取消，所以等待执行结束后再执行下一步操作
            var task= Task.Factory.StartNew(() =>
            {
                try
                {
                    // ERP orders are deleted first. Re-running parent orders is optional and only
                    // happens when the split-order option parses to true.
                    SyncCancelOrder dal = new SyncCancelOrder(cfg);
                    Infrastructure.DataBase.IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    dal.deleteOrders(db, cfg, orders);
                    #region 判断是否处理父订单
                    var option = cfg.ExtInfo?.Find(i => i.KeyWord == EnumIdentification.isDownOrderAboutContainSplit.ToString());
                    // A missing option counts as false.
                    if (option != null ? option.KeyValue.ToBoolean() : false)
                    {
                        orders.ForEach(o =>
                        {
                            // A non-empty result string is a failure message. Throwing stops the
                            // remaining orders, and the catch below logs it.
                            string result = new ReDoDownOrderHelper().ReDoByParenOrderId(db, cfg, o.orderID);
                            if (!string.IsNullOrEmpty(result))
                            {
                                throw new Exception(result);
                            }
                        });
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Exceptions are caught inside the task, so task.Wait below returns normally
                    // and the caller carries on.
                    writelog(ex.Message, cfg, ex);
                }
            });
            // Blocks until the deletions finish, so the import in splitDo never runs alongside
            // them.
            task.Wait();
        }

        /// <summary>
        /// 订单标志 用作对比数据 查看数据是否发生变化
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="cfg"></param>
        public void MarkRaldalinOriginalOrder(List<OrderIndexResult> orders, RaldalinConfig cfg)
        {
            // A new DAL is created per call, so the handler is attached once for each save and
            // handlers never pile up across ticks.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOriginalOrderDal dal = new RaldalinOriginalOrderDal();
            // Subscribing before SaveOriginal means any UpdateOriginalEvent raised during the save
            // reaches UpdateUpdateOriginalChange with the same db and cfg.
            dal.UpdateOriginalEvent += UpdateUpdateOriginalChange;
            dal.SaveOriginal(db, orders, cfg);
        }

        /// <summary>
        /// Modify sync counts as on when the ListIsSyncOrderModify entry exists with any non-blank
        /// value. The value itself is a comma list of which kinds of change matter.
        /// </summary>
        private bool IsOpenSyncOrderModify(RaldalinConfig cfg)
        {
            // ExtInfo is used without a null check here, unlike in getOrders and
            // toHandlerCancelOrder.
            RaldalinExtConfig config = cfg.ExtInfo.Find(p => p.KeyWord == EnumIdentification.ListIsSyncOrderModify.ToString());
            if (config == null || string.IsNullOrWhiteSpace(config.KeyValue))
            {
                //默认与修改同步相关的数据都不下载
                return false;
            }
            return true;
        }

        #region 商城订单更新删除
        /// <summary>
        /// 更新删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="item">收到的最新订单</param>
        /// <param name="newInfo">收到的最新订单</param>
        /// <param name="oldInfo">数据库存储的旧订单</param>
        public void UpdateUpdateOriginalChange(IDataBase db, RaldalinConfig cfg, OrderIndexResult item, RaldalinNewOrder newInfo, RaldalinNewOrder oldInfo)
        {
            // Only orders still awaiting shipment are considered. Later statuses are never deleted
            // from the ERP by this path.
            if (!IsOpenSyncOrderModify(cfg))
                return;
            if (item.tradeStatus != "WAIT_SELLER_SEND_GOODS")
                return;
            // The MD5 hashes of the raw JSON text act as a quick equality check. Identical text
            // ends the method without even a version update.
            string md5New = EncryptHelper.MD5By32(newInfo.OriginalInfo);
            string md5Old = EncryptHelper.MD5By32(oldInfo.OriginalInfo);
            if (md5New == md5Old)
                return;
            // The option value is split on commas, for example "TranferInfo,OrderInfo". Only the
            // listed checks run. IsOpenSyncOrderModify has already confirmed the entry exists.
            List<string> config = cfg.ExtInfo.Find(p => p.KeyWord == EnumIdentification.ListIsSyncOrderModify.ToString()).KeyValue.Split(new char[] { ',' }).ToList();
            OrderIndexResult newOrderIndex = newInfo.OriginalInfo.ParseFormJson<OrderIndexResult>();
            OrderIndexResult oldOrderIndex = oldInfo.OriginalInfo.ParseFormJson<OrderIndexResult>();
            // The checks run in the order transfer info, price, quantity, item detail. The first
            // one that finds a difference sets isDo, and the later checks are skipped.
            bool isDo = false;
            if (config.Contains(IsSyncOrderModify.TranferInfo.ToString()))
            {
                // Any change in seller memo, buyer memo, or recipient name, mobile or address
                // counts.
                if (newOrderIndex.sellerMemo != oldOrderIndex.sellerMemo || newOrderIndex.buyerMemo != oldOrderIndex.buyerMemo ||
                    newOrderIndex.addName != oldOrderIndex.addName || newOrderIndex.addMobile != oldOrderIndex.addMobile || newOrderIndex.addAddr != oldOrderIndex.addAddr)
                {
                    isDo = true;
                }
            }

            if (!isDo)
            {
                if (config.Contains(IsSyncOrderModify.OrderModifyPrice.ToString()))
                {
                    // Missing amounts count as 0. Example: new final 90, promotion 10, coupon 0,
                    // items 100 gives 200. Old final 100, promotion 0, coupon 0, items 100 also
                    // gives 200. That is no change here, so the per-item totals below are compared
                    // next.
                    if (newOrderIndex.finalFee.ToDecimalIfNull(0) + newOrderIndex.pmtFee.ToDecimalIfNull(0) + newOrderIndex.couponFaceValue.ToDecimalIfNull(0) + newOrderIndex.itemsFee.ToDecimalIfNull(0)
                        != oldOrderIndex.finalFee.ToDecimalIfNull(0) + oldOrderIndex.pmtFee.ToDecimalIfNull(0) + oldOrderIndex.couponFaceValue.ToDecimalIfNull(0) + oldOrderIndex.itemsFee.ToDecimalIfNull(0))
                    {
                        isDo = true;
                    }
                    if (!isDo)
                    {
                        // The sums of line totals are compared, so a shift between lines that
                        // keeps the sum the same is not detected at this step.
                        if (
                            newOrderIndex.orderItems.Sum(n => n.total.ToDecimalIfNull(0)) != oldOrderIndex.orderItems.Sum(o => o.total.ToDecimalIfNull(0)))
                        {
                            isDo = true;
                        }
                    }
                }
            }

            if (!isDo)
            {
                if (config.Contains(IsSyncOrderModify.OrderModifyBuyNum.ToString()))
                {
                    if (newOrderIndex.orderItems.Sum(n => n.qty.ToDecimalIfNull(0)) != oldOrderIndex.orderItems.Sum(o => o.qty.ToDecimalIfNull(0)))
                    {
                        isDo = true;
                    }
                }
            }

            if (!isDo)
            {
                if (config.Contains(IsSyncOrderModify.OrderInfo.ToString()))
                {
                    // A cheap serialised comparison runs first. Only when the item JSON differs
                    // are the lines matched one by one by id.
                    if (newOrderIndex.orderItems.GetJsonByObj() != oldOrderIndex.orderItems.GetJsonByObj())
                    {
                        // Ids that cannot be parsed map to 0. Both lists are sorted, so order in
                        // the payload does not matter.
                        List<int> orderItemIDList = newOrderIndex.orderItems.Select(i => { return i.orderItemID.ToInt32IfNullOrEmpty(0); }).OrderBy(i => i).ToList();
                        List<int> orderItemIDList2 = oldOrderIndex.orderItems.Select(i => { return i.orderItemID.ToInt32IfNullOrEmpty(0); }).OrderBy(i => i).ToList();
                        // A different count, or any id present on only one side, means items were
                        // added or removed.
                        if (orderItemIDList.Count != orderItemIDList2.Count || orderItemIDList.Except(orderItemIDList2).Count() != 0 || orderItemIDList2.Except(orderItemIDList).Count() != 0)
                        {
                            isDo = true;
                        }
                        else
                        {
                            foreach (int orderItemID in orderItemIDList)
                            {
                                // With the same id sets, each line is compared on SKU, storage,
                                // memo, unit, quantity and total. With duplicate ids, Find takes
                                // the first matching line on each side.
                                var newOrderItem = newOrderIndex.orderItems.Find(i => { return i.orderItemID.ToInt32IfNullOrEmpty(0) == orderItemID; });
                                var oldOrderItem = oldOrderIndex.orderItems.Find(i => { return i.orderItemID.ToInt32IfNullOrEmpty(0) == orderItemID; });
                                if (newOrderItem.skuId != oldOrderItem.skuId || newOrderItem.StorageId != oldOrderItem.StorageId || newOrderItem.buyerMemo != oldOrderItem.buyerMemo ||
                                     newOrderItem.maxUnit != oldOrderItem.maxUnit || newOrderItem.qty.ToDecimalIfNull(0) != oldOrderItem.qty.ToDecimalIfNull(0) || newOrderItem.total.ToDecimalIfNull(0) != oldOrderItem.total.ToDecimalIfNull(0))
                                {
                                    isDo = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // No relevant change: only the stored data version is refreshed, and the ERP order is
            // left alone.
            if (!isDo)
            {
                //只做时间更新
                new RaldalinOriginalOrderDal().SetDataVersion(db, newInfo);
                return;
            }

            //执行删除操作
            RaldalinOperationLogDal log = new RaldalinOperationLogDal();
            // The operation log records the deletion attempt. The old JSON goes in reqbody so the
            // replaced order content can still be seen later.
            RaldalinOperationLog logM = new RaldalinOperationLog();
            logM.shopId = cfg.shopID;
            logM.keyword = "UpdateUpdateOriginalChange";
            logM.module = "order";
            logM.createTime = DateTime.Now;
            logM.webPath = string.Empty;
            logM.rawUrl = string.Empty;
            logM.IP = "0.0.0.0";
            try
            {
                SyncCancelOrder dal = new SyncCancelOrder(cfg);
                // The outcome, success or failure, is written to the operation log. Exceptions are
                // also logged with their message and are not rethrown, so the surrounding save or
                // loop continues.
                bool delStatus= dal.deleteErpOrder(db, cfg, item);
                logM.OperationInfo = "商城订单修改触发删除ERP订单。商城订单编号：" + item.orderID + "。删除结果：" + (delStatus ? "成功" : "失败");
                logM.reqbody = oldInfo.OriginalInfo;
                log.AddLog(db, logM);
            }
            catch (Exception ex)
            {
                logM.OperationInfo = "商城订单修改触发删除ERP订单。商城订单编号：" + item.orderID + "。删除结果：失败。异常信息：" + ex.Message;
                logM.reqbody = oldInfo.OriginalInfo;
                log.AddLog(db, logM);
            }
        }
        #endregion

        /// <summary>
        /// Every error log for this worker carries the shop id in its caption. The stack trace is
        /// written only when an exception is supplied.
        /// </summary>
        private void writelog(string msg,RaldalinConfig cfg,Exception ex=null)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "Winform服务之SyncGetOrder出错 shop:" + cfg.shopID.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog();
        }

        /// <summary>
        /// 修改批次下载数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="batchId"></param>
        /// <param name="dataCount"></param>
        private void updateBatch(RaldalinConfig cfg, int batchId, int dataCount)
        {
            // Overwrites the stored download count of an existing batch row.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOrderJobbatchDal batchDal = new RaldalinOrderJobbatchDal();
            batchDal.UpdateDataCount(db, batchId, dataCount, cfg.shopID);
        }

        /// <summary>
        /// 获取时间段
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private RaldalinOrderJobbatch getBatch(RaldalinConfig cfg)
        {
            // The window runs from one second after the newest stored order's update time up to
            // now. Example: last stored 10:00:00 gives a window from 10:00:01 to the current time,
            // so the boundary order is not fetched again.
            DateTime now = DateTime.Now;
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            DateTime lastOrderCreated = new RaldalinOriginalOrderDal().GetLastUpdateTime(db, cfg.shopID);//数据库下载的最后一单的时间
            lastOrderCreated = lastOrderCreated.AddSeconds(1);
            RaldalinOrderJobbatchDal batchDal = new RaldalinOrderJobbatchDal();
            RaldalinOrderJobbatch model = batchDal.GetLastJob(db, cfg.shopID);
            // Both branches set the same times. When a previous job exists, its object is reused,
            // but addBatch then inserts a new row and replaces the ID.
            if (model == null)
            {
                model = new RaldalinOrderJobbatch();
                model.BeginTime = lastOrderCreated;//数据库下载的最后一单的时间
                model.EndTime = now;
            }
            else
            {
                model.BeginTime = lastOrderCreated;
                model.EndTime = now;
            }
            return model;
        }

        /// <summary>
        /// 写时间段到数据库
        /// </summary>
        /// <param name="model"></param>
        private RaldalinOrderJobbatch addBatch(RaldalinConfig cfg, RaldalinOrderJobbatch model)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOrderJobbatchDal batchDal = new RaldalinOrderJobbatchDal();
            // A new batch row is always inserted. The returned id becomes the model's ID, which
            // TimeCallBack checks for being positive.
            int id = batchDal.Add(db, cfg.shopID, model.BeginTime, model.EndTime, model.DataCount);
            model.ID = id;
            return model;
        }

        /// <summary>
        /// 根据时间段获取订单
        /// </summary>
        /// <returns></returns>
        private OrdersListResult getOrders(RaldalinOrderJobbatch batchModel, RaldalinConfig cfg)
        {
            OrdersListResult result = new OrdersListResult();
            result.orders = new List<OrderIndexResult>();

            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken,cfg.shopID);
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // An empty orderState asks the API for every status. Status filtering happens later in
            // isNeedDownOrder.
            string orderState = "";
            parameters["orderState"] = orderState;

            parameters["startTime"] = batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss");

            parameters["endTime"] = batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
            // timeType "0" selects the kind of time the window applies to, as the API defines it.
            parameters["timeType"] = "0";
            // Transfer-payment orders are requested only when the IsDownOrderZZHK entry has value
            // "1".
            if (cfg.ExtInfo?.FirstOrDefault(x => x.KeyWord == ConstantSet.IsDownOrderZZHK && x.KeyValue == "1") != null)
            {
                parameters["IsDownTransferPayment"] = "1";
            }
            parameters["page"] = "1";
            // Page size comes from the shop's app settings and defaults to "10" when the setting
            // is empty.
            string pageSize = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "pageSize");
            pageSize = string.IsNullOrEmpty(pageSize) ? "10" : pageSize;
            parameters["pageSize"] = pageSize;//一次性最大个数
            CoreAPIResult<OrdersListResult> resultM;
            int pageCount = 0;
            int page = 1;
            // Paging trace: the first reply with pageCount 3 leads to pages 1, 2 and 3. Then page
            // becomes 4 and the loop ends. If the first call fails, pageCount stays 0 and only
            // page 1 is tried. A failed later page keeps the earlier pageCount, so paging
            // continues past it.
            do
            {
                parameters["page"] = page.ToString();
                resultM = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).OrderGetAll(parameters);
                // Orders are added only from successful replies. The result stays non-null, with
                // an empty list, even when every call fails.
                if (resultM != null && resultM.code == 0 && resultM.result != null && resultM.result.orders!=null)
                {
                    result.orders.AddRange(resultM.result.orders);
                }
                if (resultM != null && resultM.code == 0 && resultM.result != null)
                {
                    pageCount = resultM.result.pageCount;
                    result.total = resultM.result.total;
                }
                page++;
            } while (pageCount >= page);
            return result;
        }

        private bool isDebug
        {
            // Any letter case of "true" in the isdebug site setting enables it.
            get { return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true"; }
        }

        /// <summary>
        /// 同步一段时间订单到数据库
        /// </summary>
        /// <param name="originalOrders"></param>
        /// <returns></returns>
        public void insertIntoDb(List<OrderIndexResult> originalOrders, RaldalinConfig cfg, int JobbatchId)
        {
            //判断是否未开启下载
            if (!cfg.isSyncOrder)
                return;

            //mssql下载全部订单  mysql一条条下载  下载全部时  本地订单表只有部分订单下载
            bool isSyncOrderOnlyOne = cfg.isSyncOrderOnlyOne && JobbatchId != -1;

            //根据配置在订单拆分里将订单进行过滤并拆分
            List<OrderIndexResult> orders = SyncUtils.SplitOrderHelper.GetChildOrderList(originalOrders, cfg);
            // The splitting helper may filter or split orders. A null result means nothing is
            // imported and no batch statistics are written.
            if (orders == null)
                return;

            // Imports are serialised through locker, so concurrent runs cannot import the same
            // orders at the same time.
            lock (locker)
            {
                ImportOrderResult result = null;
                // Each version branch follows the same steps: attach the per-order handler, drop
                // orders already present, import the remainder, and count the dropped ones as
                // existing. Any value not matched here goes to the old-version table.
                switch (cfg.DownLoadOrderType)
                {
                    case DownLoadOrderTypeEnum.M5:
                        //系统M5
                        IOrderM5 orderM5dal = SyncFactory.GetOrderM5(cfg.shopID.ToString());
                        orderM5dal.importOrderEvent += importOrderHander;
                        // removeOrders shrinks the orders list in place, so ImportOrder only sees
                        // orders not yet stored.
                        int removeCount0 = this.removeOrders(orderM5dal, cfg, orders, isSyncOrderOnlyOne);
                        //传入订单参数导入到系统M5表
                        result = orderM5dal.ImportOrder(cfg, JobbatchId, orders);
                        // Example: 10 orders, 3 already present. ImportOrder gets 7, and the 3 are
                        // added to existCount.
                        result.existCount += removeCount0;
                        break;

                    case DownLoadOrderTypeEnum.M4:
                        //系统M4
                        IOrderM4 orderM4dal = null;
                        orderM4dal = SyncFactory.GetOrderM4(cfg.shopID.ToString());
                        orderM4dal.importOrderEvent += importOrderHander;
                        int removeCount = this.removeOrders(orderM4dal, cfg, orders, isSyncOrderOnlyOne);
                        //传入订单参数导入到系统M4表
                        result = orderM4dal.ImportOrder(cfg, JobbatchId, orders);
                        result.existCount += removeCount;
                        break;
                    case DownLoadOrderTypeEnum.M3:
                        //系统M3
                        IOrderM3 orderM3dal = null;
                        orderM3dal = SyncFactory.GetOrderM3(cfg.shopID.ToString());
                        orderM3dal.importOrderEvent += importOrderHander;
                        int removeCount2 = this.removeOrders(orderM3dal, cfg, orders, isSyncOrderOnlyOne);
                        //传入订单参数导入到系统M3表
                        result = orderM3dal.ImportOrder(cfg, JobbatchId, orders);
                        result.existCount += removeCount2;
                        break;
                    case DownLoadOrderTypeEnum.M2:
                        //系统M2
                        IOrderM2 orderM2dal = null;
                        orderM2dal = SyncFactory.GetOrderM2(cfg.shopID.ToString());
                        orderM2dal.importOrderEvent += importOrderHander;
                        int removeCount3 = this.removeOrders(orderM2dal, cfg, orders, isSyncOrderOnlyOne);
                        //传入订单参数导入到系统M2表
                        result = orderM2dal.ImportOrder(cfg, JobbatchId, orders);
                        result.existCount += removeCount3;
                        break;
                    default:
                        //老版本
                        IOrder ordedal = SyncFactory.GetOrder(cfg.shopID.ToString());
                        ordedal.importOrderEvent += importOrderHander;
                        int removeCount4 = this.removeOrders(ordedal, cfg, orders, isSyncOrderOnlyOne);
                        //传入订单参数导入到老版本表
                        result = ordedal.ImportOrder(cfg, JobbatchId, orders);
                        result.existCount += removeCount4;
                        break;
                }

                //插入批次中数据
                if (result != null)
                {
                    // Success, failure and existing counts are written against JobbatchId. For the
                    // local repair pass that id is 0.
                    IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    RaldalinOrderJobbatchDal dalJobbatch = new RaldalinOrderJobbatchDal();
                    dalJobbatch.UpdateDownData(db, JobbatchId, result.successCount, result.failCount, result.existCount, cfg.shopID);
                }
            }
        }

        /// <summary>
        /// 同映射表中移除数据库中已存在订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="orders"></param>
        private int removeRaldalinNewOrders(RaldalinConfig cfg, List<OrderIndexResult> orders)
        {
            // Checks existence against the mapping table instead of the ERP tables. This is used
            // when one-by-one sync is on.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOrderDal dal = new RaldalinOrderDal();
            List<string> listNoKeys = new List<string>();
            int removeCount = 0;

            // Ids are collected from the end of the list in groups of 50. Example: 120 orders are
            // queried as indexes 119–70, 69–20 and 19–0. Removing matches only touches indexes
            // already visited, so the unvisited lower indexes stay valid.
            for (int i = orders.Count - 1; i > -1; i--)
            {
                listNoKeys.Add(orders[i].orderID);
                // The i == 0 test flushes the last partial group. An empty orders list never
                // enters the loop and returns 0.
                if (listNoKeys.Count == 50 || i == 0)
                {
                    if (listNoKeys.Count > 0)
                    {
                        var tmpdata = dal.GetExistsRaldalinNewOrder(db, cfg.shopID, listNoKeys);
                        removeCount += this.removeOrders(tmpdata, orders);
                        listNoKeys.Clear();
                    }
                }
            }
            return removeCount;
        }

        /// <summary>
        /// The one-by-one flag picks the mapping-table check. Otherwise existence is checked in
        /// this version's ERP order table. The matching overloads for M3, M4, M5 and the old
        /// version follow the same rule.
        /// </summary>
        public int removeOrders(IOrderM2 dal, RaldalinConfig cfg, List<OrderIndexResult> orders, bool isSyncOrderOnlyOne)
        {
            if (isSyncOrderOnlyOne)
            {
                return this.removeRaldalinNewOrders(cfg, orders);
            }
            else
            {
                return this.removeOrders(dal, cfg, orders);
            }

        }
        /// <summary>
        /// Same 50-id backward batching as removeRaldalinNewOrders, with existence checked through
        /// the M2 table.
        /// </summary>
        public int removeOrders(IOrderM2 dal, RaldalinConfig cfg, List<OrderIndexResult> orders)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            List<string> listNoKeys = new List<string>();
            int removeCount = 0;

            for (int i = orders.Count - 1; i > -1; i--)
            {
                listNoKeys.Add(orders[i].orderID);
                if (listNoKeys.Count == 50 || i == 0)
                {
                    if (listNoKeys.Count > 0)
                    {

                        var tmpdata = dal.GetExistsOrder(db, cfg.shopID, listNoKeys);
                        removeCount += this.removeOrders(tmpdata, orders);
                        listNoKeys.Clear();
                    }
                }
            }
            return removeCount;
        }

        /// <summary>
        /// Same choice of mapping table or ERP table as the M2 overload.
        /// </summary>
        public int removeOrders(IOrderM3 dal, RaldalinConfig cfg, List<OrderIndexResult> orders, bool isSyncOrderOnlyOne)
        {
            if (isSyncOrderOnlyOne)
            {
                return this.removeRaldalinNewOrders(cfg, orders);
            }
            else
            {
                return this.removeOrders(dal, cfg, orders);
            }
        }
        /// <summary>
        /// 50-id backward batching against the M3 order table.
        /// </summary>
        public int removeOrders(IOrderM3 dal, RaldalinConfig cfg, List<OrderIndexResult> orders)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            List<string> listNoKeys = new List<string>();
            int removeCount = 0;

            for (int i = orders.Count - 1; i > -1; i--)
            {
                listNoKeys.Add(orders[i].orderID);
                if (listNoKeys.Count == 50 || i == 0)
                {
                    if (listNoKeys.Count > 0)
                    {

                        var tmpdata = dal.GetExistsOrder(db, cfg.shopID, listNoKeys);
                        removeCount += this.removeOrders(tmpdata, orders);
                        listNoKeys.Clear();
                    }
                }
            }
            return removeCount;
        }

        /// <summary>
        /// Same choice of mapping table or ERP table as the M2 overload.
        /// </summary>
        public int removeOrders(IOrderM4 dal, RaldalinConfig cfg, List<OrderIndexResult> orders, bool isSyncOrderOnlyOne)
        {
            if (isSyncOrderOnlyOne)
            {
                return this.removeRaldalinNewOrders(cfg, orders);
            }
            else
            {
                return this.removeOrders(dal, cfg, orders);
            }
        }
        /// <summary>
        /// 50-id backward batching against the M4 order table.
        /// </summary>
        public int removeOrders(IOrderM4 dal, RaldalinConfig cfg, List<OrderIndexResult> orders)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            List<string> listNoKeys = new List<string>();
            int removeCount = 0;

            for (int i = orders.Count - 1; i > -1; i--)
            {
                listNoKeys.Add(orders[i].orderID);
                if (listNoKeys.Count == 50 || i == 0)
                {
                    if (listNoKeys.Count > 0)
                    {

                        var tmpdata = dal.GetExistsOrder(db, cfg.shopID, listNoKeys);
                        removeCount += this.removeOrders(tmpdata, orders);
                        listNoKeys.Clear();
                    }
                }
            }
            return removeCount;
        }

        /// <summary>
        /// Same choice of mapping table or ERP table as the M2 overload.
        /// </summary>
        public int removeOrders(IOrderM5 dal, RaldalinConfig cfg, List<OrderIndexResult> orders, bool isSyncOrderOnlyOne)
        {
            if (isSyncOrderOnlyOne)
            {
                return this.removeRaldalinNewOrders(cfg, orders);
            }
            else
            {
                return this.removeOrders(dal, cfg, orders);
            }
        }
        /// <summary>
        /// 50-id backward batching against the M5 order table.
        /// </summary>
        public int removeOrders(IOrderM5 dal, RaldalinConfig cfg, List<OrderIndexResult> orders)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            List<string> listNoKeys = new List<string>();
            int removeCount = 0;

            for (int i = orders.Count - 1; i > -1; i--)
            {
                listNoKeys.Add(orders[i].orderID);
                if (listNoKeys.Count == 50 || i == 0)
                {
                    if (listNoKeys.Count > 0)
                    {
                        var tmpdata = dal.GetExistsOrder(db, cfg.shopID, listNoKeys);
                        removeCount += this.removeOrders(tmpdata, orders);
                        listNoKeys.Clear();
                    }
                }
            }
            return removeCount;
        }

        /// <summary>
        /// Same choice of mapping table or ERP table as the M2 overload.
        /// </summary>
        public int removeOrders(IOrder dal, RaldalinConfig cfg, List<OrderIndexResult> orders, bool isSyncOrderOnlyOne)
        {
            if (isSyncOrderOnlyOne)
            {
                return this.removeRaldalinNewOrders(cfg, orders);
            }
            else
            {
                return this.removeOrders(dal, cfg, orders);
            }
        }
        /// <summary>
        /// 50-id backward batching against the old-version order table.
        /// </summary>
        public int removeOrders(IOrder dal, RaldalinConfig cfg, List<OrderIndexResult> orders)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            List<string> listNoKeys = new List<string>();
            int removeCount = 0;

            for (int i = orders.Count - 1; i > -1; i--)
            {
                listNoKeys.Add(orders[i].orderID);
                if (listNoKeys.Count == 50 || i == 0)
                {
                    if (listNoKeys.Count > 0)
                    {

                        var tmpdata = dal.GetExistsOrder(db, cfg.shopID, listNoKeys);
                        removeCount += this.removeOrders(tmpdata, orders);
                        listNoKeys.Clear();
                    }
                }
            }
            return removeCount;
        }

        /// <summary>
        /// 同映射表中移除数据库中已存在订单
        /// </summary>
        /// <param name="existsList"></param>
        /// <param name="orders"></param>
        public int removeOrders(List<RaldalinNewOrder> existsList, List<OrderIndexResult> orders)
        {
            if (orders == null || orders.Count == 0)
                return 0;

            int removeCount = 0;

            foreach (var item in existsList)
            {
                var removeObj = orders.Find(x => x.orderID == item.orderID);
                if (removeObj != null)
                {
                    orders.Remove(removeObj);
                    removeCount++;
                }
            }
            return removeCount;
        }

        /// <summary>
        /// Called by the import DAL for each order. A failure only sends a fail message. A success
        /// sends a notice, tags the order on the platform, and may create a purchase bill.
        /// </summary>
        private void importOrderHander(RaldalinConfig cfg, OrderIndexResult index, bool isSuccess)
        {
            try
            {
                if (!isSuccess)
                {
                    MsgPushHelper.instance(cfg).SendOrderAddFail(index.orderID);
                    return;
                }
                MsgPushHelper.instance(cfg).SendOrderAdd(index.orderID);
                RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                api.SetTag(index.orderID,"Order");
                //同步订单到采购
                if(cfg.ExtInfo.Find(i=>i.KeyWord==EnumIdentification.isAutoCreateImportOrder.ToString())==null||
                    !cfg.ExtInfo.Find(i=>i.KeyWord==EnumIdentification.isAutoCreateImportOrder.ToString()).KeyValue.ToBoolean())
                {return;}
                    if (cfg.DownLoadOrderType != DownLoadOrderTypeEnum.M3)
                    {
                        new SyncUtils.SyncImportBuyBillBySaleBillHelper().SyncImportBuyBill(cfg, index);
                    }
                
            }
            catch (Exception e)
            {
                // Any error here also clears the shop's sync flag. This handler can run inside
                // TimeCallBack, whose finally block clears the flag again.
                SyncTag.setSyncOrderState(false, cfg.shopID);
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncGetOrder--根据销售单导入采购出错";
                log.Content.AppendNewLine(e.Message);
                log.WriteLog();
            }
        }

        /// <summary>
        /// 修正企业库存字段
        /// </summary>
        private void repairRaldalinNewOrder(RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            if (cfg.DownLoadOrderType == DownLoadOrderTypeEnum.Old)
                SyncFactory.GetOrder(cfg.shopID.ToString()).RepairRaldalinNewOrder(db, cfg);
        }

        public OrderIndexResult getOrderByNo(RaldalinConfig cfg, string OrderNo, string orderState)
        {
            OrderIndexResult index = null;
            // Makes up to three attempts and returns the first non-null order. If all three fail,
            // the result is null.
            for (int i = 0; i < 3; i++)
            {
                index = this.getOrderByNoTry(cfg, OrderNo, orderState);
                if (index != null)
                {
                    return index;
                }
            }

            return index;
        }

        private OrderIndexResult getOrderByNoTry(RaldalinConfig cfg, string OrderNo, string orderState)
        {
            try
            {
                // Exceptions from the API call are turned into null, so getOrderByNo treats them
                // the same as a missing order and tries again.
                return new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).OrderGetByOrderNo(OrderNo, orderState);
            }
            catch
            {
                return null;
            }
        }
    }
}
