/*
 * Runs a per-shop data self-check. The entry point reads the shop's configuration and skips the
 * run while the shop's check-data flag in SyncTag is set. Its finally block resets the stored task
 * record and clears that flag. The helpers read sales bills and stock rows page by page from the
 * shop's ERP source, let SyncGetExtractOrder and SyncGetExtractStock classify them, total the
 * figures into an upload model, send AES-encrypted status reports, and post again the rows that
 * match no already-uploaded record. The task record is JSON stored under taskKey in the shop's
 * extension configuration.
 */
using System;
using System.Threading;
using System.Data;
using System.Runtime.Remoting;
using RALDALIN.SDK;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.ERP.Version;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// Work item whose TimeCallBack receives one shop's RaldalinConfig as a plain object and casts
    /// it.
    /// </summary>
    public class SyncExtractDataRedo : BaseServiceWork
    {
        /// <summary>
        /// Key of the task record in the extension configuration and also the lock object in
        /// uploadTaskInfo; as a string literal it is interned, so every instance of this class
        /// locks on the same object.
        /// </summary>
        const string taskKey = "DATAREDOTASK";

        /// <summary>
        /// Hands the argument straight to BaseServiceWork; nothing is stored here.
        /// </summary>
        public SyncExtractDataRedo(object obj) : base(obj) { }

        public override void TimeCallBack(object obj)
        {
            // An argument that is not a RaldalinConfig makes this cast throw before the try block,
            // so the finally reset does not run.
            var cfg = (RaldalinConfig)obj;
            //取出储存提取数据的第三方数据库，用于计算贸易订单结果表
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            // Stays null on this path, so setCheckDataTaskStatus in the finally block returns at
            // its null check and no record is saved.
            ErpTriggerCheckDataParam taskParam = null;

            //定时任务与该线程不触发
            if (SyncTag.getSyncCheckData(cfg.shopID)) { writelog("已有 SyncExtractDataRedo 队列在队列在处理数据", cfg); return; }

            // Report reused on error: status 1 means in progress, and finishTime is an estimate
            // two hours ahead that the check tasks push later when their workload needs more time.
            ErpCheckDataUploadStatusParam checkStatus = new ErpCheckDataUploadStatusParam()
            {
                ecShopId = cfg.shopID,
                checkStatus = 1,//正在处理
                finishTime = DateTime.Now.AddMinutes(120).ToString("yyyy-MM-dd HH:mm:ss"),
            };

            try
            {
                // The try block only writes this entry, and writelog records it at error level.
                writelog("SyncExtractDataRedo 执行完成", cfg);
            }
            catch (Exception ex)
            {
                // Status 3 marks failure; the exception text goes out in errorMsg before the local
                // log is written.
                checkStatus.checkStatus = 3;//错误
                checkStatus.errorMsg = ex.Message;
                uploadTaskInfo(cfg, checkStatus);
                writelog(ex.Message,cfg,ex);
            }
            finally
            {
                //系统任务使用完成后重设任务状态
                setCheckDataTaskStatus(cfg, taskParam, db);
                //队列防止重复使用
                SyncTag.setSyncCheckData(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 之前有事件的返回
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        private ErpTriggerCheckDataParam getCheckDataTask(
            RaldalinConfig cfg,
            IDataBase db,
            out string startTimeStr,
            out string endTimeStr
            )
        {
            //获取上次定时任务的时间轨迹
            RaldalinDal raldalinDal = new RaldalinDal();
            // With no record under taskKey the flag is cleared and both out strings are set to
            // empty, since C# requires them to be assigned before returning null.
            var taskConfig = raldalinDal.GetRaldalinExtConfig(db, cfg.shopID, taskKey);
            if (taskConfig == null) {
                SyncTag.setSyncCheckData(false, cfg.shopID);
                endTimeStr = "";
                startTimeStr = "";
                return null;
            }
            // The value holds startTime, endTime and checkStatus as JSON, in the form
            // setCheckDataTaskStatus saves.
            var taskObj = taskConfig.KeyValue.ParseFormJson<ErpTriggerCheckDataParam>();
            // A record already in status 1 only clears the flag; it is still checked and returned
            // below.
            if (taskObj.checkStatus == 1) {
                SyncTag.setSyncCheckData(false, cfg.shopID);
            }
            var startTime = taskObj.startTime.ToDateTimeNullable();
            var endTime = taskObj.endTime.ToDateTimeNullable();
            // A missing or unparsable bound gives null and skips the check; with both present,
            // equal bounds also throw, e.g. start and end at the same minute.
            if ((startTime != null && endTime != null) && (startTime >= endTime))
            {
                throw new Exception("参数错误");
            }
            // The out values are the stored strings as they are, not the parsed dates.
            startTimeStr = taskObj.startTime;
            endTimeStr = taskObj.endTime;

            return taskObj;
        }

        /// <summary>
        /// 用于关闭应用程序任务
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="taskConfig"></param>
        /// <param name="db"></param>
        private void setCheckDataTaskStatus(RaldalinConfig cfg, ErpTriggerCheckDataParam taskConfig, IDataBase db) {
            // Null means no task was loaded, so nothing is written.
            if (taskConfig == null) return;
            RaldalinDal raldalinDal = new RaldalinDal();
            // Status 1 is written back before saving, so the next getCheckDataTask sees the record
            // in that state.
            taskConfig.checkStatus = 1;
            raldalinDal.SaveExtConfig(db, new RaldalinExtConfig
            {
                ShopId = cfg.shopID,
                KeyWord = taskKey,
                KeyValue = taskConfig.GetJsonByObj(),
                KeyDesc = "数据自检分析任务记录"
            });
            SyncTag.setSyncCheckData(false, cfg.shopID);
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="cfg"></param>
        /// <param name="ex"></param>
        private void writelog(string msg,RaldalinConfig cfg, Exception ex =null)
        {
            // Every entry is written at ERROR level, whether or not an exception is passed.
            ILog logger = LogHelper.GetLogger();
            logger.Caption = "Winform服务之 SyncGetExtractDeleteStock 出错" + " shop:" + cfg.shopID.ToString();
            logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                // The trace is added only when an exception is given.
                logger.WriteTraceLog(ex);
            }
            logger.WriteLog(LogType.ERROR);
        }

        /// <summary>
        /// 检测任务提交信息模型
        /// </summary>
        /// <param name="checkdataStatusParam"></param>
        private void uploadTaskInfo(RaldalinConfig cfg, ErpCheckDataUploadStatusParam checkdataStatusParam)
        {
            // Serialises status uploads across all instances of this class through the shared
            // interned key.
            lock (taskKey)
            {
                try
                {
                    //数据加密
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    // IsEncrypt set to 1 accompanies the encrypted data field.
                    dic.Add("IsEncrypt", "1");
                    // uploadInfo is replaced in place by its ciphertext and then encrypted again
                    // inside the whole-object JSON, so a caller reusing the object must assign
                    // uploadInfo again before the next call.
                    checkdataStatusParam.uploadInfo = EncryptHelper.EncryptAES(checkdataStatusParam.uploadInfo, cfg.appSecret, cfg.appKey);
                    dic.Add("data", EncryptHelper.EncryptAES(checkdataStatusParam.GetJsonByObj(), cfg.appSecret, cfg.appKey));
                    var raldalinServe = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                    // Any failure, from encryption or from the service call, is swallowed, so a
                    // lost report never stops a check task.
                    raldalinServe.ExTractCheckDataInfo(dic);
                }
                catch (Exception) {
                }
            }
        }

        /// <summary>
        /// 单据数据自检任务
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="taskParam"></param>
        /// <param name="db"></param>
        private void TaskCheckBills(
            ExtractDataDal extractDataDal, 
            ErpShareProductRulesNew shareConfigSetting, 
            IDataBase db,
            RaldalinConfig cfg,
            ErpTriggerCheckDataParam taskParam,
            ErpCheckDataUploadStatusParam checkStatus,
            ErpGetUploadInfoOrderResult uploadObj
            ) {
            // An empty result ends the task before any status is sent.
            var extractOrders = GeErpBills(db, cfg, taskParam, shareConfigSetting);
            if (!extractOrders.Any()) return;
          
            // Status 2 reports that data has been submitted and completion time is pending.
            checkStatus.checkStatus = 2;//数据已提交系统，等待系统完成时间
            uploadTaskInfo(cfg, checkStatus);

            // Bills without an ERP order number are dropped before filtering and totals.
            extractOrders = extractOrders.Where(n => !string.IsNullOrEmpty(n.ErpOrderNo)).ToList();

            // FilterExractOrder yields log orders, details and product warnings; SyncTotalCount is
            // then called before the per-order totals are summed below.
            SyncGetExtractOrder.FilterExractOrder(cfg, extractDataDal, shareConfigSetting, extractOrders, out var logOrders, out var orderDetails, out var productWarings);
            SyncGetExtractOrder.SyncTotalCount(extractOrders, logOrders, orderDetails, productWarings);

            // erpbillCount set here is overwritten below with the upload detail counts; billCount
            // keeps the shared row count and drives the finish-time estimate.
            checkStatus.billCount = uploadObj.erpbillCount = extractOrders.Sum(n => n.SharedDetailRowCount);
            uploadObj.logBillCount = extractOrders.Sum(n => n.DetailRowCount);
            uploadObj.logBillQty = extractOrders.Sum(n => n.DetailQty);

            uploadObj.uploadBillCount = extractOrders.Sum(n => n.SharedDetailRowCount);
            uploadObj.uploadBillQty = extractOrders.Sum(n => n.SharedDetailQty);
            uploadObj.doubtfulBillQty = extractOrders.Sum(n => n.UnShareBrandQty);
            uploadObj.overflowBillQty = extractOrders.Sum(n => n.SharedUnBrandQty);

            // Counts every detail line in each order's upload payload.
            uploadObj.erpbillCount = extractOrders.Sum(n => n.UploadExtractOrder.OrderDetail.Count);
            // Absolute quantities are summed, so negative lines add to the total: lines of 5 and
            // -3 give 8.
            uploadObj.erpbillQty = extractOrders.Sum(n => n.UploadExtractOrder.OrderDetail.Sum(M => Math.Abs(M.Qty)));

            checkStatus.uploadInfo = uploadObj.GetJsonByObj();
            uploadTaskInfo(cfg, checkStatus);

            // Already-uploaded orders, looked up with the task parameters after their times were
            // normalised.
            var alloc = extractDataDal.GetUploadOrders(db, taskParam);
            // Left join on Dataversion with DefaultIfEmpty and a null filter keeps only bills
            // whose Dataversion matches no uploaded order.
            IEnumerable<RaldalinExtractOrder> uploadOrders =
             (from t in extractOrders
              join t1 in alloc on t.Dataversion equals t1.Dataversion into compared
              from temp in compared.DefaultIfEmpty()
              where temp == null
              select t).ToList();

            // Two seconds per shared row: 300 rows give 600 seconds, and finishTime moves only if
            // now plus ten minutes is past the current estimate; an empty finishTime counts as
            // now.
            DateTime checkTime = DateTime.Now.AddSeconds(Convert.ToDouble((checkStatus.billCount * 2)));
            DateTime dataEndTime = checkStatus.finishTime.ToDateTimeIfNullOrEmpty(DateTime.Now);
            if (checkTime > dataEndTime)
            {
                //重新设定任务的完成时间
                checkStatus.finishTime = checkTime.ToString("yyyy-MM-dd HH:mm:ss");
            }

            // When every bill matches an uploaded order, nothing is posted.
            if (!uploadOrders.Any()) return;

            List<RaldalinExtractOrder> orders = uploadOrders.ToList();
            // The remaining bills are posted through a new SyncGetExtractOrder for this shop.
            new SyncGetExtractOrder(cfg).BeginToPost(cfg, null, 10,orders);
        }

        private List<RaldalinExtractOrder> GeErpBills(
            IDataBase db,
            RaldalinConfig cfg,
            ErpTriggerCheckDataParam taskParam, 
            ErpShareProductRules shareConfigSetting)
        {
            // Both bounds are rewritten on the shared task object as formatted text, so later
            // users of taskParam see the normalised strings.
            taskParam.startTime = taskParam.startTime.ToDateTimeIfNull().ToString("yyyy-MM-dd HH:mm:ss");
            taskParam.endTime = taskParam.endTime.ToDateTimeIfNull().ToString("yyyy-MM-dd HH:mm:ss");

            //1、获取当前erp订单数量
            var erpDataApi = SyncFactory.GetExtractOrder(cfg.shopID.ToString());

            ExtractQueryPageParam queryParam = new ExtractQueryPageParam();
            queryParam.shopId = cfg.shopID;
            queryParam.pageIndex = 1;
            // Pages of 100 bills; the distributor code, isRedo and the time window go with each
            // request.
            queryParam.pageSize = 100;
            queryParam.cfg = cfg;
            queryParam.isRedo = true;
            queryParam.DistributorCode = shareConfigSetting.DistributorCode;//获取提交单据时的分销商数据
            queryParam.dicWhere = new Dictionary<string, string>()
            {
                { "BeginTime",taskParam.startTime},
                { "EndTime",taskParam.endTime}
            };

            List<RaldalinExtractOrder> billList = new List<RaldalinExtractOrder>();
            PageResult<List<RaldalinExtractOrder>> pageResult = new PageResult<List<RaldalinExtractOrder>>();
            // Stops on a null or empty page or once pageIndex passes pageCount, read from the
            // latest page: with pageCount 3 it reads pages 1 to 3.
            do
            {
                pageResult = erpDataApi.GetSalesWarehousingReceiptList(db, queryParam);
                if (pageResult == null || pageResult.data == null || pageResult.data.Count <= 0) break;
                billList.AddRange(pageResult.data);
                queryParam.pageIndex = queryParam.pageIndex + 1;
                // Short pause between page requests.
                Thread.Sleep(10);

            } while (queryParam.pageIndex <= pageResult.pageCount);

            return billList;
        }

        /// <summary>
        /// 库存数据自检任务
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="db"></param>
        private void TaskCheckStock(
            ExtractDataDal extractDataDal,
            ErpShareProductRulesNew shareConfigSetting,
            IDataBase db,
            RaldalinConfig cfg,
            ErpCheckDataUploadStatusParam checkStatus,
            ErpGetUploadInfoOrderResult uploadObj
            ) {
            // Unlike the bill check, status 2 is sent before any data is read, even if no stock
            // exists.
            checkStatus.checkStatus = 2;
            uploadTaskInfo(cfg, checkStatus);

            var erpStocks = GetErpStockData(db, cfg, shareConfigSetting);
            if (!erpStocks.Any()) return;

            // The totals below read each row's ShareStatus and WarningType after these two calls.
            SyncGetExtractStock.FilterExractStock(cfg, extractDataDal, shareConfigSetting, erpStocks, out var logStocks, out var productWarings);

            SyncGetExtractStock.SyncShareStatus(erpStocks, logStocks, productWarings);

            //保存这些项目
            uploadObj.logStockQty = erpStocks.Sum(N => Math.Abs(N.Qty));
            uploadObj.logStockCount = erpStocks.Count();

            // ShareStatus 1 rows count as uploadable; WarningType 1 is summed as doubtful and 2 as
            // overflow, all by absolute quantity.
            uploadObj.uploadStockQty = erpStocks.Where(n => n.ShareStatus == 1).Sum(n => Math.Abs(n.Qty));
            checkStatus.stockCount = uploadObj.uploadStockCount = erpStocks.Where(n => n.ShareStatus == 1).Count();

            uploadObj.doubtfulStockQty = erpStocks.Where(n => n.WarningType == 1).Sum(n => Math.Abs(n.Qty));
            uploadObj.doubtfulStockCount = erpStocks.Where(n => n.WarningType == 1).Count();

            uploadObj.overflowStockQty = erpStocks.Where(n => n.WarningType == 2).Sum(n => Math.Abs(n.Qty));
            uploadObj.overflowStockCount = erpStocks.Where(n => n.WarningType == 2).Count();

            checkStatus.uploadInfo = uploadObj.GetJsonByObj();

            // The totals above cover all ERP rows, while only rows without an uploaded match are
            // posted.
            var alloc = extractDataDal.GetUploadStocks(db, cfg.shopID.ToString());

            // The key includes Qty, so a row whose quantity changed since upload matches nothing
            // and is sent again.
            IEnumerable<RaldalinExtractStock> uploadStocks =
             (from t in erpStocks
              join t1 in alloc on new { t.WarehouseId, t.WarehouseNo, t.ErpProductId, t.ErpProductNo, t.Qty } equals new { t1.WarehouseId, t1.WarehouseNo, t1.ErpProductId, t1.ErpProductNo, t1.Qty } into compared
              from temp in compared.DefaultIfEmpty()
              where temp == null
              select t).ToList();

            if (!uploadStocks.Any()) return;

            erpStocks = uploadStocks.ToList();

            // Three seconds per 20 uploadable rows: 100 rows give 15 seconds; finishTime only ever
            // moves later.
            DateTime checkTime = DateTime.Now.AddSeconds(Convert.ToDouble((checkStatus.stockCount / 20 * 3)));
            DateTime dataEndTime = checkStatus.finishTime.ToDateTimeIfNullOrEmpty(DateTime.Now);
            if (checkTime > dataEndTime)
            {
                //重新设定任务的完成时间
                checkStatus.finishTime = checkTime.ToString("yyyy-MM-dd HH:mm:ss");
            }

            // This report carries the fresh uploadInfo and any extended finishTime.
            uploadTaskInfo(cfg, checkStatus);
            // Posts only the unmatched rows through SyncGetExtractStock.
            SyncGetExtractStock.StartPostToServer(cfg, db,20, erpStocks);
        }

        private List<RaldalinExtractStock> GetErpStockData(
            IDataBase db,
            RaldalinConfig qctconfig,
            ErpShareProductRulesNew shareConfigSetting
            )
        {
            // Same paging as GeErpBills, but with no time window, so the whole current stock is
            // read.
            IExtractStock erpDataApi = SyncFactory.GetExtractStock(qctconfig.shopID.ToString());
            ExtractQueryPageParam queryParam = new ExtractQueryPageParam();
            queryParam.shopId = qctconfig.shopID;
            queryParam.cfg = qctconfig;
            queryParam.pageIndex = 1;
            queryParam.pageSize = 100;
            queryParam.DistributorCode = shareConfigSetting.DistributorCode;
            queryParam.isRedo = true;

            List<RaldalinExtractStock> billList = new List<RaldalinExtractStock>();
            PageResult<List<RaldalinExtractStock>> pageResult = new PageResult<List<RaldalinExtractStock>>();
            do
            {
                pageResult = erpDataApi.GetExtractStockCan(db, queryParam);
                if (pageResult == null || pageResult.data == null || pageResult.data.Count <= 0) break;
                billList.AddRange(pageResult.data);
                queryParam.pageIndex++;
                Thread.Sleep(10);
            } while (queryParam.pageIndex <= pageResult.pageCount);

            return billList;
        }

    }
}
