/*
 * Copies purchase orders fetched from the shop service into the ERP database as a bill header row
 * plus one detail row per item. ImportBuy counts the outcome of addErpBuy for each order.
 * addErpBuy runs one transaction per order: it resolves supplier and warehouse IDs, inserts the
 * header through addBuyIndex, inserts the items through addBuyDetail, and records the shop-to-ERP
 * relation. Any failure rolls the whole order back and writes a log entry. All SQL parameters are
 * queued on the shared IDataBase with AddInParam just before the statement that uses them, so each
 * group of AddInParam calls must stay directly ahead of its query. ImportBuyByLog retries one
 * logged order by fetching it again from the service.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    /// <summary>
    /// Implements IBuy for this ERP version; its methods are virtual so a subclass can swap the SQL
    /// or individual steps while keeping the transaction flow in addErpBuy.
    /// </summary>
    public class Buy : IBuy
    {
        /// <summary>
        /// Voucher type used both in the duplicate lookup and in every header and detail insert, so
        /// the duplicate check finds exactly the kind of bill this class writes.
        /// </summary>
        public const string buyBillType = "34";

        /// <summary>
        /// 导单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="buys"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            // existCount is not set here and is only ever incremented below.
            ImportOrderResult ret = new ImportOrderResult()
            {
                successCount = 0,
                failCount = 0
            };

            // A null or empty list returns zero counts without opening a database connection.
            if (buys == null || buys.Count == 0)
                return ret;

            for (int i = 0, l = buys.Count; i < l; i++)
            {
                // Each order is imported in its own transaction, so one failed order does not undo
                // the ones already committed.
                string result = addErpBuy(cfg, JobbatchId, buys[i]);

                // addErpBuy returns a status string: "1" means imported, an empty string means the
                // bill number already exists, and anything else ("0") means failure.
                switch (result)
                {
                    case "1":
                        ret.successCount++;
                        break;
                    case "":
                        ret.existCount++;
                        break;
                    default:
                        ret.failCount++;
                        break;
                }
            }

            return ret;
        }



        /// <summary>
        /// 根据获取到的采购单信息，新增采购单主单、明细单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="buy"></param>
        /// <returns></returns>
        public virtual string addErpBuy(RaldalinConfig cfg, int JobbatchId, BuyIndexResult buy)
        {
            // The log DAL records each outcome with a state code: 1 for success, 2 for a handled
            // failure and 3 for an exception.
            RALDALINBuyLogDal logdal = new RALDALINBuyLogDal();

            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                // Everything from here to CommitTransaction is one unit; each early return rolls
                // back first, so a half-written header or partial item list never stays in the
                // database.
                db.BeginTransaction();

                // erpcfg holds the per-shop defaults; without it there are no fallback supplier,
                // warehouse or employee IDs, so the order cannot be imported.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, buy, "基础信息未配置,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                //获取对应供应商及仓库信息
                BtypeInfo btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(db, cfg.shopID, buy.ownerID);
                // The mapped supplier is used only when a mapping exists and has a non-empty
                // BtypeID; otherwise the configured default supplier applies.
                string btypeid = btype == null || string.IsNullOrEmpty(btype.BtypeID) ? erpcfg.BTypeId : btype.BtypeID;
                //仓库
                KtypeInfo ktype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(db, cfg.shopID, buy.storageID);
                // Same fallback rule for the warehouse: the mapped KtypeID when present and
                // non-empty, else the configured default.
                string ktypeid = ktype != null && !string.IsNullOrEmpty(ktype.KtypeID) ? ktype.KtypeID : erpcfg.KTypeId;

                // erpcfg is modified here and passed on, so addBuyIndex and addBuyDetail read the
                // resolved supplier and warehouse rather than the defaults.
                erpcfg.BTypeId = btypeid;
                erpcfg.KTypeId = ktypeid;
                // CargoID depends on the warehouse, so it is looked up only after KTypeId has been
                // replaced by the resolved value.
                erpcfg.CargoID = new Order().GetCurrentCargoID(db, erpcfg.KTypeId);
                // createTime is rewritten to the same day at midnight, with new DateTime() as the
                // fallback argument, and the detail rows below reuse this rewritten value as their
                // bill date.
                buy.createTime = buy.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd 00:00:00.000");
                //添加主单
                int indexid = addBuyIndex(db, cfg, erpcfg, buy);
                // -1 comes from addBuyIndex when the bill number already exists; this rolls back
                // without a log entry and returns the empty string that ImportBuy counts as
                // existing.
                if (indexid == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if (indexid < 1)
                {
                    db.RollbackTransaction();

                    logdal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2);

                    return "0";
                }
                //添加明细单
                var detailResult = addBuyDetail(db, cfg, erpcfg, indexid, buy.buyItems, buy.createTime.ToDateTimeIfNull(new DateTime()));
                // addBuyDetail returns an empty string on success or a readable message, which is
                // logged as the failure reason.
                if (!string.IsNullOrEmpty(detailResult))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, buy, detailResult, 2);
                    return "0";
                }

                RaldalinBuyDal qctbuydal = new RaldalinBuyDal();
                // The relation row is written inside the same transaction, so a bill is never
                // committed without its link back to the shop order.
                if (!qctbuydal.addRelation(db, cfg.shopID, buy))
                {
                    db.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2);
                    return "0";
                }

                // The db argument makes the success log part of the open transaction, so it is
                // committed together with the bill.
                logdal.addLog(cfg.shopID, JobbatchId, buy, "导入订单成功", 1, "", db);

                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception from lookups, inserts or logging lands here; the whole order is
                // rolled back and logged with state 3, then the method falls through to return
                // "0".
                db.RollbackTransaction();

                logdal.addLog(cfg.shopID, JobbatchId, buy, "导入订单引发异常:" + ex.Message, 3);
            }

            return "0";
        }

        /// <summary>
        /// 单据是否已存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Both parameters are queued before the query; the same @Number is compared against
            // Number and UserDefined03.
            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            // addBuyIndex writes the bill number into both number and UserDefined03, so a bill it
            // created is found through either column.
            return db.GetDataTable(@"select Number from BillIndex where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }

        /// <summary>
        /// 添加主单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {
            // An explicit ErpOrderNo overrides the generated number; by default the number is
            // built from the buy ID and shop ID, so the same shop order always maps to the same
            // bill number and a re-import is detected as a duplicate.
            string orderNumber = ErpOrderNo;

            if (string.IsNullOrEmpty(orderNumber))
            {
                orderNumber = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }

            DataTable dtbillindex = ExistsBill(db, orderNumber, buyBillType);

            if (dtbillindex != null && dtbillindex.Rows.Count > 0)
            {
                // -1 is a sentinel distinct from insert failure (0), letting addErpBuy tell
                // duplicates apart from errors.
                return -1;
            }

            var sql = @"INSERT INTO [DlyNdx] 
	                                                                 (	 
	                                                                 [Date],
	                                                                 [number],
	                                                                 [VchType],
	                                                                 [summary], 
	                                                                 [btypeid],
	                                                                 [etypeid],
	                                                                 [ktypeid],
	                                                                 [ktypeid2],
	                                                                 [ifcheck],
	                                                                 [period],
	                                                                 [inputno],
	                                                                 [draft],
	                                                                 [redword],
                                                                     [redold],
	                                                                 [GatheringDate],
	                                                                 [projectid],
	                                                                 [ETypeID2],
	                                                                 [sourcevchcode],
	                                                                 [sourcevchtype],
	                                                                 [BillTotal],
	                                                                 [Total],
	                                                                 [Acc],
	                                                                 [UserDefined01],
	                                                                 [UserDefined02],
	                                                                 [UserDefined03],
	                                                                 [AuditLeveal],
	                                                                 [BTypeID2],
                                                                     [DifAtype],
                                                                     [settlebtypeid]
                                                                ) 
 
                                                                VALUES 
	                                                                (	 
	                                                                 @Date,
	                                                                 @number,
	                                                                 @VchType,
	                                                                 @summary,
	                                                           
	                                                                 @btypeid,
	                                                                 @etypeid,
	                                                                 @ktypeid,
	                                                                 @ktypeid2,
	                                                                 @ifcheck,
	                                                                 
	                                                                 @Period,
	                                                                 
	                                                                 @inputno,
	                                                                 @draft,
	                                                                 @redword,@redold,
	                                                                  
	                                                                 @GatheringDate,
	                                                                 @projectid, @ETypeID2,
	                                                                 
	                                                                 
	                                                                 @SourceVchcode,
	                                                                 @SourceVchtype,
	                                                                 @BillTotal,
	                                                                 @Total,
	                                                                 @Acc,
	                                                                 @UserDefined01,
	                                                                 @UserDefined02,
	                                                                 @UserDefined03,
	                                                                 @AuditLeveal,
	                                                                 @BTypeID2,
                                                                     @DifAtype,
                                                                     @settlebtypeid
                                                                );";
            // Appending SELECT @@IDENTITY makes the batch return the new header's identity, which
            // becomes vchcode for every detail row.
            sql += "select @@IDENTITY;";

            string BillPeriod = new Order().GetPeriod(db);

            // The supplier name and memo go into the summary text, for example owner "A" with memo
            // "B" produces the prefix text followed by A, then B.
            string Summary = "供应商信息：" + index.ownerName + "  备注：" + index.memo;

            // createTime was already normalized by addErpBuy; DateTime.Now is only the fallback
            // argument here, and only the date part is stored.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", orderNumber);
            db.AddInParam("VchType", buyBillType);
            db.AddInParam("Summary", Summary);

            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");

            db.AddInParam("Period", BillPeriod);

            //红黑单
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");
            // Total adds the cut-off amount back onto the final fee, while BillTotal below keeps
            // the final fee alone; with finalFee 90 and cutOffMoney 10, Total is 100 and BillTotal
            // is 90.
            decimal offsetmoney = index.cutOffMoney.ToDecimalIfNull(0);
            decimal totalmoney = index.finalFee.ToDecimalIfNull(0) + offsetmoney;
            db.AddInParam("Total", totalmoney);
            // Only a positive cut-off amount sets the fixed ifcheck value and DifAtype "1"; zero
            // or a negative value leaves ifcheck empty with DifAtype "0".
            if (offsetmoney > 0)
            {
                db.AddInParam("ifcheck", "0000400006");
                db.AddInParam("DifAtype", "1");
            }
            else
            {
                db.AddInParam("ifcheck", "");
                db.AddInParam("DifAtype", "0");
            }

            db.AddInParam("GatheringDate", "");
            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");

            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            db.AddInParam("BillTotal", index.finalFee);

            db.AddInParam("UserDefined01", "");
            db.AddInParam("UserDefined02", "");
            // The bill number is stored a second time here, which ExistsBill relies on for
            // duplicate detection.
            db.AddInParam("UserDefined03", orderNumber);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            db.AddInParam("settlebtypeid", erpcfg.BTypeId);

            // A null or non-numeric result from the batch converts to 0, which addErpBuy treats as
            // a failed insert.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }

        /// <summary>
        /// 添加明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            // An empty item list inserts nothing and returns "" (success); a null list throws,
            // which addErpBuy's catch turns into a rollback.
            for (int i = 0, l = details.Count; i < l; i++)
            {
                // detailSql is read through the virtual property on each pass, so a subclass can
                // redirect rows to another table.
                string sql = detailSql;
                string goodstypeid = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, details[i].skuId, details[i].skuOwnerID);
                // An empty string, "-1" or "-2" all count as an unmapped SKU; the method stops at
                // the first such item, and the caller's rollback removes any rows already inserted
                // for earlier items.
                if (string.IsNullOrEmpty(goodstypeid) || goodstypeid == "-1" || goodstypeid == "-2")
                {
                    return "商品：【" + details[i].skuName + "】未设置商品对应关系";
                }

                // Parameters are queued again on every iteration because each ExecSQL consumes the
                // ones added for that row.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("ptypeId", goodstypeid);
                db.AddInParam("Qty", details[i].qty);
                // With discount 1 the discounted price and total equal the plain price and total,
                // so the discount fields carry no reduction.
                db.AddInParam("discount", 1);   //阳光折扣字段
                db.AddInParam("DiscountPrice", details[i].price); //阳光折扣单价，与单价相同
                db.AddInParam("Discounttotal", details[i].total);   //阳光折扣金额，等于金额
                db.AddInParam("CostTotal", details[i].total);
                db.AddInParam("CostPrice", details[i].price);
                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);
                db.AddInParam("Price", details[i].price);
                db.AddInParam("total", details[i].total);
                db.AddInParam("tax", details[i].tax);
                db.AddInParam("TaxPrice", details[i].taxedPrice);
                db.AddInParam("TaxTotal", details[i].taxMoney);
                db.AddInParam("Tax_total", details[i].taxedMoney);
                db.AddInParam("Comment", "");
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                // period is the current calendar month as a string, taken at import time; it is
                // not derived from BillDate.
                db.AddInParam("period", DateTime.Now.Month.ToString());
                db.AddInParam("vchtype", buyBillType);
                db.AddInParam("Projectid", "00001");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", 1);
                // Items whose productType converts to 1 get DetailSign 1; all others, including
                // null values, get 0.
                db.AddInParam("DetailSign", details[i].productType.ToInt32IfNull(0) == 1 ? 1 : 0);

                // A failed insert returns the item name in the message, and the caller rolls back
                // the whole order.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购单明细失败【" + details[i].skuName + "】";
                }
            }
            // The empty string is the success signal checked by addErpBuy.
            return "";
        }

        /// <summary>
        /// 添加入库单的明细
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                // Column list and VALUES list are in the same order, and each @name matches a
                // parameter added in addBuyDetail, so adding a column means changing both this
                // text and that method.
                return @"insert into BakDly
                              (vchcode,atypeid,btypeid,etypeid,ktypeid,
                               ptypeId, Qty,discount,DiscountPrice,Discounttotal,
                               CostTotal,CostPrice,Blockno, goodsno,Price,total,
                               TaxPrice,TaxTotal,Comment,date,usedtype,period,
                               Tax_total,tax,vchtype,Projectid,Costmode,Redword,unit,DetailSign
                              )values(
                               @vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,
                               @ptypeId,@Qty,@discount,@DiscountPrice,@Discounttotal,
                               @CostTotal,@CostPrice,@Blockno,@goodsno,@Price,@total,
                               @TaxPrice,@TaxTotal,@Comment,@date,@usedtype,@period,
                               @Tax_total,@tax,@vchtype,@Projectid,@Costmode,@Redword,@unit,@DetailSign)";
            }
        }

        /// <summary>
        /// 导单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="logId"></param>
        /// <returns></returns>
        public override string ImportBuyByLog(RaldalinConfig cfg, int logId)
        {
            // This connection is used only for reading and updating the log; addErpBuy opens its
            // own connection and transaction for the import.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINBuyLogDal logdal = new RALDALINBuyLogDal();
            // A missing log entry returns a message before any call to the shop service.
            RALDALINBuyLog log = logdal.GetModel(db, logId, cfg.shopID);
            if (log == null)
                return "日志不存在";

            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> data = new Dictionary<string, string>();
            // The order is fetched again by the buy ID stored in the log, so the retry uses the
            // service's current data rather than anything cached in the log.
            data["buyId"] = log.OrderId;
            CoreAPIResult<BuyResult> buyResult = api.BuyGetList(data);

            // A failed call, a non-zero code or an empty result list all produce the same
            // not-found message.
            if (buyResult == null || buyResult.code != 0 || buyResult.result.buys.Count == 0)
                return "商城采购单已不存在";

            // JobbatchId 0 marks this import as a single retry rather than part of a batch run;
            // only the first returned buy is imported.
            string result = addErpBuy(cfg, 0, buyResult.result.buys[0]);
            // "0" and an empty string, failure and duplicate, are passed straight back; only "1"
            // reaches the state update.
            if (result != "1")
                return result;

            // The log entry is set to state 1 only after a successful retry, and the method then
            // returns "0", which the caller reads as success.
            logdal.UpdateState(db, logId, 1, log.OrderId, cfg.shopID.ToString());

            return "0";
        }
    }
}
