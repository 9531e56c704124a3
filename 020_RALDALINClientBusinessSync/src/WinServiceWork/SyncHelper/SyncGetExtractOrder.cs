/*
 * Pulls sales and warehousing bills for one shop out of the ERP database page by page, decides for
 * each product line whether it may be shared under the shop's share rules, computes order-level
 * totals, uploads the remaining lines to the server, and records each order in the local database.
 * TimeCallBack and TimeCallBackRedo are the main entry points. Both guard the run with a per-shop
 * flag in SyncTag and then go through doWork, which feeds each fetched page through
 * FilterExractOrder, SyncTotalCount and BeginToPost in that order. FilterExractOrder rewrites each
 * order's OriginalInfo to hold only the lines that may be shared, or empties it, and uploadBill
 * relies on that: an empty order is saved locally and not posted. Uploads run as groups of tasks
 * whose batch size comes from the shop's taskCount setting.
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
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using SignHelper = RALDALIN.Client.Infrastructure.SignHelper;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 读取erp单据
    /// </summary>
    public class SyncGetExtractOrder : BaseServiceWork
    {
        public SyncGetExtractOrder(object _data)
            : base(_data)
        { }
        /// <summary>
        /// Used for redo runs: the redo parameter goes to the base class, where TimeCallBackRedo
        /// reads it as _RedoParam, and TimeCallBackRedo returns at once while _RedoParam or _data
        /// is null.
        /// </summary>
        public SyncGetExtractOrder(object _data, ErpExtractRedoParam redoparam) : base(_data, redoparam) { }

        protected override bool isUploadErrorLog { get { return true; } }

        /// <summary>
        /// Scheduled entry point for a normal extraction, and obj must be the shop's
        /// RaldalinConfig. The SyncTag flag for the shop is also read by TimeCallBackRedo and
        /// TimeCallBackOld, so while one of them runs for the same shop, a new call here only logs
        /// and returns.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            if (SyncTag.getSyncExtractOrderState(cfg.shopID))
            {
                writelog("已有Up队列在队列在处理数据", cfg);
                return;
            }
            try
            {
                // The flag is set before any work so that overlapping timer ticks for this shop
                // see the run as busy; the finally block clears it again after success, return or
                // exception.
                SyncTag.setSyncExtractOrderState(true, cfg.shopID);


                CheckShareTimeSpan(cfg.shopID);
                IDataBase db;
                ExtractDataDal extractDataDal;
                List<RaldalinExtractProductShareWarning> warningProducts;
                // doWork fills warningProducts with the deduplicated warnings of every page, and
                // they are then stored in a single call.
                doWork(cfg, out db, out extractDataDal, out warningProducts);

                extractDataDal.SyncWarningProducts(db, warningProducts);

                SyncFactory.GetExtractOrder(cfg.shopID.ToString());

                // After uploading, the delete pass checks for bills that were deleted or had their
                // approval reversed, as the redo status messages describe, and only after that is
                // the extract log cleared.
                new SyncGetExtractDeleteOrder(cfg).doWork(cfg);
                extractDataDal.ClearExtractLog(db, cfg.shopID);
                SyncTag.setSyncExtractOrderState(false, cfg.shopID);
            }
            catch (Exception ex)
            {
                // Any exception ends the run with a log entry; orders posted for earlier pages are
                // not undone, and the flag is still cleared by finally.
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractOrderState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 获取数据 过滤 SyncTotalCount 同步上传
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="db"></param>
        /// <param name="extractDataDal"></param>
        /// <param name="warningProducts"></param>
        private void doWork(RaldalinConfig cfg, out IDataBase db, out ExtractDataDal extractDataDal, out List<RaldalinExtractProductShareWarning> warningProducts, bool isWriteLog = false)
        {
            // The db and ExtractDataDal handed back through out parameters are the same instances
            // used for every page, so the caller keeps working with them for warnings and log
            // cleanup. isWriteLog is set only by the redo path, where each step is reported to the
            // redo status file.
            db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            extractDataDal = new ExtractDataDal();
            warningProducts = new List<RaldalinExtractProductShareWarning>();
            ErpShareProductRulesNew shareConfigSetting = extractDataDal.GetErpShareConfigSetting(db, cfg);
            // The batch window runs from the configured ExtractOrderStartTime to the current time
            // and reaches the ERP query as BeginTime and EndTime.
            RaldalinExtractOrderJobbatch batchModel = getBatch(cfg);

            if (isWriteLog) { SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "正在拉取需要抽取的数据"); }

            IExtractOrder dal = SyncFactory.GetExtractOrder(cfg.shopID.ToString());
            // CheckBillChange runs once per run, before any page is read.
            dal.CheckBillChange(db, cfg.shopID);

            // The callback runs once per fetched page, so filtering, totals, posting and share
            // logging finish for one page before the next page is requested from the ERP.
            GetErpOrginalDataCallBack(db, cfg, batchModel, shareConfigSetting, extractDataDal, warningProducts, (datas, curDb, curExtractDataDal, curWarningProducts, pageIndex, pageCount) =>
            {
                datas = datas.Where(n => !string.IsNullOrEmpty(n.ErpOrderNo)).ToList();//添加单据编号不能空的过滤，保证不会给服务器传出去不合理的单据

                if (isWriteLog) { SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"拉取需要抽取的数据共[{datas.Count}]； {pageIndex}/{pageCount}"); }

                if (isWriteLog) { SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"开始过滤无须分享的商品；  {pageIndex}/{pageCount}"); }

                // These lists are new for each page; the item logs are linked to their order log
                // by the IndexId that FilterExractOrder assigns.
                List<RaldalinExtractOrderShareLog> orderSharelog;
                List<RaldalinExtractOrderItemShareLog> orderShareItemlog;
                List<RaldalinExtractProductShareWarning> pageWarningProducts;
                // The page's warnings are added to curWarningProducts, which is the warningProducts
                // list that TimeCallBack later passes to SyncWarningProducts.
                FilterExractOrder(cfg, curExtractDataDal, shareConfigSetting, datas, out orderSharelog, out orderShareItemlog, out pageWarningProducts);
                curWarningProducts.AddRange(pageWarningProducts);

                if (isWriteLog) { SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"过滤无须分享的商品 - 完成 ； {pageIndex}/{pageCount}"); }

                // Totals use only this page's warnings, which is enough because every line on the
                // page produced its own warning candidate in FilterExractOrder.
                SyncTotalCount(datas, orderSharelog, orderShareItemlog, pageWarningProducts);

                if (isWriteLog) { SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"开始向服务器提交数据 ；{pageIndex}/{pageCount}"); }

                // Orders are posted in groups of 10, and each group becomes one upload task in
                // BeginToPost.
                BeginToPost(cfg, batchModel, 10, datas);

                if (isWriteLog) { SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"服务器提交数据 - 完成；  {pageIndex}/{pageCount}"); SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"添加分享日志 - 开始 ； {pageIndex}/{pageCount}"); }

                // A failure while writing the share log is swallowed so it does not stop the
                // remaining pages; this page's orders have already been posted at that point.
                try
                {
                    // isRecordBillShareLog comes from the IExtractOrder instance chosen for the
                    // shop, so whether share logs are stored depends on that instance.
                    if (dal.isRecordBillShareLog)
                    {
                        RaldalinProductShareLogDal.AddShareLog(cfg.shopID, curDb, orderSharelog, orderShareItemlog);
                    }
                }
                catch { }
                if (isWriteLog) { SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"添加分享日志 - 完成  {pageIndex}/{pageCount}"); }

            });

            if (isWriteLog) { SyncUtils.ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"本次任务执行完成"); }
        }

        /// <summary>
        /// Entry point for a re-extraction described by _RedoParam; progress and errors go to the
        /// shop's redo status file as well as the log. A full redo resets deleted records, runs the
        /// delete pass and hands over to SyncFullExtractOrder; otherwise only the records selected
        /// by _RedoParam are reset and removed, and the normal doWork flow runs again with status
        /// reporting on.
        /// </summary>
        public override void TimeCallBackRedo(object obj)
        {
            if (_RedoParam == null || _data == null) { return; }
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // db and extractDataDal are created before the busy check because the full-redo branch
            // uses them; the partial branch later replaces both with the instances that doWork
            // returns.
            ExtractDataDal extractDataDal = new ExtractDataDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // This flag is shared with TimeCallBack, so a redo is refused while a normal
            // extraction for the shop is running, and the reverse also holds.
            if (SyncTag.getSyncExtractOrderState(cfg.shopID))
            {
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "队列正在处理重抽任务...");
                return;
            }
            try
            {
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "正在重抽 单据", true);

                SyncTag.setSyncExtractOrderState(true, cfg.shopID);

                if (_RedoParam.isFullRedo)
                {
                    extractDataDal.MarketExtractDeletedDataToNormal(db, _RedoParam, cfg);
                    SyncGetExtractDeleteOrder syncDel = new SyncGetExtractDeleteOrder(obj);

                    ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "正在检测被反审或删除的单据");

                    syncDel.doWork(cfg, true);

                    // The full re-extraction is delegated; the return below still passes through
                    // finally, so the flag is cleared once the delegated run has finished.
                    new SyncFullExtractOrder(obj, _RedoParam).TimeCallBackRedo(obj);

                    return;
                }

                CheckShareTimeSpan(cfg.shopID);
                // Order matters here: records are reset and the delete pass runs first,
                // ExtractDataRedo then removes the rows to be re-extracted, and only after that
                // does doWork read them from the ERP again.
                PrepareRedo(obj, cfg, db, extractDataDal);

                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始删除需要重抽的单据");
                extractDataDal.ExtractDataRedo(db, _RedoParam, cfg);
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "删除需要重抽的单据 完成");

                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始进入正常流程重抽单据");
                List<RaldalinExtractProductShareWarning> warningProducts;
                doWork(cfg, out db, out extractDataDal, out warningProducts, true);

                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "完成进入正常流程重抽单据 完成");

                // The redo file is deleted only after doWork completes; on an exception this
                // method does not delete it.
                ExtractRedoHelper.DeleteRedoFile(cfg.shopID);

                SyncTag.setSyncExtractOrderState(false, cfg.shopID);

                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "单据重抽 - 执行完成");
            }
            catch (Exception ex)
            {
                // The exception message is written to the status file so the requester of the redo
                // can see it, and is also logged with its trace.
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "重抽执行出现异常：ERROR:[" + ex.Message + "]");
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractOrderState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// Resets the records selected by _RedoParam through MarketExtractDataRedoToNormal, then
        /// runs the delete pass with status reporting, using a new SyncGetExtractDeleteOrder built
        /// from the same config object.
        /// </summary>
        private void PrepareRedo(object obj, RaldalinConfig cfg, IDataBase db, ExtractDataDal extractDataDal)
        {
            extractDataDal.MarketExtractDataRedoToNormal(db, _RedoParam, cfg);
            //删除处理
            SyncGetExtractDeleteOrder syncDel = new SyncGetExtractDeleteOrder(obj);

            ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "正在检测单据删除");

            syncDel.doWork(cfg, true);
        }

        /// <summary>
        /// A simpler extraction path guarded by the same busy flag: PostToEcShop loads every page
        /// into memory and posts it, without share filtering, totals, warnings or delete detection.
        /// </summary>
        public void TimeCallBackOld(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            if (SyncTag.getSyncExtractOrderState(cfg.shopID))
            {
                writelog("已有Up队列在队列在处理数据", cfg);
                return;
            }
            try
            {
                SyncTag.setSyncExtractOrderState(true, cfg.shopID);

                RaldalinExtractOrderJobbatch batchModel = getBatch(cfg);

                PostToEcShop(cfg, batchModel);

                SyncTag.setSyncExtractOrderState(false, cfg.shopID);
            }
            catch (Exception ex)
            {

                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractOrderState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 从erp读取原始数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="batchModel"></param>
        /// <returns></returns>
        public List<RaldalinExtractOrder> GetErpOrginalData(IDataBase db, RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel, ErpShareProductRules shareConfigSetting)
        {
            // Collects every page of the batch window into one list instead of handing pages to a
            // callback; from the share rules, only the DistributorCode goes into the query.
            var dal = SyncFactory.GetExtractOrder(cfg.shopID.ToString());
            ExtractQueryPageParam param = new ExtractQueryPageParam()
            {
                shopId = cfg.shopID,
                pageIndex = 1,
                pageSize = 100,
                cfg = cfg,
                DistributorCode = shareConfigSetting.DistributorCode,
                dicWhere = new Dictionary<string, string>()
                {
                    {"BeginTime",batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss")},
                    {"EndTime",batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss")}
                }
            };
            List<RaldalinExtractOrder> list = new List<RaldalinExtractOrder>();
            PageResult<List<RaldalinExtractOrder>> pageList = new PageResult<List<RaldalinExtractOrder>>();

            do
            {
                pageList = dal.GetSalesWarehousingReceiptList(db, param);
                if (pageList != null && pageList.data != null && pageList.data.Count > 0)
                {
                    list.AddRange(pageList.data);
                }
                // pageIndex advances even after an empty page, and the loop test uses the
                // pageCount of the latest response and the cap from GetMaxPageIndex. Example: with
                // pageCount 3 and a cap above 3, pages 1 to 3 are read and the loop stops when
                // pageIndex becomes 4.
                param.pageIndex++;
                Thread.Sleep(10);//防止连接数过高
            } while (param.pageIndex <= pageList.pageCount && param.pageIndex <= dal.GetMaxPageIndex());
            return list;
        }

        public void GetErpOrginalDataCallBack(IDataBase db, RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel, ErpShareProductRules shareConfigSetting, ExtractDataDal extractDataDal, List<RaldalinExtractProductShareWarning> warningProducts, Action<List<RaldalinExtractOrder>, IDataBase, ExtractDataDal, List<RaldalinExtractProductShareWarning>, int, int> fun)
        {
            // Pages through the same query as GetErpOrginalData with pageSize 100, but passes each
            // page to fun together with the shared db, DAL and warning list, plus the page number
            // and page count so the caller can report progress.
            var dal = SyncFactory.GetExtractOrder(cfg.shopID.ToString());
            ExtractQueryPageParam param = new ExtractQueryPageParam()
            {
                shopId = cfg.shopID,
                pageIndex = 1,
                pageSize = 100,
                cfg = cfg,
                DistributorCode = shareConfigSetting.DistributorCode,
                dicWhere = new Dictionary<string, string>()
                {
                    {"BeginTime",batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss")},
                    {"EndTime",batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss")}
                }
            };
            PageResult<List<RaldalinExtractOrder>> pageList;
            int pageCount = 0;
            int pageIndex = 1;
            do
            {
                pageList = dal.GetSalesWarehousingReceiptList(db, param);
                if (pageList == null)
                {
                    break;
                }
                // The page count is captured from the first response only, so later responses can
                // neither extend nor shorten the loop.
                if (pageIndex == 1)
                {
                    pageCount = pageList.pageCount;
                }
                // A null response, a pageCount of 0 or a page without data ends paging without
                // calling fun for that page, so an empty window produces no callback at all.
                if (pageList.pageCount == 0)
                {
                    break;
                }
                if (pageList?.data == null)
                {
                    break;
                }
                fun(pageList?.data, db, extractDataDal, warningProducts, pageIndex, pageCount);
                // Example: a first response with pageCount 3 and a GetMaxPageIndex of 2 calls fun
                // for pages 1 and 2 only, because the loop test requires both limits.
                pageIndex++;
                param.pageIndex = pageIndex;
                Thread.Sleep(10);//防止连接数过高
            } while (pageIndex <= pageCount && pageIndex <= dal.GetMaxPageIndex());
        }

        /// <summary>
        /// 用于分享的基础数据过滤处理
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="dal"></param>
        /// <param name="rule"></param>
        /// <param name="raldalinExtractlist"></param>
        /// <param name="orderSharelog"></param>
        /// <param name="orderShareItemlog"></param>
        /// <param name="warningProducts"></param>
        internal static void FilterExractOrder(RaldalinConfig cfg, ExtractDataDal dal, ErpShareProductRulesNew rule, List<RaldalinExtractOrder> raldalinExtractlist, out List<RaldalinExtractOrderShareLog> orderSharelog, out List<RaldalinExtractOrderItemShareLog> orderShareItemlog, out List<RaldalinExtractProductShareWarning> warningProducts)
        {
            // All three out lists start empty, so callers always get non-null lists, including
            // when the page has no orders.
            orderSharelog = new List<RaldalinExtractOrderShareLog>();
            orderShareItemlog = new List<RaldalinExtractOrderItemShareLog>();
            warningProducts = new List<RaldalinExtractProductShareWarning>();

            if (!raldalinExtractlist.Any())
            {
                return;
            }

            // Product keywords are fetched once per call and shared by every line's filter
            // parameters; for an empty list they are not fetched.
            var eckeywords = dal.GetEcShopProductKeywords(cfg);

            foreach (var eOrder in raldalinExtractlist)
            {
                // Each order gets a log with a new GUID IndexId that links it to its item logs.
                // Its DataVersion is the MD5 of OriginalInfo as read from the ERP, taken before
                // FilterRemoveProductByShareStatus rewrites it.
                var detail = eOrder.UploadExtractOrder;
                //orderShareLog
                var orderShareLog = new RaldalinExtractOrderShareLog()
                {
                    CreateTime = System.DateTime.Now,
                    DataVersion = SignHelper.GetMD5(eOrder.OriginalInfo),
                    ErpOrderNo = detail.ErpOrderNo,
                    ErpOrderId = detail.ErpOrderId,
                    IndexId = Guid.NewGuid().ToString("N"),
                    OrderType = detail.OrderType,
                    OriginalInfo = eOrder.OriginalInfo,
                    ShareStatus = 0,
                    ShopId = cfg.shopID
                };

                //临时存放的ShareLog记录
                List<RaldalinExtractOrderItemShareLog> tempList = new List<RaldalinExtractOrderItemShareLog>();
                //遍历详情
                foreach (var detail_Item in detail.OrderDetail)
                {
                    RaldalinExtractOrderItemShareLog shareLog;
                    RaldalinExtractProductShareWarning warningLog;
                    ShareFilterParams param;
                    // Each line gets its own item log, warning candidate and filter parameters;
                    // CountShareStatus then fills the status fields of both logs and sets
                    // IsNeedShare on the line.
                    GenerTempShareObject(cfg, rule, eckeywords, orderShareLog, detail_Item, out shareLog, out warningLog, out param);

                    CountShareStatus(dal, warningProducts, tempList, detail_Item, shareLog, warningLog, param);
                }
                //统计status
                var sharedCount = tempList.Count(n => n.ShareStatus == (int)EnumShareStatus.Share);
                var unSharedCount = tempList.Count(n => n.ShareStatus == (int)EnumShareStatus.UnShare);
                var totalCount = tempList.Count();

                if (sharedCount == totalCount)
                {
                    orderShareLog.ShareStatus = (int)EnumShareStatus.Share;
                }
                else if (unSharedCount == totalCount)
                {
                    orderShareLog.ShareStatus = (int)EnumShareStatus.UnShare;
                }
                else
                {
                    orderShareLog.ShareStatus = (int)EnumShareStatus.HaveBands;
                }
                //移除已分享的商品信息
                FilterRemoveProductByShareStatus(rule, eOrder, detail);

                // OrderType is copied onto the extract order so that SyncTotalCount can match it
                // against the order log, which took OrderType from the same detail.
                eOrder.OrderType = detail.OrderType;
                eOrder.OrderTypeCode = detail.OrderTypeCode;

                orderShareItemlog.AddRange(tempList);
                orderSharelog.Add(orderShareLog);
            }

            // Warnings of type None are dropped only at the end, after they have already taken
            // part in deduplication in CountShareStatus.
            warningProducts = warningProducts.Where(n => n.WarningType != (int)EnumWarningType.None).ToList();
        }

        /// <summary>
        /// 过滤已经分享的商品
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="qctextractOrder"></param>
        /// <param name="uploadOrder"></param>
        private static void FilterRemoveProductByShareStatus(ErpShareProductRulesNew rule, RaldalinExtractOrder qctextractOrder, RaldalinUploadExtractOrder uploadOrder)
        {
            // unSharedProducts holds the lines with IsNeedShare set by CountShareStatus and with
            // both Qty and SaleQty non-zero, so a line with a zero quantity is left out even when
            // the rules allow sharing it.
            var unSharedProducts = uploadOrder.OrderDetail.Where(n => n.IsNeedShare && n.Qty != 0 && n.SaleQty != 0).ToList();//添加Qty过滤 纯赠品的情况需要过滤掉
            //需要按照客户配置  is_shared_customer  来针对客户信息进行配置处理
            if (!rule.IsShareCustomer)
            {
                uploadOrder.ErpUserCode = "****";
                uploadOrder.ErpUserId = "****";
                uploadOrder.ErpUserName = "****";
            }
            // When no line is left, OriginalInfo becomes empty and SyncCount becomes 1; uploadBill
            // treats an empty OriginalInfo as an order to store locally without posting.
            if (!unSharedProducts.Any())
            {
                qctextractOrder.OriginalInfo = "";
                qctextractOrder.SyncCount = 1;
                qctextractOrder.Message = "通过过滤规则限制，无需分享此单据";
                return;
            }
            // The full detail list goes through GetJsonByObj and ParseFormJson first. OrderDetail
            // is switched to the shareable lines only long enough to serialize OriginalInfo, and
            // then the full list is put back so SyncTotalCount still sees every line of the order.
            List<RaldalinUploadExtractOrderItem> details = uploadOrder.OrderDetail.GetJsonByObj().ParseFormJson<List<RaldalinUploadExtractOrderItem>>();
            uploadOrder.OrderDetail = unSharedProducts;
            qctextractOrder.OriginalInfo = uploadOrder.GetJsonByObj();
            //还原之前的明细供其他地方调用
            uploadOrder.OrderDetail = details;
        }

        /// <summary>
        /// CheckShareStatus decides one line's status, rule type, remark and warning. The same
        /// values are written to the item log and the warning candidate, and the line's IsNeedShare
        /// follows the status, which FilterRemoveProductByShareStatus reads later.
        /// </summary>
        private static void CountShareStatus(ExtractDataDal dal, List<RaldalinExtractProductShareWarning> warningProducts, List<RaldalinExtractOrderItemShareLog> tempList, RaldalinUploadExtractOrderItem detail, RaldalinExtractOrderItemShareLog shareLog, RaldalinExtractProductShareWarning warningLog, ShareFilterParams param)
        {
            string remak;
            EnumShareRuleType type;
            EnumWarningType warningType;
            string warningMesg;
            var ch = dal.CheckShareStatus(param, out remak, out type, out warningType, out warningMesg);
            //统计一个秒算当前 明细的分享状态

            shareLog.ShareStatus = (int)ch;

            warningLog.ShareRemark = shareLog.ShareRemark = remak;
            warningLog.ShareRuleType = shareLog.ShareRuleType = (int)type;
            warningLog.WarningType = (int)warningType;

            shareLog.WarningRemark = warningLog.WarningRemark = warningMesg;

            detail.IsNeedShare = shareLog.ShareStatus == (int)EnumShareStatus.Share;

            tempList.Add(shareLog);

            // A warning is added only once for each combination of product id, product number,
            // name, warning type and rule type within the list passed in, so a product repeated
            // across lines or orders of a page yields one warning per kind.
            if (warningProducts.FirstOrDefault(n => n.ErpProductId == warningLog.ErpProductId && n.ErpProductNo == warningLog.ErpProductNo && n.WarningType == warningLog.WarningType && n.ErpProductName == warningLog.ErpProductName && n.ShareRuleType == warningLog.ShareRuleType) == null)
            {
                warningProducts.Add(warningLog);
            }
        }

        /// <summary>
        /// 生成过滤参数
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="rule"></param>
        /// <param name="eckeywords"></param>
        /// <param name="orderShareLog"></param>
        /// <param name="detail"></param>
        /// <param name="shareLog"></param>
        /// <param name="warningLog"></param>
        /// <param name="param"></param>
        private static void GenerTempShareObject(RaldalinConfig cfg, ErpShareProductRulesNew rule, BIBillGetDesensitizeDataResult eckeywords, RaldalinExtractOrderShareLog orderShareLog, RaldalinUploadExtractOrderItem detail, out RaldalinExtractOrderItemShareLog shareLog, out RaldalinExtractProductShareWarning warningLog, out ShareFilterParams param)
        {
            //shareLog(临时)
            shareLog = new RaldalinExtractOrderItemShareLog()
            {
                ErpProductId = detail.ErpProductId,
                ErpProductName = detail.ErpProductName,
                ErpProductNo = detail.ErpProductNo,
                IndexId = orderShareLog.IndexId,
                Qty = detail.Qty,
                ShareStatus = (int)EnumShareStatus.None,
                ShopId = cfg.shopID,
                UnitName = detail.UnitName,
                ShareRemark = "",
                ShareRuleType = (int)EnumShareRuleType.None,
                WarningRemark = "",
                CreateTime = DateTime.Now
            };

            //warning(临时)
            warningLog = new RaldalinExtractProductShareWarning()
            {
                ErpProductId = detail.ErpProductId,
                ErpProductName = detail.ErpProductName,
                ErpProductNo = detail.ErpProductNo,
                IsIgnore = (int)EnumIsNoticeAgent.IsNoticeNo,
                IsNoticeAgent = (int)EnumIsNoticeAgent.IsNoticeNo,
                IsNoticeBrand = (int)EnumIsNoticeAgent.IsNoticeNo,
                ShareRemark = "",
                ShareRuleType = (int)EnumShareRuleType.None,
                ShopId = cfg.shopID,
                WarningType = (int)EnumWarningType.None,
                WarningRemark = ""
            };

            //过滤参数
            param = new ShareFilterParams()
            {
                StandardBlackProductKeywords = eckeywords.blackList,
                StandardProductKeywords = eckeywords.result,
                shopId = cfg.shopID,
                rule = rule,
                erpProductId = shareLog.ErpProductId,
                erpProductCode = shareLog.ErpProductNo,
                erpBrandName = detail.ErpProductBrandName,
                erpProductName = shareLog.ErpProductName,
                erpProductCategoryId = detail.ErpProductCategoryId
            };
        }

        /// <summary>
        /// 统计需要的字段信息 ，包含 Qty/sku warningsku等
        /// </summary>
        /// <param name="orderSharelog"></param>
        /// <param name="orderShareItemlog"></param>
        /// <param name="raldalinExtractlist"></param>
        internal static void SyncTotalCount(List<RaldalinExtractOrder> raldalinExtractlist, List<RaldalinExtractOrderShareLog> orderSharelog, List<RaldalinExtractOrderItemShareLog> orderShareItemlog, List<RaldalinExtractProductShareWarning> warningProducts)
        {
            // Product ids are grouped by warning type: BandWarning ids feed the UnShareBrand
            // figures and UnBand ids feed the SharedUnBrand figures below.
            var unBrandWarningErpCodes = warningProducts.Where(n => n.WarningType == (int)EnumWarningType.UnBand).Select(n => n.ErpProductId);
            var brandWarningErpCodes = warningProducts.Where(n => n.WarningType == (int)EnumWarningType.BandWarning).Select(n => n.ErpProductId);
            foreach (var eOrder in raldalinExtractlist)
            {
                // Orders are matched to their log by ErpOrderId, OrderType and ErpOrderNo; totals
                // are not set for an order without a matching log, or whose log has no item logs.
                var shareOrderLog = orderSharelog.FirstOrDefault(n => n.ErpOrderId == eOrder.ErpOrderId && n.OrderType == eOrder.OrderType && n.ErpOrderNo == eOrder.ErpOrderNo);

                if (shareOrderLog != null)
                {
                    //分享明细
                    var shareIemLogs = orderShareItemlog.Where(n => n.IndexId == shareOrderLog.IndexId).ToList();

                    if (shareIemLogs.Any())
                    {
                        // Rows are identified by product number and id; DetailRowCount counts
                        // every row, while DetailSkuCount counts the distinct bp pairs.
                        var erpIds = eOrder.UploadExtractOrder.OrderDetail.Select(n => new bp<string, string>(n.ErpProductNo, n.ErpProductId));
                        // shareItemLogs are the item logs with status Share; the shared quantity,
                        // SKU and row figures come from them, while the shared amount is taken
                        // from the detail rows.
                        var shareItemLogs = shareIemLogs.Where(n => n.ShareStatus == (int)EnumShareStatus.Share);
                        // The shared amount sums every detail row whose product id appears among
                        // the shared item logs, so a product shared on one row counts on all rows
                        // with that id.
                        var productSharedErpProductNos = shareItemLogs.Select(N => N.ErpProductId);
                        // brandIems and unBrandIems are deferred queries over all rows of the
                        // order, evaluated again by each sum and count below.
                        var brandIems = eOrder.UploadExtractOrder.OrderDetail.Where(n => brandWarningErpCodes.Contains(n.ErpProductId));

                        var unBrandIems = eOrder.UploadExtractOrder.OrderDetail.Where(n => unBrandWarningErpCodes.Contains(n.ErpProductId));

                        // Quantities and amounts are summed as absolute values, so lines with
                        // negative Qty or TaxMoney add to the totals instead of cancelling them.
                        // Example: rows with Qty 5 and -2 give a DetailQty of 7.
                        eOrder.DetailQty = eOrder.UploadExtractOrder.OrderDetail.Sum(n => Math.Abs(n.Qty));

                        eOrder.DetailSkuCount = erpIds.Distinct().Count();

                        eOrder.DetailRowCount = erpIds.Count();

                        eOrder.DetailTotal = eOrder.UploadExtractOrder.OrderDetail.Sum(n => Math.Abs(n.TaxMoney));
                        //订单分享状态
                        eOrder.ShareStatus = shareOrderLog.ShareStatus;

                        //分享商品数量
                        eOrder.SharedDetailQty = shareItemLogs.Sum(n => n.Qty);
                        //分享商品总额
                        eOrder.SharedDetailTotal = eOrder.UploadExtractOrder.OrderDetail.Where(n => productSharedErpProductNos.Contains(n.ErpProductId)).Sum(N => Math.Abs(N.TaxMoney));
                        //分享商品SKU数量
                        eOrder.SharedSkuCount = shareItemLogs.Select(N => N.ErpProductId).Distinct().Count();
                        //分享分享行数
                        eOrder.SharedDetailRowCount = shareItemLogs.Count();

                        //加上红蓝标
                        eOrder.UnShareBrandQty = brandIems.Sum(n => Math.Abs(n.Qty));
                        //加上红蓝标
                        eOrder.UnShareBrandTotal = brandIems.Sum(n => Math.Abs(n.TaxMoney));
                        //加上红蓝标
                        eOrder.UnShareBrandSkuCount = brandIems.Select(n => n.ErpProductId).Distinct().Count();
                        //加上红蓝标
                        eOrder.UnShareBrandRowCount = brandIems.Count();


                        //分享商品数量
                        eOrder.SharedUnBrandQty = unBrandIems.Sum(N => Math.Abs(N.Qty));
                        //分享商品总额
                        eOrder.SharedUnBrandTotal = unBrandIems.Sum(n => Math.Abs(n.TaxMoney));
                        //分享商品SKU数量
                        eOrder.SharedUnBrandSkuCount = unBrandIems.Select(n => n.ErpProductId).Distinct().Count();
                        //分享分享行数
                        eOrder.SharedUnBrandRowCount = unBrandIems.Count();
                    }
                }

            }
        }

        /// <summary>
        /// Loads pages of 20 for the batch window into one list, then posts the list in groups of
        /// 20. Paging stops at the first null or empty page, after page 250, or past the reported
        /// pageCount, and pageIndex advances only after a page with data.
        /// </summary>
        public void PostToEcShop(RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = SyncFactory.GetExtractOrder(cfg.shopID.ToString());
            ExtractQueryPageParam param = new ExtractQueryPageParam()
            {
                shopId = cfg.shopID,
                pageIndex = 1,
                pageSize = 20,
                cfg = cfg,
                dicWhere = new Dictionary<string, string>()
                {
                    {"BeginTime",batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss")},
                    {"EndTime",batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss")}
                }
            };
            List<RaldalinExtractOrder> list = new List<RaldalinExtractOrder>();
            PageResult<List<RaldalinExtractOrder>> pageList = new PageResult<List<RaldalinExtractOrder>>();

            do
            {
                pageList = dal.GetSalesWarehousingReceiptList(db, param);
                if (pageList == null || pageList.data == null || pageList.data.Count <= 0)
                {
                    break;
                }
                else
                {
                    list.AddRange(pageList.data);
                    param.pageIndex++;
                }
                Thread.Sleep(10);//防止连接数过高
            } while (param.pageIndex <= 250 && param.pageIndex <= pageList.pageCount);
            // param.pageSize also serves as the group size for the upload tasks.
            BeginToPost(cfg, batchModel, param.pageSize, list);
        }

        /// <summary>
        /// Splits list into groups of groupPaygeSize and runs uploadBill for each group as a task.
        /// It waits for all pending tasks whenever taskCount of them have been started, and once
        /// more at the end, so it returns only after every group is done. A null list returns at
        /// once; an empty list sets DataCount to 0 and starts no task.
        /// </summary>
        internal void BeginToPost(RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel, int groupPaygeSize, List<RaldalinExtractOrder> list)
        {
            if (list == null)
            {
                return;
            }
            int pageIndex = 1;
            if (batchModel != null)
            {
                batchModel.DataCount = list.Count;
            }

            List<Task> ts = new List<Task>();

            // taskCount is read from the shop's settings, with 1 passed to ToInt32IfNull.
            var taskCount = WebConfigHelper.GetShopAppSettings(cfg.shopID.ToString(), "taskCount").ToInt32IfNull(1);
            bool isHave = true;
            do
            {
                // Example: 25 orders and a group size of 10 give groups of 10, 10 and 5. With
                // taskCount 2, the first two groups run together and are awaited, the third is
                // awaited after the loop, and the fourth Skip of 30 is empty and ends the loop.
                var pageGroupList = list.Skip((pageIndex - 1) * groupPaygeSize).Take(groupPaygeSize).ToList();
                if (pageGroupList == null || !pageGroupList.Any())
                {
                    isHave = false;
                }
                else
                {
                    // Each group fetches its own database object from DataBaseHelper and passes it
                    // with the group's orders through getSafeThreadParam, so the task reads them
                    // from its parameter rather than from loop variables.
                    var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

                    SyncFullExtractOrder.ThreadSafeUploadBillParam threadParam = SyncFullExtractOrder.getSafeThreadParam(pageGroupList, db);
                    Task t = ThreadHelper.StartNew(o =>
                    {
                        var p = o as SyncFullExtractOrder.ThreadSafeUploadBillParam;

                        uploadBill(cfg, batchModel, p.dataBase, p.Data);
                    }, threadParam);
                    ts.Add(t);

                    if (ts.Count >= taskCount)
                    {
                        Task.WaitAll(ts.ToArray());
                        ts = new List<Task>();
                        Thread.Sleep(10);//防止连接数过高
                    }

                    pageIndex++;
                }
            }
            while (isHave);//只要数据库还有数据,

            if (ts.Count > 0)
            {
                Task.WaitAll(ts.ToArray());
            }
        }

        /// <summary>
        /// Handles one group. Orders emptied by share filtering are stored locally with IsSync 1
        /// and are not posted; every other order is posted and then stored with IsSync 0 on success
        /// or -1 on failure, and the batch counters are updated along the way.
        /// </summary>
        public void uploadBill(RaldalinConfig cfg, RaldalinExtractOrderJobbatch batchModel, IDataBase db, ImmutableList<RaldalinExtractOrder> pageList)
        {
            List<RaldalinExtractOrder> needPostRemoveList = new List<RaldalinExtractOrder>();
            foreach (var order in pageList)
            {
                //因为经过之前的处理，如果明细行产品都不能分享的情况下 数据置为空 无需发送给服务器 但也要写入本地数据库
                if (string.IsNullOrEmpty(order.OriginalInfo))
                {
                    order.IsSync = 1;
                    order.Message = "根据分享规则排除无需上传";
                    //需要区分 在还没保本地之前 服务器是否存在单据数据 因本身可能这张单据 前期是 属于 SHARE 状态的，在删除的情况下需要考虑进行上传处理
                    RaldalinExtractOrder dbOrderInfo;
                    // dbOrderInfo comes back from the DAL; when it is non-null and its ShareStatus
                    // is not None, the order is queued for a removal request to the server.
                    AddRaldalinExtractOrder(db, order, out dbOrderInfo);

                    checkIsNeedToPostRemoveToServer(needPostRemoveList, dbOrderInfo);
                }
                else
                {
                    var result = AddEcShopOrder(cfg, order);

                    // Success needs a non-null result with code 0 and a result field other than
                    // "false", and anything else counts as a failure; a null result also gets a
                    // fixed network-error message below.
                    if (result == null || result.code != 0 || result.result == "false")
                    {
                        batchModel.FailCount++;
                        order.IsSync = -1;
                    }
                    else if (result.code == 0)
                    {
                        batchModel.SuccessCount++;
                        order.IsSync = 0;
                    }
                    order.Message = result != null ? (result.message ?? "") : "网络异常";

                    // The order is stored after the post, so the ReqParam and Response that
                    // AddEcShopOrder set are saved with it.
                    AddRaldalinExtractOrder(db, order);
                }
            }
            // Removal requests for the whole group are sent in one call after every order in it
            // has been stored.
            PostDeleteOrderToServer(cfg, needPostRemoveList);
        }

        /// <summary>
        /// 将需要去除分享的单据发送到服务器
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="needPostRemoveList"></param>
        private void PostDeleteOrderToServer(RaldalinConfig cfg, List<RaldalinExtractOrder> needPostRemoveList)
        {
            // Returns without a request when nothing is queued; otherwise each order is reduced to
            // its ERP id, number, type and local Id and sent through SyncGetExtractDeleteOrder.
            if (!needPostRemoveList.Any())
            {
                return;
            }
            List<RaldalinExtractDeleteOrderInfo> paramlst = new List<RaldalinExtractDeleteOrderInfo>();
            foreach (var item in needPostRemoveList)
            {
                paramlst.Add(new RaldalinExtractDeleteOrderInfo()
                {
                    ErpOrderId = item.ErpOrderId,
                    ErpOrderNo = item.ErpOrderNo,
                    ErpOrderType = item.OrderType,
                    Id = item.Id
                });
            }
            SyncGetExtractDeleteOrder.PushRaldalinExtractDelOrder(cfg, paramlst);
        }

        /// <summary>
        /// 检测分享状态是否为需要分享，需要通知服务器将服务器的数据去除
        /// </summary>
        /// <param name="needPostRemoveList"></param>
        /// <param name="dbOrderInfo"></param>
        private void checkIsNeedToPostRemoveToServer(List<RaldalinExtractOrder> needPostRemoveList, RaldalinExtractOrder dbOrderInfo)
        {
            // Nothing is queued for a null record or for one whose ShareStatus is None.
            if (dbOrderInfo == null || dbOrderInfo.ShareStatus == (int)EnumShareStatus.None)
            {
                return;
            }
            needPostRemoveList.Add(dbOrderInfo);
        }

        /// <summary>
        /// Builds the request through the shop's IExtractOrder, posts it, and records the request
        /// and response JSON on the order. Inside the delegate, a null response becomes an
        /// exception, and the delegate is passed to ReRequestMethodCoreAPI with 2 as its second
        /// argument.
        /// </summary>
        private static Model.APIResult.CoreAPIResult AddEcShopOrder(RaldalinConfig cfg, RaldalinExtractOrder order)
        {
            return ReRequestMethodCoreAPI(() =>
            {
                var serviceAPI = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                var coreParam = SyncFactory.GetExtractOrder(cfg.shopID.ToString()).GetAddOrderParam(cfg, order);
                var re = serviceAPI.AddExtractOrder(coreParam) ?? throw new Exception("http 请求异常");
                order.ReqParam = (coreParam).GetJsonByObj();
                order.Response = re.GetJsonByObj();
                return re;
            }, 2);
        }

        /// <summary>
        /// Two overloads of the same DAL call; only this one returns dbOrderInfo, which uploadBill
        /// needs for orders that are not posted.
        /// </summary>
        private static void AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order,out RaldalinExtractOrder dbOrderInfo)
        {
            RaldalinExtractOrderDal dal = new RaldalinExtractOrderDal();
            dal.AddRaldalinExtractOrder(db, order,out dbOrderInfo);
        }

        private static void AddRaldalinExtractOrder(IDataBase db, RaldalinExtractOrder order)
        {
            RaldalinExtractOrderDal dal = new RaldalinExtractOrderDal();
            dal.AddRaldalinExtractOrder(db, order);
        }

        /// <summary>
        /// Writes one log entry captioned with the shop id, adds the exception trace when one is
        /// given, and writes it with LogType.Dg.
        /// </summary>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog logger = LogHelper.GetLogger();
            logger.Caption = "Winform服务之SyncGetExtractOrder出错 shop:" + cfg.shopID.ToString();
            logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                logger.WriteTraceLog(ex);
            }
            logger.WriteLog(LogType.Dg);
        }

        /// <summary>
        /// Each call makes a new batch whose window ends at the current time; DataCount,
        /// SuccessCount and FailCount are filled in later by BeginToPost and uploadBill.
        /// </summary>
        private RaldalinExtractOrderJobbatch getBatch(RaldalinConfig cfg)
        {
            return new RaldalinExtractOrderJobbatch()
            {
                ShopId = cfg.shopID,
                BeginTime = cfg.ExtractOrderStartTime,
                EndTime = System.DateTime.Now
            };
        }

        /// <summary>
        /// Stores a batch record in the shop's database through RaldalinExtractOrderJobbatchDal.
        /// </summary>
        private static void addBatch(RaldalinConfig cfg, RaldalinExtractOrderJobbatch model)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new RaldalinExtractOrderJobbatchDal();
            dal.Add(db, model);
        }

        /// <summary>
        /// True when the site setting isdebug equals "true", with case ignored through ToLower.
        /// </summary>
        private bool isDebug
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }
    }
}
