/*
 * Builds a follow-up "wave" order covering only the quantity of an earlier order that the ERP side
 * has not yet taken in, and hands it to the ERP order layer. GetWaveOrderInfo keeps the local
 * order items whose erpQty is below qty and reloads the order JSON saved in the order log. It then
 * rewrites that order's lines and totals so they cover only the remainder. SyncOrderEvent sends
 * the result to IOrder or IOrderM3, chosen by the runtime class name of evt.orderDal. The first
 * constructor subscribes it to the callback's SyncOrderEvent; the second does not, so that path
 * goes through createSurplusNumberOrder.
 */
using System.Collections.Generic;
using System.Linq;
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
    /// 批量配货订单同步
    /// </summary>
    public class ImportWaveOrder
    {
        /// <summary>
        /// Shared callback object; its orderDal decides which ERP interface SyncOrderEvent uses.
        /// </summary>
        OrderCallBack evt;

        public ImportWaveOrder(OrderCallBack _evt)
        {
            evt = _evt;
            // From here on, every order the callback raises through SyncOrderEvent is also pushed
            // as a wave order.
            evt.SyncOrderEvent += new SyncOrderEventHandler(SyncOrderEvent);
        }

        /// <summary>
        /// Builds its own OrderCallBack from the config and database without subscribing, so
        /// nothing runs until createSurplusNumberOrder is called.
        /// </summary>
        public ImportWaveOrder(IDataBase db, RaldalinConfig cfg)
        {
            evt = new OrderCallBack(cfg, db);
        }

        public static OrderIndexResult GetWaveOrderInfo(IDataBase db, string orderId, int shopId)
        {
            RaldalinNewOrderItemsDal ndal = new RaldalinNewOrderItemsDal();
            //     这里先获取订单信息，然后进行调整后再返给服务端
            List<RaldalinNewOrderItems> itemlist = ndal.GetItemsByOrderId(db, orderId, shopId.ToString())
                .Where(x => x.erpQty < x.qty).ToList();
            // Returns null when no item has a remaining quantity, which makes SyncOrderEvent
            // return without doing anything.
            if (itemlist == null || itemlist.Count == 0)
                return null;
            RALDALINOrderLogDal logdal = new RALDALINOrderLogDal();
            var orderLogModel = logdal.GetModel(db, orderId, shopId);
            //  直接从订单日志获取订单信息
            OrderIndexResult data=orderLogModel.content.ParseFormJson<OrderIndexResult>();
            // The remainder order carries no delivery fee, coupon or promotion amount, so its
            // totals come only from the remaining goods.
            data.IsWaveOrder = true;

            data.dlyFee = "0";
            data.couponFaceValue = "0";
            data.pmtFee = "0";

            List<OrderDetailResult> orderDetailList = new List<OrderDetailResult>();
            decimal itemsFee = 0;
            decimal totalQty = 0;
            foreach (var item in itemlist)
            {
                // Local items are matched to log lines by itemID; an item with no matching log
                // line is skipped, and log lines with nothing left are dropped.
                OrderDetailResult order = data.orderItems.Find(x => x.orderItemID == item.itemID);
                if (order == null)
                    continue;
                OrderDetailResult newItemInfo = new OrderDetailResult();

                // Remaining quantity, e.g. qty 10 with erpQty 4 gives 6.
                decimal integral = item.qty - item.erpQty;
                totalQty += integral;

                decimal integralPrice = integral * item.price;
                // With a positive large-unit rate, the unit price is the large-unit price divided
                // by the rate: maxPrice 24 at rate 12 gives 2, so 6 remaining units total 12
                // instead of 6 times item.price.
                if (order.maxUnitRate.ToDecimalIfNull(0) > 0)
                {
                    decimal tempPrice = order.maxPrice.ToDecimalIfNull(0) / order.maxUnitRate.ToDecimalIfNull(0);
                    integralPrice = integral * tempPrice;
                }
                itemsFee += integralPrice;

                newItemInfo.qty = integral.ToString();
                // The line keeps the original price while total is recomputed, so price times qty
                // need not equal total.
                newItemInfo.price = order.price;
                newItemInfo.total = integralPrice.ToString();

                newItemInfo.skuId = item.goodsID;
                newItemInfo.skuNo = order.skuNo;
                newItemInfo.skuName = order.skuName;
                newItemInfo.skuOwnerID = item.goodsOwnerID.ToString();
                newItemInfo.productType = item.goodsType.ToString();

                newItemInfo.pmtFee = order.pmtFee;
                newItemInfo.couponFaceValue = order.couponFaceValue;
                newItemInfo.maxUnit = order.maxUnit;
                newItemInfo.maxUnitRate = order.maxUnitRate;
                newItemInfo.maxPrice = order.maxPrice;
                // Remaining quantity in large units, e.g. 6 at rate 12 gives 0.5; a null or
                // non-positive rate counts as 1.
                decimal maxRate = order.maxUnitRate.ToDecimalIfNull(1);
                newItemInfo.maxQty = (integral / (maxRate > 0 ? maxRate : 1)).ToString();
                newItemInfo.StorageId = order.StorageId;
                newItemInfo.buyerMemo = order.buyerMemo;
                newItemInfo.discountDesc = order.discountDesc;
                newItemInfo.orderItemID = order.orderItemID;
                newItemInfo.props = order.props;

                orderDetailList.Add(newItemInfo);
            }
            // If no item matched a log line there is nothing to send.
            if(!orderDetailList.Any())
            {
                return null;
            }

            data.orderItems = orderDetailList;

            // finalFee equals itemsFee because all order-level fees were zeroed above.
            data.finalFee = itemsFee.ToString();
            data.itemsQty = totalQty.ToString();
            data.itemsFee = itemsFee.ToString();

            return data;
        }

        public void SyncOrderEvent(RaldalinConfig cfg, OrderIndexResult order, string orderid)
        {
            // A null order, which GetWaveOrderInfo returns when nothing remains, stops here.
            if (cfg == null || order == null || order.orderItems == null || order.orderItems.Count == 0)
                return;
            int shopID = cfg.shopID;
            var db = DataBaseHelper.GetDB(shopID.ToString());

            string erpName = evt.orderDal.GetType().Name;
            // Only classes named exactly "Order" or "OrderM3" import wave orders; any other ERP
            // order class is ignored.
            switch (erpName)
            {
                case "Order":
                    (evt.orderDal as IOrder).ImportWaveOrder(cfg, order);
                    break;
                case "OrderM3":
                    (evt.orderDal as IOrderM3).ImportWaveOrder(cfg, order);
                    break;
                default: return;
            }
        }

        /// <summary>
        /// Builds the remainder order from local data and dispatches it in one step.
        /// </summary>
        public void createSurplusNumberOrder(IDataBase db, RaldalinConfig cfg, string orderID, int shopID)
        {
            OrderIndexResult order = GetWaveOrderInfo(db, orderID, shopID);
            SyncOrderEvent(cfg, order, orderID);
        }
    }
}
