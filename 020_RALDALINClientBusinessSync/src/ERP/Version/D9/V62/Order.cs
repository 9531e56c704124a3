/*
 * Imports mall orders and returns into an ERP database as draft sales and sales-return bills. It
 * also provides the queries that later send shipping, return status, cancellations and repairs
 * back to the mall. A sales order goes from ImportOrder, ImportWaveOrder or ImportOrderByLog to
 * addErpOrder. addErpOrder resolves customer, staff, warehouse and location, then in one
 * transaction calls AddOrderIndex, AddOrderDetail, QtyCalc and the relation write, committing only
 * when each step succeeds. Returns follow the same shape through ImportReturnedOrder,
 * AddErpReturnedOrder, AddReturnedOrderIndex and AddReturnedOrderDetail. New bills get IsDraft=1;
 * the shipping and return-status queries only see bills at IsDraft=0, while the cancel deletes
 * only touch bills still at 1.
 */
using System;
using System.Data;
using System.Linq;
using RALDALIN.Client.Model;
using System.Text;
using System.Collections.Generic;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// 将商城订单导入ERP
    /// 订单信息获取和生成
    /// </summary>
    public class Order : IOrder
    {
        /// <summary>
        ///     返回账套期初年份值（收款单等单据的 period）
        /// </summary>
        public virtual string GetPeriod(IDataBase db)
        {
            // Any failure while reading the setting is logged as an error and turned into "0", the
            // same value returned when the row is missing, so callers cannot tell the two cases
            // apart.
            try
            {
                // Reads the SubValue stored under SubName 'period' in sysdata; top 1 with no
                // ordering keeps a single row if the name occurs more than once.
                DataTable dt = db.GetDataTable("select top 1 SubValue from sysdata where SubName='period'");
                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }
                // The value is returned as the stored text, with no conversion to a number.
                return dt.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }

        #region 常量

        /// <summary>
        /// ExistsBill switches on BILLTYPE and RETURNEDBILLTYPE to choose the bill table to search;
        /// AddOrderIndex passes the first and AddReturnedOrderIndex the second.
        /// </summary>
        public const string BILLTYPE = "11";//销售出库单BillType
        public const string RETURNEDBILLTYPE = "45";//销售退货单BillType

        public const string GiveBillType = "139";//赠品出库单

        #endregion

        #region 订单增量拉取存储到数据库
        /// <summary>
        /// 商城订单当前仓库货位
        /// <remarks>仓库货位不存在时默认取第一条位置</remarks>
        /// <returns>货位对象</returns>
        /// </summary>
        public virtual string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            // The warehouse ID is bound as @WhsID before the query runs, and only positions with
            // Stt=1 and WhsPtType=1 in that warehouse are considered.
            db.AddInParam("WhsID", ktypeid);
            string query = "select WhsPtID from BD_Whs_Position where WhsID=@WhsID and Stt=1 and WhsPtType=1";
            var cargoid = db.GetString(query);
            // A null from GetString becomes "1", so addErpOrder stores some CargoID in erpcfg in
            // every case; GetCurrentKTypePtId runs the same query but falls back to 0 instead.
            return cargoid ?? "1";
        }
        /// <summary>
        /// 获取商品单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid">商品ID</param>
        /// <param name="unit">单位</param>
        /// <param name="unitRate">单位换算率</param>
        /// <param name="isMatchUnit">是否匹配订单中的单位</param>
        /// <returns>单位对象</returns>
        public virtual DataRow GetCurrentPtypeMUnitID(IDataBase db, string ptypeid, string unit = null, decimal unitRate = 0, bool isMatchUnit = false)
        {
            // All priced units of the goods are loaded in one query and then narrowed in memory
            // with DataTable.Select, so the fallbacks below cost no extra database round trips.
            db.AddInParam("GoodsID", ptypeid);
            string query = "select UnitID,Unit,Convfactor,BarCode from BD_Goods_Price where GoodsID=@GoodsID ";
            DataTable dataTable = db.GetDataTable(query);
            // A goods item with no unit rows yields null; both detail writers turn that into a
            // "unit does not exist" message that aborts the whole bill.
            if (dataTable == null || dataTable.Rows == null || dataTable.Rows.Count == 0)
            {
                return null;
            }
            DataRow dataRow = null;
            // Unit matching runs only when it is enabled and the order gives both a non-blank unit
            // name and a non-zero rate; otherwise the row with UnitID=1 is taken directly.
            if (isMatchUnit && !string.IsNullOrWhiteSpace(unit) && unitRate != 0)
            {
                // Fallback order: name and factor together, then name alone, then factor alone,
                // then UnitID=1. Example: rows (1,'个',1) and (2,'箱',12) with an order unit of '箱'
                // at rate 10 miss the first filter, and the name-only filter returns row 2, so the
                // line is stored with factor 12.
                dataRow = dataTable.Select(string.Format("Unit='{0}' and Convfactor={1}", unit, unitRate))?.FirstOrDefault();
                if (dataRow != null)
                {
                    return dataRow;
                }
                // The name-only filter takes the first unit with that name, whatever its
                // conversion factor.
                dataRow = dataTable.Select("Unit='" + unit + "'")?.FirstOrDefault();
                if (dataRow != null)
                {
                    return dataRow;
                }
                // The factor-only filter takes the first unit with the same conversion rate,
                // whatever its name.
                dataRow = dataTable.Select(string.Format("Convfactor={0}", unitRate))?.FirstOrDefault();
                if (dataRow != null)
                {
                    return dataRow;
                }
                // When nothing matches, the UnitID=1 row is used; if that row is absent too, null
                // is returned even though other units exist.
                dataRow = dataTable.Select("UnitID=1")?.FirstOrDefault();
            }
            else
            {
                dataRow = dataTable.Select("UnitID=1")?.FirstOrDefault();
            }
            return dataRow;
        }
        /// <summary>
        /// 获取仓库货位ID
        /// </summary>
        public virtual int GetCurrentKTypePtId(IDataBase db, string ktypeId)
        {
            // Same position query as GetCurrentCargoID, but the text result is converted to an int
            // with 0 as the fallback argument; the detail writers store this value as WhsPtID.
            db.AddInParam("WhsID", ktypeId);
            string query = "select WhsPtID from BD_Whs_Position where WhsID=@WhsID and Stt=1 and WhsPtType=1";
            return db.GetString(query).ToInt32IfNullOrEmpty(0);
        }       
        /// <summary>
        /// ERP是否存在该销售单号
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string _billType)
        {
            DataTable dataTable = null;
            // The code is trimmed before binding, so codes that differ only by surrounding spaces
            // are found as the same bill.
            db.AddInParam("BillCode", billCode.Trim());
            // Only the sales and sales-return codes are accepted; any other value throws, which
            // inside the import methods lands in their catch block and rolls back.
            switch (_billType)
            {
                case BILLTYPE:
                    dataTable = db.GetDataTable("select BillCode from PD_SellBill where BillCode=@BillCode");
                    break;
                case RETURNEDBILLTYPE:
                    dataTable = db.GetDataTable("select BillCode from PD_SellRetBill where BillCode=@BillCode");
                    break;
                default:
                    throw new Exception($"billtype类型不合法");
            }
            // The table holds the matching bill codes; callers treat any row as a duplicate and
            // return -1.
            return dataTable;
        }

        /// <summary>
        /// 将订单信息插入到ERP系统中
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="orders"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            var result = new ImportOrderResult();
            result.successCount = result.failCount = 0;
            // A null or empty list returns the zeroed result without touching the database.
            if (orders == null || orders.Count == 0)
            {
                return result;
            }

            // Orders are handled one at a time in list order.
            for (int j = 0, jLen = orders.Count; j < jLen; j++)
            {
                // MutexHelper.GetMutexExec is given the mall order ID as its key and addErpOrder
                // as the work to run, together with cfg, the batch ID and the order; the string it
                // returns is compared against addErpOrder's result codes.
                var m1 = new MutexHelperAction(addErpOrder);
                string status = MutexHelper.GetMutexExec(orders[j].orderID, m1, cfg, JobbatchId, orders[j]);
                // Status mapping: "1" counts as success, "" as an order already in the ERP, and
                // anything else, including "0", as a failure.
                switch (status)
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

                // The mall callback fires for every order, passing true only for "1"; an order
                // that already existed is reported as not successful.
                this.callEvent(cfg, orders[j], status == "1");
            }
            return result;
        }
        
        /// <summary>
        /// Returns "1" when the bill, its lines and the relation row are all written and committed,
        /// "" when the bill code already exists, and "0" for every other outcome, each failure
        /// being logged against the batch. A non-empty ErpOrderNo is used as the bill code instead
        /// of one built from the order ID.
        /// </summary>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal logHelper = new RALDALINOrderLogDal();
            // One IDataBase instance serves the lookups, the transaction and the success log, so
            // every statement below goes through the same object and its parameter list.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Settings are read before the transaction starts; a null result means the base
                // settings are missing, and the order fails with "0" before any transaction is
                // opened.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);//获取基础信息
                if (erpcfg == null)
                {
                    logHelper.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";//无法读取到设置的基础信息
                }
                BtypeInfo vipModel = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                // The customer mapped from the mall buyer wins; when no mapping is found or its
                // BtypeID is empty, the configured default customer in erpcfg.BTypeId is kept.
                string btypeId = vipModel == null || string.IsNullOrEmpty(vipModel.BtypeID) ? erpcfg.BTypeId : vipModel.BtypeID;
                erpcfg.BTypeId = btypeId;
                // GetOrderErpCfg may return a different object, so the cargo ID is set on the
                // returned erpcfg afterwards, not before.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, vipModel, cfg, order);  //通过绑定的店铺查询erp对应基础信息
                erpcfg.CargoID = GetCurrentCargoID(db, erpcfg.KTypeId);//仓库对应货位
                // The creation time is reduced to its day followed by 00:00:00.000 as text;
                // AddOrderIndex and AddOrderDetail both parse this string again for the bill date.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");

                if (!string.IsNullOrEmpty(order.salesmanID))
                {
                    EtypeInfo info = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopSalesManId(db, cfg.shopID, order.salesmanID);
                    // The mall salesman replaces the configured staff only when a match is found
                    // and its Soncount is 0; a null lookup or a non-zero Soncount keeps
                    // erpcfg.ETypeId.
                    erpcfg.ETypeId = info == null || info.Soncount != 0 ? erpcfg.ETypeId : info.EtypeID;
                }
                // Everything from here to the commit runs in one transaction: the header, lines,
                // QtyCalc and relation row either all stay or are all rolled back.
                db.BeginTransaction();
                int indexId = AddOrderIndex(db, cfg, erpcfg, order, ErpOrderNo);//代发货订单插入主表
                // -1 from AddOrderIndex means the bill code is already in PD_SellBill; this rolls
                // back and returns "" without writing a log, which callers count as existing.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";//订单编号已存在，终止订单插入
                }
                // Any other value below 1 means the insert gave no usable identity.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logHelper.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";//订单头表导入失败，终止订单插入
                }
                // The header identity links every line; an empty string back means all lines were
                // inserted.
                string result = AddOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    logHelper.addLog(cfg.shopID, JobbatchId, order, result, 2, "0");
                    return "0";//订单明细表导入失败，终止订单插入
                }
                // QtyCalc runs after the lines exist and before the relation row, so a version of
                // it that recalculates from the inserted lines does so inside the same
                // transaction.
                QtyCalc(db, indexId);
                // A false result from addRelation undoes the bill as well, so no bill is left
                // without its mall-order link.
                if (!new RaldalinOrderDal().addRelation(db, cfg.shopID, order, ErpOrderNo))
                {
                    db.RollbackTransaction();
                    logHelper.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", 2, "0");
                    return "0";//订单写入关系表失败，终止订单插入
                }
                // The success log receives db and is written before CommitTransaction on that same
                // object.
                logHelper.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", 1, ErpOrderNo, db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // An exception at any step, including the lookups before BeginTransaction, calls
                // rollback and logs with level 3; the method then falls through to return "0".
                db.RollbackTransaction();
                logHelper.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            finally
            {
                // DestroyTransaction runs on every path, including the early returns inside the
                // try block.
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// Three-argument form: the empty ERP number makes AddOrderIndex build the bill code from
        /// the mall order ID and shop ID.
        /// </summary>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            return this.addErpOrder(cfg, JobbatchId, order, "");
        }


        /// <summary>
        /// 订单主表插入
        /// </summary>
        /// <param name="index"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            string ERP_OrderNO = ErpOrderNo;
            // With no explicit number, the bill code comes from getErpNumber on the mall order ID
            // and shop, and ExistsBill checks that code before anything is inserted.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ERP_OrderNO = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            var table = this.ExistsBill(db, ERP_OrderNO, BILLTYPE);
            if (table != null && table.Rows.Count > 0)
            {
                return -1;//重复的订单
            }
            var totalpayment = index.itemsFee.ToDecimalIfNull();//商品总价
            // The discount is the promotion fee plus the coupon face value, each converted with
            // ToDecimalIfNull; for example pmtFee 5 and couponFaceValue 10 give Privilege 15,
            // while Total stays the goods total itemsFee.
            var privilege = index.pmtFee.ToDecimalIfNull() + index.couponFaceValue.ToDecimalIfNull();//优惠金额
            db.AddInParam("BillCode", ERP_OrderNO);
            // BillDate comes from the order creation time, with DateTime.Now as the fallback
            // argument; DlvDate is set to today on every import.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("DlvDate", DateTime.Now.ToString("yyyy-MM-dd"));
            // The IDs held in erpcfg are strings and are converted to ints for the bill columns.
            db.AddInParam("BTypeID", erpcfg.BTypeId.ToInt32IfNullOrEmpty());
            db.AddInParam("DeptID", erpcfg.DTypeId.ToInt32IfNullOrEmpty());
            db.AddInParam("ElyID", erpcfg.ETypeId.ToInt32IfNullOrEmpty());
            db.AddInParam("WhsID", erpcfg.KTypeId.ToInt32IfNullOrEmpty());
            db.AddInParam("LogistBTypeID", 0);
            db.AddInParam("LogistBillNo", string.Empty);
            // The mall delivery fee goes into Freight; the other freight and payment columns start
            // at 0.
            db.AddInParam("Freight", index.dlyFee.ToDecimalIfNull());
            db.AddInParam("FreightTotal", 0);
            db.AddInParam("FreightFinanceID", 0);
            db.AddInParam("FreightType", 0);
            db.AddInParam("BillQty", index.itemsQty.ToDecimalIfNull());
            db.AddInParam("BTDTotal", 0);
            db.AddInParam("Total", totalpayment);
            db.AddInParam("Privilege", privilege);
            db.AddInParam("PayRecTotal", 0);
            db.AddInParam("FinanceID", 0);
            db.AddInParam("IsAccounts", 0);
            db.AddInParam("PaidTotal", 0);
            db.AddInParam("FreightPaidTotal", 0);
            // Creator comes from EtypeId2, not ETypeId, so the bill's creator can differ from
            // ElyID.
            db.AddInParam("Creator", erpcfg.EtypeId2.ToInt32IfNullOrEmpty());
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("PosElyID", 0);
            // PosTime gets a fixed early DateTime and VerifyDate is NULL for every new bill.
            db.AddInParam("PosTime", new DateTime(1900, 1, 1));
            // Summary is built by OrderImportUtil.GetCommentStr with 255 as its limit.
            db.AddInParam("Summary",OrderImportUtil.GetCommentStr(index,cfg,255));
            // The buyer memo is used whenever it is not null, so an empty buyer memo still wins
            // over the seller memo. The text is cut to 100 by OrderImportUtil's
            // SubOrderCommentLength, not by the method of that name in this class.
            var _description = (index.buyerMemo ?? index.sellerMemo);
            _description = OrderImportUtil.SubOrderCommentLength(_description,100);
            db.AddInParam("Description", _description);
            db.AddInParam("Stt", 0);
            db.AddInParam("Red", 0);
            db.AddInParam("StlTag", 0);
            db.AddInParam("FreightStlTag", 0);
            // Every imported bill starts with IsDraft=1; delErpOrder and GetSyncOrderCancelAllList
            // act only on drafts, while GetUnSyncList and GetEshopOrderDetailItem see a bill only
            // once IsDraft is 0.
            db.AddInParam("IsDraft", 1);
            db.AddInParam("IsOs", 0);
            db.AddInParam("InvoiceMode", 0);
            db.AddInParam("InvoiceTotal", 0);
            db.AddInParam("AuditStatus", 0);
            db.AddInParam("VerifyElyID", 0);
            db.AddInParam("VerifyDate", DBNull.Value);
            db.AddInParam("IsInvoice", 1);
            db.AddInParam("VipCardID", 0);
            db.AddInParam("DeductionCent", 0);
            db.AddInParam("IsDeduction", 0);
            db.AddInParam("ExchangeCent", 0);
            //BeforeARTotal 导入前不欠款
            db.AddInParam("BeforeARTotal", 0);
            // The batch ends with select @@IDENTITY so the same call that inserts the header also
            // returns its new BillNo.
            var _sql = @"
                        INSERT  INTO [PD_SellBill] ( 
                                             [BillCode]
                                            ,[BillDate]
                                            ,[DlvDate]
                                            ,[BTypeID]
                                            ,[DeptID]
                                            ,[ElyID]
                                            ,[WhsID]
                                            ,[LogistBTypeID]
                                            ,[LogistBillNo]
                                            ,[Freight]
                                            ,[FreightTotal]
                                            ,[FreightFinanceID]
                                            ,[FreightType]
                                            ,[BillQty]
                                            ,[BTDTotal]
                                            ,[Total]
                                            ,[Privilege]
                                            ,[PayRecTotal]
                                            ,[FinanceID]
                                            ,[IsAccounts]
                                            ,[PaidTotal]
                                            ,[FreightPaidTotal]
                                            ,[Creator]
                                            ,[CreateTime]
                                            ,[PosElyID]
                                            ,[PosTime]
                                            ,[Summary]
                                            ,[Description]
                                            ,[Stt]
                                            ,[Red]
                                            ,[StlTag]
                                            ,[FreightStlTag]
                                            ,[IsDraft]
                                            ,[IsOS]
                                            ,[InvoiceMode]
                                            ,[InvoiceTotal]
                                            ,[AuditStatus]
                                            ,[VerifyElyID]
                                            ,[VerifyDate]
                                            ,[IsInvoice]
                                            ,[VipCardID]
                                            ,[DeductionCent]
                                            ,[IsDeduction]
                                            ,[ExchangeCent]
                                            ,[BeforeARTotal]
                                    ) VALUES  ( 
                                             @BillCode
                                            ,@BillDate
                                            ,@DlvDate
                                            ,@BTypeID
                                            ,@DeptID
                                            ,@ElyID
                                            ,@WhsID
                                            ,@LogistBTypeID
                                            ,@LogistBillNo
                                            ,@Freight
                                            ,@FreightTotal
                                            ,@FreightFinanceID
                                            ,@FreightType
                                            ,@BillQty
                                            ,@BTDTotal
                                            ,@Total
                                            ,@Privilege
                                            ,@PayRecTotal
                                            ,@FinanceID
                                            ,@IsAccounts
                                            ,@PaidTotal
                                            ,@FreightPaidTotal
                                            ,@Creator
                                            ,@CreateTime
                                            ,@PosElyID
                                            ,@PosTime
                                            ,@Summary
                                            ,@Description
                                            ,@Stt
                                            ,@Red
                                            ,@StlTag
                                            ,@FreightStlTag
                                            ,@IsDraft
                                            ,@IsOS
                                            ,@InvoiceMode
                                            ,@InvoiceTotal
                                            ,@AuditStatus
                                            ,@VerifyElyID
                                            ,@VerifyDate
                                            ,@IsInvoice
                                            ,@VipCardID
                                            ,@DeductionCent
                                            ,@IsDeduction
                                            ,@ExchangeCent
                                            ,@BeforeARTotal
                                );select @@IDENTITY;";
                                           
            // @@IDENTITY holds the last identity value created in the session; the value is
            // converted to int, and addErpOrder treats anything below 1 as failure.
            return db.ExecSQLReturnObj(_sql).ToInt32IfNull();
        }

        /// <summary>
        /// 向交易单中批量插入订单详情
        /// </summary>
        /// <param name="details">订单详情</param>
        /// <returns>成功返回空字符串，否则返回错误信息</returns>
        public virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // The warehouse list for the lines is loaded once before the loop and reused by
            // GetKType for each item.
            var kTypeList = OrderImportUtil.GetKTypeList(db, cfg, details);
            // Lines are inserted one by one; the first failure returns a message at once, leaving
            // earlier rows for the caller's rollback. An empty list inserts nothing and returns
            // "", so the header is kept.
            foreach (var item in details)
            {
                //erp商品信息
                string ptypeId = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, item.skuId, item.skuOwnerID);
                // An empty mapping and the values "-1" and "-2" all produce the same
                // missing-mapping message, which stops the whole bill.
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                {
                    return "商品：【" + item.skuName + "】未设置商品对应关系";
                }

                bool isMatchUnit = OrderImportUtil.isMatchUnit(cfg);//是否匹配订单中的单位
                // The order's larger unit and its rate are passed so that GetCurrentPtypeMUnitID
                // can pick a matching unit when matching is enabled.
                var curUnitObj = GetCurrentPtypeMUnitID(db, ptypeId, item.maxUnit, item.maxUnitRate.ToDecimalIfNull(), isMatchUnit);
                if (curUnitObj == null)
                {
                    return "商品：【" + item.skuName + "】单位不存在";
                }
                string barCode = curUnitObj["BarCode"].ToString();
                int unitId = curUnitObj["UnitID"].ToInt32IfNull();
                decimal ptm_convfactor = curUnitObj["Convfactor"].ToDecimalIfNull();
                // The location ID comes from the bill warehouse erpcfg.KTypeId and is the same for
                // every line.
                int K3_KTypePtId = GetCurrentKTypePtId(db, erpcfg.KTypeId).ToInt32IfNull();

                decimal price = item.price.ToDecimalIfNull();
                decimal qty = item.qty.ToDecimalIfNull();
                // With unit matching, Qty is the order quantity in the larger unit and BSQty is
                // that quantity times the unit factor; without it, both are the order quantity and
                // Price is the order price. Example: maxQty 2 with a matched factor of 12 gives
                // Qty 2 and BSQty 24, while the item price still goes to CostPrice.
                decimal maxPrice = isMatchUnit ? item.maxPrice.ToDecimalIfNull() : price;
                decimal maxQty = isMatchUnit ? item.maxQty.ToDecimalIfNull() : qty;

                qty = isMatchUnit ? maxQty * ptm_convfactor : qty;
                // productType "1" marks a gift: its Price, DiscPrice, TaxPrice and the three
                // totals are written as 0, but CostPrice and GoodsCostTotal keep the order values.
                bool isGift = (item.productType == "1");//赠品
                // The warehouse chosen per item from its StorageId is used only for the batch
                // lookup below; the line's WhsID still comes from erpcfg.KTypeId.
                string KTypeId = OrderImportUtil.GetKType(cfg, erpcfg, kTypeList, item.StorageId);

                var param1 = new QueryGoodsBatchParam { cfg = cfg, ptypeId = ptypeId, ktypeId = KTypeId, stypeid = erpcfg.STypeId };
                var param2 = param1;
                // Batch details for the product in that warehouse fill ProductDate, EndDate and
                // BatchNumber.
                var erpGoodBatch = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, param2);
                //商品批次
                db.AddInParam("BillNo", indexId);
                db.AddInParam("BillDate", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("OrdDID", 0);
                db.AddInParam("BarCode", barCode);
                db.AddInParam("GoodsID", ptypeId.ToLong());
                db.AddInParam("Ppt1ID", 0);
                db.AddInParam("Ppt2ID", 0);
                db.AddInParam("WhsID", erpcfg.KTypeId.ToInt32IfNullOrEmpty());
                db.AddInParam("WhsPtID", K3_KTypePtId);
                db.AddInParam("UnitID", unitId);
                db.AddInParam("Convfactor", ptm_convfactor);
                // Price, DiscPrice and TaxPrice all take maxPrice with Discount 1 and no tax, so
                // Total, DiscTotal and TaxTotal all equal the order line total.
                db.AddInParam("Price", isGift ? 0M : maxPrice);
                db.AddInParam("CostPrice", price);
                db.AddInParam("GoodsCostTotal", item.total.ToDecimalIfNull());
                db.AddInParam("DiscPrice", isGift ? 0M : maxPrice);
                db.AddInParam("TaxPrice", isGift ? 0M : maxPrice);
                db.AddInParam("Qty", maxQty);
                db.AddInParam("BSQty", qty);
                db.AddInParam("Total", isGift ? 0M : item.total.ToDecimalIfNull());
                db.AddInParam("DiscTotal", isGift ? 0M : item.total.ToDecimalIfNull());
                db.AddInParam("TaxTotal", isGift ? 0M : item.total.ToDecimalIfNull());
                db.AddInParam("Discount", 1);
                db.AddInParam("TaxRate", 0);
                db.AddInParam("Tax", 0);
                db.AddInParam("Gift", isGift ? 1 : 0);
                db.AddInParam("Remark", string.Empty);
                db.AddInParam("IsReconciled", 0);
                db.AddInParam("PriceID", 21);
                db.AddInParam("InPutPrice", 1);
                db.AddInParam("VerifyQty", 0);
                db.AddInParam("ComQty", 0);
                db.AddInParam("ComTotal", 0);
                db.AddInParam("GoodsNO", string.Empty);
                db.AddInParam("ProductDate", erpGoodBatch.OutFactoryDate);
                db.AddInParam("EndDate", erpGoodBatch.UsefulEndDate);
                db.AddInParam("BatchNumber", erpGoodBatch.JobNumber);
                // IsSelectBatch is 1 only when a non-blank batch number was found.
                db.AddInParam("IsSelectBatch", (string.IsNullOrWhiteSpace(erpGoodBatch.JobNumber) ? 0 : 1));
                var _sql = @"INSERT  INTO PD_SellDetail ( 
                                               [BillNo]
                                              ,[BillDate]
                                              ,[OrdDID]
                                              ,[BarCode]
                                              ,[GoodsID]
                                              ,[Ppt1ID]
                                              ,[Ppt2ID]
                                              ,[WhsID]
                                              ,[WhsPtID]
                                              ,[UnitID]
                                              ,[Convfactor]
                                              ,[Price]
                                              ,[CostPrice]
                                              ,[GoodsCostTotal]
                                              ,[DiscPrice]
                                              ,[TaxPrice]
                                              ,[Qty]
                                              ,[BSQty]
                                              ,[Total]
                                              ,[DiscTotal]
                                              ,[TaxTotal]
                                              ,[Discount]
                                              ,[TaxRate]
                                              ,[Tax]
                                              ,[Gift]
                                              ,[Remark]
                                              ,[IsReconciled]
                                              ,[PriceID]
                                              ,[InPutPrice]
                                              ,[VerifyQty]
                                              ,[ComQty]
                                              ,[ComTotal]
                                              ,[BatchNumber]
                                              ,[ProductDate]
                                              ,[EndDate]
                                              ,[IsSelectBatch]
                                              ,[GoodsNO]
                                        ) VALUES  ( 
                                               @BillNo
                                              ,@BillDate
                                              ,@OrdDID
                                              ,@BarCode
                                              ,@GoodsID
                                              ,@Ppt1ID
                                              ,@Ppt2ID
                                              ,@WhsID
                                              ,@WhsPtID
                                              ,@UnitID
                                              ,@Convfactor
                                              ,@Price
                                              ,@CostPrice
                                              ,@GoodsCostTotal
                                              ,@DiscPrice
                                              ,@TaxPrice
                                              ,@Qty
                                              ,@BSQty
                                              ,@Total
                                              ,@DiscTotal
                                              ,@TaxTotal
                                              ,@Discount
                                              ,@TaxRate
                                              ,@Tax
                                              ,@Gift
                                              ,@Remark
                                              ,@IsReconciled
                                              ,@PriceID
                                              ,@InPutPrice
                                              ,@VerifyQty
                                              ,@ComQty
                                              ,@ComTotal
                                              ,@BatchNumber
                                              ,@ProductDate
                                              ,@EndDate
                                              ,@IsSelectBatch
                                              ,@GoodsNO
                                        )";
                // A false from ExecSQL stops the loop and names the item in the message.
                if (!db.ExecSQL(_sql))
                {
                    return "导入订单明细失败【" + item.skuName + "】";
                }
            }
            // The empty string is the success signal that addErpOrder checks.
            return "";
        }

        /// <summary>
        /// 格式化订单备注，截取函数
        /// </summary>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            // Length is counted in Encoding.Default bytes, not characters. When the text is
            // longer, the first length bytes are decoded and the last character is dropped,
            // removing a character split at the cut. Example with a two-byte encoding: three such
            // characters (6 bytes) and length 5 decode to two whole characters plus a partial one;
            // dropping that leaves 4 bytes. A null comment throws from GetByteCount.
            string newString = Encoding.Default.GetByteCount(comment) > length ?
                              Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;

            if (Encoding.Default.GetByteCount(comment) > length)
            {
                return newString.Substring(0, newString.Length - 1);
            }
            return newString;
        }

        /// <summary>
        /// 商城导入订单，部分系统独有，写入成功之后重新计算订单头部和明细项信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId">订单ID</param>
        /// <param name="way">计算的方式 + - </param>
        /// <returns></returns>
        public virtual void QtyCalc(IDataBase db, int indexId, string way = "+")
        {
            // Returns at once in this class. addErpOrder calls it with "+" after the lines are
            // written, and delErpOrder calls it with "-" before a draft is deleted, so an
            // overriding version can keep totals in step with those two points.
            return;
        }
        #endregion

        #region 赠品

        /// <summary>
        /// 生成赠品出库单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public string AddGiveBill(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            var arr = order.orderItems.Where(q => q.productType == "1").ToList();
            if (arr == null || arr.Count <= 0)
            {
                return "";
            }
            return "";

        }
        #endregion

        #region 补单
        /// <summary>
        /// Re-imports one failed order from its log entry by fetching it again from the mall API
        /// and running addErpOrder with batch ID 0. Returns "0" when the order is now in the ERP,
        /// whether newly written or already present, and a message otherwise; here "0" means
        /// success, unlike in addErpOrder.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal raldalinOrderLog = new RALDALINOrderLogDal();
            RALDALINOrderLog log = raldalinOrderLog.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI objApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> param = new Dictionary<string, string>();
            // The API is queried for this single order ID, with timeType set to "2".
            param["orderID"] = log.OrderId;
            param["timeType"] = "2";
            CoreAPIResult<OrdersListResult> result = objApi.OrderGetAll(param);
            // No response, a non-zero code or an empty order list ends with a message; the failure
            // callback fires only when an order did come back.
            if (result == null || result.code != 0 || result.result.orders.Count == 0)
            {
                if (result != null && result.result != null && result.result.orders != null && result.result.orders.Count > 0)
                {
                    callEvent(cfg, result.result.orders[0], false);
                }
                return "商城订单已不存在";
            }
            var _message = addErpOrder(cfg, 0, result.result.orders[0]);
            // Both "1" and "" count as done, so an order that already exists also updates the log
            // and fires the success callback.
            if (_message != "1" && _message != "")
            {
                callEvent(cfg, result.result.orders[0], false);
                return "导入失败";
            }
            // The log entry is set to state 1 only after the import has succeeded or found the
            // bill already present.
            raldalinOrderLog.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            callEvent(cfg, result.result.orders[0], true);
            return "0";
        }
        #endregion 补单
        #region 定时上传物流信息以及退款单的上传处理(通用)

        /// <summary>
        /// 物流的处理
        /// <remarks>
        ///通过所有单据 -》 所有单据在关系表中是否有需要面单处理 -》满足 获取发货日志] -》上传物流
        ///</remarks>
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="orderId">商城订单号</param>
        /// <param name="erpOrder">ERP单号</param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // First result set: lines of the posted (IsDraft=0) ERP bill with this code whose SKU
            // is mapped for this shop, limited to SKUs whose mall items still have erpQty below
            // qty. The where condition GoodsID=ErpProductID drops lines with no product relation,
            // so these left joins behave as inner joins. itemID is the constant 0.
            string sql = $@"
                        select 
                            a.GoodsID as PtypeId,a.BSQty as Qty,a.Gift as IsGift,
                            b.GoodsID as Pid,
                            q.EcShopSkuID,q.OwnerID,
                            0 as itemID,
                            d.BillCode as ErpOrderId
                        from PD_SellDetail a
                        left join PD_SellBill d on a.BillNo=d.BillNo
                        left join BD_Goods b on  a.GoodsID=b.GoodsID
                        left join RaldalinProductRelations q on b.GoodsID=q.ErpProductID  and q.shopID=@shopID
                        where  b.GoodsID=q.ErpProductID  and 
                        a.BillNo in(
                            select BillNo from PD_SellBill where BillCode=@erpBillcode and IsDraft=0
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";
                    // Second result set: the same pending mall items, sorted by itemID then
                    // goodsType; both statements run as one batch and share the three parameters
                    // bound below.
                    sql += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            DataSet ds = db.GetDataSet(sql);
            // GetOrderItems receives the ERP lines as ErpDt and the mall items as ecdt and builds
            // the returned table from them.
            OrderCallBackParam cbparam = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],  
                ecdt = ds.Tables[1]  
            };
            return OrderCallBackUtil.GetOrderItems(cbparam);
        }
        #endregion
        #region 物流单号回填

        /// <summary>
        /// 获取所有需要上传发货状态到商城
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Selects orders with issync 0 or 2 that are not cancelled and whose ERP bill is
            // posted; requiring b.IsDraft=0 also excludes orders with no bill. The carrier name
            // comes from the BD_Btype row named by LogistBTypeID, the waybill from LogistBillNo,
            // erpTEL is empty, and the mall warehouse is 0 when the ERP warehouse has no mapping
            // for the shop.
            string sql = string.Format(@" select 
                                a.orderID,a.erpOrderNo,a.issync,w.BTypeName as ErpdlyCorpcode,
                                b.LogistBillNo as ErpWaybillcode,'' as erpTEL,b.WhsID as storageID,
                                isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.WhsID and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
                            left join PD_SellBill b on a.erpOrderNo=b.billCode
                            left join BD_Whs  k  on k.WhsID=b.WhsID
                            left join BD_Btype w on w.BTypeID=b.LogistBTypeID
                            where (a.issync=0 or a.issync=2) and a.isCancel=0 and b.IsDraft=0  and a.shopId={0}", shopId);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        #endregion 物流单号回填
        #region 波次单

        /// <summary>
        /// 导入波次订单
        /// </summary>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            // A wave order can be pulled more than once, so the stored pull count is added to the
            // order ID before the bill code is made. Example: order A100 with count 2 becomes
            // getErpNumber("A100_2", shop). Unlike ImportOrder there is no mutex and no callback,
            // and the result counts exactly one outcome.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            //第几次拉取订单-用于重复拉取相同订单号
            int count = new RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);
            //相同订单号多次拉取时，ERP单号附加拉取次数
            var ERP_OrderNO = OrderImportUtil.getErpNumber( string.Format("{0}_{1}",order.orderID, count),cfg.shopID);
            // The creation time is normalized here as well; addErpOrder repeats the same
            // truncation, which leaves the value unchanged.
            order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
            String result = addErpOrder(cfg, 0, order, ERP_OrderNO);
            ImportOrderResult orderResult = new ImportOrderResult();
            switch (result)
            {
                case "1":
                    orderResult.successCount++;
                    break;
                case "":
                    orderResult.existCount++;
                    break;
                default:
                    orderResult.failCount++;
                    break;
            }
            return orderResult;
        }

        #endregion

        #region  退货单

        /// <summary>
        /// 返回单获取后插入erp系统
        /// </summary>
        /// <returns></returns>
        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            // A null or empty list returns a message and the batch totals are not updated.
            if (returnedOrders == null || returnedOrders.Count == 0)
            {
                return "退货单列表为空信息为空";
            }
            // Only "1" counts as success; every other result, including a duplicate return bill,
            // counts as a failure in the batch totals written below.
            int count = 0;
            for (int i = 0, iLen = returnedOrders.Count; i < iLen; i++)
            {
                string result = AddErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]);
                if (result == "1")
                {
                    count++;
                }
            }
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            // Batch totals are the success count and the rest; for example 5 returns with 3
            // successes record 3 and 2.
            new RaldalinReturnedOrderDal().UpdateJobBatch(db, JobbatchId, count, returnedOrders.Count - count, raldalinConfig.shopID);
            // The method returns "1" once the loop ends, whatever the per-return outcomes were.
            return "1";
        }

        /// <summary>
        /// 退货单写入erp系统
        /// </summary>
        /// <returns></returns>
        private string AddErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Unlike addErpOrder, the transaction begins before the settings and customer lookups,
            // and a duplicate code returns "0" with a log rather than "". Each failing step logs
            // its own code: 2 missing settings, 3 duplicate, 4 header, 5 lines, 6 local record, 7
            // exception, and 1 on success.
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            RaldalinConfigErp erpcfg;
            try
            {
                db.BeginTransaction();
                erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db,raldalinConfig);//获取基础信息
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "");
                    return "0";//无法读取到设置的基础信息
                }
                // The customer mapping comes from the config service by the returning user's ID; a
                // missing mapping or an empty BtypeID keeps the default customer.
                var vipModel = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId( db, raldalinConfig.shopID, returnedOrder.userID);
                string btypeId = vipModel == null || string.IsNullOrEmpty(vipModel.BtypeID) ? erpcfg.BTypeId : vipModel.BtypeID;
                erpcfg.BTypeId = btypeId;
                // The creation time becomes a date-only string, with DateTime.Now as the fallback
                // argument, before the header and lines parse it again.
                returnedOrder.createTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                int indexId = AddReturnedOrderIndex(db, raldalinConfig, erpcfg, returnedOrder);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", 3, "");
                    return "0";//重复的订单
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4, "");
                    return "0";//订单头表导入失败，终止订单插入
                }
                string result = AddReturnedOrderDetail(db, raldalinConfig, erpcfg, indexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + result, 5, "");
                    return "0";//订单明细表导入失败，终止订单插入
                }
                // The local return record is written inside the transaction, so a failure here
                // also removes the ERP return bill.
                if (!new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6, "");
                    return "0";//单据写入临时表失败，终止订单插入
                }
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", 1, "");
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7, "");
            }
            return "0";

        }

        /// <summary>
        /// 退货单头部
        /// </summary>
        /// <param name="index"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        private int AddReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // The return bill code comes from getTH_ErpNumber on the mall return ID and is checked
            // against PD_SellRetBill.
            var ERP_OrderNO = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            var table = ExistsBill(db, ERP_OrderNO, RETURNEDBILLTYPE);
            if (table != null && table.Rows.Count > 0)
            {
                return -1;//重复的订单
            }
            var _sql = @"INSERT INTO [PD_SellRetBill] (
                                                            [BillCode]
                                                            ,[BillDate]
                                                            ,[DlvDate]
                                                            ,[BTypeID]
                                                            ,[DeptID]
                                                            ,[ElyID]
                                                            ,[WhsID]
                                                            ,[BillQty]
                                                            ,[BTDTotal]
                                                            ,[Total]
                                                            ,[Privilege]
                                                            ,[PayRecTotal]
                                                            ,[FinanceID]
                                                            ,[IsAccounts]
                                                            ,[PaidTotal]
                                                            ,[Creator]
                                                            ,[CreateTime]
                                                            ,[PosElyID]
                                                            ,[PosTime]
                                                            ,[Summary]
                                                            ,[Description]
                                                            ,[Stt]
                                                            ,[Red]
                                                            ,[StlTag]
                                                            ,[IsDraft]
                                                            ,[IsOS]
                                                            ,[InvoiceMode]
                                                            ,[InvoiceTotal]
                                                            ,[AuditStatus]
                                                            ,[IsInvoice]
                                                            ,[VipCardID]
                                                            ,[IsDeduction]
                                                            ,[DeductionCent]
                                                            ,[ExchangeCent]
                                                            ,[BeforeARTotal]
                                                ) VALUES (
		                                                     @BillCode
                                                            ,@BillDate
                                                            ,@DlvDate
                                                            ,@BTypeID
                                                            ,@DeptID
                                                            ,@ElyID
                                                            ,@WhsID
                                                            ,@BillQty
                                                            ,@BTDTotal
                                                            ,@Total
                                                            ,@Privilege
                                                            ,@PayRecTotal
                                                            ,@FinanceID
                                                            ,@IsAccounts
                                                            ,@PaidTotal
                                                            ,@Creator
                                                            ,@CreateTime
                                                            ,@PosElyID
                                                            ,@PosTime
                                                            ,@Summary
                                                            ,@Description
                                                            ,@Stt
                                                            ,@Red
                                                            ,@StlTag
                                                            ,@IsDraft
                                                            ,@IsOS
                                                            ,@InvoiceMode
                                                            ,@InvoiceTotal
                                                            ,@AuditStatus
                                                            ,@IsInvoice
                                                            ,@VipCardID
                                                            ,@IsDeduction
                                                            ,@DeductionCent
                                                            ,@ExchangeCent
                                                            ,@BeforeARTotal
                                                 );select @@IDENTITY;";

            // Total sums returnedTotal over every returned line, and is 0 when the item list is
            // null.
            var total = index.returnedItems?.Sum(i => i.returnedTotal.ToDecimalIfNull()) ?? 0m;

            db.AddInParam("BillCode", ERP_OrderNO);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("DlvDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("BTypeID", erpcfg.BTypeId.ToInt32IfNullOrEmpty());
            db.AddInParam("DeptID", erpcfg.DTypeId.ToInt32IfNullOrEmpty());
            db.AddInParam("ElyID", erpcfg.ETypeId.ToInt32IfNullOrEmpty());
            db.AddInParam("WhsID", erpcfg.KTypeId.ToInt32IfNullOrEmpty());
            // BillQty sums returnedQty only over lines whose returnedItemID is not "0", while
            // Total includes them. Example: lines (id 5, qty 2, total 20) and (id 0, qty 1, total
            // 3) give BillQty 2 and Total 23.
            db.AddInParam("BillQty", index.returnedItems.Where(x => x.returnedItemID != "0").Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("BTDTotal", 0);
            db.AddInParam("Total", total);//订单总计
            db.AddInParam("Privilege", 0);//优惠金额
            db.AddInParam("PayRecTotal", 0);
            db.AddInParam("FinanceID", 0);
            db.AddInParam("IsAccounts", 0);
            db.AddInParam("PaidTotal", 0);
            // Creator is ETypeId here, whereas the sales header uses EtypeId2.
            db.AddInParam("Creator", erpcfg.ETypeId.ToInt32IfNullOrEmpty());
            db.AddInParam("CreateTime", DateTime.Now);
            db.AddInParam("PosElyID", 0);
            db.AddInParam("PosTime", new DateTime(1900, 1, 1));
            // The comment is built with a 255 limit and then cut to 250 bytes by this class's
            // SubOrderCommentLength; Description takes the return description as it is.
            var comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Summary", SubOrderCommentLength(comment, 250));
            db.AddInParam("Description", index.description);
            db.AddInParam("Stt", 0);
            db.AddInParam("Red", 0);
            db.AddInParam("StlTag", 0);
            // Return bills start as drafts too, and SyncReturnedOrderStatus only reports them once
            // IsDraft is 0.
            db.AddInParam("IsDraft", 1);
            db.AddInParam("IsOs", 0);
            db.AddInParam("InvoiceMode", 0);
            db.AddInParam("InvoiceTotal", 0);
            db.AddInParam("AuditStatus", 0);
            db.AddInParam("IsInvoice", 1);
            db.AddInParam("VipCardID", 0);
            db.AddInParam("IsDeduction", 0);
            db.AddInParam("DeductionCent", 0);
            db.AddInParam("ExchangeCent", 0);
            db.AddInParam("BeforeARTotal", 0);
            // Returns the new BillNo from @@IDENTITY; AddErpReturnedOrder treats anything below 1
            // as failure.
            return db.ExecSQLReturnObj(_sql).ToInt32IfNull();
        }

        /// <summary>
        /// 向退货单中批量插入订单详情
        /// </summary>
        /// <returns></returns>
        private string AddReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            // The insert text is built once and reused for every line; only the bound parameters
            // change per iteration.
            var _sql = @"INSERT INTO [PD_SellRetDetail] (
                                                    [BillNo]
                                                    ,[BillDate]
                                                    ,[BarCode]
                                                    ,[GoodsID]
                                                    ,[Ppt1ID]
                                                    ,[Ppt2ID]
                                                    ,[WhsID]
                                                    ,[WhsPtID]
                                                    ,[UnitID]
                                                    ,[Convfactor]
                                                    ,[Price]
                                                    ,[CostPrice]
                                                    ,[GoodsCostTotal]
                                                    ,[DiscPrice]
                                                    ,[TaxPrice]
                                                    ,[Qty]
                                                    ,[BSQty]
                                                    ,[Total]
                                                    ,[DiscTotal]
                                                    ,[TaxTotal]
                                                    ,[Discount]
                                                    ,[TaxRate]
                                                    ,[Tax]
                                                    ,[Gift]
                                                    ,[Remark]
                                                    ,[IsReconciled]
                                                    ,[PriceID]
                                                    ,[InPutPrice]
                                                    ,[SellDID]
                                                    ,[BatchNumber]
                                                    ,[ProductDate]
                                                    ,[EndDate]
                                                    ,[IsSelectBatch]
                                                    ,[GoodsNO]
                                            ) VALUES (
		                                             @BillNo
                                                    ,@BillDate
                                                    ,@BarCode
                                                    ,@GoodsID
                                                    ,@Ppt1ID
                                                    ,@Ppt2ID
                                                    ,@WhsID
                                                    ,@WhsPtID
                                                    ,@UnitID
                                                    ,@Convfactor
                                                    ,@Price
                                                    ,@CostPrice
                                                    ,@GoodsCostTotal
                                                    ,@DiscPrice
                                                    ,@TaxPrice
                                                    ,@Qty
                                                    ,@BSQty
                                                    ,@Total
                                                    ,@DiscTotal
                                                    ,@TaxTotal
                                                    ,@Discount
                                                    ,@TaxRate
                                                    ,@Tax
                                                    ,@Gift
                                                    ,@Remark
                                                    ,@IsReconciled
                                                    ,@PriceID
                                                    ,@InPutPrice
                                                    ,@SellDID
                                                    ,@BatchNumber
                                                    ,@ProductDate
                                                    ,@EndDate
                                                    ,@IsSelectBatch
                                                    ,@GoodsNO
                                     )";
            // Unit matching is decided once for the whole return, not per line.
            bool isMatchUnit = OrderImportUtil.isMatchUnit(cfg); //是否匹配订单中的单位
            foreach (var item in details)
            {
                //erp商品信息
                string ptypeId = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, item.skuId, item.skuOwnerID);
                if (string.IsNullOrEmpty(ptypeId) || ptypeId == "-1" || ptypeId == "-2")
                {
                    return "商品：【" + item.skuName + "】未设置商品对应关系";
                }

                // The unit lookup uses the same fallback order as for sales lines, with the
                // returned larger unit and its rate.
                var ptmid = GetCurrentPtypeMUnitID(db, ptypeId, item.returnedMaxUnit, item.returnedUnitRate.ToDecimalIfNull(), isMatchUnit);
                if (ptmid == null)
                {
                    return "商品：【" + item.skuName + "】单位不存在";
                }
                string barCode = ptmid["BarCode"].ToString();
                int unitId = ptmid["UnitID"].ToInt32IfNull();
                int K3_KTypePtId = GetCurrentKTypePtId(db, erpcfg.KTypeId).ToInt32IfNull();

                decimal ptm_convfactor = ptmid["Convfactor"].ToDecimalIfNull();
                decimal price = item.returnedPrice.ToDecimalIfNull();
                decimal qty = item.returnedQty.ToDecimalIfNull();
                decimal maxPrice = isMatchUnit ? item.returnedMaxPrice.ToDecimalIfNull() : price;
                decimal maxQty = isMatchUnit ? item.returnedMaxQty.ToDecimalIfNull() : qty;
                
                // Same quantity rule as for sales: with matching, Qty is the returned larger-unit
                // quantity and BSQty that times the factor, so 3 at factor 6 gives BSQty 18.
                qty = isMatchUnit ? maxQty * ptm_convfactor : qty;
                // A return line counts as a gift when its price is 0, not by product type; its
                // price and total columns then become 0 while CostPrice and GoodsCostTotal keep
                // the returned values.
                bool isGift = item.returnedPrice.ToDecimal(0) == 0;//赠品
                db.AddInParam("BillNo", indexId);
                db.AddInParam("BillDate", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("OrdDID", 0);
                db.AddInParam("BarCode", barCode);
                db.AddInParam("GoodsID", ptypeId.ToLong());
                db.AddInParam("Ppt1ID", 0);
                db.AddInParam("Ppt2ID", 0);
                db.AddInParam("WhsID", erpcfg.KTypeId.ToInt32IfNullOrEmpty());
                db.AddInParam("WhsPtID", K3_KTypePtId);
                db.AddInParam("UnitID", unitId);
                db.AddInParam("Convfactor", ptm_convfactor);
                db.AddInParam("Price", isGift ? 0M : maxPrice);
                db.AddInParam("CostPrice", price);
                db.AddInParam("GoodsCostTotal", item.returnedTotal.ToDecimalIfNull());
                db.AddInParam("DiscPrice", isGift ? 0M : maxPrice);
                db.AddInParam("TaxPrice", isGift ? 0M : maxPrice);
                db.AddInParam("Qty", maxQty);
                db.AddInParam("BSQty", qty);
                db.AddInParam("Total", isGift ? 0M : item.returnedTotal.ToDecimalIfNull());
                db.AddInParam("DiscTotal", isGift ? 0M : item.returnedTotal.ToDecimalIfNull());
                db.AddInParam("TaxTotal", isGift ? 0M : item.returnedTotal.ToDecimalIfNull());
                db.AddInParam("Discount", 1);
                db.AddInParam("TaxRate", 0);
                db.AddInParam("Tax", 0);
                db.AddInParam("Gift", isGift ? 1 : 0);
                db.AddInParam("Remark", String.Empty);
                db.AddInParam("IsReconciled", 0);
                db.AddInParam("PriceID", 21);
                db.AddInParam("InPutPrice", 1);
                // Return lines are written with SellDID 0 and with empty batch number, dates and
                // goods number.
                db.AddInParam("SellDID", 0);
                db.AddInParam("BatchNumber", string.Empty);
                db.AddInParam("ProductDate", string.Empty);
                db.AddInParam("EndDate", string.Empty);
                db.AddInParam("IsSelectBatch", 0);
                db.AddInParam("GoodsNO", string.Empty);
                // The first failed insert stops the loop; earlier lines are undone by the caller's
                // rollback.
                if (!db.ExecSQL(_sql))
                {
                    return "导入退货单明细失败【" + item.skuName + "】";
                }
            }
            return "";
        }
        /// <summary>
        /// 同步退货单处理状态
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Selects this shop's local returns with issync 0 whose ERP return bill is posted; the
            // mall warehouse is found from the bill's WhsID through RaldalinStorageRelations and
            // falls back to 0 when unmapped. The shop ID is bound once and used in both places.
            string sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,a.issync,
                            isnull((select ecshopStorageID from RaldalinStorageRelations where shopId=@shopID and ErpStorageID=
                            (select WhsID from BD_Whs where WhsID=b.WhsID)),0) as returnStorageID    
                            from  RaldalinNewReturnedOrder a 
                            left join PD_SellRetBill b on a.erpReturnedOrderID=b.BillCode
                            where a.issync=0 and b.IsDraft=0 and a.shopId=@shopID";
            db.AddInParam("shopID", cfg.shopID.ToString());
            return db.GetDataTable(sql).ToEntitiyList<RaldalinReturnedOrder>();
        }
        #endregion 退货单

        #region 取消单

        /// <summary>
        /// 获取本地取消单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // The out values must be set before any return; GetResultToTable overwrites them with
            // the real counts.
            rowCount = 1;
            pageCount = 1;
            // The paged query is built on db in steps: source tables, columns, filters, page size
            // and sort all have to be set before GetResultToTable runs it for the requested page.
            db.AddSelect(@"RaldalinNewOrder a 
                            left join PD_SellBill b on a.erpOrderNo = b.BillCode", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.IsDraft as Erpdraft ";
            // Only cancelled orders of this shop are listed, newest update first; Erpdraft carries
            // the linked bill's IsDraft and is null when no bill matches.
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }
        /// <summary>
        /// 获取ERP本地取消单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {
            // A null query or a shop ID of 0 or less throws ArgumentNullException before anything
            // is added to db.
            if (query == null || query.shopId <= 0)
                throw new ArgumentNullException("query");
            db.AddSelect(@"RaldalinNewOrder a 
                            left join PD_SellBill b on a.erpOrderNo = b.BillCode", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.IsDraft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            // When a keyword is given, it narrows the list by mall order ID.
            if (!String.IsNullOrWhiteSpace(query.keyword))
            {
                db.AddInWhere("a.orderID", query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";
            int rowCount;
            int pageCount;
            // The pager reports the counts through the out variables, and they are copied into the
            // result together with the page size.
            List<RaldalinNewOrder> rows = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>
            {
                data = rows,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }
        /// <summary>
        /// 删除草稿数据的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Finds this shop's uncancelled order whose ERP bill is still a draft; a null order ID
            // is bound as an empty string.
            var query = "select a.orderID,a.erpOrderNo,a.issync,b.IsDraft,b.BillNo\r\n                            " +
                        "from RaldalinNewOrder a\r\n                            left join PD_SellBill b on a.erpOrderNo = " +
                        "b.BillCode\r\n                            where a.isCancel =0  and b.IsDraft=1 and " +
                        "a.shopId = @shopId and a.orderID=@orderID";
            db.AddInParam("shopId", cfg.shopID.ToString());
            db.AddInParam("orderID", order.orderID ?? string.Empty);
            var dr= db.GetDataRow(query);
            // No row means there is no draft to remove, whether the bill was posted or never
            // created, and this counts as success.
            if (dr == null)
            {
                return true;
            }
            if (dr["IsDraft"].ToBoolean())//是草稿
            {
                //草稿数据去掉引起的计算数据量
                this.QtyCalc(db, dr["BillNo"].ToString().ToInt32IfNull(), "-");
                //删除草稿单据的明细和主表
                query = "DELETE FROM PD_SellDetail WHERE BillNo=(select BillNo from PD_SellBill where BillNo=@BillNo and IsDraft=1);\r\n " +
                        "                        DELETE FROM PD_SellBill WHERE BillNo=@BillNo and IsDraft=1;";
                // Lines are deleted before the header in one batch, both guarded by IsDraft=1 so a
                // bill posted in the meantime is left alone.
                db.AddInParam("BillNo", dr["BillNo"].ToString());
                var isSuss= db.ExecSQL(query);
                // A failed delete returns false; the "-" QtyCalc has already run by then.
                if (!isSuss)
                {
                    return isSuss;
                }
            }

            return true;
        }

        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Lists every uncancelled order of the shop whose ERP sales bill is still a draft, the
            // same rows that delErpOrder looks up one order at a time.
            string query = @"select a.orderID,a.erpOrderNo,a.issync,b.IsDraft,b.BillNo
                            from RaldalinNewOrder a
                            left join PD_SellBill b on a.erpOrderNo = b.Billcode
                            where  a.isCancel = 0 and b.IsDraft=1  and a.shopId = '" + cfg.shopID.ToString() + "'";
            return db.GetDataTable(query);
        }


        #endregion
        #region 修补单
        /// <summary>
        /// 获取已发货的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // ToJoinSqlString turns the IDs into the IN list; the condition erpOrderNo=billcode
            // keeps only orders that have a sales bill, draft or posted.
            var ids = orderIds.ToJoinSqlString();
            var query = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN PD_SellBill b on a.erpOrderNo=b.billcode
                            where a.erpOrderNo=b.billcode  
                            and a.orderID in ({0}) and a.shopID='{1}';", ids, shopId);
            return db.GetDataTable(query).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// 获取修补订单
        /// </summary>
        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // Union of two sets of this shop's raw mall orders: orders waiting to ship that have
            // no ERP sales bill, and closed orders whose bill is still a draft and that are not
            // cancelled or synced. All six placeholders receive the same shop ID.
            string query = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join PD_SellBill b on a.erpOrderNo=b.BillCode and  a.shopId={1} 
             where a.shopId={2}  and a.orderID=raldalin.orderID and a.erpOrderNo=b.BillCode
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join PD_SellBill b on a.erpOrderNo=b.BillCode and a.shopId={4}
             where a.shopId={5} and b.IsDraft=1  and a.orderID=raldalin.orderID and  a.erpOrderNo=b.BillCode
             and a.isCancel=0 and a.issync=0
             )", shopId, shopId, shopId, shopId, shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(query);
        }

        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            // Same two sets as GetRepairList, but checked against PD_SellOrdBill, and the
            // closed-order branch does not require a draft.
            string query = string.Format(@"
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={0}  and raldalin.OrderState='WAIT_SELLER_SEND_GOODS'
             and NOT exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join PD_SellOrdBill b on a.erpOrderNo=b.BillCode and a.shopId={1}
             where a.shopId={2} and a.erpOrderNo=b.BillCode and a.orderID=raldalin.orderID 
             )
             union all
             select userCode,orderID,OriginalInfo from RaldalinOriginalOrder raldalin
             where
             raldalin.shopId={3}  and raldalin.OrderState='TRADE_CLOSED'
             AND exists(
             select a.orderID
             from  RaldalinNewOrder a 
             left join PD_SellOrdBill b on a.erpOrderNo=b.BillCode and a.shopId={4}
             where a.shopId={5} and a.erpOrderNo=b.BillCode and a.orderID=raldalin.orderID 
             and a.isCancel=0 and a.issync=0
             )", shopId, shopId, shopId, shopId, shopId, shopId);
            return db.GetEntityList<RaldalinNewOrder>(query);
        }

        #endregion

        #region 重复订单

        /// <summary>
        /// 按月份统计订单拉取次数
        /// </summary>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Style 23 is yyyy-mm-dd, and keeping 7 characters gives a month key such as
            // "2020-03". Both ends are inclusive by date, and bills found in RaldalinNewOrder are not
            // counted.
            string query = "select CONVERT(varchar(7),[BillDate], 23) as [date],count(1) as [count] \r\n                            " +
                           "from PD_SellBill a\r\n                            " +
                           "where CONVERT(date, [BillDate]) >= '" + start.ToString("yyyy-MM-dd") + "' and CONVERT(date, [BillDate]) <= '" + end.ToString("yyyy-MM-dd") + "'\r\n                            " +
                           "and not exists(select 1 from RaldalinNewOrder where erpOrderNo = a.BillCode )\r\n                            " +
                           "group by CONVERT(varchar(7),[BillDate], 23); ";

            // Months with no qualifying bills are absent from the dictionary; each count is
            // converted with ToInt32IfNull.
            DataTable dt = db.GetDataTable(query);
            return dt.ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }

        #endregion

    }
}
