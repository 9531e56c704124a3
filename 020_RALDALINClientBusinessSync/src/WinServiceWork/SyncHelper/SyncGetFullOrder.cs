/*
 * Downloads a shop's orders for a recent time window from the remote order API on each timer tick,
 * records the run as a batch row, and saves the downloaded orders against that batch. TimeCallBack
 * sets a per-shop flag in SyncTag so an overlapping tick for the same shop returns early. It then
 * builds the window with getBatch, pages through the API in getOrders, inserts the batch with
 * addBatch, and calls MarkRaldalinOriginalOrder to store the orders and write the success and
 * failure counts back to the batch. Errors are logged through writelog, and the flag is cleared in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncGetFullOrder : BaseServiceWork
    {
        public SyncGetFullOrder(Object _data) : base(_data) { }

        public override void TimeCallBack(object obj)
        {
            var cfg = (RaldalinConfig)obj;

            // This check sits outside the try, so the early return skips the finally and leaves
            // the running download's flag set.
            if (SyncTag.getSyncFullOrderInfo(cfg.shopID))
            {
                writelog("已有订单下载队列在下载", cfg);
                return;
            }

            try
            {
                SyncTag.setSyncFullOrderInfo(true, cfg.shopID);

                var batchModel = getBatch(cfg);
                var orderList = getOrders(cfg, batchModel);
                var orderCount = orderList is null ? 0 : orderList.orders.Count;

                batchModel.DataCount = orderCount;
                // The batch is inserted on every run that gets this far, even when no orders came
                // back, so an empty run leaves a row with DataCount 0.
                batchModel = addBatch(cfg, batchModel);

                // Orders are saved only when there is at least one and the insert returned a
                // positive batch id.
                if (orderList != null && orderList.orders != null && orderList.orders.Any() && batchModel.Id > 0)
                {
                    MarkRaldalinOriginalOrder(batchModel, orderList.orders,cfg);
                }

                SyncTag.setSyncFullOrderInfo(false, cfg.shopID);
            }
            catch (Exception ex)
            {
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                // Clearing the flag here also covers the exception path, so a failed run does not
                // block later ticks for this shop.
                SyncTag.setSyncFullOrderInfo(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 保存下载的原始订单，并更新批次的成功与失败数量
        /// </summary>
        /// <param name="batchModel"></param>
        /// <param name="orders"></param>
        /// <param name="cfg"></param>
        public void MarkRaldalinOriginalOrder(RaldalinOrderFullJobbatch batchModel, List<OrderIndexResult> orders, RaldalinConfig cfg)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOriginalOrderDal dal = new RaldalinOriginalOrderDal();
            // The counts returned by the save are copied onto the batch, and Update then persists
            // them to the row that addBatch created.
            ImportOrderResult result = dal.RepairSaveOriginal(db, orders, cfg);
            batchModel.SuccessCount = result.successCount;
            batchModel.FailCount = result.failCount;
            //更新批次操作结果
            RaldalinOrderFullJobbatchDal dalbatch = new RaldalinOrderFullJobbatchDal();
            dalbatch.Update(db, batchModel);
        }

        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "Winform服务之SyncGetOrder出错 shop:" + cfg.shopID;
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            // Every message is written at ERROR level, including the notice that a download is
            // already in progress.
            log.WriteLog(LogType.ERROR);
        }

        private RaldalinOrderFullJobbatch getBatch(RaldalinConfig cfg)
        {
            DateTime now = DateTime.Now;
            return new RaldalinOrderFullJobbatch()
            {
                BeginTime = DateTime.Parse(now.AddHours(-12).ToString("yyyy-MM-dd HH:00:00")),
                EndTime = now.AddMinutes(-30),
                SuccessCount = 0,
                FailCount = 0,
                DataCount = 0,
            };
        }

        private RaldalinOrderFullJobbatch addBatch(RaldalinConfig cfg, RaldalinOrderFullJobbatch model)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            model.ShopId = cfg.shopID;
            RaldalinOrderFullJobbatchDal dal = new RaldalinOrderFullJobbatchDal();
            var newBatchID = dal.Add(db, model);
            model.Id = newBatchID;
            return model;
        }

        private OrdersListResult getOrders(RaldalinConfig cfg, RaldalinOrderFullJobbatch batchModel)
        {
            OrdersListResult orderList = new OrdersListResult();
            orderList.orders = new List<OrderIndexResult>();

            var serviceapi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken,cfg.shopID);
            Dictionary<string, string> operators = new Dictionary<string,string>();
            operators["orderState"] = "";
            operators["startTime"] = batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss"); //批次开始时间                    
            operators["endTime"] = batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss"); //批次结束时间
            operators["timeType"] = "0";
            operators["page"] = "1";

            string pagesize = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "pageSize");
            // The page size comes from the per-shop settings and falls back to 10 when the setting
            // is missing or empty.
            pagesize = (string.IsNullOrEmpty(pagesize)) ? "10" : pagesize;
            operators["pageSize"] = pagesize;
            CoreAPIResult<OrdersListResult> result; //联网调用接口API                    

            int pageCount = 0;  
            int pageIndex = 1;  
          
            do
            {
                operators["page"] = pageIndex.ToString();
                result = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).OrderGetAll(operators);

                if (result != null && result.code == 0 && result.result != null && result.result.orders != null) //调用成功，并且返回订单列表
                {
                    orderList.orders.AddRange(result.result.orders);
                }               

                // Only a successful response updates pageCount. A failed first call leaves it at 0
                // and ends the loop, while a failed later call keeps the earlier count, so that
                // page's orders are skipped and paging continues.
                if (result != null && result.code == 0 && result.result != null)  
                {
                    pageCount = result.result.pageCount;
                    orderList.total = result.result.total;
                }
                pageIndex++;

            } while (pageCount >= pageIndex);

            return orderList;
        }
    }
}
