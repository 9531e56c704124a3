/*
 * Imports purchase orders from the shop service into the ERP database as one bill header row in
 * BillIndex and one BuyBill row per item. ImportBuy walks a batch and calls the logging overload
 * of addErpBuy for each order. addErpBuy opens a transaction on the shop's database, resolves the
 * ERP supplier, warehouse and employee ids through mapping lookups, then calls addBuyIndex for the
 * header and addBuyDetail for the items, records a relation row, and commits. Each failure path
 * rolls back before returning. ImportBuyByLog retries one logged order by fetching it again
 * through the API, running the non-logging addErpBuy overload, and then marking the log entry.
 * Every SQL statement gets its values from parameters queued on the shared IDataBase with
 * AddInParam, so the parameters must be added before the matching Exec call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// Purchase import for this ERP variant; overrides the batch and log-retry entry points and
    /// exposes virtual steps that a derived class can replace one by one.
    /// </summary>
    public class Buy : IBuy
    {
        /// <summary>
        /// Written into BillIndex.billtype. It is also the type used by the existence check on the
        /// bill code and by the atypeid lookup, so changing it changes which existing bills count
        /// as duplicates.
        /// </summary>
        public const string buyBillType = "34";

        /// <summary>
        /// Returns per-batch counts. A null or empty list returns zeroed counts without opening a
        /// database. Each order runs in its own transaction, so a failed order does not undo orders
        /// imported before it.
        /// </summary>
        public override ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (buys == null || buys.Count == 0)
            {
                return result;
            }
            // The result codes from addErpBuy are mapped as follows: "1" is counted as a success,
            // "" as an order that already exists, and anything else as a failure. For example,
            // returns of "1", "" and "0" give one success, one existing and one failure.
            for (var i = 0; i < buys.Count; i++)
            {
                var msg = this.addErpBuy(cfg, JobbatchId, buys[i]);
                switch (msg)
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

            }


            return result;
        }

        /// <summary>
        /// Imports one order and returns "1" on success, "" if the bill already exists, or "0" on
        /// any failure; failures other than the duplicate case also write a log row for the batch.
        /// Every early return rolls the transaction back first, so a partial header or partial
        /// detail rows are never left committed.
        /// </summary>
        public virtual string addErpBuy(RaldalinConfig cfg, int JobbatchId, BuyIndexResult buy)
        {
            RALDALINBuyLogDal logDal = new RALDALINBuyLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                db.BeginTransaction();
                // A null ERP config means base settings are missing; the order is logged as a
                // configuration failure and counted as failed.
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpCfg == null)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, buy, "基础信息未配置,请前往“系统设置”中进行设置");
                    return "0";
                }
                // A supplier with no mapped ERP unit id stops the import with a log entry that
                // names the supplier.
                var erpBtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                string btypeId = erpBtype == null || string.IsNullOrEmpty(erpBtype.BtypeID) ? erpCfg.BTypeId : erpBtype.BtypeID;
                if (erpBtype == null || string.IsNullOrEmpty(erpBtype.BtypeID))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, buy, "往来单位【" + buy.ownerName + "】未找到对应关系");
                    return "0";
                }
                // The warehouse mapping is required in the same way as the supplier mapping; an
                // unmapped storage id fails the order.
                var erpKtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                string ktypeId = erpKtype == null || string.IsNullOrEmpty(erpKtype.KtypeID) ? erpCfg.KTypeId : erpKtype.KtypeID;
                if (erpKtype == null || string.IsNullOrEmpty(erpKtype.KtypeID))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, buy, "未找到仓库的对应关系");
                    return "0";
                }
                // The employee mapping is optional: with no mapped EtypeID the config's default
                // employee id is kept.
                var erpEtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, buy.employeeID);
                string etypeId = erpEtype == null || string.IsNullOrEmpty(erpEtype.EtypeID) ? erpCfg.ETypeId : erpEtype.EtypeID;
                // The resolved ids are written back into erpCfg because addBuyIndex and
                // addBuyDetail read them from that object. CargoID is looked up only after KTypeId
                // is set, since the lookup is keyed on the warehouse.
                erpCfg.BTypeId = btypeId;
                erpCfg.KTypeId = ktypeId;
                erpCfg.ETypeId = etypeId;
                erpCfg.CargoID = new Order().GetCurrentCargoID(db, erpCfg.KTypeId);
                // The time part of createTime is replaced with zeros, so only the date survives.
                // The rewritten value is later parsed again and passed to addBuyDetail as the item
                // date.
                buy.createTime = buy.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");
                int erpid = this.addBuyIndex(db, cfg, erpCfg, buy);
                // A duplicate bill code returns "" without a log entry, so re-running a batch does
                // not log or count orders already imported as failures.
                if (erpid == -1)
                {
                    //已存在
                    db.RollbackTransaction();
                    return "";
                }
                // Any other non-positive id, such as the 0 produced when no identity comes back,
                // is a plain import failure.
                if (erpid < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败");
                    return "0";
                }
                // addBuyDetail returns an empty string on success or a message naming the failing
                // item, which is logged as the failure reason.
                string msg = this.addBuyDetail(db, cfg, erpCfg, erpid, buy.buyItems, buy.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, buy, msg);
                    return "0";
                }
                // The relation row ties the shop order to the import. If it cannot be added, the
                // header and item rows are rolled back together with it.
                if (!new RaldalinBuyDal().addRelation(db, cfg.shopID, buy))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败");
                    return "0";
                }
                // The success log is written with the open db passed in, while the failure logs
                // above are written after rollback without it.
                logDal.addLog(cfg.shopID, JobbatchId, buy, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";

            }
            catch (Exception e)
            {
                // Any exception rolls back, logs the exception message with level 3, and falls
                // through to return "0".
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, buy, "导入订单引发异常:" + e.Message, 3);
            }
            return "0";
        }

        /// <summary>
        /// Inserts the bill header and returns the new row id, or -1 when a bill with the same code
        /// and buyBillType already exists. When no ErpOrderNo is given, the code is built from the
        /// shop order's buyID and the shop id, so importing the same order again produces the same
        /// code and is caught by the existence check.
        /// </summary>
        public virtual int addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                BillCode = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }
            DataTable existBill = new A8.Base.Order().ExistsBill(db, BillCode, buyBillType);
            if (existBill != null && existBill.Rows.Count != 0)
            {
                return -1;
            }
            // Fixed literals in the VALUES list are alertday 9999 and Rate 1. The appended select
            // @@IDENTITY makes the same batch return the id of the inserted row.
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, @atypeid, @draft, @CID, @DealBTypeID, @Ntotalmoney, @atypeid1, 1,@preferencemoney,@NPreferenceMoney,@ntotalinmoney )";
            sql += "select @@IDENTITY;";
            string Priod = new A8.Base.Order().GetPeriod(db);
            string strexplain = "";
            // The header comment combines the supplier name and the order memo, which keeps the
            // shop-side supplier name visible on the bill.
            string strComment = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            string atypeId = new A8.Base.Order().GetAtypeid(db, erpcfg.STypeId, buyBillType);
            // atypeid is left blank, while atypeid1 receives the account looked up for the STypeId
            // and buyBillType pair.
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("atypeid", "");
            db.AddInParam("BillCode", BillCode);
            // BillDate and checkTime come from the local clock at import time, not from the
            // order's own dates.
            db.AddInParam("BillDate", System.DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", buyBillType);
            db.AddInParam("Explain", strexplain);
            db.AddInParam("Comment", strComment);
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            // Checke receives the resolved employee id, the same value as EtypeId.
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", Priod);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", index.tax);
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            // totalmoney and Ntotalmoney both take the order's taxedMoney, and cutOffMoney fills
            // both preference columns.
            db.AddInParam("totalmoney", index.taxedMoney);
            db.AddInParam("preferencemoney", index.cutOffMoney);
            db.AddInParam("NPreferenceMoney", index.cutOffMoney);
            db.AddInParam("totalqty", "0");
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", System.DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", BillCode);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeId);
            db.AddInParam("Ntotalmoney", index.taxedMoney);
            // ToInt32IfNull(0) turns a null result into 0, which both addErpBuy overloads treat as
            // a failure.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// Non-logging import used by ImportBuyByLog. It returns "0" on success, unlike the batch
        /// overload's "1", and returns message text on every failure, including the exception
        /// message. Callers must therefore compare against "0".
        /// </summary>
        public virtual string addErpBuy(RaldalinConfig cfg, BuyIndexResult buy)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                db.BeginTransaction();
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpCfg == null)
                {
                    db.RollbackTransaction();
                    return "基础信息未配置,请前往“系统设置”中进行设置";
                }
                var erpBtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                string btypeId = erpBtype == null || string.IsNullOrEmpty(erpBtype.BtypeID) ? erpCfg.BTypeId : erpBtype.BtypeID;
                if (erpBtype == null || string.IsNullOrEmpty(erpBtype.BtypeID))
                {
                    db.RollbackTransaction();
                    return "往来单位【" + buy.ownerName + "】未找到对应关系";
                }
                var erpKtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                string ktypeId = erpKtype == null || string.IsNullOrEmpty(erpKtype.KtypeID) ? erpCfg.KTypeId : erpKtype.KtypeID;
                if (erpKtype == null || string.IsNullOrEmpty(erpKtype.KtypeID))
                {
                    db.RollbackTransaction();
                    return "未找仓库到对应关系";
                }
                var erpEtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, buy.employeeID);
                string etypeId = erpEtype == null || string.IsNullOrEmpty(erpEtype.EtypeID) ? erpCfg.ETypeId : erpEtype.EtypeID;
                erpCfg.BTypeId = btypeId;
                erpCfg.KTypeId = ktypeId;
                erpCfg.ETypeId = etypeId;
                erpCfg.CargoID = new Order().GetCurrentCargoID(db, erpCfg.KTypeId);
                // Empty createTime and modifyTime are filled from billDate before the header is
                // built. The item date here comes from billDate instead of createTime.
                if (string.IsNullOrEmpty(buy.createTime))
                {
                    buy.createTime = buy.billDate;
                }
                if (string.IsNullOrEmpty(buy.modifyTime))
                {
                    buy.modifyTime = buy.billDate;
                }
                int erpid = this.addBuyIndex(db, cfg, erpCfg, buy);
                // Here a duplicate bill is reported to the caller as an error message instead of
                // being treated as a quiet skip.
                if (erpid < 1)
                {
                    db.RollbackTransaction();
                    if (erpid == -1)
                    {
                        return "单据已存在";
                    }
                    return "导入失败";
                }
                string msg = this.addBuyDetail(db, cfg, erpCfg, erpid, buy.buyItems, buy.billDate.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    return msg;
                }
                if (!new RaldalinBuyDal().addRelation(db, cfg.shopID, buy))
                {
                    db.RollbackTransaction();
                    return "导入失败";
                }
                // Commits header, items and relation together and then returns the success code
                // "0".
                db.CommitTransaction();
                return "0";

            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                return e.Message;
            }
        }

        /// <summary>
        /// The column list and the VALUES placeholders must line up with the parameters
        /// addBuyDetail queues for each row. Because the property is virtual, a derived class can
        /// return a different column set, but it must then supply matching parameters.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return "INSERT  INTO BuyBill ( BillNumberId,PtypeId,Qty,SalePrice,discount,DiscountPrice,jobnumber,"
                             + "\r\n                                               total,OutFactoryDate,TaxPrice,TaxTotal,comment,TeamNo1,TeamNo,orderid,"
                             + "\r\n                                               IsUnit2,Serial,InputCostPrice,GoodsOrder,BackQty,GoodsNumber,ProduceDate,ValidDate,"
                             + "\r\n                                               GoodsBTypeID,CompleteQTY,GoodsCostPrice,GoodsCostTotal,HandZeroCost,SaleTotal,Tax,KTypeID,Stypeid,"
                             + "\r\n                                               FromBillNumberID,FromBillID,ShareFee,TaxMoney,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,"
                             + "\r\n                                               NTaxMoney,UnitID,NUnitID,NQty,UnitRate,"
                             + "\r\n                                               MUnitID,MQty,MUnitRate,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,CargoID,ItemID,"
                             + "\r\n                                               IsCombined,entryCode,InvoiceQty,InvoiceMoney,NInvoiceMoney,IsGift"
                             + "\r\n                                               )"
                             + "\r\n                                      VALUES (@BillNumberId,@PtypeId,@Qty,@SalePrice,@discount,@DiscountPrice,@jobnumber,"
                             + "\r\n                                               @total,@OutFactoryDate,@TaxPrice,@TaxTotal,@comment,@TeamNo1,@TeamNo,@orderid,"
                             + "\r\n                                               @IsUnit2,@Serial,@InputCostPrice,@GoodsOrder,@BackQty,@GoodsNumber,@ProduceDate,@ValidDate,"
                             + "\r\n                                               @GoodsBTypeID,@CompleteQTY,@GoodsCostPrice,@GoodsCostTotal,@HandZeroCost,@SaleTotal,@Tax,@KTypeID,@Stypeid,"
                             + "\r\n                                               @FromBillNumberID,@FromBillID,@ShareFee,@TaxMoney,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,"
                             + "\r\n                                               @NTaxMoney,@UnitID,@NUnitID,@NQty,@UnitRate,"
                             + "\r\n                                               @MUnitID,@MQty,@MUnitRate,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@CargoID,@ItemID,"
                             + "\r\n                                               @IsCombined,@entryCode,@InvoiceQty,@InvoiceMoney,@NInvoiceMoney,@IsGift"
                             + "\r\n                                               )";
            }
        }

        /// <summary>
        /// Inserts one BuyBill row per item under header indexId. It returns an empty string when
        /// all rows succeed or the list is empty, and stops at the first unmapped or failed item
        /// with a message naming it. Rows inserted before that item stay in the open transaction
        /// until the caller rolls back.
        /// </summary>
        public virtual string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            for (var i = 0; i < details.Count; i++)
            {
                string detailsql = detailSql;
                string Ptypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                // An empty product id, "-1" or "-2" from the SKU lookup are all treated as a
                // missing product mapping.
                if (string.IsNullOrEmpty(Ptypeid) || Ptypeid == "-1" || Ptypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                var unit = new A8.Base.Order().GetCurrentPtypeUnitID(db, Ptypeid);
                DataTable mUnit = new A8.Base.Order().GetCurrentPtypeMUnitID(db, Ptypeid);
                // With no multi-unit row, the item is recorded in the base unit: MUnitID is the
                // base unit, MQty is the raw quantity, and the rate is 1.
                string mUnitId = "0", msaleQty = "1", munitRate = "1";
                if (mUnit == null || mUnit.Rows.Count == 0)
                {
                    mUnitId = unit;
                    msaleQty = details[i].qty;
                    munitRate = "1";
                }
                else
                {
                    mUnitId = mUnit.Rows[0]["unitsid"].ToString();
                    // With a multi-unit row, the quantity is divided by that row's rate and
                    // formatted to two decimals; for example, qty 12 with rate 5 gives "2.40". A
                    // rate of 0 throws DivideByZeroException and a non-numeric rate throws from
                    // decimal.Parse, and the caller's catch rolls the whole order back.
                    msaleQty = (details[i].qty.ToDecimal() / decimal.Parse(mUnit.Rows[0]["rate"].ToString())).ToString("0.00");
                    munitRate = mUnit.Rows[0]["rate"].ToString();
                }
                db.AddInParam("MUnitID", mUnitId);
                db.AddInParam("MQty", msaleQty);
                db.AddInParam("MUnitRate", munitRate);

                // The remaining parameters are queued on the shared db for this item's insert and
                // are consumed by the ExecSQL call at the end of the loop body.
                db.AddInParam("BillNumberId", indexId);
                db.AddInParam("PtypeId", Ptypeid);
                db.AddInParam("qty", details[i].qty);
                db.AddInParam("SalePrice", details[i].price);
                db.AddInParam("discount", details[i].discount);
                db.AddInParam("DiscountPrice", details[i].discountPrice);
                db.AddInParam("jobnumber", "");
                db.AddInParam("total", details[i].discountTotal);
                db.AddInParam("OutFactoryDate", BillDate);
                db.AddInParam("TaxPrice", details[i].taxedPrice);
                db.AddInParam("TaxTotal", details[i].taxedMoney);
                db.AddInParam("comment", "");
                db.AddInParam("TeamNo1", null);
                db.AddInParam("TeamNo", null);
                db.AddInParam("orderid", "-1");
                db.AddInParam("IsUnit2", 0);
                db.AddInParam("Serial", "");
                db.AddInParam("InputCostPrice", "0");
                db.AddInParam("GoodsOrder", "-1");
                db.AddInParam("BackQty", 0);
                db.AddInParam("GoodsNumber", "");
                db.AddInParam("ProduceDate", "");
                db.AddInParam("ValidDate", "");
                db.AddInParam("GoodsBTypeID", "");
                db.AddInParam("CompleteQTY", "0");
                // The cost price is taken from the discounted price, while the cost total is fixed
                // at "0".
                db.AddInParam("GoodsCostPrice", details[i].discountPrice);
                db.AddInParam("GoodsCostTotal", "0");
                db.AddInParam("HandZeroCost", "1");
                db.AddInParam("SaleTotal", details[i].total);
                db.AddInParam("Tax", details[i].tax);
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("FromBillNumberID", "0");
                db.AddInParam("FromBillID", "0");
                db.AddInParam("ShareFee", "0");
                db.AddInParam("TaxMoney", details[i].taxMoney);
                // The N-prefixed, M-prefixed and CurM-prefixed price columns repeat the same item
                // prices, so one item's values appear in several column sets.
                db.AddInParam("NSalePrice", details[i].price);
                db.AddInParam("NSaleTotal", details[i].total);
                db.AddInParam("NDiscountPrice", details[i].discountPrice);
                db.AddInParam("NTotal", details[i].discountTotal);
                db.AddInParam("NTaxPrice", details[i].taxedPrice);
                db.AddInParam("NTaxTotal", details[i].taxedMoney);
                db.AddInParam("NTaxMoney", details[i].taxMoney);
                db.AddInParam("UnitID", unit);
                db.AddInParam("NUnitID", "0");
                db.AddInParam("NQty", "0");
                db.AddInParam("UnitRate", "0");
                db.AddInParam("MSalePrice", details[i].price);
                db.AddInParam("MDiscountPrice", details[i].discountPrice);
                db.AddInParam("MTaxPrice", details[i].taxedPrice);
                db.AddInParam("CurMSalePrice", details[i].price);
                db.AddInParam("CurMDiscountPrice", details[i].discountPrice);
                db.AddInParam("CurMTaxPrice", details[i].taxedPrice);
                db.AddInParam("CargoID", erpcfg.CargoID);
                db.AddInParam("ItemID", "0");
                db.AddInParam("IsCombined", "0");
                db.AddInParam("entryCode", "");
                db.AddInParam("InvoiceQty", "0");
                db.AddInParam("InvoiceMoney", "0");
                db.AddInParam("NInvoiceMoney", "0");
                db.AddInParam("IsGift", "0");
                db.AddInParam("ShowOrder", "1");
                db.AddInParam("LendBillNumberID", "0");
                db.AddInParam("LendBillID", "0");
                db.AddInParam("CompleteTotal", "0");
                db.AddInParam("NCompleteTotal", "0");
                db.AddInParam("AskBillNumberID", "0");
                db.AddInParam("AskBillID", "0");
                // A false result from ExecSQL ends the loop with a message naming the SKU, and the
                // caller rolls back the header together with the earlier rows.
                if (!db.ExecSQL(detailsql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// Retries one logged order. It returns a message when the log row is missing or the shop
        /// no longer returns the order. Only the first buy in the API response is imported.
        /// </summary>
        public override string ImportBuyByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINBuyLogDal logDal = new RALDALINBuyLogDal();
            RALDALINBuyLog log = logDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            // The order is fetched again from the shop API using the credentials in cfg, so the
            // retry imports the order's current state instead of a stored copy.
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> p = new Dictionary<string, string>();
            p["buyId"] = log.OrderId;
            CoreAPIResult<BuyResult> list = api.BuyGetList(p);
            // A null response, a non-zero code or an empty list are all reported as the purchase
            // order no longer existing.
            if (list == null || list.code != 0 || list.result.buys.Count == 0)
            {
                return "商城采购单已不存在";
            }
            string msg = this.addErpBuy(cfg, list.result.buys[0]);
            // Any result other than "0" is passed back unchanged, and the log state is left
            // untouched so the retry can be attempted again.
            if (msg != "0")
            {
                return msg;
            }
            // After a successful import, the log row's state is set to 1 together with the shop
            // order id, and the method returns "0".
            logDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            return "0";
        }


    }
}
