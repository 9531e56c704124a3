/*
 * Imports web-shop orders into the ERP's order tables as order documents of voucher type "8", and
 * supports the later steps of cancelling, listing and calling back on those orders. ImportOrder
 * passes each order to addErpOrder through MutexHelper.GetMutexExec, keyed by order ID. Inside one
 * transaction, addErpOrder calls addOrderIndex, addOrderDetail, addOrderFee, addOrderDetailDlyFee
 * and the relation insert in that order, and any failure rolls back and writes a log entry. The
 * result codes "1", "" and "0" mean imported, already present and failed. Other methods find
 * orders whose ERP order has become a non-draft sales document with no callback record, build item
 * tables for that callback, retry a logged import, and count ERP orders per month.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    /// <summary>
    /// 采购单
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        #region SP单头类型

        /// <summary>
        /// Voucher type of order documents in DlyNdxOrder and bakdlyorder. Every query here filters
        /// on it and every inserted row is written with it. GetEshopOrderDetailItem and
        /// GetAllOrderCountByDateTime write 8 as a literal, so a change here must be made there as
        /// well.
        /// </summary>
        public const string DlyNdxOrder = "8";
        #endregion

        /// <summary>
        /// 删除ERP订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Because the WHERE clause tests columns of b, rows with no matching document drop out
            // even though the join is a LEFT JOIN. A row comes back only for an uncancelled local
            // order whose ERP order document still has UserOver=0 and OrderOver=0.
            string selectSQL = @"select a.orderID,a.erpOrderNo,issync,b.vchcode
                            from RaldalinNewOrder a
                            left join DlyNdxOrder b on a.erpOrderNo = b.Number
                            where a.isCancel = 0  and b.UserOver=0 and b.OrderOver=0 and b.Vchtype=@b_Vchtype and a.shopId = '" + cfg.shopID.ToString() + "' and a.orderID=@a_orderID";

            db.AddInParam("a_orderID", order.orderID);
            db.AddInWhere("b_Vchtype", DlyNdxOrder);
            DataRow orderinfo = db.GetDataRow(selectSQL);
            // No row can mean an unknown order, an order already cancelled locally, or an ERP
            // document that is closed or missing. In each case nothing is deleted and true is
            // returned.
            if (orderinfo == null)
            {
                return true;
            }

            // The stored procedure receives the document's vchcode and the order voucher type as
            // two arguments.
            string sql = @"exec P_HH_DeleteDlyOrderForm " + orderinfo["vchcode"].ToString() + "," + DlyNdxOrder;

            bool result = db.ExecSQL(sql);
            // The local order is flagged isCancel=1 only after the ERP delete succeeds, so the
            // isCancel=0 filters used elsewhere then skip it. The return value reflects the delete
            // alone, not this update.
            if (result)
            {
                //更新订单状态
                sql = string.Format("update RaldalinNewOrder set isCancel = 1 where shopID = {0} and orderID = @orderID;",
                            cfg.shopID);
                // The second statement adds its own orderID parameter right before it runs.
                db.AddInParam("orderID", order.orderID);
                db.ExecSQL(sql);
            }
            return result;
        }

        /// <summary>
        /// 获取ERP订单商品明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId">订单ID</param>
        /// <param name="erpOrder">单据编号</param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            #region sql
            // First result set: sales lines (dlysale) from documents with vchtype 11 and draft=2
            // that were raised from the order document numbered @erpBillcode and have no row in
            // RaldalinOrderM2CallBack yet. Each line is mapped to a shop SKU through the product
            // relation table, matching a relation for the line's location (kwrec) or one with
            // ErpKWId 0. Only SKUs whose order items still have erpQty<qty are kept, and IsGift is
            // the line's Pstutas.
            string sql = @"select 
                        a.PtypeId,a.Qty,b.prec as Pid,q.EcShopSkuID,a.Pstutas AS IsGift,q.OwnerID,0 as itemID,bill.Number as ErpOrderId
                        from dlysale a
                        left JOIN dlyndx bill on  a.vchcode=bill.vchcode and bill.vchtype=11
                        left join ptype b on  a.PtypeId=b.ptypeid
                        left join kwtype k on a.kwtypeid=k.kwtypeid
                        left join RaldalinProductRelationsDetail q on ((b.prec=q.ErpProductID and k.kwrec=q.ErpKWId) or (b.prec=q.ErpProductID and q.ErpKWId=0)) and q.shopID=@shopID
                        where  b.prec=q.ErpProductID  
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)
                        and  a.vchcode in(
                            select a1.vchcode
                            from dlysale  a1
                            inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                            inner join DlyNdxOrder o1 on a1.ordercode=o1.Vchcode and o1.vchtype=8
                            where b1.vchtype=11 and b1.draft=2
                            and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number)
                            and o1.Number=@erpBillcode
                        );";
            #endregion

            // Second result set: the order items not yet fully matched (erpQty<qty), sorted by
            // itemID and then goodsType. It becomes Tables[1].
            sql += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            // shopID and orderId are used by both statements, so they are added once for the
            // batch.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);

            // Tables[0] and Tables[1] follow the order of the two SELECT statements in the batch.
            OrderCallBackParam result = new OrderCallBackParam() { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] };

            //复制为不会影响数据的数据表
            DataTable copydt = ds.Tables[0].Copy();

            // GetOrderItems gets result with the original ErpDt. Afterwards ErpDt is replaced by
            // the copy taken before the call, so the caller gets the rows as queried whatever
            // GetOrderItems does to its table.
            result.ecdt = OrderCallBackUtil.GetOrderItems(result);

            result.ErpDt = copydt;
            return result;
        }

        /// <summary>
        /// 获取未处理的数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Picks uncancelled orders of the shop with issync 0 or 2 whose ERP order document
            // already has at least one sales document (vchtype 11, draft=2) created from it that
            // has no callback record. storageID comes from the order document's ktypeid. Results
            // are newest first by id.
            string sql = string.Format(
                         @"select orderID,erpOrderNo,issync,b.ktypeid as storageID
                            from  RaldalinNewOrder a 
                            left join DlyNdxOrder b on a.erpOrderNo=b.Number and b.vchtype='{0}'
                            where (a.issync=0 or a.issync=2)   and a.isCancel=0  and a.shopId='{1}'  
                            AND EXISTS(select a1.vchcode
                                                    from dlysale  a1
                                                    inner JOIN dlyndx b1 on  a1.vchcode=b1.vchcode and b1.vchtype=11
                                                    where a1.orderCode=b.Vchcode and b1.vchtype=11 and b1.draft=2
                                                    and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.number))
                            order by id desc", DlyNdxOrder, shopId);

            // Each row is mapped onto a RaldalinNewOrder entity.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 导入ERP订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // existCount is not set here and starts at its default value.
            var result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;

            // A null or empty list returns all counters at zero and raises no events.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, len = orders.Count; i < len; i++)
            {
                string orderID = orders[i].orderID;

                // addErpOrder runs through MutexHelper.GetMutexExec with the order ID as the key,
                // and its string result comes back as r.
                Utils.MutexHelperAction action = addErpOrder;
                var r = MutexHelper.GetMutexExec(orderID, action, cfg, JobbatchId, orders[i]);
                // Maps addErpOrder's codes: "1" is a new import, "" means the ERP document already
                // existed, and anything else, such as "0", is a failure.
                switch (r)
                {
                    case "1": result.successCount++; break;
                    case "": result.existCount++; break;
                    default: result.failCount++; break;
                }

                // callEvent is raised for every order. The flag is true for both new and existing
                // imports: r "1" or "" gives true, and r "0" counts one failure and gives false.
                var issync = r == "1" || r == "" ?true:false;//导入成功后产生回调事件
                callEvent(cfg, orders[i], issync);
            }
            return result;
        }

        /// <summary>
        /// 订单是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            //检测订单是否存在
            db.AddInParam("billcode", billCode);
            // The number and the type must both match, so the same number under another voucher
            // type does not count as existing.
            db.AddInParam("BillType", billType);
            // Callers treat any returned row as "already exists".
            var exists = db.GetDataTable("select number from DlyNdxOrder where number=@billcode and VchType=@BillType");
            return exists;
        }

        /// <summary>
        /// 获取期间
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Reads the current accounting period from sysdata. TOP 1 has no ORDER BY, so one row
            // is expected.
            string SQL = "select top 1 SubValue from sysdata where SubName='period'"; //记录期间
            DataTable period = db.GetDataTable(SQL);
            // With no period row, "0" is written into both the header and the detail rows.
            if (period == null || period.Rows.Count == 0)
            {
                return "0";
            }
            return period.Rows[0]["SubValue"].ToString();
        }


        /// <summary>
        /// 新增ERP订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // Returns "1" on success, "" when the ERP document already exists, and "0" on any
            // failure. Failures are logged with level 2, and exceptions with level 3.
            RALDALINOrderLogDal orderLogDal = new RALDALINOrderLogDal();
            IDataBase db;
            // Each call opens its own database handle for the shop, which the transaction below
            // uses.
            db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Everything from here to the commit is one transaction, so a failure in any later
                // step also undoes the header and detail rows already inserted.
                db.BeginTransaction();

                //查询erp配置的信息
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without an ERP configuration the order is still checked against existing
                // documents. An order imported earlier reports "" instead of an error, so it is
                // counted as existing, not failed.
                if (erpcfg == null)
                {
                    string erpNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    var exists = ExistsBill(db, erpNumber, DlyNdxOrder);
                    if (exists != null && exists.Rows.Count > 0)
                    {
                        // The rollback comes before the log call. That log call receives no db, so
                        // it does not take part in this transaction.
                        db.RollbackTransaction();
                        return "";
                    }
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                //绑定客户
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // btypeId is null both when no customer binding exists and when the binding has an
                // empty BtypeID.
                string btypeId = (btypeInfo == null ? null : (string.IsNullOrEmpty(btypeInfo.BtypeID) ? null : btypeInfo.BtypeID));
                if (!string.IsNullOrEmpty(btypeId))
                {
                    // The customer bound to the buyer replaces the configured default customer
                    // only when a binding exists.
                    erpcfg.BTypeId = btypeId;
                }

                // The salesperson is worked out after the customer is chosen, and it also receives
                // the binding info.
                erpcfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpcfg, btypeInfo, cfg, order);

                // The one period read here is written into the header and into every detail row.
                string period = GetPeriod(db);

                //转订单幅表
                int nid = addOrderIndex(db, cfg, erpcfg, order, period);
                // -1 comes from addOrderIndex when a document with this number already exists. It
                // is rolled back quietly and reported as "", the same as the earlier existence
                // check.
                if (nid == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Zero or less means the header insert gave back no usable identity.
                if (nid < 1)
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2);
                    return "0";
                }


                //转订单明细
                string returnMsg = addOrderDetail(db, cfg, erpcfg, nid, period, order.orderItems, order.createTime.ToDateTimeIfNull(default(DateTime)));
                // Each step reports failure as a non-empty message, which goes into the log as is.
                if (!string.IsNullOrEmpty(returnMsg))
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, returnMsg, 2);
                    return "0";
                }

                //订单税金 支付费用 优惠券 存在一个或多个时转明细
                returnMsg = addOrderFee(db, cfg, erpcfg, nid, order);
                // The base addOrderFee returns null, which IsNullOrEmpty treats as success.
                if (!string.IsNullOrEmpty(returnMsg))
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, returnMsg, 2);
                    return "0";
                }

                //订单转运费明细
                returnMsg = addOrderDetailDlyFee(db, cfg, erpcfg, nid, period, order, order.createTime.ToDateTimeIfNull(default(DateTime)));
                // When freight is not booked as its own line, this step returns "" and has no
                // effect.
                if (!string.IsNullOrEmpty(returnMsg))
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, returnMsg, 2);
                    return "0";
                }

                // Records the link between the shop order and the ERP document. It runs inside the
                // same transaction, so a failed link also discards the document.
                RaldalinOrderDal dal = new RaldalinOrderDal();
                //订单与SP订单关联关系
                if (!dal.addRelation(db, cfg.shopID, order))
                {
                    db.RollbackTransaction();
                    orderLogDal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2);
                    return "0";
                }


                // The success log is given db, so it is written in the transaction and committed
                // together with the order.
                orderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);

                // The commit happens only after every step, including the success log, has
                // succeeded.
                db.CommitTransaction();

                return "1";
            }
            catch (Exception ex)
            {
                // On an exception the work is rolled back and logged with level 3, then control
                // falls through to return "0".
                db.RollbackTransaction();
                orderLogDal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3);
            }
            finally
            {
                // Runs on every path, including the returns inside try, so the transaction is
                // always released.
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// 转订单幅表
        /// </summary>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string period, string ErpOrderNo = "")
        {
            // A caller-supplied ErpOrderNo overrides the number generated from the order ID and
            // shop.
            string erpNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpNumber = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            //检测订单是否存在

            var exists = ExistsBill(db, erpNumber, DlyNdxOrder);
            // -1 is the "already exists" signal that addErpOrder turns into "".
            if (exists != null && exists.Rows.Count > 0)
            {
                return -1;
            }

            #region sql

            // Writes the document header as a draft (draft 1) with no discount (DefDiscount 0) and
            // YearPeriod 1. The returned identity becomes the vchcode of every detail row.
            string sql = @"INSERT INTO [DlyNdxOrder] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [ToDate],
	                                                     [Total],
	                                                     [YearPeriod],
	                                                     [DeptID]
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
	                                                     @number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @Comment,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @nTotal,
	                                                     @nYearPeriod,
	                                                     @DeptID
                                                    );";
            // @@IDENTITY returns the last identity value created in this session, which is read as
            // the new header's vchcode.
            sql += "select @@IDENTITY;";
            #endregion

            // The document date is the order's creation date, falling back to default(DateTime)
            // when it is missing.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpNumber);
            db.AddInParam("VchType", DlyNdxOrder);
            string summary = "gallelia:"; //默认写入366EC插件
            // Summary is built from the order and config, limited to 255 by the helper.
            summary = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Summary", summary);
            // The buyer's memo goes into Comment, cut to 255 by the helper.
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);    //客户ID
            db.AddInParam("etypeid", erpcfg.ETypeId); //业务员ID
            db.AddInParam("ktypeid", erpcfg.KTypeId);    //仓库ID
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", period);
            db.AddInParam("accounte", "");
            // inputno gets the same salesperson ID as etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            // ToDate is the import date, not the order date.
            db.AddInParam("szGatheringDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // The total is finalFee plus pmtFee. Freight is subtracted only when no freight
            // product is configured, which matches addOrderDetailDlyFee adding a freight line only
            // in that configured case. For example, finalFee 100, pmtFee 5 and dlyFee 10 give 95
            // without dlyFeePrec and 105 with it.
            decimal total = index.finalFee.ToDecimalIfNull(0) + index.pmtFee.ToDecimalIfNull(0);
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                total = total - (index.dlyFee.ToDecimalIfNull(0));
            }
            db.AddInParam("nTotal", total);
            db.AddInParam("nYearPeriod", 1);
            // A null department ID is written as an empty string.
            string DTypeId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            db.AddInParam("DeptID", DTypeId);
            // A null result from the insert becomes 0, which addErpOrder treats as failure.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 新增订单明细语句
        /// </summary>
        /// <returns></returns>
        public virtual string detailSql
        {
            // addOrderDetail and addOrderDetailDlyFee both use this statement. Each must add every
            // @ parameter it lists before running it, and redword is fixed to 'F' in the SQL.
            get
            {
                // Column AssQty maps to @dAssQty, Pstutas to @nPstatus and costmode to @nCostMode,
                // so the prefixed parameter names must be kept when adding values.
                return @"INSERT INTO  [bakdlyorder] 
	                                                                ([vchcode],
	                                                                         [atypeId],
	                                                                         [btypeId],
	                                                                         [etypeId],
	                                                                         [ktypeId],
	                                                                         [ktypeId2],
	                                                                         [PtypeId],
	                                                                         [Qty],
	                                                                         SideQty,
	                                                                         [discount],
	                                                                         [discountprice],
	                                                                         [costtotal],
	                                                                         [costPrice],
	                                                                         [blockno],
	                                                                         [GoodsBatchID],
	                                                                         [kwtypeid],
	                                                                         [price],
	                                                                         [total],
	                                                                         [Prodate],
	                                                                         [TaxPrice],
	                                                                         [TaxTotal],
	                                                                         [comment],
	                                                                         [date],
	                                                                         [usedtype],
	                                                                         [period],
	                                                                         [tax_total],
	                                                                         [tax],
	                                                                         [discounttotal],
	                                                                         AssQty,
	                                                                         AssPrice,
	                                                                         AssDiscountPrice,
	                                                                         AssTaxPrice,
	                                                                         UnitRate,
	                                                                         [costmode],
	                                                                         [vchtype],
	                                                                         [redword],
	                                                                         [unit],
	                                                                         [Pstutas],
	                                                                         [YearPeriod],
                                                                              pgholqty,
	                                                                         pgholInqty,
	                                                                         DeptID,jhdate
                                                                        ) 
 
                                                                        VALUES 
	                                                                        ( @vchcode,
	                                                                         @atypeId,
	                                                                         @btypeId,
	                                                                         @etypeId,
	                                                                         @ktypeId,
	                                                                         @ktypeId2,
	                                                                         @PtypeId,
	                                                                         @Qty,
	                                                                         @SideQty,
	                                                                         @discount,
	                                                                         @discountprice,
	                                                                         @costtotal,
	                                                                         @costprice,
	                                                                         @Blockno,
	                                                                         @GoodsBatchID,
	                                                                         @kwtypeid,
	                                                                         @price,
	                                                                         @total,
	                                                                         @ProDate,
	                                                                         @TaxPrice,
	                                                                         @TaxTotal,
	                                                                         @Comment,
	                                                                         @date,
	                                                                         @usedtype,
	                                                                         @period,
	                                                                         @tax_total,
	                                                                         @tax,
	                                                                         @discounttotal,
	                                                                         @dAssQty,
	                                                                         @dAssPrice,
	                                                                         @dAssDiscountPrice,
	                                                                         @dAssTaxPrice,
	                                                                         @dUnitRate,
	                                                                         @nCostMode,
	                                                                         @vchtype,
	                                                                         'F',
	                                                                         @unit,
	                                                                         @nPstatus,
	                                                                         @nYearPeriod,
                                                                             @pgholqty,	
	                                                                         @dpgholInqty,	
	                                                                         @DeptID,@jhdate
                                                                        );";
            }
        }

        /// <summary>
        /// 转订单明细
        /// </summary>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, List<OrderDetailResult> details, DateTime BillDate)
        {
            RaldalinDal raldalinDal = new RaldalinDal();
            string sql = detailSql;

            string DTypeId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            // Warehouse relations are loaded once for all items and then matched per item by
            // GetKType.
            List<RaldalinStorageRelations> store = OrderImportUtil.GetKTypeList(db, cfg, details);
            //先查询商品的对应关系是否存在
            PtypeQuery ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            // Stops at the first item that cannot be mapped or inserted and returns its message.
            // Earlier rows are undone by the caller's rollback.
            for (int i = 0, len = details.Count; i < len; i++)
            {
                // Looks up the item's mapped ERP product and location by the shop SKU ID from the
                // product query loaded before the loop.
                DataTable ptypedt = ptypeQuery.ptype.FilterDataTable("EcShopSkuID='" + details[i].skuId + "'");
                string ptypeid = (ptypedt == null || ptypedt.Rows.Count == 0) ? "" : ptypedt.Rows[0]["ptypeid"].ToString();

                string kwtypeid = (ptypedt == null || ptypedt.Rows.Count == 0) ? "" : ptypedt.Rows[0]["kwtypeid"].ToString();
                // An empty ptypeid, "-1" or "-2" all count as "no product mapping", and the whole
                // order fails.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // Unit rows for this product are filtered from the same query and passed to
                // Order.GetPtypeUnit to choose the unit and rate.
                DataTable ptypeunitdt = ptypeQuery.ptypeUnits.FilterDataTable(string.Format("ptypeid='{0}'", ptypeid));
                PtypeUnitAdpterResult unit = new Order().GetPtypeUnit(db, cfg, ptypeunitdt, ptypeid, details[i]);

                db.AddInParam("vchcode", indexId);
                // A fixed atypeid value, the same one the freight line writes.
                db.AddInParam("atypeid", "0000100001");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                // The warehouse is chosen per item from its StorageId, so items of one order can
                // go to different warehouses.
                string KTypeId = OrderImportUtil.GetKType(cfg, erpcfg, store, details[i].StorageId);
                db.AddInParam("ktypeid", KTypeId);
                db.AddInParam("kwtypeid", kwtypeid);
                db.AddInParam("ktypeid2", "");
                db.AddInParam("PtypeId", ptypeid);
                db.AddInParam("Qty", details[i].qty);
                db.AddInParam("discount", 1);
                db.AddInParam("DiscountPrice", details[i].price);
                db.AddInParam("CostTotal", 0);
                db.AddInParam("CostPrice", 0);
                db.AddInParam("Blockno", "");
                db.AddInParam("GoodsBatchID", 0);
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total);
                db.AddInParam("Prodate", "");
                db.AddInParam("DeptID", DTypeId);
                // Price and total are read as decimals, falling back to 0 when they cannot be
                // read.
                decimal _price = 0, _total = 0;
                _price = details[i].price.ToDecimal(0);
                _total = details[i].total.ToDecimal(0);


                decimal taxprice = 0;
                taxprice = Convert.ToDecimal("0");
                // tax is 0 / 100, written as "0.00".
                db.AddInParam("tax", (decimal.Parse(taxprice + "") / 100).ToString("0.00"));

                // With no tax, the tax-inclusive price and totals equal the plain price and total.
                db.AddInParam("TaxPrice", _price);
                db.AddInParam("TaxTotal", _total);
                db.AddInParam("Tax_total", _total);
                db.AddInParam("Comment", "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", period);
                // discount is 1, so discounttotal is the same as total.
                db.AddInParam("discounttotal", details[i].total);
                // The assistant-unit quantity comes from the chosen unit, not from the item's raw
                // quantity.
                db.AddInParam("dAssQty", unit.maxQty);
                // With a unit rate other than 1, the assistant prices use the item's maxPrice.
                // With rate 1, they repeat the base price.
                if (unit.Rate != 1)
                {
                    db.AddInParam("dAssPrice", details[i].maxPrice);
                    db.AddInParam("dAssDiscountPrice", details[i].maxPrice);
                    db.AddInParam("dAssTaxPrice", details[i].maxPrice);
                }
                else
                {
                    db.AddInParam("dAssPrice", _price);
                    db.AddInParam("dAssDiscountPrice", _price);
                    db.AddInParam("dAssTaxPrice", _price);
                }
                db.AddInParam("dUnitRate", unit.Rate);
                db.AddInParam("vchtype", DlyNdxOrder);
                db.AddInParam("nCostMode", 0);
                db.AddInParam("unit", unit.unitId);
                // Rows whose productType is "1" or whose price is zero get Pstutas 1. The callback
                // query in GetEshopOrderDetailItem reads this column back as IsGift.
                db.AddInParam("nPstatus", details[i].productType == "1" || details[i].price.ToDecimal(0) == 0 ? 1 : 0);
                db.AddInParam("nYearPeriod", 1);
                db.AddInParam("SideQty", 0);
                db.AddInParam("pgholqty", 0);
                db.AddInParam("dpgholInqty", 0);
                // The message names the item whose insert failed.
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }

            }
            return "";
        }

        /// <summary>
        /// 转订单费用
        /// </summary>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            // Adds no fee lines and returns null, which addErpOrder treats as success. It is
            // virtual, so a derived class can add tax, payment or coupon lines here.
            return null;
        }

        /// <summary>
        /// 导入运费头部信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="period"></param>
        /// <param name="index"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, OrderIndexResult index, DateTime BillDate)
        {
            // A missing freight amount counts as 0.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // Freight gets its own line only when a freight product is configured and the amount
            // is positive. This is the same condition under which addOrderIndex keeps freight in
            // the header total.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }

            string DTypeId = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;

            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", "0000100001");
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            // The freight line uses the configured default warehouse, not an item's warehouse.
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            // The configured freight product is the line's product.
            db.AddInParam("PtypeId", erpcfg.DlyFeePTypeId);
            // One unit at the freight amount, so price, total and discount total all equal dlyFee.
            db.AddInParam("Qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("CostTotal", 0);
            db.AddInParam("CostPrice", 0);
            db.AddInParam("Blockno", "");
            db.AddInParam("GoodsBatchID", 0);
            db.AddInParam("Price", dlyFee);
            db.AddInParam("total", dlyFee);
            db.AddInParam("Prodate", "");
            db.AddInParam("DeptID", DTypeId);
            decimal _price = 0, _total = 0;
            _price = dlyFee;
            _total = dlyFee;

            decimal taxprice = 0;
            taxprice = Convert.ToDecimal("0");

            db.AddInParam("TaxPrice", _price);
            db.AddInParam("TaxTotal", _total);
            db.AddInParam("Tax_total", _total);
            // tax is 0 / 100, written as "0.00", the same as on item lines.
            db.AddInParam("tax", (decimal.Parse(taxprice + "") / 100).ToString("0.00"));
            db.AddInParam("Comment", "");
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("jhdate", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("usedtype", 1);
            db.AddInParam("period", period);
            db.AddInParam("discounttotal", dlyFee);
            db.AddInParam("dAssQty", 1);
            db.AddInParam("dAssPrice", dlyFee);
            db.AddInParam("dAssDiscountPrice", dlyFee);
            db.AddInParam("dAssTaxPrice", _price);
            // Unit 0 with rate 1 and assistant quantity 1 mirror the base quantity and price.
            db.AddInParam("dUnitRate", 1);
            db.AddInParam("vchtype", DlyNdxOrder);
            db.AddInParam("nCostMode", 0);
            db.AddInParam("unit", 0);
            db.AddInParam("nPstatus", dlyFee == 0 ? 1 : 0);
            db.AddInParam("nYearPeriod", 1);
            db.AddInParam("SideQty", 0);
            db.AddInParam("pgholqty", 0);
            db.AddInParam("dpgholInqty", 0);
            // The freight row uses the same INSERT as item rows, so any parameter added to
            // detailSql must be supplied here too.
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        /// <summary>
        /// Lists uncancelled orders with issync 0 whose ERP number matches an order-type document,
        /// with that document's vchcode. The vchtype filter in WHERE turns the LEFT JOIN into a
        /// match-only join.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            string sql = string.Format(
                         @"select a.orderID,a.erpOrderNo,a.issync,b.vchcode
                            from RaldalinNewOrder a
                            left join DlyNdxOrder b on a.erpOrderNo = b.Number
                            where   a.issync=0 and a.isCancel=0 and b.vchtype='{0}'  and a.shopId = '{1}'"
                        , DlyNdxOrder, cfg.shopID);

            // Returns the raw table. Columns are orderID, erpOrderNo, issync and vchcode.
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 根据订单ID对单个订单尝试补偿导入
        /// </summary>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // This database handle is used only for the log lookup and the final state update.
            // addErpOrder opens its own handle.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal orderLogDal = new RALDALINOrderLogDal();
            // The log entry must belong to this shop.
            RALDALINOrderLog log = orderLogDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            // Fetches the current order from the shop API using the shop's credentials.
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

            Dictionary<string, string> param = new Dictionary<string, string>();
            param["orderID"] = log.OrderId;
            CoreAPIResult<OrdersListResult> resultOrder = api.OrderGetAll(param);
            // A null response or an empty orders list means the order can no longer be fetched.
            if (resultOrder == null || resultOrder.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }

            // Runs without the mutex and with batch ID 0, using the first order returned.
            var r = addErpOrder(cfg, 0, resultOrder.result.orders[0]);
            // "" counts as success because the ERP document already exists.
            if (r != "1" && r != "")
            {
                return "导入失败";
            }
            //处理成功状态改为已处理
            orderLogDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            // Here "0" means success, unlike addErpOrder, where "0" means failure.
            return "0";
        }

        /// <summary>
        /// 获取ERP订单总数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start">开始日期</param>
        /// <param name="end">结束日期</param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Style 23 cut to 7 characters groups by year and month, giving keys like "yyyy-MM".
            // Both end dates are inclusive, and documents whose number appears in RaldalinNewOrder are
            // not counted.
            string SQL = @"select CONVERT(varchar(7),[date], 23) as [date],count(vchcode) as [count] 
                            from DlyNdxOrder a
                            where Vchtype = 8
                            and CONVERT(date, [date]) >= '" + start.ToString("yyyy-MM-dd") + "' and CONVERT(date, [date]) <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.number )
                            group by CONVERT(varchar(7),[date], 23); ";

            // One row per year-month that has at least one order document in range.
            DataTable dataTable = db.GetDataTable(SQL);

            // Keys are the "yyyy-MM" strings and values are the counts, with a null count read as
            // 0. GROUP BY makes the keys unique.
            return dataTable.ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
    }
}
