/*
 * Pushes a shop's unsynced base prices (market, sale and cost price plus unit) from the local
 * database to the mall in batches, and writes each item's outcome back. TimeCallBack uses a
 * per-shop flag in SyncTag to keep runs from overlapping. When multiple account sets are open it
 * hands off to SyncProductBasePriceMulti; otherwise it calls SyncData. SyncData picks FastUpload,
 * which reads up to 20 pages of 50 and queues each page on the thread pool, or NormalUpload, which
 * reads one page. Both end in PostToServer, which flattens SKU children, posts groups of 10 and
 * records per-item success or failure.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 基础价格同步小任务
    /// </summary>
    public class SyncProductBasePrice : BaseServiceWork
    {
        /// <summary>
        /// Base-price sync job for one shop, run on a timer with an RaldalinConfig as its state
        /// object.
        /// </summary>
        public SyncProductBasePrice(object _data)
            : base(_data)
        {

        }

        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;
            // If a run for this shop is already marked in progress, the tick is skipped. The flag
            // is set just below and cleared in finally, so an exception still releases it.
            if (SyncTag.getSyncBasePriceState(raldalinConfig.shopID))
                return;

            try
            {
                SyncTag.setSyncBasePriceState(true, raldalinConfig.shopID);

                var db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                // 判断是否开启了多帐套
                if (MultiHelper.IsOpenMultiByShopId(raldalinConfig.shopID))
                {
                    // With multiple account sets open, the whole run goes to
                    // SyncProductBasePriceMulti and the single-database path below is not used.
                    var task = new SyncProductBasePriceMulti(raldalinConfig);
                    task.TimeCallBack(raldalinConfig);
                }
                else
                {
                    SyncData(db, raldalinConfig);
                }

            }
            catch (Exception ex)
            {

                // Exceptions are logged against the shop and not rethrown.
                this.WriteLog(raldalinConfig, "同步基础价格", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncBasePriceState(false, raldalinConfig.shopID);
            }
        }


        protected void SyncData(IDataBase db, RaldalinConfig raldalinConfig)
        {
            int shopID = raldalinConfig.shopID;

            // 同步基础价格
            // 查商城调价的商品
            IPrice price = SyncFactory.GetPrice(raldalinConfig.shopID.ToString());
            // The FastSyncProductCatalog setting switches between the paged thread-pool upload and
            // a single-page upload.
            if (RaldalinSettingHelper.IsOpen(raldalinConfig, EnumIdentification.FastSyncProductCatalog))
            {
                // 快速批量处理
                FastUpload(db, shopID, raldalinConfig, price);
            }
            else
            {
                // 常规批量流程
                NormalUpload(db, shopID, raldalinConfig, price);
            }

        }

        private void FastUpload(IDataBase db, int shopID, RaldalinConfig raldalinConfig, IPrice price)
        {
            QueryPageParam para = new QueryPageParam();
            para.pageSize = 50;
            para.pageIndex = 1;
            para.dicWhere = new Dictionary<string, string>();

            List<List<RaldalinProductRelations>> groupTask = new List<List<RaldalinProductRelations>>();

            int count = 1;
            const int maxPageIndex = 20; //限制最大页面为20, 如果这次同步没做完，下次定期启动任务同步会自动补全处理的
            // Reads at most 20 pages of 50, so up to 1000 records per run. With pageCount 30 the
            // loop stops after page 20, because pageIndex 21 fails the maxPageIndex test.
            do
            {
                var data = price.GetUnSyncProductPrice(db, raldalinConfig, para);
                var list = data.data;
                // Null pages are not kept; empty ones are, and those are filtered out below.
                if (list != null)
                {
                    groupTask.Add(list);
                }
                // The page count from the latest query decides when the loop ends. It continues
                // while the next index is at most pageCount, so with pageCount 3, pages 1 to 3 are
                // read.
                count = data.pageCount;
                para.pageIndex++;

            } while (para.pageIndex <= count && para.pageIndex <= maxPageIndex);

            foreach (var item in groupTask)
            {
                if (item != null && item.Count > 0)
                {
                    // Each non-empty page is posted from its own thread-pool work item with its
                    // own database handle. The method returns after queueing without waiting for
                    // them. Each work item sets the shop's base-price flag while it runs and
                    // clears it when done.
                    ThreadPool.QueueUserWorkItem(x_ =>
                    {
                        try
                        {
                            SyncTag.setSyncBasePriceState(true, raldalinConfig.shopID);
                            IDataBase _db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
                            PostToServer(_db, item, raldalinConfig);
                            Thread.Sleep(30);
                        }
                        catch (Exception ex)
                        {
                            // The log caption carries the number of collected pages, not the index
                            // of this page.
                            this.WriteLog(raldalinConfig, "同步基础价格--Fast-" + groupTask.Count().ToString(), ex.Message, ex);
                        }
                        finally
                        {
                            SyncTag.setSyncBasePriceState(false, raldalinConfig.shopID);
                        }
                    });
                }
            }
        }
        private void NormalUpload(IDataBase db, int shopID, RaldalinConfig raldalinConfig, IPrice price)
        {
            QueryPageParam para = new QueryPageParam();
            para.pageSize = 50;
            para.pageIndex = 1;
            para.dicWhere = new Dictionary<string, string>();
            // isSyncTask is set only on this path; FastUpload leaves it at its default.
            para.isSyncTask = true;// 任务里面的查询标识

            // Only one page of up to 50 records is read in this call.
            var data = price.GetUnSyncProductPrice(db, raldalinConfig, para).data;
            if (data != null && data.Count > 0)
            {
                WriteLog("获取信息");
                PostToServer(db, data, raldalinConfig);
            }
        }

        /// <summary>
        /// 推送数据至服务端
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pricelist"></param>
        /// <param name="raldalinConfig"></param>
        protected virtual void PostToServer(IDataBase db, List<RaldalinProductRelations> pricelist, RaldalinConfig raldalinConfig)
        {
            // Null or empty input returns before any DAL or API object is created.
            if (pricelist == null || pricelist.Count == 0)
            {
                return;
            }

            //拼接平铺List
            List<RaldalinProductRelations> allList = new List<RaldalinProductRelations>();
            // Flattens the list. Each relation is kept, and for each entry in its items, a Copy of
            // the parent carrying that child's EcShopSkuID is appended. One relation with 2 items
            // therefore yields 3 entries.
            pricelist.ForEach(i =>
            {
                allList.Add(i);
                i.items?.ForEach(j =>
                {
                    RaldalinProductRelations raldalin = i.Copy<RaldalinProductRelations>();
                    raldalin.EcShopSkuID = j.EcShopSkuID;
                    allList.Add(raldalin);
                });
            });

            RaldalinDal dal = new RaldalinDal();

            // bErro records whether any entry in any batch failed; a single failure notice is sent
            // after all batches.
            bool bErro = false;

            int _pageIndex = 1;
            int _pageSize = 10;

            while (true)
            {

                // Batches of 10 by offset. With 23 entries, pages 1 to 3 give 10, 10 and 3
                // entries, and page 4 is empty and ends the loop.
                var copyAllList = allList.Skip((_pageIndex - 1) * _pageSize).Take(_pageSize).ToList();
                if (copyAllList == null || !copyAllList.Any())
                {
                    break;
                }

                List<Dictionary<string, string>> data = new List<Dictionary<string, string>>();

                for (int i = 0, max = copyAllList.Count; i < max; i++)
                {
                    RaldalinProductRelations item = copyAllList[i];
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para["productID"] = item.EcShopProductID.ToString();
                    para["skuId"] = item.EcShopSkuID.ToString();
                    // Negative prices are sent as empty strings; zero and above are sent as their
                    // string value.
                    para["mktPrice"] = item.MktPrice < 0 ? "" : item.MktPrice.ToString();
                    para["price"] = item.Price < 0 ? "" : item.Price.ToString();
                    para["cost"] = item.CostPrice < 0 ? "" : item.CostPrice.ToString();
                    // Unit is sent empty when PriceSyncType is 主份 or the item has no unit;
                    // otherwise it is trimmed. The same expression is used to match the response
                    // below, so the two must stay in step.
                    para["unit"] = raldalinConfig.PriceSyncType == PriceSyncTypeEnum.主份 || string.IsNullOrWhiteSpace(item.unit) ? "" : item.unit.Trim();
                    data.Add(para);
                }

                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic["prices"] = data.GetJsonByObj();
                // One BatchUpdatePrice call per batch, with the batch serialized as JSON under the
                // prices key.
                CoreAPIResult<List<UpdateProductResult>> result = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken, raldalinConfig.shopID).BatchUpdatePrice(dic);
                foreach (var item in copyAllList)
                {
                    item.shopID = raldalinConfig.shopID;
                    // A response entry matches only when both skuID and the computed unit equal
                    // this item's. A null result or result list means no match.
                    UpdateProductResult sku = result?.result?.Find(i => i.skuID == item.EcShopSkuID.ToString() && i.unit == (raldalinConfig.PriceSyncType == PriceSyncTypeEnum.主份 || string.IsNullOrWhiteSpace(item.unit) ? "" : item.unit.Trim()));

                    if (sku == null)
                    {
                        // Unmatched items get the API's message, or a default text, and state 0.
                        item.remark = result?.message ?? "单位关系不正确或者商城商品已不存在";
                        item.state = "0";
                        bErro = true;
                    }
                    else
                    {
                        // Success needs state 1 and an empty message. Anything else is recorded as
                        // a failure with the returned message.
                        if (string.IsNullOrWhiteSpace(sku.message) && sku.state == "1")
                        {
                            item.remark = "";
                            item.state = "1";
                        }
                        else
                        {
                            item.remark = sku.message;
                            item.state = "0";
                            bErro = true;
                        }
                    }

                    // Each item's state and remark are saved through SetProductPrice as soon as
                    // its batch is answered, whether it succeeded or not.
                    dal.SetProductPrice(db, item, raldalinConfig.shopID);
                }

                _pageIndex += 1;
            }

            if (bErro)
            {
                MsgPushHelper.instance(raldalinConfig).SendBasePriceFail("");
            }
        }
    }
}
