/*
 * Pulls stock rows from a shop's ERP database page by page and decides for each product whether
 * the shop's share rules allow it to be shared. Shareable rows are uploaded to the service API,
 * and every row's outcome is stored locally. The scheduled entry point and the incremental redo
 * entry point guard each run with a per-shop running flag in SyncTag, which the finally blocks
 * reset, and each runs stock processing before deleted-stock processing. Inside doWork, rows go
 * from GetErpOrginalData through blank-unit removal, FilterExractStock (which builds share logs
 * and warnings), SyncShareStatus (which copies those results back onto the rows) and
 * StartPostToServer, and then share logs and warnings are saved. TimeCallBackOld is an older path
 * that uploads every fetched row without any rule filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// Per-shop stock upload worker; every callback casts its object argument straight to
    /// RaldalinConfig, so callers must pass that type.
    /// </summary>
    public class SyncGetExtractStock : BaseServiceWork
    {
        public SyncGetExtractStock(object _data) : base(_data) { }
        /// <summary>
        /// Redo runs need this constructor, because TimeCallBackRedo returns at once when the redo
        /// parameter or the data is null.
        /// </summary>
        public SyncGetExtractStock(object _data, ErpExtractRedoParam redoparam)
            : base(_data, redoparam)
        { }

        protected override bool isUploadErrorLog
        {
            get { return true; }
        }

        /// <summary>
        /// 上传ERP库存信息
        /// </summary>
        /// <param name="obj"></param>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;

            #region 初始化

            // The running flag is keyed by shop ID, so only a run already active for the same shop
            // causes this tick to be logged and skipped.
            if (SyncTag.getSyncExtractStockState(cfg.shopID))
            {
                writelog("已有ERP库存数据下载队列在下载", cfg);
                return;
            }

            #endregion

            try
            {
                SyncTag.setSyncExtractStockState(isRunning: true, cfg.shopID);
                CheckShareTimeSpan(cfg.shopID);
              
                // Stock upload runs first and deleted-stock processing runs after it in the same
                // guarded run; an exception thrown in doWork skips the delete step.
                doWork(cfg);  //同步库存                         
                //处理同步删除库存
                new SyncGetExtractDeleteStock(cfg).doWork(cfg);

                SyncTag.setSyncExtractStockState(isRunning: false, cfg.shopID);
            }
            catch (Exception ex)
            {
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                // Clearing the flag here runs even after a logged exception; without it the shop
                // would be skipped on every later tick.
                SyncTag.setSyncExtractStockState(isRunning: false, cfg.shopID);
            }
        }


        public override void TimeCallBackRedo(object obj)
        {
            if (_RedoParam == null || _data == null) return;
            RaldalinConfig cfg = (RaldalinConfig)obj;

            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new ExtractDataDal();
            var getDeleteStock = new SyncGetExtractDeleteStock(obj);

            // For a busy shop the redo is not queued: the notice goes to the redo status file
            // instead of the error log, and the method returns.
            if (SyncTag.getSyncExtractStockState(cfg.shopID))
            {
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "队列正在处理重抽任务...");
                return;
            }

            try
            {
                //重抽信息存储到临时表
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "正在准备重抽库存", true);
                CheckShareTimeSpan(cfg.shopID);

                SyncTag.setSyncExtractStockState(isRunning: true, cfg.shopID);

                // A full redo passes the whole job to SyncFullExtractStock, so the incremental
                // steps below, including deleted-stock processing and deletion of the redo file,
                // are not run on this path.
                if (_RedoParam.isFullRedo)
                {
                    //全量重抽 使用之前全量抽取的方法
                    new SyncFullExtractStock(obj, _RedoParam).TimeCallBackRedo(obj);
                    SyncTag.setSyncExtractStockState(isRunning: false, cfg.shopID);
                    return;
                }

                // The redo information is stored before doWork and the delete step run; both then
                // run with isWriteLog true, so each stage writes its progress to the status file.
                dal.ExtractDataRedo(db, _RedoParam, cfg);
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始正常重抽库存 -  完成");

                //处理库存
                doWork(cfg, true);
                //处理删除库存
                getDeleteStock.doWork(cfg, true);

                // The redo file is deleted only after both steps have returned; an exception
                // leaves it in place.
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "正常重抽库存 -  完成");

                //删除临时文件
                ExtractRedoHelper.DeleteRedoFile(cfg.shopID);

                SyncTag.setSyncExtractStockState(isRunning: false, cfg.shopID);
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "重抽 库存 -  执行完成");
            }
            catch (Exception ex)
            {
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractStockState(isRunning: false, cfg.shopID);
            }
        }


        /// <summary>
        /// Main pipeline for one shop; isWriteLog only adds progress messages to the redo status
        /// file and never changes which rows are processed or uploaded.
        /// </summary>
        void doWork(RaldalinConfig cfg, bool isWriteLog = false)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new ExtractDataDal();

            // The share settings are read once and used in two places: their distributor code
            // filters the ERP query, and the rules drive the per-row share check.
            ErpShareProductRulesNew shareConfigSetting = dal.GetErpShareConfigSetting(db, cfg);
            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始获取原始库存数据..."); }

            // Rows whose UnitName is null or empty are dropped right after fetching, while a unit
            // made only of spaces passes; the count written next is taken from this filtered list.
            List<RaldalinExtractStock> list = GetErpOrginalData(db, cfg, shareConfigSetting);

            //过滤单位为空的商品
            list = list.Where(n => !string.IsNullOrEmpty(n.UnitName)).ToList();

            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, $"共获取到需要抽取的库存数据 [{list.Count}]."); }

            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始过滤无须上传的库存"); }
            // Changes the rows in place by setting IsNeedShare. It returns one share log per row
            // and only the warnings with a non-zero type.
            FilterExractStock(cfg, dal, shareConfigSetting, list, out List<RaldalinExtractStockShareLog> stockShareLog, out List<RaldalinExtractProductShareWarning> warningProducts);
            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始过滤无须上传的库存 - 完成"); }

            //设置分享状态
            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "添加分享日志 - 开始"); }
            // Must run after filtering and before posting, because it copies each log's
            // ShareStatus and any warning type onto the rows that are then uploaded.
            SyncShareStatus(list, stockShareLog, warningProducts);

            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始将库存信息上传到服务器。"); }
            StartPostToServer(cfg, db, 20, list);
            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "将数据库信息上传到服务器 - 完成"); }

            //添加分享日志
            try
            {
                // A failure while saving share logs is swallowed, so warning products are still
                // synced and the extract log is still cleared after an upload.
                RaldalinProductShareLogDal.AddShareLog(cfg.shopID, db, stockShareLog);
            }
            catch (Exception)
            {
                //不报异常
            }
            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "添加分享日志 - 完成"); }

            //添加预警商品
            dal.SyncWarningProducts(db, warningProducts);
            if (isWriteLog) { ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "添加库存预警日志 - 完成"); }

            dal.ClearExtractLog(db, cfg.shopID);
        }

        /// <summary>
        /// 上传ERP库存信息(旧版本方法)
        /// </summary>
        /// <param name="obj"></param>
        public void TimeCallBackOld(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;

            #region 初始化

            if (SyncTag.getSyncExtractStockState(cfg.shopID))
            {
                writelog("已有ERP库存数据下载队列在下载", cfg);
                return;
            }

            #endregion

            try
            {
                // Uses the same guard pattern as TimeCallBack, but PostToEcShop pushes every row
                // with no share filtering, no share logs and no deleted-stock processing.
                SyncTag.setSyncExtractStockState(isRunning: true, cfg.shopID);
                //同步库存到经销商
                PostToEcShop(cfg);

                SyncTag.setSyncExtractStockState(isRunning: false, cfg.shopID);
            }

            catch (Exception ex)
            {
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractStockState(isRunning: false, cfg.shopID);
            }
        }

        /// <summary>
        /// Reads ERP stock through the shop-specific IExtractStock from SyncFactory, 100 rows per
        /// page starting at page 1, with the distributor code from the share settings sent in the
        /// query.
        /// </summary>
        private List<RaldalinExtractStock> GetErpOrginalData(IDataBase db, RaldalinConfig cfg, ErpShareProductRules shareConfigSetting)
        {
            //1. 获取ERP库存记录sql
            //2. 执行获取库存记录
            //3. 组装需要新增数据 List<model>

            int shopId = cfg.shopID;
            IExtractStock dal = SyncFactory.GetExtractStock(shopId.ToString());
            ExtractQueryPageParam queryParam = new ExtractQueryPageParam();
            queryParam.shopId = cfg.shopID;
            queryParam.cfg = cfg;
            queryParam.pageIndex = 1;
            queryParam.pageSize = 100;
            queryParam.DistributorCode = shareConfigSetting.DistributorCode;

            List<RaldalinExtractStock> erpList = new List<RaldalinExtractStock>();

            PageResult<List<RaldalinExtractStock>> pageRes = new PageResult<List<RaldalinExtractStock>>();
            //maxPagesize, pageindex大于pagecount时结束
            do
            {
                pageRes = dal.GetExtractStockCan(db, queryParam);

                // A null or empty page ends paging at once, even if the reported page count says
                // more pages remain.
                if (pageRes != null && pageRes.data != null && pageRes.data.Count > 0)
                    erpList.AddRange(pageRes.data);
                else
                    break;

                // The index is checked after it is incremented against both dal.GetMaxPageIndex()
                // and the page count; for example, with pageCount 3, pages 1 to 3 are read and
                // index 4 ends the loop. The pause is 10 ms between pages.
                queryParam.pageIndex++;

                System.Threading.Thread.Sleep(10);
            } while (queryParam.pageIndex <= dal.GetMaxPageIndex() && queryParam.pageIndex <= pageRes.pageCount);

            return erpList;
        }

        /// <summary>
        /// 设置分享状态
        /// </summary>
        /// <param name="extractStocks"></param>
        internal static void SyncShareStatus(List<RaldalinExtractStock> extractStocks, List<RaldalinExtractStockShareLog> stockShareLog, List<RaldalinExtractProductShareWarning> warningProducts)
        {
            // Each row is matched to its share log on both ErpProductId and ErpProductNo, and rows
            // with no matching log keep their status. A warning type is taken only from a non-zero
            // warning with the same id and number, and only when a log matched. The searches are
            // linear, so the cost grows with rows times logs.
            foreach (var eStock in extractStocks)
            {
                var log = stockShareLog.FirstOrDefault(n => n.ErpProductId == eStock.ErpProductId && n.ErpProductNo == eStock.ErpProductNo);
                if (log != null)
                {
                    var wProduct = warningProducts.FirstOrDefault(n => n.WarningType != 0 && n.ErpProductId == eStock.ErpProductId && n.ErpProductNo == eStock.ErpProductNo);
                    eStock.ShareStatus = log.ShareStatus;
                    if (wProduct != null)
                        eStock.WarningType = wProduct.WarningType;
                }
            }
        }

        /// <summary>
        /// 过滤库存
        /// </summary>
        /// <param name="ecShopcfg"></param>
        /// <param name="dal"></param>
        /// <param name="raldalinExtractlist"></param>
        internal static void FilterExractStock(RaldalinConfig ecShopcfg, ExtractDataDal dal, ErpShareProductRulesNew rule, List<RaldalinExtractStock> raldalinExtractlist, out List<RaldalinExtractStockShareLog> stockSharelog, out List<RaldalinExtractProductShareWarning> warningProducts)
        {
            // Both outputs are new lists even for an empty input, so callers never receive null.
            stockSharelog = new List<RaldalinExtractStockShareLog>();
            warningProducts = new List<RaldalinExtractProductShareWarning>();
            if (!raldalinExtractlist.Any()) return;

            //这里需要脱敏上次的黑名单和标准商品名称库
            var dicTemp = dal.GetEcShopProductKeywords(ecShopcfg);

            // The keyword and blacklist lookups are fetched once before the loop and shared by
            // every row's filter parameters.
            foreach (var raldalinStock in raldalinExtractlist)
            {
                //记录需要分享到经销商的商品日志
                var log = raldalinStock.Copy<RaldalinExtractStockShareLog>();
                // DataVersion is the MD5 of OriginalInfo, so an unchanged source row always gets
                // the same version value.
                log.CreateTime = DateTime.Now;
                //将原始数据保存下来
                log.OriginalInfo = raldalinStock.OriginalInfo;
                //数据版本=原始数据的MD5校验
                log.DataVersion = SignHelper.GetMD5(raldalinStock.OriginalInfo);

                //记录需要预警的日志
                var warningLog = new RaldalinExtractProductShareWarning()
                {
                    ErpProductId = raldalinStock.ErpProductId,
                    ErpProductName = raldalinStock.ErpProductName,
                    ErpProductNo = raldalinStock.ErpProductNo,
                    IsIgnore = 0,
                    IsNoticeAgent = 0,
                    IsNoticeBrand = 0,
                    ShareRemark = "",
                    ShareRuleType = 0,
                    ShopId = ecShopcfg.shopID,
                    WarningType = 0,
                    WarningRemark = ""
                };
                // Every row gets a warning record with zeroed defaults; CheckShareStatus below
                // fills in its remark, rule type and warning type, and only records with a
                // non-zero type survive the final filter.
                ShareFilterParams p = new ShareFilterParams
                {
                    StandardBlackProductKeywords = dicTemp.blackList,
                    StandardProductKeywords = dicTemp.result,
                    shopId = ecShopcfg.shopID,
                    rule = rule,
                    erpProductId = raldalinStock.ErpProductId,
                    erpProductCode = raldalinStock.ErpProductNo,
                    erpBrandName = raldalinStock.ErpProductBrandName,
                    erpProductName = raldalinStock.ErpProductName,
                    erpProductCategoryId = raldalinStock.ErpProductCategoryId
                };
                string remark;
                EnumShareRuleType enumShare;
                EnumWarningType enumWarning;
                string warningRemark;
                // Only a returned status of 1 marks a row as shareable. For example, status 1 sets
                // IsNeedShare to true and keeps the row's raw text, while status 0 excludes the
                // row and clears its text below.
                log.ShareStatus = (int)dal.CheckShareStatus(p, out remark, out enumShare, out enumWarning, out warningRemark);
                log.ShareRemark = warningLog.ShareRemark = remark;
                log.ShareRuleType = warningLog.ShareRuleType = (int)enumShare;
                warningLog.WarningType = (int)enumWarning;
                log.WarningRemark = warningLog.WarningRemark = warningRemark;
                raldalinStock.IsNeedShare = log.ShareStatus == 1;
                // A warning is added only when no earlier entry matches on id, number, warning
                // type, name and rule type, so two rows with identical values in all five fields
                // yield a single entry.
                if (warningProducts.FirstOrDefault(n => n.ErpProductId == warningLog.ErpProductId && n.ErpProductNo == warningLog.ErpProductNo
                && n.WarningType == warningLog.WarningType && n.ErpProductName == warningLog.ErpProductName && n.ShareRuleType == warningLog.ShareRuleType) == null)
                {
                    warningProducts.Add(warningLog);
                }
                // Share logs are not deduplicated, so each input row always gets exactly one log.
                stockSharelog.Add(log);
                // The log already holds a copy of OriginalInfo, so clearing it on the row keeps
                // the raw text only in the log. SyncCount 1 and the message mark the excluded row
                // as handled.
                if (!raldalinStock.IsNeedShare)
                {
                    //不符合分享规则的数据，不需要保存原始数据
                    raldalinStock.OriginalInfo = "";
                    //设置不符合规则的数据不再参与分享
                    raldalinStock.SyncCount = 1;
                    //不符合分享规则的数据
                    raldalinStock.Message = "通过过滤规则限制，无需分享此单据";
                }
            }

            // Zero-type warnings are removed only after the loop, so the duplicate check above
            // also compares against them.
            warningProducts = warningProducts.Where(n => n.WarningType != 0).ToList();
        }

        /// <summary>
        /// Pages through the list in memory rather than the database. With pagesize 20 and 45 rows,
        /// the pages take rows 0-19, 20-39 and 40-44, and page 4 is empty; the break on an empty
        /// slice is the only exit, because the while condition stays true for any non-empty list.
        /// </summary>
        internal static void StartPostToServer(RaldalinConfig cfg, IDataBase db, int pagesize, List<RaldalinExtractStock> list)
        {
            int pageindex = 1;
            var sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            IExtractStock dal = SyncFactory.GetExtractStock(cfg.shopID.ToString());

            List<RaldalinExtractStock> isNeedPushZeroStocks = new List<RaldalinExtractStock>();
            do
            {
                List<RaldalinExtractStock> erplist = list.Skip((pageindex - 1) * pagesize).Take(pagesize)?.ToList();
                if (erplist == null || !erplist.Any()) break;
                //1.获取需要分享的商品推送-不需要分享的商品，设置状态为分享完成
                //2.[设置需要分享的商品，并将推送的结果保存到数据库]
                var ruleEnableList = erplist.Where(n => n.IsNeedShare).ToList();
                if (ruleEnableList.Any())
                {
                    // Shareable rows on a page are pushed in one call. A null response, a non-zero
                    // code or a result of "false" stores them with status -1 and the API message;
                    // otherwise they are stored with status 0.
                    var resultApi = PushEcShopStock(sdk, dal, cfg, ruleEnableList);
                    int result = 0;
                    string message = string.Empty;
                    if (resultApi == null || resultApi.code != 0 || resultApi.result == "false")
                    {
                        result = -1;
                        message = resultApi?.message;
                    }
                    AddRaldalinEcShopStock(db, dal, ruleEnableList, result, message);
                }

                var ruleDisableList = erplist.Where(n => !n.IsNeedShare).ToList();

                // Excluded rows are stored with status 1 without calling the API. Those flagged
                // IsNeedPostZero are held until every page has been processed.
                if (ruleDisableList.Any())
                {
                    //不能分享的库存数据，直接保存到本地
                    AddRaldalinEcShopStock(db, dal, ruleDisableList, 1, "规则限制无需分享");

                    isNeedPushZeroStocks.AddRange(ruleDisableList.Where(n => n.IsNeedPostZero));
                }

                pageindex++;

                System.Threading.Thread.Sleep(10);
            } while (list != null && list.Count > 0);

            // The zero-quantity push runs once, after all pages, and does nothing when no row was
            // collected.
            beginToPostZero(cfg, db, sdk, dal, isNeedPushZeroStocks);
        }

        /// <summary>
        /// Collected rows are pushed in one API call, not paged. Each row is changed in place:
        /// blank fields get "-" and Qty becomes 0. The same objects, already stored with status 1,
        /// are then stored again with this push's result.
        /// </summary>
        private static void beginToPostZero(RaldalinConfig cfg, IDataBase db, RaldalinServiceAPI sdk, IExtractStock dal, List<RaldalinExtractStock> isNeedPushZeroStocks)
        {
            if (!isNeedPushZeroStocks.Any()) return;
            foreach (var stock in isNeedPushZeroStocks)
            {
                checkDeleteStockNullInfo(stock);
                stock.Qty = 0;
            }

            int isSycnResult = 0;
            string message = string.Empty;
            var stockResponse = PushEcShopStock(sdk, dal, cfg, isNeedPushZeroStocks);
            if (stockResponse == null || stockResponse.code != 0 || stockResponse.result == "false")
            {
                isSycnResult = -1;
                message = stockResponse?.message;
            }
            AddRaldalinEcShopStock(db, dal, isNeedPushZeroStocks, isSycnResult, message);
        }

        /// <summary>
        /// A null, empty or all-space UnitName, ErpProductNo or WarehouseNo becomes "-"; for
        /// example, " " becomes "-" and "A1" is left unchanged.
        /// </summary>
        public static void checkDeleteStockNullInfo(RaldalinExtractStock stock)
        {
            stock.UnitName = stock.UnitName ?? "";
            if (stock.UnitName.Trim() == "")
            { stock.UnitName = "-"; }

            stock.ErpProductNo = stock.ErpProductNo ?? "";
            if (stock.ErpProductNo.Trim() == "")
            { stock.ErpProductNo = "-"; }

            stock.WarehouseNo = stock.WarehouseNo ?? "";
            if (stock.WarehouseNo.Trim() == "")
            { stock.WarehouseNo = "-"; }
        }

        /// <summary>
        /// Fetches up to 200 pages of 20 rows, then pushes and stores every row in slices of 20
        /// with status 0 or -1; no row is excluded by share rules on this path.
        /// </summary>
        public void PostToEcShop(RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            int shopId = cfg.shopID;
            IExtractStock dal = SyncFactory.GetExtractStock(shopId.ToString());
            ExtractQueryPageParam queryParam = new ExtractQueryPageParam();
            queryParam.shopId = cfg.shopID;
            queryParam.cfg = cfg;
            queryParam.pageIndex = 1;
            queryParam.pageSize = 20;

            List<RaldalinExtractStock> erpList = new List<RaldalinExtractStock>();

            PageResult<List<RaldalinExtractStock>> pageRes = new PageResult<List<RaldalinExtractStock>>();
            //maxPagesize, pageindex大于pagecount时结束
            do
            {
                pageRes = dal.GetExtractStockCan(db, queryParam);

                if (pageRes != null && pageRes.data != null && pageRes.data.Count > 0)
                    erpList.AddRange(pageRes.data);
                else
                    break;

                // The index is checked after it is incremented, so at most pages 1 to 200 are
                // read, which is up to 4000 rows.
                queryParam.pageIndex++;

                System.Threading.Thread.Sleep(10);
            } while (queryParam.pageIndex <= 200 && queryParam.pageIndex <= pageRes.pageCount);

            int pageindex = 1;

            var sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            shopId = cfg.shopID;
            dal = SyncFactory.GetExtractStock(shopId.ToString());
            do
            {
                // As in StartPostToServer, the loop ends only when a slice comes back empty.
                List<RaldalinExtractStock> list = erpList.Skip((pageindex - 1) * queryParam.pageSize).Take(queryParam.pageSize)?.ToList();
                if (list == null || !list.Any()) break;
                /*1.获取需要分享的商品推送
                 *2.并将推送的结果保存到数据库
                 */
                var response = PushEcShopStock(sdk, dal, cfg, list);
                int result = 0;
                string message = string.Empty;
                if (response == null || response.code != 0 || response.result == "false")
                {
                    result = -1;
                    message = response?.message;
                }
                AddRaldalinEcShopStock(db, dal, list, result, message);

                pageindex++;

                System.Threading.Thread.Sleep(10);
            } while (erpList != null && erpList.Count > 0);
        }

        /// <summary>
        /// The request dictionary is built inside the lambda passed to ReRequestMethodCoreAPI with
        /// 3, so it is rebuilt on every call of the lambda. A null HTTP response is raised as an
        /// exception instead of being returned.
        /// </summary>
        public static CoreAPIResult PushEcShopStock(RaldalinServiceAPI sdk, IExtractStock dal, RaldalinConfig cfg, List<RaldalinExtractStock> extractStock)
        {
            return ReRequestMethodCoreAPI(() =>
            {
                Dictionary<string, string> dicApiParams = dal.GetAddExtractStock(cfg, extractStock);
                var response = sdk.AddExtractStock(dicApiParams);
                if (response == null)
                { throw new Exception("http 请求异常"); }
                return response;
            }, 3
            );
        }

        /// <summary>
        /// Within this class, isSync is 0 for a successful push, -1 for a failed push, and 1 for
        /// rows excluded by the rules.
        /// </summary>
        private static void AddRaldalinEcShopStock(IDataBase db, IExtractStock dal, List<RaldalinExtractStock> list, int isSync, string message)
        {
            dal.AddRaldalinEcShopStock(db, list, isSync, message);
        }

        /// <summary>
        /// Sends only the totals TotalQty and RowLines of the shop's extracted stock, and makes no
        /// call when no totals exist. The JSON is AES-encrypted with appSecret and appKey and sent
        /// with IsEncrypt set to "1". Any exception is swallowed, so callers never see a failure.
        /// </summary>
        internal static void PushStockInfoTotal(ExtractDataDal extractDataDal, IDataBase db, RaldalinConfig cfg)
        {
            var entity = extractDataDal.TotalRaldalinExtractStockInfo(db, cfg.shopID);
            if (entity == null) return;

            try
            {
                var m = new { TotalQty = entity.TotalQty, RowLines = entity.RowLines };
                var s = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                Dictionary<string, string> dicParams = new Dictionary<string, string>{
                { "IsEncrypt","1"},
                {"stockInfo",EncryptHelper.EncryptAES(m.GetJsonByObj(),cfg.appSecret,cfg.appKey) },
                };
                s.WarningStockTotal(dicParams);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every message is written at Error level with the shop ID in the caption, including the
        /// "already running" notice. A stack trace is added only when an exception is passed.
        /// </summary>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            var logger = LogHelper.GetLogger();
            logger.Caption = "Winform服务之SyncGetExtractStock出错 shop:" + cfg.shopID.ToString();
            logger.Content.AppendNewLine(msg);
            if (ex != null)
                logger.WriteTraceLog(ex);
            logger.WriteLog(LogType.Error);
        }
    }
}
