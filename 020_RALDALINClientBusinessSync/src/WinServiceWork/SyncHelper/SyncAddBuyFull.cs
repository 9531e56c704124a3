/*
 * Runs a full purchase-order sync for one shop each time its timer fires. A per-shop flag in
 * SyncTag stops a run from starting while another is active. Each run builds a batch for a fixed
 * 12-hour window, fetches purchase orders with the inherited geBuys and records the batch with
 * addBatch. Then it marks the fetched orders and stores them.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncAddBuyFull : SyncAddBuy
    {
        public SyncAddBuyFull(object _data)
            : base(_data)
        { }
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;

            // A run already flagged for this shop makes the callback return at once, so
            // overlapping timer ticks never work on the same shop together.
            if (SyncTag.getSyncBuyFullBillState(cfg.shopID)) return;
            try
            {
                // The flag is cleared in the finally block, so an early return or an exception
                // still releases it for the next tick.
                SyncTag.setSyncBuyFullBillState(true, cfg.shopID);
                if (cfg.isSyncBuy)
                {
                    RaldalinBuyJobbatch batch = getBatch(cfg);
                    BuyResult result = geBuys(batch, cfg);
                    // A null result counts as zero orders, and the batch is still recorded with
                    // that count.
                    int count = result != null ? result.buys.Count : 0;
                    batch.DataCount = count;
                    batch = addBatch(cfg, batch);
                    // Marking and inserting only happen when something was fetched and the saved
                    // batch came back with a positive ID.
                    if (result == null || batch.ID < 1) { return; }
                    MarkRaldalinOriginalOrder(result.buys, cfg);
                    insertIntoDb(null, result.buys, cfg, batch.ID);
                }
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "全量同步采购单", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncBuyFullBillState(false, cfg.shopID);
            }
        }
        public override RaldalinBuyJobbatch getBatch(RaldalinConfig cfg)
        {
            // The window ends 30 minutes before now and spans 12 hours; at 14:00 it runs from
            // 01:30 to 13:30.
            DateTime nowtime = DateTime.Now;
            return new RaldalinBuyJobbatch
            {
                BeginTime = nowtime.AddHours(-12).AddMinutes(-30),
                EndTime = nowtime.AddMinutes(-30),
            };
        }

    }

}
