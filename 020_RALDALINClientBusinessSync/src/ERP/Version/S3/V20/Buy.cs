/*
 * Imports purchase orders fetched from the shop side into the ERP tables as purchase bills, one
 * database transaction per order. ImportBuy loops over a batch and tallies each result of the
 * logging addErpBuy overload. addErpBuy resolves the supplier, warehouse and employee mappings,
 * then calls addBuyIndex for the bill header and addBuyDetail for its lines, and records the
 * relation. Any failure rolls the whole order back. ImportBuyByLog re-fetches one order named in a
 * failure log and runs it through the non-logging overload, which returns messages instead of
 * writing logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    /// <summary>
    ///订单-S3V20
    /// </summary>
    public class Buy : IBuy
    {
        /// <summary>
        /// Bill type code used in three places: the duplicate check, the billtype column of the
        /// header insert, and the GetAtypeid lookup in addBuyIndex.
        /// </summary>
        public const string buyBillType = "34";
        /// <summary>
        /// Processes every order in the batch, even after one fails, so one bad order never blocks
        /// the rest; each order commits or rolls back on its own. A null or empty list returns zero
        /// counts.
        /// </summary>
        public override ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // successCount and failCount are set explicitly above; existCount keeps whatever
            // ImportOrderResult starts with.
            if (buys == null || buys.Count == 0) { return result; }
            for (int i = 0; i < buys.Count; i++)
            {
                string res = addErpBuy(cfg, JobbatchId, buys[i]);
                // Maps the status string of addErpBuy to a counter. For example, results "1", "",
                // "0" add one to each of success, exist and fail. Any value other than "1" or ""
                // counts as a failure.
                switch (res)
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

        #region 导入采购单
        /// <summary>
        /// 导入采购单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="buy"></param>
        /// <returns>
        /// 1成功
        /// 空字符串已存在
        /// 0失败
        /// </returns>
        public virtual string addErpBuy(RaldalinConfig cfg, int JobbatchId, BuyIndexResult buy)
        {
            // The log DAL writes the outcome of each order under the job batch id, so a failed
            // order can be replayed later by ImportBuyByLog.
            RALDALINBuyLogDal dal = new RALDALINBuyLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                // The transaction spans the header, every detail line and the relation row, so a
                // failure at any step leaves none of them behind.
                db.BeginTransaction();
                // erpcfg holds the default ERP type ids for the shop; its fields are overwritten
                // below with this order's resolved ids before the inserts read them.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    // Failure logs are written with status 2 and a null database argument, after
                    // the rollback has already run.
                    dal.addLog(cfg.shopID, JobbatchId, buy, "基础信息未配置,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }

                BtypeInfo btypeinfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                // The fallback to the default supplier is computed, but the check below still
                // rejects the order when no mapping exists, so a mapped supplier is required.
                string sbtypeid = (btypeinfo == null || string.IsNullOrEmpty(btypeinfo.BtypeID)) ? erpcfg.BTypeId : btypeinfo.BtypeID;
                if (btypeinfo == null || string.IsNullOrEmpty(btypeinfo.BtypeID))
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, buy, "往来单位【" + buy.ownerName + "】未找到对应关系", 2, "0", null);
                    return "0";
                }
                // A warehouse mapping is required in the same way as the supplier.
                KtypeInfo ktypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                string sktypeid = (ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID)) ? erpcfg.KTypeId : ktypeInfo.KtypeID;
                if (ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID))
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, buy, "未找到仓库的对应关系", 2, "0", null);
                    return "0";
                }
                EtypeInfo etypeInfo;

                //导购员未维护
                etypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, buy.employeeID);
                // Unlike supplier and warehouse, a missing employee mapping is not an error; the
                // default ETypeId from the configuration is used instead.
                string sopertor = (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) ? erpcfg.ETypeId : etypeInfo.EtypeID;

                erpcfg.BTypeId = sbtypeid;
                erpcfg.KTypeId = sktypeid;
                erpcfg.ETypeId = sopertor;
                // CargoID is looked up only after KTypeId holds the resolved warehouse, because
                // the lookup is keyed on it; both the header ptypeid value and every detail row's
                // CargoID use it.
                erpcfg.CargoID = new Order().GetCurrentCargoID(db, erpcfg.KTypeId);
                // Normalises createTime to the start of its day, so any time of day becomes
                // midnight before the order is stored or logged.
                buy.createTime = buy.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");

                int indexId = addBuyIndex(db, cfg, erpcfg, buy);
                // -1 means a bill with the same code and type already exists. The order is rolled
                // back without a log and returns "", which ImportBuy counts as existing, not
                // failed.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // 0 covers an insert that returned no identity, because ToInt32IfNull maps null to
                // 0.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2, "0", null);
                    return "0";
                }
                // The detail rows take the order's normalised createTime as their date. The
                // returned string is empty on success and otherwise names the product that failed.
                string res = addBuyDetail(db, cfg, erpcfg, indexId, buy.buyItems,buy.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(res))
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, buy, res, 2, "0", null);
                    return "0";
                }

                // Records the link between the shop order and the imported bill inside the same
                // transaction, so a bill never commits without its relation.
                if (!new RaldalinBuyDal().addRelation(db, cfg.shopID, buy, ""))
                {
                    db.RollbackTransaction();
                    dal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2, "0", null);
                    return "0";
                }
                // The success log is written with the open database handle before the commit,
                // unlike the failure logs.
                dal.addLog(cfg.shopID, JobbatchId, buy, "导入订单成功", 1, "", db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                dal.addLog(cfg.shopID, JobbatchId, buy, "导入订单引发异常:" + e.Message, 3, "0", null);
                return "0";
            }
        }

        /// <summary>
        /// Inserts the bill header and returns its new identity; it returns -1 when the bill code
        /// already exists for type 34, and 0 when no identity comes back. A non-empty ErpOrderNo
        /// replaces the generated bill code.
        /// </summary>
        public virtual int addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {
            string BillCode = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                // The bill code is derived from the shop's buy id and shop id, so importing the
                // same order twice yields the same code and hits the existence check below.
                BillCode = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }
            DataTable ExistTab = new ERP.Version.A8.Base.Order().ExistsBill(db, BillCode, buyBillType);
            // The existence check runs inside the caller's transaction, before any insert, so a
            // duplicate inserts nothing.
            if (ExistTab != null && ExistTab.Rows.Count != 0) { return -1; }

            // alertday and Rate are fixed literals in the VALUES list (9999 and 1) rather than
            // parameters.
            string strSql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney )
                        VALUES  ( @btypeid, @etypeid, @ktypeid, @BillDate, @Billcode, @billtype, @totalmoney, @totalinmoney, @totalqty, @period,
                                  @Checke, @RedWord, @Comment, @explain, @Tax, @OrderId, @WayBillCode, @TEL, @DtypeId, @STypeID, @ifcheck,
                                  @ptypeid, @ktypeid2, @vipCZMoney, @ktypeid3, @checkTime, @IfAudit, @Assessor, @Audit_explain, @OtherInOutType,
                                  9999, @atypeid, @draft, @CID, @DealBTypeID, @Ntotalmoney, @atypeid1, 1,@preferencemoney,@NPreferenceMoney,@ntotalinmoney )";
            // Appended to the same batch so the scalar returned is the identity value generated by
            // the header insert.
            strSql += "select @@IDENTITY;";
            string period = new Order().GetPeriod(db);
            string explain = "";
            // The comment column combines the supplier name with the order memo; a null memo
            // simply concatenates as empty text.
            string comment = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            // The atypeid1 column gets the account type resolved from the configured STypeId and
            // bill type, while the atypeid column is left empty below.
            string atypeId = new Order().GetAtypeid(db, erpcfg.STypeId, buyBillType);
            string pTypeId = erpcfg.CargoID;
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("atypeid", "");

            db.AddInParam("BillCode", BillCode);
            // BillDate and checkTime come from the clock at import time, not from the order's own
            // dates.
            db.AddInParam("BillDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", buyBillType);
            db.AddInParam("Explain", explain);
            db.AddInParam("Comment", comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            // The checker column is filled with the resolved employee id.
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // The header is inserted as a draft with ifcheck "f", so the bill enters the ERP
            // unposted.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", index.tax);
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            // totalmoney and Ntotalmoney both take the order's taxed amount; the cut-off amount
            // goes to both preference columns. totalqty is stored as "0" rather than summed from
            // the lines.
            db.AddInParam("totalmoney", index.taxedMoney);
            db.AddInParam("preferencemoney", index.cutOffMoney);
            db.AddInParam("NPreferenceMoney", index.cutOffMoney);
            db.AddInParam("totalqty", "0");
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", BillCode);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeId);
            db.AddInParam("Ntotalmoney", index.taxedMoney);
            // Runs the insert plus identity select and converts the scalar; a null result becomes
            // 0, which callers treat as failure.
            return db.ExecSQLReturnObj(strSql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 导入采购单(返回"0"成功,否则为错误信息)
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="buy"></param>
        /// <returns></returns>
        public virtual string addErpBuy(RaldalinConfig cfg, BuyIndexResult buy)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    return "基础信息未配置,请前往“系统设置”中进行设置";
                }

                BtypeInfo btypeinfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                string sbtypeid = (btypeinfo == null || string.IsNullOrEmpty(btypeinfo.BtypeID)) ? erpcfg.BTypeId : btypeinfo.BtypeID;
                if (btypeinfo == null || string.IsNullOrEmpty(btypeinfo.BtypeID))
                {
                    db.RollbackTransaction();
                    return "往来单位【" + buy.ownerName + "】未找到对应关系";
                }
                KtypeInfo ktypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                string sktypeid = (ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID)) ? erpcfg.KTypeId : ktypeInfo.KtypeID;
                if (ktypeInfo == null || string.IsNullOrEmpty(ktypeInfo.KtypeID))
                {
                    db.RollbackTransaction();
                    return "未找仓库到对应关系";
                }
                EtypeInfo etypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(db, cfg.shopID, buy.employeeID);
                string sopertor = (etypeInfo == null || string.IsNullOrEmpty(etypeInfo.EtypeID)) ? erpcfg.ETypeId : etypeInfo.EtypeID;

                erpcfg.BTypeId = sbtypeid;
                erpcfg.KTypeId = sktypeid;
                erpcfg.ETypeId = sopertor;
                erpcfg.CargoID = new Order().GetCurrentCargoID(db, erpcfg.KTypeId);
                // Missing create and modify times fall back to the bill date; unlike the logging
                // overload, createTime is not truncated to midnight here.
                if (string.IsNullOrEmpty(buy.createTime))
                {
                    buy.createTime = buy.billDate;
                }
                if (string.IsNullOrEmpty(buy.modifyTime))
                {
                    buy.modifyTime = buy.billDate;
                }

                int indexId = addBuyIndex(db, cfg, erpcfg, buy);
                // Both failure codes from addBuyIndex roll back; -1 is reported as an existing
                // bill, anything else below 1 as a general failure.
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    if (indexId == -1)
                    {
                        return "单据已存在";
                    }
                    return "导入失败";
                }
                // Detail rows here are dated from billDate, whereas the logging overload uses
                // createTime.
                string res = addBuyDetail(db, cfg, erpcfg, indexId, buy.buyItems, buy.billDate.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(res))
                {
                    db.RollbackTransaction();
                    return res;
                }

                if (!new RaldalinBuyDal().addRelation(db, cfg.shopID, buy, ""))
                {
                    db.RollbackTransaction();
                    return "导入失败";
                }
                db.CommitTransaction();
                return "0";
            }
            catch (Exception e)
            {
                db.RollbackTransaction();
                // Any exception is returned as its message after rollback, so a caller sees it as
                // an error string, not "0".
                return e.Message;
            }
        }

        /// <summary>
        /// Parameterised insert for one purchase line; addBuyDetail runs it once per item, and
        /// being virtual it can be replaced by a subclass with a different column list.
        /// </summary>
        public virtual string detailSql { get { return "INSERT  INTO BuyBill ( BillNumberId,PtypeId,Qty,SalePrice,discount,DiscountPrice,jobnumber,\r\n                                               total,OutFactoryDate,TaxPrice,TaxTotal,comment,TeamNo1,TeamNo,orderid,\r\n                                               IsUnit2,Serial,InputCostPrice,GoodsOrder,BackQty,GoodsNumber,ProduceDate,ValidDate,\r\n                                               GoodsBTypeID,CompleteQTY,GoodsCostPrice,GoodsCostTotal,HandZeroCost,SaleTotal,Tax,KTypeID,Stypeid,\r\n                                               FromBillNumberID,FromBillID,ShareFee,TaxMoney,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,\r\n                                               NTaxMoney,UnitID,NUnitID,NQty,UnitRate,\r\n                                               MUnitID,MQty,MUnitRate,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,CargoID,ItemID,\r\n                                               IsCombined,entryCode,InvoiceQty,InvoiceMoney,NInvoiceMoney,IsGift\r\n                                               )\r\n                                      VALUES (@BillNumberId,@PtypeId,@Qty,@SalePrice,@discount,@DiscountPrice,@jobnumber,\r\n                                               @total,@OutFactoryDate,@TaxPrice,@TaxTotal,@comment,@TeamNo1,@TeamNo,@orderid,\r\n                                               @IsUnit2,@Serial,@InputCostPrice,@GoodsOrder,@BackQty,@GoodsNumber,@ProduceDate,@ValidDate,\r\n                                               @GoodsBTypeID,@CompleteQTY,@GoodsCostPrice,@GoodsCostTotal,@HandZeroCost,@SaleTotal,@Tax,@KTypeID,@Stypeid,\r\n                                               @FromBillNumberID,@FromBillID,@ShareFee,@TaxMoney,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,\r\n                                               @NTaxMoney,@UnitID,@NUnitID,@NQty,@UnitRate,\r\n                                               @MUnitID,@MQty,@MUnitRate,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@CargoID,@ItemID,\r\n                                               @IsCombined,@entryCode,@InvoiceQty,@InvoiceMoney,@NInvoiceMoney,@IsGift\r\n                                               )"; } }
        /// <summary>
        /// Inserts one detail row per item and stops at the first failure, returning its message;
        /// the caller then rolls back the whole bill, so no partial set of lines is kept. An empty
        /// list inserts nothing and returns "", which counts as success.
        /// </summary>
        public virtual string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            for (int i = 0, j = details.Count; i < j; i++)
            {
                string strSql = detailSql;
                // The product mapping comes from the sku id and sku owner; empty, "-1" and "-2"
                // are all treated as unmapped and abort the import with the product name in the
                // message.
                string ptypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (string.IsNullOrEmpty(ptypeid)|| ptypeid=="-1" || ptypeid=="-2")
                {
                    return "商品：【" + details[i].skuName+"】未设置商品对应关系";
                }

                // UnitID is the product's base unit and is written to the UnitID column of every
                // line.
                string UnitID = new Order().GetCurrentPtypeUnitID(db, ptypeid);

                System.Data.DataTable ptypeTab = new Order().GetCurrentPtypeMUnitID(db, ptypeid);
                string MUnitID = "0";
                string MQty = "1";
                string MUnitRate = "1";
                // Without an auxiliary unit row, the line is expressed in the base unit at rate 1,
                // with MQty equal to the ordered quantity.
                if (ptypeTab == null || ptypeTab.Rows.Count == 0)
                {
                    MUnitID = UnitID;
                    MQty = details[i].qty;
                    MUnitRate = "1";
                }
                else
                {

                    MUnitID = ptypeTab.Rows[0]["unitsid"].ToString();
                    // With an auxiliary unit, MQty is the quantity divided by the unit rate,
                    // rounded to two places: qty "10" with rate "4" gives 2.50, and qty "10" with
                    // rate "3" gives 3.33. A rate of 0 throws DivideByZeroException, which the
                    // caller's catch turns into a failure.
                    MQty = (details[i].qty.ToDecimal() / decimal.Parse(ptypeTab.Rows[0]["rate"].ToString())).ToString("0.00");
                    MUnitRate = ptypeTab.Rows[0]["rate"].ToString();
                }

                db.AddInParam("MUnitID", MUnitID);
                db.AddInParam("MQty", MQty);
                db.AddInParam("MUnitRate", MUnitRate);

                db.AddInParam("BillNumberId", indexId);
                db.AddInParam("PtypeId", ptypeid);
                // Quantity and prices are taken from the item as given; the N and M price columns
                // below repeat the same values.
                db.AddInParam("qty", details[i].qty);
                db.AddInParam("SalePrice", details[i].price);
                db.AddInParam("discount", details[i].discount);
                db.AddInParam("DiscountPrice", details[i].discountPrice);
                db.AddInParam("jobnumber", "");
                db.AddInParam("total", details[i].discountTotal);
                // The OutFactoryDate column takes the date passed in by the caller, which differs
                // between the two addErpBuy overloads.
                db.AddInParam("OutFactoryDate", BillDate);
                db.AddInParam("TaxPrice", details[i].taxedPrice);
                db.AddInParam("TaxTotal", details[i].taxedMoney);
                db.AddInParam("comment", "");
                db.AddInParam("TeamNo1", null);
                db.AddInParam("TeamNo", null);
                // orderid and GoodsOrder are written as "-1" and FromBillNumberID and FromBillID
                // as "0", so no line points back to a source bill.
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
                // Cost price is taken from the discounted price, with HandZeroCost set to "1" and
                // cost total left at "0".
                db.AddInParam("GoodsCostPrice", details[i].discountPrice);
                db.AddInParam("GoodsCostTotal", "0");
                db.AddInParam("HandZeroCost", "1");
                db.AddInParam("SaleTotal", details[i].total);
                db.AddInParam("Tax", details[i].tax);
                // Warehouse and CargoID come from erpcfg, so every line uses the warehouse
                // resolved in addErpBuy.
                db.AddInParam("KTypeID", erpcfg.KTypeId);
                db.AddInParam("Stypeid", erpcfg.STypeId);
                db.AddInParam("FromBillNumberID", "0");
                db.AddInParam("FromBillID", "0");
                db.AddInParam("ShareFee", "0");
                db.AddInParam("TaxMoney", details[i].taxMoney);
                db.AddInParam("NSalePrice", details[i].price);
                db.AddInParam("NSaleTotal", details[i].total);
                db.AddInParam("NDiscountPrice", details[i].discountPrice);
                db.AddInParam("NTotal", details[i].discountTotal);
                db.AddInParam("NTaxPrice", details[i].taxedPrice);
                db.AddInParam("NTaxTotal", details[i].taxedMoney);
                db.AddInParam("NTaxMoney", details[i].taxMoney);
                db.AddInParam("UnitID", UnitID);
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
                // A failed insert names the product and ends the loop; rows already inserted for
                // this bill are undone by the caller's rollback.
                if (!db.ExecSQL(strSql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        #endregion

        #region 根据日志ID,导入采购
        /// <summary>
        /// 根据日志ID,导入采购单
        /// </summary>
        /// <param name="cfg">配置</param>
        /// <param name="logId">失败日志ID</param>
        /// <returns></returns>
        public override string ImportBuyByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINBuyLogDal logDal = new RALDALINBuyLogDal();
            // The log is read outside any transaction, scoped by both log id and shop id.
            RALDALINBuyLog log = logDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            global::RALDALIN.SDK.RaldalinServiceAPI api = new global::RALDALIN.SDK.RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            // The log's OrderId is sent as the buyId filter, so at most the first matching order
            // is used below.
            Dictionary<string, string> apirequest = new Dictionary<string, string> { { "buyId", log.OrderId } };
            CoreAPIResult<BuyResult> apiresult = api.BuyGetList(apirequest);
            // A null response, a non-zero code or an empty list all report that the order no
            // longer exists.
            if (apiresult == null || apiresult.code != 0 || apiresult.result.buys.Count == 0)
            {
                return "商城采购单已不存在";
            }

            // Errors here leave the log untouched, so the retry can run again later.
            string res = addErpBuy(cfg, apiresult.result.buys[0]);
            if (res != "0")
            {
                return res;
            }
            // State 1 is written only after the import has committed, so a log is never marked
            // done for an order that was rolled back.
            logDal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());
            return "0";
        }
        #endregion

    }
}
