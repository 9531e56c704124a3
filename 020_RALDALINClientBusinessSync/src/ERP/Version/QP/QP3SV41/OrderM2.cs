/*
 * Imports shop orders into the ERP's order tables and answers the queries that later sync steps
 * run against those orders. ImportOrder walks a batch, hands each order to AddErpOrder through
 * MutexHelper, tallies the string it gets back and fires callEvent. AddErpOrder opens one
 * transaction on the shop's database and writes, in order, the bill header (AddOrderIndex), the
 * goods lines (AddOrderDetail), an optional freight line (AddOrderDetailDlyFee) and the relation
 * record, rolling back on the first failure. Parameters are staged with db.AddInParam on the same
 * db object before the call that runs the statement, so that add-then-execute order has to be
 * kept. The other members read unit, period and cargo data, list orders awaiting write-back,
 * stop-out or cancel handling, delete bills and count imported bills per month.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

using RALDALIN.Client.Business.Sync.Utils;

using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    /// <summary>
    /// 订单导入处理类（QP3SV41）- 取消和删除订单下发和供应商的云+订单都不再支持
    /// </summary>
    public class OrderM2 : IOrderM2
    {
        /// <summary>
        /// Bill type value stored in OrderIndex.BillType by AddOrderIndex and used to filter
        /// OrderIndex in the lookups below; GetAllOrderCountByDateTime writes the same value as the
        /// literal 300, so both must change together.
        /// </summary>
        public const string Billtype = "300";

        /// <summary>
        /// Returns counts rather than throwing: each order's outcome string goes into exactly one
        /// of successCount, existCount or failCount. For example, three orders whose imports return
        /// "1", "" and "0" give 1 success, 1 existing and 1 failure.
        /// </summary>
        public override ImportOrderResult ImportOrder(RaldalinConfig cfg, int JobbatchId, List<OrderIndexResult> orders)
        {
            var Result = new ImportOrderResult();
            Result.successCount = 0;
            Result.failCount = 0;
            // A null or empty list returns the zeroed result at once, and no callEvent fires.
            if (orders == null || orders.Count == 0)
            {
                return Result;
            }
            for (int i = 0, l = orders.Count; i < l; i++)
            {
                // Each order works on its own clone from cfg.Clone(), and that clone, not cfg, is
                // what both the import and callEvent receive.
                RaldalinConfig newCfg = cfg.Clone() as RaldalinConfig;
                MutexHelperAction mutext = AddErpOrder;
                // MutexHelper.GetMutexExec is given the order id together with AddErpOrder and its
                // arguments; the string it returns is matched against the codes AddErpOrder
                // produces: "1" imported, "" already in the ERP, anything else failed.
                string State = MutexHelper.GetMutexExec(orders[i].orderID, mutext, newCfg, JobbatchId, orders[i]);
                switch (State)
                {
                    case "1":
                        Result.successCount++;
                        break;
                    case "":
                        Result.existCount++;
                        break;
                    default:
                        Result.failCount++;
                        break;
                }
                // The event fires for each order, including ones already present; only state "1"
                // is reported as success, so an existing bill is reported here as not successful.
                callEvent(newCfg, orders[i], State == "1");
            }
            return Result;
        }


        /// <summary>
        /// 创建ERP订单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="jobbatchId"></param>
        /// <param name="order"></param>
        public virtual string AddErpOrder(RaldalinConfig cfg, int jobbatchId, OrderIndexResult order)
        {
            // Result codes: "1" when header, goods lines, freight line, relation and success log
            // were all written and committed; "" when a bill with the same code already exists;
            // "0" for every other failure, including exceptions. ImportOrder and ImportOrderByLog
            // both branch on these exact strings.
            RALDALINOrderLogDal log = new RALDALINOrderLogDal();
            // All reads and writes below go through this one db object for the shop, so the
            // transaction begun later covers the detail writes, the relation and the success log.
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // The ERP configuration is resolved before the transaction starts; when none is
                // found, the order is logged and "0" is returned with nothing written.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                if (erpcfg == null)
                {
                    log.addLog(cfg.shopID, jobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置");
                    return "0";
                }

                // A customer matched by the shop user replaces the default BTypeId and BTypeId2
                // only when its BtypeID is non-empty; otherwise the configured defaults stay.
                var btypeinfo = SyncFactory.GetCustomer(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg, order);
                //客户编码匹配成功
                if (btypeinfo != null && !string.IsNullOrEmpty(btypeinfo.BtypeID))
                {
                    erpcfg.BTypeId = btypeinfo.BtypeID;
                    erpcfg.BTypeId2 = btypeinfo.BtypeID2;
                }
                //调整配置
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, btypeinfo, cfg, order);

                // The create time is cut to midnight of its own day, so an order made at 14:35
                // becomes that date at 00:00:00.000; this string becomes BillDate and ReachDate,
                // and its DateTime form is passed on to the detail steps.
                order.createTime =order.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                // From here on, each failure path calls RollbackTransaction before returning, and
                // the finally block runs DestroyTransaction in every case, so nothing partial is
                // committed.
                db.BeginTransaction();

                int indexId = AddOrderIndex(db, cfg, order, erpcfg);
                // The -1 test must come before the < 1 test, because -1 also satisfies < 1 and
                // would otherwise be logged as a failure instead of returned as "" for an existing
                // bill. No log is written for an existing bill.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, "订单导入失败");
                    return "0";
                }
                // AddOrderDetail and AddOrderDetailDlyFee signal success with an empty string; any
                // other text is the reason, and it is written to the log after rollback.
                string msg = AddOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, msg);
                    return "0";
                }

                msg = AddOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, msg);
                    return "0";
                }

                // The relation is written inside the same transaction, so a failed relation also
                // discards the header and lines already inserted.
                if (!new RaldalinOrderDal().addRelation(db, cfg, order))
                {
                    db.RollbackTransaction();
                    log.addLog(cfg.shopID, jobbatchId, order, "订单导入失败");
                    return "0";
                }
                // The success log is given db, so it is written inside the transaction and
                // committed together with the order; the failure logs above are added after
                // rollback and are not passed db.
                log.addLog(cfg.shopID, jobbatchId, order, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // An exception thrown in the try block, including one from the detail helpers or
                // from decimal.Parse in the freight step, lands here, is rolled back and logged
                // with the extra argument 3.
                db.RollbackTransaction();
                log.addLog(cfg.shopID, jobbatchId, order, "导入订单引发异常:" + ex.Message, 3);
                return "0";
            }
            finally
            {
                db.DestroyTransaction();
            }
        }


        /// <summary>
        /// Returns the new bill id from Gp_InsertOrderIndex, or -1 without inserting when
        /// OrderIndex already holds this bill type with the code in BillCode or explain. When
        /// ErpOrderNo is empty, the code comes from OrderImportUtil.getErpNumber for the order id
        /// and shop.
        /// </summary>
        protected virtual int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult order, RaldalinConfigErp raldalinConfigErp, string ErpOrderNo = "")
        {
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getErpNumber(order.orderID, cfg.shopID);
            }

            // The code is also written to Explain below, so this lookup over both BillCode and
            // explain finds earlier imports either way.
            DataTable dataExists = ExistsBillIndex(db, BillCode, Billtype);
            if (dataExists != null && dataExists.Rows.Count > 0)
            {
                //订单已存在
                return -1;
            }

            // Period is the sysdata value from GetPeriod, or "0" when it is missing or the query
            // throws.
            string Period = GetPeriod(db);
            // The order comment is built with a limit of 255 passed to GetCommentStr.
            string comment = OrderImportUtil.GetCommentStr(order, cfg, 255);

            // Header total money, item quantity and tax all come from QPOrderIndexHelper built on
            // the same config and order, so they follow its rules rather than a sum taken here.
            QPOrderIndexHelper hp = new QPOrderIndexHelper(cfg, raldalinConfigErp, order);
            decimal tax = hp.GetTax(db);
            //主表导入
            db.AddInParam("BtypeId", raldalinConfigErp.BTypeId);
            db.AddInParam("EtypeId", raldalinConfigErp.ETypeId);
            db.AddInParam("KtypeId", raldalinConfigErp.KTypeId);
            db.AddInParam("BillDate", order.createTime);
            db.AddInParam("BillCode", BillCode);
            db.AddInParam("BillType", Billtype);
            db.AddInParam("TotalMoney", hp.totalmoney);
            db.AddInParam("TotalQty", hp.itemsQty);
            db.AddInParam("Period", Period);
            db.AddInParam("Checked", 0);
            db.AddInParam("RedWord", "0");
            db.AddInParam("Explain", BillCode);
            db.AddInParam("ReachDate", order.createTime);
            db.AddInParam("Comment", comment);
            // Checke takes the second employee id from the ERP config, while EtypeId takes the
            // first.
            db.AddInParam("Checke", raldalinConfigErp.EtypeId2);
            db.AddInParam("Tax", tax);
            db.AddInParam("BillStatus", 0);
            db.AddInParam("ETypeID2", "");
            db.AddInParam("WayMode", "");
            db.AddInParam("WayBillCode", "");
            db.AddInParam("Goodsnumber", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("TEL", "");
            db.AddInParam("DtypeId", raldalinConfigErp.DTypeId);
            db.AddInParam("STypeID", raldalinConfigErp.STypeId);
            db.AddInParam("CustomerTotal", 0);
            // The return parameter must be added before ExecProc, or GetReturnValue has nothing to
            // read; its value is the id that AddErpOrder treats as success when it is 1 or more.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertOrderIndex");
            return db.GetReturnValue<int>();
        }
        /// <summary>
        /// Writes the combined promotion and coupon amount into Custom_BillIndex.SysDiy6_head for
        /// the bill, and returns true without writing when that sum is zero or less. For example,
        /// pmtFee 5 and couponFaceValue 3 store 8; both at 0 store nothing.
        /// </summary>
        protected virtual bool AddOrderIndexCustom(IDataBase db, RaldalinConfig cfg, int IndexId, OrderIndexResult order)
        {
            decimal Amt = order.pmtFee.ToDecimal(0) + order.couponFaceValue.ToDecimal(0);
            if (Amt <= 0) return true;
            const string sql = @"insert Custom_BillIndex(BillId,BillType,SysDiy6_head) values(@BillId,@BillType,@SysDiy6_head);";
            db.AddInParam("BillId", IndexId);
            db.AddInParam("BillType", Billtype);
            db.AddInParam("SysDiy6_head", Amt);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// 导入商品明细
        /// </summary>
        protected virtual string AddOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Returns "" when every line was inserted, or the reason for the first line that
            // failed; lines already sent to Gp_UpdateOrderBill are left for the caller to roll
            // back. Products for all skus are fetched in one call before the loop.
            var productResult = SyncFactory.GetProduct(cfg.shopID.ToString()).GetProductByEcshopSkuIds(db, cfg.shopID, details);
            List<PtypeInfo> ptypes = productResult.ptype.ToEntitiyList<PtypeInfo>();

            //是否匹配单位
            bool isUnit = OrderImportUtil.isMatchUnit(cfg);
            // Cargo spaces are read once for the configured warehouse and all matched products,
            // then picked per line inside the loop.
            List<CargoSpaceModel> GoodsSpaces = GetCurrentCargos(db, erpcfg.KTypeId, ptypes.Select(p => p.PtypeID));

            int Count = details.Count;
            for (var i = 0; i < Count; i++)
            {
                // A detail with no product mapping stops the whole import with a message naming
                // the sku, and so does a mapping whose PtypeID is empty.
                PtypeInfo ptype = ptypes.Find(x => x.EcShopSkuID == details[i].skuId);
                if (ptype == null) { return ("商品：【" + details[i].skuName + "】未设置商品对应关系"); }
                string ptypeId = ptype.PtypeID;
                if (string.IsNullOrEmpty(ptypeId)) { return ("商品：【" + details[i].skuName + "】未在erp中查询到"); }

                // Price, discount, tax and money figures for the line all come from
                // QPOrderTaxHelper for this detail and product.
                QPOrderTaxHelper helper = new QPOrderTaxHelper(details[i], ptype, cfg);

                db.AddInParam("intBillNumberID", indexId);
                db.AddInParam("chvPTypeID", ptypeId);

                db.AddInParam("numQty", details[i].qty);
                db.AddInParam("numPrice", helper.Price);
                db.AddInParam("numTotal", helper.disMoney);

                db.AddInParam("chvComment", "");
                db.AddInParam("intFlag", 0);
                db.AddInParam("intOrderID", -1);


                // Unit matching applies only when OrderImportUtil.isMatchUnit allows it; then the
                // line is flagged as the second unit when the order's maxUnit equals Unit2 but not
                // Unit1. For example, Unit1 "piece", Unit2 "box" and maxUnit "box" give 1, while
                // maxUnit "piece" gives 0.
                if (isUnit)
                {
                    db.AddInParam("intIsUnitTow", (ptype.Unit1 != details[i].maxUnit && ptype.Unit2 == details[i].maxUnit) ? 1 : 0);
                }
                else
                {
                    db.AddInParam("intIsUnitTow", 0);
                }
                
                db.AddInParam("numReachQty", 0);

                //折扣1.电商订单-2.reachTotal商品总金额 3.erp总价=最大单位价格*qty 4.折扣
                //算价1-120 = 5-erp总价     （商品金额-商品优惠 = 商品小计价格）
                //erp明细价格 = 算价1-120 / qty 
                db.AddInParam("numDiscount", helper.disCount);
                db.AddInParam("numDiscountPrice", helper.disPrice);

                //含税单价
                db.AddInParam("numTaxPrice", helper.TaxedPrice);
                //含税价格
                db.AddInParam("numTaxTotal", helper.TaxedMoney);
                //明细价格
                db.AddInParam("numSaleTotal", helper.Money);
                //税额
                db.AddInParam("numTax", helper.tax);

                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);

                db.AddInParam("FromBillNumberID", 0);
                db.AddInParam("FromBillID", 0);
                db.AddInParam("requestbillnumberid", 0);
                db.AddInParam("requestbillid", 0);

                db.AddInParam("QuoteOrAskPriceBillnumberid", -1);

                // The cargo space must match both the product and the configured warehouse; when
                // none matches, an empty name is sent.
                var cargo = GoodsSpaces.FirstOrDefault(c => c.PTypeID == ptype.PtypeID && c.KTypeID == erpcfg.KTypeId);

                db.AddInParam("CargoSpace", cargo?.FullName ?? "");
                // A failure in the procedure is turned into a message naming the sku, which stops
                // the loop and makes AddErpOrder roll back.
                try
                {
                    db.ExecProc("Gp_UpdateOrderBill");
                }
                catch (Exception e)
                {
                    return ("导入订单明细失败【" + details[i].skuName + "】,原因：" + e.Message);
                }
            }

            return "";
        }

        /// <summary>
        /// Returns the CargoSpace rows for the warehouse whose product id is in the given list; the
        /// ids are spliced into the IN clause by ToJoinSqlString and only the warehouse id is a
        /// parameter.
        /// </summary>
        protected virtual List<CargoSpaceModel> GetCurrentCargos(IDataBase db, string kTypeId, IEnumerable<string> ptypeids)
        {
            db.AddInParam("KtypeID", kTypeId);
            return db.GetDataTable("select * from CargoSpace where KtypeID =@KtypeID and ptypeid in (" + ptypeids.ToJoinSqlString() + ")")
                .ToEntitiyList<CargoSpaceModel>();
        }

        /// <summary>
        /// Adds one freight line for the order's delivery fee, or returns "" without writing when
        /// extCfg is missing, its dlyFeePrec is empty, or the fee is zero or less. Returns "" on
        /// success or a message when the insert reports failure.
        /// </summary>
        protected virtual string AddOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg,
            int indexId, OrderIndexResult index, DateTime BillDate)
        {

            decimal dlyFee = index.dlyFee.ToDecimalIfNull();
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyFee <= 0)
            {
                return "";
            }
            // The line's unit is the sale unit when the product has one, otherwise the base unit
            // from GetCurrentPtypeUnitID, which itself falls back to "0".
            string unitsid = GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            DataTable minunits = GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            string munitId = "0";
            string munitQty = "1";
            string munitrate = "1";
            // With no sale-unit row, the base unit is used with quantity 1 and rate 1.
            if (minunits == null || minunits.Rows.Count == 0)
            {
                munitId = unitsid;
                munitQty = "1";
                munitrate = "1";
            }
            else
            {
                // With a sale-unit row, MQty is 1 divided by its rate, so a rate of 4 gives 0.25.
                // A rate that decimal.Parse cannot read, or a rate of 0, throws, and AddErpOrder's
                // catch rolls the order back. DataRow looks up column names case-insensitively, so
                // "unitsid" finds UnitsId.
                munitId = minunits.Rows[0]["unitsid"].ToString();
                munitQty = ("1".ToDecimal() / decimal.Parse(minunits.Rows[0]["rate"].ToString())).ToString("0.00", "", 0);
                munitrate = minunits.Rows[0]["rate"].ToString();
            }

            //根据仓库获取最新的生产日期
            var param = new QueryGoodsBatchParam();
            // The query carries the shop config and the stype as well; the returned dates and
            // batch number go straight into the insert parameters.
            param.cfg = cfg;
            param.ptypeId = erpcfg.DlyFeePTypeId;
            param.ktypeId = erpcfg.KTypeId;
            param.stypeid = erpcfg.STypeId;
            var info = SyncFactory.GetStock(cfg.shopID.ToString()).GetGoodsBatchInfo(db, param);

            db.AddInParam("ProduceDate", info.OutFactoryDate);
            db.AddInParam("ValidDate", info.UsefulEndDate);
            db.AddInParam("GoodsNumber", info.JobNumber);
            db.AddInParam("MUnitID", munitId);
            db.AddInParam("MQty", munitQty);
            db.AddInParam("MUnitRate", munitrate);
            db.AddInParam("billNumberID", indexId);
            //商品编码
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            // The fee is always booked as quantity 1 at the fee itself, so every price, total and
            // tax-inclusive field below equals dlyFee and tax is "0"; a fee of 12 gives price 12
            // and total 12.
            db.AddInParam("qty", 1);
            string tax = "0";

            db.AddInParam("price", dlyFee);
            db.AddInParam("ReachQty", 0);
            db.AddInParam("Comment", "");
            db.AddInParam("Checked", 0);
            db.AddInParam("TeamNO1", "");
            db.AddInParam("PassQty", 0);
            db.AddInParam("IsUnit2", 0);
            db.AddInParam("Discount", 1);
            //商品总额        
            db.AddInParam("TaxMoney", dlyFee);
            db.AddInParam("NTaxMoney", dlyFee);
            db.AddInParam("total", dlyFee);
            //折扣总额

            db.AddInParam("DiscountPrice", dlyFee);

            db.AddInParam("SalePrice", dlyFee);
            db.AddInParam("NSalePrice", dlyFee);
            db.AddInParam("NSaleTotal", dlyFee); //明细金额


            db.AddInParam("NTotal", dlyFee);
            //优惠单价
            db.AddInParam("NDiscountPrice", dlyFee);
            //含税单价
            db.AddInParam("NTaxPrice", dlyFee);
            //含税金额

            db.AddInParam("NTaxTotal", dlyFee);
            db.AddInParam("MSalePrice", dlyFee); //最小单位价格
            db.AddInParam("MDiscountPrice", dlyFee);
            db.AddInParam("MTaxPrice", dlyFee);

            db.AddInParam("CurMSalePrice", dlyFee);
            db.AddInParam("CurMDiscountPrice", dlyFee);
            db.AddInParam("CurMTaxPrice", dlyFee);
            db.AddInParam("TaxPrice", dlyFee);
            db.AddInParam("TaxTotal", dlyFee);
            db.AddInParam("SaleTotal", dlyFee);
            db.AddInParam("Tax", tax);
            //采购的话就是入库仓库否则就是出库仓库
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
            // CargoID comes from the ERP config, not from the cargo-space lookup used for goods
            // lines.
            db.AddInParam("CargoID", erpcfg.CargoID);
            db.AddInParam("UnitID", munitId);


            db.AddInParam("IsGift", 0);
            // Id numbers the freight line after the goods lines: an order with 3 items gets Id 4.
            db.AddInParam("Id", index.orderItems.Count + 1);
            db.AddInParam("NUnitID", munitId);
            db.AddInParam("NQty", 1);
            db.AddInParam("UnitRate", munitrate);
            // The parameter names added above must match the placeholders in GetOrderDetailSql; an
            // override of either method has to keep the two in step.
            if (!db.ExecSQL(GetOrderDetailSql()))
            {
                return "导入订单明细运费失败";
            }

            return "";
        }

        /// <summary>
        /// 返回订单明细导入的脚本
        /// </summary>
        /// <returns></returns>
        protected virtual string GetOrderDetailSql()
        {
            // Plain insert into OrderBill whose @ placeholders are supplied by
            // AddOrderDetailDlyFee; the column list and value list are in the same order and must
            // stay paired.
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
        /// Returns the UnitsId of the product's base unit from PType_Units_Ext, or "0" when the
        /// product or that unit row is not found.
        /// </summary>
        public virtual string GetCurrentPtypeUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0) { return "0"; }
            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// Returns the PType_Units_Ext row for the product's sale unit, including UnitsId and Rate,
        /// or null instead of an empty table; AddOrderDetailDlyFee checks for both.
        /// </summary>
        public virtual DataTable GetCurrentPtypeMUnitID(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            DataTable dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");

            if (dt == null || dt.Rows.Count == 0) { return null; }
            return dt;
        }

        /// <summary>
        /// The code is trimmed before matching, so surrounding spaces do not hide an existing bill;
        /// a match in either BillCode or explain counts.
        /// </summary>
        public virtual DataTable ExistsBillIndex(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode from OrderIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType");
        }

        /// <summary>
        /// Same query and "0" fallback as GetCurrentPtypeUnitID, but protected rather than public.
        /// </summary>
        protected virtual string GetCurrentPtypeUnitId(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.baseUnitId from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.baseUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0) { return "0"; }
            return dt.Rows[0]["UnitsId"].ToString();
        }

        /// <summary>
        /// Same query and null result as GetCurrentPtypeMUnitID, but protected rather than public.
        /// </summary>
        protected virtual DataTable GetCurrentPtypeMUnitId(IDataBase db, string ptypeid)
        {
            db.AddInParam("ptypeid", ptypeid);
            var dt = db.GetDataTable("select  p1.UnitsId,p1.Rate,p2.saleunitid from PType_Units_Ext p1, ptype p2 where  p1.ptypeid=p2.typeid and p1.ptypeid=@ptypeid and p2.SaleUnitId=p1.UnitsId");
            if (dt == null || dt.Rows.Count == 0) { return null; }
            return dt;
        }

        /// <summary>
        /// Returns the AtypeId of one BillAtype row for the bill type and stype, or "" when none
        /// exists.
        /// </summary>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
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
        /// Returns sysdata's period value as text; a missing row and a query error both give "0",
        /// and the error is written to the log instead of thrown.
        /// </summary>
        public virtual string GetPeriod(IDataBase db)
        {
            try
            {

                string SQL = @"select top 1 SubValue from sysdata where SubName='period'";
                var dt = db.GetDataTable(SQL);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";
                }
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


        /// <summary>
        /// Returns the first CargoID for the warehouse, or "1" when CargoType has no row for it.
        /// </summary>
        protected virtual string GetCurrentCargoID(IDataBase db, string ktypeid)
        {
            db.AddInParam("ktypeid", ktypeid);
            var dt = db.GetDataTable("select top 1 CargoID from CargoType where KtypeID=@ktypeid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "1";
            }
            return dt.Rows[0]["CargoID"].ToString();
        }

        /// <summary>
        /// 查询已导入ERP、对应销售单已审核且尚未回写的订单
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Orders are picked only once their next sync time has come: the current time is
            // formatted into the SQL and compared with NextSyncTime.
            var currentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Selects the shop's orders with issync 0 or 2 and fewer than 6 failures whose bill of
            // this type has an audited sale bill (ifcheck 't', BillType 11, redword 0, draft 0)
            // linked through OrderBill and not yet in RaldalinOrderM2CallBack. EcShopStorageID is
            // the mapped shop storage for the bill's warehouse, or 0 without a mapping;
            // erpWaybillcode and erpTEL come back empty.
            string sql = String.Format(@" select a.orderID,a.erpOrderNo,a.issync,'' as erpWaybillcode,'' as erpTEL,b.ktypeid as storageID,a.AssignId,a.parentOrderId,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.rec and shopID=a.shopID),0) as EcShopStorageID
                            from  RaldalinNewOrder a 
                            left join OrderIndex b on (a.erpOrderNo=b.BillCode)
                            left join stock  k  on k.typeId=b.ktypeid
                            where (a.issync=0 or a.issync=2) and b.BillType={0} 
                            -- and a.isCancel=0 
                            AND EXISTS(select a1.BillNumberId
                                                    from SaleBill  a1
                                                    inner JOIN BillIndex b1 on  a1.BillNumberId=b1.BillNumberId
                                                    INNER join OrderBill o on o.OrderID=a1.OrderID
                                                    where o.BillNumberId=b.BillNumberId 
                                                    and b1.ifcheck='t' and b1.BillType=11 and b1.redword=0 and b1.draft=0
                                                    and Not EXISTS(select id from RaldalinOrderM2CallBack where erpOrderNo=b1.BillCode))
                            AND a.shopId='{1}'
                                AND a.faileCount<6 AND a.NextSyncTime<='{2}' ", Billtype, shopId, currentTime);
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        //返回需要执行订单未到货终止出库的订单列表
        public override PageResult<List<RaldalinNewOrder>> GetUnSyncOrderStopList(IDataBase db, QueryOrderParam param)
        {
            // Picks the shop's non-cancelled orders whose bill of this type has BillOver = 1,
            // whose issync is not 1 and whose SyncOrderStopOutStorage is still 0.
            string sqlWhere = string.Format(@"select a.orderID
                            from RaldalinNewOrder a
                            inner join OrderIndex b on a.erpOrderNo=b.Billcode and b.billtype={0}
                            where a.shopID={1} and b.BillOver=1 and a.issync!=1 and a.isCancel=0 and a.SyncOrderStopOutStorage=0 ", Billtype, param.ShopId);
            // The query is wrapped as derived table y and paged; PageSize must be set before
            // GetResultToList, which fills the row and page counts.
            db.AddSelect("(" + sqlWhere + ") y", "y.orderID");
            db.PageSize = param.PageSize;
            int rowCount, pageCount;
            var data = db.GetResultToList<RaldalinNewOrder>(param.PageIndex, out rowCount, out pageCount);
            return new PageResult<List<RaldalinNewOrder>>
            {
                data = data,
                pageCount = pageCount,
                pageSize = param.PageSize,
                rowCount = rowCount
            };
        }

        /// <summary>
        /// 删除ERP的订单
        /// </summary>
        public override bool delErpOrder(IDataBase db, RaldalinConfig cfg, OrderIndexResult order)
        {
            // The join to OrderIndex is filtered on billtype in the WHERE clause, so an order
            // without a matching bill yields no row, just like an unknown or cancelled order, and
            // the method then returns true without deleting.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.billNumberID
                            from RaldalinNewOrder a
                            left join OrderIndex b on a.erpOrderNo = b.Billcode
                            where a.isCancel =0  and b.billtype='{0}' and a.shopId = '{1}' and a.orderID=@orderID", Billtype, cfg.shopID);
            db.AddInParam("orderID", order.orderID);
            DataRow row = db.GetDataRow(sql);
            //erp中不存在
            if (row == null) return true;

            try
            {
                // Gp_DelOrderBill is run for the found bill number with this bill type and the Del
                // action; any exception is passed on to the caller.
                db.AddInParam("OrderBillNumberID", row["billNumberID"].ToString());
                db.AddInParam("OrderBilltype", Billtype);
                db.AddInParam("chvExcType", "Del");
                db.ExecProc("Gp_DelOrderBill");
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 根据商城订单id，商城订单明细id，erp订单编码，获取CallBack参数实体，用以处理订单回写
        /// </summary>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //1.先取出匹配出来的数据， 2.再取出没有匹配出来的数据
            string sql = @"
                        select 
                        a.PtypeId,a.Qty,b.rec as Pid,q.EcShopSkuID,0 as IsGift,q.OwnerID,0 as itemID,bill.billCode as ErpOrderId
                        from salebill a
                        left JOIN BillIndex  bill on a.billNumberId=bill.billNumberId and Bill.billtype='11'
                        left join ptype b on  a.PtypeId=b.typeId
                        left join RaldalinProductRelations q on b.rec=q.ErpProductID  and q.shopID=@shopID
                        where  b.rec=q.ErpProductID
                        and  q.EcShopSkuID  in(select  goodsID  from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID)  and 
                        a.BillNumberId in(
                            select a1.BillNumberId
                            from SaleBill  a1
                            inner JOIN BillIndex b1 on  a1.BillNumberId=b1.BillNumberId
                            INNER join OrderBill o on o.OrderID=a1.OrderID
                            inner JOIN OrderIndex o1 on o1.billNumberId=o.billNumberID
                            where 
                            NOT EXISTS(select Id from RaldalinOrderM2CallBack where ErpOrderNo=b1.BillCode)
                            and b1.ifcheck='t' and b1.BillType=11 and b1.redword=0 and b1.draft=0
                            and o1.Billcode=@erpBillcode
                        );";

            // A second SELECT is appended so one GetDataSet call returns two tables: Tables[0]
            // holds sale-bill lines from audited, not yet called-back sale bills of this ERP bill,
            // limited to products mapped to skus still short (erpQty < qty); Tables[1] holds those
            // short order items, ordered by itemID then goodsType.
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var res = db.GetDataSet(sql);
            OrderCallBackParam getParam = new OrderCallBackParam
            {
                ErpDt = res.Tables[0],
                ecdt = res.Tables[1]
            };
            // A copy of the ERP table is taken before OrderCallBackUtil.GetOrderItems runs and is
            // put back as ErpDt afterwards, so the returned ErpDt holds the rows as queried
            // whatever GetOrderItems does to the original; ecdt is replaced by that method's
            // result.
            var erpdt = res.Tables[0].Copy();
            getParam.ecdt = OrderCallBackUtil.GetOrderItems(getParam);
            getParam.ErpDt = erpdt;
            return getParam;
        }

        /// <summary>
        /// 获取同步成功的商城订单中取消的订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        public override DataTable GetSyncOrderCancelAllList(IDataBase db, RaldalinConfig cfg)
        {
            // Returns each non-cancelled order of the shop that has a bill of this type, with its
            // bill number; no time or sync-state filter is applied.
            string sql = string.Format(@"select a.orderID,a.erpOrderNo,a.issync,b.BillNumberId
                            from RaldalinNewOrder a
                            left join OrderIndex b on a.erpOrderNo = b.Billcode
                            where  a.isCancel=0 and b.billtype='{0}'  and a.shopId = '{1}'", Billtype, cfg.shopID);
            return db.GetDataTable(sql);

        }

        public override List<RaldalinNewOrder> GetExistsOrder(IDataBase db, int shopId, List<string> orderIds)
        {
            // Order ids are joined into the IN list with ToJoinSqlString. An order is returned
            // only when its erpOrderNo equals an OrderIndex BillCode or explain, of any bill type,
            // because the WHERE clause repeats the join condition.
            string idSql = orderIds.ToJoinSqlString();
            string sql = string.Format(@"select a.orderID,a.erpOrderNo 
                            from RaldalinNewOrder a 
                            LEFT JOIN  OrderIndex b on (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain)
                            where (a.erpOrderNo=b.BillCode or a.erpOrderNo=b.explain)  
                            and a.orderID in ({0}) and a.shopID='{1}';", idSql, shopId);

            return db.GetDataTable(sql).ToEntitiyList<RaldalinNewOrder>();
        }


        /// <summary>
        /// 订单数量的记账方法-撤销订单使用
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="way">逻辑处理：- 下单记（撤销）add-"+"，订单记（撤销）add-"-"</param>
        public virtual void QtyCalc(IDataBase db, int indexId, string way = "+")
        {
            // Runs GP_Deal_OrderQTY for the bill with this bill type and the given way, "+" by
            // default; any exception is caught and dropped, so the caller gets no sign of failure.
            try
            {
                //这个SP：GP_Deal_OrderQTY
                string sql = @"exec GP_Deal_OrderQTY @indexId,@billtype,@way;";
                db.AddInParam("indexId", indexId.ToString());
                db.AddInParam("billtype", Billtype);
                db.AddInParam("way", way);
                db.ExecSQL(sql);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Re-imports the order recorded in a log entry, fetching it again from the shop service.
        /// It returns "日志不存在" when the log is missing, "商城订单已不存在" when the order cannot be fetched,
        /// "同步失败" when the import fails and "0" on success, so "0" means success here while it
        /// means failure from AddErpOrder.
        /// </summary>
        public override string ImportOrderByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINOrderLogDal logDal = new RALDALINOrderLogDal();
            var log = logDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }

            RaldalinServiceAPI svc = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> p = new Dictionary<string, string>();
            p["orderID"] = log.OrderId;
            p["timeType"] = "2";
            var order = svc.OrderGetAll(p);
            // The inner check can only be true when the call returned orders along with a non-zero
            // code; only then is a failure event raised for the fetched order.
            if (order == null || order.code != 0 || order.result.orders.Count == 0)
            {
                if (order != null && order.result != null && order.result.orders != null && order.result.orders.Count > 0)
                {
                    callEvent(cfg, order.result.orders[0], false);
                }
                return "商城订单已不存在";
            }

            // AddErpOrder is called directly with job batch 0, not through MutexHelper as in
            // ImportOrder. Both "1" and "" count as success, so an order already in the ERP still
            // sets the log state to 1 and fires a success event.
            string res = AddErpOrder(cfg, 0, order.result.orders[0]);
            if (res != "1" && res != "")
            {
                callEvent(cfg, order.result.orders[0], false);
                return "同步失败";
            }
            logDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            callEvent(cfg, order.result.orders[0], true);
            return "0";
        }



        public override Dictionary<string, int> GetAllOrderCountByDateTime(IDataBase db, DateTime start, DateTime end)
        {
            // Groups bills by a 7-character year-month key. The end date has no time part, but
            // imported bills are stored at midnight, so orders on the end date are still counted.
            // Bills with a matching erpOrderNo in RaldalinNewOrder are left out.
            var sql = "select CONVERT(varchar(7),BillDate, 23) as [date],count(1) as [count] \r\n" +
                      "from OrderIndex a\r\n" +
                      "where BillType=300 \r\n" +
                      "and BillDate >= '" + start.ToString("yyyy-MM-dd") + "' and BillDate <= '" + end.ToString("yyyy-MM-dd") + "'\r\n" +
                      "and not exists (select 1 from RaldalinNewOrder where a.BillCode=erpOrderNo)\r\n" +
                      "group by CONVERT(varchar(7),BillDate, 23);";
            // Each row's date key maps to its count read with ToInt32IfNull; the GROUP BY keeps
            // the keys unique within the result.
            return db.GetDataTable(sql).ToDictionary(k => k["date"].ToString(), v => v["count"].ToInt32IfNull());
        }
    }
}
