/*
 * Two timer-driven jobs, one for refund orders and one for payment records, pull records for a
 * shop from the Raldalin service API and import them into the shop's ERP through an importer
 * chosen per shop by SyncFactory. Each TimeCallBack checks a per-shop SyncTag flag and skips the
 * run while another one is marked active, then clears the flag in finally. A run computes a time
 * window from the last stored batch, pages through the API, stores a batch row with the fetched
 * count to get its id, and calls insertIntoDb with that id. insertIntoDb runs under the base
 * class's locker. It sets aside records that are not to be imported (zero amount, excluded pay
 * ways, ones the importer rejects), recording a relation, a log row and a push message for each.
 * It hands the rest to the importer with importPayHander as the per-record callback and writes the
 * success, fail and exist counts back to the batch. syncByNo runs the same import for a single
 * number under batch id 0.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 下载退款单
    /// </summary>
    public class SyncRefundBill : BaseServiceWork
    {
        /// <summary>
        /// Hands _data to BaseServiceWork unchanged.
        /// </summary>
        public SyncRefundBill(object _data)
            : base(_data)
        {
        }

        /// <summary>
        /// obj must be a RaldalinConfig; the cast sits before the try, so a wrong type throws out
        /// of the callback without setting or clearing the running flag.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // Returns without touching the flag, so only the run that set it clears it in its
            // finally.
            if (SyncTag.getSyncRefundBillState(cfg.shopID))
            {//订单任务正在执行
                return;
            }
            // Everything after setting the flag is inside try/finally, so the flag is cleared even
            // when a fetch, batch write or import throws; exceptions are logged, not rethrown.
            try
            {
                //开启锁

                SyncTag.setSyncRefundBillState(true, cfg.shopID);
                //扩展字段：是否同步退款单 ;配置有退款单同步，才进行该工作,不配置则不进行该工作
                if (cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinFlag_OptionsSyncRefundBill.ToString() && (x.KeyValue.ToBoolean(false))) != null)
                {
                    // The window begins one second after the last stored batch's EndTime and ends
                    // five seconds before now; see getBatch.
                    RaldalinRefundBillJobbatch jobModel = getBatch(cfg);
                    // An empty refundOrderID means a window fetch filtered to the Refunded state.
                    RefundOrderResult refundOrder = getRefundBills(jobModel, cfg, "");
                    // A failed fetch returns here before any batch row is written, so the same
                    // window is asked for again on the next run.
                    if (refundOrder == null)
                    {
                        return;
                    }
                    // The batch is stored with the fetched count before any import. A batch row is
                    // written even when a successful fetch gives nothing, and the next window starts
                    // after its EndTime.
                    int dataCount = refundOrder != null ? refundOrder.refundOrderList.Count : 0;
                    jobModel.DataCount = dataCount;
                    // dal.Add returns the new row's id, which is stored on jobModel and checked
                    // below.
                    jobModel = addBatch(cfg, jobModel);

                    // A batch id below 1 stops here. The window stays recorded,
                    // so a later run does not fetch it again.
                    if (refundOrder == null || jobModel.ID < 1)
                    {//0则异常 1 无数据 3 无新增
                        return;
                    }
                    // The batch id lets insertIntoDb write the import counts back onto this batch
                    // row.
                    insertIntoDb(refundOrder.refundOrderList, cfg, jobModel.ID);
                }
            }
            catch (Exception ex)
            {
                // Logged through the base class's WriteLog with the shop config and the full
                // exception.
                WriteLog(cfg, "同步收款单", ex.Message, ex);
            }
            finally
            {
                // Runs on every exit path, including the early returns above.
                SyncTag.setSyncRefundBillState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 日志
        /// </summary>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            // Clears the running flag at once. When this is reached from insertIntoDb during a
            // timed run, the flag is already false before TimeCallBack's finally runs.
            SyncTag.setSyncRefundBillState(false, cfg.shopID);//重置状态
            ILog log = LogHelper.GetLogger();
            log.Caption = "Winform服务之SyncABill出错 shop:" + cfg.shopID;
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                // The trace entry is added only when an exception is passed; the message alone is
                // always appended.
                log.WriteTraceLog(ex);
            }

            log.WriteLog(LogType.Text);
        }

        /// <summary>
        /// 更新批次的数据量
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private void updateBatch(RaldalinConfig cfg, int batchId, int dataCount)
        {
            // Opens the shop's database by shop id and sets a new DataCount on an existing batch
            // row via RaldalinOrderJobbatchDal.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOrderJobbatchDal dal = new RaldalinOrderJobbatchDal();
            dal.UpdateDataCount(db, batchId, dataCount, cfg.shopID);
        }

        /// <summary>
        /// 根据cfg获取尚未执行的批次
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private RaldalinRefundBillJobbatch getBatch(RaldalinConfig cfg)
        {
            // Captured once so both branches compute EndTime from the same instant.
            DateTime dt = DateTime.Now;

            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinRefundBillJobbatchDal dal = new RaldalinRefundBillJobbatchDal();
            RaldalinRefundBillJobbatch job = dal.GetLastJob(db, cfg.shopID);
            // With no stored batch, the first window starts at 1970-01-01 00:00:00, so all refunds
            // up to the end time are requested.
            if (job == null)
            {
                job = new RaldalinRefundBillJobbatch();
                job.BeginTime = DateTime.Parse("1970-01-01 00:00:00");
                // Example: run at 10:00:05 gives an EndTime of 10:00:00.
                job.EndTime = dt.AddSeconds(-5);
            }
            else
            {
                // Example: last EndTime 10:00:00 and now 10:05:05 give a window of 10:00:01 to
                // 10:05:00. Times are sent to whole seconds, so consecutive windows neither
                // overlap nor leave a gap.
                job.BeginTime = job.EndTime.AddSeconds(1);
                job.EndTime = dt.AddSeconds(-5);
            }
            return job;
        }

        /// <summary>
        /// 新增批次
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private RaldalinRefundBillJobbatch addBatch(RaldalinConfig cfg, RaldalinRefundBillJobbatch model)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinRefundBillJobbatchDal dal = new RaldalinRefundBillJobbatchDal();
            // The id returned by Add becomes model.ID; TimeCallBack treats an id below 1 as a
            // failed write and skips the import.
            Int32 id = dal.Add(db, cfg.shopID, model.BeginTime, model.EndTime, model.DataCount);
            model.ID = id;
            return model;
        }

        /// <summary>
        /// payNo is sent as the refundOrderID filter.
        /// </summary>
        public ImportOrderResult syncByNo(RaldalinConfig cfg, string payNo)
        {
            RefundOrderResult apiModel = this.getABills(cfg, payNo);
            // syncByNo imports under batch id 0. getRefundBills returns null only for a timed
            // batch fetch, so here refundOrderList is always set.
            ImportOrderResult importResult = insertIntoDb(apiModel.refundOrderList, cfg, 0);
            return importResult;
        }

        /// <summary>
        /// 根据单号获取退款单
        /// </summary>
        /// <returns></returns>
        private RefundOrderResult getABills(RaldalinConfig cfg, string payNo)
        {
            // A null batch makes getRefundBills send timeType 2 with no start or end time.
            RefundOrderResult APIModel = this.getRefundBills(null, cfg, payNo);
            return APIModel;
        }

        private RefundOrderResult getRefundBills(RaldalinRefundBillJobbatch batchModel, RaldalinConfig cfg, string refundOrderID)
        {
            // Starts with an empty list so callers get a non-null list even when no page returns
            // records.
            global::RALDALIN.Client.Model.APIResult.RefundOrderResult APIModel = new global::RALDALIN.Client.Model.APIResult.RefundOrderResult();
            APIModel.refundOrderList = new List<global::RALDALIN.Client.Model.APIResult.RefundOrderIndex>();

            Dictionary<string, string> param = new Dictionary<string, string>();
            // A batch gives timeType 0 with its start and end times, formatted to the second.
            if (batchModel != null)
            {
                param["startTime"] = batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
                param["endTime"] = batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
                param["timeType"] = "0";
            }
            else
            {
                param["timeType"] = "2";
            }
            param["page"] = "1";
            // A lookup by number filters on refundOrderID only; the Refunded state filter applies
            // to window fetches.
            if (!string.IsNullOrEmpty(refundOrderID))
            {
                param["refundOrderID"] = refundOrderID;
            }
            else
            {
                param["refundOrderState"] = "Refunded";
            }
            // pageSize comes from the shop's app settings as a string and falls back to 10 when
            // missing or empty; it is passed through without parsing.
            string pageSize = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "pageSize");
            pageSize = string.IsNullOrEmpty(pageSize) ? "10" : pageSize;
            param["pageSize"] = pageSize;

            // The loop always requests page 1. Example: a reply with pageCount 3 leads to pages 1,
            // 2 and 3; after page 3 pageGetNum is 4 and 3 >= 4 ends it. If no reply carries a
            // result, getPageCount stays 0 and only page 1 is asked for.
            int pageGetNum = 1;
            int getPageCount = 0;
            do
            {
                param["page"] = pageGetNum.ToString();
                // A new API client is built for each page with the shop's secret, token and id.
                var model = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetAllRefundOrder(param);
                // Records are added only when code is 0. A missing or failed reply during a
                // timed batch fetch returns null, so that window is not recorded as done. For a
                // fetch by number, total and pageCount below are taken from any reply that has a
                // result, so a failed page is skipped and paging still goes on.
                if ((model == null || model.code != 0) && batchModel != null)
                {
                    return null;
                }
                if (model != null && model.code == 0 && model.result != null && model.result.refundOrderList != null)
                {
                    APIModel.refundOrderList.AddRange(model.result.refundOrderList);
                }

                if (model != null && model.result != null)
                {
                    // total and pageCount are overwritten by each reply that has a result, so the
                    // last such page's values remain.
                    APIModel.total = model.result.total;
                    getPageCount = model.result.pageCount;
                }


                pageGetNum++;
            } while (getPageCount >= pageGetNum);

            return APIModel;
        }

        /// <summary>
        /// 配置文件是否为测试模式
        /// </summary>
        private bool isDebug
        {
            get
            {
                // True only when the site setting "isdebug" equals "true" in any letter case.
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

        /// <summary>
        /// 插入退款单到服务
        /// </summary>
        /// <param name="pays"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public ImportOrderResult insertIntoDb(List<RefundOrderIndex> pays, RaldalinConfig cfg, Int32 JobbatchId)
        {
            // The whole import, including marking and count write-back, runs under the shared
            // locker.
            lock (locker)
            {
                // The importer is chosen by shop id. With none, a log entry is written and null is
                // returned without updating any batch counts.
                IRefundBill dal = SyncFactory.GetRefundBill(cfg.shopID.ToString());
                if (dal == null)
                {
                    writelog(WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "VersionName") + "版本不支持导入收款单", cfg);
                    return null;
                }

                //下载处理
                List<RefundOrderIndex> downloads = new List<RefundOrderIndex>();
                foreach (var pay in pays)
                {
                    // A refund whose refundFee converts to zero, with decimal.Zero as the
                    // fallback, is recorded and skipped instead of being imported.
                    if (pay.refundFee.ToDecimalIfNull(decimal.Zero) == decimal.Zero)
                    {
                        MarkTotalZeroPayBiz(pay, cfg, JobbatchId);
                        continue;
                    }
                    downloads.Add(pay);
                }

                // The callback is attached before ImportPay so the importer can report each record
                // back to importPayHander.
                dal.importRefundBillDG = new IRefundBill.importRefundBillDelegate(importPayHander);
                // The filtered list goes to ImportPay even when it is empty.
                ImportOrderResult result = dal.ImportPay(cfg, JobbatchId, downloads);

                // Counts are written only when the importer returns a result; for syncByNo they
                // are written against batch id 0.
                if (result != null)
                {
                    IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    RaldalinRefundBillJobbatchDal dalJob = new RaldalinRefundBillJobbatchDal();
                    dalJob.UpdateDownData(db, JobbatchId, result.successCount, result.failCount, result.existCount, cfg.shopID);
                }
                return result;
            }
        }

        /// <summary>
        /// 标记为总金额为0的退款记录
        /// </summary>
        /// <param name="pay"></param>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        private void MarkTotalZeroPayBiz(RefundOrderIndex pay, RaldalinConfig cfg, Int32 JobbatchId)
        {
            // Opens the shop database and creates the relation and log DALs used below.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinRefundBillLogDal dalLog = new RaldalinRefundBillLogDal();
            RaldalinRefundBillDal dal = new RaldalinRefundBillDal();

            // The relation is stored first. The log row and push message follow only when that
            // succeeds; on failure nothing else is recorded.
            bool isSuccess = dal.addRelation(db, cfg.shopID, pay, "");
            if (isSuccess)
            {
                string msg = string.Format("该退款单金额为0。此退款单不做同步");
                // Logged with state 1 and an empty extra field against the batch id.
                dalLog.addLog(cfg.shopID, JobbatchId, pay, msg, 1, "", db);
                //推送消息
                importPayHander(cfg, pay, isSuccess);
            }
        }

        /// <summary>
        /// 回调函数
        /// </summary>
        /// <param name="cfg">配置</param>
        /// <param name="index">退款单</param>
        /// <param name="isSuccess">true 成功 ，false 失败</param>
        private void importPayHander(RaldalinConfig cfg, RefundOrderIndex index, bool isSuccess)
        {
            // A failed import sends a fail message for the refund number; a successful one sends
            // an add message. Errors from pushing are caught here so one record does not stop the
            // importer.
            try
            {
                if (!isSuccess)
                {
                    MsgPushHelper.instance(cfg).SendRefundBillAddFail(index.refundOrderID);
                    return;
                }
                MsgPushHelper.instance(cfg).SendRefundbillAdd(index.refundOrderID);
            }
            catch (Exception ex)
            {
                // Clearing the flag here can let a new timed run start while the current one is
                // still importing.
                SyncTag.setSyncRefundBillState(false, cfg.shopID);//重置状态
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncABill--回写出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Text);
            }
        }


        /// <summary>
        /// 根据支付单号获取支付单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="PayNo"></param>
        /// <param name="payStatus"></param>
        /// <returns></returns>
        public PayListItemResult getPayByNo(RaldalinConfig cfg, string PayNo, string payStatus)
        {
            // Tries up to three times with no delay between attempts and returns the first
            // non-null reply; after three misses the result is null.
            PayListItemResult result = null;
            for (int i = 0; i < 3; i++)
            {
                result = getPayByNoTry(cfg, PayNo, payStatus);
                if (result != null)
                {
                    return result;
                }
            }
            return result;
        }
        private PayListItemResult getPayByNoTry(RaldalinConfig cfg, string PayNo, string payStatus)
        {
            try
            {
                // Any exception becomes null, which getPayByNo counts as a failed attempt; the
                // third argument is always "2".
                return new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).PayGetByPayNo(PayNo, payStatus, "2");
            }
            catch
            {
                return null;
            }
        }
    }
}
namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 下载收款单
    /// </summary>
    public class SyncABill : BaseServiceWork
    {
        /// <summary>
        /// Hands _data to BaseServiceWork unchanged.
        /// </summary>
        public SyncABill(object _data)
            : base(_data)
        {
        }

        /// <summary>
        /// Same flag discipline as the refund job, using the payment-record flag for the shop.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            if (SyncTag.getSyncABillState(cfg.shopID))
            {//订单任务正在执行
                return;
            }
            // Exceptions from fetching, batch writes or import are logged below, and the flag is
            // cleared in finally.
            try
            {
                //开启锁

                SyncTag.setSyncABillState(true, cfg.shopID);
                //扩展字段：是否同步支付单 ;配置有支付单同步，才进行该工作,不配置则不进行该工作
                if (cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinFlag_OptionsSyncABill.ToString() && (!string.IsNullOrEmpty(x.KeyValue))) != null)
                {
                    // Reached when OptionsSyncABill has any non-empty value; unlike the refund
                    // job, the value is not read as a boolean.
                    RaldalinABillJobbatch jobModel = getBatch(cfg);
                    // Empty bizNo and payNo make this a window fetch. It does not read jobModel's
                    // times and asks for the last five days instead, so the batch window is only
                    // recorded.
                    PayListResult ABills = getABills(jobModel, cfg, "", "");
                    // getABills returns a list even when pages fail, so a batch row with this
                    // count is written on every run that gets here.
                    int dataCount = ABills != null ? ABills.pays.Count : 0;
                    jobModel.DataCount = dataCount;
                    jobModel = addBatch(cfg, jobModel);

                    if (ABills == null || jobModel.ID < 1)
                    {//0则异常 1 无数据 3 无新增
                        return;
                    }
                    // Imports under the new batch id so counts are written back to that row.
                    insertIntoDb(ABills.pays, cfg, jobModel.ID);
                }
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "同步收款单", ex.Message, ex);
            }
            finally
            {
                // Runs on every exit path, including the early return.
                SyncTag.setSyncABillState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 日志
        /// </summary>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            // Clears the payment-record flag at once, before TimeCallBack's own finally when
            // called during a timed run.
            SyncTag.setSyncABillState(false, cfg.shopID);//重置状态
            ILog log = LogHelper.GetLogger();
            log.Caption = "Winform服务之SyncABill出错 shop:" + cfg.shopID;
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }

            log.WriteLog(LogType.Text);
        }

        /// <summary>
        /// 更新批次的数据量
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private void updateBatch(RaldalinConfig cfg, int batchId, int dataCount)
        {
            // Sets DataCount on an existing batch row via RaldalinOrderJobbatchDal.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOrderJobbatchDal dal = new RaldalinOrderJobbatchDal();
            dal.UpdateDataCount(db, batchId, dataCount, cfg.shopID);
        }

        /// <summary>
        /// 根据cfg获取尚未执行的批次
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private RaldalinABillJobbatch getBatch(RaldalinConfig cfg)
        {
            // Captured once so the window bounds come from the same instant.
            DateTime dt = DateTime.Now;

            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinABillJobbatchDal dal = new RaldalinABillJobbatchDal();
            RaldalinABillJobbatch job = dal.GetLastJob(db, cfg.shopID);
            if (job == null)
            {
                // With no stored batch, the first window is the last minute and ends exactly at
                // now. Example: now 10:00:00 gives 09:59:00 to 10:00:00.
                job = new RaldalinABillJobbatch();
                job.BeginTime = dt.AddMinutes(-1);
                job.EndTime = dt;
            }
            else
            {
                // Later windows follow the same rule as for refunds: one second after the last
                // EndTime up to five seconds before now.
                job.BeginTime = job.EndTime.AddSeconds(1);
                job.EndTime = dt.AddSeconds(-5);
            }
            return job;
        }

        /// <summary>
        /// 新增批次
        /// </summary>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private RaldalinABillJobbatch addBatch(RaldalinConfig cfg, RaldalinABillJobbatch model)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinABillJobbatchDal dal = new RaldalinABillJobbatchDal();
            // The returned id becomes model.ID; an id below 1 makes TimeCallBack skip the import.
            Int32 id = dal.Add(db, cfg.shopID, model.BeginTime, model.EndTime, model.DataCount);
            model.ID = id;
            return model;
        }

        /// <summary>
        /// syncByNo imports under batch id 0. getABills always returns a PayListResult with a list,
        /// so apiModel.pays is set.
        /// </summary>
        public ImportOrderResult syncByNo(RaldalinConfig cfg, string bizNo, string payNo)
        {
            PayListResult apiModel = this.getABills(cfg, bizNo, payNo);
            ImportOrderResult importResult = insertIntoDb(apiModel.pays, cfg, 0);
            return importResult;
        }

        /// <summary>
        /// 根据单号获取收款单
        /// </summary>
        /// <returns></returns>
        private PayListResult getABills(RaldalinConfig cfg, string bizNo, string payNo)
        {
            // The fresh batch only picks the overload; its fields are not read.
            return this.getABills(new RaldalinABillJobbatch(), cfg, bizNo, payNo);
        }

        private PayListResult getABills(RaldalinABillJobbatch batchModel, RaldalinConfig cfg, string bizNo, string payNo)
        {
            global::RALDALIN.Client.Model.APIResult.PayListResult APIModel = new global::RALDALIN.Client.Model.APIResult.PayListResult();
            APIModel.pays = new List<global::RALDALIN.Client.Model.APIResult.PayListItemResult>();

            var raldalinAPI = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            // tagType is "2" when neither number is given and "0" otherwise; payStatus is always
            // "1".
            string tagType = string.IsNullOrEmpty(bizNo) && string.IsNullOrEmpty(payNo) ? "2" : "0";
            param["tagType"] = tagType;
            param["payStatus"] = "1";
            param["page"] = "1";

            // bizNo and payNo are independent filters and both are sent when both are given.
            if (!string.IsNullOrEmpty(bizNo))
            {
                param["bizNo"] = bizNo;
            }
            if (!string.IsNullOrEmpty(payNo))
            {
                param["payNo"] = payNo;
            }
            // With no numbers, the window runs from five days before today at 00:00:00 to now.
            // Example: a run at 14:30 on day D asks for D minus five days at 00:00:00 through D at
            // 14:30:00.
            if (string.IsNullOrEmpty(bizNo) && string.IsNullOrEmpty(payNo))
            {
                param["startTime"] = DateTime.Now.AddDays(-5).ToString("yyyy-MM-dd 00:00:00");
                param["endTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }

            string pageSize = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "pageSize");
            // pageSize falls back to 20 when the shop setting is missing or empty.
            pageSize = string.IsNullOrEmpty(pageSize) ? "20" : pageSize;
            param["pageSize"] = pageSize;

            int pageGetNum = 1;
            int getPageCount = 0;
            // Same paging rule as for refunds. With no usable reply, only page 1 is requested.
            // Each page builds a new RaldalinServiceAPI; the raldalinAPI made above is not used here.
            do
            {
                param["page"] = pageGetNum.ToString();
                var model = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetPayList(param);
                // Unlike the refund fetch, a failed or missing reply never ends the fetch early;
                // that page adds nothing and paging goes on by the last known pageCount.
                if (model != null && model.code == 0 && model.result != null && model.result.pays != null)
                {
                    APIModel.pays.AddRange(model.result.pays);
                }

                if (model != null && model.result != null)
                {
                    // total and pageCount come from the last reply that had a result.
                    APIModel.total = model.result.total;
                    getPageCount = model.result.pageCount;
                }


                pageGetNum++;
            } while (getPageCount >= pageGetNum);

            return APIModel;
        }

        /// <summary>
        /// 配置文件是否为测试模式
        /// </summary>
        private bool isDebug
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

        /// <summary>
        /// 插入收款单到服务
        /// </summary>
        /// <param name="pays"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public ImportOrderResult insertIntoDb(List<PayListItemResult> pays, RaldalinConfig cfg, Int32 JobbatchId)
        {
            // Filtering, marking, import and count write-back all run under the shared locker.
            lock (locker)
            {
                // The importer is chosen by shop id; with none, a log entry is written and null
                // returned before any record is marked.
                IABill dal = SyncFactory.GetABill(cfg.shopID.ToString());
                if (dal == null)
                {
                    writelog(WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "VersionName") + "版本不支持导入收款单", cfg);
                    return null;
                }

                //下载处理
                List<PayListItemResult> downloads = new List<PayListItemResult>();
                foreach (var pay in pays)
                {
                    // A record whose money converts to zero, with decimal.Zero as the fallback, is
                    // recorded and skipped.
                    if (pay.money.ToDecimalIfNull(decimal.Zero) == decimal.Zero)
                    {
                        MarkTotalZeroPayBiz(pay, cfg, JobbatchId);
                        continue;
                    }
                    downloads.Add(pay);
                }

                // When every record had zero money, null is returned: ImportPay is not called and
                // the batch counts are not updated, though the zero-amount records are already
                // marked.
                if (downloads.Count == 0) { return null; }

                //例外收款方式处理
                //某些导入不支持部分收款方式，这些收款方式需要忽略同步(以下是处理忽略的收款方式的)
                RaldalinExtConfig exclude = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinFlag_ExcPayBiz.ToString() && !string.IsNullOrEmpty(x.KeyValue));
                // The value is a comma-separated list of payName values matched exactly, with no
                // trimming. Example: "A,B" excludes "A" and "B", but "A, B" looks for " B".
                if (exclude != null && !string.IsNullOrEmpty(exclude.KeyValue))
                {
                    // excBills gathers matches across all names. Each pass removes every gathered
                    // bill from downloads; removing one already gone does nothing.
                    List<PayListItemResult> excBills = new List<PayListItemResult>(0);
                    string[] exclPay = exclude.KeyValue.Split(',');
                    for (int i = 0; i < exclPay.Length; i++)
                    {
                        string payWayName = exclPay[i];
                        excBills.AddRange(downloads.FindAll(x => x.payName == payWayName));
                        foreach (var bill in excBills)
                        {
                            downloads.Remove(bill);
                        }
                    }
                    //不支持导入的收款方式，不需要下载至ERP
                    this.MarkExcPayBiz(excBills, cfg, JobbatchId);
                }

                // The importer splits the remaining records into Download and Exclude; only
                // Download reaches ImportPay.
                List<PayListItemResult> postDownABills = ClearBizBillDownABill(dal, downloads, cfg, JobbatchId);

                // The callback is attached before ImportPay so each imported record reaches
                // importPayHander.
                dal.importABillDG = new IABill.importABillDelegate(importPayHander);
                ImportOrderResult result = dal.ImportPay(cfg, JobbatchId, postDownABills);

                // Counts go to the payment-record batch row only when the importer returns a
                // result; syncByNo writes them against batch id 0.
                if (result != null)
                {
                    IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    RaldalinABillJobbatchDal dalJob = new RaldalinABillJobbatchDal();
                    dalJob.UpdateDownData(db, JobbatchId, result.successCount, result.failCount, result.existCount, cfg.shopID);
                }
                return result;
            }
        }

        /// <summary>
        /// 下载收款单前，检查、清理关联的业务单
        /// 基于一个业务单没有关联收款单的原则。
        /// 如果下载的收款单存在关联的业务单时，清理业务单，把支持的业务类型下载至ERP前，重新获取最新的业务单数据，再下载收提单
        /// </summary>
        /// <param name="pays">收款单</param>
        /// <returns></returns>
        private List<PayListItemResult> ClearBizBillDownABill(IABill dal, List<PayListItemResult> pays, RaldalinConfig cfg, Int32 JobbatchId)
        {
            // The importer decides which records stay for download; opResult is used without a
            // null check, so it must not return null.
            ClearBizBillDownABillResult opResult = dal.ClearBizBillDownABill(pays, cfg);

            //不适合下载至ERP的线上在线支付的收款单
            MarkOnlinePayBiz(opResult.Exclude, cfg, JobbatchId);

            // The Exclude records have been recorded through MarkOnlinePayBiz before the Download
            // list is returned.
            return opResult.Download;
        }


        /// <summary>
        /// 标记为总金额为0的支付记录
        /// </summary>
        /// <param name="pay"></param>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        private void MarkTotalZeroPayBiz(PayListItemResult pay, RaldalinConfig cfg, Int32 JobbatchId)
        {
            // Opens the shop database and creates the relation and log DALs.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            QCTABillLogDal dalLog = new QCTABillLogDal();
            RaldalinABillDal dal = new RaldalinABillDal();

            // Relation first; the log row with the pay way in its message, and the push, follow
            // only when it succeeds.
            bool isSuccess = dal.addRelation(db, cfg.shopID, pay, "");
            if (isSuccess)
            {
                string msg = "该收款单的支付方式：" + pay.payName + ",金额为0。此收款单不做同步";
                dalLog.addLog(cfg.shopID, JobbatchId, pay, msg, 1, "", db);
                //推送消息
                importPayHander(cfg, pay, isSuccess);
            }
        }

        /// <summary>
        /// 标记为排除不下载的收款单
        /// </summary>
        /// <param name="pays"></param>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        private void MarkExcPayBiz(List<PayListItemResult> pays, RaldalinConfig cfg, Int32 JobbatchId)
        {
            // Opens the database and creates the DALs once for the whole list.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            QCTABillLogDal dalLog = new QCTABillLogDal();
            RaldalinABillDal dal = new RaldalinABillDal();

            // Each excluded record is handled alone; a failed relation skips that record's log and
            // push but not the rest.
            foreach (var pay in pays)
            {
                bool isSuccess = dal.addRelation(db, cfg.shopID, pay, "");
                if (isSuccess)
                {
                    string msg = "该收款单的支付方式：" + pay.payName + ",已在例外支付方式中。此收款单不做同步";
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, msg, 1, "", db);
                    //推送消息
                    importPayHander(cfg, pay, isSuccess);
                }
            }
        }

        /// <summary>
        ///  标记收款方式为不下载收款单
        /// </summary>
        /// <param name="pays"></param>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        private void MarkOnlinePayBiz(List<PayListItemResult> pays, RaldalinConfig cfg, Int32 JobbatchId)
        {
            // An empty or null list returns before touching the database.
            if (pays == null || pays.Count == 0) { return; }

            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            QCTABillLogDal dalLog = new QCTABillLogDal();
            RaldalinABillDal dal = new RaldalinABillDal();

            #region  线上支付的收款方式处理
            //如果跟随业务单同步线上支付时，标记收款单的标记
            //如果跟随业务单，且将支付成功的线上收款方式一并生成至收款单，收款单方式为在线支付类型，区分flag_payMent=0的线上支付
            //如果跟随业务单，支付方式不是在线支付的，标记为收款单不用下载，收款信息体现在业务单
            RaldalinExtConfig execFollow = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.RaldalinFlag_Follow_OnlinePayWay.ToString());
            // The mode comes from the Follow_OnlinePayWay setting; a missing or empty value, or
            // one that does not convert, gives None.
            EnumPayBillWayType payBillPayType = execFollow == null || string.IsNullOrEmpty(execFollow.KeyValue) ? EnumPayBillWayType.None : execFollow.KeyValue.ToEnum<EnumPayBillWayType>(EnumPayBillWayType.None);


            // Example: FollowBizOnlyOnline with payMent "1" sets payTarget 1 and says the payment
            // appears on the business bill. Any other payMent also gets payTarget 1 but asks for a
            // manual check in the ERP. FollowBizAll sets payTarget 1 for every record. None leaves
            // payTarget as it was and keeps the manual-check message.
            foreach (var pay in pays)
            {
                string msg = "该收款信息请到ERP手动核实是否已经收款，此收款单不做同步";
                switch (payBillPayType)
                {
                    case EnumPayBillWayType.FollowBizOnlyOnline:
                        pay.payTarget = 1;
                        msg = pay.payMent == "1" ? "【跟随业务单同步仅在线付款】该收款信息体现在业务单据中" : "该收款信息请到ERP手动核实是否已经收款，此收款单不做同步";
                        break;
                    case EnumPayBillWayType.FollowBizAll:
                        pay.payTarget = 1;
                        msg = "【跟随业务单同步所有收款方式】该收款信息体现在业务单据中";
                        break;
                    default: break;
                }

                // payTarget is changed on the same object before it is passed to addRelation.
                bool isSuccess = dal.addRelation(db, cfg.shopID, pay, "");
                if (isSuccess)
                {
                    dalLog.addLog(cfg.shopID, JobbatchId, pay, msg, 1, "", db);
                    //推送消息
                    importPayHander(cfg, pay, isSuccess);
                }
            }
            #endregion
        }

        /// <summary>
        /// 回调函数
        /// </summary>
        /// <param name="cfg">配置</param>
        /// <param name="index">收款单</param>
        /// <param name="isSuccess">true 成功 ，false 失败</param>
        private void importPayHander(RaldalinConfig cfg, PayListItemResult index, bool isSuccess)
        {
            // A failed import sends only a fail message. A successful one sends an add message and
            // then tags the payment by payId as "pay". If the push throws, the tag call is
            // skipped.
            try
            {
                if (!isSuccess)
                {
                    MsgPushHelper.instance(cfg).SendABillAddFail(index.payNo);
                    return;
                }
                MsgPushHelper.instance(cfg).SendAbillAdd(index.payNo);

                //打标
                new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).SetTag(index.payId, "pay");
            }
            catch (Exception ex)
            {
                // Clearing the flag here can let a new timed run begin while the current one is
                // still importing.
                SyncTag.setSyncABillState(false, cfg.shopID);//重置状态
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncABill--回写出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Text);
            }
        }


        /// <summary>
        /// 根据支付单号获取支付单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="PayNo"></param>
        /// <param name="payStatus"></param>
        /// <returns></returns>
        public PayListItemResult getPayByNo(RaldalinConfig cfg, string PayNo, string payStatus)
        {
            // Up to three attempts with no delay; returns the first non-null reply, or null after
            // three misses.
            PayListItemResult result = null;
            for (int i = 0; i < 3; i++)
            {
                result = getPayByNoTry(cfg, PayNo, payStatus);
                if (result != null)
                {
                    return result;
                }
            }
            return result;
        }
        /// <summary>
        /// result stays null when the call throws, so an exception counts as a miss; the third
        /// argument is always "2".
        /// </summary>
        private PayListItemResult getPayByNoTry(RaldalinConfig cfg, string PayNo, string payStatus)
        {
            PayListItemResult result = null;

            try
            {
                result = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).PayGetByPayNo(PayNo, payStatus, "2");
                return result;
            }
            catch
            {
                return result;
            }
        }

    }

}
