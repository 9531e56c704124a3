/*
 * Imports platform orders into the ERP, either as store transfer bills (bill type 701) written to
 * COtherBillindex and COtherMxBill, or by handing them to the sales order service that
 * SyncFactory.GetOrderM3 returns. AddErpOrder routes each order by the customer's POS record. A
 * transfer import runs inside one database transaction in AddErpOrder1: header through
 * addOrderIndex, lines through AddOrderDetail, then the RaldalinNewOrder relation row, with a
 * rollback on any failure. Cancellation, detail lookup and the unsynced list read the relation
 * row's bill type to choose between the transfer path and the sales service. Results travel as the
 * string codes "1" (imported), "" (already exists) and "0" (failed), which the batch methods tally
 * into ImportOrderResult.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version.QF.Common;
using RALDALIN.SDK;
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    /// Most public entry points hold no per-instance state; every database handle comes from
    /// MyDBHelper.DataBaseHelper.GetDB or is passed in by the caller.
    /// </summary>
    public class OrderM5 : IOrderM5
    {
        /// <summary>
        /// Bill type code of sales bills as stored in RaldalinNewOrder and vBillIndex; it is
        /// concatenated straight into SQL text, so it must stay a plain number.
        /// </summary>
        public const string XSBilltype = "11";
        /// <summary>
        /// Bill type of the store transfer bill; it is also written to RaldalinNewOrder through
        /// addRelation, which lets later calls tell the two paths apart.
        /// </summary>
        public const int BillType = 701;//调拨单
        #region V1491
        /// <summary>
        /// Cancels the ERP side of an order. Only a relation row whose bill type is 701 is
        /// cancelled here; any other row goes to the sales order service.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // With the two constants the filter reads "billtype in (11,701)", so one lookup finds
            // the order whichever path imported it.
            string sql = @"select a.orderID,a.erpOrderNo,a.issync,a.billType
                            from RaldalinNewOrder a
                            where a.billtype in (" + XSBilltype + "," + BillType + ") and  a.shopId = @shopId and a.orderID=@orderID";
            // Parameters are added on db just before the statement that uses them, so the call
            // order AddInParam then GetEntity matters.
            db.AddInParam("shopId", cfg.shopID.ToString());
            db.AddInParam("orderID", order.orderID);
            RaldalinNewOrder orderModel = db.GetEntity<RaldalinNewOrder>(sql);
            // If no row matches the shop and order, GetEntity may return null, and the order is
            // then handed to the sales order service.
            if (orderModel != null && orderModel.BillType == BillType)
            {
                // The stored ERP bill number, not the platform order id, identifies the transfer
                // bill to cancel.
                return delErpOrder1(db, cfg, orderModel);
            }
            return SyncFactory.GetOrderM3(cfg.shopID.ToString()).delErpOrder(db, cfg, order);
        }
        public virtual bool delErpOrder1(IDataBase db, RaldalinConfig cfg, RaldalinNewOrder order)
        {
            // Marks the header cancelled (BillStatus 1, CheckE copied from BillE, FromPosId 1,
            // reason text) and sets every line's Qty to 0. Because FromPosId becomes 1, the bill
            // no longer matches GetUnSyncList or GetEshopOrderDetailItem1, which both require
            // FromPosId=0.
            string sql = @"update cotherbillindex set BillStatus=1,CheckE = BillE,FromPosId=1,NotPassReason='【线上订单已取消】' where BillCode = @BillCode and Billtype=@Billtype;
                        update cothermxbill set Qty =0 where BillID = (select BillID from cotherbillindex where BillCode = @BillCode and Billtype=@Billtype);";
            db.AddInParam("BillCode", order.ErpOrderNo);
            db.AddInParam("Billtype", BillType);
            // The result is whatever ExecSQL reports for the two-statement batch; true means the
            // batch ran.
            bool re = db.ExecSQL(sql);
            if (!re)
            {
                return re;
            }

            return true;
        }

        /// <summary>
        /// Finds the relation row by shop, ERP number and order id, then picks the transfer or
        /// sales detail lookup by its bill type. The sales result is wrapped as ecdt so both paths
        /// return OrderCallBackParam.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            string sql = "select * from RaldalinNewOrder where shopID=@shopID and erpOrderNo=@erpOrderNo and orderID=@orderID";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("erpOrderNo", erpOrder);
            db.AddInParam("orderID", orderId);
            var order = db.GetEntity<RaldalinNewOrder>(sql);
            if (order.BillType == BillType)
            {
                return GetEshopOrderDetailItem1(db, cfg, orderId, erpOrder);
            }
            return new OrderCallBackParam() { ecdt = SyncFactory.GetOrderM3(cfg.shopID.ToString()).GetEshopOrderDetailItem(db, cfg, orderId, erpOrder) };
        }
        public virtual OrderCallBackParam GetEshopOrderDetailItem1(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Each returned line carries PreQty when it is non-zero, otherwise Qty: PreQty 0 with
            // Qty 5 yields 5, PreQty 3 yields 3. Only checked bills (BillStatus 1, FromPosId 0)
            // and lines with PreQty>=Qty or OrdStatus 99 are returned. The where clause on
            // q.ErpProductID drops lines that have no product relation for this shop.
            string sql = @"select a.PRec,case a.PreQty when 0 then  a.Qty else a.PreQty end as Qty,a.PreQty,a.OrdStatus,q.EcShopSkuID,0 as IsGift,q.OwnerID,0 as itemID,bill.billCode as ErpOrderId
                        from vCOtherMxBill a
                        left JOIN COtherBillindex  bill on a.billId=bill.billId and Bill.billtype='" + BillType + @"'
                        left join RaldalinProductRelations q on a.Prec=q.ErpProductID  and q.shopID=@shopID
                        where a.PRec=q.ErpProductID and bill.BillStatus=1 and bill.FromPosId=0 AND bill.billCode=@erpBillcode and (a.PreQty>=a.Qty or a.OrdStatus=99);";
            // The second result set lists platform items whose erpQty is still below qty, ordered
            // by itemID then goodsType, so it lines up with the ERP lines for matching.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            // Table 0 holds the ERP bill lines and table 1 holds the pending platform items, in
            // the order of the two statements.
            var ds= db.GetDataSet(sql);
            var param = new OrderCallBackParam();
            // With no ERP lines, the returned param has neither ErpDt nor ecdt set.
            if (ds.Tables[0]!=null&&ds.Tables[0].Rows!=null&& ds.Tables[0].Rows.Count>0)
            {
                param.ErpDt = ds.Tables[0];
                // ecdt first receives the raw item table because GetOrderItems reads both tables
                // from param; its result then replaces ecdt.
                param.ecdt= ds.Tables[1];
                param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            }
            return param;
        }
        #endregion V1491
        /// <summary>
        /// Lists orders not yet synced from both paths. Sales rows need a vBillIndex bill of type
        /// 11 that is not a draft and is checked; transfer rows need a COtherBillindex bill of type
        /// 701 with BillStatus 1 and FromPosId 0.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The local time is formatted as text and compared against NextSyncTime, so an order
            // is retried only once its next sync time has passed.
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            //查询出未完成，未同步的单子
            var sql = string.Format(@" select * from (
                            select a.orderID,erpOrderNo,issync
                            from  RaldalinNewOrder a 
                            inner join vBillIndex c on c.BillCode=a.erpOrderNo  and c.draft=0 and c.ifchecked=1 and c.BillType={0}
                            where a.issync=0 and a.billtype={1}  and a.shopId={2} 
                            and a.faileCount<6 and a.NextSyncTime<='{3}'
                            union all
                            select a.orderID,erpOrderNo,issync
                            from  RaldalinNewOrder a 
                            inner join COtherBillindex d on d.BillCode=a.erpOrderNo and d.BillStatus=1 and d.FromPosId=0 and d.BillType={4}
                            where a.issync=0 and a.billtype={5}  and a.shopId={6} 
                            and a.faileCount<6 and a.NextSyncTime<='{7}'
                            )a
                            order by  a.orderID desc"
                                , XSBilltype, XSBilltype, shopId, now, BillType, BillType, shopId, now);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        /// <summary>
        /// Imports a batch one order at a time and fires callEvent for each. A null or empty list
        /// returns all counts at zero without touching the database.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            var _num = new ImportOrderResult() { successCount = 0, failCount = 0 };
            if (orders == null || orders.Count == 0)
            {
                return _num;
            }
            for (int i = 0, count = orders.Count; i < count; i++)
            {
                string re = AddErpOrder(cfg, JobbatchId, orders[i]);
                switch (re)
                {
                    case "1"://导入成功
                        _num.successCount++;
                        break;
                    case ""://订单已存在
                        _num.existCount++;
                        break;
                    default:
                        _num.failCount++;
                        break;
                }
                // Both "1" and "" count as success for callEvent. AddErpOrder returns "" when the
                // order already exists.
                bool isSuccess = re == "1" || re == "";
                callEvent(cfg, orders[i], isSuccess);
            }
            return _num;
        }

        /// <summary>
        /// Imports one order with a generated ERP number and does not fire callEvent.
        /// </summary>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            #region 获取ERP单据号
            var _db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = new RaldalinOrderDal();
            int re = dal.Count(_db, cfg.shopID, order.orderID);
            // The number is derived from orderID plus the existing count for that order. For
            // example, order "A100" with count 2 feeds "A100_2" to getErpNumber, so repeated
            // imports of one order get distinct bill numbers.
            string erpOrderNo = OrderImportUtil.getErpNumber(order.orderID + "_" + re, cfg.shopID);
            #endregion 获取ERP单据号

            // Job batch 0 is used because no batch runs for a single order.
            string reCode = AddErpOrder(cfg, 0, order, erpOrderNo);
            var _num = new ImportOrderResult();
            switch (reCode)
            {
                case "1":
                    _num.successCount++;//成功
                    break;
                case "":
                    _num.existCount++;//已存在
                    break;
                default:
                    _num.failCount++;//订单失败
                    break;
            }
            return _num;
        }
        /// <summary>
        /// Re-imports the order named by an order log. It returns "0" on success and otherwise a
        /// message text.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var _db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var logDal = new RALDALINOrderLogDal();
            var log = logDal.GetModel(_db, logId, cfg.shopID);
            if (log==null)
            {
                return "日志不存在";
            }
            var api = new global::RALDALIN.SDK.RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var parame = new Dictionary<string, string> { { "orderID", log.OrderId } };
            // The order is fetched again from the platform by the log's OrderId, so current
            // platform data is imported, not what the log stored.
            var re = api.OrderGetAll(parame);
            if (re == null ||re.result.orders.Count==0)
            {
                return "商城订单已不存在";
            }
            var reCode = AddErpOrder(cfg, 0, re.result.orders[0]);
            // An order that already exists ("") counts as done, so its log state is still set to
            // 1.
            if (reCode!="1"&&reCode!="")
                return "同步失败";
            logDal.UpdateState(_db, logId, 1, log.OrderId,cfg.shopID.ToString());
            return "0";
        }
        /// <summary>
        /// 导入单个订单
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            // An empty ERP number makes addOrderIndex generate one from the platform order id.
            return AddErpOrder(cfg, jobbatchId, order, "");
        }
        /// <summary>
        /// 根据平台门店GETID获取对应的ERP门店
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopID"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public virtual BtypeInfo GetErpPosByEcShopUserId(IDataBase db, int shopID, string userId)
        {
            // Maps the platform customer to a POS record that is not deleted, through the first
            // ErpBtypeID found in RaldalinCustomerRelations for this shop. BRec, PosId, PosType
            // and KRec come back as text under the btypeid, btypeid3, BtypeType and ktypeId
            // aliases.
            string sql;
            sql = @"
               select convert(varchar,BRec) as btypeid,Brec,
                convert(varchar,PosId) as btypeid3,
                convert(varchar,PosType) as BtypeType,
                convert(varchar,KRec) as ktypeId
                from PosInfo b where deleted=0 and
                PosToBTypeRec in (select top(1) ErpBtypeID from  RaldalinCustomerRelations where EcShopStoreID =@userId and shopID=@shopID );";
            db.AddInParam("userId", userId);
            db.AddInParam("shopID", shopID);
            return db.GetEntity<BtypeInfo>(sql);
        }
        /// <summary>
        /// A customer with a POS record of PosType "1" is imported as a transfer bill; every other
        /// customer goes to the sales import. The result is "1", "" when the order already exists,
        /// or "0".
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            var logDal = new RALDALINOrderLogDal();
            var _db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Every order needs a customer relation with a POS record, even one that will go
                // to the sales import. Without it the order is logged with state 2 and fails here.
                var erpCfg = GetErpPosByEcShopUserId(_db, cfg.shopID, order.userID);
                if (erpCfg == null || string.IsNullOrEmpty(erpCfg.BtypeID))
                {
                    logDal.addLog(cfg.shopID, jobbatchId, order, "【" + order.userName + "】客户未设置对应关系或者未关联门店信息", 2, "0");
                    return "0";
                }



                var orders = new List<OrderIndexResult>();
                orders.Add(order);

                var re = new ImportOrderResult();
                // A POS id together with PosType "1" selects the transfer path.
                if (erpCfg != null && !string.IsNullOrEmpty(erpCfg.BtypeID3) && erpCfg.BtypeType == "1")
                {
                    // ImportOrder1 fires callEvent for this order, and a caller's loop such as
                    // ImportOrder fires it again with its own success rule.
                    re = ImportOrder1(cfg, jobbatchId, orders, ErpOrderNo);
                }
                else
                {
                    // The cast reaches OrderM3's four-argument AddErpOrder, which passes the ERP
                    // number through, and its code is returned unchanged.
                    return ((OrderM3)SyncFactory.GetOrderM3(cfg.shopID.ToString())).AddErpOrder(cfg, jobbatchId, order, ErpOrderNo);
                }
                // An existing order makes successCount 0 and existCount positive, so it is reported as "" here.
                return re != null && re.successCount > 0 ? "1" : (re != null && re.existCount > 0 ? "" : "0");
            }
            catch (Exception ex)
            {
                // Any exception is logged with state 3 and reported as "0".
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }
        /// <summary>
        /// 根据订单ID查询已经存在的订单
        /// </summary>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // The order ids are joined into an IN list that is inserted straight into the SQL
            // text.
            string joinOrderIds = orderIds.ToJoinSqlString();
            //判断ERP单据是否存在
            var sql = @"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            inner JOIN  vBillIndex b on a.erpOrderNo=b.BillCode
                            where
                             a.orderID in ({0}) and a.shopID='{1}';


                          ";
            sql = String.Format(sql, joinOrderIds, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();

        }
        /// <summary>
        /// Same tally as ImportOrder, but built on AddErpOrder1, and an order that already exists
        /// reports false to callEvent.
        /// </summary>
        public virtual ImportOrderResult ImportOrder1(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders, string ErpOrderNo = "")
        {
            var _num = new ImportOrderResult() { successCount = 0, failCount = 0 };
            if (orders == null || orders.Count == 0)
            {
                return _num;
            }

            foreach (var item in orders)
            {
                string rereCode = AddErpOrder1(cfg, JobbatchId, item, ErpOrderNo);
                switch (rereCode)
                {
                    case "1"://导入成功
                        _num.successCount++;
                        break;
                    case ""://订单已存在
                        _num.existCount++;
                        break;
                    default:
                        _num.failCount++;
                        break;
                }
                bool isSuccess = rereCode == "1";
                callEvent(cfg, item, isSuccess);
            }
            return _num;
        }

        /// <summary>
        /// Imports one order as a transfer bill. Header, lines, relation row and success log are
        /// all written in one transaction, so any failure leaves no partial bill.
        /// </summary>
        public virtual string AddErpOrder1(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order, string ErpOrderNo = "")
        {
            var logDal = new RALDALINOrderLogDal();
            var _db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // The transaction opens before any lookup, so each early return below must roll
                // back first, as each branch does.
                _db.BeginTransaction();
                var qctdal = new RaldalinOrderDal();
                // GetErpType supplies the shop's default ERP settings; the customer's POS record
                // overrides the customer and POS ids below.
                var erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(_db, cfg);
                if (erpCfg == null)
                {
                    _db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                //获取对应的POS门店-根据门店 ID(平台响应ID)
                BtypeInfo posInfo = GetErpPosByEcShopUserId(_db, cfg.shopID, order.userID);
                string btypeId = erpCfg.BTypeId;
                string btypeId3 = erpCfg.BTypeId3;
                // The POS values replace the defaults only when the POS record has a customer id;
                // otherwise the defaults stay.
                if (posInfo != null && !string.IsNullOrEmpty(posInfo.BtypeID))
                {
                    btypeId = posInfo.BtypeID;
                    btypeId3 = posInfo.BtypeID3;
                }
                erpCfg.BTypeId = btypeId;
                erpCfg.BTypeId3 = btypeId3;
                // A missing or non-numeric POS id converts to 0 and is rejected, so a transfer
                // bill always names a POS id of at least 1.
                if (erpCfg.BTypeId3.ToInt32IfNull(0) < 1)
                {
                    _db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "下单客户【" + order.userName + "】不是门店,不能导入为【配送单】", 2, "0");
                    return "0";
                }
                erpCfg = OrderImportUtil.GetOrderErpCfg(_db, erpCfg, posInfo, cfg, order);

                // The caller's order object is changed here: createTime becomes a date-only
                // string, and today's date is used when it cannot be parsed.
                order.createTime = order.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                int re = addOrderIndex(_db, cfg, erpCfg, order, ErpOrderNo);
                // -1 means the bill number already exists. The order is reported as existing ("")
                // with no log entry.
                if (re == -1)
                {
                    _db.RollbackTransaction();
                    return "";
                }
                if (re < 1)
                {
                    _db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "门店要货计划单导入失败", 2, "0");
                    return "0";
                }
                // AddOrderDetail returns "" on success or an error text that is written to the log
                // as the failure reason.
                var orderDetailStr = AddOrderDetail(_db, cfg, erpCfg, re, order);
                if (!string.IsNullOrEmpty(orderDetailStr))
                {
                    _db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, orderDetailStr, 2, "0");
                    return "0";
                }
                // The relation row stores bill type 701, which is how delErpOrder and
                // GetEshopOrderDetailItem later send this order back to the transfer methods.
                var relationResult = qctdal.addRelation(_db, cfg, order, ErpOrderNo, BillType, "门店要货计划单");
                if (!relationResult)
                {
                    _db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "门店要货计划单导入失败", 2, "0");
                    return "0";
                }
                // The success log is written through _db, so it commits or rolls back together
                // with the bill.
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入门店要货计划单成功", 1, "", _db);
                _db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // The rollback runs before logging so that the log entries are not written inside
                // the failed transaction.
                _db.RollbackTransaction();
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入门店要货计划单引发异常:" + ex.Message, 3, "0");
                this.writelog("导入门店要货计划单引发异常", cfg, ex);
            }
            return "0";
        }
        /// <summary>
        /// 插入订单主表
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // Uses the supplied ERP number, or derives one from the platform order id when it is
            // empty.
            var ordercode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ordercode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // The duplicate check is limited to bill type 701, so a sales bill with the same code
            // does not block the insert.
            DataTable dt = ExistsBill(db, ordercode, BillType);
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }
            db.AddInParam("IsUpDate", 0);
            db.AddInParam("CBillnumberid", Guid.NewGuid().ToString());
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillCode", ordercode);
            db.AddInParam("BillType", BillType);
            db.AddInParam("BillE", erpcfg.ETypeId);

            db.AddInParam("CheckE", 0);
            db.AddInParam("CheckDate", null);//方法内为当前时间
            db.AddInParam("PosId", erpcfg.BTypeId3);
            // The header is inserted with BillStatus 0 and FromPosId 0. GetUnSyncList and
            // GetEshopOrderDetailItem1 match it only once BillStatus is 1.
            db.AddInParam("BillStatus", 0);
            // Qty is the number of order lines, not units: three lines of five pieces each give 3.
            db.AddInParam("Qty", index.orderItems.Count);
            db.AddInParam("Total", index.finalFee);
            db.AddInParam("Comment", OrderImportUtil.GetCommentStr(index, cfg, 255));
            db.AddInParam("Explain", "");
            db.AddInParam("BillID", 0);
            db.AddInParam("FromPosId", 0);
            db.AddInParam("MoveCheckE", erpcfg.ETypeId);
            db.AddInParam("notPassReason", "");
            db.AddReturnParam();
            //进行操作        
            db.ExecProc("Gp_InsertCOtherBillIndex");
            // The procedure's return value is taken as the new bill id. AddErpOrder1 treats values
            // below 1 as failure and otherwise passes the id to AddOrderDetail as BillID.
            return db.GetReturnValue<int>();
        }
        /// <summary>
        /// 判断单据编码是否存在
        /// </summary>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, int billType)
        {
            // Returns the matching codes; an empty table means the code is free for this bill
            // type.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            var dt = db.GetDataTable("select billcode from COtherBillindex where BillCode=@billcode and BillType=@BillType");
            return dt;
        }
        /// <summary>
        /// 插入订单详细表
        /// </summary>
        /// <param name="index"></param>
        /// <param name="indexId"></param>
        /// <returns></returns>
        public virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index)
        {
            // Inserts one bill line per order item and stops at the first item that fails,
            // returning its message. The caller's rollback then removes any lines already
            // inserted.
            var createTime = index.createTime.ToDateTimeIfNull();//订单下单日期，年月日，如2015-09-29
            var details = index.orderItems;
            OrderImportUtil.GetKTypeList(db, cfg, details);
            var stockService = SyncFactory.GetStock(cfg.shopID.ToString());
            // Products for all items are loaded in one call, then matched to each item by
            // EcShopSkuID.
            var prodList = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<QFPtypeInfo>();
            var orderM3 = new OrderM3();
            for (int i = 0, count = details.Count; i < count; i++)
            {
                // An item with no matched product, or with a product lacking PtypeID, stops the
                // import with a message naming the sku.
                QFPtypeInfo product = prodList.Find(x => x.EcShopSkuID == details[i].skuId);
                if (product == null)
                {
                    //数据库中商品不存在
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                else if (string.IsNullOrEmpty(product.PtypeID))
                {//api没有返回平台对应ID
                    return "商品：【" + details[i].skuName + "】未在erp中查询到，请重新设置商品对应关系";

                }
                string prec = product.Prec.ToString(); //对应的ERPprec

                string vatrate = "0";
                decimal total = 0, price = 0;
                price = details[i].price.ToDecimalIfNull();
                total = details[i].total.ToDecimalIfNull();
                if (ValidationHelper.IsNullOrEmpty(vatrate) || decimal.Parse(vatrate) == 0)
                {
                    decimal.Parse(details[i].price);
                    decimal.Parse(details[i].total);
                }
                else//含税
                {
                    decimal price1 = decimal.Parse(details[i].price) / (1 + decimal.Parse(vatrate) / 100);
                    decimal total1 = decimal.Parse(details[i].total) / (1 + decimal.Parse(vatrate) / 100);
                }

                var goods = new Model.QueryParam.QueryGoodsBatchParam { cfg = cfg, ptypeId = product.Prec.ToString() };
                // Stock batch data for the product must exist before the line is written; only its
                // presence is checked.
                var batchInfo = stockService.GetGoodsBatchInfo(db, goods);
                if (batchInfo == null)
                {
                    return "商品：【" + details[i].skuName + "】未获取到库存批次信息请补足库存后在下载订单";
                }
                var qty = details[i].qty;//数量
                string unitId = "1"; //默认单位1 为个
                // The order item's unit is resolved through OrderM3. A unit with Rate 0 is
                // rejected, and unit "1" is used when no unit is found.
                var unitModel = orderM3.GetPtypeUnit(db, cfg, product, details[i]);
                if (unitModel != null)
                {
                    if (unitModel.Rate == 0)
                    {
                        return "商品：【" + details[i].skuName + "】的单位换算关系为0";
                    }
                    unitId = unitModel.unitId;
                    decimal rate = unitModel.Rate;
                }
                db.AddInParam("IsUpDate", 0);
                db.AddInParam("BillID", indexId);
                // Line numbers start at 1, so the first item gets ord 1.
                db.AddInParam("ord", i + 1);
                db.AddInParam("PRec", prec);
                db.AddInParam("Qty", qty);
                // Total is written as 0, while the item price and the raw total string go to the
                // retail columns.
                db.AddInParam("Total", 0);
                db.AddInParam("RetailPrice", price);
                db.AddInParam("RetailTotal", details[i].total);
                db.AddInParam("Unit", unitId);
                db.AddInParam("Comment", "");
                db.AddInParam("Explain", "");
                db.AddInParam("SourceBillNumberid", "");
                db.AddInParam("OrdStatus", 0);
                // preqty 0 with inqty set to the ordered qty means GetEshopOrderDetailItem1
                // reports Qty for these lines until PreQty changes.
                db.AddInParam("preqty", 0);
                db.AddInParam("inqty", qty);
                db.AddReturnParam();
                db.ExecProc("Gp_InsertCOtherMxBill");
                // A negative return from the procedure ends the import with a message naming the
                // item.
                if (db.GetReturnValue<int>() < 0)
                {
                    return "导入门店要货计划单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        /// <summary>
        /// Writes an error log whose caption carries the shop id. The exception trace is added only
        /// when an exception is given.
        /// </summary>
        protected void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            var _logger = LogHelper.GetLogger();
            _logger.Caption = "Winform服务之QF 销售出库单+门店要货计划单出错 shop:" + cfg.shopID.ToString();
            _logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                _logger.WriteTraceLog(ex);
            }
            _logger.WriteLog(LogType.Error);
        }
    }
}
