/*
 * Imports mall orders and mall return orders into the ERP database and reads back the order state
 * that later sync steps need. A sale order goes through addErpOrder inside one transaction:
 * addOrderIndex writes the bill header through Gp_InsertBillIndex, addOrderDetail writes one line
 * per item through Gp_InsertSaleBill, and then the order relation is stored. A failure at any step
 * rolls the whole order back. Return orders follow the same order of steps through
 * addErpReturnedOrder. Every query shares the one IDataBase object: parameters are added to it
 * just before the call that uses them, so each call's parameters must be added right before that
 * call runs. The other methods are read queries for unsynced, cancelled, repair and detail lists,
 * plus deletion of draft bills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    /// <summary>
    /// 订单接口
    /// </summary>
    public class Order : IOrder
    {
        /// <summary> 订单单开单类型 </summary>
        public const string billtype = "11";

        /// <summary> 退货单开单类型 </summary>
        public const string returnedBilltype = "45";

        /// <summary> 赠品单开单类型 </summary>
        public const string GiveBillType = "139";

        /// <summary>
        /// 获取当前账套期间
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Reads the current accounting period from sysdata. Any failure, including a database
            // exception, is logged and becomes "0", so callers never see an exception from here.
            try
            {
                string sql = "select top 1 SubValue from sysdata where SubName='period'";

                DataTable distable = db.GetDataTable(sql);

                // No row is treated like a failure, and the header is then written with period
                // "0".
                if (distable == null || distable.Rows.Count == 0)
                    return "0";

                return distable.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                // The error is only logged. The caller cannot tell a real period "0" from a failed
                // lookup.
                var logger = LogHelper.GetLogger();
                logger.Caption = "返回Period值";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);
                return "0";
            }
        }

        /// <summary>
        /// 返回当前CargoID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public virtual string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            // Looks up the first cargo id for the warehouse. When the warehouse has no CargoType
            // row, the result falls back to "1" rather than empty.
            db.AddInParam("ktypeid",ktypeid);
            DataTable distable = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid") ;
            if (distable == null ||distable.Rows.Count==0  )
                return "1";

            return distable.Rows[0]["CargoID"].ToString();
        }


        /// <summary>
        /// 返回当前PtypeUnitID
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            // Joins the product's unit table with ptype and keeps only the row whose UnitsId
            // equals the product's baseUnitId, so the result is the base unit. Without a match it
            // returns "0".
            DataTable distable = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (distable == null || distable.Rows.Count == 0)
                return "0";

            return distable.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// Same join as GetCurrentPtypeUnitID, but matched on the product's SaleUnitId. The whole
        /// table is returned so the caller can also read Rate. It returns null instead of an empty
        /// table when there is no row.
        /// </summary>
        public virtual DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable distable = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if (distable == null || distable.Rows.Count == 0)
                return null;

            return distable;
        }

        /// <summary>
        /// 判断erp账单是否已经存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="_billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string _billType)
        {
            // A bill counts as existing when its BillCode or its explain column equals the given
            // number within that bill type. The header inserts also write the number into Explain,
            // so a bill whose code the ERP later changed is still found.
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", _billType);
            return db.GetDataTable("select billcode from BillIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType");
        }

        /// <summary>
        /// 获取账户名
        /// </summary>
        /// <param name="db"></param>
        /// <param name="_stypeid"></param>
        /// <param name="billtype"></param>
        /// <returns></returns>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            // Returns the AtypeId configured for this bill type and stype. When no BillAtype row
            // matches, it returns an empty string.
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            var dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            return dt.Rows[0]["AtypeId"].ToString();
        }

        /// <summary>
        /// Imports each order on its own and counts outcomes from addErpOrder's codes. A null or
        /// empty list returns a result with all counts at zero.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (orders == null || orders.Count == 0 )
            {
                return result;
            }
            for (int i = 0, count = orders.Count; i < count; i++)
            {
                string RetCode=addErpOrder(cfg, JobbatchId, orders[i]);
                // "1" means imported, "" means the ERP already had the bill number, and anything
                // else ("0") is a failure. For example, codes "1", "", "0", "1" give 2 successes,
                // 1 existing and 1 failure.
                switch (RetCode)
                {
                    case "1"://导入成功
                        result.successCount ++;
                        break;
                    case "":
                        result.existCount++;
                        break;
                    default://未知错误
                        result.failCount ++;
                        break;
                }
                // The event is raised for every order, but only "1" reports true. An order that
                // already existed is reported as not successful.
                callEvent(cfg, orders[i], RetCode=="1");
            }
            return result;
        }

        /// <summary>
        /// Lets addErpOrder build the bill number from the mall order id, because an empty
        /// ErpOrderNo makes addOrderIndex derive it.
        /// </summary>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            return addErpOrder(cfg, JobbatchId, order, "");

        }

        /// <summary>
        /// Runs the whole sale-order import for one order and returns "1", "" or "0" as ImportOrder
        /// and ImportWaveOrder expect. Setup lookups run before the transaction; the header,
        /// details and relation run inside it.
        /// </summary>
        public virtual string addErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            RALDALINOrderLogDal logbll = new RALDALINOrderLogDal();
            // The connection is chosen per shop. The transaction and the bound parameters all live
            // on this object.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Starts as "0" so that the exception path and the missing-config path return failure
            // without setting it again.
            string _importOrderNo = "0";
            try
            {
                // A null ERP configuration means basic settings are missing. The order is logged
                // as failed and "0" is returned before any transaction is opened.
                var erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpCfg == null)
                {
                    logbll.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)Enums.OrederImportLogState.all, "0");
                    return "0";
                }
                var uProvier = SyncFactory.GetCustomer(cfg.shopID.ToString());
                // When the mall buyer maps to an ERP business partner, both partner ids from that
                // mapping replace the configured defaults; otherwise the defaults stay.
                var btype = uProvier.GetErpBtypeByEcShopUserId(db, cfg, order);
                if (btype != null && !string.IsNullOrEmpty(btype.BtypeID))
                {
                    erpCfg.BTypeId = btype.BtypeID;
                    erpCfg.BTypeId2 = btype.BtypeID2;
                }
                // The per-order configuration is then finalised by OrderImportUtil from the mapped
                // partner, the shop config and the order itself.
                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, btype, cfg, order);

                // Keeps only the date part of createTime. For example, 14:35 on a given day
                // becomes that day at 00:00:00.000. The header uses it as BillDate and the lines
                // use it for their date parameters.
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");//时间处理


                // Everything from the header insert to the relation insert shares this
                // transaction, so a failed line also removes the header written before it.
                db.BeginTransaction();

                // Returns the new BillNumberId (1 or more), -1 when the bill number already
                // exists, or another value when the stored procedure fails.
                int result = addOrderIndex(db, cfg, erpCfg, order, ErpOrderNo);
                // Folds every result below 1, except -1, into 0. For example, -5 and 0 both take
                // the header-error branch, -1 keeps its own branch, and 37 goes to the default
                // branch as the new bill id.
                switch (result < 1 && result != -1 ? 0 : result)
                {
                    // An existing bill is rolled back without writing a log, and "" tells callers
                    // it is a duplicate rather than a failure.
                    case -1://erp已经存在单号
                        db.RollbackTransaction();
                        _importOrderNo = "";
                        break;
                    case 0://添加主表错误
                        db.RollbackTransaction();
                        logbll.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)Enums.OrederImportLogState.all, "0");
                        _importOrderNo = "0";
                        break;
                    default:
                        // The new bill id links the lines to the header. A non-empty string is the
                        // error text of the first item that failed.
                        string detailresult = addOrderDetail(db, cfg, erpCfg, result, order.orderItems, order.createTime.ToDateTimeIfNull());
                        if (!string.IsNullOrEmpty(detailresult))
                        {
                            db.RollbackTransaction();
                            logbll.addLog(cfg.shopID, JobbatchId, order, detailresult, (int)Enums.OrederImportLogState.all, "0");
                            _importOrderNo = "0";
                            break;
                        }
                        // The mall-to-ERP relation is stored in the same transaction, so a failure
                        // here also removes the bill and its lines.
                        if (!new RaldalinOrderDal().addRelation(db, cfg.shopID, order, ErpOrderNo))
                        {
                            db.RollbackTransaction();
                            logbll.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)Enums.OrederImportLogState.all, "0");
                            _importOrderNo = "0";
                            break;
                        }
                       // This is the only log call given db, and it runs before the commit.
                       logbll.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)Enums.OrederImportLogState.success, ErpOrderNo,db);

                        db.CommitTransaction();
                        _importOrderNo = "1";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception rolls back and is logged. The return value stays "0" because the
                // statements that set it to "1" are skipped.
                db.RollbackTransaction();
                logbll.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, (int)Enums.OrederImportLogState.erpExist, "0");

            }
            finally
            {
                // Runs on every path, including the early return before BeginTransaction.
                db.DestroyTransaction();
            }

            return _importOrderNo;


        }


        /// <summary>
        /// 插入订单信息到主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // Uses the number passed in (the wave import passes one) or derives one from the mall
            // order id and shop.
            string erporderno = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erporderno = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            // Stops with -1 before any parameter is bound, so a duplicate leaves no header
            // parameters on db.
            DataTable dt = ExistsBill(db, erporderno, billtype);
            if (dt != null && dt.Rows.Count != 0)
                return -1;

            string period = GetPeriod(db);
            string comment = OrderImportUtil.GetCommentStr(index, cfg);
            QPOrderIndexHelper qphelper = new QPOrderIndexHelper(cfg, erpcfg, index);
            decimal tax = 0;
            // Tax is computed only when the shop's tax mode is not none; otherwise the header
            // carries tax 0.
            if (cfg.OrderTaxType != (int)OrderTaxType.none)
            {
                tax = qphelper.GetTax(db);
            }
            // BillDate is the midnight string set by addErpOrder. The parameters below must match
            // what Gp_InsertBillIndex expects by name.
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillCode", erporderno);
            db.AddInParam("BillType", billtype);
            db.AddInParam("Comment", comment);
            db.AddInParam("AtypeId", "");
            db.AddInParam("Ptypeid", "");
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("KtypeId", erpcfg.KTypeId);
            db.AddInParam("KtypeId2", "");
            // The header goes in with IfCheck "f" and Draft 1. GetUnSyncList and
            // GetEshopOrderDetailItem only read bills with ifcheck 't' and draft 0, so the bill
            // shows up there only after those columns change in the ERP.
            db.AddInParam("IfCheck", "f");
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("TotalMoney", qphelper.totalmoney);
            db.AddInParam("TotalQty", qphelper.itemsQty);
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("Tax", tax);
            db.AddInParam("szPeriod", period);
            db.AddInParam("Explain", erporderno);
            db.AddInParam("Draft", 1);
            db.AddInParam("RedWord", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // A VIP card id of zero or below is sent as -1.
            db.AddInParam("VipCardID", erpcfg.VipCardID <= 0 ? -1 : erpcfg.VipCardID);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("repairtype", 0);
            // Every date field the sale bill does not use gets the same far-future value instead
            // of null.
            db.AddInParam("bespokedate", "9999-12-31 23:59:59.997");
            db.AddInParam("receptiondate", "9999-12-31 23:59:59.997");
            db.AddInParam("completedate", "9999-12-31 23:59:59.997");
            db.AddInParam("infactorydate", "9999-12-31 23:59:59.997");
            db.AddInParam("factcompletedate", "9999-12-31 23:59:59.997");
            db.AddInParam("balancedate", "9999-12-31 23:59:59.997");
            db.AddInParam("billstate", 1);
            db.AddInParam("BackTypeId", 0);
            db.AddInParam("intendingtalkbackdate", "9999-12-31 23:59:59.997");
            db.AddInParam("istalkbackover", 0);
            db.AddInParam("ifmulaccount", 0);
            db.AddInParam("vipczmoney", 0);
            db.AddInParam("otherinouttype", -1);
            db.AddInParam("czbeforetimes", 0);
            db.AddInParam("PosBillType", 0);
            db.AddInParam("TransportId", "");
            db.AddInParam("IsFreightMoney", 0);
            db.AddInParam("FreightAddr", "");
            db.AddInParam("FreightPerson", "");
            db.AddInParam("FreightTel", "");
            db.AddInParam("ShareMode", 0);
            db.AddInParam("NextMaintainDate", null);
            db.AddInParam("IntegralExchangeTotal", 0);
            db.AddInParam("totalCoupInMoney", 0);
            // Both the original total and the charged total are qphelper.totalmoney, and the
            // helper's fee goes in as the preference (discount) money.
            db.AddInParam("originalartotal", qphelper.totalmoney);
            db.AddInParam("preferencemoney", qphelper.fee);
            // The TEL column carries the delivery company name and WayBillCode carries the
            // waybill. GetUnSyncList reads them back as erpTEL and erpWaybillcode.
            db.AddInParam("TEL", index.dlyCorpName);
            db.AddInParam("WayBillCode", index.waybill);
            db.AddInParam("KTypeID3", "");
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            // The bill number is also written to UF5 and Audit_explain. The return-order header
            // writes only Audit_explain.
            db.AddInParam("UF5", erporderno);
            db.AddInParam("Audit_explain", erporderno);
            // The procedure's return value is the new BillNumberId or an error code, and
            // addErpOrder reads it through GetReturnValue.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            return db.GetReturnValue<int>();
        }

        /// <summary>
        /// 插入订单信息到支付信息表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public virtual string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            //去掉历史交易
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                // Returns null both when the order's payment should not be imported and on
                // success. A non-null result is always an error message.
                return null;
            }
            //取得商城账户
            QPABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);

            // First stores the paid amount (finalFee) as the header's received money.
            db.AddInParam("BillNumberId", indexId);
            db.AddInParam("TotalInMoney", order.finalFee);
            string sql = "update  BillIndex set TotalInMoney=@TotalInMoney where BillNumberId=@BillNumberId";
            bool result = db.ExecSQL(sql);
            if (!result)
            {
                return "导入订单主表收款金额出错!";
            }
            // The update's parameters are cleared so the payment-row procedure gets only its own
            // set.
            db.ClearParam();
            db.AddInParam("BillNumberID", indexId);
            // An empty account id falls back to 1, and the sale bill type "11" is parsed to the
            // integer 11.
            db.AddInParam("atypeid", erpcfg.AtypeId.ToInt32IfNullOrEmpty(1));
            db.AddInParam("Total", order.finalFee.ToDecimalIfNull());
            db.AddInParam("comment", "");
            db.AddInParam("vipcardid", null);
            db.AddInParam("NTotalMoney", order.finalFee.ToDecimalIfNull());
            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);
            db.AddInParam("billtype", billtype.ToInt32IfNullOrEmpty(11));
            db.AddInParam("yhtype", 0);
            db.AddInParam("couponcode", "");
            db.AddInParam("viptotal", 0);
            // The procedure's outcome is not checked; the method returns null either way.
            db.ExecProc("Gp_InsertMultAtype");

            return null;

        }

        public virtual string detailSql
        {
            get
            {
                return @"INSERT  INTO SaleBill
                                            ( billNumberID,
                                            ptypeid,
                                            qty,
                                            SalePrice,
                                            Discount,
                                            DiscountPrice,
                                            costprice,
                                            total,
                                            TaxPrice,
                                            TaxTotal,
                                            Comment,
                                            OrderID,
                                            IsUnit2,
                                            InputCostPrice,
                                            GoodsOrder,
                                            BackQty,
                                            GoodsCostPrice,
                                            GoodsCostTotal,
                                            SaleTotal,
                                            Tax,
                                            KTypeID,
                                            Stypeid,
                                            ShareFee,
                                            OutFactoryDate )
                                    VALUES  ( @billNumberID,
                                              @ptypeid,
                                              @qty,
                                              @SalePrice,
                                              @Discount,
                                              @DiscountPrice,
                                              @costprice,
                                              @total,
                                              @TaxPrice,
                                              @TaxTotal,
                                              @Comment,
                                              @OrderID,
                                              @IsUnit2,
                                              @InputCostPrice,
                                              @GoodsOrder,
                                              @BackQty,
                                              @GoodsCostPrice,
                                              @GoodsCostTotal,
                                              @SaleTotal,
                                              @Tax,
                                              @KTypeID,
                                              @Stypeid,
                                              @ShareFee,
                                              @OutFactoryDate)";
            }
        }

        /// <summary>
        /// 新增订单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {


            // Loads the product mappings for every SKU of the order in one call; the loop below
            // then matches each line by EcShopSkuID.
            var ptypeList = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details).ptype.ToEntitiyList<PtypeInfo>();
            // The shop setting that decides whether a line may be booked in the product's second
            // unit.
            Boolean match = OrderImportUtil.isMatchUnit(cfg);

            // The warehouses for the order's lines are resolved once. Cargo spaces are then loaded
            // for those warehouses and separately for the default warehouse, so the fallback below
            // needs no extra query.
            var ktypelist = OrderImportUtil.GetKTypeList(db, cfg, details);
            var cargoList = GetCurrentCargos(db, ktypelist.Select(k => k.ERPType), ptypeList.Select(p => p.PtypeID));
            var defaultCargoList = GetCurrentCargos(db, new List<string> { erpcfg.KTypeId }, ptypeList.Select(p => p.PtypeID));

            for (int i = 0, icount = details.Count; i < icount; i++)
            {
                // Lines are processed in list order. The first line that fails returns its message
                // at once; lines already inserted are undone by the caller's rollback.
                var ptype = ptypeList.Find(x => x.EcShopSkuID == details[i].skuId);

                if (ptype == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // A mapping row whose PtypeID is empty counts as a product not found in the ERP,
                // which is a different message from a missing mapping.
                string ptypeid = ptype.PtypeID;
                if (string.IsNullOrEmpty(ptypeid))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                #region 金额计算
                //计算金额
                var taxHelper = new QPOrderTaxHelper(details[i], ptype, cfg);

                #endregion
                #region 传参
                // Prices, discount, totals, tax and remark all come from the QPOrderTaxHelper
                // built for this line, product and config.
                db.AddInParam("BillNumberId", indexId);
                db.AddInParam("PTypeID", ptypeid);
                db.AddInParam("Qty", details[i].qty);
                // warrantydate carries the bill date here; a separate WarrantyDate computed from
                // the product's warranty period is added further down.
                db.AddInParam("warrantydate", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("SalePrice", taxHelper.Price);
                db.AddInParam("Discount", taxHelper.disCount);
                db.AddInParam("DiscountPrice", taxHelper.disPrice);
                db.AddInParam("Jobnumber", "");
                db.AddInParam("Total", taxHelper.disMoney);
                db.AddInParam("OutFactoryDate", BillDate.ToString("yyyy-MM-dd 00:00:00"));
                db.AddInParam("TaxPrice", taxHelper.TaxedPrice);
                db.AddInParam("TaxTotal", taxHelper.TaxedMoney);
                db.AddInParam("Comment", taxHelper.remark);
                db.AddInParam("OrderID", -1);
                if (match)
                {
                    // With unit matching on, the second unit is used only when the item's maxUnit
                    // equals Unit2 and not Unit1. For example, Unit1 "A", Unit2 "B" and maxUnit
                    // "B" give 1, while maxUnit "A" gives 0.
                    db.AddInParam("intisUnitTow", ptype.Unit1 != details[i].maxUnit && ptype.Unit2 == details[i].maxUnit ? 1 : 0);
                }
                else
                {
                    db.AddInParam("intisUnitTow", 0);
                }

                db.AddInParam("Serial", "");
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsNumber", "");
                db.AddInParam("ProduceDate", "");
                db.AddInParam("ValidDate", "");
                db.AddInParam("GoodsBTypeID", "");
                db.AddInParam("GoodsCostPrice", -1);
                db.AddInParam("HandZeroCost", 0);

                db.AddInParam("Tax", taxHelper.tax);
                db.AddInParam("SaleTotal", taxHelper.Money);


                // Picks the ERP warehouse for this line from the item's mall StorageId, using the
                // resolved list and the order's configuration.
                var ktypeId= OrderImportUtil.GetKType(cfg, erpcfg, ktypelist, details[i].StorageId);
                // First looks for a cargo space of this product in the line's warehouse, then in
                // the configured default warehouse.
                var cargo = cargoList.FirstOrDefault(c => c.PTypeID == ptype.PtypeID && c.KTypeID == ktypeId);
                if (cargo == null)
                {
                    cargo = defaultCargoList.FirstOrDefault(c => c.PTypeID == ptype.PtypeID && c.KTypeID == erpcfg.KTypeId);
                }
                // With no cargo space in either warehouse, an empty name is sent.
                db.AddInParam("CargoSpace", cargo?.FullName ?? "");
                db.AddInParam("KTypeID", ktypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                

                string warrantyDate = null;
                // A warranty of "0" leaves WarrantyDate null. Otherwise WarrantyP chooses the
                // unit: "0" years, "1" months, "2" days. The date counts from the current time,
                // not the bill date. For example, Warranty "6" with WarrantyP "1" gives today plus
                // six months at 00:00:00. Any other WarrantyP also leaves it null.
                if (ptype.Warranty != "0")
                {
                    switch (ptype.WarrantyP)
                    {
                        case "0":
                            warrantyDate = DateTime.Now.AddYears(ptype.Warranty.ToInt32IfNull()).ToString("yyyy-MM-dd 00:00:00");
                            break;
                        case "1":
                            warrantyDate = DateTime.Now.AddMonths(ptype.Warranty.ToInt32IfNull()).ToString("yyyy-MM-dd 00:00:00");
                            break;
                        case "2":
                            warrantyDate = DateTime.Now.AddDays(ptype.Warranty.ToInt32IfNull()).ToString("yyyy-MM-dd 00:00:00");
                            break;
                        default:
                            break;
                    }
                }
                db.AddInParam("WarrantyDate", warrantyDate);
                #endregion
                db.AddInParam("QuoteOrAskPriceBillnumberid", -1);

                try
                {
                    // The database exception is replaced by a message naming the SKU, which
                    // addErpOrder writes to the log before rolling back.
                    db.ExecProc("Gp_InsertSaleBill");
                }
                catch (Exception)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }

            // An empty string means every line was inserted.
            return "";
        }


        /// <summary>
        /// 默认订单明细运费.由商城系统传递
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // Nothing is written, and success ("") is returned, when the shop has no extended
            // config, its dlyFeePrec is empty, or the freight fee is zero or negative.
            decimal fee = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || fee <= decimal.Zero)
            {
                return "";
            }

            //获取基本单位
            string unitId = GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            // The freight product's sale unit sets the multi-unit fields. Without one, the base
            // unit with quantity 1 and rate 1 is used.
            var mDt = GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            string mUnitId = "0", mQty = "1", mUnitRate = "1";
            if (mDt == null || mDt.Rows.Count == 0)
            {
                mUnitId = unitId;
                mQty = "1";
                mUnitRate = "1";
            }
            else
            {
                mUnitId = mDt.Rows[0]["unitsid"].ToString();
                // The quantity in the sale unit is 1 divided by the unit's rate, formatted with
                // two decimals. For example, rate 4 gives "0.25".
                mQty = ("1".ToDecimal() / decimal.Parse(mDt.Rows[0]["rate"].ToString())).ToString("0.00", "", 0);
                mUnitRate = mDt.Rows[0]["rate"].ToString();
            }
            #region 传参
            db.AddInParam("MUnitID", mUnitId);
            db.AddInParam("MQty", mQty);
            db.AddInParam("MUnitRate", mUnitRate);

            db.AddInParam("billNumberID", indexId);
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            db.AddInParam("qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("costprice", 0);
            db.AddInParam("goodsno", 0);
            // Freight is booked without tax, so the taxed price and taxed total both equal the
            // fee, and Tax is "0".
            decimal rate = decimal.Zero;
            decimal ratefee = decimal.Zero;
            #region 默认运费不含税
            string Tax = "0";
            rate = fee;
            ratefee = fee;
            #endregion

            db.AddInParam("TaxMoney", 0);
            db.AddInParam("NTaxMoney", 0);
            db.AddInParam("total", fee);
            db.AddInParam("DiscountPrice", fee);
            db.AddInParam("SalePrice", fee);
            db.AddInParam("NSalePrice", fee);
            db.AddInParam("NSaleTotal", fee);
            db.AddInParam("NDiscountPrice", fee);
            db.AddInParam("NTotal", fee);
            //不含税处理


            db.AddInParam("NTaxPrice", rate);
            db.AddInParam("NTaxTotal", ratefee);



            db.AddInParam("MSalePrice", fee);
            db.AddInParam("MDiscountPrice", fee);
            db.AddInParam("MTaxPrice", rate);
            db.AddInParam("CurMSalePrice", fee);
            db.AddInParam("CurMDiscountPrice", fee);
            db.AddInParam("CurMTaxPrice", fee);

            db.AddInParam("TaxPrice", rate);
            db.AddInParam("TaxTotal", ratefee);
            db.AddInParam("SaleTotal", fee);
            db.AddInParam("Comment", "");
            db.AddInParam("OrderID", -1);
            db.AddInParam("IsUnit2", 0);
            db.AddInParam("InputCostPrice", 0);
            db.AddInParam("GoodsOrder", -1);
            db.AddInParam("BackQty", 0);
            db.AddInParam("GoodsCostPrice", -1);
            db.AddInParam("GoodsCostTotal", 0);
            db.AddInParam("Tax", Tax);
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("Stypeid", erpcfg.STypeId);
            db.AddInParam("ShareFee", 0);
            // Unlike the item lines, which use the bill date, the freight line's factory date is
            // the current time.
            db.AddInParam("OutFactoryDate", DateTime.Now);
            db.AddInParam("ItemID", 0);
            db.AddInParam("IsCombined", 0);
            db.AddInParam("CargoID", erpcfg.CargoID);
            db.AddInParam("UnitID", unitId);

            db.AddInParam("IsGift", "0");

            #endregion


            // Freight goes through the detailSql insert rather than a stored procedure. A false
            // result becomes the freight error message.
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }

        /// <summary>
        /// 取订单备注限制字节数
        /// </summary>
        public virtual string SubOrderCommentLength(string comment, int length)
        {
            //备注
            string tmp = Encoding.Default.GetByteCount(comment) > length ? Encoding.Default.GetString(Encoding.Default.GetBytes(comment), 0, length) : comment;
            // When the comment is longer than the limit in Encoding.Default bytes, the first
            // `length` bytes are decoded and the last character of that text is dropped. This also
            // removes a partial character when the cut falls inside a multi-byte character. For
            // example, a 300-byte comment with limit 250 keeps at most 250 bytes' worth minus one
            // character. Shorter comments are returned as they are.
            if (Encoding.Default.GetByteCount(comment) > length)
            {
                return tmp.Substring(0, tmp.Length - 1);
            }
            return tmp;
        }

        public string AddGiveBill(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order)
        {
            var gift = order.orderItems.Where(q => q.productType == "1").ToList();
            if (gift != null)
            {
                var cnt = gift.Count;
            }
            return "";
        }

        /// <summary>
        /// Re-imports one order named by an import log entry. The order is fetched again from the
        /// mall API by its id, so the ERP gets the mall's current data rather than the logged copy.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            var model = logDal.GetModel(db, logId, cfg.shopID);
            if (model == null)
                return "日志不存在";
            var api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> apiParam = new Dictionary<string, string>();
            apiParam["orderID"] = model.OrderId;
            // Per the comment on this line, "2" selects the payment time as the time filter.
            apiParam["timeType"] = "2";//支付时间

            var ret = api.OrderGetAll(apiParam);
            // No response, a non-zero code or no orders all end as "商城订单已不存在". The failure event
            // is raised only when the response still carries an order to report.
            if (ret == null || ret.code != 0 || ret.result.orders.Count == 0)
            {
                if (ret != null && ret.result != null && ret.result.orders != null && ret.result.orders.Count > 0)
                    callEvent(cfg, ret.result.orders[0], false);
                return "商城订单已不存在";
            }

            // Batch id 0 marks a re-import from a log rather than a scheduled batch.
            var erpOrc = this.addErpOrder(cfg, 0, ret.result.orders[0]);
            // "" (bill already in the ERP) is treated as success here, so the log is closed even
            // when nothing new was written.
            if (erpOrc != "1" && erpOrc != "")
            {
                callEvent(cfg, ret.result.orders[0], false);
                return "导入失败";
            }

            // Sets the log entry's state to 1 for this order and shop.
            logDal.UpdateState(db, logId, 1, model.OrderId, cfg.shopID.ToString());
            callEvent(cfg, ret.result.orders[0], true);

            // "0" is the success reply of this method, unlike addErpOrder where "0" means failure.
            return "0";
        }

        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // The first result set lists the lines of this order's audited, posted, non-red sale
            // bills (found by code or explain) whose products map to mall SKUs still waiting for
            // ERP quantity, with IsGift and itemID fixed at 0.
            var sql = @"
                        select 
                        a.PtypeId,a.Qty,b.typeId,q.EcShopSkuID,0 as IsGift,q.OwnerID,0 as itemID
                        from salebill a
                        left join ptype b on  a.PtypeId=b.typeId
                        left join RaldalinProductRelations q on b.rec=q.ErpProductID  and q.shopID=@shopID
                        where  b.rec=q.ErpProductID  and 
                        a.BillNumberId in(
                        select BillNumberId from BillIndex where (BillCode=@erpBillcode or explain=@erpBillcode) and ifcheck='t' and BillType=11 and redword=0 and draft=0
                        )
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID);";

            // The second result set holds the mall order's own items whose ERP quantity is still
            // below the ordered quantity, sorted by itemID then goodsType. OrderCallBackUtil
            // merges the two sets into the returned table.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            DataSet ds = db.GetDataSet(sql);
            return OrderCallBackUtil.GetOrderItems(new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            });


        }

        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Lists mall orders with issync 0 or 2 whose ERP sale bill (matched by code or
            // explain) is audited, posted and not red. The ERP warehouse is translated through
            // Stock.rec to the mall storage id, and 0 is used when no mapping exists.
            string sql =
                @" select a.orderID,a.erpOrderNo,a.issync,b.waybillcode as erpWaybillcode,b.TEL as erpTEL,b.ktypeid as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.rec and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
                            left join billindex b on (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain)
                            left join stock  k  on k.typeId=b.ktypeid
                            where (a.issync=0 or a.issync=2) and b.ifcheck='t' and b.BillType=11 and b.redword=0 and b.draft=0  and a.shopId='" + shopId + "'";
            // The statement binds no parameters; the shop id is written into the SQL text.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        /// 公用订单导入方法
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        public override ImportOrderResult ImportWaveOrder(RaldalinConfig cfg, OrderIndexResult order)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            // Counts the records already kept for this mall order in this shop; the count makes
            // the wave bill number unique.
            var total = new RaldalinOrderDal().Count(db, cfg.shopID, order.orderID);


            // The number is built from "orderID_count". For example, order "A100" with 2 earlier
            // records uses "A100_2", so each wave of the same order passes the duplicate check
            // with a new number.
            string erpordernoWave = OrderImportUtil.getErpNumber(string.Format("{0}_{1}", order.orderID, total), cfg.shopID);
            var RetCode = addErpOrder(cfg, 0, order, erpordernoWave);

            var Result = new ImportOrderResult();
            // Maps the single import code into counts the same way ImportOrder does.
            switch (RetCode)
            {
                case "1"://导入成功
                    Result.successCount++;
                    break;
                case "":
                    Result.existCount++;
                    break;
                default://未知错误
                    Result.failCount++;
                    break;
            }
            return Result;
        }


        public override string ImportReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, List<returnedOrderListResult> returnedOrders)
        {
            // An empty list returns a message and does not update any job batch.
            if (returnedOrders == null || returnedOrders.Count == 0)
            {
                return "退货单列表为空信息为空";
            }
            int EnableImportCount = 0;

            for (int i = 0, count = returnedOrders.Count; i < count; i++)
            {
                // Only "1" counts as imported. Duplicates, failures and exceptions all return "0"
                // and count as failures.
                if (addErpReturnedOrder(raldalinConfig, JobbatchId, returnedOrders[i]) == "1")
                    EnableImportCount++;
            }
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            // Writes both counts to the job batch. For example, 5 returns with 3 imported store 3
            // and 2.
            new RaldalinReturnedOrderDal().UpdateJobBatch(db, JobbatchId, EnableImportCount, returnedOrders.Count - EnableImportCount, raldalinConfig.shopID);
            return "1";
        }


        ///<summary>
        /// 导入退货单到erp系统
        ///</summary>
        ///<param name="raldalinConfig"></param>
        ///<param name="JobbatchId"></param>
        ///<param name="returnedOrder"></param>
        ///<returns></returns>
        private string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Unlike the sale path, the transaction starts before the config lookup, so the
            // missing-config branch must roll back before it returns.
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                db.BeginTransaction();
                var cfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (cfg == null)
                {
                    db.RollbackTransaction();
                    new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)Enums.OrederImportLogState.all);
                    return "0";
                }

                var uProvier = SyncFactory.GetConfig(raldalinConfig.shopID.ToString());
                // The buyer's ERP partner replaces the configured default only when the mapping
                // exists and has a non-empty BtypeID.
                var btype = uProvier.GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
   
                var _btypeId = btype == null || string.IsNullOrEmpty(btype.BtypeID) ? cfg.BTypeId : btype.BtypeID;
                cfg.BTypeId = _btypeId;

                var stype = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpStypeByEcShopStorageId(db, raldalinConfig.shopID, returnedOrder.warehouseId);
                // A mapped warehouse overrides the stype and the storage only where the mapping
                // has a non-empty StypeID and KtypeID.
                if (stype != null)
                {
                    if (!string.IsNullOrEmpty(stype.StypeID))
                    {
                        cfg.STypeId = stype.StypeID;
                    }
                    if (!string.IsNullOrEmpty(stype.KtypeID))
                    {
                        cfg.KTypeId = stype.KtypeID;
                    }
                }
          
                // Keeps only the date as "yyyy-MM-dd". A missing createTime falls back to today.
                // The header and line dates both come from this value.
                returnedOrder.createTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"); ;//时间处理

                int result = addReturnedOrderIndex(db, raldalinConfig, cfg, returnedOrder);

                // Same folding as for sale orders: below 1 except -1 becomes 0, and 1 or more is
                // the new bill id.
                switch (result < 1 && result != -1 ? 0 : result)
                {
                    // A duplicate return bill is logged as erpExist and returns "0", so
                    // ImportReturnedOrder counts it as a failure.
                    case -1://erp已经存在单号
                        db.RollbackTransaction();
                        new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", (int)Enums.OrederImportLogState.erpExist);
                        return "0";
                    case 0://添加主表错误
                        db.RollbackTransaction();
                        new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", (int)Enums.OrederImportLogState.mainError);
                        return "0";
                    default:
                        // A non-empty detail result names the first SKU that failed; the rollback
                        // also removes the header.
                        string detailresult = addReturnedOrderDetail(db, raldalinConfig, cfg, result, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull());
                        if (!string.IsNullOrEmpty(detailresult))
                        {
                            db.RollbackTransaction();
                            new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + detailresult, (int)Enums.OrederImportLogState.detailError);
                            return "0";
                        }
                        //中间表
                        if (!new RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                        {
                            db.RollbackTransaction();
                            new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", (int)Enums.OrederImportLogState.middleTableError);
                            return "0";
                        }
                        // The success log is written before the commit and is not given db.
                        new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", (int)Enums.OrederImportLogState.success);
                        db.CommitTransaction();
                        return "1";
                }
            }
            catch (Exception ex)
            {
                // Any exception rolls back, is logged with the exception state, and falls through
                // to return "0".
                db.RollbackTransaction();
                new RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, (int)Enums.OrederImportLogState.exception);
            }

            return "0";
        }

        /// <summary>
        /// 插入退货单到主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // Return bills get their own number from the mall return id, which is checked under
            // the return bill type.
            string erporderno = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);

            DataTable dt = ExistsBill(db, erporderno, returnedBilltype);
            if (dt != null && dt.Rows.Count != 0)
                return -1;
            string period = GetPeriod(db);

            QPOrderIndexHelper qphelper = new QPOrderIndexHelper();
            // Tax is always computed for returns, using a helper built without order data,
            // regardless of the shop's tax mode.
            decimal tax = qphelper.GetTax(db);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillCode", erporderno);
            db.AddInParam("BillType", returnedBilltype);
            string comment = SaleReturnUtil.GetCommentStr(index, cfg);
            // The comment is cut to 250 bytes by SubOrderCommentLength before it is bound.
            db.AddInParam("Comment", SubOrderCommentLength(comment, 250));
            db.AddInParam("AtypeId", "");
            db.AddInParam("Ptypeid", "");
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("KtypeId", erpcfg.KTypeId);
            db.AddInParam("KtypeId2", "");
            db.AddInParam("IfCheck", "f");
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("TotalMoney", index.returnedFee);
            // Total quantity sums returnedQty only over items whose returnedItemID is not "0". For
            // example, items with ids "0", "7" and "8" and quantities 1, 2 and 3 give 5.
            db.AddInParam("TotalQty", index.returnedItems.Where(x => x.returnedItemID != "0").Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("Tax", tax);
            db.AddInParam("szPeriod", period);
            db.AddInParam("Explain", erporderno);
            db.AddInParam("Draft", 1);
            db.AddInParam("RedWord", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("VipCardID", erpcfg.VipCardID <= 0 ? -1 : erpcfg.VipCardID);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("repairtype", 0);
            db.AddInParam("bespokedate", "9999-12-31 23:59:59.997");
            db.AddInParam("receptiondate", "9999-12-31 23:59:59.997");
            db.AddInParam("completedate", "9999-12-31 23:59:59.997");
            db.AddInParam("infactorydate", "9999-12-31 23:59:59.997");
            db.AddInParam("factcompletedate", "9999-12-31 23:59:59.997");
            db.AddInParam("balancedate", "9999-12-31 23:59:59.997");
            db.AddInParam("billstate", 1);
            db.AddInParam("BackTypeId", 0);
            db.AddInParam("intendingtalkbackdate", "9999-12-31 23:59:59.997");
            db.AddInParam("istalkbackover", 0);
            db.AddInParam("ifmulaccount", 0);
            db.AddInParam("vipczmoney", 0);
            db.AddInParam("otherinouttype", -1);
            db.AddInParam("czbeforetimes", 0);
            db.AddInParam("PosBillType", 0);
            db.AddInParam("TransportId", "");
            db.AddInParam("IsFreightMoney", 0);
            db.AddInParam("FreightAddr", "");
            db.AddInParam("FreightPerson", "");
            db.AddInParam("FreightTel", "");
            db.AddInParam("ShareMode", 0);
            db.AddInParam("NextMaintainDate", null);
            db.AddInParam("IntegralExchangeTotal", 0);
            db.AddInParam("totalCoupInMoney", 0);
            db.AddInParam("originalartotal", index.returnedFee);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("TEL", "");
            db.AddInParam("WayBillCode", "");
            db.AddInParam("KTypeID3", "");
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            // The return header gets the number in Audit_explain but, unlike the sale header, no
            // UF5 parameter.
            db.AddInParam("Audit_explain", erporderno);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            return db.GetReturnValue<int>();
        }

        /// <summary>
        /// 插入退货单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        private string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<returnedItemsResult> details, DateTime BillDate)
        {
            // Each item resolves its product separately through the product provider, using the
            // SKU and its owner id.
            for (int i = 0, count = details.Count; i < count; i++)
            {
                string ptypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                // An empty id, "-1" or "-2" all count as an unmapped product and stop the import
                // at that item.
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                //添加明细

                #region 传参
                db.AddInParam("BillNumberId", indexId);
                db.AddInParam("PTypeID", ptypeid);
                db.AddInParam("Qty", details[i].returnedQty);
                db.AddInParam("SalePrice", details[i].returnedPrice);
                // Return lines carry no discount: the price and the discount price are both
                // returnedPrice, and the taxed values equal the untaxed ones with tax 0.
                db.AddInParam("Discount", 1);
                db.AddInParam("DiscountPrice", details[i].returnedPrice);
                db.AddInParam("JobNo", "");
                db.AddInParam("Total", details[i].returnedTotal);
                db.AddInParam("MakeDate", BillDate.ToString("yyyy-MM-dd 00:00:00"));
                db.AddInParam("TaxPrice", details[i].returnedPrice);
                db.AddInParam("TaxTotal", details[i].returnedTotal);
                db.AddInParam("Comment", "");
                db.AddInParam("intisUnit2", 0);
                db.AddInParam("Serial", "");
                db.AddInParam("OldID", "");
                db.AddInParam("GoodsNumber", "");
                db.AddInParam("ProduceDate", "");
                db.AddInParam("ValidDate", "");
                db.AddInParam("GoodsBTypeID", "");
                db.AddInParam("GoodsCostPrice", -1);
                db.AddInParam("HandZeroCost", 0);

                db.AddInParam("Tax", 0);
                db.AddInParam("SaleTotal", details[i].returnedTotal);
                db.AddInParam("CargoSpace", "");
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                #endregion

                try
                {
                    // The procedure's exception becomes a message naming the SKU; the caller rolls
                    // back and logs it.
                    db.ExecProc("Gp_InsertSaleBackBill");
                }
                catch (Exception)
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }

            return "";
        }


        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            // Picks return records with issync 0 whose ERP bill is audited. Unlike the sale
            // queries, the bill is matched on BillCode only. The ERP warehouse is mapped to the
            // mall storage id, with 0 when unmapped.
            string sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,a.issync,
                            isnull((select ecshopStorageID from RaldalinStorageRelations where shopId=@shopID and ErpStorageID=
                            (select rec from Stock where typeid=b.ktypeid)),0) as returnStorageID    
                            from  RaldalinNewReturnedOrder a 
                            left join BillIndex b on a.erpReturnedOrderID=b.BillCode
                            where a.issync=0 and b.ifcheck='t' and a.shopId=@shopID";
            // The shop id is bound as text and used in both the storage subquery and the outer
            // filter.
            db.AddInParam("shopID", cfg.shopID.ToString());
            return db.GetDataTable(sql).ToEntitiyList<RaldalinReturnedOrder>();

        }

        /// <summary>
        /// 获取作废列表
        /// </summary>
        public override List<RaldalinNewOrder> GetCancelList(IDataBase db, RaldalinConfig cfg, Dictionary<string, string> param, int pageSize, int pageCurrent, out int rowCount, out int pageCount)
        {
            // Out parameters must be assigned before use; GetResultToTable overwrites both values
            // with the real counts.
            rowCount = 1;
            pageCount = 1;

            // Built through db's paged query builder: cancelled orders of the shop, newest
            // updateTime first, with the ERP bill's draft flag as Erpdraft.
            db.AddSelect(@"RaldalinNewOrder a 
                            left join BillIndex b on a.erpOrderNo = b.Billcode", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", cfg.shopID.ToString());
            db.PageSize = pageSize;
            db.SortColumnNames = "a.updateTime desc";
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
        }

        public override PageResult<List<RaldalinNewOrder>> GetCancelList(IDataBase db, QueryPageParam query)
        {

            // Both a null query and a shop id of zero or below throw ArgumentNullException.
            if (query == null || query.shopId <= 0)
            {
                throw new ArgumentNullException("query");
            }

            db.AddSelect(@"RaldalinNewOrder a 
                            left join BillIndex b on a.erpOrderNo = b.Billcode", "");
            db.ColumnNames = "a.orderID,a.erpOrderNo,a.issync,a.finalFee,a.dlyfee,b.draft as Erpdraft ";
            db.AddInWhere("a.isCancel", "1");
            db.AddInWhere("a.shopId", query.shopId.ToString());
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // A keyword adds a filter on orderID through AddInWhere, in the same way as the
                // fixed filters.
                db.AddInWhere("a.orderID",query.keyword);
            }
            db.PageSize = query.pageSize;
            db.SortColumnNames = "a.updateTime desc";

            int rowCount;
            int pageCount;
            var data= db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<RaldalinNewOrder>();
            return new PageResult<List<RaldalinNewOrder>>()
            {
                data = data,
                pageCount = pageCount,
                pageSize = query.pageSize,
                rowCount = rowCount
            };
        }

        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // Looks for the mall order only while it is not yet cancelled and its ERP bill is
            // still a draft; the shop id is written into the SQL text.
            string sql = @"select a.orderID,a.erpOrderNo,issync,b.draft,b.billNumberID
                            from RaldalinNewOrder a
                            left join BillIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.draft=1 and a.shopId = '" + cfg.shopID.ToString() + "' and a.orderID=@orderID";
            db.AddInParam("orderID", order.orderID);
            // A bill-type condition is also registered on db through AddInWhere, separately from
            // the SQL text passed to GetDataRow.
            db.AddInWhere("b.billtype", billtype);
            var dr = db.GetDataRow(sql);
            // No matching row, meaning no draft bill, is treated as success.
            if (dr == null)
            {
                return true;
            }

            // Only a draft bill is deleted, through Web_BatchDelBill with its BillNumberId. A
            // failure in the procedure is thrown to the caller.
            if (dr["draft"].ToBoolean(false))
            {
                //作废草稿单据
                try
                {
                    db.AddInParam("nBillIds", dr["billNumberID"].ToString());
                    db.ExecProc("Web_BatchDelBill");
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                return true;
            }
            // Every path that does not throw returns true.
            return true;
        }

        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // The same draft-bill selection as delErpOrder, for all non-cancelled orders of the
            // shop, with the bill type again registered through AddInWhere.
            string sql = @"select a.orderID,a.erpOrderNo,a.issync,b.draft,b.BillNumberId
                            from RaldalinNewOrder a
                            left join BillIndex b on a.erpOrderNo = b.Billcode
                            where  a.isCancel = 0 and b.draft=1  and a.shopId = '" + cfg.shopID.ToString() + "'";

            db.AddInWhere("b.BillType", billtype);
            return db.GetDataTable(sql);
        }

        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // Always returns an empty list, whatever ids are passed.
            return new List<RaldalinNewOrder>();
        }

        public override List<RaldalinNewOrder> GetRepairList(IDataBase db, int shopId)
        {
            // Both repair lists pass the shop's import order state to their stored procedure; only
            // the procedure name differs.
            var orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc("Raldalin_GetExOrderRepairList").ToEntitiyList<RaldalinNewOrder>();
        }

        public override List<RaldalinNewOrder> GetRepairSaleOrderList(IDataBase db, int shopId)
        {
            var orderState = OrderImportUtil.GetImportOrderState(db, shopId);
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderState", orderState);
            return db.GetDataTableByProc("Raldalin_GetOrderRepairList").ToEntitiyList<RaldalinNewOrder>();
        }
        public virtual List<CargoSpaceModel> GetCurrentCargos(IDataBase db,IEnumerable<string> ktypeids, IEnumerable<string> ptypeids)
        {
            // Returns every cargo space whose warehouse is in one list and whose product is in the
            // other, after removing duplicates from both lists. The rows can pair any warehouse
            // with any product, so callers still match each warehouse and product pair themselves.
            return db.GetDataTable("select * from CargoSpace where KtypeID in ("+ktypeids.Distinct().ToJoinSqlString()+") and ptypeid in ("+ptypeids.Distinct().ToJoinSqlString()+")")
                .ToEntitiyList<CargoSpaceModel>();
        }
    }
}
