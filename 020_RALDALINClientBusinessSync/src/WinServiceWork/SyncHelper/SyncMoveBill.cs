/*
 * Pulls move bills from the server for one shop and imports them through the shop's IMoveBill. On
 * a timer tick, guarded by a per-shop flag and run only when the shop has a non-empty
 * orderNoVerifyRegEx entry, it builds a time window from the last recorded update to now and
 * fetches every page for that window. It then stores a job-batch row with the fetched count,
 * records the bills as origins and imports them. syncByNo takes the same fetch, record and import
 * path for a single bill number, using job batch id 0. insertIntoDb sets aside zero-quantity
 * bills, imports the rest under a lock, writes the result counts back to the job batch, and pushes
 * each bill's outcome as a message through importPayHander.
 */
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncMoveBill : BaseServiceWork
    {
        public SyncMoveBill(object _data)
            : base(_data)
        {
        }

        /// <summary>
        /// 操作回调
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // A tick for a shop that is already syncing returns at once, without logging.
            if (SyncTag.getSyncMoveBillState(cfg.shopID))
            {
                return;
            }

            try
            {
                SyncTag.setSyncMoveBillState(true, cfg.shopID);

                // The sync runs only when ExtInfo holds an orderNoVerifyRegEx entry with a
                // non-empty value; otherwise the tick only sets and clears the flag.
                if (cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.orderNoVerifyRegEx.ToString() && !string.IsNullOrEmpty(x.KeyValue)) != null)
                {
                    var batchModel = getBatch(cfg);
                    var result = getMoveBills(batchModel, cfg, "");

                    // The batch row is added even when the fetch failed and result is null, with a
                    // count of 0, so the attempt is recorded before the early return.
                    int orderCount = result == null ? 0 : result.moveBillList.Count;
                    batchModel.DataCount = orderCount;
                    batchModel = addBatch(cfg, batchModel);

                    // Processing stops if the fetch failed or the batch insert did not yield a
                    // positive id.
                    if (result == null || batchModel.ID < 1)
                    {
                        return;
                    }

                    // Origins are recorded before the import, so they are written even when
                    // insertIntoDb finds no IMoveBill for the shop's version.
                    MarkRaldalinOriginalOrder(result.moveBillList, cfg);
                    insertIntoDb(result.moveBillList, cfg, batchModel.ID);
                }
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "同步移库单", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncMoveBillState(false, cfg.shopID);
            }
        }
        /// <summary>
        /// 标记抽单的最新时间
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="cfg"></param>
        public void MarkRaldalinOriginalOrder(List<MoveBillIndexResult> orders, RaldalinConfig cfg)
        {
            // Writes every fetched bill as a move-bill origin row for the shop, whatever its
            // quantity or import result.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOtherBillOriginDal dal = new RaldalinOtherBillOriginDal();
            dal.AddMoveBillOrigin(db, cfg.shopID, orders);
        }

        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            // Besides logging, this clears the shop's move-bill busy flag.
            SyncTag.setSyncMoveBillState(false, cfg.shopID);
            var blog = LogHelper.GetLogger();
            blog.Caption = "Winform服务之SyncMoveBill出错 shop:" + cfg.shopID;
            blog.Content.AppendNewLine(msg);
            if (ex != null)
            {
                blog.WriteTraceLog(ex);
            }
            blog.WriteLog(LogType.ErrorLog);
        }

        private RaldalinOtherBillJobbatch getBatch(RaldalinConfig cfg)
        {
            var endDate = DateTime.Now;

            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var maxdate = new RaldalinOtherBillOriginDal().GetLastUpdateTime(db, cfg.shopID, EOtherBill.MoveBill);
            // The window starts one second after the latest recorded update and ends now; for
            // example, a last update at 10:00:00 gives a begin time of 10:00:01.
            var beginDate = maxdate.AddSeconds(1.0);

            // The shop's last job is reused only to carry the times and the count. addBatch
            // inserts a new row and overwrites its ID.
            var batchModel = new RaldalinOtherBillJobbatchDal().GetLastJob(db, cfg.shopID, EOtherBill.MoveBill);
            if (batchModel == null)
            {
                batchModel = new RaldalinOtherBillJobbatch();
            }
            batchModel.BeginTime = beginDate;
            batchModel.EndTime = endDate;

            return batchModel;
        }

        private RaldalinOtherBillJobbatch addBatch(RaldalinConfig cfg, RaldalinOtherBillJobbatch model)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new RaldalinOtherBillJobbatchDal();
            // The id returned by Add becomes the batch id that later import counts are written
            // against.
            int ID = dal.Add(db, cfg.shopID, EOtherBill.MoveBill, model.BeginTime, model.EndTime, model.DataCount);
            model.ID = ID;
            return model;
        }

        /// <summary>
        /// 通过移库单编号拉单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="payNo"></param>
        /// <returns></returns>
        public ImportOrderResult syncByNo(RaldalinConfig cfg, string payNo)
        {
            // With a null batch, getMoveBills never returns null, so the result read here is
            // always present.
            var result = getMoveBills(null, cfg, payNo);
            MarkRaldalinOriginalOrder(result.moveBillList, cfg);
            return insertIntoDb(result.moveBillList, cfg, 0);
        }

        private MoveBillResult getMoveBills(RaldalinOtherBillJobbatch batchModel, RaldalinConfig cfg, string orderNo)
        {
            var movebillResult = new MoveBillResult() { moveBillList = new System.Collections.Generic.List<MoveBillIndexResult>() };
            var apiParams = new System.Collections.Generic.Dictionary<string, string>();
            // There are three modes. A bill number takes priority and queries by billNo; otherwise
            // a batch gives a time window with timeType 0; with neither, only timeType 2 is sent.
            if (!string.IsNullOrEmpty(orderNo))
            {
                apiParams["billNo"] = orderNo;
            }
            else if (batchModel != null)
            {
                apiParams["startTime"] = batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
                apiParams["endTime"] = batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
                apiParams["timeType"] = "0";
            }
            else
            {
                apiParams["timeType"] = "2";
            }
            apiParams["page"] = "1";
            var pageSize = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "pageSize");
            // Page size comes from the shop setting pageSize, falling back to 10 when it is unset.
            pageSize = (pageSize.IsNullOrEmpty()) ? "10" : pageSize;
            apiParams["pageSize"] = pageSize;

            // Paging continues while pageCount is at least the next page number, so a pageCount of
            // 3 fetches pages 1, 2 and 3. If no result ever arrives, pageCount stays 0 and only
            // page 1 is requested.
            int currentPage = 1, pageCount = 0;
            do
            {
                apiParams["page"] = currentPage.ToString();
                var res = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetMoveBill(apiParams);
                // A failed reply in a timed fetch returns null, so no page of the window is lost.
                // For a fetch by number, rows are kept only when code is 0, but the page count is
                // read from any non-null result, so a failed page does not stop paging.
                if ((res == null || res.code != 0) && batchModel != null)
                {
                    return null;
                }
                if (res != null && res.code == 0 && res.result != null && res.result.moveBillList != null)
                {
                    movebillResult.moveBillList.AddRange(res.result.moveBillList);
                }

                if (res != null && res.result != null)
                {
                    // total and pageCount are overwritten by each page, so the last non-null
                    // result wins.
                    movebillResult.total = res.result.total;
                    pageCount = res.result.pageCount;
                }

                currentPage++;
            }
            while (pageCount >= currentPage);

            return movebillResult;
        }

        bool isDebug
        {

            get
            {
                // True only when the site setting isdebug equals true in any letter case.
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

        /// <summary>
        /// 创建订单
        /// </summary>
        /// <param name="bills"></param>
        /// <param name="cfg"></param>
        public ImportOrderResult insertIntoDb(System.Collections.Generic.List<MoveBillIndexResult> bills, RaldalinConfig cfg, int JobbatchId)
        {
            // The lock on the inherited locker makes imports that share that lock object run one
            // at a time.
            lock (locker)
            {
                var dal = SyncFactory.GetMoveBill(cfg.shopID.ToString());
                if (dal == null)
                {
                    // When the shop's version has no IMoveBill, nothing is imported, the message
                    // is logged and null is returned, so no batch counts are updated.
                    writelog(WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "VersionName") + "版本不支持导入移库单", cfg);
                    return null;
                }

                var successList = new System.Collections.Generic.List<MoveBillIndexResult>();
                foreach (var model in bills)
                {
                    // A bill whose itemsQty converts to 0 is not imported; it is recorded as
                    // TotalZero and skipped.
                    if (model.itemsQty.ToDecimalIfNull() == 0)
                    {
                        this.MarkTotalZeroPayBiz(model, cfg, JobbatchId);
                        continue;
                    }
                    successList.Add(model);
                }

                // The handler is attached before ImportMoveBill is called, so it is in place for
                // any event the import raises.
                dal.importMoveBillEvent += new IMoveBill.writeMoveBillHandler(importPayHander);
                var orderResult = dal.ImportMoveBill(cfg, JobbatchId, successList);
                if (orderResult != null)
                {
                    var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    // Counts are written to the job batch with the given id, which is 0 when
                    // called from syncByNo.
                    new RaldalinOtherBillJobbatchDal().UpdateDownData(db, JobbatchId, orderResult.successCount, orderResult.failCount, orderResult.existCount, cfg.shopID);
                }
                return orderResult;
            }
        }

        private void MarkTotalZeroPayBiz(MoveBillIndexResult index, RaldalinConfig cfg, int JobbatchId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOtherBillDal dal = new RaldalinOtherBillDal();
            string remark = "该移库单数量为0。此移库单不做同步";
            // The success message is sent only when the TotalZero relation row is added.
            if (dal.AddMoveBillRelation(db, cfg.shopID, index, (int)MoveBillStatus.TotalZero, remark, ""))
            {
                this.importPayHander(cfg, index, true);
            }
        }

        /// <summary>
        /// 写回结果
        /// </summary>
        private void importPayHander(RaldalinConfig cfg, MoveBillIndexResult index, bool isSuccess)
        {
            try
            {
                // The outcome is reported by bill number: SendMoveBillAdd on success and
                // SendMoveBillAddFail otherwise.
                if (isSuccess)
                {
                    MsgPushHelper.instance(cfg).SendMoveBillAdd(index.moveBillNo);
                }
                else
                {
                    MsgPushHelper.instance(cfg).SendMoveBillAddFail(index.moveBillNo);
                }
            }
            catch (Exception ex)
            {
                // A push failure is swallowed so the import carries on. It is logged without a
                // trace and also clears the shop's move-bill flag.
                SyncTag.setSyncMoveBillState(false, cfg.shopID);
                var blog = LogHelper.GetLogger();
                blog.Caption = "Winform服务之SyncABill--回写出错";
                blog.Content.AppendNewLine(ex.Message);
                blog.WriteLog(LogType.ErrorLog);
            }
        }
    }
}
