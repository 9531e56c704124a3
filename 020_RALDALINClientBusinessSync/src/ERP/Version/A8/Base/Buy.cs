/*
 * Imports purchase orders received from the remote buy service into the ERP database as draft
 * purchase bills, and can later delete those bills. ImportBuy loops over a batch and calls
 * addErpBuy for each order. addErpBuy runs one transaction: addBuyIndex writes the BillIndex
 * header, addBuyDetail writes one BuyBill row per item, then an order-to-bill relation and a log
 * entry are recorded before commit. Any failure rolls the whole order back. ImportBuyByLog fetches
 * one order again from a log's order id and reruns addErpBuy, and DeleteBuyByErpBillNo removes a
 * bill only while it is still a draft.
 */
using System.Data;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.CustomEx;
using System;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// 采购单相关
    /// </summary>
    public class Buy : IBuy
    {
        #region 批量导入

        /// <summary>
        /// Bill type value written to BillIndex.billtype. The duplicate check, the atypeid lookup,
        /// the header insert and the delete all filter on it, so changing it separates new bills
        /// from ones already imported.
        /// </summary>
        public const string buyBillType = "34";

        #region 采购

        /// <summary>
        /// Imports each order on its own, so one failure does not stop the rest of the batch. A
        /// null or empty list returns all counters at zero without touching the database.
        /// </summary>
        public override ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            ImportOrderResult response = new ImportOrderResult();
            response.successCount = 0;
            response.failCount = 0;
            if (buys == null || buys.Count == 0)
            {
                return response;
            }
            for (int i = 0, length = buys.Count; i < length; i++)
            {
                AddErpBuyBillResult rst = this.addErpBuy(cfg, JobbatchId, buys[i]);

                // addErpBuy sets code 1 on commit and 2 when the bill code already exists. Its
                // failure paths never assign code, so every other value is counted as a failure
                // here.
                switch (rst.code)
                {
                    case 1:
                        response.successCount++;
                        break;
                    case 2:
                        response.existCount++;
                        break;
                    default:
                        response.failCount++;
                        break;
                }
                // Runs for every order after the counters are updated, whatever the outcome, and
                // receives the order together with its result.
                this.callEvent(cfg, buys[i], rst);
            }
            return response;
        }

        /// <summary>
        /// Wraps the header, details, relation and success log in one transaction on the shop's
        /// database. Each early return rolls back first, so a half-written bill is never left
        /// behind. The success log is given db so it commits with the bill. Failure logs are
        /// written after rollback without db, so they survive the rollback.
        /// </summary>
        public virtual AddErpBuyBillResult addErpBuy(RaldalinConfig cfg, int JobbatchId, BuyIndexResult buy)
        {
            AddErpBuyBillResult result = new AddErpBuyBillResult();
            var logDal = new RALDALINBuyLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();//开启事务
                //采购单对应的ERP系统的配置
                RaldalinConfigErp erpcfg = IxsaVanBuyImportUtil.GetErpConfig(db, cfg, buy);
                //创建日期的时分秒统一修改为零(本来订单的创建时间是有时分秒的，但后面添加了相应的明细，ERP根据主单的时间进行条件筛选，就导致有些时间条件的数据查询不出来
                buy.createTime = buy.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd 00:00:00.000");

                // addBuyIndex reports the new header id as a string: "-1" means the bill code
                // already exists. "0" or an unparsable value means the insert returned no id.
                AddErpBuyBillResult indexRst = this.addBuyIndex(db, cfg, erpcfg, buy);
                // A null or unparsable id becomes 0. For example, "-1" goes to the duplicate
                // branch, "0" to the failure branch, and "57" continues to the details.
                int indexID = indexRst.erpBillId.ToInt32IfNull(0);
                // A duplicate returns code 2 and writes no log, so ImportBuy counts it in
                // existCount rather than failCount.
                if (indexID == -1)
                {
                    db.RollbackTransaction();
                    result.message = "erp中已存在相同的订单号的订单";
                    result.code = 2;
                    return result;
                }
                if (indexID < 1)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, (int)RALDALINBuyLog.LogState.ImportFailed, "0");
                    return result;
                }
                // Details receive createTime after it has been reset to midnight, and it becomes
                // each row's OutFactoryDate. A non-empty return is an error message naming the
                // item that failed.
                string strResult = this.addBuyDetail(db, cfg, erpcfg, indexID, buy.buyItems, buy.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(strResult))
                {//订单明细添加失败
                    db.RollbackTransaction();
                    result.message = strResult;
                    logDal.addLog(cfg.shopID, JobbatchId, buy, strResult, (int)RALDALINBuyLog.LogState.ImportFailed, "0");
                    return result;
                }
                //添加关联关系
                bool res = new RaldalinBuyDal().addRelation(db, cfg.shopID, buy, "");
                // If the relation cannot be saved, the header and details inserted above are also
                // rolled back.
                if (!res)
                {
                    db.RollbackTransaction();
                    result.message = "订单导入失败";
                    logDal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", (int)RALDALINBuyLog.LogState.ImportFailed, "0");
                    return result;
                }
                result.message = "导入订单成功";
                logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, (int)RALDALINBuyLog.LogState.ImportSuccess, "", db);
                // The result ids are copied and code set to 1 only after commit, so callers never
                // see an id for a rolled-back bill.
                db.CommitTransaction();//提交
                result.erpBillId = indexRst.erpBillId;
                result.erpBillNo = indexRst.erpBillNo;
                result.code = 1;
                return result;
            }
            catch (BusinessException err)//业务逻辑异常
            {
                // Business errors keep their own message and are logged as ImportFailed.
                db.RollbackTransaction();//回滚事务
                result.message = err.Message;
                logDal.addLog(cfg.shopID, JobbatchId, buy, err.Message, (int)RALDALINBuyLog.LogState.ImportFailed, "0");
            }
            catch (Exception err)//系统异常
            {
                // Any other error is prefixed and logged with the separate ImportException state.
                // The result code stays unset, so it is counted as a failure.
                db.RollbackTransaction();//回滚事务
                result.message = "导入订单引发异常:" + err.Message;
                logDal.addLog(cfg.shopID, JobbatchId, buy, result.message, (int)RALDALINBuyLog.LogState.ImportException, "0");
            }
            return result;
        }

        /// <summary>
        /// Uses ErpOrderNo as the bill code when given; otherwise the code is built from the
        /// order's buyID and the shop id. If that code already exists for this bill type, it
        /// returns "-1" without inserting. Otherwise it inserts the header and returns the new
        /// identity together with the bill code.
        /// </summary>
        public virtual AddErpBuyBillResult addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {
            AddErpBuyBillResult result = new AddErpBuyBillResult();
            string strErpOrderNo = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                strErpOrderNo = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }
            DataTable dt = new Order().ExistsBill(db, strErpOrderNo, buyBillType);
            if (dt != null && dt.Rows.Count > 0)
            {
                // erpBillNo is left unset here; addErpBuy only checks the id for the -1 value.
                result.erpBillId = "-1";
                return result;
            }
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
            // Appending this select makes the same execution return the identity of the new
            // BillIndex row. The result is converted to an int, defaulting to 0, and then back to
            // a string.
            sql += "select @@IDENTITY;";
            string Period = new Order().GetPeriod(db);
            string Explain = "";
            // Supplier name and memo are stored in the comment column. A null part concatenates as
            // empty text, for example "供应商信息：  备注：".
            string Comment = "供应商信息：" + index.ownerName + "  备注：" + index.memo;
            string atypeid1 = new Order().GetAtypeid(db, erpcfg.STypeId, buyBillType);
            // Parameters bind by name to the placeholders in the SQL above and are added before
            // the single ExecSQLReturnObj call.
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("atypeid", "");
            db.AddInParam("BillCode", strErpOrderNo);
            // BillDate is the import day, not the order's creation time. Audit_explain is given
            // the bill code again.
            db.AddInParam("BillDate", DateTime.Now.ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", buyBillType);
            db.AddInParam("Explain", Explain);
            db.AddInParam("Comment", Comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", erpcfg.KTypeId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", erpcfg.ETypeId);
            db.AddInParam("Period", Period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // Headers are always inserted as drafts, which is the state DeleteBuyByErpBillNo
            // requires before it will delete.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", index.tax);
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            // Both totalmoney and Ntotalmoney take the order's taxed total, and both preference
            // columns take cutOffMoney.
            db.AddInParam("totalmoney", index.taxedMoney);
            db.AddInParam("preferencemoney", index.cutOffMoney);
            db.AddInParam("NPreferenceMoney", index.cutOffMoney);
            // Sums the item quantities, with a null or unparsable qty counted as 0. For example,
            // "2", "3.5" and null give 5.5. buyItems must not be null here.
            db.AddInParam("totalqty", index.buyItems.Sum(x => x.qty.ToDecimalIfNull(0)));
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", 0);
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", strErpOrderNo);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid1);
            db.AddInParam("Ntotalmoney", index.taxedMoney);
            var indexId = db.ExecSQLReturnObj(sql);
            result.erpBillId = indexId.ToInt32IfNull(0).ToString();
            result.erpBillNo = strErpOrderNo;
            return result;
        }

        /// <summary>
        /// addBuyDetail reads this for every row and binds parameters by name. A derived class that
        /// overrides it must keep placeholders matching those parameters.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return @"INSERT  INTO BuyBill ( BillNumberId,PtypeId,Qty,SalePrice,discount,DiscountPrice,jobnumber,
                                               total,OutFactoryDate,TaxPrice,TaxTotal,comment,TeamNo1,TeamNo,orderid,
                                               IsUnit2,Serial,InputCostPrice,GoodsOrder,BackQty,GoodsNumber,ProduceDate,ValidDate,
                                               GoodsBTypeID,CompleteQTY,GoodsCostPrice,GoodsCostTotal,HandZeroCost,SaleTotal,Tax,KTypeID,Stypeid,
                                               FromBillNumberID,FromBillID,ShareFee,TaxMoney,NSalePrice,NSaleTotal,NDiscountPrice,NTotal,NTaxPrice,NTaxTotal,
                                               NTaxMoney,UnitID,NUnitID,NQty,UnitRate,
                                               MUnitID,MQty,MUnitRate,MSalePrice,MDiscountPrice,MTaxPrice,CurMSalePrice,CurMDiscountPrice,CurMTaxPrice,CargoID,ItemID,
                                               IsCombined,entryCode,InvoiceQty,InvoiceMoney,NInvoiceMoney,IsGift
                                               )
                                      VALUES (@BillNumberId,@PtypeId,@Qty,@SalePrice,@discount,@DiscountPrice,@jobnumber,
                                               @total,@OutFactoryDate,@TaxPrice,@TaxTotal,@comment,@TeamNo1,@TeamNo,@orderid,
                                               @IsUnit2,@Serial,@InputCostPrice,@GoodsOrder,@BackQty,@GoodsNumber,@ProduceDate,@ValidDate,
                                               @GoodsBTypeID,@CompleteQTY,@GoodsCostPrice,@GoodsCostTotal,@HandZeroCost,@SaleTotal,@Tax,@KTypeID,@Stypeid,
                                               @FromBillNumberID,@FromBillID,@ShareFee,@TaxMoney,@NSalePrice,@NSaleTotal,@NDiscountPrice,@NTotal,@NTaxPrice,@NTaxTotal,
                                               @NTaxMoney,@UnitID,@NUnitID,@NQty,@UnitRate,
                                               @MUnitID,@MQty,@MUnitRate,@MSalePrice,@MDiscountPrice,@MTaxPrice,@CurMSalePrice,@CurMDiscountPrice,@CurMTaxPrice,@CargoID,@ItemID,
                                               @IsCombined,@entryCode,@InvoiceQty,@InvoiceMoney,@NInvoiceMoney,@IsGift
                                               )";
            }
        }

        /// <summary>
        /// Returns "" once every item is inserted; an empty list inserts nothing and also returns
        /// "". Stops at the first item that cannot be mapped or inserted and returns a message
        /// naming it. Rows already inserted stay in the open transaction for the caller to roll
        /// back.
        /// </summary>
        public virtual string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            for (int i = 0, length = details.Count; i < length; i++)
            {
                string sql = this.detailSql;
                // Maps the order item's sku and owner to an ERP product id. Empty, "-1" and "-2"
                // are all treated as having no mapping.
                string ProductId = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                if (string.IsNullOrEmpty(ProductId) || ProductId == "-1" || ProductId == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }
                //根据基本单位来计算
                string MUnitID = new Order().GetCurrentPtypeUnitID(db, ProductId);
                // Checks the product for an additional unit with a conversion rate. When one
                // exists, the M* columns are stored in that unit instead of the base unit.
                DataTable mUnit = new Order().GetCurrentPtypeMUnitID(db, ProductId);
                string munitId = "0";
                string MQty = "1";
                string MUnitRate = "1";
                // With no additional unit, MQty equals qty in the base unit and the rate is 1.
                if (mUnit == null || mUnit.Rows.Count == 0)
                {
                    munitId = MUnitID;
                    MQty = details[i].qty;
                    MUnitRate = "1";
                }
                else
                {
                    munitId = mUnit.Rows[0]["unitsid"].ToString();
                    // Converts the base quantity into the additional unit using the "0.00"
                    // pattern. For example, qty "24" with rate "12" gives MQty "2.00". A rate of 0
                    // throws, which addErpBuy catches as an exception.
                    MQty = (details[i].qty.ToDecimal() / decimal.Parse(mUnit.Rows[0]["rate"].ToString())).ToString("0.00", "", 0);
                    MUnitRate = mUnit.Rows[0]["rate"].ToString();
                }
                // Parameters are bound fresh for each row before that row's ExecSQL.
                db.AddInParam("MUnitID", munitId);
                db.AddInParam("MQty", MQty);
                db.AddInParam("MUnitRate", MUnitRate);
                db.AddInParam("BillNumberId", indexId);//单据主表内码
                db.AddInParam("PtypeId", ProductId);
                // qty stays in base units, while MQty above holds the converted quantity.
                db.AddInParam("qty", details[i].qty);//实际数量
                db.AddInParam("SalePrice", details[i].price);
                db.AddInParam("discount", details[i].discount);
                db.AddInParam("DiscountPrice", details[i].discountPrice);
                db.AddInParam("jobnumber", "");
                db.AddInParam("total", details[i].discountTotal);
                // OutFactoryDate is the midnight-normalized creation time passed in by addErpBuy.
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
                // Cost price is taken from the discounted unit price.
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
                // The N-prefixed columns repeat the same price, total and tax values bound to the
                // unprefixed columns.
                db.AddInParam("NSalePrice", details[i].price);
                db.AddInParam("NSaleTotal", details[i].total);
                db.AddInParam("NDiscountPrice", details[i].discountPrice);
                db.AddInParam("NTotal", details[i].discountTotal);
                db.AddInParam("NTaxPrice", details[i].taxedPrice);
                db.AddInParam("NTaxTotal", details[i].taxedMoney);
                db.AddInParam("NTaxMoney", details[i].taxMoney);
                // UnitID is always the base unit from GetCurrentPtypeUnitID, even when MUnitID
                // points at the additional unit.
                db.AddInParam("UnitID", MUnitID);
                db.AddInParam("NUnitID", "0");
                db.AddInParam("NQty", "0");
                db.AddInParam("UnitRate", "0");
                // The M and CurM price columns also reuse the item's price, discount price and
                // taxed price unchanged.
                db.AddInParam("MSalePrice", details[i].price);
                db.AddInParam("MDiscountPrice", details[i].discountPrice);
                db.AddInParam("MTaxPrice", details[i].taxedPrice);
                db.AddInParam("CurMSalePrice", details[i].price);
                db.AddInParam("CurMDiscountPrice", details[i].discountPrice);
                db.AddInParam("CurMTaxPrice", details[i].taxedPrice);
                db.AddInParam("CargoID", erpcfg.CargoID);//仓位ID
                db.AddInParam("ItemID", "0");
                db.AddInParam("IsCombined", "0");
                db.AddInParam("entryCode", "");
                db.AddInParam("InvoiceQty", "0");
                db.AddInParam("InvoiceMoney", "0");
                db.AddInParam("NInvoiceMoney", "0");
                db.AddInParam("IsGift", "0");
                db.AddInParam("ShowOrder", "1");
                db.AddInParam("LendBillNumberID", "0");//关联订单内码
                db.AddInParam("LendBillID", "0");//关联订单明细内码
                db.AddInParam("CompleteTotal", "0");
                db.AddInParam("NCompleteTotal", "0");
                db.AddInParam("AskBillNumberID", "0");//关联出库单内码
                db.AddInParam("AskBillID", "0");//关联出库单明细内码
                // A failed insert ends the loop with an error naming the item; the caller rolls
                // back.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }
            return "";
        }
        #endregion

        #region 根据日志导入采购单

        /// <summary>
        /// Returns "0" on success and a message otherwise. The log row gives the order id, the
        /// service is queried for that order, and only the first order returned is imported, with
        /// batch id 0. The log is then marked ImportSuccess.
        /// </summary>
        public override string ImportBuyByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var logDal = new RALDALINBuyLogDal();
            var log = logDal.GetModel(db, logId, cfg.shopID);
            if (log == null)
            {
                return "日志不存在";
            }
            RaldalinServiceAPI raldalinService = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters["buyId"] = log.OrderId;
            CoreAPIResult<BuyResult> res = raldalinService.BuyGetList(parameters);
            // A null response, a non-zero code or an empty order list all mean the order can no
            // longer be fetched.
            if (res == null || res.code != 0 || res.result.buys.Count == 0)
            {
                return "商城采购单已不存在";
            }
            AddErpBuyBillResult rst = this.addErpBuy(cfg, 0, res.result.buys[0]);
            // addErpBuy has already written its own log entry and rolled back by the time this
            // message is returned.
            if (!rst.success)
            {
                return rst.message;
            }
            // This update runs after addErpBuy has committed, outside that transaction.
            logDal.UpdateState(db, logId, (int)RALDALINBuyLog.LogState.ImportSuccess, log.OrderId, cfg.shopID.ToString());
            return "0";
        }

        #endregion

        #region 根据单据编码删除单据

        /// <summary>
        /// Returns true when no bill of this type has the code, since there is nothing to delete.
        /// Returns false and leaves the bill untouched once it is no longer a draft. Otherwise it
        /// deletes the bill and returns the outcome of ExecSQL.
        /// </summary>
        public override bool DeleteBuyByErpBillNo(IDataBase db, string ErpBillNo)
        {
            String sql = @"select b.draft,b.billNumberID
                            from BillIndex b 
                            where  b.BillCode=@erpBillNo and b.billtype=@buyBillType";
            db.AddInParam("buyBillType", buyBillType);
            db.AddInParam("erpBillNo", ErpBillNo);
            DataRow dr = db.GetDataRow(sql);
            if (dr == null)
            {
                return true;
            }
            if (!dr["draft"].ToBoolean())
            {
                return false;
            }
            // Deletes detail rows before the header, and both statements repeat the draft=1 and
            // billtype filters. If the bill changes state between the select and this batch,
            // nothing is removed.
            sql = @"delete from BuyBill where billNumberID in (select BillNumberId from BillIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype);
                        delete from BillIndex where billNumberID=@billNumberID and draft=1 and billtype=@billtype";
            db.AddInParam("billNumberID", dr["billNumberID"].ToString());
            db.AddInParam("billtype", buyBillType);
            return db.ExecSQL(sql);
        }
        #endregion
        #endregion
    }
}
