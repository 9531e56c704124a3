/*
 * Subscribes to the order callback's SyncOrderEvent and, after each order sync, uploads stock for
 * that order's goods through SyncStorage.UploadStockByOrderId. Only the order id is used; the
 * order object and its items are ignored.
 */
using System.Collections.Concurrent;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.DataBase.Param;
using RALDALIN.Client.Business.Sync.Utils;


namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 订单同步完成后，更新库存
    /// </summary>
    public class OrderCallBackSyncStock
    {
        OrderCallBack evt;
        public OrderCallBackSyncStock(OrderCallBack _evt)
        {
            evt = _evt;
            evt.SyncOrderEvent += new SyncOrderEventHandler(SyncOrderEvent);
        }

        public void SyncOrderEvent(RaldalinConfig cfg, OrderIndexResult order, string orderId)
        {
            // No stock upload is attempted for an empty or whitespace order id.
            if (orderId.IsNullOrWhiteSpace())
                return;
            new SyncStorage(cfg).UploadStockByOrderId(cfg, orderId);
        }
    }
}
