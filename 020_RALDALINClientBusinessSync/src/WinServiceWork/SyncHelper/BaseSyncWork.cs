/*
 * Three background jobs built on BaseServiceWork. Each one checks a per-shop flag in SyncTag, so a
 * second run for the same shop returns early. SyncFullExtractStock runs only as a redo: it clears
 * the shop's stock tables, pulls ERP stock page by page, filters each page through
 * SyncGetExtractStock, and pushes the items marked for sharing in slices of 50, recording progress
 * in the redo status file. SyncDeleteOldOrder queues removal of orders older than 185 days and
 * offers a batched existence check for SKU ids. SyncGetExtractDeleteOrder reads orders deleted in
 * the ERP over the last 180 days, posts them in batches of 50, and removes each accepted batch
 * locally, warning the server when the count reaches a threshold.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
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
    /// <summary>
    /// 0019987 【PM需求-C类】【41263】GSP--库存更新后再重新拉一次全量库存 
    /// </summary>
    class SyncFullExtractStock : BaseServiceWork
    {
        public SyncFullExtractStock(object _data)
            : base(_data)
        {

        }

        public SyncFullExtractStock(object _data,ErpExtractRedoParam redoparam)
            : base(_data, redoparam)
        {

        }


        protected override bool isUploadErrorLog
        {
            get { return true; }
        }


        /// <summary>
        /// Full stock extraction cannot run as a timed job; only TimeCallBackRedo runs it, so a
        /// scheduler that calls this method gets an exception.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
             throw new NotImplementedException("库存全量，目前暂不支持自动任务处理");  
        }



        public override void TimeCallBackRedo(object obj)
        {
             // Nothing happens unless both the redo parameter and the data are present; obj must
             // be the shop's RaldalinConfig.
             if (_RedoParam == null || _data==null) return;
             RaldalinConfig cfg = (RaldalinConfig)obj;
             // A run already in progress for this shop only gets a busy note in the status file.
             // The return comes before the try, so the redo file is left in place and the flag is
             // not touched.
             if (SyncTag.getSyncFullExtractStockState(cfg.shopID))
             {
                 ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "队列正在处理重抽任务...",false);
                 return;
             }
          
             // Steps run in this order: CheckShareTimeSpan, set the flag, run doWork, clear the
             // flag. Any exception is written to the status file with its message. The finally
             // block then deletes the redo file and clears the flag, so a failure does not leave
             // the shop blocked.
             try
             {
                 CheckShareTimeSpan(cfg.shopID);
                 ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "正在准备重抽库存",true);
                 SyncTag.setSyncFullExtractStockState(true, cfg.shopID);
                 ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始正常重抽库存 -  完成",false);
                 doWork(cfg, true);
                 SyncTag.setSyncFullExtractStockState(false, cfg.shopID);
                 ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "重抽 库存 -  执行完成",false);
             }
             catch (Exception ex)
             {
                 ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "库存提取异常，ERROR："+ex.Message, true);
             }
             finally
             {
                 ExtractRedoHelper.DeleteRedoFile(cfg.shopID);
                 SyncTag.setSyncFullExtractStockState(false, cfg.shopID);
             }
            
        }




        /// <summary>
        /// Reads the current share rules first, because the refill needs their DistributorCode. It
        /// then empties the formal and intermediate stock tables, so the pull that follows rebuilds
        /// them from scratch.
        /// </summary>
        void doWork(RaldalinConfig cfg, bool isWriteLog = false)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            ExtractDataDal dal = new ExtractDataDal();

            ErpShareProductRulesNew shareConfigSetting = dal.GetErpShareConfigSetting(db, cfg);  //当前商品策略
            //清理正式表和中间表
            dal.ClearExtractStockForFullRedo(db, cfg);

            ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "清除客户端数据完成", false);


            ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始拉取客户端数据...", false);
            GetErpOrginalData(db, cfg, shareConfigSetting, dal);
        }


        /// <summary>
        /// Pages through the ERP stock with 500 rows per page in full-redo mode. The loop continues
        /// while pageIndex is at most the pageCount of the latest response; for example, pageCount
        /// 3 fetches pages 1, 2 and 3 and stops at 4. A null or empty page ends it at once.
        /// </summary>
        void GetErpOrginalData(IDataBase db, RaldalinConfig cfg, ErpShareProductRulesNew shareConfigSetting, ExtractDataDal dal)
        {
            //拉数据
            IExtractStock syncapp = SyncFactory.GetExtractStock(cfg.shopID.ToString());
            ExtractQueryPageParam param = new ExtractQueryPageParam();
            param.shopId = cfg.shopID;
            param.cfg = cfg;
            param.pageIndex = 1;
            param.isRedo = true;
            param.pageSize = 500;
            param.isAutoFullRedo = false;
            param.isGetFull = true;
            param.DistributorCode = shareConfigSetting.DistributorCode;
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>();
            do
            {
                result = syncapp.GetExtractStockCan(db, param);
                if (result == null || result.data == null || !result.data.Any())
                {
                    break;
                }

                // Rows with an empty UnitName are dropped here, so they are neither filtered,
                // logged nor pushed.
                List<RaldalinExtractStock> list = result.data.Where(n => !string.IsNullOrEmpty(n.UnitName)).ToList(); 

                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, string.Format("开始过滤非品牌数据  {0}/{1}", param.pageIndex, result.pageCount), false);
                List<RaldalinExtractStockShareLog> logs;
                List<RaldalinExtractProductShareWarning> warings;
                // Filtering fills the share logs and warnings for this page. These are uploaded
                // next, before any stock is posted.
                SyncGetExtractStock.FilterExractStock(cfg, dal, shareConfigSetting, list, out logs, out warings);
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, string.Format("过滤非品牌数据完成  {0}/{1}", param.pageIndex, result.pageCount), false);

                //上传过滤日志
                SyncGetExtractStock.SyncShareStatus(list, logs, warings);



                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, string.Format("开始向服务器传输过滤后的数据  {0}/{1}", param.pageIndex, result.pageCount), false);
                // Only items whose IsNeedShare is set are sent, in slices of 50.
                StartPostToServer(cfg, 50, list);

                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, string.Format("过滤后传输数据完成  {0}/{1}", param.pageIndex, result.pageCount), false);
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, string.Format("完成 {0}/{1} 数据", param.pageIndex, result.pageCount), false);
                param.pageIndex++;
                // Short pause between pages.
                Thread.Sleep(10);
            } while (param.pageIndex <= result.pageCount);
        }

        /// <summary>
        /// Cuts list into slices of pagesize with Skip/Take. The while condition stays true for any
        /// non-empty list, so the loop ends only through the break on the first empty slice. For
        /// example, 120 items with pagesize 50 give slices of 50, 50 and 20, and the fourth slice
        /// is empty. An empty list breaks on the first slice.
        /// </summary>
        static void StartPostToServer(RaldalinConfig cfg, int pagesize, List<RaldalinExtractStock> list)
        {
            int pageIndex = 1;
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            IExtractStock syncapp = SyncFactory.GetExtractStock(cfg.shopID.ToString());
            //推送
            do
            {
                List<RaldalinExtractStock> subitems = list.Skip(((pageIndex - 1) * pagesize)).Take(pagesize)?.ToList();
                if (subitems == null || !subitems.Any())
                {
                    break;
                }

                #region 操作代码开始

                // 过滤非本品牌货号的数据
                List<RaldalinExtractStock> needShareItems = subitems.Where(n => n.IsNeedShare)?.ToList();
                // A slice with no item to share is skipped, but pageIndex still advances so the
                // next slice is reached.
                if (!needShareItems.Any())
                {
                    pageIndex++;
                    continue;
                }
                //调用接口
                CoreAPIResult result = SyncGetExtractStock.PushEcShopStock(api,syncapp, cfg, needShareItems);
                // A failed push does not stop the remaining slices from being sent.
                string message = String.Empty;
                //更新状态
                if (result == null || result.code != 0 || result.result == "false")
                {
                    message = result?.message;
                }
                //读取下一页
                #endregion 操作代码开始

                pageIndex++;
                Thread.Sleep(10);
            } while (list != null && list.Count > 0);
        }




      
    }


    public class SyncDeleteOldOrder : BaseServiceWork
    {
        public SyncDeleteOldOrder(object _data)
            : base(_data)
        {
        }


        /// <summary>
        /// The flag keeps a second run for the same shop from starting while it is set.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            if (SyncTag.getSyncDeleteOldOrder(cfg.shopID))
            {
                writelog("已有自动清除历史单据记录任务在运行", cfg);
                return;
            }
            IDataBase db;
            try
            {
                SyncTag.setSyncDeleteOldOrder(true, cfg.shopID);
                db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
                // The deletion runs on a thread-pool thread after TimeCallBack has returned, so
                // its errors are logged inside the work item rather than by the outer catch.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        RaldalinOrderDal raldalinOrderDal = new RaldalinOrderDal();
                        // The cutoff is 185 days before the current moment, time of day included.
                        raldalinOrderDal.DeleteDeleteOldOrder(db,cfg.shopID, DateTime.Now.AddDays(-185));
                    }
                    catch (Exception ex)
                    {
                        writelog(ex.Message, cfg,ex);
                    }
                });
            }
            catch (Exception ex)
            {
                 writelog(ex.Message, cfg,ex);
            }
            finally
            {
                SyncTag.setSyncDeleteOldOrder(false, cfg.shopID);
            }
        }


        /// <summary>
        /// Sends the ids in batches of 100, one task per batch, each calling GetGoodsExists with
        /// the ids joined by commas. For example, 250 ids give tasks of 100, 100 and 50. After
        /// waiting for all tasks, it returns the ids whose matching result has IsExists equal to 0.
        /// Null or empty input returns an empty list without any call.
        /// </summary>
        public List<int> GetDeletedSkuIdList(IDataBase db, List<int> skuIdList, RaldalinConfig cfg)
        {
            List<int> deletedSkuIdList = new List<int>();

            if (skuIdList == null || !skuIdList.Any()) return deletedSkuIdList;

            int pageIndex = 1;
            int pageSize = 100;
            List<Task<List<ProductGetGoodsExistsResult>>> sendTasks = new List<Task<List<ProductGetGoodsExistsResult>>>();

            do
            {
                var subitems = skuIdList.Skip(((pageIndex - 1) * pageSize)).Take(pageSize)?.ToList();
                if (subitems == null || !subitems.Any())
                {
                    break;
                }

                // The batch is passed as the task's state object and cast back inside, so each
                // task works on its own slice.
                Task<List<ProductGetGoodsExistsResult>> task = ThreadHelper.StartNew<List<ProductGetGoodsExistsResult>>(
                    o =>
                    {
                        var list = o as List<int>;
                        var param = new Dictionary<string, string>() {
                            { "GoodsIds", list.ToJoinString(',') } };
                        var result = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetGoodsExists(param);

                        if (result == null || result.code != 0 || result.result == null)
                        {
                            // A failed batch yields null and contributes no results, so its ids
                            // are never reported as deleted.
                            return null;
                        }

                        return result.result;
                    }, subitems);
                sendTasks.Add(task);
                pageIndex++;

            } while (skuIdList != null && skuIdList.Count > 0);
            Task.WaitAll(sendTasks.ToArray());
            List<ProductGetGoodsExistsResult> existResult = new List<ProductGetGoodsExistsResult>();
            foreach(var t in sendTasks)
            {
                if (t != null && t.Result != null && t.Result.Any())
                    existResult.AddRange(t.Result);
            }

            if (existResult.Any())
            {
                foreach (var skuId in skuIdList)
                {
                    // An id with no matching entry in the results is treated as not deleted.
                    var ifnone = existResult.FirstOrDefault(i => i.ObjectId == skuId);
                    if (ifnone != null && ifnone.IsExists == 0)
                    {
                        deletedSkuIdList.Add(skuId);
                    }
                }
            }
            return deletedSkuIdList;
        }

        /// <summary>
        /// Used for both progress notes and errors; the trace is written only when an exception is
        /// given, and the log goes to both targets.
        /// </summary>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog Log = LogHelper.GetLogger();
            Log.Caption = "Winform服务之SyncDeleteOldOrder出错 shop:" + cfg.shopID.ToString();
            Log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                Log.WriteTraceLog(ex);
            }
            Log.WriteLog(LogType.Both);
        }


    }


    /// <summary>
    /// 获取ERP已经删除的单据 - 每天一次
    /// </summary>
    public class SyncGetExtractDeleteOrder : BaseServiceWork
    {
        public SyncGetExtractDeleteOrder(object obj)
            : base(obj)
        { }

        protected override bool isUploadErrorLog
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// The shop's flag is set before CheckShareTimeSpan, so an exception from that check is
        /// logged and the finally block still clears the flag. doWork is skipped when the ERP
        /// handler's isDescExecDeleteTask is true. The completion note is logged in either case.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            if (SyncTag.getSyncExtractGetDelOrderState(cfg.shopID))
            {
                writelog("已有 GetExtractDeleteOrder 队列在队列在处理数据", cfg);
                return;
            }
            try
            {
                SyncTag.setSyncExtractGetDelOrderState(true, cfg.shopID);
                CheckShareTimeSpan(cfg.shopID);
                var syncapp = SyncFactory.GetExtractOrder(cfg.shopID.ToString());
                if (!syncapp.isDescExecDeleteTask)
                {
                    doWork(cfg, false);
                }
                SyncTag.setSyncExtractGetDelOrderState(false, cfg.shopID);
                writelog("GetExtractDeleteOrder 执行完成", cfg);
            }
            catch (Exception ex)
            {
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractGetDelOrderState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// The query window runs from the date 180 days before today up to tomorrow's date, both
        /// without a time part. A run on day D covers D-180 through D+1, so deletions made today
        /// are included. Redo status notes are written only when isWriteRedoLog is true.
        /// </summary>
        public void doWork(RaldalinConfig cfg, bool isWriteRedoLog = false)
        {
            //开始拉取ERP本次增量删除的单据，只保留180天。
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            IExtractOrder syncapp = SyncFactory.GetExtractOrder(cfg.shopID.ToString());

            List<RaldalinExtractDeleteOrderInfo> delOrderInfos = syncapp.GetDeleteOrderInfo(db,new QueryPageParam()
            {
                shopId = cfg.shopID,
                dicWhere = new Dictionary<string, string>()
                {
                  { "beginTime", DateTime.Now.Date.AddDays(-180).ToString("yyyy-MM-dd") },
                  { "endTime", DateTime.Now.Date.AddDays(1).ToString("yyyy-MM-dd") }
                }
            });

            if (isWriteRedoLog)
            {
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"共检测到 {delOrderInfos.Count} 需要删除的单据 ", false);
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $" 开始将删除的单据向服务器POST数据 ", false);
            }


            // Posting comes before the warning check, so the warning reflects every deletion read,
            // whether or not its batch was accepted.
            BeginToPost(cfg, db, syncapp, delOrderInfos);
            
            //出异常预警
            checkExceptionRemoveWarning(cfg, delOrderInfos);
            
            if (isWriteRedoLog)
            {
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $" 将删除的单据向服务器POST数据  完成", false);
            }
        }

        /// <summary>
        /// No warning is sent for an empty list. The threshold comes from the shop setting
        /// warningDelOrderCount, with 50 as the fallback. A warning is sent when the count is at or
        /// above it: with the fallback, 50 deletions warn and 49 do not.
        /// </summary>
        private void checkExceptionRemoveWarning(RaldalinConfig cfg,List<RaldalinExtractDeleteOrderInfo> delOrderInfos)
        {
            int delOrderCount = delOrderInfos.Count();
            if (delOrderCount <= 0)
                return;

            int warningDelOrderCount = WebConfigHelper.GetShopAppSettings(cfg.shopID.ToString(), "warningDelOrderCount").ToInt32IfNull(50);
            if (delOrderCount < warningDelOrderCount)
                return;
            
            string warningMsg = $"检测到异常删除单据【{delOrderCount}】条,大于预警阀值[{warningDelOrderCount}]";
            var param = new RALDALINExtractErrorLogParam()
            {
                shopId = cfg.shopID,
                method = "bill_remove_submit",
                erpVersionCode = "0.0",
                exceptionCodeType = EnumRALDALINErrorCode.NetworkException,
                exceptionKeyInfo = warningMsg,
                exceptionMsg = warningMsg
            };
            // Any exception from the error-log call is swallowed, so a failed warning does not
            // fail the job.
            try
            {
                new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).addExtractErrorLog(cfg.appKey, param);
            }
            catch { }
        }

        /// <summary>
        /// Posts in batches of 50 and deletes a batch's local rows only when the push returns true,
        /// so rejected batches remain for the next run. As in StartPostToServer, the loop ends only
        /// on the first empty slice.
        /// </summary>
        void BeginToPost(RaldalinConfig cfg,IDataBase db, IExtractOrder dal, List<RaldalinExtractDeleteOrderInfo> list)
        {
            int pageIndex = 1;
            int pageSize = 50;
            do
            {
                var subitems = list.Skip(((pageIndex - 1) * pageSize)).Take(pageSize)?.ToList();
                if (subitems == null || !subitems.Any())
                {
                    break;
                }
                if (PushRaldalinExtractDelOrder(cfg, subitems))
                {
                    //删除本批已提交的单据
                    dal.DeleteRaldalinExtractOrderInfo(db, cfg.shopID, subitems);
                }


                pageIndex++;
                Thread.Sleep(10);
            } while (list != null && list.Count > 0);
        }




        /// <summary>
        /// Wraps the push in ReRequestMethodCoreAPI with an argument of 3. A null response is
        /// turned into an exception so the wrapper sees a failure. A response with result false is
        /// logged and returned. The method returns the result flag from the wrapper.
        /// </summary>
        public static bool PushRaldalinExtractDelOrder(RaldalinConfig cfg, List<RaldalinExtractDeleteOrderInfo> items)
        {
            return BaseServiceWork.ReRequestMethodCoreAPI<bool>(() =>
            {
                //固化数据           
                RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                var generateParam = SyncFactory.GetExtractOrder(cfg.shopID.ToString()).GetPushDelOrderParam(cfg, items);
                var result = api.PushDelExtractOrder(generateParam) ?? throw new Exception("http 请求异常");
                //更新状态
                if (!result.result)
                {
                    writelog("未成功提交删除的单据,error:" + result.message, cfg);
                }
                return result;
            }, 3).result;
        }


        /// <summary>
        /// Static so that the static PushRaldalinExtractDelOrder can log. The caption carries the
        /// shop id, and the trace is added only when an exception is given.
        /// </summary>
        private static void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog Log = LogHelper.GetLogger();
            Log.Caption = "Winform服务之 SyncGetExtractDeleteOrder 出错 shop:" + cfg.shopID.ToString();
            Log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                Log.WriteTraceLog(ex);
            }
            Log.WriteLog(LogType.Both);
        }
    }

}
