/*
 * Runs a full re-extraction of a shop's sales warehouse-out orders, one day at a time, walking
 * backwards from an end date. For each day it pages through the ERP extractor's orders, filters
 * and counts them, and uploads them in groups of ten across at most five parallel tasks. A
 * per-shop flag in SyncTag stops two runs for the same shop from overlapping. Progress is kept in
 * a FullRedoStatus that is rewritten after every day, so a later run can tell whether the previous
 * cycle finished. Manual redo runs take their date range from the redo parameters and report each
 * finished day to a redo status file.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncFullExtractOrder : BaseServiceWork
    {
        /// <summary>
        /// Format for every stored status timestamp and for the query bounds; the end of each day
        /// is built with a separate literal ending in 23:59:59.
        /// </summary>
        private const string dateFormatString = "yyyy-MM-dd HH:mm:ss";

        public SyncFullExtractOrder(object _data) : base(_data)
        {
        }

        public SyncFullExtractOrder(object _data, ErpExtractRedoParam redoparam) : base(_data, redoparam)
        {
        }

        protected override bool isUploadErrorLog
        {
            get
            {
                return true;
            }
        }

        /// <summary>   
        /// 定时器数据更新   
        /// </summary>   
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = obj as RaldalinConfig;

            // If a full extraction for this shop is already running, this tick does no work and
            // only clears the full redo queue.
            if (SyncTag.getSyncFullExtractOrderState(cfg.shopID))
            {
                ExtractRedoHelper.RemoveFullRedoQueue();
                return;
            }

            try
            {
                // The flag is set before the work starts and cleared again in finally, so a failed
                // run still frees the shop for the next tick.
                SyncTag.setSyncFullExtractOrderState(true, cfg.shopID);
                doWork(cfg);
                SyncTag.setSyncFullExtractOrderState(false, cfg.shopID);

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure never escapes the timer
                // callback.
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                // The queue entry is removed on both success and failure.
                ExtractRedoHelper.RemoveFullRedoQueue();
                SyncTag.setSyncFullExtractOrderState(false, cfg.shopID);
            }
        }


        /// <summary>   
        /// 定时器数据更新   
        /// </summary>   
        public override void TimeCallBackRedo(object obj)
        {
            RaldalinConfig cfg = obj as RaldalinConfig;

            if (SyncTag.getSyncFullExtractOrderState(cfg.shopID))
            {
                // A manual redo that arrives while a run is active is refused, and its request
                // file is deleted, so it is not picked up again.
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "全量重抽任务正在进行...，此次重抽不继续", false);
                ExtractRedoHelper.DeleteRedoFile(cfg.shopID);
                return;
            }

            try
            {
                SyncTag.setSyncFullExtractOrderState(true, cfg.shopID);
                CheckShareTimeSpan(cfg.shopID);
                doWork(cfg, true);
                SyncTag.setSyncFullExtractOrderState(false, cfg.shopID);

            }
            catch (Exception ex)
            {
                // Manual redo failures go to the redo status file that the user sees, not to the
                // error log.
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "重抽出现异常，请稍后重试...，error ：\r\n" + ex.Message, false);
            }
            finally
            {
               // The redo request file is removed after every attempt, whether it succeeded or
               // failed.
               ExtractRedoHelper.DeleteRedoFile(cfg.shopID);
                SyncTag.setSyncFullExtractOrderState(false, cfg.shopID);
            }
        }



        #region 抽取顾家单据

        /// <summary>
        /// Loads the shop's ERP share settings once and hands them to the day loop, which uses the
        /// same settings for every day and page.
        /// </summary>
        void doWork(RaldalinConfig cfg,bool isRedoByHandle=false)
        {
            // 根据配置获取数据
            ExtractDataDal dal = new ExtractDataDal();
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            ErpShareProductRulesNew erpSetting = dal.GetErpShareConfigSetting(db, cfg);
            doWorkByCircle(cfg, erpSetting, isRedoByHandle);
        }

        /// <summary>
        /// Chooses the date window, then extracts one day per iteration. The status file is
        /// rewritten before the loop, after each day, at the end and on failure, and a history
        /// entry is written in finally.
        /// </summary>
        private void doWorkByCircle(RaldalinConfig cfg,ErpShareProductRulesNew erpSetting,bool isRedoByHandle=false)
        {
            FullRedoStatus fullRedoStatus = null;
            int daysCount;
            int startIdx;
            DateTime standardDate;

            try
            {
                // The manual range is used only when both bill dates are present; otherwise even a
                // manual call falls back to the stored status and the configured day count.
                if ((isRedoByHandle)&&(!string.IsNullOrEmpty(_RedoParam.limitParam.billDateStartTime)&&(!string.IsNullOrEmpty(_RedoParam.limitParam.billDateEndTime)))){

                    fullRedoStatus = GetRedoStatusByRedoHandle();
                    GetRedoParamForHandle(cfg, fullRedoStatus, out daysCount, out startIdx, out standardDate);
                    // exStartTime must be set here, because finally parses it to compute costTime.
                    fullRedoStatus.exStartTime = DateTime.Now.ToString(dateFormatString);
                }
                else{

                    fullRedoStatus = ExtractRedoHelper.GetFullRedoStatus(cfg.shopID);
                    GetRedoParam(cfg, fullRedoStatus, out daysCount, out startIdx, out standardDate);
                }

                
                

                // 前次转圈已经跑完，将startIdx置为0，下次需跑新的
                if (fullRedoStatus.isFinished)
                {
                    // Starts a new window that ends today. For example, a daysCount of 65 gives a
                    // startDate 64 days before today, and the loop covers today back to that day.
                    // A manual status has isFinished set to false, so its dates are kept.
                    fullRedoStatus.endDate = DateTime.Now.Date.ToString(dateFormatString);
                    fullRedoStatus.exStartTime = DateTime.Now.ToString(dateFormatString);
                    fullRedoStatus.startDate = DateTime.Now.Date.AddDays((daysCount - 1) * -1).ToString(dateFormatString);
                    standardDate = fullRedoStatus.endDate.ToDateTimeIfNull(DateTime.Now);
                    startIdx = 0;
                }

                // Clearing both flags before the first day lets the written file show a cycle in
                // progress.
                fullRedoStatus.isFinished = fullRedoStatus.isExecEnd = false;
                fullRedoStatus.errorMsg = "";
                ExtractRedoHelper.WriteFullRedoFile(cfg.shopID, fullRedoStatus);
                // i counts days back from standardDate, so i = 0 is standardDate itself and i =
                // daysCount - 1 is the oldest day.
                for (int i = startIdx; i < daysCount; i++)
                {
                    DateTime _startTime = standardDate.AddDays(i * -1);
                    // Upper bound is the last second of the same calendar day, so each batch
                    // covers exactly one day.
                    var _endTime = (standardDate.AddDays(i * -1)).ToString("yyyy-MM-dd 23:59:59");
                    fullRedoStatus.curDate = _startTime.ToString(dateFormatString);
                    var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                    fullRedoStatus.exTime = DateTime.Now.ToString(dateFormatString);
                    RaldalinExtractOrderJobbatch batchmodel = new RaldalinExtractOrderJobbatch
                    {
                        ShopId = cfg.shopID,
                        BeginTime = _startTime,
                        EndTime = DateTime.Parse(_endTime)
                    };

                    // Any exception here ends the whole loop, and the remaining days are not
                    // attempted.
                    GetAndPushErpOrder(db, cfg, batchmodel, erpSetting, isRedoByHandle);
                    if (isRedoByHandle)
                    {
                        ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, string.Format("上载[{0:yyyy-MM-dd}]完成", _startTime), false);
                    }
                    // Writing after every day keeps curDate at the last day processed.
                    ExtractRedoHelper.WriteFullRedoFile(cfg.shopID, fullRedoStatus);
                }

                // Reached only when every day succeeded, so only then will the next automatic run
                // start a fresh window.
                fullRedoStatus.isFinished = fullRedoStatus.isExecEnd = true;
                if (isRedoByHandle)
                {
                    ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "单据上载任务完成", false);
                }
                ExtractRedoHelper.WriteFullRedoFile(cfg.shopID, fullRedoStatus);
            }
            catch (Exception ex1)
            {
                // On failure isFinished stays false, the message and the ended state are saved,
                // and the exception is rethrown to the calling callback.
                fullRedoStatus.errorMsg = ex1.Message;
                fullRedoStatus.isExecEnd = true;
                ExtractRedoHelper.WriteFullRedoFile(cfg.shopID, fullRedoStatus);
                throw ex1;
            }
            finally
            {
                if (isRedoByHandle)
                {
                    // The manual redo entry is removed whether or not the run succeeded.
                    ExtractRedoHelper.removeHandleOrderRedo(cfg.shopID);
                }
                fullRedoStatus.exTime = DateTime.Now.ToString(dateFormatString);
                fullRedoStatus.isExecEnd = true;
                // Elapsed seconds since exStartTime, with two decimals, for the history record.
                fullRedoStatus.costTime = (DateTime.Now - DateTime.Parse(fullRedoStatus.exStartTime)).TotalSeconds.ToString("F2");
                ExtractRedoHelper.WriteFullRedoHistory(cfg.shopID.ToString(),fullRedoStatus);
            }

        }

        /// <summary>
        /// 根据界面传的参数返回执行重抽参数
        /// </summary>
        /// <returns></returns>
        private FullRedoStatus GetRedoStatusByRedoHandle()
        {
            // Builds a status from the requested dates, cut to whole days. curDate and endDate
            // both start at the end date, and isFinished is false, so doWorkByCircle keeps this
            // range.
            return new FullRedoStatus()
            {
                isFinished = false,
                startDate = DateTime.Parse(_RedoParam.limitParam.billDateStartTime).ToString("yyyy-MM-dd"),
                curDate = DateTime.Parse(_RedoParam.limitParam.billDateEndTime).ToString("yyyy-MM-dd"),
                endDate = DateTime.Parse(_RedoParam.limitParam.billDateEndTime).ToString("yyyy-MM-dd"),
            };
        }

        /// <summary>
        /// 根据手动界面传入的参数获取重推参数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="fullRedoStatus"></param>
        /// <param name="daysCount"></param>
        /// <param name="startIdx"></param>
        /// <param name="standardDate"></param>
        private static void GetRedoParamForHandle(RaldalinConfig cfg, FullRedoStatus fullRedoStatus, out int daysCount, out int startIdx, out DateTime standardDate)
        {
            DateTime _BeginDate = fullRedoStatus.startDate.ToDateTimeNullable(DateTime.Now.Date).Value;
            // Clamps the start so that no day before the shop's configured extraction start is
            // requested.
            if (_BeginDate < cfg.ExtractOrderStartTime)
            {
                _BeginDate = cfg.ExtractOrderStartTime;
            }
            // The day count is end minus start in whole days, plus one. For example, an end nine days
            // after the start gives 10, which covers the end day and the nine days before it.
            daysCount = (fullRedoStatus.endDate.ToDateTimeNullable(DateTime.Now.Date).Value - _BeginDate).TotalDays.ToInt32IfNull(0) + 1;
            // Manual runs always begin at the end date and work back to the start date.
            startIdx = 0;
            standardDate = fullRedoStatus.endDate.ToDateTimeNullable(DateTime.Now.Date).Value;

        }

        /// <summary>
        /// 根据配置信息获取重推参数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="fullRedoStatus"></param>
        /// <param name="daysCount"></param>
        /// <param name="startIdx"></param>
        /// <param name="standardDate"></param>
        private static void GetRedoParam(RaldalinConfig cfg, FullRedoStatus fullRedoStatus, out int daysCount, out int startIdx, out DateTime standardDate)
        {

            // The automatic day count comes from configuration. startIdx is always 0, so an
            // unfinished cycle runs again from standardDate instead of from where it stopped.
            daysCount = getNewDayCount(cfg);
            startIdx = 0;
            standardDate = fullRedoStatus.endDate.ToDateTimeNullable(DateTime.Now.Date).Value;
            // A stored end date in the past is moved up to today and saved back into the status.
            // For example, an endDate of yesterday makes today the first day extracted.
            if (standardDate.Date < DateTime.Now.Date)
            {
                standardDate = DateTime.Now.Date;
                fullRedoStatus.endDate = standardDate.ToString(dateFormatString);
            }

        }

        private static int getNewDayCount(RaldalinConfig cfg)
        {
            // Per-shop setting fullRedoDayCount, with 65 as the fallback value.
            int _daysCount = WebConfigHelper.GetShopAppSettings(cfg.shopID.ToString(), "fullRedoDayCount").ToInt32IfNull(65);
            //当前时间 - 重推天数 < 起始时间，重置重推天数
            if (DateTime.Now.AddDays(-_daysCount) < cfg.ExtractOrderStartTime)
            {
                // Shrinks the count to the whole days between the configured start and today. For
                // example, a start 10 days ago with a setting of 65 gives 10, so the days covered
                // run from today back to nine days ago.
                _daysCount = (DateTime.Now.Date - cfg.ExtractOrderStartTime).TotalDays.ToInt32IfNull(0);
            }

            return _daysCount;
        }

        /// <summary>
        /// 获取销售出库单并提交
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="batchModel"></param>
        /// <param name="shareConfigSetting"></param>
        public void GetAndPushErpOrder(IDataBase db, RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel, ErpShareProductRulesNew shareConfigSetting,bool isRedoByHandle=false)
        {
            IExtractOrder iExtractOrder = SyncFactory.GetExtractOrder(cfg.shopID + "");
            // Pages of 200. isAutoFullRedo is true only for timer runs, and the BeginTime and
            // EndTime bounds limit the query to the batch's single day.
            ExtractQueryPageParam queryModel = new ExtractQueryPageParam
            {
                shopId = cfg.shopID,
                pageIndex = 1,
                pageSize = 200,
                cfg = cfg,
                DistributorCode = shareConfigSetting.DistributorCode,
                isRedo = true,
                isGetFull = true,
                isAutoFullRedo= isRedoByHandle?false:true,
                dicWhere = new Dictionary<string, string>
                {
                    { "BeginTime", batchModel.BeginTime.ToString(dateFormatString) },
                    { "EndTime", batchModel.EndTime.ToString(dateFormatString) }
                }
            };

            PageResult<List<RaldalinExtractOrder>> pageResult;
            do
            {
                pageResult = iExtractOrder.GetSalesWarehousingReceiptList(db, queryModel);

                // An empty page is skipped but the index still advances. The continue jumps to the
                // loop condition, so a null result ends paging.
                if ((pageResult == null) || (pageResult.data == null) || (pageResult.data.Count <= 0))
                {
                    queryModel.pageIndex++;
                    continue;
                }

                BeginOperatorData(cfg, batchModel, shareConfigSetting, pageResult);
                queryModel.pageIndex++;

                // Paging stops once pageIndex passes pageCount. For example, with pageCount 3,
                // pages 1 to 3 are read and index 4 ends the loop.
                Thread.Sleep(10);

            } while (pageResult != null && queryModel.pageIndex <= pageResult.pageCount);

        }

        private void BeginOperatorData(RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel, ErpShareProductRulesNew shareConfigSetting, PageResult<List<RaldalinExtractOrder>> pageResult)
        {
            // Each page is filtered with the shared ERP settings, its totals are counted, and then
            // it is posted in groups of ten.
            List<RaldalinExtractOrder> list = pageResult.data;
            ExtractDataDal dal = new ExtractDataDal();

            List<RaldalinExtractProductShareWarning> listProductShareWarning;
            List<RaldalinExtractOrderShareLog> listShareOrderLog;
            List<RaldalinExtractOrderItemShareLog> listShareOrderItemLog;
            SyncGetExtractOrder.FilterExractOrder(cfg, dal, shareConfigSetting, list,
                out listShareOrderLog, out listShareOrderItemLog, out listProductShareWarning);

            SyncGetExtractOrder.SyncTotalCount(list, listShareOrderLog, listShareOrderItemLog, listProductShareWarning);

            BeginToPost(cfg, batchModel, 10, list);
        }

        /// <summary>
        /// 提交顶象
        /// </summary>
		internal void BeginToPost(RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel, int groupPageSize, List<RaldalinExtractOrder> list)
        {
            if (list == null)
            {
                return;
            }
            var currentCounter = 1;


            if (batchModel != null)
                batchModel.DataCount = list.Count;
            List<Task> tasks = new List<Task>();
            int maxTask = 5;  //最多同时5个线程
            bool isGetData = true;
            do
            {
                // Slices the list into groups. For example, 25 orders with a group size of 10 give
                // groups of 10, 10 and 5, and the fourth slice is empty, which ends the loop.
                var pagelist = list.Skip((currentCounter - 1) * groupPageSize).Take(groupPageSize).ToList();
                if (pagelist == null || pagelist.Any() == false)
                {
                    isGetData = false;
                    break;
                }
                // Each group gets its own database handle, so the parallel tasks do not share one.
                var currdb = DataBaseHelper.GetDB(cfg.shopID.ToString());
                // The group is copied into an immutable list before it is handed to another
                // thread.
                var param = getSafeThreadParam(pagelist, currdb);
                Task task = ThreadHelper.StartNew(state =>
                {
                    var safeState = state as ThreadSafeUploadBillParam;
                    uploadBill(cfg, batchModel, safeState.dataBase, safeState.Data);
                }, param);

                tasks.Add(task);

                // Waits for the whole batch of five before starting more, so at most five uploads
                // run at once.
                if (tasks.Count >= maxTask)  //同时最多5线程
                {
                    Task.WaitAll(tasks.ToArray());
                    tasks = new List<Task>();
                    Thread.Sleep(10);
                }

                currentCounter++;
            } while (isGetData);

            // Waits for the last, partial batch, so the method returns only after every group has
            // been uploaded.
            if (tasks.Count > 0)  //未上传的剩余线程
            {
                Task.WaitAll(tasks.ToArray());
            }
            return;
        }

        public static ThreadSafeUploadBillParam getSafeThreadParam(List<RaldalinExtractOrder> pageList, IDataBase currdb)
        {
            // ImmutableList.CreateRange copies the elements, so later changes to pageList do not
            // affect the task's data.
            var data = ImmutableList.CreateRange<RaldalinExtractOrder>(pageList);
            return new ThreadSafeUploadBillParam
            {
                dataBase = currdb,
                Data = data
            };
        }

        /// <summary>
        /// Carries the database handle and the immutable order list into a task as its single state
        /// object.
        /// </summary>
        public class ThreadSafeUploadBillParam
        {
            public IDataBase dataBase { get; set; }
            public ImmutableList<RaldalinExtractOrder> Data { get; set; }
        }

        public void uploadBill(RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel, IDataBase db,
            ImmutableList<RaldalinExtractOrder> pageList)
        {

            foreach (var order in pageList)
            {
                // Orders with no OriginalInfo are skipped and never posted.
                if (string.IsNullOrEmpty(order.OriginalInfo))
                {
                    continue;
                }
                AddEcShopOrder(cfg, order);
            }
           
        }

        #region Request

        /// <summary>
        /// 发送OrderDown同时记录错误日志
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        private static void AddEcShopOrder(RaldalinConfig cfg, RaldalinExtractOrder order)
        {
            // The request is wrapped in the base retry helper with an argument of 2; a null
            // response is turned into an exception so that the helper sees a failure.
            BaseServiceWork.ReRequestMethodCoreAPI(() =>
            {
                // A new API client is built for each order from the shop's secret, token and id.
                var task = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                // The shop's extractor builds the request parameters for this order.
                var dicReturnValue = SyncFactory.GetExtractOrder(cfg.shopID + "").GetAddOrderParam(cfg, order);
                var resultReponse = task.AddExtractOrder(dicReturnValue);

                if (resultReponse == null)
                {
                    throw new Exception("http 请求异常");
                }
                return resultReponse;
            }, 2);
        }
        #endregion

        #endregion    

        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog logger = LogHelper.GetLogger();
            // The caption names this job and the shop id, so entries from different shops can be
            // told apart.
            logger.Caption = "Winform服务之SyncFullExtractOrder出错 shop:" + cfg.shopID.ToString();
            logger.Content.AppendNewLine(msg);
            // The stack trace is written only when an exception is passed in.
            if (ex != null)
                logger.WriteTraceLog(ex);

            logger.WriteLog(LogType.Error);
        }
    }
}
