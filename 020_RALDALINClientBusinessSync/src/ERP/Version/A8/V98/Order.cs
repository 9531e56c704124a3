/*
 * Imports online-shop sales orders and return orders into the ERP's BillIndex, SaleBill and
 * saleBackBill tables, and reads checked ERP bills that still have to be synced back. AddErpOrder
 * opens a transaction on the shop's database and resolves the ERP settings. It then calls, in
 * order, addOrderIndex for the header, AddOrderIndexCustom, addOrderDetail for the item lines,
 * addOrderDetailDlyFee for the freight line and addRelation, rolling back and logging on the first
 * failure. The header's identity value links every detail row through billNumberID, so the header
 * must be inserted first. addErpReturnedOrder follows the same pattern with addReturnedOrderIndex
 * and addReturnedOrderDetail, while GetUnSyncList and SyncReturnedOrderStatus query bills waiting
 * to be synced.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V98
{
    /// <summary>
    /// 销售订单
    /// </summary>
    public class Order : V97.Order
    {

        #region 添加订单
        /// <summary>
        /// 添加订单
        /// </summary>
        public override string AddErpOrder(RaldalinConfig cfg, int JobbatchId, OrderIndexResult order, string ErpOrderNo)
        {
            // Failure logs below are written after the rollback and get null as their last
            // argument; only the success log receives db.
            RALDALINOrderLogDal logBll = new RALDALINOrderLogDal();
            RaldalinOrderDal raldalinOrderBll = new RaldalinOrderDal();
            // Each shop has its own database, chosen by shop id; every step below shares this db
            // and its transaction.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // Everything from the cancellation check to the relation record runs in one
                // transaction, so a failed step leaves no partial bill behind.
                db.BeginTransaction();
                // An order already marked cancelled for this shop is skipped without a log,
                // returning an empty string instead of "0" so the caller can tell it apart from a
                // failure.
                if (raldalinOrderBll.IsCancel(db, order.orderID, cfg.shopID))
                {
                    db.RollbackTransaction();
                    return string.Empty;
                }
                //Bug 2016-9-19 修改不同门店的订单取消映射问题
                if (raldalinOrderBll.IsCancel(db, order.orderID, cfg.shopID))
                {
                    db.RollbackTransaction();
                    return string.Empty;
                }
                //erp基本信息配置
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without ERP base settings there are no customer, warehouse or staff ids to
                // write, so the import stops with a failed log and returns "0".
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    logBll.addLog(cfg.shopID, JobbatchId, order, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogMassageStatus.failed, null);
                    return "0";
                }

                //根据旺店通配置的卖家昵称(买家昵称),获取erp客户设置
                var erpCusCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, order.userID);
                if (erpCusCfg != null && !string.IsNullOrEmpty(erpCusCfg.BtypeID))
                {
                    erpcfg.BTypeId = erpCusCfg.BtypeID;
                    erpcfg.BTypeId2 = erpCusCfg.BtypeID2;
                }

                // Turns createTime into a midnight timestamp string in the form yyyy-MM-dd
                // 00:00:00.000, with default(DateTime) as the fallback; the header binds this
                // string as BillDate and the detail steps parse it back into a DateTime.
                order.createTime = order.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd 00:00:00.000");

                // GetOrderErpCfg may return adjusted settings for this order, so CargoID is looked
                // up afterwards from the final KTypeId; every item line and the freight line bind
                // this CargoID.
                erpcfg = OrderImportUtil.GetOrderErpCfg(db, erpcfg, erpCusCfg, cfg, order);
                erpcfg.CargoID = GetCurrentCargoID(db, erpcfg.KTypeId);
                //添加订单主表数据
                var indexId = addOrderIndex(db, cfg, erpcfg, order);

                // addOrderIndex returns -1 when a bill with the same ERP number exists, and that
                // case rolls back silently with an empty string, like a cancelled order. It is
                // called without ErpOrderNo, so the number comes from getErpNumber.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return string.Empty;
                }
                // Any other value below 1 means the header insert gave no usable identity, and it
                // is logged as a failed import.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logBll.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogMassageStatus.failed, null);
                    return "0";
                }

                // Custom header fields are stored against the new header id before any detail row
                // is written.
                if (!AddOrderIndexCustom(db, cfg, indexId, order))
                {
                    db.RollbackTransaction();
                    logBll.addLog(cfg.shopID, JobbatchId, order, "导入自定义表头失败", (int)LogMassageStatus.failed, null);
                    return "0";
                }

                ///添加订单详情
                string msg = addOrderDetail(db, cfg, erpcfg, indexId, order.orderItems, order.createTime.ToDateTimeIfNull(default(DateTime)));
                // addOrderDetail returns an empty string on success or a message naming the
                // failing SKU, which becomes the log text.
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    logBll.addLog(cfg.shopID, JobbatchId, order, msg, (int)LogMassageStatus.failed, null);
                    return "0";
                }

                //添加运费
                msg = addOrderDetailDlyFee(db, cfg, erpcfg, indexId, order, order.createTime.ToDateTimeIfNull(default(DateTime)));
                // The freight step returns an empty string both when it adds the line and when it
                // skips it, so only a real insert failure aborts the import.
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    logBll.addLog(cfg.shopID, JobbatchId, order, msg, (int)LogMassageStatus.failed, null);
                    return "0";
                }

                //添加订单标记
                if (!raldalinOrderBll.addRelation(db, cfg, order))
                {
                    // If addRelation fails, the header and every line already inserted are rolled
                    // back with it.
                    db.RollbackTransaction();
                    logBll.addLog(cfg.shopID, JobbatchId, order, "订单导入失败", (int)LogMassageStatus.failed, null);
                    return "0";
                }

                // The success log is written before the commit and is the only log call here that
                // receives db.
                logBll.addLog(cfg.shopID, JobbatchId, order, "导入订单成功", (int)LogMassageStatus.successed, "", db);

                // The commit happens before QtyCalc, so the quantity procedure runs outside the
                // transaction, and its exceptions, swallowed inside QtyCalc, cannot change the "1"
                // result.
                db.CommitTransaction();
                //订单计算器插入
                QtyCalc(db, indexId, "+", billtype);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back and is logged with its message, including a parse or
                // division error from the unit conversion in the detail step; control then falls
                // through to return "0".
                db.RollbackTransaction();
                logBll.addLog(cfg.shopID, JobbatchId, order, "导入订单引发异常:" + ex.Message, (int)LogMassageStatus.exceptioned, null);
            }
            finally
            {
                // DestroyTransaction runs on every exit path, including the early returns inside
                // the try.
                db.DestroyTransaction();
            }
            return "0";
        }
        #endregion

        #region 添加订单主表
        /// <summary>
        /// 添加订单主表
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            // An explicit ErpOrderNo is used as the bill code; an empty one is replaced by the
            // number getErpNumber derives from the order id and shop id.
            string _ErpOrderNo = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                _ErpOrderNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }

            //验证Erp中是否已经存在
            DataTable dtable = ExistsBill(db, _ErpOrderNo, billtype);
            // Any existing row with this bill code and billtype makes the method return -1 without
            // inserting, which AddErpOrder treats as a silent skip.
            if (dtable != null && dtable.Rows.Count > 0)
            {
                return -1;
            }

            // alertday is fixed at 9999 and Rate at 1 directly in the VALUES list, not through
            // parameters.
            string indexSql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5)
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, @atypeid, @draft, @CID, @DealBTypeID, @Ntotalmoney, @atypeid1, 1,@preferencemoney,@NPreferenceMoney,@ntotalinmoney,@UF5)";

            // Appending select @@IDENTITY makes the batch return the identity generated by the
            // insert, which becomes the header id that detail rows reference.
            indexSql += "select @@IDENTITY;";

            // The period comes from the database, and the comment text is built from the order
            // with 255 as its length limit.
            string period = GetPeriod(db);
            string comment = OrderImportUtil.GetCommentStr(index, cfg, 255);

            // This value is bound to atypeid1 and is separate from the atypeid parameter below.
            string atypeid = GetAtypeid(db, erpcfg.STypeId, billtype);

            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            // atypeid takes the settings' AtypeId only when payStatus is "1"; otherwise an empty
            // string is stored.
            db.AddInParam("atypeid", index.payStatus == "1" ? erpcfg.AtypeId : "");
            // The ERP number goes to Billcode, explain, Audit_explain and UF5; GetUnSyncList later
            // matches orders on both Billcode and UF5.
            db.AddInParam("BillCode", _ErpOrderNo);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", billtype);
            db.AddInParam("Explain", _ErpOrderNo);
            db.AddInParam("Comment", comment);
            // btypeid takes BTypeId2 while DealBTypeID takes BTypeId, so a customer override from
            // AddErpOrder changes both columns.
            db.AddInParam("BtypeId", erpcfg.BTypeId2);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // draft is stored as true, and GetUnSyncList only picks bills whose draft is 0, so an
            // imported bill is not synced back while it stays a draft.
            db.AddInParam("draft", true);
            // The delivery company name goes into the TEL column, which GetUnSyncList reads back
            // as erpTEL and ErpdlyCorpcode.
            db.AddInParam("TEL", index.dlyCorpName);
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", index.waybill);
            db.AddInParam("totalmoney", index.itemsFee);
            // Preference money is pmtFee plus couponFaceValue, each falling back to 0 when it does
            // not convert; pmtFee 5 and couponFaceValue 3 give 8 in both preferencemoney and
            // NPreferenceMoney.
            db.AddInParam("preferencemoney", (index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0)));
            db.AddInParam("NPreferenceMoney", (index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0)));
            // totalqty is taken from itemsQty as sent by the shop and is not recomputed from the
            // lines.
            db.AddInParam("totalqty", index.itemsQty);
            // ifcheck starts as "f", and both sync queries select only bills whose ifcheck is 't'.
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", _ErpOrderNo);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("Ntotalmoney", index.itemsFee);
            db.AddInParam("UF5", _ErpOrderNo);
            return (db.ExecSQLReturnObj(indexSql)).ToInt32IfNull();
        }
        #endregion

        #region 添加明细sql
        /// <summary>
        /// 订单sql
        /// </summary>
        public override string detailSql
        {
            // Returns the parameterised SaleBill insert shared by addOrderDetail and
            // addOrderDetailDlyFee; ClearQty is fixed at 0 and every other column is bound by
            // name, so both callers add each parameter listed here before executing it.
            get
            {
                return @"INSERT  INTO SaleBill ( billNumberID, ptypeid, qty, SalePrice, Discount, DiscountPrice, costprice, total, TaxPrice,
                                                                TaxTotal, Comment, OrderID, IsUnit2, InputCostPrice, GoodsOrder, BackQty, GoodsCostPrice,
                                                                GoodsCostTotal, SaleTotal, Tax, KTypeID, Stypeid, ShareFee, OutFactoryDate, NSalePrice,
                                                                NSaleTotal, NDiscountPrice, NTotal, NTaxPrice, NTaxTotal, MQty, MSalePrice, MDiscountPrice,
                                                                MTaxPrice, CurMSalePrice, CurMDiscountPrice, CurMTaxPrice, ItemID, IsCombined, UnitID, MUnitID,
                                                                CargoID, TaxMoney, NTaxMoney, MUnitRate,ETypeID,ClearQty,IsGift,ShowOrder,PromoType)
                                        VALUES  ( @billNumberID, @ptypeid, @qty, @SalePrice, @Discount, @DiscountPrice, @costprice, @total, @TaxPrice, @TaxTotal,
                                                  @Comment, @OrderID, @IsUnit2, @InputCostPrice, @GoodsOrder, @BackQty, @GoodsCostPrice, @GoodsCostTotal,
                                                  @SaleTotal, @Tax, @KTypeID, @Stypeid, @ShareFee, @OutFactoryDate, @NSalePrice, @NSaleTotal, @NDiscountPrice,
                                                  @NTotal, @NTaxPrice, @NTaxTotal, @MQty, @MSalePrice, @MDiscountPrice, @MTaxPrice, @CurMSalePrice,
                                                  @CurMDiscountPrice, @CurMTaxPrice, @ItemID, @IsCombined, @UnitID, @MUnitID, @CargoID, @TaxMoney, @NTaxMoney,
                                                  @MUnitRate,@ETypeID,0,@IsGift,@ShowOrder,@PromoType)";
            }
        }
        #endregion

        #region 添加订单详情
        /// <summary>
        /// 添加订单详情
        /// </summary>
        public override string addOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<OrderDetailResult> details, DateTime BillDate)
        {
            // Each item becomes one SaleBill row linked by billNumberID; the first failure returns
            // its message at once, leaving the rows already inserted to the caller's rollback.
            for (int i = 0, j = details.Count; i < j; i++)
            {
                string sql = detailSql;
                // The shop SKU is mapped to an ERP product id; an empty id, "-1" or "-2" counts as
                // unmapped and stops the whole detail step.
                string ptypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // The base unit id and the extra unit table are read per product; with no extra
                // unit row, the line is stored in the base unit with MQty equal to qty and a rate
                // of 1.
                string unitsid = GetCurrentPtypeUnitID(db, ptypeid);
                DataTable mtable = GetCurrentPtypeMUnitID(db, ptypeid);
                string munitsid = "0";
                string mqty = "1";
                decimal mRate = 1;
                if (mtable == null || mtable.Rows.Count == 0)//没有基本单位
                {
                    munitsid = unitsid;
                    mqty = details[i].qty;
                    mRate = 1;
                }
                else
                {
                    // Otherwise the first row's rate and unitsid are used, and MQty is qty divided
                    // by the rate to two decimals: qty 5 with rate 2 gives "2.50". A non-numeric
                    // or zero rate throws here and ends in AddErpOrder's catch.
                    mRate = decimal.Parse(mtable.Rows[0]["rate"].ToString());
                    munitsid = mtable.Rows[0]["unitsid"].ToString();
                    mqty = (details[i].qty.ToDecimal() / mRate).ToString("0.00");
                }

                db.AddInParam("MUnitID", munitsid);
                db.AddInParam("MQty", mqty);
                db.AddInParam("MUnitRate", mRate);

                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                // qty, price and total are bound as the order's strings, while the tax price
                // columns get their decimal conversions, with 0 as the fallback.
                db.AddInParam("qty", details[i].qty);
                db.AddInParam("discount", 1);
                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);

                decimal price = 0;
                decimal total = 0;
                price = details[i].price.ToDecimal(0);
                total = details[i].total.ToDecimal(0);

                string tax = "0";

                db.AddInParam("TaxMoney", 0);
                db.AddInParam("NTaxMoney", 0);
                db.AddInParam("total", details[i].total);
                db.AddInParam("DiscountPrice", details[i].price);
                db.AddInParam("SalePrice", details[i].price);
                db.AddInParam("NSalePrice", details[i].price);
                db.AddInParam("NSaleTotal", details[i].total);
                db.AddInParam("NDiscountPrice", details[i].price);
                db.AddInParam("NTotal", details[i].total);
                db.AddInParam("NTaxPrice", price);
                db.AddInParam("NTaxTotal", total);

                // Prices in the extra unit are the unit price times the rate: price 10 with rate 2
                // gives 20 for MSalePrice, MDiscountPrice, MTaxPrice and the Cur columns.
                decimal Munitprice = details[i].price.ToDecimalIfNull(0) * mRate;
                db.AddInParam("MSalePrice", Munitprice);
                db.AddInParam("MDiscountPrice", Munitprice);
                db.AddInParam("MTaxPrice", (price * mRate));
                db.AddInParam("CurMSalePrice", Munitprice);
                db.AddInParam("CurMDiscountPrice", Munitprice);
                db.AddInParam("CurMTaxPrice", (price * mRate));

                db.AddInParam("TaxPrice", price);
                db.AddInParam("TaxTotal", total);
                db.AddInParam("SaleTotal", details[i].total);
                db.AddInParam("Comment", "");
                db.AddInParam("OrderID", -1);
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);

                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsCostPrice", -1);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("Tax", tax);
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("ShareFee", 0);
                // OutFactoryDate is the import time, not the order date passed in as BillDate.
                db.AddInParam("OutFactoryDate", DateTime.Now);
                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                db.AddInParam("CargoID", erpcfg.CargoID);
                db.AddInParam("UnitID", unitsid);
                db.AddInParam("ETypeID", erpcfg.ETypeId);
                // A productType of "1" marks the line as a gift; any other value stores 0.
                int IsGift = details[i].productType == "1" ? 1 : 0;//特殊sku,判断为赠品

                db.AddInParam("IsGift", IsGift);
                db.AddInParam("PromoType", 0);
                // ShowOrder is the zero-based item index, so lines keep the sequence of the
                // order's items.
                db.AddInParam("ShowOrder", i);
                // ExecSQL returning false ends the loop with a message naming the SKU.
                if (!db.ExecSQL(sql))
                {
                    return "导入订单明细失败【" + details[i].skuName + "】";
                }
            }
            // An empty string tells AddErpOrder that every line was inserted; an empty item list
            // gives the same result.
            return "";
        }
        #endregion

        #region 添加运费明细
        /// <summary>
        /// 添加运费明细
        /// </summary>
        public override string addOrderDetailDlyFee(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult index, DateTime BillDate)
        {
            // The freight is converted to a decimal with 0 as the fallback.
            decimal dlyfee = index.dlyFee.ToDecimalIfNull(0);

            // No freight line is written when the shop has no extended config, dlyFeePrec is
            // empty, or the freight is zero or negative; returning an empty string lets
            // AddErpOrder carry on.
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec) || dlyfee <= 0)
            {
                return "";
            }

            // The freight product id comes from the ERP settings and goes through the same unit
            // lookup as item lines.
            string unitsid = GetCurrentPtypeUnitID(db, erpcfg.DlyFeePTypeId);
            DataTable mtable = GetCurrentPtypeMUnitID(db, erpcfg.DlyFeePTypeId);
            string munitsid = "0";
            string mqty = "1";
            string mRate = "1";
            if (mtable == null || mtable.Rows.Count == 0)//没有基本单位
            {
                munitsid = unitsid;
                mqty = "1";
                mRate = "1";
            }
            else
            {
                munitsid = mtable.Rows[0]["unitsid"].ToString();
                // With an extra unit, MQty is 1 divided by its rate to two decimals (rate 4 gives
                // "0.25", rate 3 gives "0.33"), and the rate is bound as the text read from the
                // table.
                mqty = (1 / decimal.Parse(mtable.Rows[0]["rate"].ToString())).ToString("0.00");
                mRate = mtable.Rows[0]["rate"].ToString();
            }

            db.AddInParam("MUnitID", munitsid);
            db.AddInParam("MQty", mqty);
            db.AddInParam("MUnitRate", mRate);

            db.AddInParam("billNumberID", indexId);
            db.AddInParam("ptypeid", erpcfg.DlyFeePTypeId);
            // The freight line has quantity 1, with the freight as both price and total; unlike
            // item lines, its M and Cur prices are not multiplied by the rate.
            db.AddInParam("qty", 1);
            db.AddInParam("discount", 1);
            db.AddInParam("costprice", 0);
            db.AddInParam("goodsno", 0);

            decimal price = 0;
            decimal total = 0;
            price = dlyfee;
            total = dlyfee;

            string tax = "0";

            db.AddInParam("TaxMoney", 0);
            db.AddInParam("NTaxMoney", 0);
            db.AddInParam("total", dlyfee);
            db.AddInParam("DiscountPrice", dlyfee);
            db.AddInParam("SalePrice", dlyfee);
            db.AddInParam("NSalePrice", dlyfee);
            db.AddInParam("NSaleTotal", dlyfee);
            db.AddInParam("NDiscountPrice", dlyfee);
            db.AddInParam("NTotal", dlyfee);
            db.AddInParam("NTaxPrice", price);
            db.AddInParam("NTaxTotal", total);
            db.AddInParam("MSalePrice", dlyfee);
            db.AddInParam("MDiscountPrice", dlyfee);
            db.AddInParam("MTaxPrice", price);
            db.AddInParam("CurMSalePrice", dlyfee);
            db.AddInParam("CurMDiscountPrice", dlyfee);
            db.AddInParam("CurMTaxPrice", dlyfee);

            db.AddInParam("TaxPrice", price);
            db.AddInParam("TaxTotal", total);
            db.AddInParam("SaleTotal", dlyfee);
            db.AddInParam("Comment", "");
            db.AddInParam("OrderID", -1);
            db.AddInParam("IsUnit2", 0);
            db.AddInParam("InputCostPrice", 0);
            db.AddInParam("GoodsOrder", -1);

            db.AddInParam("BackQty", 0);
            db.AddInParam("GoodsCostPrice", -1);
            db.AddInParam("GoodsCostTotal", 0);
            db.AddInParam("Tax", tax);
            db.AddInParam("KTypeID", erpcfg.KTypeId);
            db.AddInParam("Stypeid", erpcfg.STypeId);
            db.AddInParam("ShareFee", 0);
            db.AddInParam("OutFactoryDate", DateTime.Now);
            db.AddInParam("ItemID", 0);
            db.AddInParam("IsCombined", 0);
            db.AddInParam("CargoID", erpcfg.CargoID);
            db.AddInParam("UnitID", unitsid);
            db.AddInParam("ETypeID", erpcfg.ETypeId);
            // The freight line is not flagged as a gift.
            db.AddInParam("IsGift", "0");
            db.AddInParam("PromoType", 0);
            // ShowOrder is the item count plus 1, so with 3 items, numbered 0 to 2, the freight
            // line gets 4 and sorts after every item.
            db.AddInParam("ShowOrder", index.orderItems.Count + 1);

            // Uses the same detailSql as the item lines, so the same parameter set has to be
            // complete here.
            if (!db.ExecSQL(detailSql))
            {
                return "导入订单明细运费失败";
            }

            return "";
        }
        #endregion

        #region 订单计算器插入
        /// <summary>
        /// 客户中心计算
        /// </summary>
        public override void QtyCalc(IDataBase db, int indexId, string way = "+", string _billtype = "11")
        {
            // Runs GP_Deal_DraftQTY with the header id, the bill type and the way; any exception
            // is swallowed, so callers never see a failure from this step.
            try
            {
                string sql_count = "exec GP_Deal_DraftQTY @DraftIndexId,@DraftBillType,@DraftWay;";
                db.AddInParam("DraftIndexId", indexId.ToString());
                db.AddInParam("DraftBillType", _billtype);
                db.AddInParam("DraftWay", way);
                db.ExecSQL(sql_count);
            }
            catch { }
        }
        #endregion

        #region 添加退货订单
        /// <summary>
        /// 添加退货订单
        /// </summary>
        public override string addErpReturnedOrder(RaldalinConfig raldalinConfig, int JobbatchId, returnedOrderListResult returnedOrder)
        {
            // Return import mirrors AddErpOrder: one transaction on the shop database, a rollback
            // plus a return log on each failed step, "1" on success and "0" otherwise.
            IDataBase db = DataBaseHelper.GetDB(raldalinConfig.shopID.ToString());
            try
            {
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpType(db, raldalinConfig);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    new RALDALIN.RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogMassageStatus.failed);
                    return "0";
                }
                //根据旺店通配置的卖家昵称(买家昵称),获取erp客户设置
                var erpCusCfg = SyncFactory.GetConfig(raldalinConfig.shopID.ToString()).GetErpBtypeByEcShopUserId(db, raldalinConfig.shopID, returnedOrder.userID);
                // A customer setting with a BtypeID replaces only BTypeId, because the return
                // header binds BTypeId to both btypeid and Dealbtypeid.
                string erpBTypeID = erpCusCfg == null || string.IsNullOrEmpty(erpCusCfg.BtypeID) ? erpcfg.BTypeId : erpCusCfg.BtypeID;
                erpcfg.BTypeId = erpBTypeID;
                // createTime becomes a date-only string, with the current time as the fallback; it
                // is parsed again for the detail step, where it becomes OutFactoryDate.
                returnedOrder.createTime = returnedOrder.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");

                int indexId = addReturnedOrderIndex(db, raldalinConfig, erpcfg, returnedOrder);
                // Unlike order import, an existing bill with the same return number is logged
                // instead of being skipped silently.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    new RALDALIN.RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "erp中已存在相同的退货单号的退货单", (int)LogMassageStatus.exceptioned);
                    return "0";
                }

                // The later failure logs use literal statuses 4, 5, 6 and 7 instead of
                // LogMassageStatus members.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    new RALDALIN.RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,主表操作错误", 4);
                    return "0";
                }
                string msg = addReturnedOrderDetail(db, raldalinConfig, erpcfg, indexId, returnedOrder.returnedItems, returnedOrder.createTime.ToDateTimeIfNull(default(DateTime)));
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    new RALDALIN.RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "退货单导入失败,明细表操作错误," + msg, 5);
                    return "0";
                }
                //订单计算器插入
                QtyCalc(db, indexId, "+", returnedBilltype);

                // QtyCalc has already run before this check and before the commit, unlike order
                // import, where it runs after the commit.
                if (!new RALDALIN.RaldalinReturnedOrderDal().AddReturned(db, raldalinConfig.shopID, returnedOrder, ""))
                {
                    db.RollbackTransaction();
                    new RALDALIN.RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单记录临时表出错", 6);
                    return "0";
                }

                new RALDALIN.RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单成功", (int)LogMassageStatus.successed);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // An exception rolls back and logs its message before the method falls through to
                // return "0".
                db.RollbackTransaction();
                new RALDALIN.RaldalinReturnedOrderDal().AddReturnedLog(raldalinConfig.shopID, JobbatchId, returnedOrder, "导入退货单引发异常:" + ex.Message, 7);
            }
            return "0";
        }

        /// <summary>
        /// 增加退货单主表
        /// </summary>
        public virtual int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // The bill code comes from getTH_ErpNumber using the return id and shop id, and an
            // existing bill with that code and returnedBilltype makes the method return -1.
            string _ErpOrderNo = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);

            //验证Erp中是否已经存在
            DataTable dtable = ExistsBill(db, _ErpOrderNo, returnedBilltype);
            if (dtable != null && dtable.Rows.Count > 0)
            {
                return -1;
            }
            // In the VALUES list, Dealbtypeid and Ntotalmoney reuse @btypeid and @totalmoney, and
            // alertday is the literal '9999'.
            string indexSql = @"INSERT INTO [BillIndex] ([btypeid],[etypeid],[ktypeid],[BillDate],[Billcode],[billtype],[totalmoney],
	                                                   [totalinmoney],[totalqty],[period],[Checke],[RedWord],[comment],[explain],[Tax],[OrderId],
	                                                   [waybillcode],[TEL],[DtypeId],STypeID,ifcheck,ptypeid,ktypeid2,vipCZMoney,ktypeid3,
                                                       checkTime,IfAudit,Assessor,Audit_explain,OtherInOutType,alertday,draft,atypeid1,Dealbtypeid,Ntotalmoney,CID)
                                           VALUES(
		                                           @btypeid,@etypeid,@ktypeid,@BillDate,@Billcode,@billtype,@totalmoney,
                                                   @totalinmoney,@totalqty,@period,@Checke,@RedWord,@Comment,@explain,@Tax,@OrderId,
                                                   @WayBillCode,@TEL,@DtypeId,@STypeID,@ifcheck,@ptypeid,@ktypeid2,@vipCZMoney,@ktypeid3,
                                                   @checkTime,@IfAudit,@Assessor,@Audit_explain,@OtherInOutType,'9999',@draft,@atypeid1,@btypeid,@totalmoney,@CID
                                                 );";
            indexSql += "select @@IDENTITY;";
            string atypeid = GetAtypeid(db, erpcfg.STypeId, billtype);

            string period = GetPeriod(db);
            db.AddInParam("BillCode", _ErpOrderNo);
            db.AddInParam("BillDate", index.createTime);
            db.AddInParam("BillType", returnedBilltype);
            // The built comment goes to Explain, cut to 250 by SubOrderCommentLength, while
            // Comment stays empty.
            string comment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Explain", SubOrderCommentLength(comment, 250));
            db.AddInParam("Comment", "");

            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            // Totals skip items whose returnedItemID is "0": totals of 30 for item "12" and 20 for
            // item "0" give a totalmoney of 30; totalqty is summed the same way from returnedQty.
            db.AddInParam("totalmoney", index.returnedItems.Where(x => x.returnedItemID != "0").Sum(x => x.returnedTotal.ToDecimal()));
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("totalqty", index.returnedItems.Where(x => x.returnedItemID != "0").Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", "");
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("CID", 1);

            return (db.ExecSQLReturnObj(indexSql)).ToInt32IfNull();
        }

        /// <summary>
        /// 增加退货单详情
        /// </summary>
        public virtual string addReturnedOrderDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId,
    List<returnedItemsResult> details, DateTime BillDate)
        {
            // The N, M and Cur columns reuse the base parameters, so a return line stores Mqty
            // equal to qty and Munitid equal to unitid, without the unit conversion used for
            // sales.
            string detailSql = @"INSERT INTO saleBackBill (billNumberID,ptypeid,qty,SalePrice,Discount,DiscountPrice,costprice,total,TaxPrice,
	                                                     TaxTotal,Comment,IsUnit2,InputCostPrice,GoodsOrder,GoodsCostPrice,GoodsCostTotal,
                                                         SaleTotal,Tax,KTypeID,Stypeid,OutFactoryDate,NSalePrice,NSaleTotal,NDiscountPrice,
                                                         Ntotal,NTaxPrice,NTaxTotal,Mqty,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,
                                                         CurMDiscountPrice,CurMTaxPrice,cargoID,unitid,Munitid,IsGift,ETypeID,ItemID,IsCombined)
                               VALUES(
		                                  @billNumberID,@ptypeid,@qty,@SalePrice,@Discount,@DiscountPrice,@costprice,@total,@TaxPrice,
		                                  @TaxTotal,@Comment,@IsUnit2,@InputCostPrice,@GoodsOrder,@GoodsCostPrice,@GoodsCostTotal,
		                                  @SaleTotal,@Tax,@KTypeID,@Stypeid,@OutFactoryDate,@SalePrice,@SaleTotal,@DiscountPrice,
                                          @total,@TaxPrice,@TaxTotal,@qty,@SalePrice,@DiscountPrice,@TaxPrice,@SalePrice,
                                          @DiscountPrice,@TaxPrice,@cargoID,@unitid,@unitid,@IsGift,@ETypeID,@ItemID,@IsCombined)";

            for (int i = 0, j = details.Count; i < j; i++)
            {
                // Uses the same SKU mapping rule as sales lines: empty, "-1" or "-2" stops the
                // detail step with a message.
                string ptypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (string.IsNullOrEmpty(ptypeid) || ptypeid == "-1" || ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                // ktypeid is added before the lookup that reads @ktypeid; cargoID is the first
                // cargo row of the warehouse and unitid the first unit row of the product, queried
                // per line.
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                string cargoID = db.GetString("select top 1 cargoID from cargoType where ktypeid=@ktypeid");
                db.AddInParam("ptypeid", ptypeid);
                string unitid = db.GetString("select top 1 unitsid from PType_Units_Ext where ptypeid=@ptypeid");

                db.AddInParam("billNumberID", indexId);
                db.AddInParam("ptypeid", ptypeid);
                db.AddInParam("qty", details[i].returnedQty);
                db.AddInParam("SalePrice", details[i].returnedPrice);
                db.AddInParam("discount", 1);
                db.AddInParam("DiscountPrice", details[i].returnedPrice);
                db.AddInParam("costprice", 0);
                db.AddInParam("goodsno", 0);
                db.AddInParam("total", details[i].returnedTotal);
                db.AddInParam("TaxPrice", details[i].returnedPrice);
                db.AddInParam("TaxTotal", details[i].returnedTotal);
                db.AddInParam("Comment", "");
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("InputCostPrice", 0);
                db.AddInParam("GoodsOrder", -1);
                db.AddInParam("GoodsCostPrice", -1);
                db.AddInParam("GoodsCostTotal", 0);
                db.AddInParam("SaleTotal", details[i].returnedTotal);
                db.AddInParam("Tax", "0");
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                // OutFactoryDate is the return's parsed createTime, not the import time used on
                // sales lines.
                db.AddInParam("OutFactoryDate", BillDate);
                db.AddInParam("cargoID", cargoID);
                db.AddInParam("unitid", unitid);
                // A return price that converts to 0 marks the line as a gift.
                db.AddInParam("IsGift", (details[i].returnedPrice.ToDecimal(0) == 0 ? "1" : "0"));
                db.AddInParam("ETypeID", erpcfg.ETypeId);
                db.AddInParam("ItemID", 0);
                db.AddInParam("IsCombined", 0);
                if (!db.ExecSQL(detailSql))
                {
                    return "导入退货单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }


        #endregion

        #region 查询ERP订单状态，给旺店通

        /// <summary>
        /// Lists this shop's returns with issync 0 whose ERP bill, matched by BillCode, is checked;
        /// returnStorageID maps the bill's warehouse to the shop storage id through
        /// RaldalinStorageRelations, or 0 when no mapping exists.
        /// </summary>
        public override List<RaldalinReturnedOrder> SyncReturnedOrderStatus(RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            string sql = @"select a.ID,returnedOrderID,erpReturnedOrderID,issync,
                            isnull((select ecshopStorageID from RaldalinStorageRelations where shopId=@shopID and ErpStorageID=
                            (select kid from Stock where typeid=b.ktypeid)),0) as returnStorageID    
                            from  RaldalinNewReturnedOrder a 
                            left join BillIndex b on a.erpReturnedOrderID=b.BillCode
                            where a.issync=0 and b.ifcheck='t' and a.shopId=@shopID";
            // shopID is bound once and used both in the storage subquery and in the outer filter.
            db.AddInParam("shopID", cfg.shopID.ToString()); 
            return db.GetDataTable(sql).ToEntitiyList<RaldalinReturnedOrder>();
        }

        #endregion


        #region 查询未同步的erp订单
        /// <summary>
        /// The query joins two halves that differ only in matching erpOrderNo to UF5 or to
        /// BillCode. Each half takes the newest 500 rows by Id, so up to 1000 rows return, and
        /// UNION drops rows found identically by both, as for bills from addOrderIndex, which write
        /// the number to both columns.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // The current time is formatted into the SQL, and only orders whose NextSyncTime is at
            // or before it and whose faileCount is under 6 are picked.
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Only bills with ifcheck 't', BillType 11, redword 0 and draft 0 qualify, and issync
            // must be 0 or 2; these filters on the joined bill mean that an order without a
            // matching bill is never returned.
            string sql = string.Format(@" select * from ( select  top 500  a.orderID,a.erpOrderNo,a.issync,a.AssignId,a.parentOrderId,b.TEL as erpTEL,b.ktypeid as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID,
                            b.waybillcode as ErpWaybillcode,
                            isnull(b.Tel,'') as ErpdlyCorpcode
                            from  RaldalinNewOrder a 
                            left join billindex b on ( a.erpOrderNo=b.UF5)
                            left join stock  k  on k.typeId=b.ktypeid
                            where (a.issync=0 or a.issync=2) 
                            and b.ifcheck='t' 
                            and b.BillType=11 and b.redword=0 and b.draft=0  and a.shopId='{0}'
                            AND a.faileCount<6 AND a.NextSyncTime<='{1}' 
                            order by a.Id desc) t1
                    union
                            select * from ( select  top 500  a.orderID,a.erpOrderNo,a.issync,a.AssignId,a.parentOrderId,b.TEL as erpTEL,b.ktypeid as storageID,
                            isnull((select top 1 EcShopStorageID from RaldalinStorageRelations where ErpStorageID=k.Kid and shopID=a.shopID),0) as EcShopStorageID,
                            b.waybillcode as ErpWaybillcode,
                            isnull(b.Tel,'') as ErpdlyCorpcode
                            from  RaldalinNewOrder a 
                            left join billindex b on ( a.erpOrderNo=b.BillCode)
                            left join stock  k  on k.typeId=b.ktypeid
                            where (a.issync=0 or a.issync=2) 
                            and b.ifcheck='t' 
                            and b.BillType=11 and b.redword=0 and b.draft=0  and a.shopId='{2}'
                            AND a.faileCount<6 AND a.NextSyncTime<='{3}'
                            order by a.Id desc) t2", shopId, time, shopId, time);

            // Each result row is mapped to a RaldalinNewOrder, carrying the bill's warehouse,
            // waybill and TEL values for the sync back.
            return db.GetEntityList<RaldalinNewOrder>(sql);
        }
        #endregion
    }
}
