/*
 * Turns platform orders into Kingdee ERP stock bills. Each order becomes one ICStockBill header of
 * transaction type "21" plus ICStockBillEntry lines, and each line written during import lowers
 * ICInventory for its item and warehouse. ImportOrder runs each order through MutexHelper keyed by
 * orderID, which calls addErpOrder. addErpOrder runs addOrderIndex, addOrderDetail,
 * addOrderDetailDlyFee and the platform-to-ERP relation inside one transaction and rolls the whole
 * transaction back on the first failure. The remaining methods read these bills back for cancel,
 * sync, callback and repair lists, and delErpOrder returns stock before deleting a draft bill.
 * Statements take their parameters from the shared IDataBase, so each method adds them just before
 * the statement that uses them.
 */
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
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70
{
    /// <summary>
    /// The class holds no instance fields, only constants. Every method works through the IDataBase
    /// and config passed to it, so nothing carries over between calls except what is in the
    /// database.
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        /// This is the bill type written to every new header. It is also the filter in
        /// addOrderIndex's duplicate check, in delErpOrder and in the cancel list. If it changes,
        /// bills already written with the old value are no longer found by those lookups.
        /// </summary>
        public const String FTranType = "21";
        /// <summary>
        /// Headers are inserted with status 0. delErpOrder and GetSyncOrderCancelAllList only
        /// select bills still at 0, where abs(FStatus-1) reports draft = 1. GetUnSyncList and
        /// GetEshopOrderDetailItem select FStatus 1 bills instead.
        /// </summary>
        public const int FStatus = 0;
        /// <summary>
        /// These values are written unchanged. FSaleStyle and FMarketingStyle go into every header.
        /// FPlanMode and FChkPassItemY go into every entry row, including the delivery-fee line.
        /// </summary>
        public const int FSaleStyle = 101;
        public const int FMarketingStyle = 12530;
        public const int FPlanMode = 14036;
        public const int FChkPassItemY = 1058;
        /// <summary>
        /// The method never throws for an empty batch: a null or empty list returns the result with
        /// all counters at zero.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            var result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            //判断数据是否为null
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, businessLen = orders.Count; i < businessLen; i++)
            {
                // Each order is imported by addErpOrder inside MutexHelper.GetMutexExec, with the
                // order's orderID as the key. The returned string is sorted into the counters: "1"
                // means imported, "" means a bill already existed, and anything else counts as a
                // failure.
                var f = new MutexHelperAction(this.addErpOrder);
                var importResult = MutexHelper.GetMutexExec(orders[i].orderID, f, cfg, JobbatchId, orders[i]);
                switch (importResult)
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
                // An order that already had a bill is reported to callEvent as a success, the same
                // as a fresh import. A failed order reports false, including an exception inside
                // addErpOrder, which comes back as "0".
                bool isSuccess = importResult == "1" || importResult == "";
                callEvent(cfg, orders[i], isSuccess);
            }
            return result;
        }
        /// <summary>
		/// 截取订单备注
		/// </summary>
		/// <param name="comment"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public virtual String SubOrderCommentLength(String comment, int length)
        {
            // The cut is made by byte count in Encoding.Default, not by character count. When the
            // comment fits within length bytes, it is returned unchanged by the branch below.
            var result = Encoding.Default.GetByteCount(comment) > length ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;
            if (Encoding.Default.GetByteCount(comment) <= length)
            {
                return result;
            }
            // Decoding only the first length bytes can split a multi-byte character, so the last
            // decoded character is dropped. This also removes a whole character when the cut was
            // clean. With a single-byte default encoding, "abcdefg" and length 5 decode to "abcde"
            // and are returned as "abcd".
            return result.Substring(0, result.Length - 1);
        }
        public virtual String addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            // An empty ErpOrderNo makes addOrderIndex derive the bill number from the order ID
            // through getErpNumber.
            return addErpOrder(cfg, JobbatchId, order, "");
        }
        /// <summary>
        /// Result codes: "1" means committed. "" means the order already has a bill and nothing was
        /// written. "0" means the import failed, was rolled back and was logged. Every return path
        /// ends in a rollback or a commit, and DestroyTransaction always runs in finally.
        /// </summary>
        public virtual String addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, String ErpOrderNo)
        {
            var raldalinOrderLog = new RALDALINOrderLogDal();
            // Each shop gets its own connection from DataBaseHelper, keyed by shopID.
            IDataBase DB = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Every read and write through CommitTransaction below belongs to this one
                // transaction. Any early return therefore has to roll it back first, as each
                // branch does.
                DB.BeginTransaction();
                //导入到Erp
                IConfig fig = SyncFactory.GetConfig(cfg.shopID.ToString());
                var ErpCfg = fig.GetErpType(DB, cfg);
                // When no ERP configuration is returned, the order is not counted as failed if a
                // bill with its derived number already exists. That case returns "" like an
                // ordinary duplicate, and only the no-bill case is logged as an error.
                if (ErpCfg == null)
                {
                    var orderId = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
                    var existBill = ExistsBill(DB, orderId);
                    if (existBill != null && existBill.Rows.Count != 0)
                    {
                        DB.RollbackTransaction();
                        return "";
                    }
                    else
                    {
                        DB.RollbackTransaction();
                        raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                        return "0";
                    }
                }

                //依天猫user ，获取 BTypeId
                BtypeInfo customer = fig.GetErpBtypeByEcShopUserId(DB, cfg.shopID, order.userID);
                // A customer found for the platform userID supplies its Brec as the customer ID. A
                // missing customer, or one with an empty BtypeID, falls back to the configured
                // default BTypeId.
                var BTypeId = customer == null || string.IsNullOrEmpty(customer.BtypeID) ? ErpCfg.BTypeId : customer.Brec.ToString();
                // ErpCfg is changed for this order only. addOrderIndex reads BTypeId and ETypeId
                // from it to fill FSupplyID and the employee columns.
                ErpCfg.BTypeId = BTypeId;
                ErpCfg.ETypeId = OrderImportUtil.GetEtypeID(DB, ErpCfg, customer, cfg, order);
                int indexId = addOrderIndex(DB, cfg, ErpCfg, order, ErpOrderNo);
                // -1 is addOrderIndex's signal that a live bill with this number already exists.
                // The order is treated as already imported, not as failed.
                if (indexId == -1)
                {
                    DB.RollbackTransaction();
                    return "";
                }
                // Any other value below 1, such as a 0 key from the numbering procedure, is
                // treated as a failed header insert.
                if (indexId < 1)
                {
                    DB.RollbackTransaction();
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                //订单明细
                var err = addOrderDetail(DB, cfg, ErpCfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(err))
                {
                    DB.RollbackTransaction();
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, err, 2, "0");
                    return "0";
                }

                // The delivery-fee line is written after the product lines, so its entry number
                // comes right after theirs.
                err = addOrderDetailDlyFee(DB, cfg, ErpCfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(err))
                {
                    DB.RollbackTransaction();
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, err, 2, "0");
                    return "0";
                }

                //添加平台订单与ERP订单的关系
                var dal = new RALDALIN.RaldalinOrderDal();
                // The link between the platform order and the ERP bill is part of the same
                // transaction. If it fails, the bill is rolled back rather than left without a
                // link.
                if (!dal.addRelation(DB, cfg.shopID, order, ErpOrderNo))
                {
                    DB.RollbackTransaction();
                    raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // The success log is written through DB, so it commits or rolls back together with
                // the bill. Failure logs are written after the rollback.
                raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, DB);
                DB.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                DB.RollbackTransaction();
                raldalinOrderLog.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            finally
            {
                DB.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
		/// 查询订单是否已经存在
		/// </summary>
		/// <returns></returns>
		public virtual DataTable ExistsBill(IDataBase db, String billCode, String billType = "")
        {
            // Only bills with FCancellation=0 match, so a cancelled bill with the same number does
            // not block a new import. Callers treat a non-null table with rows as "already
            // exists".
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select FInterID,FTranType,FBillNo from ICStockBIll where FBillNo=@billcode and FTranType=@BillType and FCancellation=0");
        }
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // A number supplied by the caller is used as given; ImportWaveOrder supplies one with
            // a repeat suffix. Otherwise the number is derived from the platform orderID and shop.
            string orderId = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                orderId = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // The duplicate check runs before a key is allocated, so a duplicate consumes no
            // FInterID from GetICMaxNum.
            var existBill = ExistsBill(db, orderId, FTranType);
            if (existBill != null && existBill.Rows.Count != 0)
            {
                return -1;
            }
            // The allocated key becomes this header's FInterID. addOrderDetail and
            // addOrderDetailDlyFee link every entry to it through their FInterID parameter.
            int pKey = GetPKeyNoByProc(db);
            string insertSql = @"INSERT INTO [ICStockBill]
                                                       (
                                                        [FBrNo]
                                                       ,[FInterID]
                                                       ,[FTranType]
                                                       ,[FDate]
                                                       ,[FBillNo]
                                                       ,[FDeptID]
                                                       ,[FEmpID]
                                                       ,[FSupplyID]
                                                       ,[FFManagerID]
                                                       ,[FSManagerID]
                                                       ,[FBillerID]
                                                       ,[FSaleStyle]
                                                       ,[FROB]
                                                       ,[FStatus]
                                                       ,[FUpStockWhenSave]
                                                       ,[FMarketingStyle]
                                                       ,[FExplanation]
                                                       ,[FSettleDate]
                                                       ,[FsourceType]
                                                ) VALUES  (	 
                                                        @FBrNo
                                                       ,@FInterID
                                                       ,@FTranType
                                                       ,@FDate
                                                       ,@FBillNo
                                                       ,@FDeptID
                                                       ,@FEmpID
                                                       ,@FSupplyID
                                                       ,@FFManagerID
                                                       ,@FSManagerID
                                                       ,@FBillerID
                                                       ,@FSaleStyle
                                                       ,@FROB
                                                       ,@FStatus
                                                       ,@FUpStockWhenSave
                                                       ,@FMarketingStyle
                                                       ,@FExplanation
                                                       ,@FSettleDate
                                                       ,@FsourceType
                                                    );";
            db.AddInParam("FBrNo", "0");
            db.AddInParam("FInterID", pKey);
            db.AddInParam("FTranType", FTranType);
            // FDate and FSettleDate both get the order's creation date, formatted as yyyy-MM-dd.
            db.AddInParam("FDate", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("FBillNo", orderId);//单据号码
            db.AddInParam("FDeptID", erpcfg.DTypeId);
            // The single employee ID chosen in addErpOrder fills FEmpID, FFManagerID and
            // FSManagerID alike.
            db.AddInParam("FEmpID", erpcfg.ETypeId);
            // FSupplyID receives the BTypeId chosen in addErpOrder: the matched customer's Brec,
            // or the configured default.
            db.AddInParam("FSupplyID", erpcfg.BTypeId);
            db.AddInParam("FFManagerID", erpcfg.ETypeId);
            db.AddInParam("FSManagerID", erpcfg.ETypeId);
            db.AddInParam("FBillerID", 16394);
            db.AddInParam("FSaleStyle", FSaleStyle);
            db.AddInParam("FROB", 1);
            db.AddInParam("FStatus", FStatus);
            db.AddInParam("FUpStockWhenSave", 1);
            db.AddInParam("FMarketingStyle", FMarketingStyle);//营销方式
            // GetCommentStr builds the explanation text from the order and config, with 255 passed
            // as its limit.
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("FExplanation", comment);
            db.AddInParam("FSettleDate", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("FsourceType", 37521);
            db.AddInParam("FCod", "否"); //是否货到付款
            //收货信息
            db.AddInParam("FReceiveMan", index.addName);
            db.AddInParam("FConsigneeAdd", index.addAddr);
            db.AddInParam("FISUpLoad", 1059);
            db.AddInParam("FReceiverMobile", index.addMobile);
            // The insert's result is not checked here and pKey is returned either way. addErpOrder
            // only judges the header by the returned value.
            db.ExecSQL(insertSql);
            return pKey;
        }
        public virtual int GetPKeyNoByProc(IDataBase db)
        {
            // The GetICMaxNum procedure is run for table ICStockBill. Its FInterID in/out
            // parameter is declared as a string and read back as an int through
            // GetOutParamValue<int>.
            db.AddInParam("TableName", "ICStockBill");
            db.AddInOutParam("FInterID", DbType.String, 1000, "");
            db.AddReturnParam();
            db.ExecProc("GetICMaxNum");
            var ret = db.GetOutParamValue<int>("FInterID");
            // Clearing the parameters after reading the output keeps TableName and FInterID out of
            // the header insert that addOrderIndex builds next.
            db.ClearParam();
            return ret;
        }
        public virtual string detailSql
        {
            // This is an insert into SEOrderEntry with one parameter per column. addOrderDetail
            // and addOrderDetailDlyFee write ICStockBillEntry through GetOrderDetailSql, not
            // through this property.
            get
            {
                return @"INSERT INTO  [SEOrderEntry] 
                                      (FAdviceConsignDate,FAmount,FATPDeduct,FAuxBCommitQty,FAuxCommitQty,FAuxInvoiceQty,
                                       FAuxPrice,FAuxQty,FAuxStockQty,FBatchNo,FBCommitQty,FBomInterID,FBrNO,FCESS,
                                       FCommitQty,FCostObjectID,FDate,FDiscount,FDiscountAmount,FEntryID,FFinalAmount,
                                       FHaveMrp,FInForecast,FInterID,FInvoiceQty,FItemID,FLockFlag,FMapName,FMapNumber,
                                       FNote,FPrice,FQty,FSourceEntryID,FStockQty,FTax,FTaxAmount,FTaxRate,FTranLeadTime,
                                       FUniDiscount,FUnitID
                                       ) 
                               VALUES (@FAdviceConsignDate,@FAmount,@FATPDeduct,@FAuxBCommitQty,@FAuxCommitQty,@FAuxInvoiceQty,
                                       @FAuxPrice,@FAuxQty,@FAuxStockQty,@FBatchNo,@FBCommitQty,@FBomInterID,@FBrNO,@FCESS,
                                       @FCommitQty,@FCostObjectID,@FDate,@FDiscount,@FDiscountAmount,@FEntryID,@FFinalAmount,
                                       @FHaveMrp,@FInForecast,@FInterID,@FInvoiceQty,@FItemID,@FLockFlag,@FMapName,@FMapNumber,
                                       @FNote,@FPrice,@FQty,@FSourceEntryID,@FStockQty,@FTax,@FTaxAmount,@FTaxRate,@FTranLeadTime,
                                       @FUniDiscount,@FUnitID)";
            }
        }

        protected virtual string GetOrderDetailSql()
        {
            // The entry insert has 20 columns, and both addOrderDetail and addOrderDetailDlyFee
            // bind all 20 parameter names. Adding a column here means binding it in both methods,
            // and an override must keep the same parameter names.
            string orderSql = @"INSERT INTO  [ICStockBillEntry] (
                                                     [FBrNo]
                                                    ,[FInterID]
                                                    ,[FEntryID]
                                                    ,[FItemID]
                                                    ,[FQty]
                                                    ,[FPrice]
                                                    ,[FBatchNo]
                                                    ,[FAmount]
                                                    ,[FNote]
                                                    ,[FUnitID]
                                                    ,[FAuxPrice]
                                                    ,[FAuxQty]
                                                    ,[FPlanPrice]
                                                    ,[FAuxPlanPrice]
                                                    ,[FConsignPrice]
                                                    ,[FConsignAmount]
                                                    ,[FPlanAmount]
                                                    ,[FDCStockID]
                                                    ,[FPlanMode]
                                                    ,[FChkPassItem]
                                            ) VALUES ( 
                                                     @FBrNo
                                                    ,@FInterID
                                                    ,@FEntryID
                                                    ,@FItemID
                                                    ,@FQty
                                                    ,@FPrice
                                                    ,@FBatchNo
                                                    ,@FAmount
                                                    ,@FNote
                                                    ,@FUnitID
                                                    ,@FAuxPrice
                                                    ,@FAuxQty
                                                    ,@FPlanPrice
                                                    ,@FAuxPlanPrice
                                                    ,@FConsignPrice
                                                    ,@FConsignAmount
                                                    ,@FPlanAmount
                                                    ,@FDCStockID
                                                    ,@FPlanMode
                                                    ,@FChkPassItem
                                            )";
            return orderSql;
        }

        /// <summary>
        /// The method returns "" when every line was written, otherwise a message naming the first
        /// failing line. The warehouse relations and product mappings are loaded once before the
        /// loop, not per line.
        /// </summary>
        public virtual String addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            var raldalinDal = new RaldalinDal();
            string orderSql = GetOrderDetailSql();
            List<RaldalinStorageRelations> stkList = OrderImportUtil.GetKTypeList(db, cfg, details);
            // query.ptype maps EcShopSkuID to the ERP product key in column prec. query.ptypeUnits
            // maps prec to the product's FUnitID.
            PtypeQuery query = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            for (int i = 0, skuLen = details.Count; i < skuLen; i++)
            {
                var order = details[i];
                var erpcfgTable = query.ptype.FilterDataTable("EcShopSkuID='" + order.skuId + "'");
                var ptypeId = erpcfgTable == null || erpcfgTable.Rows.Count == 0 ? "" : erpcfgTable.Rows[0]["prec"].ToString();
                // A mapped key of "-1" or "-2" is treated the same as no mapping. Returning here
                // stops at the first unmapped SKU and leaves the rollback to addErpOrder.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                {
                    return "商品：【" + order.skuName + "】未设置商品对应关系";
                }
                // The unit comes from the first ptypeUnits row for this product. When
                // FilterDataTable returns null, row is null and FUnitID is bound as null.
                var row = query.ptypeUnits.FilterDataTable("prec='" + ptypeId + "'")?.Rows?[0];
                db.AddInParam("FBrNo", "0");
                db.AddInParam("FInterID", indexId);
                // Entries are numbered 1..n in list order. For example, three lines get FEntryID
                // 1, 2 and 3, and a delivery fee would then take 4.
                db.AddInParam("FEntryID", i + 1);
                db.AddInParam("FItemID", ptypeId);
                // The sale price and line total go into FConsignPrice and FConsignAmount. FPrice,
                // FAmount and the plan prices are written as 0, and the quantity fills both FQty
                // and FAuxQty.
                db.AddInParam("FConsignPrice", order.price);
                db.AddInParam("FConsignAmount", order.total);
                db.AddInParam("FQty", order.qty);
                db.AddInParam("FPrice", 0);
                db.AddInParam("FAmount", 0);
                db.AddInParam("FBatchNo", "");
                db.AddInParam("FNote", "");
                db.AddInParam("FUnitID", row?["FUnitID"]);
                db.AddInParam("FAuxPrice", 0);
                db.AddInParam("FAuxQty", order.qty);
                db.AddInParam("FPlanPrice", 0);
                db.AddInParam("FPlanAmount", 0);
                db.AddInParam("FAuxPlanPrice", 0);
                // Each line's warehouse is resolved from its own StorageId, using the relations
                // loaded above and the ERP config.
                string ktype = OrderImportUtil.GetKType(cfg, erpcfg, stkList, details[i].StorageId);
                db.AddInParam("FDCStockID", ktype);
                db.AddInParam("FPlanMode", FPlanMode);
                db.AddInParam("FChkPassItem", FChkPassItemY);
                var ret = db.ExecSQL(orderSql);
                if (!ret)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
                // Only the line just written is subtracted, from the warehouse of that line.
                UpdateEntryStockQty(db, indexId, i + 1, false);
            }
            return "";
        }

        public virtual String addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            decimal dlyFee = index.dlyFee.ToDecimalIfNull();
            // No fee line is written when there is no extended config, no fee product key
            // (dlyFeePrec) is set, or the fee is zero or negative. Each of these cases counts as
            // success.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            String prec = cfg.extCfg.dlyFeePrec;
            // The fee product's unit is read from t_ICItem by its FItemID, not from the product
            // mapping tables used for order lines.
            String unitID = GetCurrentPtypeUnitID(db, prec);
            String orderSql = GetOrderDetailSql();
            db.AddInParam("FBrNo", "0");
            db.AddInParam("FInterID", indexId);
            // The fee line is numbered one past the product lines. For example, with 2 order items
            // and a fee of 8.00, entry 3 gets quantity 1 and a consign price and amount of 8.00.
            db.AddInParam("FEntryID", index.orderItems.Count + 1);
            db.AddInParam("FItemID", prec);
            db.AddInParam("FConsignPrice", dlyFee);
            db.AddInParam("FConsignAmount", dlyFee);
            db.AddInParam("FQty", 1);
            db.AddInParam("FPrice", 0);
            db.AddInParam("FAmount", 0);
            db.AddInParam("FBatchNo", "");
            db.AddInParam("FNote", "");
            db.AddInParam("FUnitID", unitID);
            // Unlike product lines, where FAuxPrice is 0, the fee line also carries the fee in
            // FAuxPrice.
            db.AddInParam("FAuxPrice", dlyFee);
            db.AddInParam("FAuxQty", 1);
            db.AddInParam("FPlanPrice", 0);
            db.AddInParam("FPlanAmount", 0);
            db.AddInParam("FAuxPlanPrice", 0);
            // The fee line has no order warehouse of its own, so it uses the configured default
            // KTypeId.
            db.AddInParam("FDCStockID", erpcfg.KTypeId);
            db.AddInParam("FPlanMode", FPlanMode);
            db.AddInParam("FChkPassItem", FChkPassItemY);
            var ret = db.ExecSQL(orderSql);
            if (!ret)
            {
                return "导入订单明细运费失败";
            }
            // Stock is reduced for the fee item too, but only where an ICInventory row exists for
            // that item in the default warehouse.
            UpdateEntryStockQty(db, indexId, index.orderItems.Count + 1, false);
            return "";
        }
        /// <summary>
        /// 删除ERP的单据
        /// </summary>
        /// <returns>操作结果</returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // The query finds the order's live draft bill of type FTranType. It returns no row
            // when the bill is missing, already confirmed, or the order is flagged as cancelled,
            // and each of those cases ends with true.
            var sql = $@"select distinct a.orderID,a.erpOrderNo,a.issync,abs(b.FStatus-1) as draft,b.FInterId,c.FDCStockID
                            from raldalin_sys_data..RaldalinNewOrder a
                            inner join ICStockBill b on a.erpOrderNo = b.FBillNo
                            inner join ICStockBillEntry c on b.FInterID=c.FInterID
                            where a.shopId={cfg.shopID} and b.FTranType={FTranType} and a.isCancel=0 and b.FStatus=0 and a.orderID=@a_orderID";
            db.AddInParam("a_orderID", order.orderID);
            // Inventory is restored to each line's own warehouse; the first row only supplies the
            // bill key and draft state.
            DataRow row = db.GetDataRow(sql);
            if (row == null)
            {
                return true;
            }
            // The WHERE clause only admits FStatus=0, so abs(FStatus-1) makes draft 1 for any row
            // found.
            int draft = row["draft"].ToInt32IfNull(0);
            if (draft == 1)
            {
                int FInterId = row["FInterId"].ToInt32IfNull();
                int FDCStockID = row["FDCStockID"].ToInt32IfNull();
                // Stock is restored before the delete because UpdateEntryStockQty reads the line
                // quantities from ICStockBillEntry. If the lines were deleted first, its join
                // would find nothing to add back.
                UpdateEntryStockQty(db, FInterId, 0, true);
                // Entries and header are deleted in one batch. FInterId is an int here, so
                // interpolating it puts only digits into the SQL.
                sql = $@"delete from ICStockBillEntry where FInterId={FInterId};
                        delete from ICStockBill where FInterId={FInterId};";
                db.ExecSQL(sql);
            }
            return true;
        }
        /// <summary>
        /// 根据商品获取当前单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual String GetCurrentPtypeUnitID(IDataBase db, String ptypeid)
        {
            // The result is the product's base unit from t_ICItem, returned as a string.
            db.AddInParam("ptypeid", ptypeid);
            String sql = @"select 
                                p.FUnitID
                            from t_ICItem p
                            where p.FItemID=@ptypeid";
            return db.GetString(sql);
        }
        /// <summary>
        /// 修改库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="stockID"></param>
        /// <param name="isAdd"></param>
        public virtual void UpdateStockQty(IDataBase db, int indexId, int stockID, bool isAdd)
        {
            // Stock is adjusted in the single warehouse stockID for every item on the bill,
            // matching ICInventory rows to the bill's entries by FItemID. With isAdd false, an
            // entry of qty 3 for item 7 lowers item 7's row in that warehouse by 3.
            String sql = $@"update ICInventory
                        set FQty=a.FQty{(isAdd ? "+" : "-")}b.FQty
                        from ICInventory a
                        inner join ICStockBillEntry b on a.FItemID=b.FItemID
                        where a.FStockID={stockID} and b.FInterID={indexId}";
            db.ExecSQL(sql);
        }
        private void UpdateEntryStockQty(IDataBase db, int indexId, int entryId, bool isAdd)
        {
            // entryId 0 means every line of the bill; each line uses its own FDCStockID.
            String entryWhere = entryId > 0 ? $" and FEntryID={entryId}" : "";
            // Entry quantities are summed per item and warehouse before the join. For example, two
            // lines of item 5 with quantities 2 and 3 in warehouse 1 give one row of 5, so that
            // stock row changes by 5 in one step. Items with no ICInventory row in that warehouse
            // are left unchanged because the join is an inner join.
            String sql = $@"update ICInventory
                        set FQty=a.FQty{(isAdd ? "+" : "-")}b.FQty
                        from ICInventory a
                        inner join (select FItemID,FDCStockID,sum(FQty) as FQty from ICStockBillEntry
                                    where FInterID={indexId}{entryWhere} group by FItemID,FDCStockID) b
                        on a.FItemID=b.FItemID and a.FStockID=b.FDCStockID";
            db.ExecSQL(sql);
        }
        /// <summary>
        /// 获取取消订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            // A missing query and a shopId of zero or less are both reported as
            // ArgumentNullException.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException(nameof(query));
            }
            // The left join keeps cancelled orders that have no ERP bill, and their Erpdraft is
            // null. Erpdraft is abs(FStatus-1): 1 for a draft bill (FStatus 0) and 0 for a
            // confirmed one (FStatus 1).
            db.AddSelect(@"raldalin_sys_data..RaldalinNewOrder a 
                            left join ICStockBill b on a.erpOrderNo = b.FBillNo", "");
            db.ColumnNames = $"a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,abs(b.FStatus-1) as Erpdraft ";
            db.AddInWhere($"a.isCancel", "1");
            db.AddInWhere($"a.shopId", query.shopId.ToString());
            // The keyword only adds a condition on a.orderID when it has a non-blank value.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere($"a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = $"a.updateTime desc";
            // pageIndex picks the page, and the total rows and pages come back through the out
            // parameters into the PageResult.
            var list = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = list,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }
        /// <summary>
        /// 获取取消订单详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId"></param>
        /// <param name="erpOrder"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first statement selects lines of the confirmed (FStatus=1, type 21) bill
            // erpOrder. Its product must map to a platform SKU for this shop, and that SKU must
            // appear among the order items whose erpQty is below qty.
            string erpOrderItemSql = @"select 
                            a.FItemID as PtypeId,
                            a.FQty as Qty,
                            0 AS IsGift,
                            b.FItemID as Pid,
                            q.EcShopSkuID,
                            q.OwnerID,
                            0 as itemID
                        from ICStockBillEntry a
                        left join t_ICItem b on a.FItemID=b.FItemID
                        left join raldalin_sys_data..RaldalinProductRelations q on b.FItemID=q.ErpProductID  and q.shopID=@shopID
                        where  b.FItemID=q.ErpProductID  and 
                        a.FInterId in(
                        select FInterId from ICStockBIll where FBillNo=@erpBillcode and FStatus=1 and FTranType=21
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
            string esOrderItemSql = @" select * from  raldalin_sys_data..RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            // Both statements run in one batch and share the three parameters. Tables[0] holds the
            // ERP lines and Tables[1] the platform items, in the order the statements are written.
            erpOrderItemSql += esOrderItemSql;
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var ds = db.GetDataSet(erpOrderItemSql);
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam { ErpDt = ds.Tables[0], ecdt = ds.Tables[1] });
        }
        /// <summary>
        /// 获取存在的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            var paramNames = new List<string>();
            if (orderIds != null)
            {
                for (int i = 0; i < orderIds.Count; i++)
                {
                    // Each ID gets its own parameter, so two IDs give the list
                    // "@orderId0,@orderId1" inside IN (...).
                    db.AddInParam("orderId" + i, orderIds[i]);
                    paramNames.Add("@orderId" + i);
                }
            }
            var IN = string.Join(",", paramNames);
            // The inner join means that only orders whose erpOrderNo matches an ICStockBIll bill
            // are returned.
            var sql = $@"select a.orderID,a.erpOrderNo 
                            from raldalin_sys_data..RaldalinNewOrder a 
                            INNER JOIN ICStockBIll b on a.erpOrderNo=b.FBillNo
                            where a.orderID in ({IN}) and a.shopID={shopId};";
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// 获取需要取消的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // The left join combined with b.FStatus=0 in the WHERE clause drops orders without a
            // bill. As a result, every row returned is a draft with draft = 1.
            string sql = "select a.orderID,a.erpOrderNo,issync,abs(b.FStatus-1) as draft,b.FInterId" +
                            " from raldalin_sys_data..RaldalinNewOrder a" +
                            " left join ICStockBill b on a.erpOrderNo = b.FBillNo" +
                            " where  a.isCancel = 0 and b.FStatus=0  and a.shopId = '" + cfg.shopID.ToString() + "'";
            db.AddInWhere("b.FTranType", FTranType);
            return db.GetDataTable(sql);
        }
        /// <summary>
        /// 获取未同步的订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // DISTINCT is applied per warehouse: an order with lines in two warehouses yields two
            // rows, each carrying its own storageID. Lines with FDCStockID 0 are skipped.
            string sql = $@"select distinct id,orderID,erpOrderNo,issync,c.FDCStockID as storageID
                        from raldalin_sys_data..RaldalinNewOrder a 
                        inner join ICStockBIll b on a.erpOrderNo=b.FBillNo
                        inner join ICStockBillEntry c on b.FInterID=c.FInterID
                        where a.shopId={shopId} and a.issync=0 and a.isCancel=0 and b.FStatus=1 and c.FDCStockID<>0
                        order by id desc";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        /// <summary>
        /// 根据日志导入
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase DB = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var logDal = new RALDALINOrderLogDal();
            // The log row is read by its ID and shop, and a missing row is reported as a message
            // rather than an error.
            var log = logDal.GetModel(DB, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            //获取平台订单
            var sapi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<String, String> actionParams = new Dictionary<String, String>();
            actionParams["orderID"] = log.OrderId;
            actionParams["timeType"] = "2";
            var res = sapi.OrderGetAll(actionParams);
            if (res == null || res.code != 0 || res.result.orders.Count == 0)
            {
                // A response that failed yet still carries an order raises a false event for it. A
                // response without orders raises no event.
                if (res != null && res.result != null && res.result.orders != null && res.result.orders.Count > 0)
                {
                    callEvent(cfg, res.result.orders[0], false);
                }
                return "商城订单已不存在";
            }
            //导入
            var importResult = addErpOrder(cfg, 0, res.result.orders[0]);
            // "" (a bill already exists) counts as done, the same as "1".
            if (importResult != "1" && importResult != "")
            {
                callEvent(cfg, res.result.orders[0], false);
                return "导入失败";
            }
            logDal.UpdateState(DB, logId, 1, log.OrderId, cfg.shopID.ToString());
            callEvent(cfg, res.result.orders[0], true);
            // Here "0" means the log was resolved, whereas addErpOrder uses "0" for failure.
            return "0";
        }

        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            var result = new ImportOrderResult();
            IDataBase DB = DataBaseHelper.GetDB(Convert.ToString(cfg.shopID));
            // The number of existing relations for this order becomes a suffix on its ERP number.
            // With one earlier import of order "A", the bill number is derived from "A_1".
            var count = new RaldalinOrderDal().Count(DB, cfg.shopID, order.orderID);
            string ErpOrderNo = OrderImportUtil.getErpNumber((order.orderID + "_" + count), cfg.shopID);
            // The derived number is passed as ErpOrderNo, so addOrderIndex checks and writes it as
            // given. This path uses no MutexHelper and raises no callEvent.
            var ret = addErpOrder(cfg, 0, order, ErpOrderNo);
            switch (ret)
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
            return result;
        }

        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {

            // The state that marks an original order as importable is read for the shop and bound
            // as @importedTradeStatus.
            var importedTradeStatus = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("importedTradeStatus", importedTradeStatus);
            // The first set lists importable originals with no linked ICStockBill bill. The second
            // lists TRADE_CLOSED originals whose linked bill is still FStatus 0 and neither
            // cancelled nor synced. The {0} placeholder is interpolated as the literal 0.
            var sql = $@"
             select userCode,orderID,OriginalInfo from raldalin_sys_data..RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState=@importedTradeStatus
             and NOT exists(
             select a.orderID
             from raldalin_sys_data..RaldalinNewOrder a 
             left join ICStockBill b on a.erpOrderNo=b.FBillno and  a.shopId={shopId} 
             where a.shopId={shopId}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.FBillno
             )
             union all
             select userCode,orderID,OriginalInfo from raldalin_sys_data..RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from raldalin_sys_data..RaldalinNewOrder a 
             left join ICStockBill b on a.erpOrderNo=b.FBillno and a.shopId={shopId}
             where a.shopId={shopId} and b.FStatus={0}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.FBillno
             and a.isCancel=0 and a.issync=0
             )";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Unlike GetRepairList, this version checks the link against SEOrder and applies no
            // status filter to the closed-order set.
            var importedTradeStatus = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("importedTradeStatus", importedTradeStatus);
            var sql = $@"
             select userCode,orderID,OriginalInfo from raldalin_sys_data..RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState=@importedTradeStatus
             and NOT exists(
             select a.orderID
             from  raldalin_sys_data..RaldalinNewOrder a 
             left join SEOrder b on (a.erpOrderNo=b.FBillNo) and a.shopId={shopId}
             where a.shopId={shopId} and a.erpOrderNo=b.FBillNo and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from raldalin_sys_data..RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={shopId}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  raldalin_sys_data..RaldalinNewOrder a 
             left join SEOrder b on (a.erpOrderNo=b.FBillNo) and a.shopId={shopId}
             where a.shopId={shopId} and a.erpOrderNo=b.FBillNo and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )";
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }


        /// <summary>
        /// Bills linked to RaldalinNewOrder are left out; the rest are counted by month with a "yyyy-MM"
        /// key, so 2 bills in March give one entry of 2.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // CONVERT style 23 yields yyyy-mm-dd, and varchar(7) keeps only yyyy-MM. Both bounds
            // are inclusive day strings. Because each month appears in only one group,
            // ToDictionary gets unique keys.
            var sql = "select CONVERT(varchar(7),FDate, 23) as [date],count(1) as [count] " +
                            "from SEOrder a" +
                            $" where FDate >= '{start.ToString("yyyy-MM-dd")}' and FDate <= '{end.ToString("yyyy-MM-dd")}'" +
                            " and not exists (select 1 from raldalin_sys_data..RaldalinNewOrder where a.FBillNo=erpOrderNo)" +
                            " group by CONVERT(varchar(7),FDate, 23);";
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }
    }
}
