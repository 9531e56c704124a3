/*
 * Reports finished returns to the mall for one shop when extCfg.isSyncReturnedOrderCallBack is on.
 * The shop's order source supplies the returned orders, and each is sent through VendorDelivery.
 * Successes are marked with issync = 1, and only marked orders get their sync tag updated in the
 * local database. A per-shop flag in SyncTag keeps runs from overlapping and is cleared in
 * finally.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 同步退货单回调（提交到商城，已完成退货流程）
    /// </summary>
    public class SyncReturnedOrderCallBack : BaseServiceWork
    {
        public SyncReturnedOrderCallBack(object _data)
            : base(_data)
        {

        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="obj"></param>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig raldalinConfig = (RaldalinConfig)obj;
            // 执行任务
            if (SyncTag.getSyncReturnedBillCallBackState(raldalinConfig.shopID))
                return;

            try
            {
                SyncTag.setSyncReturnedBillCallBackState(true, raldalinConfig.shopID);

                // With the setting off, the run does nothing beyond setting and clearing the flag.
                if (raldalinConfig.extCfg.isSyncReturnedOrderCallBack)
                {
                    var list = SyncFactory.GetOrder(raldalinConfig.shopID.ToString()).SyncReturnedOrderStatus(raldalinConfig);

                    list = SyncEcShopReturnedOrderStatus(list, raldalinConfig);

                    UpdateReturnedOrderSyncTag(list, raldalinConfig);
                }
            }
            catch (Exception ex)
            {
                WriteLog(raldalinConfig, "同步退货单状态", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncReturnedBillCallBackState(false, raldalinConfig.shopID);
            }
        }

        /// <summary>
        /// 提交商城同步
        /// </summary>
        /// <param name="lists"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private List<RaldalinReturnedOrder> SyncEcShopReturnedOrderStatus(List<RaldalinReturnedOrder> lists, RaldalinConfig cfg)
        {
            // A null or empty list is returned unchanged.
            if (lists != null && lists.Count > 0)
            {
                foreach (var item in lists)
                {
                    SDK.RaldalinServiceAPI api = new SDK.RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para["returnedOrderID"] = item.returnedOrderID;
                    // A missing return storage is sent as an empty storageID.
                    para["storageID"] = string.IsNullOrEmpty(item.returnStorageID) ? "" : item.returnStorageID;
                    // When stock sync is on, isDeductStock is sent as 0; otherwise the key is left
                    // out.
                    if (cfg.isSyncStock)
                    {
                        para["isDeductStock"] = "0";
                    }

                    // Only a response code of 0 marks the order. Other orders keep their issync
                    // value and are not tagged below.
                    if (api.VendorDelivery(para).code == 0)
                    {
                        item.issync = 1;
                    }
                }
            }
            return lists;
        }

        /// <summary>
        /// 更新同步推过至商城标志
        /// </summary>
        /// <param name="lists"></param>
        private void UpdateReturnedOrderSyncTag(List<RaldalinReturnedOrder> lists, RaldalinConfig cfg)
        {
            if (lists != null && lists.Count > 0)
            {
                foreach (var item in lists)
                {
                    // Orders not confirmed by the mall in this run are skipped.
                    if (item.issync == 1)
                    {
                        RaldalinReturnedOrderDal dal = new RaldalinReturnedOrderDal();
                        dal.UpdateReturnedOrderSyncTag(item, cfg);
                    }
                }
            }
        }
    }
}
