/*
 * Pulls purchase return bills for one shop from the RaldalinServiceAPI and imports them through
 * the shop's ERP version. On a timer tick, TimeCallBack sets a per-shop running flag in SyncTag
 * and builds a time window with getBatch. It fetches every page with getBuyReturns, writes a batch
 * row with addBatch, records the bills as origins and hands them to insertIntoDb. syncByNo runs
 * the same fetch, origin and import steps for a single return number, with no window and batch id
 * 0. During the import each bill's outcome reaches importPayHander, which pushes a success or
 * failure message, and the batch row then gets the success, fail and exist counts.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 采购退货单
    /// </summary>
    public class SyncAddBuyReturn : BaseServiceWork
    {
        public SyncAddBuyReturn(object _data) : base(_data)
        {
        }
        public override void TimeCallBack(object obj)
        {
            var config = (RaldalinConfig)obj;
            // A set flag means a run for this shop is still active, so this tick is skipped; from
            // here on, the finally block clears the flag on every exit.
            if (SyncTag.getSyncBuyReturnState(config.shopID))
            {
                return;
            }
            try
            {
                // 启动 kkkc 任务
                SyncTag.setSyncBuyReturnState(true, config.shopID);
                // Sync runs only when the shop's ExtInfo holds an entry keyed by the SyncBuyReturn
                // name with a non-empty value; otherwise nothing is fetched.
                var ext = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SyncBuyReturn.ToString() && !string.IsNullOrEmpty(x.KeyValue));
                if (ext != null)
                {
                    var batchModel = getBatch(config);
                    var billModel = getBuyReturns(batchModel, config, ""); //获取需要同步的采购退货单
                    var cnt = billModel != null ? billModel.buyReturns.Count : 0;
                    batchModel.DataCount = cnt; // update count
                    // The batch row is written before the null check, so a failed timed fetch is
                    // still recorded, with a count of 0; an ID below 1 means the row was not
                    // created, and the import is skipped.
                    batchModel = addBatch(config, batchModel);
                    if (null == billModel || batchModel.ID < 1)
                    {
                        return;
                    }
                    // Origins are stored before the import, so the fetched bills are already
                    // recorded if the import then throws.
                    MarkRaldalinOriginalOrder(billModel.buyReturns, config);
                    insertIntoDb(billModel.buyReturns, config, batchModel.ID);
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog(config, "同步采购退货单", ex.Message, ex);
                return;
            }
            finally
            {
                SyncTag.setSyncBuyReturnState(false, config.shopID);
            }
        }
        /// <summary>
        /// Stores the given bills through the origin DAL in this shop's database; getBatch later
        /// takes the start of the next window from the same DAL's last update time.
        /// </summary>
        public void MarkRaldalinOriginalOrder(List<BuyReturnIndexResult> orders, RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID + "");
            var orderDal = new RaldalinOtherBillOriginDal();
            orderDal.AddBuyReturnOrigin(db, cfg.shopID, orders);
        }
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cfg"></param>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            // Clearing the running flag here lets the next tick start again even when this is
            // called partway through a run.
            SyncTag.setSyncBuyReturnState(false, cfg.shopID);
            ILog log = global::RALDALIN.Client.Infrastructure.LogHelper.GetLogger();
            log.Caption = "Winform服务之SyncAddBuyReturn出错 shop:" + cfg.shopID.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Error);
        }

        //获取上次同步时间作为此次的开始时间
        private RaldalinOtherBillJobbatch getBatch(RaldalinConfig cfg)
        {
            DateTime nowTime = DateTime.Now;
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID + "");
            var batchTime = new RaldalinOtherBillOriginDal().GetLastUpdateTime(db, cfg.shopID, EOtherBill.BuyReturn);
            // The window starts one second after the last origin update time, so that exact second
            // is left out; a last time of 10:00:00 gives a start of 10:00:01 and an end of now.
            batchTime = batchTime.AddSeconds(1);
            RaldalinOtherBillJobbatchDal bdal = new RaldalinOtherBillJobbatchDal();
            // The last job row serves only as a carrier: its BeginTime and EndTime are overwritten
            // here, and addBatch later replaces its ID.
            var model = bdal.GetLastJob(db, cfg.shopID, EOtherBill.BuyReturn);
            if (null == model)
            {
                model = new RaldalinOtherBillJobbatch();
            }
            model.BeginTime = batchTime;
            model.EndTime = nowTime;
            return model;
        }
        private RaldalinOtherBillJobbatch addBatch(RaldalinConfig cfg, RaldalinOtherBillJobbatch model)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID + "");
            var bdal = new RaldalinOtherBillJobbatchDal();
            // The id that Add returns becomes model.ID; TimeCallBack treats a value below 1 as a
            // failed insert.
            var batchId = bdal.Add(db, cfg.shopID, EOtherBill.BuyReturn, model.BeginTime, model.EndTime, model.DataCount);
            model.ID = batchId;
            return model;
        }

        /// <summary>
        /// 按指定单号处理采购退货单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="payNo"></param>
        /// <returns></returns>
        public ImportOrderResult syncByNo(RaldalinConfig cfg, string payNo)
        {
            // With a number and no batch, getBuyReturns filters by returnId and cannot return
            // null, because its null return needs a batch model, so buyReturns can be used
            // directly.
            var billModel = getBuyReturns(null, cfg, payNo); //获取需要同步的采购退货单
            MarkRaldalinOriginalOrder(billModel.buyReturns, cfg);
            // Batch id 0 ties the import to no window row; the count update in insertIntoDb still
            // runs with that id.
            return insertIntoDb(billModel.buyReturns, cfg, 0);
        }
        private BuyReturnResult getBuyReturns(RaldalinOtherBillJobbatch batchModel, RaldalinConfig cfg, string orderNo)
        {
            BuyReturnResult result = new BuyReturnResult();
            result.buyReturns = new List<BuyReturnIndexResult>();
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // The filter is chosen in this order: a return number wins, then a batch window with
            // timeType 0, and otherwise timeType 2 with no dates.
            if (!string.IsNullOrEmpty(orderNo))
            {
                dict["returnId"] = orderNo;
            }
            else if (null != batchModel)
            {
                dict["startTime"] = batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
                dict["endTime"] = batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
                dict["timeType"] = "0";
            }
            else
            {
                dict["timeType"] = "2";//自动补单
            }

            dict["page"] = "1";
            string pageSize = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "pageSize");
            // The page size comes from the shop's pageSize setting and falls back to 10 when that
            // setting is empty.
            pageSize = string.IsNullOrEmpty(pageSize) ? "10" : pageSize;
            dict["pageSize"] = pageSize;
            var pageNow = 1;//当前页数
            var pageCount = 0;//总页数
            // The first page is always requested; later pages follow only while the page count
            // reported by the last reply is at least the next page number. A failed reply in a
            // timed fetch returns null, so no page of the window is lost.
            do
            {
                dict["page"] = pageNow.ToString();
                // Each page uses a fresh API client built from the shop's secret and access token.
                var models =new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetBuyReturnList(dict);
                if ((models == null || models.code != 0) && batchModel != null)
                {
                    return null;
                }
                // For a number lookup or timeType 2, a failed page is skipped: nothing is added
                // and pageCount keeps its last value, so a failed page 1 ends the loop with an
                // empty list.
                if (models != null && models.code == 0 && models.result != null && models.result.buyReturns != null)
                {
                    result.buyReturns.AddRange(models.result.buyReturns);
                }
                if (models != null && models.result != null)
                {
                    // total and pageCount come from the latest reply; with pageCount 3 the loop
                    // fetches pages 1, 2 and 3, then stops when pageNow reaches 4.
                    result.total = models.result.total;
                    pageCount = models.result.pageCount;
                }
                pageNow++;
            } while (pageCount >= pageNow); //同步下所有页的数据
            return result;
        }

        /// <summary>
        /// 是否DUBUG
        /// </summary>
        private bool isDebug
        {
            // True only when the site setting isdebug equals true, in any letter case.
            get { return (WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true"); }
        }

        /// <summary>
        /// 插入数据。
        /// </summary>
        public ImportOrderResult insertIntoDb(List<BuyReturnIndexResult> bills, RaldalinConfig cfg, int JobbatchId)
        {
            // Imports that share locker run one at a time, whether the timer or syncByNo started
            // them.
            lock (locker)
            {
                // A null import API for the shop's version means buy returns cannot be imported;
                // the version name is logged and null is returned, leaving the batch counts unset.
                var api = SyncFactory.GetBuyReturn(cfg.shopID.ToString());
                if (api == null)
                {
                    writelog(WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "VersionName") + "版本不支持导入采购退货单", cfg);
                    return null;
                }
                // The handler is attached before ImportBuyReturn runs, so each bill's outcome
                // triggers a success or failure push.
                api.importBuyReturnEvent += importPayHander;
                var result = api.ImportBuyReturn(cfg, JobbatchId, bills);
                if (result != null)
                {
                    IDataBase db = DataBaseHelper.GetDB(cfg.shopID + "");
                    var payBatchDal = new RaldalinOtherBillJobbatchDal();
                    // Counts are written back to the batch row only when the import returned a
                    // result.
                    payBatchDal.UpdateDownData(db, JobbatchId, result.successCount, result.failCount, result.existCount, cfg.shopID);
                }
                return result;
            }
        }
        /// <summary>
        ///  单据导入后回调方法，进行回写处理
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <param name="isSuccess"></param>
        private void importPayHander(RaldalinConfig cfg, BuyReturnIndexResult index,bool isSuccess)
        {
            try
            {
                if (isSuccess)
                {
                    // Pushes are keyed by the bill's returnID.
                    MsgPushHelper.instance(cfg).SendBuyReturnAdd(index.returnID);
                }
                else
                {
                    //写订单导入失败
                    MsgPushHelper.instance(cfg).SendBuyReturnAddFail(index.returnID);
                }
            }
            catch (Exception ex)
            {
                // A push error is caught and logged here, so it does not reach the import; it also
                // clears the shop's running flag.
                SyncTag.setSyncBuyReturnState(false, cfg.shopID);
                ILog log = global::RALDALIN.Client.Infrastructure.LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncABill--回写出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
        }
    }

}
