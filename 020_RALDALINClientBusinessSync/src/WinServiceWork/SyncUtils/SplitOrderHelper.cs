/*
 * Replaces orders that carry child orders with one order per child, but only when the shop's
 * config turns splitting on. Each generated order takes buyer, address, status and payment fields
 * from the parent, and fees, storage and supplier from the child. Its lines come from the child's
 * item list, matched against the parent's items by orderItemID. When the child's stated item fee
 * differs from the sum of its line totals by more than 0.01, the item and final fees are
 * recomputed. If splitting one order fails, the error is logged and the loop goes on to the next
 * order.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    /// <summary>
    /// 订单拆单辅助处理类
    /// </summary>
    public class SplitOrderHelper
    {

        /// <summary>
        /// 处理订单的拆单问题
        /// </summary>
        /// <param name="orders"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public static List<OrderIndexResult> GetChildOrderList(List<OrderIndexResult> orders, RaldalinConfig cfg)
        {
            // A null list comes back as null and an empty list comes back unchanged, before the
            // config is read.
            if (orders == null || !orders.Any())
            {
                return orders;
            }
            //先判断商家是否开启平台拆单配置
            var keyToIsOpenSplitOrder = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.isOpenSplitOrder.ToString());
            // A missing isOpenSplitOrder entry, or a value that does not convert to true (false is
            // the fallback), leaves the whole list untouched.
            if (keyToIsOpenSplitOrder == null || !keyToIsOpenSplitOrder.KeyValue.ToBoolean(false))
            {
                return orders;
            }
            //是否有拆单的内容
            List<OrderIndexResult> tempList = new List<OrderIndexResult>();
            // An order whose splitting throws is logged and left out; the orders after it are
            // still split and returned.
            foreach (var item in orders)
            {
                try
                {
                    // Orders without children pass through as they are.
                    if (item.orderChildrens == null || !item.orderChildrens.Any())
                    {
                        tempList.Add(item);
                        continue;
                    }
                    // The parent is not added itself; only its generated children take its place
                    // in the output.
                    List<OrderIndexResult> childOrders = GetOrderByChild(item.orderChildrens, item);
                    tempList.AddRange(childOrders);
                }
                catch (Exception ex)
                {
                    // The exception overload writes the trace under a caption that names the shop.
                    writelog(ex, cfg);
                }
            }
            return tempList;
        }
        private static List<OrderIndexResult> GetOrderByChild(List<OrderChildrensResult> orderChildrens, OrderIndexResult index)
        {
            List<OrderIndexResult> tempList = new List<OrderIndexResult>();
            // With no children the result is an empty list.
            if (orderChildrens == null || !orderChildrens.Any())
            {
                return tempList;
            }
            foreach (var item in orderChildrens)
            {
                // The child's own childOrderID becomes the new orderID, and ParentOrderId keeps
                // the link back to the original order.
                OrderIndexResult model = new OrderIndexResult
                {
                    orderID = item.childOrderID,
                    source = index.source,
                    AssignId = item.assignId,
                    ParentOrderId = index.orderID,
                    dlyFee = item.dlyFee,
                    itemsFee = item.itemsFee,
                    pmtFee = item.pmtFee,
                    couponFaceValue = item.couponFaceValue,
                    StorageId = item.StorageId,
                    itemsQty = item.itemsQty,
                    SupplierId = item.supplierId,
                    tradeStatus = index.tradeStatus,
                    payName = index.payName,
                    userID = index.userID,
                    userType = index.userType,
                    userName = index.userName,
                    userIdCard = index.userIdCard,
                    userCode = index.userCode,
                    createTime = index.createTime,
                    modifyTime = index.modifyTime,
                    addName = index.addName,
                    addProvince = index.addProvince,
                    addCity = index.addCity,
                    addDistrict = index.addDistrict,
                    addStreet = index.addStreet,
                    addAddr = index.addAddr,
                    addZip = index.addZip,
                    addTel = index.addTel,
                    addMobile = index.addMobile,
                    finalFee = item.finalFee,
                    payStatus = index.payStatus,
                    buyerMemo = index.buyerMemo,
                    sellerMemo = index.sellerMemo,
                    payMent = index.payMent,
                    payedDateTime = index.payedDateTime,
                    logicStatus = index.logicStatus,
                    dlyCorpCode = index.dlyCorpCode,
                    dlyCorpName = index.dlyCorpName,
                    waybill = index.waybill,
                    taxcompany = index.taxcompany,
                    salesmanMobile = index.salesmanMobile,
                    salesmanName = index.salesmanName,
                    salesmanID = index.salesmanID,
                    ownerID = index.ownerID,
                    IsSupplierIdDeliver = item.isSupplierIdDeliver,
                    customizeFields = index.customizeFields,
                    DeliveryTime = index.DeliveryTime,
                    createrId = index.createrId,
                    createrName = index.createrName,
                    latitude = index.latitude,
                    longitude = index.longitude,
                    MoveMode = index.MoveMode,
                    payMannerID = index.payMannerID,
                    ReceiveTime = index.ReceiveTime,
                    StorageName = index.StorageName,
                    orderItems = GetChildOrderItems(item.childOrderChildrens, index.orderItems, item.orderID)
                };
                // Line totals that are null or unparsable count as 0 in this sum.
                decimal realItemFee = model.orderItems.Sum(i => i.total.ToDecimalIfNull(0));
                // Example: itemsFee "100.00" against line totals of 95.50 differs by 4.50, so
                // itemsFee becomes "95.50", and with pmtFee 5, coupon 0 and dlyFee 10, finalFee
                // becomes "100.50". A gap of 0.01 or less keeps the child's own figures.
                if (Math.Abs(model.itemsFee.ToDecimalIfNull(0) - realItemFee.ToDecimalIfNull(0)) > 0.01M)
                {
                    model.itemsFee = realItemFee.ToString("F2");
                    model.finalFee = (model.itemsFee.ToDecimalIfNull(0) - model.pmtFee.ToDecimalIfNull(0) - model.couponFaceValue.ToDecimalIfNull(0) + model.dlyFee.ToDecimalIfNull(0)).ToString("F2");
                }
                tempList.Add(model);
            }
            return tempList;

        }
        /// <summary>
        /// 获取拆单订单的订单明细
        /// </summary>
        /// 
        /// <param name="childOrderChildrens"></param>
        /// <returns></returns>
        private static List<OrderDetailResult> GetChildOrderItems(List<ChildOrderItemsResult> childOrderChildrens, List<OrderDetailResult> orderItems, string orderID)
        {
            List<OrderDetailResult> tempList = new List<OrderDetailResult>();
            // A child with no item list gets an empty line list.
            if (childOrderChildrens == null || !childOrderChildrens.Any())
            {
                return tempList;
            }
            foreach (var item in childOrderChildrens)
            {
                // The parent item serves only as an existence check; every value in the new line
                // comes from the child's item.
                var dets = orderItems.Find(x => x.orderItemID == item.orderItemID);
                if (dets == null)
                {
                    // Child items whose orderItemID has no match among the parent's items are left
                    // out of the child order.
                    continue;
                }
                // Every line is stamped with the orderID passed in, not an ID read from the item.
                OrderDetailResult model = new OrderDetailResult
                {
                    qty = item.qty,
                    StorageId = item.StorageId,  //商品明细仓库
                    buyerMemo = item.buyerMemo,
                    discountDesc = item.discountDesc,
                    orderItemID = item.orderItemID,
                    skuId = item.skuId,
                    skuNo = item.skuNo,
                    skuOwnerID = item.skuOwnerID,
                    skuOwnerType = item.skuOwnerType,
                    skuName = item.skuName,
                    productName = item.productName,
                    productID = item.productID,
                    productNo = item.productNo,
                    productType = item.productType,
                    props = item.props,
                    cost = item.cost,
                    pmtFee = item.pmtFee,
                    couponFaceValue = item.couponFaceValue,
                    price = item.price,
                    total = item.total,
                    maxQty = item.maxQty,
                    maxUnitRate = item.maxUnitRate,
                    maxUnit = item.maxUnit,
                    maxPrice = item.maxPrice,
                    maxMktPrice = item.maxMktPrice,
                    mktPrice = item.mktPrice,
                    skuOwnerCode = item.skuOwnerCode,
                    unit = item.unit,
                    orderID = orderID,
                    costPrice = item.costPrice,//成本价
                    feeTotal = item.feeTotal,
                    discountType = item.discountType,
                    GiftType = item.GiftType,
                    payables = item.payables,
                    customizeFields = item.customizeFields,//扩展字段
                };
                tempList.Add(model);
            }
            return tempList;
        }
        #region 日志
        /// <summary>
        /// Writes a plain message as an error-level log entry, with the same shop caption as the
        /// exception overload.
        /// </summary>
        private static void writelog(string msg, RaldalinConfig cfg)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "订单拆单处理出错 shop:" + cfg.shopID.ToString();
            log.Content.AppendNewLine(msg);
            log.WriteLog(LogType.Error);
        }
        private static void writelog(Exception ex, RaldalinConfig cfg)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "订单拆单处理出错 shop:" + cfg.shopID.ToString();
            log.WriteTraceLog(ex);
        }
        #endregion
    }
}
