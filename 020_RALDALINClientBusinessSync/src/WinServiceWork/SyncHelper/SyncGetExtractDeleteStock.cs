/*
 * Removes stock records marked for deletion for one shop. A timer callback runs doWork under a
 * per-shop busy flag. doWork reads the pending delete rows through the shop's IExtractStock, sets
 * each row's ShareStatus, and passes the list to BeginToPost. BeginToPost sends the rows to the
 * server in pages of 50 and deletes a page through the same IExtractStock once its post succeeds
 * or it holds nothing to post, after which a stock total is pushed unless a shop setting disables
 * it. RemoveServiceExtratStocks is a separate single call that asks the server to clear its
 * extracted stock for a redo.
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步删除库存
    /// </summary>
    public class SyncGetExtractDeleteStock : BaseServiceWork
    {
        public SyncGetExtractDeleteStock(Object obj)
            : base(obj)
        {
        }
        /// <summary>
        /// 是否需要spring api 的日志报错
        /// </summary>
        protected override bool isUploadErrorLog
        {
            get { return true; }
        }

        /// <summary>
        /// 同步时回调
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            var cfg = (RaldalinConfig)obj;
            // The flag is per shop, so a second tick for the same shop logs and returns while a
            // run is still going, and other shops are not blocked.
            if (SyncTag.getSyncExtractGetDelStockState(cfg.shopID))
            {
                writelog("已有 GetExtractDeleteStock 队列在队列在处理数据", cfg);
                return;
            }

            try
            {
                // The flag is set before any work and cleared in finally, so an exception from
                // doWork cannot leave the shop locked out of later ticks.
                SyncTag.setSyncExtractGetDelStockState(true, cfg.shopID);
                CheckShareTimeSpan(cfg.shopID);
                // When the shop's IExtractStock reports isDescExecDeleteTask as true, doWork is
                // skipped for this tick, but the completion message is still logged.
                bool isDescDeleteTask = SyncFactory.GetExtractStock(cfg.shopID.ToString()).isDescExecDeleteTask;
                if (!isDescDeleteTask)
                {
                    doWork(cfg);
                }
                SyncTag.setSyncExtractGetDelStockState(false, cfg.shopID);

                writelog("ExtractDeleteStock 执行完成", cfg);
            }
            catch (Exception ex)
            {
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractGetDelStockState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// TimeCallBack calls this with isWriteLog false. When isWriteLog is true, progress lines
        /// are also written to the shop's redo status file, including the count of rows found.
        /// </summary>
        public void doWork(RaldalinConfig cfg, bool isWriteLog = false)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            IExtractStock dal = SyncFactory.GetExtractStock(cfg.shopID.ToString());
            ExtractDataDal extractDal = new ExtractDataDal();

            QueryPageParam queryParam = new QueryPageParam();
            queryParam.shopId = cfg.shopID;

            List<RaldalinExtractDeleteStockInfo> list = dal.GetDeleteStockInfo(db, queryParam);

            var wareHouseInfo = list.FirstOrDefault();
            // Only the first row is inspected. If it has an ErpWarehouseId, every row is treated
            // as shareable; if it has none, or the list is empty, each row is checked against the
            // shop's share rules instead.
            if (wareHouseInfo == null || wareHouseInfo.ErpWarehouseId.IsNullOrEmpty())
            {
                ErpShareProductRulesNew rule = extractDal.GetErpShareConfigSetting(db, cfg);
                FilterExractStock(cfg, extractDal, rule, list);
            }
            else
            {
                // ShareStatus 1 is the value BeginToPost uses to pick the rows it sends to the
                // server.
                list.ForEach(n => n.ShareStatus = 1);
            }
            if (isWriteLog)
            {
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, String.Format("共检测到 {0} 需要删除的库存", list.Count), false);
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "开始 向服务器提交 删除的库存", false);
            }
            BeginToPost(cfg, db, dal, list);

            // The stock total is pushed only when the shop setting IsDisableWarningStockTotal
            // converts to 0. It runs after the deletes, even when the list was empty.
            if (WebConfigHelper.GetShopAppSettings(cfg.shopID.ToString(), "IsDisableWarningStockTotal").ToInt32IfNull() == 0)
            {
                SyncGetExtractStock.PushStockInfoTotal(extractDal, db, cfg);
            }

            if (isWriteLog)
            {
                ExtractRedoHelper.WriteRedoStatusFile(cfg.shopID, "向服务器提交 删除的库存  -  结束", false);
            }
        }
        /// <summary>
        /// 筛选不符合匹配条件的 库存信息 并记录 分享状态
        /// </summary>      
        internal static void
            FilterExractStock(RaldalinConfig ecShopcfg, ExtractDataDal dal,
            ErpShareProductRulesNew rule, List<RaldalinExtractDeleteStockInfo> raldalinExtractlist)
        {
            // An empty list returns here, so the product keyword lookup is skipped.
            if (!raldalinExtractlist.Any())
            {
                return;
            }
            //获取所有产品关键字
            BIBillGetDesensitizeDataResult reslut = dal.GetEcShopProductKeywords(ecShopcfg);
            // The keyword result is fetched once and shared by all rows. Each row's ShareStatus
            // becomes the integer value of the status CheckShareStatus returns, and the message,
            // matched rule and warning outputs are discarded.
            foreach (var item in raldalinExtractlist)
            {
                string consoleAPIMessage;
                EnumShareRuleType matchRule;
                EnumWarningType warningType;
                string warningMsg;
                item.ShareStatus = (int)dal.CheckShareStatus(new ShareFilterParams
                {
                    StandardBlackProductKeywords = reslut.blackList,
                    StandardProductKeywords = reslut.result,
                    shopId = ecShopcfg.shopID,
                    rule = rule,
                    erpProductId = item.ErpProductId,
                    erpProductCode = item.ErpProductNo,
                    erpBrandName = item.ErpProductBrandName,
                    erpProductName = item.ErpProductName,
                    erpProductCategoryId = item.ErpProductCategoryId
                }, out consoleAPIMessage, out matchRule, out warningType, out warningMsg);
            }
        }

        /// <summary>
        /// 处理没有提交的库存
        /// </summary>
        private void BeginToPost(RaldalinConfig cfg, IDataBase db, IExtractStock dal, List<RaldalinExtractDeleteStockInfo> list)
        {
            // Pages are taken from the in-memory list. With 120 rows, page 1 is rows 0 to 49, page
            // 2 is 50 to 99, page 3 is 100 to 119, and page 4 is empty, which ends the loop.
            int pageIndex = 1;
            int pageSize = 50;
            List<RaldalinExtractDeleteStockInfo> subList;
            do
            {
                subList = list.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
                // The do-while condition stays true for any non-empty list, so this break is what
                // ends the loop. An empty list breaks on the first pass.
                if (subList == null || !subList.Any())
                {
                    break;
                }
                subList.ForEach(ite => SyncGetExtractStock.checkDeleteStockNullInfo(ite));
                bool postSuccess = false;
                // Only rows with ShareStatus 1 are sent, but the delete below covers the whole
                // page, so rows that failed the share check are removed without being sent.
                if (subList.Count(n => n.ShareStatus == 1) > 0)
                {
                    var items = subList.Where(n => n.ShareStatus == 1)
                        .ToList();
                    postSuccess = PushRaldalinExtractDelStocks(cfg, items);
                }
                else
                {
                    postSuccess = true;//备注 ：如果该批次 没有一条需要提交，则表示该批次不需要向服务器提交记录，也同时判断该批次已经提交
                }
                if (postSuccess)
                {
                    // If the post fails, the page is not deleted through dal, and the loop still
                    // moves on to the next page.
                    dal.DeleteRaldalinExtractStockInfo(db, cfg.shopID, subList);   //需要删除的批次数据 
                }
                pageIndex++;
                Thread.Sleep(10);
            }
            while (list != null && list.Count > 0);
        }

        /// <summary> 上传回传到 服务器 </summary>
        private bool PushRaldalinExtractDelStocks(RaldalinConfig cfg, List<RaldalinExtractDeleteStockInfo> items)
        {
            // The lambda rebuilds the service and the request parameters on each call. A null
            // response is turned into an exception, while a response with result false is logged
            // and returned as is; ReRequestMethodCoreAPI is given 3 as its count.
            var apiRes = ReRequestMethodCoreAPI(() =>
            {
                RaldalinServiceAPI service = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                var settingDic = SyncFactory.GetExtractStock(cfg.shopID.ToString())
                    .GetDelExtractStockParam(cfg, items);
                var response = service.PushDelExtractStocks(settingDic);
                if (response == null)
                {
                    throw new Exception("http 请求异常");
                }
                if (!response.result)
                {
                    writelog("未成功提交删除的库存", cfg);
                }
                return response;
            }, 3);

            // The page counts as posted only when the returned result is true.
            return apiRes.result;
        }

        /// <summary>
        /// 重新抽取时，清除服务器上的数据
        /// </summary>        
        public bool RemoveServiceExtratStocks(RaldalinConfig cfg, ErpExtractRedoParam items)
        {
            // Unlike the paged push, this call is not wrapped in ReRequestMethodCoreAPI. A false
            // result is logged and returned to the caller.
            RaldalinServiceAPI service = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var settingDic = SyncFactory.GetExtractStock(cfg.shopID.ToString())
                 .GetRemoveServiceExtratStocksParam(cfg, items);
            CoreAPIResult<bool> response = service.RemoveServiceExtratStocks(settingDic);
            if (response.result == false)
            {
                writelog("重抽逻辑，清除服务器上的数据", cfg);
            }
            return response.result;
        }


        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            var blog = LogHelper.GetLogger();
            // Every message, including the completion note from TimeCallBack, is written as an
            // ErrorLog entry under a caption carrying the shop id. The exception trace is added
            // only when an exception is passed.
            blog.Caption = "Winform服务之 SyncGetExtractDeleteStock 出错 shop:" + cfg.shopID;
            blog.Content.AppendNewLine(msg);
            if (ex != null)
            {
                blog.WriteTraceLog(ex);
            }
            blog.WriteLog(LogType.ErrorLog);
        }
    }
}
