/*
 * Finds store IDs that the shop's local data still links to a mall customer but that the mall
 * reports as removed, then logically deletes those links. TimeCallBack guards each shop with a
 * SyncTag flag, so an overlapping run for the same shop logs and returns. A run gets all linked
 * IDs through the customer handler from SyncFactory and passes them to GetDeletedStoreIdList. That
 * method queries the API in pages of 100 on parallel tasks and keeps the IDs reported with
 * IsExists equal to 0. The deletion itself is queued on the thread pool, and the callback returns
 * without waiting for it.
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
    /// 同步商城已删除的往来单位
    /// 
    /// </summary>
    public class SyncGetEcDeleteCustomer : BaseServiceWork
    {
        public SyncGetEcDeleteCustomer(object _data) : base(_data)
        {
        }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // A previous run for this shop is still marked active, so this tick only logs and
            // returns.
            if (SyncTag.getSyncGetEcDeleteCustomer(cfg.shopID))
            {
                writelog("已有获取商城已删除往来单位队列在运行", cfg);
                return;
            }
            try
            {
                // The flag is set before any work starts, and the finally block clears it on every
                // exit path, including exceptions.
                SyncTag.setSyncGetEcDeleteCustomer(true, cfg.shopID);

                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                var customer = SyncFactory.GetCustomer(cfg.shopID.ToString());

                int shopId = cfg.shopID;
                var customerIdList = customer.GetAllEcShopStoreId(db, shopId);

                var deletedSkuIdList = GetDeletedStoreIdList(db, customerIdList, cfg);

                // Nothing awaits this work item, so its exceptions are caught and logged inside
                // the lambda. The flag is cleared without waiting for it.
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    try {
                        customer.LogicDeleteRaldalinCustomerRelationByEcShopStoreId(db, cfg.shopID, deletedSkuIdList);
                    }
                    catch(Exception err) {
                        writelog(err.Message, cfg, err);
                    }
                });

                SyncTag.setSyncGetEcDeleteCustomer(false, cfg.shopID);
            }
            catch (Exception err)
            {
                writelog(err.Message, cfg, err);
            }
            finally
            {
                SyncTag.setSyncGetEcDeleteCustomer(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 获取商城已删除的往来单位Id列表
        /// </summary>
        public List<int> GetDeletedStoreIdList(IDataBase db, List<int> customerIdList, RaldalinConfig cfg)
        {
            List<int> result = new List<int>();

            // A null or empty input returns an empty list without calling the API.
            if (customerIdList == null || !customerIdList.Any())
            {
                return result;
            }
            // Example: 250 IDs give pages of 100, 100 and 50. The fourth Skip yields nothing and
            // ends the loop, so three tasks run.
            int curPageNo = 1;
            int pageSize = 100;

            var goodsIdListTaskList = new List<Task<List<ProductGetObjectExistsResult>>>();

            while (true)
            {
                var pageCustomerIdList = customerIdList.Skip((curPageNo - 1) * pageSize).Take(pageSize)?.ToList();
                if (pageCustomerIdList == null || !pageCustomerIdList.Any())
                {
                    break;
                }

                // Each page list is passed in as the task's state object, so each task reads its
                // own page. The page is sent as a comma-joined CustomerIds string.
                var goodsIdListTask = ThreadHelper.StartNew((o) => {
                    List<int> innerStoreIdList = o as List<int>;
                    var paramdictionary = new Dictionary<string, string>();
                    paramdictionary.Add("CustomerIds", innerStoreIdList.ToJoinString(','));
                    var res = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).GetCustomerExists(paramdictionary);
                    // A failed or empty reply makes this page's task return null, so the page
                    // contributes no entries.
                    if (res == null || res.code != 0 || res.result == null)
                    {
                        return null;
                    }
                    return res.result;
                }, pageCustomerIdList);

                goodsIdListTaskList.Add(goodsIdListTask);

                ++curPageNo;
            }

            var allTask = goodsIdListTaskList.ToArray();
            // WaitAll blocks until every page is done. If any task faulted, it throws an
            // AggregateException, which reaches TimeCallBack's catch.
            Task.WaitAll(allTask);

            var allGoodsIdResults = new List<ProductGetObjectExistsResult>();

            foreach (Task<List<ProductGetObjectExistsResult>> pageTask in goodsIdListTaskList)
            {
                if (pageTask?.Result != null && pageTask.Result.Any())
                {
                    allGoodsIdResults.AddRange(pageTask.Result);
                }
            }

            // An ID counts as deleted only when some reply lists it with IsExists 0. IDs missing
            // from every reply, for example those on a failed page, are kept.
            if (allGoodsIdResults.Any())
            {
                foreach (var skuId in customerIdList)
                {
                    // Each ID is found with a linear search over all results, and the first match
                    // wins if the API returned the same ID twice.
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
        /// Writes an Error-level log entry whose caption carries the shop ID, and adds a stack
        /// trace when an exception is given.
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
