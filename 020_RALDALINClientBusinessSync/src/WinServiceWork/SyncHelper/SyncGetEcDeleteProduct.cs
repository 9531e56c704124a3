/*
 * Finds mall SKU IDs that the shop's local data still links to a product but that the mall reports
 * as removed, then logically deletes those product links. TimeCallBack checks and sets a per-shop
 * SyncTag flag, so an overlapping run for the same shop logs and returns. A run reads all linked
 * SKU IDs through the product handler from SyncFactory and passes them to GetDeletedSkuIdList.
 * That method checks existence in pages of 100 on parallel tasks. The logical delete is queued on
 * the thread pool, and the callback does not wait for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 
    /// 同步商城已删除的商品
    /// 
    /// </summary>
    public class SyncGetEcDeleteProduct : BaseServiceWork
    {
        public SyncGetEcDeleteProduct(object _data) : base(_data)
        {
        }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // Another run for this shop is still flagged, so this tick logs and returns.
            if (SyncTag.getSyncGetEcDeleteProduct(cfg.shopID))
            {
                writelog("已有获取商城已删除商品队列在运行", cfg);
                return;
            }
            try
            {
                // The flag is set before the database and API work, and the finally block clears
                // it whether the run succeeds or throws.
                SyncTag.setSyncGetEcDeleteProduct(true, cfg.shopID);

                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                var product = SyncFactory.GetProduct(cfg.shopID.ToString());

                int shopId = cfg.shopID;
                var skuIdList = product.GetAllEcShopSkuId(db, shopId);

                var deletedSkuIdList = GetDeletedSkuIdList(db, skuIdList, cfg);

                // Exceptions in this unawaited work item are caught inside it, because nothing
                // else observes them. The flag is cleared without waiting for it.
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    try {
                        product.LogicDeleteRaldalinProductRelationByEcShopSkuId(db, cfg.shopID, deletedSkuIdList);
                    }
                    catch(Exception err) {
                        writelog(err.Message, cfg, err);
                    }
                });

                SyncTag.setSyncGetEcDeleteProduct(false, cfg.shopID);
            }
            catch (Exception err)
            {
                writelog(err.Message, cfg, err);
            }
            finally
            {
                SyncTag.setSyncGetEcDeleteProduct(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 获取商城已删除的商品ID列表
        /// </summary>
        public List<int> GetDeletedSkuIdList(IDataBase db, List<int> skuIdList, RaldalinConfig cfg)
        {
            List<int> result = new List<int>();

            // With no SKU IDs there is nothing to check, so an empty list comes back and the API
            // is not called.
            if (skuIdList == null || !skuIdList.Any())
            {
                return result;
            }
            // Example: 230 SKU IDs give pages of 100, 100 and 30. The next page is empty, which
            // ends the loop after three tasks.
            int curPageNo = 1;
            int pageSize = 100;

            var goodsIdListTaskList = new List<Task<List<ProductGetGoodsExistsResult>>>();

            while (true)
            {
                var pageSkuIdList = skuIdList.Skip((curPageNo - 1) * pageSize).Take(pageSize)?.ToList();
                if (pageSkuIdList == null || !pageSkuIdList.Any())
                {
                    break;
                }

                // The page is handed over as task state rather than captured, and is sent as a
                // comma-joined GoodsIds string to GetGoodsExists.
                var goodsIdListTask = ThreadHelper.StartNew((o) => {
                    List<int> innerstoreIdList = o as List<int>;
                    var paramdictionary = new Dictionary<string, string>();
                    paramdictionary.Add("GoodsIds", innerstoreIdList.ToJoinString(','));
                    var res = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetGoodsExists(paramdictionary);
                    // An API failure or a missing result turns this page's result into null, and
                    // the merge below skips it.
                    if (res == null || res.code != 0 || res.result == null)
                    {
                        return null;
                    }
                    return res.result;
                }, pageSkuIdList);

                goodsIdListTaskList.Add(goodsIdListTask);

                ++curPageNo;
            }

            var allTask = goodsIdListTaskList.ToArray();
            // WaitAll waits for every page. A faulted task makes it throw an AggregateException
            // into TimeCallBack's catch.
            Task.WaitAll(allTask);

            var allGoodsIdResults = new List<ProductGetGoodsExistsResult>();

            foreach (Task<List<ProductGetGoodsExistsResult>> pageTask in goodsIdListTaskList)
            {
                if (pageTask?.Result != null && pageTask.Result.Any())
                {
                    allGoodsIdResults.AddRange(pageTask.Result);
                }
            }

            // Only SKU IDs explicitly returned with IsExists 0 are collected. An ID the API did
            // not mention stays linked.
            if (allGoodsIdResults.Any())
            {
                foreach (var skuId in skuIdList)
                {
                    // Lookup is a linear scan of the merged results, and the first matching entry
                    // decides.
                    var goodsIdResult = allGoodsIdResults.FirstOrDefault(i => i.ObjectId == skuId);
                    if (goodsIdResult != null && goodsIdResult.IsExists == 0)
                    {
                        result.Add(skuId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Logs at Error level with the shop ID in the caption, and adds a trace only when an
        /// exception is passed.
        /// </summary>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "Winform服务之SyncGetOrder出错 shop:" + cfg.shopID.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Error);
        }
    }
}
