/*
 * Imports an e-commerce order into the ERP sales-order tables t_XS_Order and t_XS_OrderEntry, and
 * also cancels such orders, lists orders awaiting callback and counts orders per month.
 * AddErpOrder drives the import inside one transaction: it resolves the ERP config, customer and
 * employee, then AddOrderIndex writes the header under a key from GetICMaxNum, and addOrderDetail,
 * addOrderFee and addOrderDetailDlyFee add lines under that key before the order relation is
 * recorded. Every import step shares one IDataBase, and parameters are added to it just before the
 * ExecSQL that uses them, so each add-parameters-then-execute pair must run in order. Failures
 * roll back and log, returning "0"; "" means the bill already exists, and "1" means success.
 */
using RALDALIN.Client.Infrastructure.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq.Expressions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class OrderM2 : YunV70.OrderM2
    {
        /// <summary>
        /// Written to every new header's FClassTypeID and used to filter t_XS_Order in every query
        /// of this class, so only bills of this class are seen or deleted.
        /// </summary>
        public const string FClassTypeID = "1030001";
        /// <summary>
        /// Written to the header's FBillTypeID column by AddOrderIndex.
        /// </summary>
        public const int FBillTypeID = 3031; 

        #region 添加ERP订单
        public override string AddErpOrder(RaldalinConfig cfg, int jobBatchId, OrderIndexResult order)
        {
            var raldalinLogDal = new RALDALINOrderLogDal();
            string shopId = cfg.shopID.ToString();
            // Each shop gets its own database handle, and all steps below share it and its
            // transaction.
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId);
            try
            {
                // Every return path below either rolls back or commits this transaction, so no
                // partial order stays behind.
                db.BeginTransaction();
                //1.获取单据对应标识
                var erpCfg = SyncFactory.GetConfig(shopId).GetErpType(db, cfg);
                // With no ERP config the order cannot be built; an already existing bill is
                // reported as "" without a log, while any other case is logged as missing setup
                // and returns "0".
                if (erpCfg == null)
                {
                    string FBillNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    DataTable existsOrderTb = ExistsBill(db, FBillNo, OrderM2.FTranType);
                    if (existsOrderTb != null && existsOrderTb.Rows.Count != 0)
                    {
                        //该订单已存在
                        db.RollbackTransaction();
                        return "";
                    }
                    else
                    {
                        db.RollbackTransaction();
                        raldalinLogDal.addLog(cfg.shopID, jobBatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", OrderActionType.createOrder, "0", null);
                        return "0";
                    }
                }
                var erpBtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // A buyer mapped to an ERP customer with a non-empty BtypeID makes the header use
                // that mapping's Brec; otherwise the configured default customer is kept.
                string BTypeId = erpBtype == null || string.IsNullOrEmpty(erpBtype.BtypeID) ? erpCfg.BTypeId : erpBtype.Brec.ToString();// 优先使用买家id对应的客户
                erpCfg.BTypeId = BTypeId;
                // ETypeId must be set before AddOrderIndex, which derives the department from it.
                erpCfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpCfg, erpBtype, cfg, order); // 获取业务员区域信息根据配置条件
                //2.导入订单单头
                int indexId = AddOrderIndex(db, cfg, erpCfg, order);
                // -1 from AddOrderIndex means a bill with the same number already exists, so the
                // import is treated as already done and nothing is logged.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Any other value below 1 means no usable primary key came back from GetICMaxNum
                // or the header insert failed.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, jobBatchId, order, "订单导入失败！", OrderActionType.createOrder, "0", null);
                    return "0";
                }
                //3.导入订单单身
                var orderTime = order.createTime.ToDateTimeIfNull(DateTime.MinValue);
                // Lines are numbered from 1 in order; the freight line later takes the next number
                // after them.
                string logMessage = this.addOrderDetail(db, cfg, erpCfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull(DateTime.MinValue));
                if (!string.IsNullOrEmpty(logMessage))
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, jobBatchId, order, logMessage, OrderActionType.createOrder, "0");
                    return "0";
                }
                //4.订单优惠金额
                logMessage = this.addOrderFee(db, cfg, erpCfg, indexId, order);
                if (!string.IsNullOrEmpty(logMessage))
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, jobBatchId, order, logMessage, OrderActionType.createOrder, "0");
                    return "0";
                }
                // The freight line is added only when a freight item and a positive fee exist; an
                // empty message means nothing to add or success.
                logMessage = this.addOrderDetailDlyFee(db, cfg, erpCfg, indexId, order, order.createTime.ToDateTimeIfNull(DateTime.MinValue));
                //5.订单邮费信息
                if (!string.IsNullOrEmpty(logMessage))
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, jobBatchId, order, logMessage, OrderActionType.createOrder, "0");
                    return "0";
                }
                //6. 创建订单关系
                if (new RaldalinOrderDal().addRelation(db, cfg.shopID, order) == false)
                {
                    db.RollbackTransaction();
                    raldalinLogDal.addLog(cfg.shopID, jobBatchId, order, "订单导入失败", OrderActionType.createOrder, "0", null);
                    return "0";
                }
                // The success log gets the transaction's db and is written before the commit; the
                // failure logs above run after rollback and get null.
                raldalinLogDal.addLog(cfg.shopID, jobBatchId, order, "导入订单成功", OrderActionType.success, "",db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back the whole import, and the message is logged before
                // falling through to return "0".
                db.RollbackTransaction();
                raldalinLogDal.addLog(cfg.shopID, jobBatchId, order, "导入订单引发异常:" + ex.Message, OrderActionType.exception, "0", null);
            }
            return "0";
        }
        #endregion
        #region 订单取消，删除erp订单
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Because b.FClassTypeID is tested in WHERE, orders whose bill number has no matching
            // t_XS_Order row of this class are excluded, so the left join acts like an inner join.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,issync,b.FID
                            from {0}RaldalinNewOrder a
                            left join t_XS_Order b on a.erpOrderNo = b.FBillNo
                            where a.isCancel=0 and b.FClassTypeID={1} and a.shopId={2} and a.orderID=@a_orderID", GlobalVariable.databaseName, FClassTypeID,cfg.shopID);
            db.AddInParam("a_orderID", order.orderID);
            DataRow row = db.GetDataRow(sql);
            // No uncancelled order with a bill of this class means there is nothing to delete,
            // which counts as success.
            if (row == null)
            {
                return true;
            }
            // FID falls back to 0 when the column is null.
            long FID = row["FID"].ToInt64IfNull(0);
            // The header status is reset and check fields cleared first, then header and entry
            // rows are deleted in the same batch.
            sql = string.Format(@"update t_XS_Order set FStatus={0},FCheckDate='',FCheckerID=0 where FID={1};
                     DELETE t_XS_Order WHERE FID={2};
                     DElETE t_XS_OrderEntry where FID={3};", 0, FID, FID,FID);
            bool isok = db.ExecSQL(sql);
            if (isok)
            {
                // The order is marked cancelled only when the delete batch succeeded, so a failed
                // delete can be retried later.
                sql = string.Format("update {0}RaldalinNewOrder set isCancel=1 where shopID={1} and orderID = @cancel_orderID;", GlobalVariable.databaseName, cfg.shopID);
                db.AddInParam("cancel_orderID", order.orderID);
                db.ExecSQL(sql);
            }
            return isok;
        }
        #endregion
        #region 订单M2调用
        /// <summary>
        /// First query returns ERP entry lines of erpOrder whose product maps to a SKU still short
        /// of quantity (erpQty below qty), limited to bills that have a stock bill with FStatus
        /// above 0 and no callback record yet; the second query returns those outstanding
        /// e-commerce items.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //库存与明细不一致的单据
            string sql = string.Format(@"select 
                            b.FNumber as PtypeId,
                            a.FQty as Qty,
                            b.FItemID as Pid,
                            q.EcShopSkuID,
                            0 AS IsGift,
                            q.OwnerID,
                            0 as itemID,
                            bill.FBillNo as ErpOrderId
                        from t_XS_OrderEntry a
                        left JOIN t_XS_Order bill on  a.FID=bill.FID and bill.FClassTypeID={0}
                        left join t_ICItem b on  a.FItemID=b.FItemID
                        left join {1}RaldalinProductRelations q on b.FItemID=q.ErpProductID  and q.shopID=@shopID
                        where  b.FItemID=q.ErpProductID  
                        and  q.EcShopSkuID  in(select  goodsID  from  {2}RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)
                        and  a.FID in(
                            select a1.FID
                            from t_XS_OrderEntry  a1
                            inner join t_XS_Order b1 on a1.FID=b1.FID
                            inner join T_CC_StockBillEntry o on a1.FID=o.FID_SRC and a1.FEntryID=o.FEntryID_SRC and o.FClassID_SRC={3}
                            inner join t_CC_StockBill o1 on o1.FID=o.FID
                            where Not EXISTS(select id from {4}RaldalinOrderM2CallBack where erpOrderNo=b1.FBillNo)
                            and o1.FStatus>{5} and b1.FClassTypeID={6}
                            and b1.FBillNo=@erpBillcode
                        );",
                            FClassTypeID, GlobalVariable.databaseName, GlobalVariable.databaseName, FClassTypeID, GlobalVariable.databaseName, 0, FClassTypeID
                        );
            sql += " select * from  " + GlobalVariable.databaseName + "RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            // The three parameters are shared by both statements in the batch.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            // The two SELECT statements arrive as Tables[0] (ERP lines) and Tables[1] (e-commerce
            // items).
            DataSet data = db.GetDataSet(sql);
            OrderCallBackParam reval = new OrderCallBackParam { ErpDt = data.Tables[0], ecdt = data.Tables[1] };
            // ErpDt is set back to this copy after GetOrderItems runs, so the returned ErpDt holds
            // the ERP rows as queried.
            DataTable raldalinTb = data.Tables[0].Copy();
            reval.ecdt = OrderCallBackUtil.GetOrderItems(reval);
            reval.ErpDt = raldalinTb;
            return reval;
        }
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists unsynced, uncancelled orders of this shop that have a bill of this class, for
            // the cancel-sync pass.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.FID
                            from {0}RaldalinNewOrder a
                            left join t_XS_Order b on a.erpOrderNo = b.FBillNo
                            where a.issync=0 and a.isCancel=0 and b.FClassTypeID={1} and a.shopId = {2}", GlobalVariable.databaseName, FClassTypeID,cfg.shopID);
            return db.GetDataTable(sql);
        }
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db,int shopId)
        {
            // Picks uncancelled orders with issync 0 or 2 and a bill of this class; the EXISTS
            // clause requires a sales order of this class with a stock bill at FStatus 1 and no
            // callback record. Waybill, phone and storage columns are returned as empty strings
            // for the entity mapping.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,'' as storageID
                            from {0}RaldalinNewOrder a 
                            left join t_XS_Order b on a.erpOrderNo=b.FBillNo
                            where (a.issync=0 or a.issync=2) and b.FClassTypeID={1}  and a.isCancel=0 
                            AND EXISTS(select a1.FID
                                    from t_XS_OrderEntry  a1
                                    inner join t_XS_Order b1 on a1.FID=b1.FID
                                    inner join T_CC_StockBillEntry o on a1.FID=o.FID_SRC and a1.FEntryID=o.FEntryID_SRC and o.FClassID_SRC={2}
                                    inner join t_CC_StockBill o1 on o1.FID=o.FID
                                    where Not EXISTS(select id from {3}RaldalinOrderM2CallBack where erpOrderNo=b1.FBillNo)
                                    and o1.FStatus=1 and b1.FClassTypeID={4})
                            AND a.shopId={5}", GlobalVariable.databaseName, FClassTypeID, FClassTypeID, GlobalVariable.databaseName, FClassTypeID, shopId);

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        #endregion
       
        #region [重载方法]
        /// <summary>
        /// 创建单头订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpCfg"></param>
        /// <param name="order"></param>
        /// <param name="erpOrderNo"></param>
        /// <returns></returns>
        public override int AddOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpCfg, OrderIndexResult order, string erpOrderNo = "")
        {
            // A caller may pass its own bill number; otherwise the number is derived from the
            // order ID and shop.
            string FBillNo = erpOrderNo;
            if (string.IsNullOrEmpty(FBillNo))
            {
                FBillNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
            }
            // The duplicate check runs before a key is taken, so an existing bill does not consume
            // one.
            DataTable existsOrderTb = ExistsBill(db, FBillNo, OrderM2.FClassTypeID);
            if (existsOrderTb != null && existsOrderTb.Rows.Count > 0)
            {
                //该订单已存在
                return -1;
            }
            // GetPKeyNoByProc clears the parameter list after the procedure call, so the insert
            // parameters below start from a clean set.
            int FID = GetPKeyNoByProc(db);// 获取ERP订单表的主键
            // An empty or non-numeric ETypeId becomes employee 0 for the department lookup.
            int FDeptId = GetDeptIdByEmpId(db, erpCfg.ETypeId.ToInt32IfNullOrEmpty(0));
            string sql = @"
            INSERT INTO t_XS_Order(
                         [FID]
                        ,[FClassTypeID]
                        ,[FDate]
                        ,[FBillNo]
                        ,[FDeptID]
                        ,[FEmpID]
                        ,[FCustID]
                        ,[FBillerID]
                        ,[FBillTypeID]
                        ,[FStatus]
                        ,[FExplanation]
                        ,[FContact]
                        ,[FAddress]
                        ,[FPhone]
                        ,[FSaveDate]
                ) VALUES  (	 
                        @FID
                        ,@FClassTypeID
                        ,@FDate
                        ,@FBillNo
                        ,@FDeptID
                        ,@FEmpID
                        ,@FCustID
                        ,@FBillerID
                        ,@FBillTypeID
                        ,@FStatus
                        ,@FExplanation
                        ,@FContact
                        ,@FAddress
                        ,@FPhone
                        ,@FSaveDate
                    );";

            db.AddInParam("FID", FID);
            db.AddInParam("FClassTypeID", FClassTypeID);
            // A missing createTime becomes DateTime.MinValue, giving FDate 0001-01-01; only the
            // date part is kept.
            db.AddInParam("FDate", order.createTime.ToDateTimeIfNull(DateTime.MinValue).ToString("yyyy-MM-dd"));
            db.AddInParam("FBillNo", FBillNo);
            db.AddInParam("FDeptID", FDeptId);
            db.AddInParam("FEmpID", erpCfg.ETypeId);
            db.AddInParam("FCustID", erpCfg.BTypeId);
            // The biller ID is a fixed value, not taken from the config.
            db.AddInParam("FBillerID", 16394);
            db.AddInParam("FBillTypeID", OrderM2.FBillTypeID);
            db.AddInParam("FStatus", 0);
            string comment = OrderImportUtil.GetCommentStr(order, cfg, 255);
            db.AddInParam("FExplanation", comment);
            db.AddInParam("FContact", order.addName);
            db.AddInParam("FAddress", order.addAddr);
            db.AddInParam("FPhone", order.addMobile);
            db.AddInParam("FSaveDate", order.createTime.ToDateTimeIfNull(DateTime.MinValue).ToString("yyyy-MM-dd"));
            // 0 signals a failed insert, which AddErpOrder treats like any key below 1.
            if (!db.ExecSQL(sql))
            {
                return 0;
            }

            // The new key is returned so the line inserts can attach to this header.
            return FID;
        }
        /// <summary>
        /// 订单单身明细sql
        /// </summary>
        /// <returns></returns>
        protected override string GetOrderDetailSql()
        {
            // Shared by item and freight lines; its 17 parameters must all be added before each
            // ExecSQL.
            return "INSERT INTO [t_XS_OrderEntry]  (\r\n" +
            " [FID]\r\n" +
            " ,[FIndex]\r\n" +
            " ,[FItemID]\r\n" +
            " ,[FQty]\r\n" +
            " ,[FPrice]\r\n" +
            " ,[FAmount]\r\n" +
            " ,[FDiscountRate]\r\n" +
            " ,[FDiscountAmount]\r\n" +
            " ,[FTaxRate]\r\n" +
            " ,[FTaxPrice]\r\n" +
            " ,FIncludeTaxPrice\r\n" +
            " ,[FTaxAmount]\r\n" +
            " ,[FInTaxAmount]\r\n" +
            " ,[FShowQty]\r\n" +
            " ,[FShowUnitID]\r\n" +
            " ,[FNote]\r\n" +
            " ,[FUnitID]\r\n" +
            ") VALUES ( \r\n" +
                        " @FID\r\n" +
                        " ,@FIndex\r\n" +
                        " ,@FItemID\r\n" +
                        " ,@FQty\r\n" +
                        " ,@FPrice\r\n" +
                        " ,@FAmount\r\n" +
                        " ,@FDiscountRate\r\n" +
                        " ,@FDiscountAmount\r\n" +
                        " ,@FTaxRate\r\n" +
                        " ,@FTaxPrice\r\n" +
                        " ,@FIncludeTaxPrice\r\n" +
                        " ,@FTaxAmount\r\n" +
                        " ,@FInTaxAmount\r\n" +
                        " ,@FShowQty\r\n" +
                        " ,@FShowUnitID\r\n" +
                        " ,@FNote\r\n" +
                        " ,@FUnitID\r\n" +
                ")";
        }
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            string InsertDetailSql = GetOrderDetailSql();
            // Product data for every SKU in the order is loaded in one call, then filtered per
            // line.
            PtypeQuery product = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            for (int i = 0, j = details.Count; i < j; i++)
            {
                var item = details[i];
                var ptypeRow = product.ptype.FilterDataTable(" EcShopSkuID='" + item.skuId + "'");
                // Missing mapping rows and prec values "-1" or "-2" are treated as unmapped;
                // earlier lines may already be inserted, but the caller rolls back on the returned
                // message.
                string prec = ptypeRow == null || ptypeRow.Rows.Count == 0 ? "" : ptypeRow.Rows[0]["prec"].ToString();
                if (string.IsNullOrEmpty(prec) || prec == "-1" || prec == "-2")
                {
                    return "商品：【" + item.skuName + "】未设置商品对应关系";
                }
                string barCode = ptypeRow.Rows[0]["barCode"].ToString();
                // The first unit row for the ERP item supplies both the tax rate and the unit ID.
                var ptpeUnit = product.ptypeUnits.FilterDataTable(" prec='" + prec + "'")?.Rows?[0];
                // Without a unit row the tax rate is 0.
                var tax = ptpeUnit != null ? ptpeUnit["Tax"].ToString().ToDecimalIfNull(0) : 0;
                var price = item.price.ToDecimalIfNull(0);
                var total = item.total.ToDecimalIfNull(0);
                var discount = item.maxPrice.ToDecimalIfNull(0);
                // The helper derives discount rate, discount amount, tax and taxed values from the
                // item and tax rate; those feed the discount and tax columns below.
                var itax = new KDKISOrderTaxHelper(item, tax, cfg);

                db.AddInParam("FID", indexId);
                // FIndex is 1-based, so an order with 3 items uses 1 to 3 and the freight line
                // gets 4.
                db.AddInParam("FIndex", i + 1);
                db.AddInParam("FItemID", prec);
                db.AddInParam("FQty", item.qty);//商品数量
                db.AddInParam("FPrice", item.price);//成交价
                db.AddInParam("FAmount", item.total);//金额-明细价税合计
                db.AddInParam("FDiscountRate", itax.disCount);//折扣率%
                db.AddInParam("FDiscountAmount", itax.disAmount);//折扣额
                db.AddInParam("FTaxRate", itax.tax);//税率%
                db.AddInParam("FTaxPrice", itax.TaxedPrice);
                db.AddInParam("FIncludeTaxPrice", item.price);//含税单价
                db.AddInParam("FTaxAmount", itax.TaxMoney);
                db.AddInParam("FInTaxAmount", itax.TaxedMoney);//实际含税金额
                db.AddInParam("FShowQty", item.qty);
                // The unit ID is null when no unit row was found.
                db.AddInParam("FShowUnitID", ptpeUnit?["FUnitID"]);
                db.AddInParam("FNote", item.buyerMemo);//备注
                db.AddInParam("FUnitID", ptpeUnit?["FUnitID"]);

            // One insert per item; the first failure stops the loop and names that SKU.
            if (!db.ExecSQL(InsertDetailSql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            decimal DlyFee = index.dlyFee.ToDecimalIfNull(0);
            // No freight is written without an extended config, without a configured freight item
            // or with a fee of 0 or less, and that is not an error.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || DlyFee <= 0)
            {
                return "";
            }
            string prec = cfg.extCfg.dlyFeePrec;
            // The freight item's unit ID is looked up once and used for both unit columns.
            string ptpeUnitPrec = GetCurrentPtypeUnitID(db, prec);
            
            db.AddInParam("FID", indexId);
            // For example, 3 items and dlyFee "12.5" give one line with FIndex 4, quantity 1,
            // price and amounts 12.5, tax 0 and discount rate 100.
            db.AddInParam("FIndex", index.orderItems.Count + 1);
            db.AddInParam("FItemID", prec);
            db.AddInParam("FQty", 1);
            db.AddInParam("FPrice", DlyFee);
            db.AddInParam("FAmount", DlyFee);
            db.AddInParam("FDiscountRate", 100);
            db.AddInParam("FDiscountAmount", 0);
            db.AddInParam("FTaxRate", 0);
            db.AddInParam("FTaxPrice", DlyFee);
            db.AddInParam("FIncludeTaxPrice", DlyFee);
            db.AddInParam("FTaxAmount", 0);
            db.AddInParam("FInTaxAmount", DlyFee);
            db.AddInParam("FShowQty",1);
            db.AddInParam("FShowUnitID",ptpeUnitPrec);
            db.AddInParam("FNote", "运费");

            db.AddInParam("FUnitID", ptpeUnitPrec);
            if (!db.ExecSQL(GetOrderDetailSql()))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }
        /// <summary>
        /// 调用过程，获取Erp订单表的主键
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override int GetPKeyNoByProc(IDataBase db)
        {
            // GetICMaxNum is given the table name and returns the key through FInterID, declared
            // as a string of size 1000 and read back as int.
            db.AddInParam("TableName", "t_XS_Order");
            db.AddInOutParam("FInterID", System.Data.DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("GetICMaxNum");
            int deliverID = db.GetOutParamValue<int>("FInterID");
            // Clearing here keeps the procedure's parameters from leaking into the next statement
            // on the same db.
            db.ClearParam();
            return deliverID;
        }
        /// <summary>
        /// 查询是否存在该订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        protected override DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Both values are bound as parameters; the result holds one row per matching bill
            // number, empty when none exists.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select FBillNo from t_XS_Order where FBillNo=@billcode and FClassTypeID=@BillType");
        }
        
        /// <summary>
        /// 获取订单数量
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="start">日期</param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Orders are counted per month. Style 23 gives yyyy-mm-dd, and the seven-character
            // varchar keeps only the year and month. Both bounds are inclusive, and bills listed
            // in RaldalinNewOrder are excluded.
            string sql = @"select CONVERT(varchar(7),FDate, 23) as [date],count(1) as [count] 
                            from t_XS_Order a
                            where FDate >= '" + start.ToString("yyyy-MM-dd") + @"' and FDate <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists (select 1 from raldalin_sys_data..RaldalinNewOrder where a.FBillNo=erpOrderNo)
                            group by CONVERT(varchar(7),FDate, 23);";
            // Keys are the year-month strings from the query, and a null count becomes 0.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull(0));
        }
        #endregion
    }
}
