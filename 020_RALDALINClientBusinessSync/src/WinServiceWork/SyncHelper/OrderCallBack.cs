/*
 * Writes ERP shipment status back to the mall service for orders that have not yet been synced.
 * SyncOrderStatus picks a data-access object from cfg.DownLoadOrderType, loads the unsynced
 * orders, and for ecshopType 17 or 19 fills in waybill data from WMS records. Each order then goes
 * through a SyncOrderStatusItem overload that reads its detail rows; toServerStatus turns them
 * into a parameter dictionary through getOrderOutStorageParam and posts it with OrderOutStorage.
 * On a shipped, finished or partly shipped reply, UpdateSyncQty tags the order and stores
 * quantities, and SyncOrderEvent fires; MultiSyncOrderEvent fires once with the whole list at the
 * end. UpdateSyncQty reads the cfg field, so SyncOrderStatus must set it before any order is
 * processed.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;

using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 订单发货状态回写
    /// </summary>
    public class OrderCallBack
    {
        /// <summary>
        /// Set by the constructor and set again by SyncOrderStatus; UpdateSyncQty branches on this
        /// field, not on a parameter, so it follows the config of the latest SyncOrderStatus call.
        /// </summary>
        private RaldalinConfig cfg;
        /// <summary>
        /// Raised once per order, only after the mall reports it shipped, finished or partly
        /// shipped and the local tag and quantities have been written.
        /// </summary>
        public event SyncOrderEventHandler SyncOrderEvent;
        /// <summary>
        /// Raised once per SyncOrderStatus run with every loaded order, including those whose
        /// write-back failed or was skipped.
        /// </summary>
        public event MultiSyncOrderEventHandler MultiSyncOrderEvent;
        //审核后进 单据缓存表
        public object orderDal;
        /// <summary>
        /// Only ERPOrderM2 and ERPOrderM3 get their own DAL here; every other mode, including
        /// ERPOrderM4 and ERPOrderPlus, gets the default IOrder one until SyncOrderStatus replaces
        /// it.
        /// </summary>
        public OrderCallBack(RaldalinConfig cfg, IDataBase db)
        {
            this.cfg = cfg;

            switch (cfg.DownLoadOrderType)
            {
                case DownLoadOrderTypeEnum.ERPOrderM2:// 入到单据缓冲中间表
                    orderDal = SyncFactory.GetOrderM2(cfg.shopID.ToString());
                    break;
                case DownLoadOrderTypeEnum.ERPOrderM3:// 入到单据缓冲中间表
                    orderDal = SyncFactory.GetOrderM3(cfg.shopID.ToString());
                    break;
                default:
                    orderDal = SyncFactory.GetOrder(cfg.shopID.ToString());
                    break;
            }
        }
        /// <summary>
        /// Leaves cfg and orderDal null, so SyncOrderStatus must run before any other member that
        /// reads cfg.
        /// </summary>
        public OrderCallBack()
        {
        }
        /// <summary>
        /// Always returns an empty string. Each item method catches and logs its own exceptions, so
        /// one failing order does not stop the rest. The loops read listOrder.Count directly, so
        /// GetUnSyncList must return a list, even an empty one.
        /// </summary>
        public string SyncOrderStatus(IDataBase db, RaldalinConfig cfg)
        {
            //审核后处理
            this.cfg = cfg;
            List<RaldalinNewOrder> listOrder = null;
            switch (cfg.DownLoadOrderType)
            {
                // The ERPOrderPlus, ERPOrderM4 and ERPOrderM3 overloads open their own connection
                // from the shop ID; only the M2 and default branches pass the caller's db on.
                case DownLoadOrderTypeEnum.ERPOrderPlus:
                    IOrderM5 dalOrderM5 = SyncFactory.GetOrderM5("" + cfg.shopID.ToString());
                    orderDal = dalOrderM5;
                    listOrder = dalOrderM5.GetUnSyncList(db, cfg.shopID);
                    // Runs before the per-order loop so that getOrderOutStorageParam sees the WMS
                    // waybill and carrier code on each order.
                    GetWMSWaybillcode(db, cfg, listOrder);
                    // Count is read once before the loop starts.
                    for (int i = 0, count = listOrder.Count; i < count; i++)
                    {
                        SyncOrderStatusItem(cfg, listOrder[i], dalOrderM5);
                    }
                    break;
                case DownLoadOrderTypeEnum.ERPOrderM4://E店宝OMS接入发货状态回写
                    IOrderM4 dalOrderM4 = SyncFactory.GetOrderM4("" + cfg.shopID.ToString());
                    orderDal = dalOrderM4;
                    listOrder = dalOrderM4.GetUnSyncList(db, cfg.shopID);
                    GetWMSWaybillcode(db, cfg, listOrder);
                    for (int i = 0, count = listOrder.Count; i < count; i++)
                    {
                        SyncOrderStatusItem(cfg, listOrder[i], dalOrderM4);
                    }
                    break;
                case DownLoadOrderTypeEnum.ERPOrderM3:
                    IOrderM3 dalOrderM3 = SyncFactory.GetOrderM3("" + cfg.shopID.ToString());
                    orderDal = dalOrderM3;
                    listOrder = dalOrderM3.GetUnSyncList(db, cfg.shopID);
                    GetWMSWaybillcode(db, cfg, listOrder);
                    for (int i = 0, count = listOrder.Count; i < count; i++)
                    {
                        SyncOrderStatusItem(cfg, listOrder[i], dalOrderM3);
                    }
                    break;
                case DownLoadOrderTypeEnum.ERPOrderM2:
                    IOrderM2 dal = SyncFactory.GetOrderM2("" + cfg.shopID.ToString());
                    orderDal = dal;
                    listOrder = dal.GetUnSyncList(db, cfg.shopID);
                    GetWMSWaybillcode(db, cfg, listOrder);
                    for (int i = 0, count = listOrder.Count; i < count; i++)
                    {
                        SyncOrderStatusItem(db, cfg, listOrder[i], dal);
                    }
                    break;
                default:
                    IOrder dalOrder = SyncFactory.GetOrder("" + cfg.shopID.ToString());
                    orderDal = dalOrder;
                    listOrder = dalOrder.GetUnSyncList(db, cfg.shopID);
                    GetWMSWaybillcode(db, cfg, listOrder);
                    for (int i = 0, count = listOrder.Count; i < count; i++)
                    {
                        SyncOrderStatusItem(db, cfg, listOrder[i], dalOrder);
                    }
                    break;
            }
            // Called after every order has been processed, so subscribers see the order objects
            // with any waybill and storage fields filled in along the way.
            try
            {
                //触发订阅
                MultiSyncOrderEvent?.Invoke(db, cfg, listOrder);
            }
            catch (Exception oae)
            {
                // A subscriber exception is logged with the serialized order list and not
                // rethrown, and the method still returns.
                LogHelperFactory.WriteLog(cfg.shopID, "多账套订阅事件错误", oae, listOrder.GetJsonByObj());
            }
            return "";
        }

        /// <summary>
        /// 增加WMS流水号字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="list"></param>
        private void GetWMSWaybillcode(IDataBase db, RaldalinConfig cfg, List<RaldalinNewOrder> list)
        {
            // Only ecshopType 17 or 19 go on; for every other type the orders keep whatever
            // waybill fields the DAL loaded.
            if (cfg.ecshopType != 19 && cfg.ecshopType != 17)
            {
                //非官方不处理
                return;
            }
            // Returns before creating the WMS DAL, so an empty list never triggers a query.
            if (list == null || list.Count == 0)
            {
                return;
            }
            var dalWmsBill = SyncFactory.GetRaldalinWmsBillCode(cfg.shopID.ToString());
            // Duplicate order IDs are queried only once, e.g. orders A, A, B query [A, B].
            List<string> ecOrderNos = list.Select(x => x.orderID).Distinct().ToList();
            List<RaldalinWmsBillCode> listWmsBill = dalWmsBill.GetListWmsBill(db, 0, cfg.shopID, ecOrderNos, null);
            if (listWmsBill == null || listWmsBill.Count == 0)
            {
                return;
            }
            // Looked up once and used as the carrier code for every matched order.
            string tmsTypeName = dalWmsBill.GetTMSName(cfg, null);
            foreach (var item in list)
            {
                // Takes the first WMS record for the order; an order with no record or an empty
                // TMSBillCode keeps its existing ErpWaybillcode and ErpdlyCorpcode.
                RaldalinWmsBillCode wmsBillInfo = listWmsBill.Where(p => p.EcOrderNo == item.orderID).FirstOrDefault();
                if (wmsBillInfo != null && !wmsBillInfo.TMSBillCode.IsNullOrEmpty())
                {
                    item.ErpWaybillcode = wmsBillInfo.TMSBillCode;
                    item.ErpdlyCorpcode = tmsTypeName;
                }
            }
        }

        /// <summary>
        /// 单据缓存表 更新发货状态
        /// </summary>
        private void SyncOrderStatusItem(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order, IOrder dal)
        {
            try
            {
                order.shopID = cfg.shopID;
                DataTable dt = dal.GetEshopOrderDetailItem(db, cfg, order);
                bool dtIsNull = dt == null || dt.Rows.Count == 0;
                // When OrderDeliverCheckDetailIsNull is false, empty details just return with
                // nothing written; when it is true, empty details lead to the tag-and-message
                // branch below.
                if (!dal.OrderDeliverCheckDetailIsNull)
                {
                    if (dtIsNull)
                    {
                        return;
                    }
                }
                if (dtIsNull)
                {
                    //订单明细已在ERP中做了全部修改，无法同步发货状态，请在商城手动发货
                    RaldalinOrderDal orderDal = new RaldalinOrderDal();
                    // The order is tagged and given a -1 message telling the user to ship it by
                    // hand in the mall, so it is not sent to the service.
                    orderDal.UpdateSyncTag(db, order.orderID, order.shopID);
                    orderDal.UpdateSyncMessage(db, "订单明细已在ERP中做了全部修改或者对应商品关系不正确，无法同步发货状态，请在商城手动发货", order.orderID, order.ErpOrderNo, order.shopID, -1);
                    return;
                }
                // With this setting on, the ERP rows are fetched separately and turned into
                // ErpOutStorageOrderInfo, which getOrderOutStorageParam adds to the request.
                if (cfg.isSyncOrderCallBackModifyOrder)
                {
                    OrderCallBackParam callbackTemp = dal.GetErpOrderInfoAndEshopOrderDetailItem(db, cfg, order.orderID, order.ErpOrderNo);
                    order.ErpOutStorageOrderInfo = GetErpOutStorageOrderInfo(order, callbackTemp);
                }
                // Only ecdt is filled here, so ErpDt stays unset for this path and
                // ErpCallBackRemark is never sent.
                OrderCallBackParam callback = new OrderCallBackParam();
                callback.ecdt = dt;
                // The flag is reused: from here on, true means the mall accepted the order as
                // shipped, and the callback backup stores the mall-side detail table ecdt.
                dtIsNull = toServerStatus(db, cfg, order, callback);
                if (dtIsNull)
                {
                    RaldalinOrderDal orderDal = new RaldalinOrderDal();
                    orderDal.AddOrderM2CallBack(db, order.shopID, order.orderID, callback.ecdt);
                }
            }
            catch (Exception ext)
            {
                // Logs the message with the order as JSON and swallows the exception so the
                // caller's loop goes on.
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncOrderCallBack--SyncOrderStatusItem出错";
                log.Content.AppendNewLine(ext.Message + " " + order.GetJsonByObj());
                log.WriteLog(LogType.ERROR);
            }
        }
        /// <summary>
        /// 单据缓存表 更新发货状态_V4
        /// </summary>
        private void SyncOrderStatusItem(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order, IOrderM2 dal)
        {
            try
            {
                order.shopID = cfg.shopID;
                // This DAL returns both tables at once: ecdt for the mall request and ErpDt for
                // the backup row.
                OrderCallBackParam detailInfo = dal.GetEshopOrderDetailItem(db, cfg, order);
                DataTable dt = detailInfo.ecdt;
                // Unlike the other paths, empty details return without tagging or a message.
                if (dt == null || dt.Rows.Count == 0)
                {
                    return;
                }
                if (cfg.isSyncOrderCallBackModifyOrder)
                {
                    OrderCallBackParam callbackTemp = dal.GetErpOrderInfoAndEshopOrderDetailItem(db, cfg, order.orderID, order.ErpOrderNo);
                    order.ErpOutStorageOrderInfo = GetErpOutStorageOrderInfo(order, callbackTemp);
                }
                // On success the backup stores ErpDt rather than ecdt.
                if (toServerStatus(db, cfg, order, detailInfo))
                {
                    var orderDal = new RaldalinOrderDal();
                    orderDal.AddOrderM2CallBack(db, order.shopID, order.orderID, detailInfo.ErpDt);
                }
            }
            catch (Exception ext)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncOrderCallBack--SyncOrderStatusItem出错--M2";
                log.Content.AppendNewLine(ext.Message + " " + order.GetJsonByObj());
                log.WriteLog(LogType.ERROR);
            }
        }
        /// <summary>
        /// 回写订单出库状态——订单表方式
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <param name="dal"></param>
        private void SyncOrderStatusItem(RaldalinConfig cfg, RaldalinNewOrder order, IOrderM3 dal)
        {
            try
            {
                // Opens its own connection from the shop ID instead of taking the caller's db.
                IDataBase db = DataBaseHelper.GetDB("" + cfg.shopID);
                order.shopID = cfg.shopID;
                DataTable dt = dal.GetEshopOrderDetailItem(db, cfg, order.orderID, order.ErpOrderNo);
                OrderCallBackParam callback = new OrderCallBackParam();
                callback.ecdt = dt;
                var orderDal = new RaldalinOrderDal();
                // Empty details tag the order and store a -1 manual-ship message instead of
                // calling the service.
                if (dt == null || dt.Rows.Count == 0)
                {
                    //订单明细已在ERP中做了全部修改，无法同步发货状态，请在商城手动发货
                    orderDal.UpdateSyncTag(db, order.orderID, order.shopID);
                    orderDal.UpdateSyncMessage(db, "订单明细已在ERP中做了全部修改或者对应商品关系不正确，无法同步发货状态，请在商城手动发货", order.orderID, order.ErpOrderNo, order.shopID, -1);

                    return;
                }
                // The return value is not used; on success the local tag and quantities are
                // already written inside UpdateSyncQty.
                toServerStatus(db, cfg, order, callback);
            }
            catch (Exception ext)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncOrderCallBack--SyncOrderStatusItem出错";
                log.Content.AppendNewLine(ext.Message + " " + order.GetJsonByObj());
                log.WriteLog(LogType.ERROR);
            }
        }
        /// <summary>
        /// 回写订单出库状态
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <param name="dal"></param>
        private void SyncOrderStatusItem(RaldalinConfig cfg, RaldalinNewOrder order, IOrderM4 dal)
        {
            try
            {
                IDataBase db = DataBaseHelper.GetDB("" + cfg.shopID);
                order.shopID = cfg.shopID;
                // The DAL returns an OrderCallBackParam directly, so any ErpCallBackRemark it sets
                // is sent along.
                OrderCallBackParam callback = dal.GetEshopOrderDetailItem(db, cfg, order.orderID, order.ErpOrderNo);
                var orderDal = new RaldalinOrderDal();
                if (callback.ecdt == null || callback.ecdt.Rows.Count == 0)
                {
                    //订单明细已在ERP中做了全部修改，无法同步发货状态，请在商城手动发货
                    orderDal.UpdateSyncTag(db, order.orderID, order.shopID);
                    orderDal.UpdateSyncMessage(db, "订单明细已在ERP中做了全部修改或者对应商品关系不正确，无法同步发货状态，请在商城手动发货", order.orderID, order.ErpOrderNo, order.shopID, -1);

                    return;
                }
                toServerStatus(db, cfg, order, callback);
            }
            catch (Exception ext)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncOrderCallBack--SyncOrderStatusItem出错";
                log.Content.AppendNewLine(ext.Message + " " + order.GetJsonByObj());
                log.WriteLog(LogType.ERROR);
            }
        }
        /// <summary>
        /// 回写订单出库状态_ERPP
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <param name="dal"></param>
        private void SyncOrderStatusItem(RaldalinConfig cfg, RaldalinNewOrder order, IOrderM5 dal)
        {
            try
            {
                IDataBase db = DataBaseHelper.GetDB("" + cfg.shopID);
                order.shopID = cfg.shopID;
                // There is no empty check here: a null ecdt makes getOrderOutStorageParam return
                // null, and rows that all have empty item IDs end in the tag-and-message branch
                // there.
                OrderCallBackParam callback = dal.GetEshopOrderDetailItem(db, cfg, order.orderID, order.ErpOrderNo);
                toServerStatus(db, cfg, order, callback);
            }
            catch (Exception ext)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncOrderCallBack--SyncOrderStatusItem出错";
                log.Content.AppendNewLine(ext.Message + " " + order.GetJsonByObj());
                log.WriteLog(LogType.ERROR);
            }
        }

        /// <summary>
        /// Returns the request dictionary, or null when there are no detail rows or no row with an
        /// item ID. The items out map links item ID to absolute quantity and is passed to
        /// UpdateSyncQty after a successful call.
        /// </summary>
        private Dictionary<string, string> getOrderOutStorageParam(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order, OrderCallBackParam detailInfo, out Dictionary<string, string> items)
        {
            // Created before any early return, so callers always get a non-null map.
            items = new Dictionary<string, string>();
            if (detailInfo == null || detailInfo.ecdt == null)
            {
                return null;
            }
            DataTable dt = detailInfo.ecdt;
            order.shopID = cfg.shopID;
            //根据ERP的仓库名称获取获取ERP仓库，获取ECSHOP仓库ID
            KtypeInfo kTypeInfo = SyncFactory.GetConfig("" + cfg.shopID).GetKtypeInfoByKTypeID(db, order.storageID);
            if (kTypeInfo != null)
            {
                string storageid = new RaldalinDal().GetEcShopStorageID(db, "" + kTypeInfo.Krec, cfg.shopID);
                order.EcShopStorageID = string.IsNullOrEmpty(storageid) ? "0" : storageid;
            }
            string itemIDs = "";
            string qty = "";
            Dictionary<string, string> remarks = new Dictionary<string, string>();
            Dictionary<string, string> prices = new Dictionary<string, string>();
            List<ParamOrderOutStorageGoods> goodsList = new List<ParamOrderOutStorageGoods>();
            bool isSyncOrderDetailSerial = OrderImportUtil.isSyncOrderDetailSerial(cfg);
            for (int i = 0, count = dt.Rows.Count; i < count; i++)
            {
                // Rows with an empty itemID are skipped entirely and appear in no list or map.
                if (!"".Equals(dt.Rows[i]["itemID"].ToString()))
                {
                    ParamOrderOutStorageGoods goods = new ParamOrderOutStorageGoods();
                    // A comma goes before every entry except the first, so itemIDs and qty stay
                    // aligned; rows (11, qty -2) and (12, qty 3) give "11,12" and "2,3".
                    if (!"".Equals(itemIDs))
                    {
                        itemIDs += ",";
                        qty += ",";
                    }
                    string itemID = dt.Rows[i]["itemID"].ToString();
                    var qtyString = Math.Abs(dt.Rows[i]["qty"].ToDecimalIfNull(0M)).ToString();
                    // A repeated itemID overwrites its entry here and in remarks and prices, while
                    // itemIDs, qty and goodsList keep one entry per row. This map keeps the
                    // unstripped quantity string.
                    items[itemID] = qtyString;
                    goods.itemID = itemID;
                    itemIDs += "" + itemID;
                    goods.qty = qtyString.RemoveInvalid0().ToDecimalIfNull(0M);
                    qty += qtyString.RemoveInvalid0();
                    // The serial is taken from the Serial column, falling back to remark when
                    // Serial is missing or blank.
                    if (isSyncOrderDetailSerial)
                    {
                        string remark = "";
                        if (dt.Columns.Contains("Serial"))//从serial字段取
                        {
                            remark = dt.Rows[i]["Serial"].ToString();
                        }
                        if (dt.Columns.Contains("remark") && string.IsNullOrWhiteSpace(remark))//从remark字段取
                        {
                            remark = dt.Rows[i]["remark"].ToString();
                        }
                        goods.remark = remark;
                        remarks[itemID] = remark;
                    }
                    // Optional columns are copied only when the table has them, so DAL queries
                    // with fewer columns still work and the missing fields keep their defaults.
                    if (dt.Columns.Contains("maxQty"))
                    {
                        decimal maxqty = dt.Rows[i]["maxQty"].ToDecimalIfNull(0M);
                        goods.maxQty = maxqty;
                    }
                    if (dt.Columns.Contains("unit"))
                    {
                        string unit = dt.Rows[i]["unit"].ToString();
                        goods.unit = unit;
                    }
                    if (dt.Columns.Contains("maxUnit"))
                    {
                        string maxUnit = dt.Rows[i]["maxUnit"].ToString();
                        goods.maxUnit = maxUnit;
                    }
                    if (dt.Columns.Contains("price"))
                    {
                        string price = dt.Rows[i]["price"].ToString();
                        goods.price = price;
                        prices[itemID] = price;
                    }
                    if (dt.Columns.Contains("disPrice"))
                    {
                        string disPrice = dt.Rows[i]["disPrice"].ToString();
                        goods.disPrice = disPrice;
                    }
                    if (dt.Columns.Contains("taxedPrice"))
                    {
                        string taxedPrice = dt.Rows[i]["taxedPrice"].ToString();
                        goods.taxedPrice = taxedPrice;
                    }
                    if (dt.Columns.Contains("productType"))
                    {
                        int productType = dt.Rows[i]["productType"].ToInt32IfNull(0);
                        goods.productType = productType;
                    }
                    goodsList.Add(goods);
                }
            }
            var qctdal = new RaldalinOrderDal();
            Dictionary<string, string> paramsource = new Dictionary<string, string>();
            string orderNoForRaldalin = order.orderID;
            // The request uses the parent order ID when there is one, but every local update still
            // uses order.orderID.
            if (!string.IsNullOrEmpty(order.parentOrderId))
            {
                orderNoForRaldalin = order.parentOrderId;
            }
            paramsource["orderID"] = orderNoForRaldalin;
            paramsource["itemIDs"] = itemIDs;
            paramsource["AssignId"] = order.AssignId;
            paramsource["remarks"] = remarks.GetJsonByObj();
            paramsource["prices"] = prices.GetJsonByObj();
            paramsource["byObj"] = "1";
            paramsource["goodsList"] = goodsList.GetJsonByObj();
            // Reached only when every row had an empty itemID; the order is tagged with a -1
            // manual-ship message and no request is sent.
            if ("".Equals(itemIDs))
            {
                //订单明细已在ERP中做了全部修改，无法同步发货状态，请在商城手动发货
                qctdal.UpdateSyncTag(db, order.orderID, order.shopID);
                qctdal.UpdateSyncMessage(db, "订单明细已在ERP中做了全部修改，无法同步发货状态，请在商城手动发货", order.orderID, order.ErpOrderNo, order.shopID, -1);
                return null;
            }
            paramsource["waybill"] = order.ErpWaybillcode;
            if (!string.IsNullOrEmpty(order.ErpWaybillcode))
            {
                paramsource["dlycorpcode"] = order.ErpdlyCorpcode;
            }
            else
            {
                // Without a waybill, the carrier code is sent as "0" whatever ErpdlyCorpcode
                // holds.
                paramsource["dlycorpcode"] = "0";
            }
            paramsource["qty"] = "" + qty;
            paramsource["storageID"] = order.EcShopStorageID;
            // isDeductStock is sent only when stock sync is on, and is "1" only with
            // ErpMinusRaldalinSyncVirQty and IsVirtualQtyIsDeductStock both set.
            if (cfg.isSyncStock)
            {
                if (cfg.StockSyncType == StockSyncTypeEnum.ErpMinusRaldalinSyncVirQty && cfg.IsVirtualQtyIsDeductStock)
                {
                    //需要传递扣减库存参数，扣减库存参数--是否按可用数扣减库存 （0:否；1:是；）
                    paramsource["isDeductStock"] = "1";
                }
                else
                {
                    paramsource["isDeductStock"] = "0";
                }
            }
            if (cfg.isSyncOrderCallBackModifyOrder && order.ErpOutStorageOrderInfo != null)
            {
                //尝试回传ERP订单信息，ERP修改订单信息的话，会在商城订单中有记录
                paramsource["ErpOutStorageOrderInfo"] = order.ErpOutStorageOrderInfo.GetJsonByObj();
            }
            if (!string.IsNullOrWhiteSpace(detailInfo.ErpCallBackRemark))
            {
                paramsource["ErpCallBackRemark"] = detailInfo.ErpCallBackRemark;
            }
            return paramsource;
        }

        /// <summary>
        /// Returns true only when the mall reports the order as waiting for buyer confirmation,
        /// finished or partly shipped; every other outcome returns false.
        /// </summary>
        private bool toServerStatus(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order, OrderCallBackParam detailInfo)
        {
            Dictionary<string, string> items;
            Dictionary<string, string> paramsource = getOrderOutStorageParam(db, cfg, order, detailInfo, out items);
            if (paramsource == null)
                return false;

            var qctdal = new RaldalinOrderDal();

            RaldalinServiceAPI by = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            CoreAPIResult<OrderOutStorageResult> res = by.OrderOutStorage(paramsource);
            // A null reply, a missing result or a non-zero code counts as failure. The message
            // falls back to a fixed text, and a delivery-failure push goes out.
            if (res == null || res.result == null || res.code != 0)
            {
                // Only this code also sets the sync tag; every other failure just records the -1
                // message.
                if (res?.code == 2003105)
                {
                    //商城未做生成订单
                    qctdal.UpdateSyncTag(db, order.orderID, order.shopID);
                }
                qctdal.UpdateSyncMessage(db, res?.message ?? "商城异常或者商城未响应", order.orderID, order.ErpOrderNo, order.shopID, -1);

                MsgPushHelper.instance(cfg).SendOrderDeliverFail(order.orderID);
                return false;
            }
            string tradeStatus = res.result.tradeStatus;
            // A closed trade is cancelled locally through a minimal order that carries only the
            // shop and order IDs; the sync tag and quantities are not touched.
            if ("TRADE_CLOSED" == tradeStatus)
            {
                //取消订单
                RaldalinNewOrder temporder = new RaldalinNewOrder();
                temporder.shopID = cfg.shopID;
                temporder.orderID = order.orderID;
                qctdal.UpdateCancel(db, temporder);
                return false;
            }
            // Any other status returns false with no local write.
            bool result = "WAIT_BUYER_CONFIRM_GOODS" == tradeStatus || "TRADE_FINISHED" == tradeStatus || "SELLER_PART_SEND_GOODS" == tradeStatus;//已发货，部分发货
            if (result)
            {
                // Runs before the event, so the tag and quantities are already stored when
                // subscribers run.
                UpdateSyncQty(db, qctdal, items, order, detailInfo);
                if (SyncOrderEvent != null)
                {
                    // The wave order data is loaded only when there is at least one subscriber.
                    OrderIndexResult orderResult = GetWaveOrderInfo(db, order.orderID, order.shopID);
                    SyncOrderEvent(cfg, orderResult, order.orderID);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取商城订单出库参数
        /// </summary>
        /// <param name="order"></param>
        /// <param name="orderCallBack"></param>
        /// <returns></returns>
        private ParamErpOrderInfo GetErpOutStorageOrderInfo(RaldalinNewOrder order, OrderCallBackParam orderCallBack)
        {
            // Returns null when there are no ERP rows, and getOrderOutStorageParam then leaves
            // ErpOutStorageOrderInfo out of the request.
            if (orderCallBack == null || orderCallBack.ErpDt == null || orderCallBack.ErpDt.Rows == null ||
                orderCallBack.ErpDt.Rows.Count == 0)
            {
                return null;
            }
            DataTable dt = orderCallBack.ErpDt;
            List<ParamErpOrderDetail> detailList = new List<ParamErpOrderDetail>();
            foreach (DataRow row in dt.Rows)
            {
                detailList.Add(new ParamErpOrderDetail()
                {
                    SkuID = row["EcShopSkuID"].ToString(),
                    ProductNo = row["pusercode"].ToString(),
                    ProductName = row["pfullname"].ToString(),
                    Qty = Math.Abs(row["Qty"].ToDecimalIfNull(0M)).ToString("F0"),
                    MaxQty = Math.Abs(row["assQty"].ToDecimalIfNull(0M)).ToString("F0"),
                    MaxUnitRate = Math.Abs(row["urate"].ToDecimalIfNull(0M)),
                    //AssUnitRate字段 erp的辅助单位=ERP基本单位/商城的辅助单位
                    MaxUnit = row["uname"].ToString()
                });
            }
            // Only OrderNo and OrderDetail carry data; the other header fields are sent empty or
            // zero.
            return new ParamErpOrderInfo()
            {
                OrderId = "",
                OrderNo = order.orderID,
                UserId = "",
                UserCoce = "",
                UserName = "",
                OrderState = "",
                FinalFee = 0M,
                DlyFee = 0M,
                BillCreateTime = "",
                BillUpdateTime = "",
                StorageID = "",
                OrderDetail = detailList
            };
        }

        /// <summary>
        /// Branches on the cfg field set by SyncOrderStatus and always returns true.
        /// </summary>
        private bool UpdateSyncQty(IDataBase db, RaldalinOrderDal qctdal, Dictionary<string, string> items, RaldalinNewOrder order, OrderCallBackParam detailInfo)
        {
            switch (cfg.DownLoadOrderType)
            {
                case DownLoadOrderTypeEnum.ERPOrderM2:
                    // M2 orders get tag value 2 and a backup of ErpDt; M3 and every other mode use
                    // the default tag overload and store quantities only.
                    qctdal.UpdateSyncTag(db, order.orderID, order.shopID, 2);
                    qctdal.UpdateSyncQty(db, order.orderID, order.shopID, items);
                    //同步成功的订单在erp订单做备份
                    qctdal.AddOrderM2CallBack(db, order.shopID, order.orderID, detailInfo.ErpDt);
                    break;
                case DownLoadOrderTypeEnum.ERPOrderM3:
                    qctdal.UpdateSyncTag(db, order.orderID, order.shopID);
                    qctdal.UpdateSyncQty(db, order.orderID, order.shopID, items);
                    break;
                default:
                    qctdal.UpdateSyncTag(db, order.orderID, order.shopID);//更新标志
                    qctdal.UpdateSyncQty(db, order.orderID, order.shopID, items);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Passes the call on to ImportWaveOrder unchanged, with the same database, order ID and
        /// shop ID.
        /// </summary>
        private OrderIndexResult GetWaveOrderInfo(IDataBase db, string orderId, int shopId)
        {
            return ImportWaveOrder.GetWaveOrderInfo(db, orderId, shopId);
        }
    }
}
