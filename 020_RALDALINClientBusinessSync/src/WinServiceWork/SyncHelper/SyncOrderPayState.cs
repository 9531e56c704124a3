/*
 * Timer job that, when the shop's extended config has AutoSyncOrderCollect set to true, sends
 * payment-received status to the mall for orders not yet synced. sync reads one page of up to 50
 * such orders from the ERP layer. toServerStatus calls OrderReceipt for each order and marks it
 * Sync or NoSync locally. A per-shop SyncTag flag skips overlapping runs and is cleared in
 * finally.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 自动订单同步收款状态
    /// </summary>
    public class SyncOrderPayState : BaseServiceWork
    {
        public SyncOrderPayState(object _data) : base(_data)
        {
        }

        public override void TimeCallBack(object obj)
        {
            var cfg = (RaldalinConfig)obj;
            if (SyncTag.getSyncOrderPayStateState(cfg.shopID))
                return;
            try
            {
                SyncTag.setSyncOrderPayStateState(true, cfg.shopID);

                // A null ExtInfo or a missing or false AutoSyncOrderCollect entry turns the sync
                // off.
                var isAutoSync = cfg.ExtInfo == null ? false :
                    cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AutoSyncOrderCollect.ToString() && x.KeyValue.ToBoolean(false)) != null;

                if (isAutoSync)
                    sync(cfg, "");
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "自动订单同步收款状态", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncOrderPayStateState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// Handles only the first page of 50 per call; rows beyond that wait for later runs.
        /// </summary>
        public void sync(RaldalinConfig cfg, string orderId)
        {
            var erpOrderDal = SyncFactory.GetOrder(cfg.shopID.ToString());
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var param = new QueryOrderParam();
            param.ShopId = cfg.shopID;
            param.PageIndex = 1;
            param.PageSize = 50;
            param.OrderId = orderId;
            foreach (var item in erpOrderDal.GetUnSyncOrderPaystate(db, param).data)
                toServerStatus(db, cfg, item);
        }

        /// <summary>
        /// Returns true only when the mall accepts the receipt and the local update succeeds; any
        /// exception returns false without changing the local state.
        /// </summary>
        private bool toServerStatus(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order)
        {
            try
            {
                if (order == null)
                    return false;
                RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
                order.shopID = cfg.shopID;
                RaldalinOrderDal dal = new RaldalinOrderDal();

                Dictionary<string, string> param = new Dictionary<string, string>();

                var orderID = order.orderID;
                // The mall is called with the parent order id when there is one, but the local
                // record is still updated under the order's own id.
                if (!string.IsNullOrEmpty(order.parentOrderId))
                {
                    //分单发货，父订单id存在则使用父单号创建单据
                    orderID = order.parentOrderId;
                }
                param.Add("orderID", orderID);

                var api_result = api.OrderReceipt(param);
                // On failure the mall's message, or a fallback text, is stored with NoSync and a
                // receipt-failure notice is pushed.
                if (api_result == null || api_result.result == null || api_result.code != 0)
                {
                    dal.UpdateSyncPaySate(db, api_result?.message ?? "商城异常或者商城未响应,收款状态同步失败", order.orderID, order.shopID, EnumOrderSyncPayState.NoSync);

                    MsgPushHelper.instance(cfg).SendABillReciptFail(order.orderID);

                    return false;
                }

                return dal.UpdateSyncPaySate(db, "", order.orderID, order.shopID, EnumOrderSyncPayState.Sync);
            }
            catch
            {
                return false;
            }
        }
    }
}
