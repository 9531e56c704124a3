/*
 * Supplies a base for version-specific order sync: most members are virtual defaults that throw
 * NotImplementedException or return an empty list or null until a subclass overrides them. The
 * concrete members build on those hooks. GetRepairList picks a repair source by
 * cfg.DownLoadOrderType and appends unsynced ERP cancellations. GetSaleDeliveryWmsbillList pages
 * deliveries through GetSaleDeliveryList and stamps waybills on rows that have already been pushed
 * out. StopBill normalizes the bill type, loads the up-order record through IWMS, dispatches to
 * StopBillOrder or RedBill, and saves the record. Import outcomes reach subscribers through
 * importOrderEvent, which is raised via callEvent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    /// <summary>
    /// Declared abstract, yet it has no abstract members: every member has a body. A subclass
    /// overrides only the operations its version supports, and the rest throw or return empty when
    /// called.
    /// </summary>
    public abstract class IOrder
    {
        #region 下单

        /// <summary>
        /// 下单
        /// </summary>
        /// <param name="cfg">配置信息</param>
        /// <param name="JobbatchId">日志ID</param>
        /// <param name="orders">订单</param>
        /// <returns></returns>
        public virtual ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // The default has no import logic, so calling it on a subclass that does not override
            // it throws NotImplementedException.
            throw new NotImplementedException();
        }

        /// <summary>
        /// 波次下单导单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 通过日志id下单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public virtual string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            throw new NotImplementedException();
        }
        #endregion



        /// <summary>
        /// Shared remark prefix; its trailing space separates it from whatever text is appended
        /// after it.
        /// </summary>
        public const string strRedBackRemark = "第三方红冲 ";

        #region 退货单

        /// <summary>
        /// 下载退货单
        /// </summary>
        /// <param name="raldalinConfig">配置信息</param>
        /// <param name="JobbatchId">日志Id</param>
        /// <param name="returnedOrders">退货单列表</param>
        /// <returns></returns>
        public virtual string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 从oms完成已入库的退货单回到QCT
        /// </summary>
        /// <param name="cfg">配置信息</param>
        /// <returns></returns>
        public virtual List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// The default throws, unlike GetExistsReturnedOrder and the repair-list hooks, which fall
        /// back to an empty list.
        /// </summary>
        public virtual List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 取消单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 删除已下载的订单
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="cfg">配置信息</param>
        /// <param name="order">订单实体</param>
        /// <returns></returns>
        public virtual bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The default throws, so a subclass that offers cancellation sync must override it.
        /// </summary>
        public virtual DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Single-goods detail lookup; the RaldalinNewOrder overload below calls it when
        /// cfg.IsOpenMatchMutiGoods is false.
        /// </summary>
        public virtual DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 返回所有不存在本地系统的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Subscribers receive the config, the order and a success flag whenever callEvent runs.
        /// </summary>
        public event writeOrderHandler importOrderEvent;
        /// <summary>
        /// C# lets only the declaring class invoke a field-like event, so subclasses raise
        /// importOrderEvent through this method. The null check skips the call when nobody has
        /// subscribed, which avoids a NullReferenceException.
        /// </summary>
        public void callEvent(RaldalinConfig cfg, OrderIndexResult order, bool isSuccess)
        {
            if (importOrderEvent != null)
            {
                importOrderEvent(cfg, order, isSuccess);
            }
        }

        /// <summary>
        /// 修复错误地址
        /// </summary>
        /// <param name="db">连接信息</param>
        /// <returns>受影响的数量</returns>
        public virtual List<string> RepairRaldalinNewOrder(IDataBase db, RaldalinConfig cfg)
        {
            // The default performs no repair and returns an empty list.
            return new List<string>();
        }


        /// <summary>
        /// Marked Obsolete, so callers get a compiler warning pointing them to the QueryPageParam
        /// overload; the default still throws.
        /// </summary>
        [Obsolete("请使用QueryPageParam参数")]
        public virtual List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize,
            int pageCurrent, out int rowCount, out int pageCount)
        {
            throw new NotImplementedException();
        }

        public virtual OrderCallBackParam GetErpOrderInfoAndEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg,
            string orderId, string erpOrder)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Multi-goods variant, chosen by the dispatching overload when cfg.IsOpenMatchMutiGoods is
        /// true.
        /// </summary>
        public virtual DataTable GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId,
            string erpOrder)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 获取订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order)
        {
            // Picks the detail query by the multi-goods matching flag and passes the order's
            // orderID and ErpOrderNo; a null cfg or order throws NullReferenceException here.
            if (cfg.IsOpenMatchMutiGoods)
            {
                return GetEshopOrderDetailItemMulti(db, cfg, order.orderID, order.ErpOrderNo);
            }
            else
            {
                return GetEshopOrderDetailItem(db, cfg, order.orderID, order.ErpOrderNo);
            }
        }

        /// <summary>
        /// 返回所有不存在本地系统的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="returnedOrderIds"></param>
        /// <returns></returns>
        public virtual List<RaldalinReturnedOrder> GetExistsReturnedOrder(IDataBase db, int shopId, List<string> returnedOrderIds)
        {
            // The default returns an empty list rather than throwing.
            return new List<RaldalinReturnedOrder>();
        }

        /// <summary>
        /// Non-virtual, so the type selection and the appended cancellations apply to every
        /// subclass; only the three per-type list sources can be overridden.
        /// </summary>
        public List<RaldalinNewOrder> GetRepairList(IDataBase db, RaldalinConfig cfg)
        {
            List<RaldalinNewOrder> l = new List<RaldalinNewOrder>();

            switch (cfg.DownLoadOrderType)
            {
                case DownLoadOrderTypeEnum.RepairSaleOutOrder:
                    l = GetRepairSaleOrderList(db, cfg.shopID);
                    break;
                case DownLoadOrderTypeEnum.RepairSaleOutOrder2:
                    l = GetRepairSaleOrder2List(db, cfg.shopID);
                    break;
                default:
                    // Overload resolution picks the (IDataBase, int) overload here, not this
                    // method, so this call is not recursion.
                    l = GetRepairList(db, cfg.shopID);
                    break;
            }

            // Guards against an override returning null, so AddRange below always has a list to
            // extend.
            if (l == null)
                l = new List<RaldalinNewOrder>();
            // Unsynced ERP cancellations are appended whatever the download type is, and
            // duplicates between the two lists are not removed.
            List<RaldalinNewOrder> NoneCancelList = new RaldalinOriginalOrderDal().GetUnSyncErpCancelList(db, cfg.shopID);

            if (NoneCancelList != null)
                l.AddRange(NoneCancelList);
            return l;
        }

        public virtual List<RaldalinNewOrder> GetRepairSaleOrder2List(IDataBase db, int shopId)
        {
            return new List<RaldalinNewOrder>();
        }

        public virtual List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            return new List<RaldalinNewOrder>();
        }

        public virtual List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            return new List<RaldalinNewOrder>();
        }

        #region 20200902 是否传递支付状态
        // 20200902 是否传递支付状态
        public virtual bool isPassBill(RaldalinConfig cfg)
        {
            // A missing config, or a null or empty ExtInfo, means the payment status is not
            // passed.
            if (cfg == null || cfg.ExtInfo == null || cfg.ExtInfo.Count == 0)
                return false;

            // Find takes the first extension whose KeyWord equals the PayStatus enum name; later
            // entries with the same key are ignored.
            RaldalinExtConfig ext = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.PayStatus.ToString());
            // Only a trimmed value of exactly "2" enables it: " 2 " gives true, while "1" or "02"
            // gives false.
            if (ext == null || ext.KeyValue.Trim() != "2")
                return false;
            return true;
        }
        #endregion

        /// <summary>
        /// 按日期获取所有单据的数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public virtual Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 列表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public virtual PageResult<List<OrderPageResult>> GetSaleDeliveryWmsbillList(IDataBase db, QueryOrderParam param)
        {
            // Paging comes from the overridable GetSaleDeliveryList, whose default throws; a null
            // page or a page with zero rows is returned untouched.
            PageResult<List<OrderPageResult>> orderPageResult = GetSaleDeliveryList(db, param);
            if (orderPageResult == null || orderPageResult.rowCount == 0)
            {
                return orderPageResult;
            }

            // Order codes are collected for every row, but ERP codes only where present, so both
            // kinds can be matched in one DAL lookup.
            List<string> raldalinOrders = orderPageResult.data.Select(s => s.OrderCode).ToList();
            List<string> erpOrderNos = orderPageResult.data.Where(p => !p.ErpOrderCode.IsNullOrEmpty()).Select(s => s.ErpOrderCode).ToList();
            // Only up-out records the DAL returns as successful for this shop are fetched; if none
            // are found, no row gets a waybill.
            List<RaldalinUpOutOrder> raldalinUpoutOrders = new RaldalinUpOutOrderDal().GetSuccessList(db, param.ShopId, raldalinOrders, erpOrderNos);
            if (raldalinUpoutOrders == null || raldalinUpoutOrders.Count == 0)
            {
                return orderPageResult;
            }

            //订单已经推送到克买仓
            CoreAPI sdk = new CoreAPI();
            // Read once, outside the loop, and handed to the helper by ref.
            int kmcShopId = param.WmsShopId;
            string kmcAppID = param.WmsAppId;
            foreach (var item in orderPageResult.data)
            {
                // A record matches when its ErpOrderNo equals either the row's OrderCode or its
                // ErpOrderCode; the first matching record wins.
                var outOrder = raldalinUpoutOrders.Where(p => p.ErpOrderNo == item.OrderCode || p.ErpOrderNo == item.ErpOrderCode).FirstOrDefault();
                SetWmsBillNo(sdk, ref kmcShopId, ref kmcAppID, item, outOrder);
            }
            return orderPageResult;
        }
        /// <summary>
        /// Leaves the row unchanged when no record matched or the WMS app id is empty.
        /// </summary>
        private static void SetWmsBillNo(CoreAPI sdk, ref int kmcShopId, ref string kmcAppID, OrderPageResult item, RaldalinUpOutOrder outOrder)
        {
            if (outOrder == null)
                return;

            //订单已经推送到克买仓则设置运单号
            if (!kmcAppID.IsNullOrEmpty())
            {
                // Example: app id "A1" and third-party order "T9" give waybill "CPIA1-T9" with
                // carrier code "KMC".
                item.Waybillcode = "CPI" + kmcAppID + "-" + outOrder.ThirdOrderNo;
                item.DlyCorpCode = "KMC";
            }
        }
        public virtual PageResult<List<OrderPageResult>> GetSaleDeliveryList(IDataBase db, QueryOrderParam param)
        {
            throw new NotImplementedException();
        }

        public virtual PageResult<List<OrderPageResult>> GetReturnedList(IDataBase db, QueryOrderParam param)
        {
            throw new NotImplementedException();
        }

        public virtual PageResult<List<RaldalinNewOrder>> GetUnSyncOrderPaystate(IDataBase db, QueryOrderParam param)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Defaults to true; a subclass overrides the getter to change it.
        /// </summary>
        public virtual bool OrderDeliverCheckDetailIsNull
        {
            get { return true; }
        }

        /// <summary>
        /// 获取原始订单的外部订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpOrders"></param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetShopOriginalOutOrder(IDataBase db, List<string> erpOrders)
        {
            List<RaldalinNewOrder> list = new List<RaldalinNewOrder>();
            // ToJoinSqlString turns the codes into the IN-clause text; an empty result returns
            // before any SQL runs.
            string inStr = erpOrders.ToJoinSqlString();
            if (inStr.IsNullOrEmpty())
                return list;
            // Links each new order to its parent original order in the same shop, and selects only
            // ErpOrderNo and OriginalInfo into the entity.
            string sql = $@"select a.ErpOrderNo,b.OriginalInfo from RaldalinNewOrder a inner join RaldalinOriginalOrder b on a.parentOrderId=b.orderID and a.shopID=b.shopId and a.erpOrderNo in ({inStr})";
            var dt = db.GetDataTable(sql);
            // No rows gives an empty list rather than null.
            if (dt == null || dt.Rows.Count == 0)
                return list;
            return dt.ToList<RaldalinNewOrder>(false);
        }

        /// <summary>
        /// 获取原始订单的外部订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpOrders"></param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetShopOriginalInOrder(IDataBase db, List<string> erpOrders)
        {
            // Like the outgoing version, an empty joined list returns an empty result before any
            // SQL runs.
            string inStr = erpOrders.ToJoinSqlString();
            if (inStr.IsNullOrEmpty())
                return new List<RaldalinNewOrder>();
            // Reads the returned-order log instead of the original-order table. It aliases
            // ErpReturnedOrderId to erpOrderNo and content to OriginalInfo, so the result fits the
            // same entity as the outbound lookup.
            string sql = $@"select ErpReturnedOrderId as erpOrderNo,content as OriginalInfo from RaldalinReturnedOrderLog where ErpReturnedOrderId in ({inStr})";

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 获取自定义字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpOrders"></param>
        /// <returns></returns>
        public virtual DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpOrders)
        {
            // The default returns null, not an empty table, when a version has no custom fields.
            return null;
        }

        /// <summary>
        /// 获取erp自定义字段
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpVchcode"></param>
        /// <param name="erpVchType"></param>
        /// <returns></returns>
        public virtual DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpVchcode, List<string> erpVchType)
        {
            return null;
        }

        public virtual DataTable GetErpOrderCustomFields(IDataBase db, List<string> erpVchcode, string tableName, string erpVchType)
        {
            return null;
        }
        /// <summary>
        /// 获取原始订单的外部订单数据,指定出库单ERP或
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpOrderNo"></param>
        /// <returns></returns>
        public virtual List<RaldalinNewOrder> GetEcShopOriginalByErpOrderNo(IDataBase db, List<string> erpOrderNo)
        {
            // Null or empty input returns an empty list before the SQL is built.
            if (erpOrderNo == null || erpOrderNo.Count == 0) return new List<RaldalinNewOrder>();
            // UNION ALL joins two routes from a BillType 11 bill code to an original order. One
            // goes through SaleBill, OrderBill and OrderIndex to the order whose BillCode is a new
            // order's erpOrderNo. The other uses the bill code itself as that erpOrderNo. Each
            // branch is DISTINCT on its own, but a row reached by both branches appears twice.
            string sql = @"select a.OriginalInfo,tmp.*
                            from RaldalinOriginalOrder a
                            inner join (
	                            select distinct qo.orderID,b.BillCode as ErpOrderNo
	                            from BillIndex b
	                            inner join SaleBill b1 on b.BillNumberId=b1.BillNumberId
	                            inner join OrderBill o1 on o1.OrderID=b1.OrderID
	                            inner join OrderIndex o on o.billNumberId=o1.billNumberID
	                            inner join RaldalinNewOrder raldalin on raldalin.erpOrderNo=o.Billcode
	                            inner join RaldalinOriginalOrder qo on raldalin.orderID=qo.orderID 
	                            where b.BillType=11 and b.BillCode in(" + erpOrderNo.ToJoinSqlString() + @")
                            ) tmp on tmp.orderID=a.orderID
                            union all
                            select a.OriginalInfo,tmp.*
                            from RaldalinOriginalOrder a
                            inner join (
	                            select distinct qo.orderID,b.BillCode as ErpOrderNo
	                            from BillIndex b
	                            inner join RaldalinNewOrder raldalin on raldalin.erpOrderNo=b.BillCode
	                            inner join RaldalinOriginalOrder qo on raldalin.orderID=qo.orderID 
	                            where b.BillType=11 and b.BillCode in(" + erpOrderNo.ToJoinSqlString() + ")\r\n                            ) tmp on tmp.orderID=a.orderID";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        #region 终止订单
        /// <summary>
        /// Returns true only after StopBillOrder or RedBill returns and the record is saved;
        /// failures surface as exceptions.
        /// </summary>
        public virtual bool StopBill(IDataBase db, int shopId, RaldalinConfig cfg, StopBillParam param)
        {
            EnumUpOrderType billType = param.billType.ToEnum<EnumUpOrderType>();
            //修改出库相关的单据为出库类型
            switch (billType)
            {
                case EnumUpOrderType.SaleOut:
                case EnumUpOrderType.OtherOut:
                    billType = EnumUpOrderType.OutOrder;
                    break;
                case EnumUpOrderType.RepairInfinite:
                case EnumUpOrderType.RepairInfiniteBorrow:
                    billType = EnumUpOrderType.RepairOrder;
                    break;
                case EnumUpOrderType.STOutInfinite:
                case EnumUpOrderType.STOutInfiniteBorrow:
                    billType = EnumUpOrderType.STOrder;
                    break;
            }
            // Writes the normalized name back into param, so StopBillOrder and RedBill see the
            // general type.
            param.billType = billType.ToString();

            IWMS wms = SyncFactory.GetWMS(shopId.ToString());
            // This value is passed on as the inOrOut argument, filters the bill configs below and
            // is used when saving the record.
            var sysDeliver = IWMS.GetOrderType(billType);
            ParamCallBack p = new ParamCallBack();
            p.ERPBillNo = param.billNo;
            // Loads this bill number's up-order record in Acceptance status; that record is what
            // gets updated and saved.
            RaldalinUpOrderBase quo = wms.CallBackGetRaldalinUpOrder(shopId, p, billType, EnumUpOrderStatus.Acceptance);

            try
            {
                param.cfg = cfg;
                // Transfer in and out orders go to StopBillOrder, and are marked StopBillSuccess
                // only if it returns without throwing.
                if (billType == EnumUpOrderType.RALDALIN_STInOrder || billType == EnumUpOrderType.RALDALIN_STOutOrder)//调拨单对方订单需要单独取消
                {
                    StopBillOrder(db, shopId, wms, quo, param, sysDeliver, billType);
                    quo.IsSync = ((int)EnumUpOrderStatus.StopBillSuccess);
                }
                else
                {
                    string erpOrderType = "";
                    RaldalinUpOrderBase raldalin = null;
                    // For RALDALIN_OutOrder and RALDALIN_InOrder, an enabled bill config whose
                    // OrderCode is the transfer type's ERP alias makes the transfer-typed up-order
                    // replace quo. That transfer record is then the one reversed and saved.
                    if (billType == EnumUpOrderType.RALDALIN_OutOrder)
                    {
                        erpOrderType = wms.GetErpBillType(EnumUpOrderType.RALDALIN_STOutOrder); //调拨出库单,调拨出库类型别称
                        var upOrderBillConfig = cfg.UpOrderBillConfig.Where(x => x.OrderType == sysDeliver && x.OrderUsing && x.OrderCode == erpOrderType).FirstOrDefault();
                        if (upOrderBillConfig != null)
                        {
                            //调拨出库单且开了先订后出按钮
                            raldalin = wms.GetUpOrder(db, shopId, param.billNo, ((int)EnumUpOrderType.RALDALIN_STOutOrder).ToString(), sysDeliver);
                        }
                    }
                    else if (billType == EnumUpOrderType.RALDALIN_InOrder)
                    {
                        erpOrderType = wms.GetErpBillType(EnumUpOrderType.RALDALIN_STInOrder); //调拨出库单,调拨入库类型别称
                        var upOrderBillConfig = cfg.UpOrderBillConfig.Where(x => x.OrderType == sysDeliver && x.OrderUsing && x.OrderCode == erpOrderType).FirstOrDefault();
                        if (upOrderBillConfig != null)
                        {
                            //调拨出库单且开了先订后出按钮
                            raldalin = wms.GetUpOrder(db, shopId, param.billNo, ((int)EnumUpOrderType.RALDALIN_STInOrder).ToString(), sysDeliver);
                        }
                    }
                    if (raldalin != null)
                    {
                        quo = raldalin;
                    }
                    RedBill(db, shopId, wms, cfg, quo, param, sysDeliver, billType);
                }
            }
            catch (WMSException ex)
            {
                // A message containing "未找到" skips saving the message onto the record. In both
                // cases a new WMSException with the same code and message is thrown, so the
                // original stack trace is not carried.
                if (!ex.Message.Contains("未找到"))
                {
                    quo.Message = ex.Message;
                    wms.UpdateUpOrder(db, quo, sysDeliver);
                }
                throw new WMSException(ex.ErrorCode, ex.Message);
            }
            // Reached only when no exception was thrown; other exception types propagate without
            // this save.
            wms.UpdateUpOrder(db, quo, sysDeliver);
            return true;
        }

        public virtual void SetRaldalinUpOrderSync(RaldalinUpOrderBase raldalinUpOrder, StopBillParam param,
            EnumUpOrderStatus orderStatus)
        {
            // For transfer orders the stop result is written into CallBackErpNewOrderNo instead of
            // IsSync.
            if (raldalinUpOrder.ErpOrderType == ((int)EnumUpOrderType.RALDALIN_STInOrder).ToString()
                || raldalinUpOrder.ErpOrderType == ((int)EnumUpOrderType.RALDALIN_STOutOrder).ToString())
            {
                // The field holds comma-separated bill numbers. The first one equal to
                // param.billNo replaces the whole field with that number plus a 成功 or 失败 suffix:
                // "A,B" with billNo "B" and success becomes "B(终止成功)". With no match the field
                // stays unchanged.
                string[] arr = raldalinUpOrder.CallBackErpNewOrderNo.Split(',').ToList().ToArray();
                foreach (var v in arr)
                {
                    if (v == param.billNo)
                    {
                        raldalinUpOrder.CallBackErpNewOrderNo = v + "(终止"
                            + (orderStatus == EnumUpOrderStatus.StopBillSuccess ? "成功" : "失败") + ")";
                        break;
                    }
                }
            }
            else
            {
                // Other bill types store the status as its integer value in IsSync.
                raldalinUpOrder.IsSync = ((int)orderStatus);
            }
        }

        public virtual void StopBillOrder(IDataBase db, int shopId, IWMS wms, RaldalinUpOrderBase raldalinUpOrder,
            StopBillParam param, int inOrOut, EnumUpOrderType billType)
        {
            // Throws a version-unsupported message, so StopBill needs a subclass override to stop
            // transfer orders.
            throw new NotImplementedException("本版本不支持");
        }

        public virtual void RedBill(IDataBase db, int shopId, IWMS wms, RaldalinConfig cfg, RaldalinUpOrderBase raldalinUpOrder,
            StopBillParam param, int inOrOut, EnumUpOrderType billType)
        {
            // Throws the same way, so StopBill needs a subclass override for every non-transfer
            // bill type.
            throw new NotImplementedException("本版本不支持");
        }
        #endregion


        public virtual OrderGetProductSalesHistoryPageResult GetProductSalesHistory(IDataBase db, RaldalinConfig cfg, OrderGetProductSalesHistoryParam param)
        {
            throw new NotImplementedException("本版本不支持");
        }


        public virtual List<ParamUpdateEcOrderIndex> GetEcOrderIndexResult(IDataBase db, RaldalinConfig cfg, List<string> erpOrderIds)
        {
            throw new NotImplementedException();
        }

        public void writeLog(string title, Exception ex)
        {
            // Each call fetches a logger and sets its caption before writing; this overload writes
            // the exception as a trace log.
            ILog log = LogHelper.GetLogger();
            log.Caption = title;
            log.WriteTraceLog(ex);
        }
        public void writeLog(string title, string msg)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = title;
            // Appends msg as a new content line, then writes the log.
            log.Content.AppendNewLine(msg);
            log.WriteLog();
        }
        /// <summary>
        /// 订单写入ERP；版本不支持时抛出
        /// </summary>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Overload that also takes a preset ErpOrderNo; the default throws like the one above.
        /// </summary>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 退货单写入ERP；版本不支持时抛出
        /// </summary>
        public virtual string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 写订单明细
        /// </summary>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// 写订单运费明细
        /// </summary>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            throw new NotImplementedException();
        }
    }
}
