/*
 * Imports marketplace orders into the ERP's temporary sales tables and reads back the sync state
 * of those orders. ImportOrder and ImportOrderByLog pass each order to AddErpOrder. AddErpOrder
 * opens a transaction and runs, in order, AddOrderIndex (a header row in SalprofsTEMP),
 * AddOrderDetail (one SalprofmTEMP row per item), AddOrderDetailDlyFee and a relation insert; it
 * rolls back and logs at the first failure. AddErpOrder returns "1" when the order is imported, ""
 * when its bill already exists and "0" on failure, and the callers count results and raise events
 * from these codes. The query methods join RaldalinNewOrder to SalprofsTEMP on erpOrderNo = XSD_ID
 * and filter on the header's flags column.
 */
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using APIResult = RALDALIN.Client.Model.APIResult;
using MethodResult = RALDALIN.Client.Model.MethodResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HYSW.Base
{
    /// <summary>
    /// The import steps are virtual, so a subclass can replace a single step without
    /// re-implementing AddErpOrder.
    /// </summary>
    public class Order : Interface.IOrder
    {
        /// <summary>
        /// Returns an empty page with zero counts and echoes only the requested pageSize, so this
        /// version reports no cancelled orders.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, Model.QueryParam.QueryPageParam query)
        {
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = new List<RaldalinNewOrder>(),
                pageCount = 0,
                pageSize = query.pageSize,
                rowCount = 0
            };
        }

        /// <summary>
        /// Reads the quantity and item id of each stored line of one marketplace order for this
        /// shop. Parameters are added to db by name before GetDataTable runs the query that reads
        /// them.
        /// </summary>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            var sql = @"
                        select  c.qty,c.itemID
                        from raldalin_sys_data..RaldalinNewOrderItems c 
                        where orderID=@orderId  and shopId=@shopID
                        ";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            return db.GetDataTable(sql);
        }
        /// <summary>
        /// Delegates to the single-order query, so both methods return the same rows.
        /// </summary>
        public override DataTable GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            return GetEshopOrderDetailItem(db, cfg, orderId, erpOrder);
        }

        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current local time goes into the SQL text as a string, so only rows whose
            // NextSyncTime has already passed are picked.
            var nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // Takes at most 100 of this shop's orders, newest id first, that are unsynced,
            // uncancelled, have failed fewer than 6 times (0 to 5) and have a header with flags=1.
            // Because the filter tests b.flags, orders with no matching header drop out even
            // though the join is a left join.
            var sql = string.Format(@" select top 100 orderID,erpOrderNo,issync,
                            0 as storageID
                            from  {0}RaldalinNewOrder a 
                            left join salprofsTEMP b on a.erpOrderNo=b.XSD_ID 
                            where a.issync=0  and a.isCancel=0  and b.flags=1  and a.shopId={1}
                            and a.faileCount<6 and a.NextSyncTime<='{2}' 
                            order by a.id desc", "raldalin_sys_data..", shopId, nowTime);

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// Imports each order under a mutex keyed by its orderID, counts the outcomes and raises an
        /// event for every order.
        /// </summary>
        public override MethodResult.ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<APIResult.OrderIndexResult> orders)
        {
            var result = new MethodResult.ImportOrderResult()
            {
                successCount = 0,
                failCount = 0
            };

            // A null or empty list returns all counts at zero.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }

            for (int i = 0, len = orders.Count; i < len; i++)
            {
                var state = "";
                var mutexAction = new Utils.MutexHelperAction(AddErpOrder);
                // Each order gets its own clone of the config, which is passed both to the import
                // and to the event.
                var param = cfg.Clone();
                state = Utils.MutexHelper.GetMutexExec(orders[i].orderID, mutexAction, (RaldalinConfig)param, JobbatchId, orders[i]);
                // Example: states "1", "" and "0" for three orders give successCount 1, existCount
                // 1 and failCount 1.
                switch (state)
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

                // An order that already exists in the ERP counts as a success for the event.
                var isSuccess = state == "1" || state == "";

                callEvent((RaldalinConfig)param, orders[i], isSuccess);
            }

            return result;
        }

        /// <summary>
        /// Re-imports the order named in a log entry after fetching it again from the marketplace
        /// API. Returns "0" on success and a message string otherwise.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var logDal = new RALDALIN.RALDALINOrderLogDal();
            var model = logDal.GetModel(db, logId, cfg.shopID);
            if (model == null)
            {
                return "日志不存在";
            }
            var sdk = new SDK.RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var param = new Dictionary<string, string>()
            {
                ["orderID"] = model.OrderId,
                ["timeType"] = "2"
            };

            var res = sdk.OrderGetAll(param);
            // A null response, a non-zero code or an empty order list ends here. The failure event
            // fires only when an order came back that it can be attached to.
            if (res == null || res.code != 0 || res.result.orders.Count == 0)
            {
                if (res != null && res.result != null && res.result.orders != null && res.result.orders.Count > 0)
                {
                    callEvent(cfg, res.result.orders[0], false);
                }
                return "商城订单已不存在";
            }


            // Passes 0 as the job batch id.
            var state = AddErpOrder(cfg, 0, res.result.orders[0]);

            // As in ImportOrder, "" (already imported) counts as success, so the log entry is set
            // to state 1 in that case too.
            if (state != "1" && state != "")
            {
                callEvent(cfg, res.result.orders[0], false);
                return "同步失败";
            }
            logDal.UpdateState(db, logId, 1, model.OrderId, cfg.shopID.ToString());

            callEvent(cfg, res.result.orders[0], true);

            return "0";
        }

        /// <summary>
        /// Returns an empty dictionary whatever range is passed.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            var data = new Dictionary<string, int>();

            return data;
        }

        /// <summary>
        /// Overload that passes an empty ERP order number.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, APIResult.OrderIndexResult order)
        {
            return AddErpOrder(cfg, jobbatchId, order, "");
        }

        /// <summary>
        /// Runs one order's import as a single transaction. It returns "1" on success, "" when the
        /// bill already exists and "0" on any failure or exception. Each failure writes a log
        /// entry, except the already-exists case.
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, APIResult.OrderIndexResult order, string ErpOrderNo)
        {
            if (ErpOrderNo == null)
            {
                throw new ArgumentNullException("ErpOrderNo");
            }

            var logDal = new RALDALIN.RALDALINOrderLogDal();
            IDataBase db;
            db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());

            var result = "0";
            try
            {
                var erpConfig = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpConfig == null)
                {
                    // A missing ERP config is logged and returns "0" before any transaction
                    // starts.
                    logDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");

                    return "0";
                }

                SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);

                // Rewrites createTime in place to its date at midnight; a missing value becomes
                // default(DateTime). The later steps parse this same string, so the header and the
                // detail rows get the same date.
                order.createTime = order.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd 00:00:00.000");

                // Every failure branch rolls back before it logs, so failure logs are written
                // outside the transaction. The success log is given db and is written before the
                // commit.
                db.BeginTransaction();

                var indexId = AddOrderIndex(db, cfg, erpConfig, order, ErpOrderNo);
                // "-1" means the bill code is already present: the method rolls back and returns
                // "" without a log entry.
                if (indexId == "-1")
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (indexId == "0")
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }

                // A non-empty result is an error message, which is logged as it is.
                result = AddOrderDetail(db, cfg, erpConfig, indexId, order.orderItems, order.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, result, 2, "0");
                    return "0";
                }

                result = AddOrderDetailDlyFee(db, cfg, erpConfig, indexId, order, order.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, result, 2, "0");
                    return "0";
                }

                result = "";
                ErpOrderNo = "";
                var flag = new RALDALIN.RaldalinOrderDal().addRelation(db, cfg.shopID, order, ErpOrderNo);
                if (!flag)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }

                logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                // The commit comes only after the header, the details, the fee step, the relation
                // and the success log have all succeeded.
                db.CommitTransaction();

                return "1";
            }
            catch (Exception e)
            {
                // Any exception rolls back, is logged with level 3 and falls through to return
                // "0".
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + e.Message, 3, "0");
            }
            finally
            {
                // Runs on every exit from the try, including the early return that happens before
                // BeginTransaction.
                db.DestroyTransaction();
            }

            return "0";
        }

        public virtual string AddOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, APIResult.OrderIndexResult index, string ErpOrderNo = "")
        {
            // The bill code comes from the marketplace order id and the shop, so a second import
            // of the same order produces the same code.
            var billCode = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);

            DataTable exists = ExistsBill(db, billCode);

            // Returns "-1" without inserting when a header with this bill code already exists.
            if (exists != null && exists.Rows.Count > 0)
            {
                return "-1";
            }

            var sql = @"insert into SalprofsTEMP(XSD_ID,KPRQ,ks_Id,HKHJ,SKHJ,ZKJE,bz,flags,KPY) 
				                              values(@XSD_ID,@KPRQ,@ks_Id,@HKHJ,@SKHJ,@ZKJE,@bz,@flags,@KPY);";
            db.AddInParam("XSD_ID", billCode);
            db.AddInParam("KPRQ", index.createTime.ToDateTimeIfNull(new DateTime()));
            db.AddInParam("ks_Id", erpcfg.BTypeId);
            // Example: finalFee 90 and pmtFee 10 give HKHJ 100; with couponFaceValue 5, ZKJE is 10
            // + 5 = 15. SKHJ is written as 0 and flags starts at 0.
            var HKHJ = index.finalFee.ToDecimalIfNull(0) + index.pmtFee.ToDecimalIfNull(0);
            db.AddInParam("HKHJ", HKHJ);
            db.AddInParam("SKHJ", 0);
            var ZKJE = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0);

            db.AddInParam("ZKJE", ZKJE);
            string disStr = OrderImportUtil.GetCommentStr(index, cfg, 60);
            db.AddInParam("BZ", disStr);
            db.AddInParam("flags", 0);
            db.AddInParam("KPY", index.salesmanName);
            // A failed insert returns "0". Otherwise the bill code is returned and becomes the
            // XSD_ID of the detail rows.
            if (!db.ExecSQL(sql))
            {
                return "0";
            }
            return billCode;
        }

        public virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string indexId, List<APIResult.OrderDetailResult> details, DateTime BillDate)
        {
            var sql = @"
                            insert into SalprofmTEMP(XSD_ID,SP_ID,JLDW,SL,DJ,ZKL,JE,ML,CBJ,Blz1,Blz2,hsl,zbh,xysl,GL_ID)
                                 values(@XSD_ID,@SP_ID,@JLDW,@SL,@DJ,@ZKL,@JE,@ML,@CBJ,@Blz1,@Blz2,@hsl,@zbh,@xysl,@GL_ID);";

            // Product mappings for all lines are loaded in one call and then filtered per line.
            var ptypeInfos = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            for (int i = 0, len = details.Count; i < len; i++)
            {
                // Quotes in skuId are doubled so the DataTable filter expression stays a valid
                // literal.
                DataTable selectRows = ptypeInfos.ptype.FilterDataTable("EcShopSkuID='" + EscapeFilterLiteral(details[i].skuId) + "'");
                string ProductId = selectRows == null || selectRows.Rows.Count == 0 ? "" : selectRows.Rows[0]["ptypeid"].ToString();
                // A missing row, an empty ptypeid, or the values "-1" or "-2" stop the loop and
                // return a message naming the SKU. Rows already inserted are left for the caller
                // to roll back.
                if (string.IsNullOrEmpty(ProductId) || ProductId == "-1" || ProductId == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                db.AddInParam("XSD_ID", indexId);
                db.AddInParam("SP_ID", ProductId);
                db.AddInParam("JLDW", "");
                db.AddInParam("SL", details[i].qty);
                db.AddInParam("DJ", details[i].price);
                db.AddInParam("ZKL", null);
                db.AddInParam("ML", null);
                db.AddInParam("JE", details[i].total);
                db.AddInParam("CBJ", null);
                db.AddInParam("Blz1", null);
                db.AddInParam("Blz2", null);
                db.AddInParam("hsl", null);
                // zbh numbers the lines from 1 in list order; three items get 1, 2 and 3.
                db.AddInParam("zbh", i + 1);
                db.AddInParam("xysl", null);
                db.AddInParam("GL_ID", null);
                if (!db.ExecSQL(sql))
                {
                    return "商品：【" + details[i].skuName + "】添加明细失败";
                }
            }

            // An empty string means every line was inserted; an empty details list also returns
            // it.
            return "";
        }

        /// <summary>
        /// Example: O'Brien becomes O''Brien.
        /// </summary>
        private static string EscapeFilterLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Returns "", so AddErpOrder continues; no fee row is written here.
        /// </summary>
        public virtual string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, string indexId, APIResult.OrderIndexResult index, DateTime BillDate)
        {
            return "";
        }

        /// <summary>
        /// The bill code is trimmed before the lookup. AddOrderIndex treats any returned row as an
        /// existing bill.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode)
        {
            db.AddInParam("XSD_ID", billCode.Trim());
            return db.GetDataTable("select XSD_ID from SalprofsTEMP where XSD_ID=@XSD_ID");
        }

        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // The pay state comes from the shop's settings and is passed as a parameter, while the
            // shop ids are formatted into the SQL text.
            var payState = OrderImportUtil.GetImportOrderState(db, shopId);

            db.AddInParam("payState", payState);
            // The first half returns original orders in the import pay state that have no matching
            // header. The second half returns closed orders that still have a flags=0 header
            // linked to an uncancelled, unsynced order.
            var sql = string.Format(@"
             select userCode,orderID,OriginalInfo from {0}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={1}  and raldalin.OrderState=@payState
             and NOT exists(
             select a.orderID
             from  {2}RaldalinNewOrder a 
             left join salprofsTEMP b on a.erpOrderNo=b.XSD_ID and  a.shopId={3} 
             where a.shopId={4}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.XSD_ID
             )
             union all
             select userCode,orderID,OriginalInfo from {5}RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={6}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  {7}RaldalinNewOrder a 
             left join salprofsTEMP b on a.erpOrderNo=b.XSD_ID and a.shopId={8}
             where a.shopId={9} and b.flags=0  and a.orderID=raldalin.orderID and  a.erpOrderNo=b.XSD_ID
             and a.isCancel=0 and a.issync=0
             )", "raldalin_sys_data..", shopId, "raldalin_sys_data..", shopId, shopId, "raldalin_sys_data..", shopId, "raldalin_sys_data..",
        shopId, shopId);

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, APIResult.OrderIndexResult order)
        {
            // This joins on XSD_ID, like the other queries. If no uncancelled
            // order has a flags=0 header, nothing is deleted and true is still returned.
            var sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.flags
                            from {0}RaldalinNewOrder a
                            left join salprofsTEMP b on a.erpOrderNo = b.XSD_ID
                            where a.isCancel = 0 and b.flags=0  and a.shopId = {1} and a.orderID=@a_orderID", "raldalin_sys_data..", cfg.shopID);
            db.AddInParam("a_orderID", order.orderID);
            DataRow row = db.GetDataRow(sql);
            if (row == null)
            {
                return true;
            }

            // Deletes the header and its detail rows for the found erpOrderNo in one batch. The
            // method returns true whatever ExecSQL reports.
            sql = @"
                        delete from salprofsTEMP where XSD_ID=@XSD_ID;
                        delete from  SALPROFMtemp where XSD_ID=@XSD_ID;";
            var id = row["erpOrderNo"].ToString();
            db.AddInParam("XSD_ID", id);

            db.ExecSQL(sql);
            return true;
        }

        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // ToJoinSqlString turns the id list into the text of the IN list.
            var ids = orderIds.ToJoinSqlString();
            // Returns only orders that have a header row: the where clause repeats the join
            // condition, so unmatched left-join rows are removed.
            var sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from {0}RaldalinNewOrder a 
                            LEFT JOIN salprofsTEMP b on a.erpOrderNo=b.XSD_ID
                            where (a.erpOrderNo=b.XSD_ID)  
                            and a.orderID in ({1}) and a.shopID='{2}';", "raldalin_sys_data..", ids, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }
    }
}
