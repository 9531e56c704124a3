/*
 * Imports shop orders into the ERP order tables and answers later sync queries against those
 * tables. ImportOrder sends each order through AddErpOrder under MutexHelper. AddErpOrder opens
 * one transaction and builds the bill in order: it resolves the ERP config and customer, inserts
 * the OrderIndex header, adds optional Custom_BillIndex fields, adds one OrderBill row per item
 * and an optional freight row, then records the relation and commits. Any failed step rolls the
 * whole bill back. Results come back as "1" (imported), "" (bill already present) or "0" (failed).
 * Each query's parameters are added to the shared db object just before the statement that uses
 * them, so the AddInParam calls must stay next to their SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.SDK;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Extends;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// Order importer and sync-query provider for the A8 ERP tables. Every member works through the
    /// IDataBase passed in or opened per shop, and none of them keeps instance state.
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// Stamped as BillType on every OrderIndex header and Custom_BillIndex row this class
        /// writes. It also filters the existence checks, the cancel and stop lists, and the
        /// GP_Deal_OrderQTY call.
        /// </summary>
        public const string Billtype = "300";

        /// <summary>
        /// Imports each order on its own and tallies the outcome strings from AddErpOrder. A null
        /// or empty list returns a result whose success and fail counts were set to 0, without
        /// calling anything.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (orders == null || orders.Count == 0)
            {
                return result;
            }
            for (int i = 0, j = orders.Count; i < j; i++)
            {
                //获取当前订单
                RaldalinConfig cfg1 = (RaldalinConfig) cfg.Clone();
                // Each order gets a fresh clone of cfg. The same clone goes to AddErpOrder and to
                // callEvent, so anything the import sets on it is visible to the event but not to
                // the next order.
                var func = new Utils.MutexHelperAction(AddErpOrder);
                // Runs AddErpOrder through MutexHelper keyed on the order id, passing the clone,
                // the batch id and the order as its arguments, and takes back its result string.
                string addResult = Utils.MutexHelper.GetMutexExec(orders[i].orderID, func, cfg1, JobbatchId,
                                                                  orders[i]);
                // Maps AddErpOrder's codes: "1" counts as a success. "" means AddOrderIndex found
                // the bill code already present, so it counts as existing. Every other value,
                // including "0", counts as a failure.
                switch (addResult)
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
                // An order that already existed is reported to callEvent as a success, the same as
                // a fresh import. For example, "" gives isSuccess true, while "0" gives false.
                bool isSuccess = addResult == "1" || addResult == "";
                callEvent(cfg1, orders[i], isSuccess);
            }
            return result;
        }

        /// <summary>
        /// 导入订单到erp
        /// </summary>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            // AddErpOrder imports one order as one transaction and returns "1", "" or "0". Every
            // early exit rolls back before logging, so no half-written bill is kept.
            var LogDal = new RALDALINOrderLogDal();
            // The database is chosen by shop id. All later queries and inserts for this order run
            // on this one db object and its transaction.
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Failure logs are written after RollbackTransaction and without the db argument.
                // The single success log passes db and is called before CommitTransaction.
                db.BeginTransaction();
                //获取erp基本信息
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // A missing ERP base config fails the order with log level 2 before anything is
                // inserted.
                if (erpCfg == null)
                {
                    db.RollbackTransaction();
                    LogDal.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }

                // Looks up the ERP customer linked to the shop user who placed the order. It may
                // be null.
                BtypeInfo cuntomerInfo = SyncFactory.GetConfig(cfg.shopID.ToString())
                                                    .GetErpBtypeByEcShopUserId(db, cfg, cfg.shopID, order);

                // The customer ids overwrite the configured defaults only when a customer with a
                // non-empty BtypeID was found. Otherwise the configured BTypeId and BTypeId2 stay.
                if (cuntomerInfo!=null&&!string.IsNullOrEmpty(cuntomerInfo.BtypeID))
                {
                    erpCfg.BTypeId = cuntomerInfo.BtypeID;
                    erpCfg.BTypeId2 = cuntomerInfo.BtypeID2;
                }
                
                // GetOrderErpCfg may return a different config object, so erpCfg is reassigned
                // before any later use.
                erpCfg = OrderImportUtil.GetOrderErpCfg(db, erpCfg, cuntomerInfo, cfg, order);
                // The fallback cargo comes from the config's warehouse (KTypeId).
                // GetCurrentCargoID returns "1" when that warehouse has no CargoType row, and
                // AddOrderDetail uses this value when a product has no default cargo.
                erpCfg.CargoID = GetCurrentCargoID(db, erpCfg.KTypeId);
                //计算创建时间
                order.createTime = order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                //导入订单
                int indexId = AddOrderIndex(db, cfg, order, erpCfg);
                // Before AddOrderIndex ran, createTime was rewritten to midnight of its own day,
                // so a time of 15:42:10 became 00:00:00.000. A -1 from AddOrderIndex means
                // ExistsBillIndex found the bill code already present. That is rolled back
                // silently and reported as "".
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }

                // 0 also lands here. If the NOT EXISTS guard in IndexOrderBillSql skips the
                // insert, SCOPE_IDENTITY() returns NULL, and ToInt32IfNull turns that into 0.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    LogDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // Custom header fields are written after the header because they need its new id.
                // A false result fails the whole order.
                if (!AddOrderIndexCustom(db, cfg, indexId, order))
                {
                    db.RollbackTransaction();
                    LogDal.addLog(cfg.shopID, jobbatchId, order, "导入订单优惠金额失败", 2, "0");
                    return "0";
                }
                //导入基本
                string result = AddOrderDetail(db, cfg, erpCfg, indexId, order.orderItems,
                                               order.createTime.ToDateTimeIfNull());
                // AddOrderDetail returns "" on success or a message naming the product that
                // stopped it. That message becomes the failure log text.
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    LogDal.addLog(cfg.shopID, jobbatchId, order, result, 2, "0");
                    return "0";
                }
                //导入运费
                result = AddOrderDetailDlyFee(db, cfg, erpCfg, indexId, order, order.createTime.ToDateTimeIfNull());
                // The freight row is added after the item rows, so its Id (item count + 1) follows
                // theirs.
                if (!string.IsNullOrEmpty(result))
                {
                    db.RollbackTransaction();
                    LogDal.addLog(cfg.shopID, jobbatchId, order, result, 2, "0");
                    return "0";
                }

                // The link between the shop order and the ERP bill is saved inside the same
                // transaction. If it fails, the header and rows just written are rolled back too.
                if (!new RaldalinOrderDal().addRelation(db, cfg, order))
                {
                    db.RollbackTransaction();
                    LogDal.addLog(cfg.shopID, jobbatchId, order, "订单导入失败", 2, "0");
                    return "0";
                }
                // The success log is written while the transaction is still open.
                LogDal.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                // Stock quantities are recalculated only after the commit. QtyCalc catches and
                // logs its own exceptions, so a failure there still returns "1".
                QtyCalc(db, indexId);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception from the steps above rolls back, logs the message at level 3, and
                // falls through to the final return of "0".
                db.RollbackTransaction();
                LogDal.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3, "0");
            }
            finally
            {
                // Runs on every path, including the early returns inside the try.
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// 导入基本SQL
        /// </summary>
        protected virtual string IndexOrderBillSql
        {
            // Inserts one OrderIndex header and returns its identity in one batch. The
            // INSERT…SELECT reads from a one-row derived table filtered by NOT EXISTS, so nothing
            // is inserted when a header of the same BillType already has @billcode as its BillCode
            // or explain. The select list maps to the 31 target columns by position; the c-aliases
            // only name the derived columns. Rate is always 1. The trailing SELECT
            // SCOPE_IDENTITY() returns the new id, or NULL when the guard skipped the insert.
            get
            {
                return @"  INSERT INTO [OrderIndex]  ([btypeid],
                                                          [etypeid],
                                                          [ktypeid],
                                                          [BillDate],
                                                          [Billcode],
                                                          [billtype],
                                                          [totalmoney],
                                                          [totalqty],
                                                          [period],
                                                          [checked],
                                                          [redWord],
                                                          [comment],
                                                          [explain],
                                                          [reachDate],
                                                          [Checke],
                                                          [Tax],
                                                          [BillStatus],
                                                          [etypeid2],
                                                          [WayMode],
                                                          [WayBillCode],
                                                          [GoodsNumber],
                                                          [PackWay],
                                                          [TEL],
                                                          [DtypeId],
                                                          STypeID,
                                                          CustomerTotal,CID,DealBTypeID,Ntotalmoney,Rate,IfAudit
                                                        ) 
                                                         
                                                         select * from (
                                                            select @btypeid as c1,
                                                          @etypeid  as c2,
                                                          @ktypeid  as c3,
                                                          @BillDate  as c4,
                                                          @Billcode  as c5,
                                                          @billtype  as c6,
                                                          @totalmoney  as c7,
                                                          @totalqty  as c8,
                                                          @period  as c9,
                                                          @checked  as c10,
                                                          @redWord   as c11,
                                                          @comment  as c12,
                                                          @explain  as c13,
                                                          @ReachDate  as c14,
                                                          @Checke  as c15,
                                                          @Tax  as c16,
                                                          @BillStatus   as c17,
                                                          @etypeid2  as c18,
                                                          @WayMode  as c19,
                                                          @WayBillCode  as c20,
                                                          @GoodsNumber  as c21,
                                                          @PackWay  as c22,
                                                          @TEL  as c23,
                                                          @DtypeId  as c24,
                                                          @STypeID  as c25,
                                                          @CustomerTotal as c26,
                                                          @CID   as c27,
                                                          @DealBTypeID as c28,
                                                          @Ntotalmoney as c29,
                                                          1 as   c30,
                                                          @IfAudit as c40
                                                        )a where  Not EXISTS(select billcode from OrderIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType); 

                                                        select SCOPE_IDENTITY();";
            }
        }
        /// <summary>
        /// 导入订单基本信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        protected virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult order,
                                            RaldalinConfigErp raldalinConfigErp, string ErpOrderNo = "")
        {
            // Uses the given ERP order number when one is passed. Otherwise it builds one from the
            // shop order id and shop id.
            string newErpNo = ErpOrderNo;
            //获取单据编码
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                newErpNo = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
            }
            // Checks ahead of the insert for the same code in BillCode or explain under this bill
            // type. Any row found returns -1, which AddErpOrder treats as "already imported".
            DataTable existBill = ExistsBillIndex(db, newErpNo, Billtype);
            if (existBill != null)
            {
                if (existBill.Rows.Count > 0)
                {
                    return -1;
                }
            }
            // Header totals (money and item quantity) come from this helper, built from the config
            // and the whole order.
            IxsaVanOrderIndexHelper ErpOrderIndexHelper = new IxsaVanOrderIndexHelper(cfg, raldalinConfigErp, order);
            // The accounting period is read from sysdata. It comes back as "0" when it is missing
            // or unreadable, and is sent as an int.
            string period = GetPeriod(db);
            string sql = IndexOrderBillSql;
            // The code goes into both BillCode and Explain. Later lookups that match either
            // column, such as ExistsBillIndex and GetExistsOrder, will then find this bill.
            db.AddInParam("BillCode", newErpNo);
            // BillDate is stored as the date part only, for example "yyyy-MM-dd" from the
            // midnight-normalised createTime.
            db.AddInParam("BillDate", order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", Billtype);
            db.AddInParam("Explain", newErpNo);
            // The comment text is built by OrderImportUtil with 255 passed as its limit.
            db.AddInParam("Comment", OrderImportUtil.GetCommentStr(order, cfg, 255));
            // BTypeID takes the config's BTypeId2, while DealBTypeID further down takes BTypeId.
            // AddErpOrder may have replaced both with the customer's ids.
            db.AddInParam("BTypeID", raldalinConfigErp.BTypeId2);
            db.AddInParam("ETypeID", raldalinConfigErp.ETypeId);
            db.AddInParam("KTypeID", raldalinConfigErp.KTypeId);
            db.AddInParam("STypeID", raldalinConfigErp.STypeId);
            db.AddInParam("Checked", 0);
            db.AddInParam("Period", period.ToInt32IfNull(0));
            db.AddInParam("RedWord", 0);
            db.AddInParam("Dtypeid", raldalinConfigErp.DTypeId);
            db.AddInParam("ReachDate", OrderImportUtil.GetOrderDeTimeString(order));
            db.AddInParam("TEL", order.dlyCorpName);
            db.AddInParam("Checke", raldalinConfigErp.EtypeId2);
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", 0);
            db.AddInParam("BillStatus", 0);
            db.AddInParam("GoodsNumber", "");
            db.AddInParam("etypeid2", "");
            db.AddInParam("WayMode", "");
            db.AddInParam("WayBillCode", "");
            // TotalMoney and NTotalMoney both take the helper's total.
            db.AddInParam("TotalMoney", ErpOrderIndexHelper.totalmoney);
            db.AddInParam("TotalQty", ErpOrderIndexHelper.itemsQty);
            db.AddInParam("CustomerTotal", 0);
            db.AddInParam("CId", 1);
            db.AddInParam("DealBTypeID", raldalinConfigErp.BTypeId);
            db.AddInParam("NTotalMoney", ErpOrderIndexHelper.totalmoney);
            db.AddInParam("IfAudit", 1);
            // Returns the new header id. A NULL identity becomes 0.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// Adds one Custom_BillIndex row holding only the optional header fields that have values.
        /// It returns true without writing when none apply.
        /// </summary>
        protected virtual bool AddOrderIndexCustom(IDataBase db, RaldalinConfig cfg, int IndexId, OrderIndexResult order)
        {
            // Each included field appends a matching ",column" and ",@param" pair, so the two
            // builders always grow together.
            StringBuilder filed = new StringBuilder(), value = new StringBuilder();
            // The discount is the promotion fee plus the coupon face value, with a missing value
            // counted as 0. For example, pmtFee 5 and couponFaceValue 3 give 8, which is stored in
            // SysDiy6_head; a total of 0 skips the field.
            decimal coupon = order.pmtFee.ToDecimal(0) + order.couponFaceValue.ToDecimal(0);
            if (coupon > 0)
            {
                filed.Append(",SysDiy6_head");
                value.Append(",@SysDiy6_head");
                db.AddInParam("SysDiy6_head", coupon);
            }
            if (!order.payName.IsNullOrWhiteSpace())
            {
                filed.Append(",SysDiy21_head");
                value.Append(",@SysDiy21_head");
                db.AddInParam("SysDiy21_head", order.payName);
            }
            if (!order.buyerMemo.IsNullOrWhiteSpace())
            {
                filed.Append(",SysDiy22_head");
                value.Append(",@SysDiy22_head");
                db.AddInParam("SysDiy22_head", order.buyerMemo);
            }
            if (!order.source.IsNullOrWhiteSpace())
            {
                filed.Append(",SysDiy23_head");
                value.Append(",@SysDiy23_head");
                db.AddInParam("SysDiy23_head", order.source);
            }
            // With no optional field, no row is inserted and the step counts as done.
            if (filed.Length == 0 || value.Length == 0)
            {
                return true;
            }
            // With only payName set, this produces "insert
            // Custom_BillIndex(BillId,BillType,SysDiy21_head) values
            // (@BillId,@BillType,@SysDiy21_head)". Column names come only from the literals above,
            // and every value is a parameter.
            string sql = string.Format("insert Custom_BillIndex(BillId,BillType{0}) values (@BillId,@BillType{1})", filed.ToString(), value.ToString());
            db.AddInParam("BillId", IndexId);
            db.AddInParam("BillType", OrderM2.Billtype);
            return db.ExecSQL(sql);
        }
        /// <summary>
        /// 导入订单详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        protected virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId,
                                                List<OrderDetailResult> details, DateTime BillDate)
        {
            // Writes one OrderBill row per order item. It returns "" when all succeed, or a
            // message for the first item that fails, which makes AddErpOrder roll back every row
            // written so far. The warehouse mappings for all items are loaded once here.
            List<RaldalinStorageRelations> krelations = OrderImportUtil.GetKTypeList(db, cfg, details);
            //获取商品
            #region 商品

            var ptypeQuery = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            // Products are fetched once for all items. ptypeQuery.Ext1 also carries the unit rows
            // that are filtered per product below.
            var ptypes = ptypeQuery.ptype.ToEntitiyList<PtypeInfo>();
            // Distinct ERP product ids feed the default-cargo lookup. That lookup returns an empty
            // list when product cargo is switched off in cfg.
            var ptypeNos = ptypes.Select(p => p.PtypeID).Distinct().ToList();
            List<ProductDefaultCargoModel> defaultCargoData =
                GetProductDefaultCargo(db, cfg.IsOpenProductCargo, erpcfg.STypeId, ptypeNos);

            #endregion

            // The stock provider is resolved once and reused for the batch lookup of every item.
            var stockProvider = SyncFactory.GetStock(cfg.shopID.ToString());

            // Used only to pick the current unit id from each product's unit rows.
            Order orderExt = new Order();

            // Items are processed in list order, and the loop index i becomes each row's Id.
            for (var i = 0; i < details.Count; i++)
            {
                //商品信息
                var ptype = ptypes.Find(x => x.EcShopSkuID == details[i].skuId);
                // An item whose SKU has no mapped product stops the import with a message naming
                // the SKU.
                if (ptype == null)
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                //erp 平台商品编号
                string ptypeid = ptype.PtypeID;
                // A mapping that exists but carries no ERP product id also stops the import.
                if (string.IsNullOrEmpty(ptypeid))
                {
                    return "商品：【" + details[i].skuName + "】未在erp中查询到";
                }
                // Keeps only the unit rows of this product. The id is placed inside the filter
                // text in quotes.
                DataTable skuunit = ptypeQuery.Ext1.FilterDataTable("ptypeid='" + ptypeid + "'");
                string currentUnitId = orderExt.GetCurrentPtypeUnitID(skuunit);
                //计算商品金额
                IxsaVanOrderTaxHelper taxhelper = new IxsaVanOrderTaxHelper(details[i], ptypeQuery, ptype, cfg, currentUnitId);

                // A zero unit conversion rate is rejected with a message naming the item, instead
                // of being written.
                if (taxhelper.unitRate == 0)
                {
                    return "商品：【" + details[i].skuName + "】的单位换算关系为0";
                }
                //仓库编码
                string ktypeId = OrderImportUtil.GetKType(cfg, erpcfg, krelations, details[i].StorageId);
                // The batch lookup uses the warehouse mapped for this item's storage. GetKType
                // takes the config and the mapping list into account, so different items can go to
                // different warehouses.
                var goodsBatchParams = new QueryGoodsBatchParam
                        {
                            cfg = cfg,
                            ptypeId = ptypeid,
                            ktypeId = ktypeId,
                            stypeid = erpcfg.STypeId
                        };
                // Production date, expiry date, batch number and possibly a cargo id come from the
                // batch found for this product, warehouse and STypeId.
                GoodsBatchQuery goodsBatchQuery = stockProvider.GetGoodsBatchInfo(db, goodsBatchParams);
                db.AddInParam("ProduceDate", goodsBatchQuery.OutFactoryDate);//生产日期
                db.AddInParam("ValidDate", goodsBatchQuery.UsefulEndDate); //有效日期
                db.AddInParam("GoodsNumber", goodsBatchQuery.JobNumber);       //生产批号

                // The quantity, price, discount and tax parameters below all come from the helper,
                // so the row's amounts match its unit conversion.
                db.AddInParam("MUnitID", taxhelper.MUnitID);
                db.AddInParam("MQty", taxhelper.MQty);
                db.AddInParam("MUnitRate", taxhelper.unitRate);
                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                db.AddInParam("qty", taxhelper.qty);
                db.AddInParam("price", taxhelper.Price);
                db.AddInParam("ReachQty", 0);

                string orderdetailsnote = taxhelper.remark;
                db.AddInParam("Comment", orderdetailsnote);
                db.AddInParam("Checked", 0);
                db.AddInParam("TeamNO1", "");
                db.AddInParam("PassQty", 0);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("Discount", taxhelper.disCount);
                db.AddInParam("TaxMoney", taxhelper.TaxMoney);
                db.AddInParam("NTaxMoney", taxhelper.TaxMoney);
                db.AddInParam("total", taxhelper.disMoney);
                db.AddInParam("DiscountPrice", taxhelper.disPrice);
                db.AddInParam("SalePrice", taxhelper.Price);
                db.AddInParam("NSalePrice", taxhelper.Price);
                db.AddInParam("NSaleTotal", taxhelper.Money);
                db.AddInParam("NTotal", taxhelper.disMoney);
                db.AddInParam("NDiscountPrice", taxhelper.disPrice);
                db.AddInParam("NTaxPrice", taxhelper.TaxedPrice);
                db.AddInParam("NTaxTotal", taxhelper.TaxedMoney);
                db.AddInParam("MSalePrice", taxhelper.MPrice);
                db.AddInParam("MDiscountPrice", taxhelper.MdisPrice);
                db.AddInParam("MTaxPrice", taxhelper.MTaxedPrice);
                db.AddInParam("CurMSalePrice", taxhelper.MPrice);
                db.AddInParam("CurMDiscountPrice", taxhelper.MdisPrice);
                db.AddInParam("CurMTaxPrice", taxhelper.MTaxedPrice);
                db.AddInParam("TaxPrice", taxhelper.TaxedPrice);
                db.AddInParam("TaxTotal", taxhelper.TaxedMoney);
                db.AddInParam("SaleTotal", taxhelper.Money);
                db.AddInParam("Tax", taxhelper.tax);
                db.AddInParam("KTypeID", ktypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("FromBillNumberID", 0);
                db.AddInParam("FromBillID", 0);
                db.AddInParam("ReachTotal", 0);
                db.AddInParam("ReachTaxTotal", 0);
                db.AddInParam("RequestBillNumberID", 0);
                db.AddInParam("RequestBillID", 0);
                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                // The cargo is chosen in three steps. First it takes the product's default cargo
                // for this warehouse. If there is none, it uses erpcfg.CargoID. A batch cargo id
                // then overrides either. For example, with a default of "5", no batch cargo and a
                // fallback of "1", the result is "5"; a batch cargo of "7" would give "7".
                string defaultCargoId = defaultCargoData
                    ?.FirstOrDefault(d => d.KtypeId == ktypeId && d.PtypeId == ptypeid)?.CargoId;
                if (defaultCargoId.IsNullOrWhiteSpace())
                {
                    defaultCargoId = erpcfg.CargoID;
                }
                if (!goodsBatchQuery.CargoId.IsNullOrWhiteSpace())
                {
                    defaultCargoId = goodsBatchQuery.CargoId;
                }
                db.AddInParam("CargoID", defaultCargoId);

                db.AddInParam("UnitID", taxhelper.baseUnitId);
                // Items whose productType is "1" are written as gifts.
                int gift = details[i].productType == "1" ? 1 : 0;
                db.AddInParam("IsGift", gift);
                db.AddInParam("NUnitID", taxhelper.nUnitID);
                db.AddInParam("NQty", taxhelper.nQty);
                db.AddInParam("UnitRate", taxhelper.nUnitRate);
                // Ids run from 0, so three items get 0, 1 and 2.
                db.AddInParam("Id", i);
                db.AddInParam("PromoType", 0);
                // Each item reuses the same parameter names, and the insert runs once per item. A
                // false result stops with a message naming the item.
                var result = GetOrderDetailSql();
                if (!db.ExecSQL(result))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        /// <summary>
        /// 保存订单运费
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        protected virtual string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId,
                                                      OrderIndexResult index, DateTime BillDate)
        {
            //物流费用
            decimal dlyFee = index.dlyFee.ToDecimalIfNull(0);
            // Writes the freight as one extra OrderBill row. It does nothing and returns "" when
            // cfg has no extCfg, dlyFeePrec is empty, or the fee is 0 or less, so those orders
            // have no freight row.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            //对应的erp单位编码
            string erpDlyMUnitId = GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            //商品子类基本单位编码
            DataTable erpDlyMUnit = GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            //需要转换到金蝶倍数
            string MUnitId = "0";
            // The unit and rate default to one-to-one for the freight product.
            string MQty = "1", MUnitRate = "1";
            // With no sale-unit row, the base unit id is used with quantity 1 and rate 1. That
            // base unit id is "0" when the product has no base unit row either.
            if (erpDlyMUnit == null || erpDlyMUnit.Rows.Count == 0)
            {
                MUnitId = erpDlyMUnitId;
                MQty = "1";
                MUnitRate = "1";
            }
            else
            {
                // With a sale unit, MQty is 1 divided by its rate, formatted to two decimals. For
                // example, rate 10 gives 0.1 and is written as "0.10", and MUnitRate is "10".
                MUnitId = erpDlyMUnit.Rows[0]["unitsid"].ToString();
                decimal? mQtyValue = "1".ToDecimal() / decimal.Parse(erpDlyMUnit.Rows[0]["rate"].ToString());
                MQty = mQtyValue.ToString("0.00", "", 0);
                MUnitRate = erpDlyMUnit.Rows[0]["rate"].ToString();
            }
            // The batch lookup uses the freight product and the config's own warehouse, not an
            // item-mapped one.
            QueryGoodsBatchParam goodsBatchParams = new QueryGoodsBatchParam
            {
                cfg = cfg,
                ptypeId = erpcfg.DlyFeePTypeId,
                ktypeId = erpcfg.KTypeId,
                stypeid = erpcfg.STypeId
            };
            GoodsBatchQuery goodsBatchQuery = SyncFactory.GetStock(cfg.shopID.ToString())
                                                         .GetGoodsBatchInfo(db, goodsBatchParams);
            db.AddInParam("ProduceDate", goodsBatchQuery.OutFactoryDate);//生产日期
            db.AddInParam("ValidDate", goodsBatchQuery.UsefulEndDate); //有效日期
            db.AddInParam("GoodsNumber", goodsBatchQuery.JobNumber);       //生产批号

            db.AddInParam("MUnitID", MUnitId);
            db.AddInParam("MQty", MQty);
            db.AddInParam("MUnitRate", MUnitRate);
            db.AddInParam("billNumberID", indexId);
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            // The freight is one unit priced at the whole fee. Every price, total and
            // tax-inclusive field below also holds the fee, with Discount 1 and Tax "0".
            db.AddInParam("qty", 1);
            string outTax = "0";
            db.AddInParam("price", dlyFee);
            db.AddInParam("ReachQty", 0);
            db.AddInParam("Comment", "");
            db.AddInParam("Checked", 0);
            db.AddInParam("TeamNO1", "");
            db.AddInParam("PassQty", 0);
            db.AddInParam("IsUnit2", 0);


            db.AddInParam("Discount", 1);
            db.AddInParam("TaxMoney", dlyFee);
            db.AddInParam("NTaxMoney", dlyFee);


            db.AddInParam("total", dlyFee);
            db.AddInParam("DiscountPrice", dlyFee);
            db.AddInParam("SalePrice", dlyFee);
            db.AddInParam("NSalePrice", dlyFee);
            db.AddInParam("NSaleTotal", dlyFee);
            db.AddInParam("NTotal", dlyFee);
            db.AddInParam("NDiscountPrice", dlyFee);
            db.AddInParam("NTaxPrice", dlyFee);
            db.AddInParam("NTaxTotal", dlyFee);
            db.AddInParam("MSalePrice", dlyFee);
            db.AddInParam("MDiscountPrice", dlyFee);
            db.AddInParam("MTaxPrice", dlyFee);
            db.AddInParam("CurMSalePrice", dlyFee);
            db.AddInParam("CurMDiscountPrice", dlyFee);
            db.AddInParam("CurMTaxPrice", dlyFee);
            db.AddInParam("TaxPrice", dlyFee);
            db.AddInParam("TaxTotal", dlyFee);
            db.AddInParam("SaleTotal", dlyFee);
            db.AddInParam("Tax", outTax);
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("Stypeid", erpcfg.STypeId);
            db.AddInParam("FromBillNumberID", 0);
            db.AddInParam("FromBillID", 0);
            db.AddInParam("ReachTotal", 0);
            db.AddInParam("ReachTaxTotal", 0);
            db.AddInParam("RequestBillNumberID", 0);
            db.AddInParam("RequestBillID", 0);
            db.AddInParam("ItemID", 0);
            db.AddInParam("IsCombined", 0);
            // The freight cargo is always the config's fallback cargo. No product default or batch
            // cargo is applied here.
            db.AddInParam("CargoID", erpcfg.CargoID);

            // UnitID takes the same id as MUnitID, and the auxiliary N-unit fields are all 0.
            db.AddInParam("UnitID", MUnitId);
            db.AddInParam("NUnitID", 0);
            db.AddInParam("NQty", 0);
            db.AddInParam("UnitRate", 0);
            db.AddInParam("IsGift", 0);
            db.AddInParam("PromoType", 0);

            // The freight row's Id is the item count + 1. With three items (Ids 0, 1 and 2),
            // freight gets 4.
            db.AddInParam("Id", index.orderItems.Count + 1);
            var result = GetOrderDetailSql();
            if (!db.ExecSQL(result))
            {
                return "导入订单明细运费失败";
            }
            return "";
        }
        //获取订单详情SQL
        protected virtual string GetOrderDetailSql()
        {
            // The single OrderBill insert shared by AddOrderDetail and AddOrderDetailDlyFee. Every
            // value is a named parameter, so both callers add a parameter for each placeholder
            // before executing it.
            return @"insert into OrderBill(billNumberID,
                                                                ptypeid,
                                                                qty,
                                                                price,
                                                                total,
                                                                ReachQty,
                                                                Comment,
                                                                Checked,
                                                                TeamNO1,
                                                                PassQty,
                                                                IsUnit2,
                                                                Discount,
                                                                DiscountPrice,
                                                                TaxPrice,
                                                                TaxTotal,
                                                                SaleTotal,
                                                                Tax,
                                                                KTypeID,
                                                                Stypeid,
                                                                FromBillNumberID,
                                                                FromBillID,
                                                                ReachTotal,
                                                                ReachTaxTotal,
                                                                RequestBillNumberID,
                                                                RequestBillID,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,
                                                                MQty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,
                                                                ItemID,IsCombined,UnitID,MUnitID,CargoID,TaxMoney,NTaxMoney,MUnitRate,IsGift,
                                                                ProduceDate,ValidDate,GoodsNumber,Id,NUnitID,NQty,UnitRate
                                                                )
                                                                values(
                                                                @billNumberID,
                                                                @ptypeid,
                                                                @qty,
                                                                @price,
                                                                @total,
                                                                @ReachQty,
                                                                @Comment,
                                                                @Checked,
                                                                @TeamNO1,
                                                                @PassQty,
                                                                @IsUnit2,
                                                                @Discount,
                                                                @DiscountPrice,
                                                                @TaxPrice,
                                                                @TaxTotal,
                                                                @SaleTotal,
                                                                @Tax,
                                                                @KTypeID,
                                                                @Stypeid,
                                                                @FromBillNumberID,
                                                                @FromBillID,
                                                                @ReachTotal,
                                                                @ReachTaxTotal,
                                                                @RequestBillNumberID,
                                                                @RequestBillID,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,
                                                                @MQty,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,
                                                                @ItemID,@IsCombined,@UnitID,@MUnitID,@CargoID,@TaxMoney,@NTaxMoney,@MUnitRate,@IsGift,
                                                                @ProduceDate,@ValidDate,@GoodsNumber,@Id,@NUnitID,@NQty,@UnitRate
                                                                )";
        }


        /// <summary>
        /// Returns the id of the product's base unit, read from PType_Units_Ext joined to ptype on
        /// baseUnitId. It returns "0" when no such row exists.
        /// </summary>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable ptypeunit =
                db.GetDataTable(
                    "select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");

            if (ptypeunit == null || ptypeunit.Rows.Count == 0)
            {
                return "0";
            }
            return ptypeunit.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// Returns the unit rows (UnitsId, Rate) that match the product's SaleUnitId, or null when
        /// none exist. AddOrderDetailDlyFee reads row 0.
        /// </summary>
        public virtual DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable ptypeunit =
                db.GetDataTable(
                    "select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");

            if (ptypeunit == null || ptypeunit.Rows.Count == 0)
            {
                return null;
            }
            return ptypeunit;
        }
        /// <summary>
        /// 检查是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBillIndex(IDataBase db, string billCode, string billType)
        {
            // The code is trimmed, then matched against BillCode or explain within the bill type.
            // This is the same test as the NOT EXISTS guard in IndexOrderBillSql.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode from OrderIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType");
        }


        /// <summary>
        /// 得到
        /// </summary>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        protected virtual string GetCurrentPtypeUnitId(IDataBase db, string ptypeid)
        {
            // Runs the same base-unit query as GetCurrentPtypeUnitID, and returns "0" when there
            // is no row.
            db.AddInParam("ptypeid", ptypeid);
            DataTable ptypeunit =
                db.GetDataTable(
                    "select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");

            if (ptypeunit == null || ptypeunit.Rows.Count == 0)
            {
                return "0";
            }
            return ptypeunit.Rows[0]["UnitsId"].ToString();
        }
        /// <summary>
        /// 得到商品子类对应的基本单位编码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ptypeid"></param>
        /// <returns></returns>
        protected virtual DataTable GetCurrentPtypeMUnitId(IDataBase db, string ptypeid)
        {
            // Runs the same sale-unit query as GetCurrentPtypeMUnitID, and returns null when there
            // is no row.
            db.AddInParam("ptypeid", ptypeid);
            DataTable ptypeunit =
                db.GetDataTable(
                    "select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");

            if (ptypeunit == null || ptypeunit.Rows.Count == 0)
            {
                return null;
            }
            return ptypeunit;
        }

        /// <summary>
        /// Returns AtypeId from the first BillAtype row for this bill type and STypeId, or "" when
        /// there is none.
        /// </summary>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {

            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);

            DataTable deptype =
                db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");

            if (deptype == null || deptype.Rows.Count == 0)
            {
                return "";
            }
            return deptype.Rows[0]["AtypeId"].ToString();
        }
        /// <summary>
        /// 得到当前Period
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual string GetPeriod(IDataBase db)
        {
            // Reads the current period from sysdata. A missing row returns "0", and so does an
            // exception, which is logged first.
            try
            {
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable data = db.GetDataTable(sql);
                if (data == null || data.Rows.Count == 0)
                {
                    return "0";
                }
                return data.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "返回Period值";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);
                return "0";
            }
        }
        /// <summary>
        /// 获取默认库区
        /// </summary>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        protected virtual string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            // Returns the first CargoType id of the warehouse, or "1" when it has none.
            // AddErpOrder stores it as the fallback cargo.
            db.AddInParam("ktypeid", ktypeid);
            DataTable deptype = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");

            if (deptype == null || deptype.Rows.Count == 0)
            {
                return "1";
            }
            return deptype.Rows[0]["CargoID"].ToString();
        }

        /// <summary>
        /// Selects up to 500 orders, newest Id first, whose ERP bill has more reached quantity than
        /// has been synced. They must also have issync 0 or 2, fewer than 6 failures, and a
        /// NextSyncTime at or before now. For example, reached qty 5 against a synced erpqty sum of
        /// 3 is included, while 3 against 3 is not. EcShopStorageID falls back to 0 when the ERP
        /// warehouse has no shop mapping.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            string sDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string strSql = string.Format(@"  select  top 500  a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,b.ktypeid as storageID,a.AssignId,a.parentOrderId,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
						    inner join(
								select shopID,orderId,SUM(erpqty) as erpqty
							   from RaldalinNewOrderItems
							   where shopID={0}
							   group by shopID,orderID
						    ) raldalin on raldalin.orderID=a.orderID
							inner join (
                              Select  Billcode,ktypeid,(Select SUM(reachqty) from OrderBill tp where tp.billNumberID=tpi.billNumberId) as reachqty 
							  from OrderIndex tpi 
                            )b on a.erpOrderNo=b.BillCode 
                            left join stock  k  on k.typeId=b.ktypeid
                            where (a.issync=0 or a.issync=2) and b.reachqty>raldalin.erpqty
                            AND a.shopId='{1}' AND a.faileCount<6 AND a.NextSyncTime<='{2}' 
                            order by a.Id desc", shopId, shopId, sDate);
            return db.GetEntityList<RaldalinNewOrder>(strSql);
        }

        /// <summary>
        /// Pages the shop's orders whose ERP bill is marked BillOver. Orders already synced,
        /// cancelled, or flagged SyncOrderStopOutStorage are excluded. The query is wrapped as
        /// derived table y for the paging helper, which returns the row and page counts.
        /// </summary>
        public override PageResult<List<RaldalinNewOrder>> GetUnSyncOrderStopList(IDataBase db, QueryOrderParam param)
        {
            var sql = string.Format(@"select a.orderID
                            from RaldalinNewOrder a
                            inner join OrderIndex b on a.erpOrderNo=b.Billcode and b.billtype={0}
                            where a.shopID={1} and b.BillOver=1 and a.issync!=1 and a.isCancel=0 and a.SyncOrderStopOutStorage=0 ", Billtype,
                            param.ShopId);
            db.AddSelect("("+sql+") y", "y.orderID");
            db.PageSize = param.PageSize;
            int record, count;
            var result = db.GetResultToList<RaldalinNewOrder>(param.PageIndex, out record, out count);
            return new PageResult<List<RaldalinNewOrder>>
            {
                data = result,
                pageCount = count,
                pageSize = param.PageSize,
                rowCount = record
            };
        }

        /// <summary>
        /// Deletes the ERP bill of a cancelled shop order through Gp_DelOrderBill. It returns true
        /// when no matching bill row exists, and also after the call whatever ExecSQL reports. A
        /// null billNumberID is passed as 0.
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            var sql =
                string.Format(
                    @"select a.orderID,a.erpOrderNo,a.issync,b.billNumberID
                            from RaldalinNewOrder a
                            left join OrderIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.billtype='{0}' and a.shopId = '{1}' and a.orderID=@orderID", Billtype,
                    cfg.shopID);
            db.AddInParam("orderID", order.orderID);
            var info = db.GetDataRow(sql);
            if (info == null)
            {
                return true;
            }
            int billId = info["billNumberID"].ToInt32IfNull(0);
            sql = "exec Gp_DelOrderBill @OrderBillNumberID,'300',0,'Del','商城订单已取消',@deldate,'00001',''";
            db.AddInParam("OrderBillNumberID", billId);
            db.AddInParam("deldate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            db.ExecSQL(sql);
            return true;
        }

        /// <summary>
        /// Loads two result sets for the order callback. The first holds the ERP lines whose
        /// remaining quantity (ReachQty minus what the matching shop item already synced) is above
        /// 0; for example, ReachQty 5 with erpQty 2 leaves 3. The second holds shop items whose
        /// erpQty is still below qty. ErpDt is reset to a copy taken before GetOrderItems ran, so
        /// callers get the ERP rows as queried.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId,
                                                                   string erpOrder)
        {
            string sql = @"
                select * from (
                        select  distinct 
                            d.billCode as ErpOrderId,
                            o.PtypeId,
                            (o.ReachQty -ISNULL(c.erpQty,0)) as Qty,
                            b.Pid,
                            q.EcShopSkuID,
                            o.IsGift,
                            q.OwnerID,
                            0 as itemID,
                            o.MQty as maxQty,
                            o.price as price,
                            o.DiscountPrice as disPrice,
                            TaxPrice as taxedPrice,
                            (SELECT FullName FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=o.ptypeId and x.UnitsId=o.UnitID) as unit,
                            (SELECT FullName FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=o.ptypeId and x.UnitsId=o.MUnitID) as maxUnit,
                            MUnitRate as maxUnitRate
                        from OrderBill o
						left join OrderIndex d on o.billNumberID=d.billNumberId
                        left join ptype b on  o.PtypeId=b.typeId
                        left join RaldalinProductRelations q on b.Pid=q.ErpProductID  and q.shopID=@shopID
						left join RaldalinNewOrderItems c on  c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID and c.goodsType=o.IsGift
                       where d.Billcode=@erpBillcode
                    ) y where qty>0;";

            sql += $" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";

            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var ds = db.GetDataSet(sql);
            OrderCallBackParam param = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            var str = ds.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItems(param);
            param.ErpDt = str;
            return param;
        }

        /// <summary>
        /// Multi-variant of the callback query. The ERP quantity is the full ReachQty without
        /// subtracting synced amounts, and the shop items are joined to their ErpProductID and
        /// include every item of the order. ErpDt is again restored from the copy taken before
        /// GetOrderItemsMultiM2.
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItemMulti(IDataBase db, RaldalinConfig cfg, string orderId,
                                                                        string erpOrder)
        {
            string sql = @"
                select * from (
                    select  
                        d.billCode as ErpOrderId,
                        o.PtypeId,
                        o.ReachQty as Qty,
                        b.Pid,
                        o.IsGift,
                        0 as itemID
                    from OrderBill o
					left join OrderIndex d on o.billNumberID=d.billNumberId
                    left join ptype b on  o.PtypeId=b.typeId
                    where d.Billcode=@erpBillcode
               ) y where qty>0;";

            sql += @" select 
                            a.*,
                            b.ErpProductID 
                        from  RaldalinNewOrderItems a
                        inner join RaldalinProductRelations b on a.shopID=b.shopID and a.goodsOwnerID=b.OwnerID and a.goodsID=b.EcShopSkuID
                        where orderID=@orderId and a.shopID=@shopID --and erpQty<qty
                        order BY itemID asc,goodsType asc;";

            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var ds = db.GetDataSet(sql);
            OrderCallBackParam param = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            var str = ds.Tables[0].Copy();
            param.ecdt = OrderCallBackUtil.GetOrderItemsMultiM2(param);
            param.ErpDt = str;
            return param;
        }

        /// <summary>
        /// Lists every non-cancelled order of the shop that has an OrderIndex bill of this bill
        /// type, with its bill id.
        /// </summary>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            string strSql = string.Format(
                                          @"select a.orderID,a.erpOrderNo,a.issync,b.BillNumberId
                            from RaldalinNewOrder a
                            left join OrderIndex b on a.erpOrderNo = b.Billcode
                            where  a.isCancel=0 and b.billtype='{0}'  and a.shopId = '{1}'", Billtype,
                                          cfg.shopID);
            return db.GetDataTable(strSql);
        }

        /// <summary>
        /// Returns the orders, among the given ids, whose erpOrderNo matches an OrderIndex BillCode
        /// or explain. The ids are joined into an IN list by ToJoinSqlString.
        /// </summary>
        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            string ids = orderIds.ToJoinSqlString();
            string sql =
                string.Format(
                    @"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN  OrderIndex b on (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain)
                            where (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain)  
                            and a.orderID in ({0}) and a.shopID='{1}';", ids, shopId);
            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }

        /// <summary>
        /// Runs GP_Deal_OrderQTY for one bill. way defaults to "+", as AddErpOrder uses it after
        /// commit. Exceptions are logged through writelog and not rethrown.
        /// </summary>
        public virtual void QtyCalc(IDataBase db, int indexId, string way = "+")
        {
            string sql = string.Format("exec GP_Deal_OrderQTY '{0}','{1}',@way;", indexId, Billtype);
            db.AddInParam("way", way);
            try
            {
                db.ExecSQL(sql);
            }
            catch (Exception e1)
            {
                writelog("计算虚拟库存失败", sql, e1);
            }
        }

        /// <summary>
        /// Writes an error log with the title and message. The exception's trace is added only when
        /// one is given.
        /// </summary>
        protected void writelog(string title, string msg, Exception ex = null)
        {
            ILog logger = LogHelper.GetLogger();
            logger.Caption = title;
            logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                logger.WriteTraceLog(ex);
            }
            logger.WriteLog(LogType.Error);
        }

        /// <summary>
        /// Re-imports the order named by a stored log entry. It fetches the order again from the
        /// shop API by id, with timeType "2", and runs AddErpOrder with batch id 0. A "1" or ""
        /// result marks the log state 1, raises a success event and returns "0". A failed fetch, or
        /// a failed import, raises a failure event when an order is at hand and returns a message.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            var addLog = logDal.GetModel(db, logId, cfg.shopID);
            if (addLog == null)
            {
                return "日志不存在";
            }
            var service = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["orderID"] = addLog.OrderId;
            args["timeType"] = "2";
            var orderResult = service.OrderGetAll(args);
            if (orderResult == null || orderResult.code != 0 || orderResult.result.orders.Count == 0)
            {
                if (orderResult != null && orderResult.result != null && orderResult.result.orders != null
                    && orderResult.result.orders.Count > 0)
                {
                    callEvent(cfg, orderResult.result.orders[0], false);
                }
                return "商城订单已不存在";
            }
            var result = this.AddErpOrder(cfg, 0, orderResult.result.orders[0]);
            if (result != "1" && result != "")
            {
                callEvent(cfg, orderResult.result.orders[0], false);
                return "同步失败";
            }
            logDal.UpdateState(db, logId, 1, addLog.OrderId, cfg.shopID.ToString());
            callEvent(cfg, orderResult.result.orders[0], true);
            return "0";
        }

        /// <summary>
        /// Counts bills of type 300 per month within the date range. CONVERT style 23 cut to 7
        /// characters gives keys like "yyyy-MM". Bills whose BillCode is some order's erpOrderNo
        /// are left out. Both bounds compare against dates without time, so bills stored with the
        /// date only on the end day are counted.
        /// </summary>
        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            string sql =
                @"select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] 
                            from OrderIndex a
                            where BillType=300 
                            and BillDate >= '" + start.ToString("yyyy-MM-dd") + "' and BillDate <= '" + end.ToString("yyyy-MM-dd") + @"'
                            and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo)
                            group by CONVERT(varchar(7),BillDate, 23);";
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(),
                                                     v => v["count"].ToInt32IfNull(0));
        }

        /// <summary>
        /// 根据仓库商品获取库区
        /// </summary>
        /// <param name="db"></param>
        /// <param name="isOpenProductCargo"></param>
        /// <param name="stypeid"></param>
        /// <param name="ptypeids"></param>
        /// <returns></returns>
        public virtual List<ProductDefaultCargoModel> GetProductDefaultCargo(IDataBase db, bool isOpenProductCargo,
                                                                             string stypeid, List<string> ptypeids)
        {
            // Returns the product-and-warehouse default cargo rows for leaf STypes (sonnum=0). The
            // result is an empty list when the feature is off, and also when the query throws,
            // since the exception is swallowed.
            if (!isOpenProductCargo)
            {
                return new List<ProductDefaultCargoModel>();
            }
            try
            {
                string sql = @"SELECT distinct
					        a.stypeid,
						    b.fullname as sfullname,
						    a.ktypeid,
						    c.fullname as kfullname,
						    b.usercode,
						    a.cargoid,
						    a.Ptypeid ptypeid,
						    CT.fullname as cargofullname
					    FROM DefaultStock a
					    INNER JOIN SType b ON a.Stypeid=b.typeid AND b.sonnum=0
					    LEFT JOIN Stock c ON a.Ktypeid=c.typeid
					    LEFT JOIN CargoType CT ON a.CargoId=CT.CargoId
					    WHERE  a.Stypeid=@stypeid and a.Ptypeid in(" + ptypeids.ToJoinSqlString() + ") ";
                db.AddInParam("stypeid", stypeid);
                return db.GetDataTable(sql).ToEntitiyList<ProductDefaultCargoModel>();
            }
            catch (Exception ex)
            {
            }
            return new List<ProductDefaultCargoModel>();
        }
    }

}
