/*
 * Finds storage IDs that the shop's local data still links to a mall warehouse but that the mall
 * reports as removed, then logically deletes those warehouse links. TimeCallBack keeps a per-shop
 * SyncTag flag, so an overlapping run for the same shop logs and returns. A run reads all linked
 * storage IDs through the stock handler from SyncFactory and passes them to
 * GetDeletedStorageIdList. That method asks the API in pages of 100, one parallel task per page,
 * and keeps the IDs marked with IsExists 0. The logical delete then runs on a thread-pool thread,
 * and the callback does not wait for it.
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
    /// 同步商城已删除的仓库
    /// 
    /// </summary>
    public class SyncGetEcDeleteStorage : BaseServiceWork
    {
        public SyncGetEcDeleteStorage(object _data) : base(_data)
        {
        }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // The flag shows a run for this shop is still active, so the tick is logged and
            // skipped.
            if (SyncTag.getSyncGetEcDeleteStorage(cfg.shopID))
            {
                writelog("已有获取商城已删除仓库队列在运行", cfg);
                return;
            }
            try
            {
                // The flag is set first, and the finally block resets it on every way out, so a
                // thrown exception does not leave the shop blocked.
                SyncTag.setSyncGetEcDeleteStorage(true, cfg.shopID);

                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                var stock = SyncFactory.GetStock(cfg.shopID.ToString());

                int shopId = cfg.shopID;
                var stroageIdList = stock.GetAllEcShopStorageId(db, shopId);

                var deletedSkuIdList = GetDeletedStorageIdList(db, stroageIdList, cfg);

                // This work item is not awaited, so its own try/catch is the only place its errors
                // are logged. The flag is reset without waiting for it.
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    try {
                        stock.LogicDeleteRaldalinStorageRelationByEcShopStorageId(db, cfg.shopID, deletedSkuIdList);
                    }
                    catch(Exception err) {
                        writelog(err.Message, cfg, err);
                    }
                });

                SyncTag.setSyncGetEcDeleteStorage(false, cfg.shopID);
            }
            catch (Exception err)
            {
                writelog(err.Message, cfg, err);
            }
            finally
            {
                SyncTag.setSyncGetEcDeleteStorage(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 获取商城已删除的仓库Id列表
        /// </summary>
        public List<int> GetDeletedStorageIdList(IDataBase db, List<int> stroageIdList, RaldalinConfig cfg)
        {
            List<int> result = new List<int>();

            // A null or empty storage list returns an empty result immediately, with no API
            // traffic.
            if (stroageIdList == null || !stroageIdList.Any())
            {
                return result;
            }
            // Example: 101 storage IDs give one page of 100 and one of 1. The third Skip returns
            // nothing and breaks the loop.
            int curPageNo = 1;
            int pageSize = 100;

            var goodsIdListTaskList = new List<Task<List<ProductGetObjectExistsResult>>>();

            while (true)
            {
                var pageStroageIdList = stroageIdList.Skip((curPageNo - 1) * pageSize).Take(pageSize)?.ToList();
                if (pageStroageIdList == null || !pageStroageIdList.Any())
                {
                    break;
                }

                // Each task gets its page as the state argument and sends it as a comma-joined
                // StorageIds string to GetStroageExists.
                var goodsIdListTask = ThreadHelper.StartNew((o) => {
                    List<int> innerStoreIdList = o as List<int>;
                    var paramdictionary = new Dictionary<string, string>();
                    paramdictionary.Add("StorageIds", innerStoreIdList.ToJoinString(','));
                    var res = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetStroageExists(paramdictionary);
                    // A null reply, a non-zero code or a null result makes the page yield null, so
                    // its IDs get no entries.
                    if (res == null || res.code != 0 || res.result == null)
                    {
                        return null;
                    }
                    return res.result;
                }, pageStroageIdList);

                goodsIdListTaskList.Add(goodsIdListTask);

                ++curPageNo;
            }

            var allTask = goodsIdListTaskList.ToArray();
            // WaitAll blocks until all pages finish. If any task faulted, it rethrows as an
            // AggregateException that TimeCallBack catches and logs.
            Task.WaitAll(allTask);

            var allGoodsIdResults = new List<ProductGetObjectExistsResult>();

            foreach (Task<List<ProductGetObjectExistsResult>> pageTask in goodsIdListTaskList)
            {
                if (pageTask?.Result != null && pageTask.Result.Any())
                {
                    allGoodsIdResults.AddRange(pageTask.Result);
                }
            }

            // A storage ID is treated as deleted only when the API returned it with IsExists 0.
            // IDs absent from all replies stay linked.
            if (allGoodsIdResults.Any())
            {
                foreach (var skuId in stroageIdList)
                {
                    // Each ID is matched by a linear search, and the first entry with that
                    // ObjectId is used.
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
        /// Writes an Error-level log entry captioned with the shop ID, plus a stack trace when an
        /// exception is supplied.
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
