/*
 * Runs the shop's order status write-back on a timer under a per-shop busy flag. Each run first
 * updates shop orders through SyncUpdateEcOrder. When write-back is on, it then hands the work to
 * the multi-threaded variant, or on the single-thread path repairs the new-order list before
 * syncing status.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using System;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncOrderCallBack : BaseServiceWork
    {
        protected OrderCallBack callback;
        public SyncOrderCallBack(object _data) : base(_data) { }
        /// <summary>
        /// 设置同步状态
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;
            if (SyncTag.getSyncOrderStateState(raldalinConfig.shopID))
            {
                return;
            }

            try
            {
                SyncTag.setSyncOrderStateState(true, raldalinConfig.shopID);
                // Runs on every pass, before and regardless of the isSyncOrderCallBack setting.
                new SyncUpdateEcOrder(raldalinConfig).TimeCallBack(raldalinConfig);

                if (raldalinConfig.isSyncOrderCallBack)
                {
                    if (MultiHelper.IsOpenMultiByShopId(raldalinConfig.shopID))
                    {
                        new SyncOrderCallBackMulti(raldalinConfig).TimeCallBack(raldalinConfig);//采用多线程处理回传
                    }
                    else
                    {
                        IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());

                        // The repair runs first, on the same db handle that doSync uses next.
                        RepairRaldalinNewOder(db, raldalinConfig);//修复订单状态
                        doSync(db, raldalinConfig);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                WriteLog(raldalinConfig, "自动订单同步状态", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncOrderStateState(false, raldalinConfig.shopID);
            }
        }
        private void RepairRaldalinNewOder(IDataBase db, RaldalinConfig cfg)
        {
            RaldalinOrderDal dal = new RaldalinOrderDal();
            dal.RepairRaldalinNewOrderList(db, cfg);
        }
        /// <summary>
        /// Subclasses can replace this step; the base version drives everything through one shared
        /// OrderCallBack.
        /// </summary>
        protected virtual void doSync(IDataBase db, RaldalinConfig cfg)
        {
            // The callback is created once and reused by later runs on this instance.
            // ImportWaveOrder and OrderCallBackSyncStock are built around it and not kept, so
            // anything they set up happens in their constructors, ahead of SyncOrderStatus.
            if (callback == null) callback = new OrderCallBack();
            if (cfg.isSyncWaveOrder) new ImportWaveOrder(callback);//处理波次单
            new OrderCallBackSyncStock(callback);//同步库存
            callback.SyncOrderStatus(db, cfg);//同步订单状态
        }
    }
}
