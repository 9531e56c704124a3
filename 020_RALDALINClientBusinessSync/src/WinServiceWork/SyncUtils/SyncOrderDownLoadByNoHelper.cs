/*
 * Fetches one order by its number and decides whether to add it locally, delete it, or leave it
 * alone, returning a SyncOrderDownLoadByNoState. orderHander fetches the order through
 * SyncGetOrder and saves the original record before any branch runs. A status equal to the
 * configured sync state leads to an add, when isNeedDownOrder allows it. A cancelled or refunded
 * status leads to a delete plus a stock re-upload, when cancel sync is on.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{

    public class SyncOrderDownLoadByNoHelper
    {


        /// <summary>
        /// 处理订单信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="raldalinConfig"></param>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public static SyncOrderDownLoadByNoState orderHander(IDataBase db, RaldalinConfig raldalinConfig, string orderNo)
        {
            // With order sync off, nothing is fetched or saved.
            if (!raldalinConfig.isSyncOrder)
            {
                return SyncOrderDownLoadByNoState.orderNotSync;
            }
            OrderIndexResult index = new SyncGetOrder(raldalinConfig).getOrderByNo(raldalinConfig, orderNo,"");
            if (index == null)
            {
                writeLog(string.Format("店铺{0}获取订单失败:{1}", raldalinConfig.shopID, orderNo));
                return SyncOrderDownLoadByNoState.orderNotExists;
            }
            //更新本地服务端状态
            index.modifyTime = index.modifyTime.ToDateTimeIfNull(new DateTime()).AddDays(ConstantSet.DefaultSyncReceiverOrderDay).ToString("yyyy-MM-dd HH:mm:ss");
            new RaldalinOriginalOrderDal().updateOrInsert(db, index, raldalinConfig);//订单信息   
            // An empty configured state falls back to WAIT_SELLER_SEND_GOODS.
            string syncState = string.IsNullOrEmpty(raldalinConfig.orderState) ? OrderTradeStatusEnum.WAIT_SELLER_SEND_GOODS.ToString() : raldalinConfig.orderState;

            if (syncState == index.tradeStatus && raldalinConfig.isSyncOrder)
            {
                // A matching order that SyncGetOrder judges not needed returns orderNotSync, even
                // though its original record was already saved.
                if (!new SyncGetOrder(raldalinConfig).isNeedDownOrder(raldalinConfig,index))
                {
                    return SyncOrderDownLoadByNoState.orderNotSync;
                }
                writeLog(string.Format("店铺{0}新增订单:{1}", raldalinConfig.shopID, orderNo));
                addOrder(db, raldalinConfig, index);
                return SyncOrderDownLoadByNoState.orderAdd;
            }
            else if (index.tradeStatus.ToEnum<OrderTradeStatusEnum>(OrderTradeStatusEnum.RefundFail) == OrderTradeStatusEnum.Cancel
                || index.tradeStatus.ToEnum<OrderTradeStatusEnum>(OrderTradeStatusEnum.RefundFail) == OrderTradeStatusEnum.Refunded)
            {
                // With cancel sync off or extCfg missing, a cancelled order also ends as
                // orderNotAction.
                if (raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncCancel == 1)
                {
                    writeLog(string.Format("店铺{0}删除订单:{1}", raldalinConfig.shopID, orderNo));
                    deleteOrder(db, raldalinConfig, index);
                    return SyncOrderDownLoadByNoState.orderDelete;
                }
            }
            return SyncOrderDownLoadByNoState.orderNotAction;
        }
        private static void addOrder(IDataBase db, RaldalinConfig raldalinConfig, OrderIndexResult item)
        {
            List<OrderIndexResult> orders = new List<OrderIndexResult>();
            orders.Add(item);
            // The single order goes through the normal list insert with batch ID 0.
            new SyncGetOrder(raldalinConfig).insertIntoDb(orders, raldalinConfig, 0);
        }
        private static void deleteOrder(IDataBase db, RaldalinConfig raldalinConfig, OrderIndexResult item)
        {
            // The order is deleted first, then stock is uploaded for it.
            new SyncCancelOrder(raldalinConfig).deleteOrder(db, raldalinConfig, item);
            List<OrderIndexResult> orders = new List<OrderIndexResult>();
            orders.Add(item);
            new SyncGetOrder(raldalinConfig).UploadStockByOrder(raldalinConfig, orders);
        }
        #region 日志方法
        /// <summary>
        /// These messages go to the operation log under the caption "推送服务".
        /// </summary>
        private static void writeLog(string info)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "推送服务";
            log.Content.AppendNewLine(info);
            log.WriteLog(LogType.OperationLog);
        }

        #endregion

    }
}
