/*
 * Pushes ERP-side changes to approved orders back to the mall, only for shops whose
 * AuditSuccessUpdateEcOrder extension setting is true. TimeCallBack guards each shop with a busy
 * flag in SyncTag and then calls doSync. doSync loads unsynced orders and builds update indexes
 * through the order helper that matches the shop's download type. It logs orders with unmapped
 * products once and skips content already recorded. It re-reads each remaining order from the
 * mall, keeps only those in WP_S status, and compares their lines. Changed orders go to
 * UpdateOrder, which calls the update API, records the result, and on success refreshes the
 * locally stored items and order content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.RALDALIN.InterFace;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncUpdateEcOrder : BaseServiceWork
    {
        protected OrderCallBack callback;

        public SyncUpdateEcOrder(object _data)
            : base(_data) { }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;

            // While the flag is set, a later timer tick only logs and exits, so two runs for one
            // shop do not overlap.
            if (SyncTag.getSyncUpdateEcOrderState(raldalinConfig.shopID))
            {
                writelog("已有ec订单修改队列在下载", raldalinConfig);
                return;//自已同步线程占用下载则返回
            }
            try
            {
                // The flag is set before the configuration check, so every exit path releases it
                // in finally, including the early return below.
                SyncTag.setSyncUpdateEcOrderState(true, raldalinConfig.shopID);//占用线程标识符

                #region 判断 订单成功 后是否修改 商城订单 1为修改 不设置则不修改
                var ext= raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AuditSuccessUpdateEcOrder.ToString());
                // A missing entry, a null value, or a value that does not convert to true all mean
                // no update.
                if (!(ext?.KeyValue?.ToBoolean() ?? false)) return;
                #endregion

                doSync(raldalinConfig);

                SyncTag.setSyncOrderState(false, raldalinConfig.shopID);//将订单状态置为可以更新
            }
            catch (Exception ex)
            {
                writelog(ex.Message, raldalinConfig, ex);
            }
            finally
            {
                SyncTag.setSyncUpdateEcOrderState(false, raldalinConfig.shopID);//释放线程标识符
            }

        }
        /// <summary>
        /// Every message is written at Error level, including the busy-skip notice; a trace is
        /// added only when an exception is passed.
        /// </summary>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            var log = LogHelper.GetLogger();
            log.Caption = "Winform服务之SyncUpdateEcOrder出错 shop:" + cfg.shopID.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Error);
        }
        private void doSync(RaldalinConfig cfg)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            #region 批量修改商城订单

            var unSyncNewOrders = FactoryQCTDB.GetRaldalinOrderDal(cfg.shopID).GetUnSyncRaldalinNewOrder(db, cfg.shopID);
            //查询订单成功的商城订单  只需要修改
            if (unSyncNewOrders == null || unSyncNewOrders.Count == 0) return;
            // Everything from building the indexes through the remote updates runs while holding
            // locker.
            lock (locker)
            {
                List<ParamUpdateEcOrderIndex> orderIndexs = new List<ParamUpdateEcOrderIndex>();
                List<string> erpOrderIds= unSyncNewOrders.Select(e => e.ErpOrderId).ToList();

                // Each listed download type uses its own order helper to turn ERP order ids into
                // update indexes; any other type falls back to SyncFactory.GetOrder.
                switch (cfg.DownLoadOrderType)
                {
                    case DownLoadOrderTypeEnum.海鼎CRM_商品条码编码电子单据:
                        orderIndexs = SyncFactory.GetOrderM5(cfg.shopID.ToString()).GetEcOrderIndexResult(db, cfg, erpOrderIds);
                        break;

                    case DownLoadOrderTypeEnum.海鼎CRM_商品条码电子单据:
                        orderIndexs = SyncFactory.GetOrderM4(cfg.shopID.ToString()).GetEcOrderIndexResult(db, cfg, erpOrderIds);
                        break;

                    case DownLoadOrderTypeEnum.海鼎CRM_商品编码电子单据:
                        orderIndexs = SyncFactory.GetOrderM3(cfg.shopID.ToString()).GetEcOrderIndexResult(db, cfg, erpOrderIds);
                        break;

                    case DownLoadOrderTypeEnum.标准电子单据:
                        orderIndexs = SyncFactory.GetOrderM2(cfg.shopID.ToString()).GetEcOrderIndexResult(db, cfg, erpOrderIds);
                        break;

                    default:
                        orderIndexs = SyncFactory.GetOrder(cfg.shopID.ToString()).GetEcOrderIndexResult(db, cfg, erpOrderIds);
                        break;
                }
                // An order with even one item lacking a skuId cannot be mapped to mall products,
                // so it is reported and excluded.
                var Upitems01 = orderIndexs.Where(e => e.orderItems.Any(i => string.IsNullOrEmpty(i.skuId))).ToList();

                var qctoperationLogDal = FactoryQCTDB.GeRaldalinOperationLogDal(cfg.shopID);

                foreach (var item1 in Upitems01)
                {
                    // The message names every unmapped product of the order, so its text changes
                    // whenever the set of missing mappings changes.
                    var log = $"修改商城订单失败，订单编号：【{item1.orderID}】。商品缺少对应关系；{string.Join("；", item1.orderItems.Where(i => string.IsNullOrEmpty(i.skuId)).Select(i => $"商品名称：【{i.ErpProductName}】 商品编号：【{i.ErpProductNo}】"))}";
                    var reqbody = EncryptHelper.MD5By32(log);//用MD5来记录是否已经发过提示

                    // The hash of the message is the lookup key. The same order with the same
                    // missing products is logged only once, while a different set produces a new
                    // entry. An ID of 0 or less is treated as not found.
                    var mymodel = qctoperationLogDal.GetLogByReqBody(db, cfg.shopID, reqbody);
                    if (mymodel == null || mymodel.ID <= 0)
                    {
                        var model = new RaldalinOperationLog
                        {
                            shopId = cfg.shopID,
                            keyword = "SyncUpdateEcOrder",
                            module = "order",
                            createTime = DateTime.Now,
                            webPath = "",
                            rawUrl = "",
                            reqbody = reqbody,
                            IP = "0.0.0.0",
                            OperationInfo = log,
                        };
                        qctoperationLogDal.AddLog(db, model);
                    }
                }

                // The flagged entries are the same objects selected from orderIndexs, so removing
                // them leaves only fully mapped orders.
                orderIndexs = orderIndexs.Except(Upitems01).ToList();

                if (orderIndexs.Count == 0) return;
                var OrderUpdateResults = new List<OrderIndexResult>();
                //比对商城订单Md5 
                var raldalinUpdateEcOrderLogDal = FactoryQCTDB.GetRaldalinUpdateEcOrderLogDal(cfg.shopID);

                foreach (var upOrder in orderIndexs)
                {
                    // The tag hashes the whole serialized index. If a log row with this ERP order
                    // number and tag exists, this exact content was already sent, so the order is
                    // skipped. UpdateOrder writes that row.
                    var md5str = EncryptHelper.MD5By32(upOrder.GetJsonByObj());
                    upOrder.UpdataTag = md5str;
                    if (raldalinUpdateEcOrderLogDal.CheckRaldalinUpdateEcOrderLogExists(db, cfg.shopID, upOrder.erpOrderNo, upOrder.UpdataTag)) continue;
                    var orderInfo = new Dictionary<string, string>();
                    orderInfo["orderId"] = upOrder.orderID;
                    // One remote fetch per order; a null result, a non-zero code, or no orders
                    // skips it.
                    var ecOrderResult = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).OrderGetAll(orderInfo);
                    if (ecOrderResult == null || ecOrderResult.code != 0 || ecOrderResult.result.orders == null || !ecOrderResult.result.orders.Any())
                    {
                        continue;
                    }
                    // Status strings that do not parse become UNKNOWN and are skipped as well.
                    if (ecOrderResult.result.orders[0].tradeStatus.ToEnum<OrderTradeStatusEnum>(OrderTradeStatusEnum.UNKNOWN) != OrderTradeStatusEnum.WP_S)//不是待审核的订单不设置修改
                    {
                        continue;
                    }

                    OrderUpdateResults.AddRange(ecOrderResult.result.orders);
                }
                var upOrders = new List<ParamUpdateEcOrderIndex>();
                foreach (var ecOrder in OrderUpdateResults)
                {
                    // Remote orders are matched back to the local index by orderID.
                    var upOrder = orderIndexs.FirstOrDefault(e => e.orderID == ecOrder.orderID);//获取真实数据
                    if (upOrder != null)
                    {
                        var IsUpdate = false;
                        var errors = new List<string>();

                        // A local item with no remote item of the same skuId, unit and productType
                        // marks the order for update. A match whose qty or price differs at four
                        // decimal places also marks it. For example, with local qty 3 and remote
                        // qty 2, the local item takes the remote orderItemID. That remote line is
                        // then removed, so a later local item with the same key matches a
                        // different line. Remote lines with no local counterpart do not trigger an
                        // update.
                        foreach (var item in upOrder.orderItems.OrderBy(o => o.skuId).OrderBy(o => o.unit).OrderBy(o => o.qty))
                        {
                            var model = ecOrder.orderItems.OrderBy(o => o.skuId).OrderBy(o => o.unit).OrderBy(o => o.qty).FirstOrDefault(e => e.skuId == item.skuId && e.unit == item.unit && e.productType == item.productType);

                            if (model == null)
                            {
                                IsUpdate = true;
                                continue;
                            }
                            if (model.qty.ToDecimalIfNull().ToKeepDecimalPlaces(4) != item.qty.ToDecimalIfNull().ToKeepDecimalPlaces(4)
                                || model.price.ToDecimalIfNull().ToKeepDecimalPlaces(4) != item.price.ToDecimalIfNull().ToKeepDecimalPlaces(4)
                                || model.unit != item.unit)
                            {
                                item.orderItemID = model.orderItemID;
                                IsUpdate = true;
                                ecOrder.orderItems.Remove(model);
                            }
                        }
                        if (IsUpdate)
                        {
                            // The whole local index is sent, unchanged lines included, not only
                            // the differing items.
                            upOrders.Add(upOrder);

                        }
                    }
                }
                if (upOrders.Count > 0)
                {
                    foreach (var upOrder in upOrders)
                    {
                        // Orders are updated one after another, each with its own API call and log
                        // row.
                        UpdateOrder(db, cfg, raldalinUpdateEcOrderLogDal, upOrder);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// 调用修改订单接口修改店铺订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="dal"></param>
        /// <param name="item"></param>
        private void UpdateOrder(IDataBase db, RaldalinConfig cfg, RaldalinUpdateEcOrderLogDal dal, ParamUpdateEcOrderIndex item)
        {

            var result = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).OrderUpdate(item);

            // A log row is written whatever the outcome. Status is 1 only for a non-null result
            // with code 0, and a null result stores fixed text as the response.
            var log = new RaldalinUpdateEcOrderLog()
            {
                ShopId = cfg.shopID,
                ErpOrderNo = item.erpOrderNo,
                OrderId = item.orderID,
                OriginalInfo = item.GetJsonByObj(),
                UpdateTag = item.UpdataTag,
                Status = result != null && result.code == 0 ? 1 : 0,
                Response = result != null ? result.GetJsonByObj() : "修改商城订单失败"
            };
            dal.AddRaldalinUpdateEcOrderLog(db, log);

            // Only a successful update refreshes the local copy.
            if (log.Status != 1) return;

            var orderInfo = new Dictionary<string, string> { { "orderId", item.orderID } };
            var ecOrderResult = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).OrderGetAll(orderInfo);
            if (ecOrderResult == null || ecOrderResult.result == null || ecOrderResult.result.orders == null || ecOrderResult.result.orders.Count == 0)
            {
                return;
            }
            var order = ecOrderResult.result.orders[0];
            // 保存商城订单
            var raldalinNewOrderItemDal = FactoryQCTDB.GetRaldalinNewOrderItemsDal(cfg.shopID);
            // Stored items of the order are deleted and re-inserted from the mall's current lines,
            // so the local rows mirror the updated order.
            raldalinNewOrderItemDal.Delete(db, cfg.shopID, order.orderID);
            var count = order.orderItems.Count;
            for (int i = 0; i < count; ++i)
            {
                var raldalinOrderItem = new RaldalinNewOrderItems
                {
                    orderID = order.orderID,
                    itemID = order.orderItems[i].orderItemID,
                    total = order.orderItems[i].total.ToDecimalIfNull(),
                    qty = order.orderItems[i].qty.ToDecimalIfNull(),
                    price = order.orderItems[i].price.ToDecimalIfNull(),
                    productName = order.orderItems[i].productName,
                    productNo = order.orderItems[i].productNo,
                    goodsID = order.orderItems[i].skuId,
                    goodsType = order.orderItems[i].productType.ToInt(),
                    goodsOwnerID = order.orderItems[i].skuOwnerID.ToInt(),
                    shopID = cfg.shopID,
                };
                raldalinNewOrderItemDal.Add(db, raldalinOrderItem);
            }
            var raldalinOrderLogDal = FactoryQCTDB.RALDALINOrderLogDal(cfg.shopID);
            // The full order JSON is also saved to the order log row for this orderID.
            raldalinOrderLogDal.UpdateConcent(db, cfg.shopID, order.orderID, order.GetJsonByObj());
        }
    }
}
