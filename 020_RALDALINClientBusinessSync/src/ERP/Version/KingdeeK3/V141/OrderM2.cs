/*
 * Imports marketplace orders into the sales order tables of a Kingdee K3 database, and reads those
 * orders back for shipment callbacks, cancellation and statistics. ImportOrder runs AddErpOrder
 * once per order, under a mutex keyed by order ID. AddErpOrder opens one transaction, then calls
 * addOrderIndex for the SEOrder header, addOrderDetail for the product lines, addOrderDetailDlyFee
 * for an optional freight line, and finally records the order mapping. Any failed step rolls
 * everything back. The header's FInterID comes from the GetICMaxNum procedure and ties the header
 * to its SEOrderEntry rows, whose FEntryID runs 1..n for products and n+1 for freight.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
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
namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    /// <summary>
    /// 订单导入
    /// </summary>
    public class OrderM2 : Interface.IOrderM2
    {
        /// <summary>
        /// 单据类型
        /// </summary>
        public const string FTranType = "81";
        /// <summary>
        /// 单据状态
        /// </summary>
        public const int FStatus = 0;
        /// <summary>
        /// Written into the header's FSaleStyle column; it is a compile-time constant, unlike
        /// FAreaPS and FCESS, which are instance fields a caller can change per object.
        /// </summary>
        public const int FSaleStyle = 101;
        /// <summary>
        /// 地区
        /// </summary>
        public int FAreaPS = 20302;
        /// <summary>
        /// 税率
        /// </summary>
        public int FCESS = 0;
        /// <summary>
        /// 计划类型
        /// </summary>
        public const int FPlanMode = 14036;

        /// <summary>
        /// 删除订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Finds the live (isCancel=0) local order and its ERP header; because the WHERE tests
            // b.FTranType, the left join only yields a row when an SEOrder with this bill number
            // and type exists.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,issync,b.FInterID
                            from {0}RaldalinNewOrder a
                            left join SEOrder b on a.erpOrderNo = b.FBillNo
                            where a.isCancel=0 and b.FTranType={1} and a.shopId={2} and a.orderID=@a_orderID"
                            , "raldalin_sys_data..", FTranType, cfg.shopID);
            db.AddInParam("a_orderID", order.orderID);
            DataRow dr = db.GetDataRow(sql);
            // No matching live order with an ERP header means there is nothing to remove, which
            // counts as success.
            if (dr == null)
            {
                return true;
            }
            // A null FInterID becomes 0, so the statements below then match no SEOrder row.
            long FInterID = dr["FInterID"].ToInt64IfNull(0);
            // One batch resets the header's status and checker fields, then deletes the header and
            // its entries by the same FInterID.
            sql = string.Format(@"update SEOrder set FStatus={0},FCancellation=0,FCheckDate='',FCheckerID=0 where FInterID={1};
                     DELETE SEOrder WHERE FInterID={2};
                     DElETE SEOrderEntry where FinterID={3};",0,FInterID,FInterID,FInterID);
            bool flag = db.ExecSQL(sql);
            // The local order is flagged cancelled only after the ERP rows were removed, so a
            // failed delete leaves it eligible for another attempt.
            if (flag)
            {
                sql = string.Format(@"update {0}RaldalinNewOrder set isCancel=1 where shopID={1} and orderID = @c_orderID;",
                            "raldalin_sys_data..", cfg.shopID);
                db.AddInParam("c_orderID", order.orderID);
                db.ExecSQL(sql);
            }
            return flag;
        }
        /// <summary>
        /// Builds the data for a shipment callback. The first result set holds ERP entries of bill
        /// erpOrder whose SKU still has erpQty below qty and which already have an outbound stock
        /// bill (status above FStatus) not yet recorded in RaldalinOrderM2CallBack. The second
        /// holds the marketplace items that are still short.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // FCommitQty is returned as Qty, and the entry-level filter goes through
            // RaldalinProductRelations, so ERP lines without a SKU mapping for this shop are left
            // out.
            string sql = string.Format(@"select 
                            b.FNumber as PtypeId,
                            a.FCommitQty as Qty,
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
                        );", FTranType, "raldalin_sys_data..", "raldalin_sys_data..", FTranType, "raldalin_sys_data..", FStatus, FTranType);

            // Appended as a second statement so GetDataSet returns two tables: index 0 for ERP
            // lines and index 1 for marketplace items, ordered by itemID then goodsType.
            sql += @" select * from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            // shopID, orderId and erpBillcode are each used in both statements and are bound once
            // for the whole batch.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            DataSet ds = db.GetDataSet(sql);
            OrderCallBackParam order = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1],
            };
            // The copy is taken before GetOrderItems runs. The raw ERP rows are put back into
            // ErpDt afterwards, while ecdt receives the merged result.
            DataTable dt = ds.Tables[0].Copy();//记录还没有合并商品前的dt
            order.ecdt = OrderCallBackUtil.GetOrderItems(order);
            order.ErpDt = dt;
            return order;
        }
        /// <summary>
        /// Lists live orders with issync 0 or 2 whose ERP sales order already has an outbound stock
        /// bill above FStatus and no callback row yet. The subquery is distinct per FInterID and
        /// warehouse, so an order shipped from two warehouses yields two rows with different
        /// storageID.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {

            // erpWaybillcode and erpTEL are selected as empty strings only to fill those
            // properties of RaldalinNewOrder.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,ISNULL(bill.storageID,'') as storageID
                            from {0}RaldalinNewOrder a 
                            inner join SEOrder b on a.erpOrderNo=b.FBillNo
                            inner join (
                                select distinct a1.FInterID,o.FDCStockID as storageID
                                from SEOrderEntry  a1
                                inner join SEOrder b1 on a1.FInterID=b1.FInterID
                                inner join ICStockBillEntry o on a1.FInterId=o.FSourceInterId and a1.FEntryID=o.FSourceEntryID and o.FSourceTranType={1}
                                inner join ICStockBill o1 on o1.FInterID=o.FInterID
                                where Not EXISTS(select id from {2}RaldalinOrderM2CallBack where erpOrderNo=b1.FBillNo)
                                and o1.FStatus>{3} and b1.FTranType={4}
                            ) bill on bill.FInterID=b.FInterID

                            where (a.issync=0 or a.issync=2) and b.FTranType={5}  and a.isCancel=0 
                            --AND EXISTS(select a1.FInterID
                            --        from SEOrderEntry  a1
                            --        inner join SEOrder b1 on a1.FInterID=b1.FInterID
                            --        inner join ICStockBillEntry o on a1.FInterId=o.FSourceInterId and a1.FEntryID=o.FSourceEntryID and o.FSourceTranType={6}
                            --        inner join ICStockBill o1 on o1.FInterID=o.FInterID
                            --        where Not EXISTS(select id from {7}RaldalinOrderM2CallBack where erpOrderNo=b1.FBillNo)
                            --        and o1.FStatus>{8} and b1.FTranType={9})
                            AND a.shopId={10}"
                            , "raldalin_sys_data..", FTranType, "raldalin_sys_data..", FStatus, FTranType, FTranType, FTranType, "raldalin_sys_data..", FStatus, FTranType, shopId);
            // The placeholders {6} to {9} sit inside SQL comments but string.Format still
            // substitutes them, so their arguments must stay or the call throws FormatException.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        /// <summary>
        /// 同一事务里的导入多个订单
        /// </summary>
        /// <param name="cfg">将cfg放在循环里是因为如果该商店+订单已经存在于log表中，那么可以提前记录入cfg.启用日志表表示正在被导入</param>
        /// <param name="JobbatchId">作业批次Id</param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            // successCount and failCount start at zero; existCount counts orders whose ERP bill
            // already exists.
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns all-zero counts without touching the database.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, len = orders.Count; i < len; i++)
            {
                // Each order gets its own copy of cfg, so whatever AddErpOrder or callEvent sets
                // on it does not carry over to the next order.
                RaldalinConfig cfg2 = (RaldalinConfig)cfg.Clone();
                Utils.MutexHelperAction action = AddErpOrder;
                // AddErpOrder runs through MutexHelper keyed by the order ID, and its string
                // result is taken as the import code.
                string code = Utils.MutexHelper.GetMutexExec(orders[i].orderID, action, cfg2, JobbatchId, orders[i]);
                // The codes follow AddErpOrder: "1" means imported, "" means the bill already
                // existed, and any other value counts as a failure.
                switch (code)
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
                // Fired for every order, including existing ones, which report false because only
                // code "1" counts as success.
                callEvent(cfg2, orders[i], code == "1");
            }
            return result;
        }

        /// <summary>
        /// 检测单据编码是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            // Only non-cancelled bills of the given type count, so a cancelled SEOrder with the
            // same number does not block a new import.
            return db.GetDataTable("select FBillNo from SEOrder where FBillNo=@billcode and FTranType=@BillType and FCancellation=0");
        }

        /// <summary>
        /// 获取当前会计期间
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Derived from the local clock as year and month digits, not read from the database;
            // the db argument is not used.
            return DateTime.Now.ToString("yyyyMM");
        }
        /// <summary>
        /// Imports one marketplace order in a single transaction and returns "1" after commit, ""
        /// when the bill already exists (rolled back, no log written), or "0" on any failure
        /// (rolled back and logged). The early returns also pass through the finally block.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            Business.Sync.RALDALIN.RALDALINOrderLogDal orderlogdal = new RALDALINOrderLogDal();
            // The connection is chosen by shop ID, and every step below shares its transaction.
            IDataBase db = Business.Sync.MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();//开启事务
                //获取基本信息
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    //先用单号检测单据是否已存在 20170211防止对接后才更换商城单号，会导致下面GetOrderByCode获取店铺起始单号，会检测不到已存在的单据
                    string code = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    // Even without ERP configuration, an existing bill with this number is
                    // reported as "" instead of a failure, so orders imported earlier do not show
                    // up as errors.
                    DataTable dt = ExistsBill(db, code, FTranType);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        db.RollbackTransaction();//回滚
                        return "";
                    }
                    db.RollbackTransaction();//回滚
                    // Failure logs are written after the rollback and get null instead of db, so
                    // they are not part of the discarded transaction.
                    orderlogdal.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }
                BtypeInfo customer = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                // A mapped customer with a non-empty BtypeID supplies its Brec; otherwise the
                // configured default customer is used. Either way the value overwrites
                // erpcfg.BTypeId, which addOrderIndex writes to FCustID.
                string btypeId = customer == null || string.IsNullOrEmpty(customer.BtypeID) ? erpcfg.BTypeId : customer.Brec.ToString();
                erpcfg.BTypeId = btypeId;
                // Must run after BTypeId is set, because the same erpcfg object, now with the
                // chosen customer, is passed in.
                erpcfg.ETypeId = OrderImportUtil.GetEtypeID(db, erpcfg, customer, cfg, order);
                string curPeriod = GetPeriod(db);
                //添加订单
                int mainId = addOrderIndex(db, cfg, erpcfg, order, curPeriod);
                // -1 is addOrderIndex's signal for a duplicate bill number, which is reported as
                // existing, not as failure.
                if (mainId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Any other id below 1 means no usable FInterID was allocated or the header was
                // not written, so nothing from this order may stay.
                if (mainId < 1)
                {
                    db.RollbackTransaction();
                    orderlogdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }
                // The order's creation time becomes both the line date and the advised consign
                // date of every entry.
                string msg = addOrderDetail(db, cfg, erpcfg, mainId, curPeriod, order.orderItems,order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();//回滚
                    orderlogdal.addLog(cfg.shopID, JobbatchId, order, msg, 2, "0", null);
                    return "0";
                }
                // Freight goes after the product lines, because its FEntryID is the item count
                // plus one.
                msg = addOrderDetailDlyFee(db, cfg, erpcfg, mainId, curPeriod, order,order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();//回滚
                    orderlogdal.addLog(cfg.shopID, JobbatchId, order, msg, 2, "0", null);
                    return "0";
                }
                // The order mapping is written inside the same transaction, so a failure here also
                // removes the header and its entries.
                if (!new RaldalinOrderDal().addRelation(db, cfg.shopID, order))//+订单映射
                {
                    db.RollbackTransaction();//回滚
                    orderlogdal.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0", null);
                    return "0";
                }
                // Unlike the failure logs, this one is handed the open db before commit, the only
                // addLog call given the transaction.
                orderlogdal.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, "", db);//防止外面还要搞对日志的process附下值，所以在里面就把流程集中写了
                db.CommitTransaction();
                return "1";

            }
            catch (Exception ex)
            {
                // An exception in any step rolls back, logs level 3 with the message, and falls
                // through to return "0".
                db.RollbackTransaction();//回滚
                orderlogdal.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0", null);
            }
            finally
            {
                // Runs on every path, including the early returns inside try.
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addOrderIndex(IDataBase db, global::RALDALIN.Client.Model.RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string period, string ErpOrderNo = "")
        {
            // A caller-supplied bill number wins; otherwise the number is derived from the
            // marketplace order ID and shop ID.
            string erpNumber = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpNumber = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            //--检测单据编码是否重复--开始---
            DataTable exitsDt = ExistsBill(db, erpNumber, FTranType);
            // Returns -1 before any ID is allocated or any row is written, so a duplicate leaves
            // nothing behind.
            if (exitsDt != null && exitsDt.Rows.Count > 0)
            {
                return -1;
            }
            //--检测单据编码是否重复--结束---
            int mainId = GetPKeyNoByProc(db);
            // The department comes from the employee in EtypeId2 (0 when empty), while FEmpID
            // below is written from ETypeId.
            int deptId = GetDeptIdByEmpId(db, erpcfg.EtypeId2.ToInt32IfNullOrEmpty(0));
            //写入主单表
            string sql = @"INSERT INTO [SEOrder] (
                                                        [FBrNo]
                                                       ,[FInterID]
                                                       ,[FCurrencyID]
                                                       ,[FCustID]
                                                       ,[FTranType]
                                                       ,[FExchangeRate]
                                                       ,[FExchangeRateType]
                                                       ,[FDate]
                                                       ,[FBillNo]
                                                       ,[FDeptID]
                                                       ,[FEmpID]
                                                       ,[FBillerID]
                                                       ,[FSaleStyle]
                                                       ,[FStatus]
                                                       ,[FExplanation]
                                                       ,[FSettleDate]
                                                       ,[FAreaPS]
                                                       ,[FSysStatus]
                                                       ,[FPlanCategory]
                                                ) VALUES  (	 
                                                        @FBrNo
                                                       ,@FInterID
                                                       ,@FCurrencyID
                                                       ,@FCustID
                                                       ,@FTranType
                                                       ,@FExchangeRate
                                                       ,@FExchangeRateType
                                                       ,@FDate
                                                       ,@FBillNo
                                                       ,@FDeptID
                                                       ,@FEmpID
                                                       ,@FBillerID
                                                       ,@FSaleStyle
                                                       ,@FStatus
                                                       ,@FExplanation
                                                       ,@FSettleDate
                                                       ,@FAreaPS
                                                       ,@FSysStatus
                                                       ,@FPlanCategory
                                                    );";
            // Parameters are bound by name, so the order of these calls need not match the column
            // list.
            db.AddInParam("FBrNo", "0");
            db.AddInParam("FInterID", mainId);
            db.AddInParam("FBillNo", erpNumber);
            db.AddInParam("FCurrencyID", 1);
            db.AddInParam("FCustID", erpcfg.BTypeId);
            // Only the date part of the order's creation time is kept; FSettleDate gets the same
            // value.
            db.AddInParam("FDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("FSaleStyle", FSaleStyle);
            db.AddInParam("FDeptID", deptId);
            db.AddInParam("FEmpID", erpcfg.ETypeId);
            db.AddInParam("FBillerID", 16394);
            db.AddInParam("FTranType", FTranType);
            db.AddInParam("FExchangeRate", 1);
            db.AddInParam("FExchangeRateType", 1);
            db.AddInParam("FStatus", FStatus);
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("FExplanation", comment);
            db.AddInParam("FSettleDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("FAreaPS", FAreaPS);
            db.AddInParam("FSysStatus", 2);
            db.AddInParam("FPlanCategory", 1);
            // A failed insert returns 0, which AddErpOrder treats as failure and rolls back; a
            // success returns the allocated FInterID.
            if (!db.ExecSQL(sql))
            {
                return 0;
            }
            return mainId;
        }
        /// <summary>
        /// 通过存储过程获取单据主键--exec GetICMaxNum 'ICStockBill', 'FInterID', 10
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual int GetPKeyNoByProc(IDataBase db)
        {
            // The procedure is called with 'ICStockBill' as table name and an in/out FInterID
            // parameter, whose output value is read after execution.
            db.AddInParam("TableName", "ICStockBill");
            db.AddInOutParam("FInterID", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("GetICMaxNum");
            int FInterID = db.GetOutParamValue<int>("FInterID");//此参数无法对应数据表哪个字段的含义,试了一下得到是FInterID最大值.+1在存储过程
            // Parameters are cleared so the procedure's parameters are not carried into the header
            // insert that follows.
            db.ClearParam();
            return FInterID;
        }
        /// <summary>
        /// 查询职员所属部门
        /// </summary>
        /// <param name="db"></param>
        /// <param name="empId"></param>
        /// <returns></returns>
        public virtual int GetDeptIdByEmpId(IDataBase db, int empId)
        {
            // The employee ID is formatted straight into the SQL; the result is the department
            // FItemID of that employee's FDepartmentID.
            string sql = string.Format(@"select a.FItemID from t_Department a
            inner join t_Emp b on a.FItemID = b.FDepartmentID
            where b.FItemID={0}", empId);
            return db.GetInt32(sql);
        }
        /// <summary>
        /// 关于插入的公共sql
        /// </summary>
        /// <returns></returns>
        protected virtual string GetOrderDetailSql()
        {
            // Shared by addOrderDetail and addOrderDetailDlyFee; both must bind every one of these
            // named parameters before executing it.
            return @"INSERT INTO  [SEOrderEntry]  (
                                                     [FBrNo]
                                                    ,[FInterID]
                                                    ,[FEntryID]
                                                    ,[FItemID]
                                                    ,[FQty]
                                                    ,[FCommitQty]
                                                    ,[FPrice]
                                                    ,[FAmount]
                                                    ,[FDate]
                                                    ,[FNote]
                                                    ,[FUnitID]
                                                    ,[FAuxCommitQty]
                                                    ,[FAuxPrice]
                                                    ,[FAuxQty]
                                                    ,[FCESS]
                                                    ,[FAdviceConsignDate]
                                                    ,[FAllAmount]
                                                    ,[FAllStdAmount]
                                                    ,[FAuxPriceDiscount]
                                                    ,[FPriceDiscount]
                                                    ,[FTaxAmt]
                                                    ,[FAuxTaxPrice]
                                                    ,[FTaxPrice]
                                                    ,[FMrpAutoClosed]
                                                    ,[FPlanMode]
                                                    ,[FSecQty]
                                                    ,[FSecCoefficient]
                                            ) VALUES ( 
                                                     @FBrNo
                                                    ,@FInterID
                                                    ,@FEntryID
                                                    ,@FItemID
                                                    ,@FQty
                                                    ,@FCommitQty
                                                    ,@FPrice
                                                    ,@FAmount
                                                    ,@FDate
                                                    ,@FNote
                                                    ,@FUnitID
                                                    ,@FAuxCommitQty
                                                    ,@FAuxPrice
                                                    ,@FAuxQty
                                                    ,@FCESS
                                                    ,@FAdviceConsignDate
                                                    ,@FAllAmount
                                                    ,@FAllStdAmount
                                                    ,@FAuxPriceDiscount
                                                    ,@FPriceDiscount
                                                    ,@FTaxAmt
                                                    ,@FAuxTaxPrice
                                                    ,@FTaxPrice
                                                    ,@FMrpAutoClosed
                                                    ,@FPlanMode
                                                    ,@FSecQty
                                                    ,@FSecCoefficient
                                             );";
        }
        /// <summary>
        /// 添加订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="period"></param>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Returns "" when every line is written, or an error message at the first unmapped or
            // failed line; the caller then rolls back, so lines already inserted are discarded.
            string sql = GetOrderDetailSql();
            KingdeeK3OrderHelper helper;
            // Product mappings and unit tables for all SKUs are loaded in one call, then filtered
            // per line.
            PtypeQuery query = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);

            // An empty details list writes no rows and returns "".
            for (int i = 0, len = details.Count; i < len; i++)
            {
                OrderDetailResult detailResult = details[i];
                DataTable filtertbs = query.ptype.FilterDataTable("EcShopSkuID='" + detailResult.skuId + "'");
                // A SKU with no matching row gives an empty PtypeId and stops the import with the
                // message below.
                string PtypeId = filtertbs == null || filtertbs.Rows.Count == 0 ? "" : filtertbs.Rows[0]["prec"].ToString();
                if (string.IsNullOrEmpty(PtypeId)||PtypeId == "-1" || PtypeId == "-2")//-1没有关系商品，-2多个
                {
                    return "商品：【" + detailResult.skuName + "】未设置商品对应关系";
                }
                DataTable ptypeunit = query.ptypeUnits.FilterDataTable("prec='" + PtypeId + "'");
                // The helper takes this line's unit rows and supplies the base unit, the secondary
                // quantity and the conversion rate bound further down.
                helper = new KingdeeK3OrderHelper(details[i], ptypeunit, cfg);
                decimal price = detailResult.price.ToDecimalIfNull(0);
                decimal total = detailResult.total.ToDecimalIfNull(0);
                db.AddInParam("FBrNo", "0");
                db.AddInParam("FInterID", indexId);
                // Entry numbers are one-based in list order, so three items get 1, 2 and 3.
                db.AddInParam("FEntryID", i + 1);
                db.AddInParam("FItemID", PtypeId);
                // Committed quantities start at 0; GetEshopOrderDetailItem later reads FCommitQty
                // back as the shipped quantity.
                db.AddInParam("FCommitQty", 0);
                db.AddInParam("FAuxCommitQty", 0);

                db.AddInParam("FPrice", price);
                db.AddInParam("FQty", detailResult.qty);
                db.AddInParam("FAmount", total);
                db.AddInParam("FDate", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("FUnitID", helper.baseUnitId);
                db.AddInParam("FAuxPrice", price);
                db.AddInParam("FAuxQty", detailResult.qty);
                db.AddInParam("FCESS", FCESS);
                // FCESS is an int, but dividing by 100m makes the result decimal, so 13 gives 0.13
                // and not 0. Example: price 10, total 30, FCESS 13 gives FAllAmount 33.9, FTaxAmt
                // 3.9 and tax price 11.3. With the default FCESS of 0, every tax-inclusive value
                // equals its untaxed value.
                db.AddInParam("FAllAmount", total * (1 + FCESS / 100m));
                db.AddInParam("FAllStdAmount", total * (1 + FCESS / 100m));//这个字段数据是 含税价
                db.AddInParam("FAuxPriceDiscount", price * (1 + FCESS / 100m));

                db.AddInParam("FPriceDiscount", price * (1 + FCESS / 100m));
                db.AddInParam("FTaxAmt", total * (FCESS / 100m));
                db.AddInParam("FTaxPrice", price * (1 + FCESS / 100m));
                db.AddInParam("FAuxTaxPrice", price * (1 + FCESS / 100m));

                db.AddInParam("FAdviceConsignDate", BillDate.ToString("yyyy-MM-dd"));//默认订单日期
                db.AddInParam("FMrpAutoClosed", 1);//默认没有卡选中，值是1
                db.AddInParam("FPlanMode", FPlanMode);//14036（备货计划）
                db.AddInParam("FNote", "");//默认为空
                db.AddInParam("FSecQty", helper.nQty);// ---辅助数量
                db.AddInParam("FSecCoefficient", helper.nUnitRate);//--折算率
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }

            }
            return "";
        }
        /// <summary>
        /// 添加订单运费
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="period"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, string period, OrderIndexResult index, DateTime BillDate)
        {
            // A null or unparsable fee becomes 0, which skips freight.
            decimal fee = index.dlyFee.ToDecimalIfNull(0);
            // Freight is added only when an extended config names a freight product and the fee is
            // positive; otherwise success is returned with no row.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || fee <= 0)
            {
                return "";
            }
            string PtypeId = cfg.extCfg.dlyFeePrec;
            // The unit is read from the freight product's FUnitID in t_ICItem, not from the
            // product-unit helper used for normal lines.
            string PtypeUnitID = GetCurrentPtypeUnitID(db, PtypeId);
            db.AddInParam("FBrNo", "0");
            db.AddInParam("FInterID", indexId);
            // Numbered after the product lines, for example 4 when the order has three items.
            db.AddInParam("FEntryID", index.orderItems.Count + 1);
            db.AddInParam("FItemID", PtypeId);
            db.AddInParam("FCommitQty", 0);
            db.AddInParam("FAuxCommitQty", 0);
            db.AddInParam("FPrice", fee);
            db.AddInParam("FQty", 1);
            db.AddInParam("FAmount", fee);
            db.AddInParam("FDate", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("FUnitID", PtypeUnitID);
            db.AddInParam("FAuxPrice", fee);
            db.AddInParam("FAuxQty", 1);
            db.AddInParam("FCESS", FCESS);
            // Freight is written with quantity 1 and no tax whatever FCESS is, so every amount and
            // price field equals the fee.
            db.AddInParam("FAllAmount", fee);
            db.AddInParam("FAllStdAmount", fee);
            db.AddInParam("FAuxPriceDiscount", fee);

            db.AddInParam("FPriceDiscount", fee);
            db.AddInParam("FTaxAmt", 0);
            db.AddInParam("FTaxPrice", fee);
            db.AddInParam("FAuxTaxPrice", fee);

            db.AddInParam("FAdviceConsignDate", BillDate.ToString("yyyy-MM-dd"));//默认订单日期
            db.AddInParam("FMrpAutoClosed", 1);//默认没有卡选中，值是1
            db.AddInParam("FPlanMode", FPlanMode);//14036（备货计划）
            db.AddInParam("FNote", "");//默认为空
            // Secondary quantity and conversion rate are 0 because no unit conversion applies to
            // the freight line.
            db.AddInParam("FSecQty", 0);// ---辅助数量
            db.AddInParam("FSecCoefficient", 0);//--折算率
            if (!db.ExecSQL(GetOrderDetailSql()))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }
        /// <summary>
        /// 获取商品对应的计量单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            // Returns the item's FUnitID as a string.
            db.AddInParam("ptypeid", ptypeid);
            string sql = @"select 
                                p.FUnitID
                            from t_ICItem p
                            where p.FItemID=@ptypeid";
            return db.GetString(sql);
        }
        /// <summary>
        /// 获取未同步且未取消的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists live, unsynced (issync=0) orders together with their ERP FInterID; the WHERE
            // on b.FTranType drops orders with no matching ERP header.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.FInterID
                            from {0}RaldalinNewOrder a
                            left join SEOrder b on a.erpOrderNo = b.FBillNo
                            where a.issync=0 and a.isCancel=0 and b.FTranType={1} and a.shopId = {2}"
                            , "raldalin_sys_data..", FTranType,cfg.shopID);
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// 根据log日志行重传订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            // Re-imports the order named in a log row. Returns "0" on success, the opposite of
            // AddErpOrder where "0" means failure, and a message otherwise.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal orderLogDal = new RALDALINOrderLogDal();
            RALDALINOrderLog log = orderLogDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            param["orderID"] = log.OrderId;
            // The order is fetched fresh from the marketplace API by ID, so the import uses
            // current order data, not what was logged.
            CoreAPIResult<OrdersListResult> ret = api.OrderGetAll(param);
            if (ret == null || ret.result.orders.Count == 0)
            {
                return "商城订单已不存在";
            }
            // Batch ID 0 is passed because this run belongs to no job batch.
            string code = AddErpOrder(cfg, 0, ret.result.orders[0]);
            // "" (bill already exists) counts as success here, so retrying an order already in the
            // ERP still closes its log.
            if (code != "1" && code != "")
            {
                return "同步失败";
            }
            // Only after a successful or already-existing import is the log row set to state 1.
            orderLogDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            return "0";
        }


        /// <summary>
        /// 按月统计时间段内未导入的订单数量
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // CONVERT style 23 gives yyyy-mm-dd, and varchar(7) cuts it to yyyy-mm, so rows group
            // by month with keys like "2023-05". Every SEOrder row in the range without a local
            // mapping is counted, with no filter on FTranType or shop. The end bound is the end
            // date at midnight.
            string sql = @"select CONVERT(varchar(7),FDate, 23) as [date],count(1) as [count] 
                            from SEOrder a
                            where FDate >= '" + start.ToString("yyyy-MM-dd") + "' and FDate <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists (select 1 from raldalin_sys_data..RaldalinNewOrder where a.FBillNo=erpOrderNo)
                            group by CONVERT(varchar(7),FDate, 23);";
            // Each month key appears once because of the GROUP BY, so ToDictionary gets no
            // duplicate keys; a null count becomes 0.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(),
                    v => v["count"].ToInt32IfNull(0));
        }
    }
}
