/*
 * Copies online-shop orders into the ERP sales-order tables and reads those bills back. SEOrder
 * holds the header and SEOrderEntry holds the lines. ImportOrder sends each order through
 * MutexHelper to AddErpOrder. AddErpOrder opens one transaction and calls AddOrderIndex,
 * addOrderDetail, addOrderFee, addOrderDetailDlyFee and UpdateBillRelateData, then saves the order
 * mapping; a failure at any step rolls everything back. Every IDataBase call relies on the
 * AddInParam values bound just before it, so binding must come right before the statement that
 * uses it. The string results are shared by the callers: "1" means imported, "" means the bill
 * already exists, and "0" means failed.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.DataBase;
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    /// <summary>
    /// Reads and writes ERP sales orders. Each SEOrder query here, except the monthly count,
    /// filters on FTranType, so only bills of that type are matched, created or deleted.
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public const string FTranType = "81";
        /// <summary>
        /// Written as the header status of each new bill. delErpOrder also writes it back onto the
        /// header just before deleting it.
        /// </summary>
        public const int FStatus = 0;
        /// <summary>
        /// Tax percentage used only for the freight line. With the value 0, the taxed price, taxed
        /// amount and total all equal the untaxed fee, and the tax is 0. For example, if it were 13
        /// and the freight were 10, FAuxTaxPrice would be 10 × 1.13 = 11.30.
        /// </summary>
        public int FCESS = 0;
        /// <summary>
        /// Written unchanged into the FAreaPS column of every header this class inserts.
        /// </summary>
        public int FAreaPS = 20302;
        /// <summary>
        /// Bound as FSaleStyle on every header insert, so each imported bill gets the first style
        /// in the list.
        /// </summary>
        public const int FSaleStyle = 101;//101=普通销售, 102=分期收款, 104=门店零售, 107=委托代销, 110=直运销售
        /// <summary>
        /// Bound as FPlanMode on every entry row, both goods lines and the freight line.
        /// </summary>
        public const int FPlanMode = 14036;

        /// <summary>
        /// Removes the ERP bill behind an imported order and then flags the mapping as cancelled.
        /// It returns true when there is nothing to delete, and otherwise returns the result of the
        /// delete batch.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            //验证
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,issync,b.FInterID
                            from {0}RaldalinNewOrder a
                            left join SEOrder b on a.erpOrderNo = b.FBillNo
                            where a.isCancel=0 and b.FTranType={1} and a.shopId={2} and a.orderID=@a_orderID", "raldalin_sys_data..", FTranType, cfg.shopID);

            // This parameter is consumed by the GetDataRow query just below. It has to be bound
            // before that call, not before the later update.
            db.AddInParam("a_orderID", order.orderID);
            DataRow dr = db.GetDataRow(sql);

            // A null row means no uncancelled mapping exists for this order. It also covers a
            // mapping whose bill is missing or of another type, because the b.FTranType filter
            // drops rows where the left join found nothing. The caller gets true, as if the
            // deletion had succeeded.
            if (dr == null)
                return true;

            // FInterID is the internal key shared by the header and its entry rows, so one value
            // drives all three statements of the batch.
            long FInterID = dr["FInterID"].ToInt64IfNull();

            //删除
            sql = string.Format(@"update SEOrder set FStatus={0},FCancellation=0,FCheckDate='',FCheckerID=0 where FInterID={1};
                     DELETE SEOrder WHERE FInterID={2};
                     DElETE SEOrderEntry where FinterID={3};", FStatus, FInterID, FInterID, FInterID);
            // The status reset, the header delete and the entry delete go to the database as one
            // batch, all keyed on the same FInterID.
            bool result = db.ExecSQL(sql);

            if (result)
            {
                // The mapping is flagged only after the ERP rows are gone. If the delete fails,
                // the mapping keeps isCancel=0 and stays visible to the queries that require it.
                sql = string.Format("update {0}RaldalinNewOrder set isCancel=1 where shopID={1} and orderID = @orderID;", "raldalin_sys_data..", cfg.shopID);
                // Binds a new parameter for the mapping update, separate from the one bound for
                // the earlier lookup.
                db.AddInParam("orderID", order.orderID);
                db.ExecSQL(sql);
            }

            return result;
        }

        /// <summary>
        /// 获取已出库但未回传的订单商品明细
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="cfg">配置</param>
        /// <param name="orderId">商城订单号</param>
        /// <param name="erpOrder">ERP订单编号</param>
        /// <returns>订单回传参数</returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first result set lists ERP entry rows of the given bill whose item maps to an
            // e-shop SKU still short in the order, where erpQty is less than qty. It only includes
            // a bill that has a stock-out entry sourced from it (FSourceTranType equal to this
            // bill type) with a stock bill FStatus above 0 and no row in RaldalinOrderM2CallBack
            // yet.
            string sql = string.Format(@"select 
                            b.FNumber as PtypeId,
                            a.FQty as Qty,
                            b.FItemID as Pid,
                            q.EcShopSkuID,
                            0 AS IsGift,
                            q.OwnerID,
                            0 as itemID,
                            bill.FBillNo as ErpOrderId
                        from SEOrderEntry a
                        left JOIN SEOrder bill on  a.FInterID=bill.FInterID and bill.FTranType={0}
                        left join t_ICItem b on  a.FItemID=b.FItemID
                        left join {1}RaldalinProductRelations q on b.FItemID=q.ErpProductID  and q.shopID=@shopID
                        where  b.FItemID=q.ErpProductID  
                        and  q.EcShopSkuID  in(select  goodsID  from  {2}RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)
                        and  a.FInterID in(
                            select a1.FInterID
                            from SEOrderEntry  a1
                            inner join SEOrder b1 on a1.FInterID=b1.FInterID
                            inner join ICStockBillEntry o on a1.FInterId=o.FSourceInterId and a1.FEntryID=o.FSourceEntryID and o.FSourceTranType={3}
                            inner join ICStockBill o1 on o1.FInterID=o.FInterID
                            where Not EXISTS(select id from {4}RaldalinOrderM2CallBack where erpOrderNo=b1.FBillNo)
                            and o1.FStatus>{5} and b1.FTranType={6}
                            and b1.FBillNo=@erpBillcode
                        );", FTranType, "raldalin_sys_data..", "raldalin_sys_data..", FTranType, "raldalin_sys_data..", 0, FTranType);
            // Appended to the same batch as a second statement, which is why the DataSet holds the
            // ERP rows in Tables[0] and the order items still to report in Tables[1]. The items
            // come sorted by itemID and then goodsType.
            sql += " select * from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            // The three parameters are bound once and shared by both statements of the batch.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);

            OrderCallBackParam callBackParam = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // The copy is taken before GetOrderItems runs. The returned ErpDt therefore holds the
            // rows exactly as queried, whatever GetOrderItems does with the table it was handed.
            DataTable newTable = ds.Tables[0].Copy();
            // GetOrderItems receives both tables through callBackParam, and its result replaces
            // ecdt.
            callBackParam.ecdt = OrderCallBackUtil.GetOrderItems(callBackParam);
            callBackParam.ErpDt = newTable;
            return callBackParam;
        }

        /// <summary>
        /// Lists mappings that are neither synced (issync=0) nor cancelled, together with the ERP
        /// FInterID of their bill. Mappings whose bill is missing or of another type drop out
        /// through the FTranType filter on the left-joined table.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.FInterID
                            from {0}RaldalinNewOrder a
                            left join SEOrder b on a.erpOrderNo = b.FBillNo
                            where a.issync=0 and a.isCancel=0 and b.FTranType={1} and a.shopId = {2}", "raldalin_sys_data..", FTranType, cfg.shopID);

            return db.GetDataTable(sql);
        }

        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Selects uncancelled mappings with issync 0 or 2 whose bill has this type. The empty
            // erpWaybillcode, erpTEL and storageID columns exist so the RaldalinNewOrder entities
            // come back with those properties blank. shopId is formatted into the text as a
            // number.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,'' as storageID
                            from {0}RaldalinNewOrder a 
                            left join SEOrder b on a.erpOrderNo=b.FBillNo
                            where (a.issync=0 or a.issync=2) and b.FTranType={1}  and a.isCancel=0 
                            AND EXISTS(select a1.FInterID
                                    from SEOrderEntry  a1
                                    inner join SEOrder b1 on a1.FInterID=b1.FInterID
                                    inner join ICStockBillEntry o on a1.FInterId=o.FSourceInterId and a1.FEntryID=o.FSourceEntryID and o.FSourceTranType={2}
                                    inner join ICStockBill o1 on o1.FInterID=o.FInterID
                                    where Not EXISTS(select id from {3}RaldalinOrderM2CallBack where erpOrderNo=b1.FBillNo)
                                    and o1.FStatus=1 and b1.FTranType={4})
                            AND a.shopId={5}", "raldalin_sys_data..", FTranType, FTranType, "raldalin_sys_data..", FTranType, shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 根据商品ID获取计量单位ID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            // Binding the parameter before the SQL string is built is fine, because it only needs
            // to be in place when GetString runs. addOrderDetailDlyFee uses this to fill FUnitID
            // for the freight item.
            db.AddInParam("ptypeid", ptypeid);
            string sql = @"select 
                                p.FUnitID
                            from t_ICItem p
                            where p.FItemID=@ptypeid";
            // Returns the item's FUnitID as a string. The freight line then binds it as its unit.
            return db.GetString(sql);
        }
        /// <summary>
        /// 从存储过程获取表主键
        /// </summary>
        /// <returns></returns>
        public virtual int GetPKeyNoByProc(IDataBase db)
        {
            // Asks the GetICMaxNum procedure for the next internal id for the named table.
            // AddOrderIndex uses that id as the new header's FInterID.
            db.AddInParam("TableName", "ICStockBill");
            // Declared as a 1000-character string in/out parameter, but read back below as an int.
            db.AddInOutParam("FInterID", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("GetICMaxNum");
            int result = db.GetOutParamValue<int>("FInterID");
            // Clears the procedure's input, output and return parameters, so later statements on
            // the same db do not carry them.
            db.ClearParam();
            return result;
        }

        /// <summary>
        /// 判断某单据是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        protected virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Only bills with FCancellation=0 count as existing, so a voided bill with the same
            // number does not block a new import. Callers test the returned table's row count.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select FBillNo from SEOrder where FBillNo=@billcode and FTranType=@BillType and FCancellation=0");


        }





        /// <summary>
        /// Finds the department of an employee through t_Emp.FDepartmentID. AddOrderIndex writes
        /// the result as the header's FDeptID.
        /// </summary>
        public virtual int GetDeptIdByEmpId(IDataBase db, int empId)
        {
            string sql = string.Format(@"select a.FItemID from t_Department a
            inner join t_Emp b on a.FItemID = b.FDepartmentID
            where b.FItemID={0}", empId);
            return db.GetInt32(sql);
        }


        /// <summary>
        /// Imports a batch order by order and tallies each result, then raises callEvent for every
        /// order with a success flag.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult { successCount = 0, failCount = 0 };

            // A null or empty list returns the result with every counter still at its initial
            // value.
            if (orders == null || orders.Count < 1)
                return result;
            foreach (OrderIndexResult order in orders)
            {
                // Each order gets its own clone of cfg. The same clone goes to AddErpOrder and to
                // callEvent for that order.
                RaldalinConfig safeCfg = (RaldalinConfig)cfg.Clone();
                MutexHelperAction new_action = new MutexHelperAction(AddErpOrder);
                // The order id is passed as the key, along with the delegate and its arguments,
                // and AddErpOrder's string result comes back for classification.
                string str = MutexHelper.GetMutexExec(order.orderID, new_action, safeCfg, JobbatchId, order);
                switch (str)
                {
                    case "1":
                        result.successCount++;
                        break;
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                // An already existing bill still reports success. A "" result adds one to
                // existCount and sends state true.
                bool state = str == "1" || str == "";
                callEvent(safeCfg, order, state);
            }
            return result;

        }

        /// <summary>
        /// Imports one order inside a transaction. It returns "1" when the import is committed and
        /// "" when the bill already exists, in which case it rolls back without a log. It returns
        /// "0" on any failure, after rolling back and writing a log entry. Exceptions are caught,
        /// logged at level 3 and end as "0".
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobBatchId, OrderIndexResult order)
        {
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            string shopId = "";
            IDataBase db;
            // The shop id as a string is the key used to choose the database and the factory
            // configuration.
            shopId = cfg.shopID.ToString();
            db = DataBaseHelper.GetDB(shopId);
            try
            {
                // Every insert and procedure call from here to CommitTransaction belongs to this
                // one transaction.
                db.BeginTransaction();
                // A null ERP configuration means the base settings are missing. Even so, an order
                // whose bill already exists is reported as existing ("") rather than as a failure.
                RaldalinConfigErp cfgErp = SyncFactory.GetConfig(shopId).GetErpType(db, cfg);
                //判断是否已经导入
                if (cfgErp == null)
                {
                    // Derives the bill number the same way AddOrderIndex does when given no
                    // number, so this existence check matches the bill an earlier import would
                    // have created.
                    string erpBillNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    DataTable dt = ExistsBill(db, erpBillNumber, OrderM2.FTranType);
                    if (dt != null && dt.Rows.Count != 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }
                    else
                    {
                        db.RollbackTransaction();
                        logDal.addLog(cfg.shopID, jobBatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                        return "0";
                    }
                }

                shopId = cfg.shopID.ToString();
                //优先获取用户绑定的客户
                var binding = SyncFactory.GetConfig(shopId).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // When the user has a binding with a non-empty BtypeID, the binding's Brec becomes
                // the customer. Otherwise the configured default BTypeId is kept.
                var erpBTypeIdTmp = (binding == null || string.IsNullOrEmpty(binding.BtypeID)) ? cfgErp.BTypeId : binding.Brec.ToString();

                // The overwritten BTypeId is what AddOrderIndex writes as the header's FCustID.
                cfgErp.BTypeId = erpBTypeIdTmp;
                // ETypeId feeds both the header's FEmpID and the department lookup in
                // AddOrderIndex.
                cfgErp.ETypeId = OrderImportUtil.GetEtypeID(db, cfgErp, binding, cfg, order);

                //插入订单头
                int interID = AddOrderIndex(db, cfg, cfgErp, order, "");
                // -1 means a bill with this number already exists, so the import rolls back and
                // reports "" (exists), with no log entry.
                if (interID == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Any other value below 1, such as 0 returned by the key procedure, counts as a
                // failed header insert.
                if (interID < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobBatchId, order, "订单导入失败！", 2, "0", null);
                    return "0";
                }
                // Parsed once and used as FDate and FAdviceConsignDate on every goods and freight
                // line.
                DateTime createTime = order.createTime.ToDateTimeIfNull();
                //插入订单详情
                string mess = addOrderDetail(db, cfg, cfgErp, interID, order.orderItems, createTime);
                if (!string.IsNullOrEmpty(mess))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobBatchId, order, mess, 2, "0", null);
                    return "0";
                }
                // addOrderFee returns null, which IsNullOrEmpty treats the same as success.
                mess = addOrderFee(db, cfg, cfgErp, interID, order);
                if (!string.IsNullOrEmpty(mess))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobBatchId, order, mess, 2, "0", null);
                    return "0";
                }

                // Adds the freight line when one is configured. It returns "" when no line is
                // needed.
                mess = addOrderDetailDlyFee(db, cfg, cfgErp, interID, order, createTime);
                if (!string.IsNullOrEmpty(mess))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobBatchId, order, mess, 2, "0", null);
                    return "0";
                }
                //订单的关联
                UpdateBillRelateData(db, interID);

                #region 保存订单映射关系
                // The mapping is saved last. If it fails, the rollback also removes the ERP header
                // and lines written above.
                bool isSuccess = new RaldalinOrderDal().addRelation(db, cfg.shopID, order);
                if (!isSuccess)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobBatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }
                #endregion 
                // The success log receives db, unlike the failure logs, which pass null and are
                // written after the rollback.
                logDal.addLog(cfg.shopID, jobBatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // The rollback comes before the log, so the log entry is not part of the discarded
                // work.
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, jobBatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", null);
            }
            finally
            {
                // Runs on every path, including the early returns.
                db.DestroyTransaction();
            }
            // Reached only after the catch block, so an exception always ends as "0".
            return "0";
        }

        /// <summary>
        /// 插入订单头中(返回值:-1:数据已经存在,否则为单据内码)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfgErp"></param>
        /// <param name="order"></param>
        /// <param name="erpOrderNo">ERP订单编码,为空则自己生成</param>
        /// <returns></returns>
        public virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpCfg, OrderIndexResult order, string erpOrderNo = "")
        {
            // A caller-supplied number is used as given. An empty one is replaced by the number
            // derived from the order and shop ids.
            string erpBillNumber = erpOrderNo;
            if (string.IsNullOrEmpty(erpBillNumber))
            {
                erpBillNumber = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
            }
            // An existing uncancelled bill with this number makes the method return -1 without
            // allocating a key or inserting anything.
            DataTable dt = ExistsBill(db, erpBillNumber, OrderM2.FTranType);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            // The key is allocated first, and this same key is later passed to addOrderDetail as
            // the FInterID of every entry row.
            int FInterID = GetPKeyNoByProc(db);
            // ETypeId is converted to an int before looking up the employee's department.
            int FDeptID = GetDeptIdByEmpId(db, erpCfg.ETypeId.ToInt32IfNullOrEmpty());
            //插入订单头
            var erpSql = @"
            INSERT INTO SEOrder(
                FInterID, FBillNo, FBrNo, FTranType, FCancellation,
                FStatus, FDiscountType, Fdate, FCustID, FSaleStyle, FFetchStyle,
                FCurrencyID, FFetchAdd, FCheckDate, FMangerID, FDeptID, FEmpID,
                FBillerID, FSettleID, FExchangeRate, FMultiCheckDate1, 
                FMultiCheckDate2, FMobile, FIsTrans2WebOrder, FReceiverName,
                FDeliveryAddress, FDeliveryCity, FDeliveryDistrict, FDeliveryProvince, 
                FDeliveryTownship, FWeiOrder, FWeiUserID, FWeiOpenID, FMultiCheckDate3,
                FMultiCheckDate4, FMultiCheckDate5, FMultiCheckDate6, FPOOrdBillNo, 
                FRelateBrID, FTransitAheadTime, FImport, FSelTranType, FBrID, FSettleDate,
                FExplanation, FAreaPS, FManageType, FSysStatus, FValidaterName, FConsignee,
                FVersionNo, FChangeDate, FChangeUser, FChangeCauses, FChangeMark, FPrintCount,
                FTplOrderID, FFreight, FSiteOrderID, FOutInStore, FPayInfo, FInvoiceName,
                FInvoiceReceiver, FInvoiceReceiverMobile, FInvoiceReceiverAddress,
                FNeedInvoice, FStoreName, FStoreID, FOutStoreDate, FTakeCode, FRetailBillNo, 
                FRetailBillID, FWXCardCouponsNumber, FWXCardCouponsMoney, FOrderMobile, 
                FBillPoint, FSendWay, FSendWayID, FOutStoreTime, FInvoiceType, 
                FInvoiceCompanyName, FInvoiceCompanyNo, FInvoiceCompanyAddress, 
                FInvoiceCompanyPhone, FInvoiceCompanyBank, FInvoiceCompanyBankAccount
                )
                VALUES(
                @FInterID, @FBillNo,@FBrNo, @FTranType, @FCancellation,
                @FStatus, @FDiscountType, @FDate, @FCustID, @FSaleStyle, '',
                @FCurrencyID, @FFetchAdd, @FCheckDate, @FMangerID, @FDeptID, @FEmpID,
                @FBillerID, @FSettleID,@FExchangeRate, @FMultiCheckDate1, 
                @FMultiCheckDate2,@FMobile, @FIsTrans2WebOrder,@FReceiverName, 
                @FDeliveryAddress, @FDeliveryCity, @FDeliveryDistrict, @FDeliveryProvince,
                @FDeliveryTownship, @FWeiOrder, @FWeiUserID,@FWeiOpenID, @FMultiCheckDate3,
                @FMultiCheckDate4, @FMultiCheckDate5, @FMultiCheckDate6,@FPOOrdBillNo,
                @FRelateBrID, @FTransitAheadTime, @FImport, @FSelTranType, @FBrID, @FSettleDate,
                @FExplanation, @FAreaPS, @FManageType, @FSysStatus,@FValidaterName, @FConsignee,
                @FVersionNo, @FChangeDate, @FChangeUser, @FChangeCauses,@FChangeMark,@FPrintCount,
                @FTplOrderID, @FFreight, @FSiteOrderID, @FOutInStore, @FPayInfo, @FInvoiceName,
                @FInvoiceReceiver, @FInvoiceReceiverMobile,@FInvoiceReceiverAddress,
                @FNeedInvoice, @FStoreName,@FStoreID, @FOutStoreDate,@FTakeCode, @FRetailBillNo, 
                @FRetailBillID, @FWXCardCouponsNumber,@FWXCardCouponsMoney, @FOrderMobile,
                @FBillPoint, @FSendWay,@FSendWayID,@FOutStoreTime, @FInvoiceType,
                @FInvoiceCompanyName, @FInvoiceCompanyNo, @FInvoiceCompanyAddress,
                @FInvoiceCompanyPhone,@FInvoiceCompanyBank,@FInvoiceCompanyBankAccount
                )
 ";
            // Each AddInParam name must match a placeholder in the INSERT above. Together they
            // make up the whole parameter set for the ExecSQL at the end.
            db.AddInParam("FInterID", FInterID);  //单据内码
            db.AddInParam("FBillNo", erpBillNumber); //单据号码
            db.AddInParam("FBrNo", "0");//分店号
            db.AddInParam("FTranType", FTranType);//81=订单
            db.AddInParam("FCancellation", "0");//0=正常订单，1=已作废
            db.AddInParam("FStatus", FStatus);//0=未审核，1=已审核，2=执行中，3=已关闭，4=删除（作废），5=保存
            db.AddInParam("FDiscountType", 0);//8=含折扣，9=不含折扣
            // Only the date part is kept, formatted as yyyy-MM-dd. FSettleDate is bound with the
            // same value.
            db.AddInParam("FDate", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));//订单日期
            // BTypeId here is the customer chosen in AddErpOrder, either from the user binding or
            // from the default.
            db.AddInParam("FCustID", erpCfg.BTypeId);//客户的单位编号(fitemid)
            db.AddInParam("FSaleStyle", FSaleStyle);//
            db.AddInParam("FFetchStyle", "");//
            db.AddInParam("FCurrencyID", 1);//币别,1=人民币，关联T_Item中表头的id
            db.AddInParam("FFetchAdd", order.addAddr);//交货地点,
            db.AddInParam("FCheckDate", null);//审核日期
            db.AddInParam("FMangerID", 0);//负责人0
            db.AddInParam("FDeptID", FDeptID);//部门
            db.AddInParam("FEmpID", erpCfg.ETypeId);//职员
            db.AddInParam("FBillerID", 16394);
            db.AddInParam("FSettleID", 0);
            db.AddInParam("FExchangeRate", 1);//汇率(外币)
            db.AddInParam("FMultiCheckDate1", null);//多级审核-审核日期1
            db.AddInParam("FMultiCheckDate2", null);//多级审核-审核日期2
            db.AddInParam("FMobile", "");//手机号
            db.AddInParam("FIsTrans2WebOrder", "");
            db.AddInParam("FReceiverName", order.addName);
            db.AddInParam("FDeliveryAddress", "");
            db.AddInParam("FDeliveryCity", 0);
            db.AddInParam("FDeliveryDistrict", 0);
            db.AddInParam("FDeliveryProvince", 0);
            db.AddInParam("FDeliveryTownship", 0);
            db.AddInParam("FWeiOrder", "");
            db.AddInParam("FWeiUserID", "0");
            db.AddInParam("FWeiOpenID", "");
            db.AddInParam("FMultiCheckDate3", null);//多级审核-审核日期3
            db.AddInParam("FMultiCheckDate4", null);//多级审核-审核日期4
            db.AddInParam("FMultiCheckDate5", null);//多级审核-审核日期5
            db.AddInParam("FMultiCheckDate6", null);//多级审核-审核日期6
            db.AddInParam("FPOOrdBillNo", "");//远程客户订单编号
            db.AddInParam("FRelateBrID", 0);//对方核算单位
            db.AddInParam("FTransitAheadTime", "0");//预计备货时间
            db.AddInParam("FImport", 0);
            db.AddInParam("FSelTranType", 0);
            db.AddInParam("FBrID", 240);
            db.AddInParam("FSettleDate", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));//结算日期
            // The order comment is built by GetCommentStr, which receives 255 as its length
            // argument.
            db.AddInParam("FExplanation", OrderImportUtil.GetCommentStr(order, cfg, 255));//摘要
            db.AddInParam("FAreaPS", FAreaPS);
            db.AddInParam("FManageType", 0);
            db.AddInParam("FSysStatus", 2);
            db.AddInParam("FValidaterName", "");
            db.AddInParam("FConsignee", 0);
            db.AddInParam("FVersionNo", "000");
            db.AddInParam("FChangeDate", null);
            db.AddInParam("FChangeUser", 0);
            db.AddInParam("FChangeCauses", "");
            db.AddInParam("FChangeMark", "");
            db.AddInParam("FPrintCount", 0);
            db.AddInParam("FTplOrderID", "");
            //运费
            decimal dlyFee = order.dlyFee.ToDecimalIfNull();
            db.AddInParam("FFreight", dlyFee);//运费
            db.AddInParam("FSiteOrderID", "");
            db.AddInParam("FOutInStore", "N");//出入库状态
            db.AddInParam("FPayInfo", "");//支付信息
            db.AddInParam("FInvoiceName", "");
            db.AddInParam("FInvoiceReceiver", "");//发票接收人
            db.AddInParam("FInvoiceReceiverMobile", "");//发票接收人手机号码
            db.AddInParam("FInvoiceReceiverAddress", "");//发票接收人送货地址
            db.AddInParam("FNeedInvoice", "N");//是否需要发票
            db.AddInParam("FStoreName", "");
            db.AddInParam("FStoreID", "0");//门店编号
            db.AddInParam("FOutStoreDate", ""); //订单出库日期
            db.AddInParam("FTakeCode", "");//提货码
            db.AddInParam("FRetailBillNo", "");
            db.AddInParam("FRetailBillID", "");
            db.AddInParam("FWXCardCouponsNumber", "");
            db.AddInParam("FWXCardCouponsMoney", "");
            db.AddInParam("FOrderMobile", "");
            db.AddInParam("FBillPoint", "0");
            db.AddInParam("FSendWay", "0");
            db.AddInParam("FSendWayID", "");
            db.AddInParam("FOutStoreTime", "");
            db.AddInParam("FInvoiceType", 0);
            db.AddInParam("FInvoiceCompanyName", "");
            db.AddInParam("FInvoiceCompanyNo", "");
            db.AddInParam("FInvoiceCompanyAddress", "");
            db.AddInParam("FInvoiceCompanyPhone", "");
            db.AddInParam("FInvoiceCompanyBank", "");
            db.AddInParam("FInvoiceCompanyBankAccount", "");
            db.ExecSQL(erpSql);
            // The allocated key is returned to AddErpOrder, which passes it on as the indexId for
            // the entry and freight inserts.
            return FInterID;

        }

        /// <summary>
        /// Shared by the goods lines and the freight line. Every placeholder it names must be bound
        /// before each execution.
        /// </summary>
        protected virtual string GetOrderDetailSql()
        {
            var result = @"INSERT INTO  [SEOrderEntry]  (
                                                FInterID,FEntryID,FBrNo,FMapNumber,FMapName,FItemID,FBarCode,
                                                FAuxPropID,FQty,FUnitID,Fauxqty,FComplexQty,FStockQtyOnlyForShow,
                                                FSecCoefficient,FSecQty,FICPrcPly_FName,Fauxprice,FAuxTaxPrice,Famount,
                                                FCess,FTaxRate,FUniDiscount,FTaxAmount,FAuxPriceDiscount,FTaxAmt,
                                                FAllAmount,FTranLeadTime,FInForecast,FDate,Fnote,FPlanMode,FMTONo,
                                                FBomInterID,FCostObjectID,FAdviceConsignDate,FATPDeduct,FLockFlag,
                                                FSourceBillNo,FSourceTranType,FSourceInterId,FSourceEntryID,FMrpTime,
                                                FContractBillNo,FContractInterID,FContractEntryID,FAuxQtyInvoice,
                                                FQtyInvoice,FSecInvoiceQty,FSecCommitInstall,FCommitInstall,
                                                FAuxCommitInstall,FAllStdAmount,FMrpLockFlag,FHaveMrp,
                                                FReceiveAmountFor_Commit,FTplExtendKey1,FOrderBillNo,
                                                FOrderEntryID,FBuyerFreight,FIsGift,FIsExchangePoint,
                                                FExchangePoints,FGroupID,FParentID,
                                                FAmountExceptDiscount,FAllAmountExceptDiscount,FEntryDisCount
                                            ) VALUES ( 
                                                @FInterID,@FEntryID,@FBrNo,@FMapNumber,@FMapName,@FItemID,@FBarCode,
                                                @FAuxPropID,@FQty,@FUnitID,@FAuxQty,@FComplexQty,@FStockQtyOnlyForShow,
                                                @FSecCoefficient,@FSecQty,@FICPrcPly_FName,@Fauxprice,@FAuxTaxPrice,@FAmount,
                                                @FCESS,@FTaxRate,@FUniDiscount,@FTaxAmount,@FAuxPriceDiscount,@FTaxAmt,
                                                @FAllAmount,@FTranLeadTime,@FInForecast,@FDate,@Fnote,@FPlanMode,@FMTONo,
                                                @FBomInterID,@FCostObjectID,@FAdviceConsignDate,@FATPDeduct,@FLockFlag,
                                                @FSourceBillNo,@FSourceTranType,@FSourceInterId,@FSourceEntryID,@FMrpTime,
                                                @FContractBillNo,@FContractInterID,@FContractEntryID,@FAuxQtyInvoice,
                                                @FQtyInvoice,@FSecInvoiceQty,@FSecCommitInstall,@FCommitInstall,
                                                @FAuxCommitInstall,@FAllStdAmount,@FMrpLockFlag,@FHaveMrp,
                                                @FReceiveAmountFor_Commit,@FTplExtendKey1,@FOrderBillNo,
                                                @FOrderEntryID,@FBuyerFreight,@FIsGift,@FIsExchangePoint,
                                                @FExchangePoints,@FGroupID,@FParentID,
                                                @FAmountExceptDiscount,@FAllAmountExceptDiscount,@FEntryDisCount
                                             );";
            return result;
        }

        /// <summary>
        /// 插入订单明细
        /// </summary>
        /// <param name="indexId">关联到ERP订单的FInterID</param>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            RaldalinDal raldalinDb = new RaldalinDal();
            string erpSql = GetOrderDetailSql();
            string pStockID = string.IsNullOrEmpty(erpcfg.DTypeId) ? "" : erpcfg.DTypeId;
            //仓库
            OrderImportUtil.GetKTypeList(db, cfg, details);
            // The discount setting is read once for the whole order, not once per line.
            bool enableBillDisCount = IsEnableBillDisCount(db);
            //商品
            PtypeQuery query = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            int len = details.Count;
            for (int i = 0; i < len; i++)
            {
                OrderDetailResult tmp = details[i];
                // Takes the first row whose EcShopSkuID equals the line's skuId, and uses its prec
                // as the ERP item id.
                var PItem = query.ptype.FilterDataTable("EcShopSkuID='" + tmp.skuId + "'");
                string ptypeID = (PItem == null || PItem.Rows.Count == 0) ? "" : PItem.Rows[0]["prec"].ToString();
                // An empty, "-1" or "-2" item id counts as unmapped. The method stops there, and
                // AddErpOrder rolls back the whole order.
                if (string.IsNullOrEmpty(ptypeID) || ptypeID == "-1" || ptypeID == "-2")
                {
                    return "商品：【" + tmp.skuName + "】未设置商品对应关系";
                }
                //2020-11-17 商品条码和规格 放在中间表
                string FBarCode = PItem.Rows[0]["barCode"].ToString();
                //商品计量单位
                var dr = query.ptypeUnits.FilterDataTable("prec='" + ptypeID + "'")?.Rows?[0];

                decimal Tax = dr == null ? 0.00m : dr["Tax"].ToString().ToDecimalIfNull();

                decimal price = tmp.price.ToDecimalIfNull();
                decimal total = tmp.total.ToDecimalIfNull();
                decimal maxPrice = tmp.maxPrice.ToDecimalIfNull();
                // Derives the line's price, taxed price, amounts, tax and discount values from the
                // order line, the unit's tax rate and the configuration. The columns below read
                // them.
                KDKISOrderTaxHelper priceAgrs = new KDKISOrderTaxHelper(tmp, Tax, cfg);
                db.AddInParam("FInterID", indexId);  //单据内码  来自主表  
                // Entry ids run from 1 in list order. The freight line takes the next number after
                // the last goods line.
                db.AddInParam("FEntryID", i + 1); //行 1起 
                db.AddInParam("FBrNo", "0");//分店号
                db.AddInParam("FMapNumber", "");//映射单位
                db.AddInParam("FMapName", "");
                db.AddInParam("FItemID", ptypeID);//商品编号(FItemID)
                db.AddInParam("FBarCode", FBarCode);
                db.AddInParam("FAuxPropID", 0);
                db.AddInParam("FQty", tmp.qty);//个数
                db.AddInParam("FUnitID", dr?["FUnitID"]);
                db.AddInParam("FAuxQty", tmp.qty);//个数
                db.AddInParam("FComplexQty", tmp.qty + tmp.maxUnit);//小数
                db.AddInParam("FStockQtyOnlyForShow", 0);
                db.AddInParam("FSecCoefficient", 0);
                db.AddInParam("FSecQty", 0);//辅助数量(第二计量)
                db.AddInParam("FICPrcPly_FName", "");
                db.AddInParam("FAuxPrice", priceAgrs.Price);//不含单位合计
                db.AddInParam("FAuxTaxPrice", priceAgrs.TaxedPrice);//含税单价
                db.AddInParam("FAmount", priceAgrs.Money);//不含税金额
                db.AddInParam("FCESS", priceAgrs.tax);//17=税额
                // The discount rate is written only when there is a discount amount. When
                // disAmount is 0, FTaxRate is 0.
                db.AddInParam("FTaxRate", priceAgrs.disAmount == 0 ? 0 : priceAgrs.disCount);//折扣
                db.AddInParam("FUniDiscount", 0);//折扣额
                db.AddInParam("FTaxAmount", priceAgrs.disAmount);//折扣额
                db.AddInParam("FAuxPriceDiscount", priceAgrs.TaxedPrice);//折扣额
                db.AddInParam("FTaxAmt", priceAgrs.TaxMoney);//税额
                db.AddInParam("FAllAmount", priceAgrs.TaxedMoney);//含税金额
                db.AddInParam("FTranLeadTime", "");
                db.AddInParam("FInForecast", 0);
                db.AddInParam("FDate", BillDate.ToString("yyyy-MM-dd"));//订单日期
                db.AddInParam("FNote", tmp.buyerMemo);//摘要 商品备注
                db.AddInParam("FPlanMode", FPlanMode);
                db.AddInParam("FMTONo", "");
                db.AddInParam("FBomInterID", 0);
                db.AddInParam("FCostObjectID", "0");
                db.AddInParam("FAdviceConsignDate", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("FATPDeduct", 0);
                db.AddInParam("FLockFlag", 0);
                db.AddInParam("FSourceBillNo", "");
                db.AddInParam("FSourceTranType", 0);
                db.AddInParam("FSourceInterId", 0);
                db.AddInParam("FSourceEntryID", 0);
                db.AddInParam("FMrpTime", null);
                db.AddInParam("FContractBillNo", "");
                db.AddInParam("FContractInterID", 0);
                db.AddInParam("FContractEntryID", 0);
                db.AddInParam("FAuxQtyInvoice", 0);
                db.AddInParam("FQtyInvoice", 0);
                db.AddInParam("FSecInvoiceQty", 0);
                db.AddInParam("FSecCommitInstall", 0);
                db.AddInParam("FCommitInstall", 0);
                db.AddInParam("FAuxCommitInstall", 0);
                db.AddInParam("FAllStdAmount", priceAgrs.TaxedMoney);//总金额
                db.AddInParam("FMrpLockFlag", 0);
                db.AddInParam("FHaveMrp", 0);
                db.AddInParam("FReceiveAmountFor_Commit", 0);
                db.AddInParam("FTplExtendKey1", "");
                db.AddInParam("FOrderBillNo", "");
                db.AddInParam("FOrderEntryID", 0);
                db.AddInParam("FBuyerFreight", 0);
                db.AddInParam("FIsGift", 0);
                db.AddInParam("FIsExchangePoint", 0);
                db.AddInParam("FExchangePoints", 0);
                db.AddInParam("FGroupID", "");
                db.AddInParam("FParentID", "");
                // With BillDisCount enabled, the three discount columns are filled. Without it
                // they are bound as null.
                if (enableBillDisCount)
                {
                    db.AddInParam("FAmountExceptDiscount", priceAgrs.disMoney);//不含税金额
                    db.AddInParam("FAllAmountExceptDiscount", priceAgrs.TaxedMoney);//折扣额  
                    db.AddInParam("FEntryDisCount", 0);//折扣额
                }
                else
                {
                    db.AddInParam("FAmountExceptDiscount", null);
                    db.AddInParam("FAllAmountExceptDiscount", null);
                    db.AddInParam("FEntryDisCount", null);
                };
                // The first line that fails stops the loop. Rows already inserted stay in the
                // transaction until AddErpOrder rolls back.
                bool isSuccess = db.ExecSQL(erpSql);
                if (!isSuccess)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }


        /// <summary>
        /// Converts pmtFee and couponFaceValue with zero as the default, writes nothing, and
        /// returns null. The caller's IsNullOrEmpty check treats that as success.
        /// </summary>
        public virtual string addOrderFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            decimal pmtFee = order.pmtFee.ToDecimal(decimal.Zero);
            decimal couponFaceValue = order.couponFaceValue.ToDecimal(decimal.Zero);

            return null;
        }

        /// <summary>
        /// 运费单独体现在订单的商品详情里
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // A freight line is written only when extCfg names a freight item in dlyFeePrec and
            // the fee is above zero. For example, a dlyFee of 0 returns "" straight away.
            decimal dlyFee = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= decimal.Zero)
            {
                return "";
            }
            // The configured value is used directly as the line's FItemID and to look up its unit.
            string Ptypeid = cfg.extCfg.dlyFeePrec;

            string preCurrentID = GetCurrentPtypeUnitID(db, Ptypeid);
            decimal money = dlyFee;
            decimal Price = dlyFee;
            string FBarCode = "";

            #region 重新定义字段数据类型
            db.AddInParam("FInterID", indexId);  //单据内码
            // Numbers the line after the goods lines. With three order items, freight is entry 4,
            // assuming addOrderDetail inserted one row per item.
            db.AddInParam("FEntryID", index.orderItems.Count + 1); //行
            db.AddInParam("FBrNo", "0");//分店号
            db.AddInParam("FMapNumber", "");//映射单位
            db.AddInParam("FMapName", "");
            db.AddInParam("FItemID", Ptypeid);//商品编号(FItemID)
            db.AddInParam("FBarCode", FBarCode);
            db.AddInParam("FAuxPropID", 0);
            // Freight is always one unit priced at the whole fee, so price and amount are both
            // dlyFee.
            db.AddInParam("FQty", 1);//个数
            db.AddInParam("FUnitID", preCurrentID);
            db.AddInParam("FAuxQty", 1);//个数
            db.AddInParam("FComplexQty", "1个");//小数
            db.AddInParam("FStockQtyOnlyForShow", 0);
            db.AddInParam("FSecCoefficient", 0);
            db.AddInParam("FSecQty", 0);//辅助数量(第二计量)
            db.AddInParam("FICPrcPly_FName", "");
            db.AddInParam("FAuxPrice", Price);//不含单位合计
            // The taxed price is Price × (1 + FCESS/100). With FCESS at 0 and a fee of 8, it stays
            // 8.
            db.AddInParam("FAuxTaxPrice", Price * (1 + (FCESS / 100m)));//含税单价
            db.AddInParam("FAmount", money);//不含税金额
            db.AddInParam("FCESS", FCESS);//17=税额
            db.AddInParam("FTaxRate", 0);//折扣
            db.AddInParam("FUniDiscount", 0);//折扣额
            db.AddInParam("FTaxAmount", 0);//折扣额
            db.AddInParam("FAuxPriceDiscount", Price * (1 + (FCESS / 100m)));//折扣额            
            // The tax is money × FCESS/100, which is 0 with the default rate.
            db.AddInParam("FTaxAmt", money * (FCESS / 100m));//税额
            db.AddInParam("FAllAmount", money * (1 + (FCESS / 100m)));//含税金额
            db.AddInParam("FTranLeadTime", "");
            db.AddInParam("FInForecast", 0);
            db.AddInParam("FDate", BillDate.ToString("yyyy-MM-dd"));//订单日期
            db.AddInParam("FNote", "运费");//摘要
            db.AddInParam("FPlanMode", FPlanMode);
            db.AddInParam("FMTONo", "");
            db.AddInParam("FBomInterID", 0);
            db.AddInParam("FCostObjectID", "0");
            db.AddInParam("FAdviceConsignDate", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("FATPDeduct", 0);
            db.AddInParam("FLockFlag", 0);
            db.AddInParam("FSourceBillNo", "");
            db.AddInParam("FSourceTranType", 0);
            db.AddInParam("FSourceInterId", 0);
            db.AddInParam("FSourceEntryID", 0);
            db.AddInParam("FMrpTime", null);
            db.AddInParam("FContractBillNo", "");
            db.AddInParam("FContractInterID", 0);
            db.AddInParam("FContractEntryID", 0);
            db.AddInParam("FAuxQtyInvoice", 0);
            db.AddInParam("FQtyInvoice", 0);
            db.AddInParam("FSecInvoiceQty", 0);
            db.AddInParam("FSecCommitInstall", 0);
            db.AddInParam("FCommitInstall", 0);
            db.AddInParam("FAuxCommitInstall", 0);
            db.AddInParam("FAllStdAmount", money * (1 + (FCESS / 100m)));//总金额
            db.AddInParam("FMrpLockFlag", 0);
            db.AddInParam("FHaveMrp", 0);
            db.AddInParam("FReceiveAmountFor_Commit", 0);
            db.AddInParam("FTplExtendKey1", "");
            db.AddInParam("FOrderBillNo", "");
            db.AddInParam("FOrderEntryID", 0);
            db.AddInParam("FBuyerFreight", 0);
            db.AddInParam("FIsGift", 0);
            db.AddInParam("FIsExchangePoint", 0);
            db.AddInParam("FExchangePoints", 0);
            db.AddInParam("FGroupID", "");
            db.AddInParam("FParentID", "");
            // The discount setting is read again here, and the columns are filled the same way as
            // for goods lines, except that both amounts equal the fee.
            if (IsEnableBillDisCount(db))
            {
                db.AddInParam("FAmountExceptDiscount", money);//不含税金额
                db.AddInParam("FAllAmountExceptDiscount", money);//折扣额  
                db.AddInParam("FEntryDisCount", 0);//折扣额
            }
            else
            {
                db.AddInParam("FAmountExceptDiscount", null);
                db.AddInParam("FAllAmountExceptDiscount", null);
                db.AddInParam("FEntryDisCount", null);
            };
            #endregion
            // Executes the same INSERT text as the goods lines, with the freight values bound
            // above.
            bool isSuccess = db.ExecSQL(GetOrderDetailSql());
            if (!isSuccess)
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        /// <summary>
        /// 订单的关联
        /// </summary>
        /// <param name="db"></param>
        /// <param name="fInterID"></param>
        protected void UpdateBillRelateData(IDataBase db, int fInterID)
        {
            // Passes the bill type, the new header key and the header and entry table names to
            // p_UpdateBillRelateData. AddErpOrder calls this only after both tables hold the bill.
            db.AddInParam("TranType", FTranType);
            db.AddInParam("InterID", fInterID);
            db.AddInParam("HeadTableName", "SEOrder");
            db.AddInParam("EntryTableName", "SEOrderEntry");
            db.ExecProc("p_UpdateBillRelateData");
        }

        /// <summary>
        /// 订单是否开启启用订单折扣设置,在3.11版中没有此选项
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        protected virtual bool IsEnableBillDisCount(IDataBase db)
        {
            // Only a row with FValue "1" turns the setting on. A missing row or any other value
            // reads as false.
            string sql = "select * from t_SystemProfile where FKey = 'BillDisCount'";
            DataRow dr = db.GetDataRow(sql);

            return dr != null && dr["FValue"].ToString() == "1";
        }

        /// <summary>
        /// 通过订单日志重新导入
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // Re-imports one logged order. It fetches the order from the shop API by the log's
            // OrderId, runs AddErpOrder with job batch 0 and marks the log entry successful. It
            // returns "0" on success, unlike AddErpOrder, where "0" means failure.
            string shopId = cfg.shopID.ToString();
            IDataBase db = DataBaseHelper.GetDB(shopId);

            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();

            RALDALINOrderLog logModel = logDal.GetModel(db, logId, cfg.shopID);
            if (logModel == null)
                return "日志不存在";
            RaldalinServiceAPI service = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

            Dictionary<string, string> requestParams = new Dictionary<string, string>();
            requestParams["orderID"] = logModel.OrderId;//订单ID
            // Passes "2" as the time type, which the existing comment calls creation time,
            // together with the order id.
            requestParams["timeType"] = "2";//创建时间
            CoreAPIResult<OrdersListResult> orders = service.OrderGetAll(requestParams);

            // The lookup fails when there is no response, the code is nonzero, or the list is
            // empty. The failure event is sent only when the response still carries an order, such
            // as a nonzero code with a non-empty list.
            if (orders == null || orders.code != 0 || orders.result.orders.Count == 0)
            {
                if (orders != null && orders.result != null && orders.result.orders != null && orders.result.orders.Count > 0)
                    callEvent(cfg, orders.result.orders[0], false);
                return "商城订单已不存在";
            }

            // Job batch 0 is passed because this import does not belong to a batch.
            string result = AddErpOrder(cfg, 0, orders.result.orders[0]);

            // "" (already exists) is accepted, so an order imported earlier still gets its log
            // entry marked successful.
            if (result != "1" && result != "")      //允许已存在
            {
                callEvent(cfg, orders.result.orders[0], false);
                return "导入失败";
            }

            // The log entry is updated outside AddErpOrder's transaction, using the db opened at
            // the start of this method.
            logDal.UpdateState(db, logId, (int)ImportOrderState.Success, logModel.OrderId, shopId);

            callEvent(cfg, orders.result.orders[0], true);

            return "0";
        }


        /// <summary>
        /// Counts SEOrder bills per month whose FDate lies between the start and end dates, with
        /// both compared as yyyy-MM-dd text. This query has no FTranType filter.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Groups by year-month. The 7-character style-23 text gives, for example, "2021-03".
            // Bills listed in RaldalinNewOrder are left out.
            string sql = @"select CONVERT(varchar(7),FDate, 23) as [date],count(1) as [count] 
                            from SEOrder a
                            where FDate >= '" + start.ToString("yyyy-MM-dd") + @"' and FDate <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists (select 1 from raldalin_sys_data..RaldalinNewOrder where a.FBillNo=erpOrderNo)
                            group by CONVERT(varchar(7),FDate, 23);";

            // Each group key appears once because of the GROUP BY, so ToDictionary gets unique
            // year-month keys mapped to their counts.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }

    }
}
