/*
 * Downloads audited purchase orders for one shop on a timer and imports them into the local
 * database. Each run takes a per-shop busy flag, builds a time window from the last stored
 * purchase update up to now, and pages through the remote list API. It then writes a batch row
 * recording the window and the downloaded count. If the download succeeded and the row got a valid
 * ID, it stores the raw orders and imports them under that batch ID, writing the import counts
 * back to the row. The flag is cleared in a finally block, so a failed run does not leave the shop
 * marked busy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;

using RALDALIN.Client.Model.MethodResult;

using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK;

using RALDALIN.Client.Model.APIResult;
using ImportProductResult = RALDALIN.Client.Model.MethodResult.ImportProductResult;
using RALDALIN.Client.Business.Sync.CustomEx;


namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 下载采购单
    /// </summary>
    public class SyncAddBuy : BaseServiceWork
    {

        public SyncAddBuy(object _data) : base(_data)
        {

        }
        #region


        /// <summary>
        /// Timer entry point; obj is expected to be the shop's RaldalinConfig, and the cast throws
        /// otherwise.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // A run already in progress for this shop makes this tick do nothing, so two runs
            // don't download the same window.
            if (SyncTag.getSyncBuyBillState(cfg.shopID))
            {
                return;
            }

            try
            {

                #region 采购单
                SyncTag.setSyncBuyBillState(true, cfg.shopID);

                if (cfg.isSyncBuy)
                {
                    RaldalinBuyJobbatch batchModel = getBatch(cfg);
                    BuyResult buyResult = geBuys(batchModel, cfg);

                    // A failed download yields null and a count of 0, yet the batch row below is
                    // still written for the window.
                    int cnt = (buyResult != null) ? (buyResult.buys.Count) : 0;

                    batchModel.DataCount = cnt;
                    // Persists the batch first because the import needs the new row ID; an ID
                    // below 1 skips the import entirely.
                    batchModel = addBatch(cfg, batchModel);

                    if (buyResult != null && batchModel.ID >= 1)
                    {
                        // Raw orders are stored before the import, so they are kept even if
                        // ImportBuy later fails.
                        this.MarkRaldalinOriginalOrder(buyResult.buys, cfg);
                        insertIntoDb(null, buyResult.buys, cfg, batchModel.ID);
                    }
                }

                #endregion
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged rather than rethrown, so the timer keeps firing on later
                // ticks.
                WriteLog(cfg, "同步采购单", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncBuyBillState(false, cfg.shopID);
            }



        }


        /// <summary>
        /// 保存下载订单到本地
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="cfg"></param>
        public void MarkRaldalinOriginalOrder(List<BuyIndexResult> orders, RaldalinConfig cfg)
        {
            // The database is looked up by the shop ID as a string, as in every other method here.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOtherBillOriginDal dal = new RaldalinOtherBillOriginDal();

            dal.AddBuyBillOrigin(db, cfg.shopID, orders);
        }

        /// <summary>
        /// Sets DataCount from the list size and moves EndTime to the latest modifyTime among the
        /// orders, when one can be computed.
        /// </summary>
        private static void SetBachInfo(RaldalinBuyJobbatch batchModel, BuyResult buys)
        {
            if (buys != null)
            {
                int cnt = (buys != null) ? (buys.buys.Count) : 0;

                batchModel.DataCount = cnt;

                DateTime? maxModifyDataTime = (buys.buys?.Max(b => b.modifyTime.ToDateTimeIfNullOrEmpty()));

                if (maxModifyDataTime.HasValue)
                {
                    batchModel.EndTime = maxModifyDataTime.Value;
                }
            }
        }
        /// <summary>
        /// Builds the time window for the next download, reusing the last stored job object if
        /// there is one.
        /// </summary>
        public virtual RaldalinBuyJobbatch getBatch(RaldalinConfig cfg)
        {
            /*
              * 获得最后一次采购单更新为起始时间  
              * 结束时间统一为当前系统时间  
              */
            DateTime tEnd = DateTime.Now;

            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinOtherBillOriginDal origindal = new RaldalinOtherBillOriginDal();
            DateTime tStart = origindal.GetLastUpdateTime(db, cfg.shopID, EOtherBill.BuyBill);

            // Moves one second past the last stored update; for example, a last update at 10:00:00
            // gives a start of 10:00:01, so orders stamped exactly 10:00:00 are not fetched again.
            tStart = tStart.AddSeconds(1);


            RaldalinBuyJobbatchDal buyDal = new RaldalinBuyJobbatchDal();

            RaldalinBuyJobbatch batchModel = buyDal.GetLastJob(db, cfg.shopID);


            if (batchModel == null)
            {
                batchModel = new RaldalinBuyJobbatch();
            }


            // Both bounds are always overwritten, so a reused job keeps only its other fields.
            batchModel.BeginTime = tStart;
            batchModel.EndTime = tEnd;

            return batchModel;
        }

        public RaldalinBuyJobbatch addBatch(RaldalinConfig cfg, RaldalinBuyJobbatch model)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinBuyJobbatchDal jYJobbatch = new RaldalinBuyJobbatchDal();

            // Add returns the new row ID, which is copied onto the model so TimeCallBack can check
            // it.
            int id = jYJobbatch.Add(db, cfg.shopID, model.BeginTime, model.EndTime, model.DataCount);

            model.ID = id;

            return model;
        }







        #endregion
        #region 下载数据





        /// <summary>
        /// Downloads every page of audited purchase orders inside the batch window, 50 per page.
        /// Returns null when any page fails.
        /// </summary>
        protected BuyResult geBuys(RaldalinBuyJobbatch batchModel, RaldalinConfig cfg)
        {
            BuyResult result = new BuyResult();
            result.buys = new List<BuyIndexResult>();
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> dicArgument = new Dictionary<string, string>();
            dicArgument["status"] = "audit";
            // Both bounds are sent to second precision in "yyyy-MM-dd HH:mm:ss" form.
            dicArgument["startTime"] = batchModel.BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
            dicArgument["endTime"] = batchModel.EndTime.ToString("yyyy-MM-dd HH:mm:ss");
            dicArgument["page"] = "1";
            dicArgument["pageSize"] = "50";

            // Page 1 also reports pageCount and total, and these drive the loop below.
            CoreAPIResult<BuyResult> apiResult = api.BuyGetList(dicArgument);


            // A failure on any page aborts the download, so no page of the window is lost.
            if (apiResult.code != 0)
            {
                return null;
            }

            if (apiResult != null && apiResult.code == 0)
            {
                if (apiResult.result.buys != null)
                {
                    result.buys.AddRange(apiResult.result.buys);
                }
            }

            // total comes from the first page only and is not updated by later pages.
            result.total = apiResult.result.total;

            if (apiResult.result.pageCount == 1)
            {
                return result;
            }
            else
            {
                int pageCount = apiResult.result.pageCount;

                // With pageCount 3, pages 2 and 3 are fetched here and appended after page 1's
                // orders, keeping page order.
                for (int i = 2; i <= pageCount; i++)
                {
                    dicArgument["page"] = i.ToString();

                    // Each page uses a new API client built from the same credentials, with only
                    // the page argument changed.
                    apiResult = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID).BuyGetList(dicArgument);
                    if (apiResult != null && apiResult.code == 0)
                    {
                        if (apiResult.result.buys != null)
                        {
                            result.buys.AddRange(apiResult.result.buys);
                        }


                    }
                    else
                    {
                        return null;
                    }
                }

                return result;
            }
        }


        #endregion
        #region 插入数据

        /// <summary>
        /// 插入采购数据
        /// </summary>
        /// <param name="dal"></param>
        /// <param name="buys"></param>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <returns></returns>
        public ImportOrderResult insertIntoDb(IBuy dal, List<BuyIndexResult> buys, RaldalinConfig cfg, int JobbatchId)
        {
            // locker is shared through the base class, so imports that go through it run one at a
            // time.
            lock (locker)
            {
                if (dal == null)
                {
                    // With no importer passed in, one is chosen by the factory for this shop ID.
                    dal = SyncFactory.GetBuy(cfg.shopID.ToString());
                }

                ImportOrderResult result = dal.ImportBuy(cfg, JobbatchId, buys);
                if (result != null)
                {
                    IDataBase db = global::RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
                    RaldalinBuyJobbatchDal buyJobbatchDal = new RaldalinBuyJobbatchDal();

                    // A null import result leaves the batch row without success, fail or exist
                    // counts.
                    buyJobbatchDal.UpdateDownData(db, JobbatchId, result.successCount, result.failCount, result.existCount, cfg.shopID);
                }

                return result;
            }
        }


        #endregion


    }

}
