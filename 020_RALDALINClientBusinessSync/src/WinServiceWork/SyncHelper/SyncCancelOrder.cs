/*
 * Handles cancelled or voided orders by removing them from the ERP and then marking them cancelled
 * locally. deleteOrder wraps one order in a list. deleteOrders expands the list to child orders
 * with SplitOrderHelper and processes each one. singledeleteOrder checks the status, deletes in
 * the ERP and cleans up locally, in that order. deleteErpOrder picks the ERP order handler by the
 * shop's order download type.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    public class SyncCancelOrder : BaseServiceWork
    {
        public SyncCancelOrder(object _data) : base(_data)
        {

        }
        public override void TimeCallBack(object obj)
        {

        }

        /// <summary>
        /// The list is replaced by the child-order list from SplitOrderHelper. A null result ends
        /// the call with nothing deleted.
        /// </summary>
        public void deleteOrders(IDataBase db, RaldalinConfig raldalinConfig, List<OrderIndexResult> items)
        {
            items = SplitOrderHelper.GetChildOrderList(items, raldalinConfig);
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                singledeleteOrder(db, raldalinConfig, item);
            }
        }


        /// <summary>
        /// Entry point for a single order; it goes through the same child-order expansion as
        /// deleteOrders.
        /// </summary>
        public void deleteOrder(IDataBase db, RaldalinConfig raldalinConfig, OrderIndexResult item)
        {
            List<OrderIndexResult> list = new List<OrderIndexResult>();
            list.Add(item);

            deleteOrders(db, raldalinConfig, list);
        }

        private void singledeleteOrder(IDataBase db, RaldalinConfig raldalinConfig, OrderIndexResult item)
        {
            // Only orders whose tradeStatus maps to Cancel or Void go further. An unrecognised
            // status maps to Unknown and is skipped.
            if (
                item.tradeStatus.ToEnum<OrderTradeStatusEnum>(OrderTradeStatusEnum.Unknown)
                != OrderTradeStatusEnum.Cancel
                && item.tradeStatus.ToEnum<OrderTradeStatusEnum>(OrderTradeStatusEnum.Unknown)
                != OrderTradeStatusEnum.Void
                )
            {
                return;
            }
            var b = deleteErpOrder(db, raldalinConfig, item);

            // The local record is changed only after the ERP side reports success.
            if (!b)
            {
                return;
            }

            //删除本地数据
            var norder = new RaldalinNewOrder();
            norder.orderID = item.orderID;
            norder.shopID = raldalinConfig.shopID;


            // Marks the local order cancelled, identified by order ID and shop ID.
            var cls = new RaldalinOrderDal();
            cls.UpdateCancel(db, norder);


            #region 取消重试数据
            if (b)
            {
                // Removes the order's failure log entries once the ERP delete has succeeded.
                var orderLogDal = new RALDALINOrderLogDal();
                orderLogDal.DeleteFailLog(db, raldalinConfig.shopID, item.orderID);
            }
            #endregion

        }



        /// <summary>
        /// Picks the order handler from SyncFactory by DownLoadOrderType. Goods-detail mode uses
        /// GetOrderM5, multi-order mode uses GetOrderM3, default M2 mode uses GetOrderM2, and any
        /// other value uses GetOrder. The handler's delErpOrder result is returned unchanged.
        /// </summary>
        public bool deleteErpOrder(IDataBase db, RaldalinConfig raldalinConfig, OrderIndexResult item)
        {
            bool ret = false;
            switch (raldalinConfig.DownLoadOrderType)
            {
                case DownLoadOrderTypeEnum.DownLoadOrderTypeGoodsDetail:
                    ret = SyncFactory.GetOrderM5(raldalinConfig.shopID.ToString()).delErpOrder(db, raldalinConfig, item);
                    break;
                case DownLoadOrderTypeEnum.DownLoadOrderTypeMultiOrder:
                    ret = SyncFactory.GetOrderM3(raldalinConfig.shopID.ToString()).delErpOrder(db, raldalinConfig, item);
                    break;
                case DownLoadOrderTypeEnum.DownLoadOrderTypeDefaultM2:
                    ret = SyncFactory.GetOrderM2(raldalinConfig.shopID.ToString()).delErpOrder(db, raldalinConfig, item);
                    break;
                default:
                    ret = SyncFactory.GetOrder(raldalinConfig.shopID.ToString()).delErpOrder(db, raldalinConfig, item);
                    break;
            }

            return ret;


        }


    }


}
