/*
 * Imports purchase orders from the online store into the ERP's bill tables, one transaction per
 * order. ImportBuy passes each order to the logging addErpBuy overload. That overload resolves the
 * ERP supplier, warehouse and employee from the shop's mappings and writes them into the
 * RaldalinConfigErp object. It then calls addBuyIndex for the DlyNdx header, addBuyDetail for
 * BakDly rows keyed by the new header id, and stores the order relation, rolling the whole order
 * back if any step fails. ImportBuyByLog fetches the order named in one log entry through the
 * service API and replays it through the non-logging overload, which returns error text instead of
 * writing log rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.Base
{
    /// <summary>
    /// Every step is virtual, so a version-specific subclass can replace the period, the header
    /// insert or the detail SQL while keeping this flow.
    /// </summary>
    public class Buy : IBuy
    {
        /// <summary>
        /// Voucher type written to VchType on every header and detail row this class inserts; the
        /// duplicate check also searches by it.
        /// </summary>
        public const string buyBillType = "34";

        /// <summary>
        /// The accounting period is the year followed by a two-digit month, six characters in all.
        /// It comes from the local clock at call time, not from the bill date, so an order dated in
        /// an earlier month still goes into the current period.
        /// </summary>
        public virtual string getPeriod()
        {
            return DateTime.Now.ToString("yyyyMM");
        }

        /// <summary>
        /// 导入采购单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="buys"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportBuy(RaldalinConfig cfg, int JobbatchId, List<BuyIndexResult> buys)
        {
            // Counts outcomes from the code addErpBuy returns: "1" is success, "" means the bill
            // already exists in the ERP, and anything else ("0") is a failure. For example, codes
            // "1", "", "0", "1" give successCount 2, existCount 1 and failCount 1.
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns the zeroed result without opening a database
            // connection.
            if (buys == null || buys.Count == 0)
            {
                return result;
            }

            // Each order runs in its own transaction, so a failing order does not undo the orders
            // imported before it.
            for (int i = 0, count = buys.Count; i < count; i++)
            {

                string r = addErpBuy(cfg, JobbatchId, buys[i]);

                if (r == "1")
                {
                    result.successCount++;
                }
                else if (r == "")
                {
                    result.existCount++;
                }
                else
                {
                    result.failCount += 1;
                }
            }
            return result;

        }

        /// <summary>
        /// Returns "1" when the order is committed and "" when the bill already exists (rolled
        /// back, no log row). Returns "0" on failure, after writing a log row with state 2, or
        /// state 3 for an exception. The overload further down uses "0" for success instead.
        /// </summary>
        public virtual string addErpBuy(RaldalinConfig cfg, int JobbatchId, BuyIndexResult buy)
        {
            RALDALINBuyLogDal qclog = new RALDALINBuyLogDal();

            // The connection is chosen per shop. Every step for this order, including the success
            // log, runs in the single transaction opened next.
            IDataBase cmd = DataBaseHelper.GetDB(cfg.shopID.ToString());


            try
            {
                cmd.BeginTransaction();


                // Without the shop's basic ERP configuration no ids can be filled in, so the order
                // is logged as failed with a prompt to set that configuration up.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(cmd, cfg);

                if (erpcfg == null)
                {
                    cmd.RollbackTransaction();

                    //记录日志
                    qclog.addLog(cfg.shopID, JobbatchId, buy, "基础信息未配置,请前往“系统设置”中进行设置", 2);
                    return "0";
                }

                BtypeInfo shopbtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(cmd, cfg.shopID, buy.ownerID);

                // An unmapped supplier stops the order in the check below, so whenever the import
                // continues, BTypeID holds the mapped supplier id.
                string BTypeID = (shopbtype == null || string.IsNullOrEmpty(shopbtype.BtypeID)) ? erpcfg.BTypeId : shopbtype.BtypeID;

                if (shopbtype == null || string.IsNullOrEmpty(shopbtype.BtypeID))
                {
                    cmd.RollbackTransaction();

                    //记录日志
                    qclog.addLog(cfg.shopID, JobbatchId, buy, "往来单位【" + buy.ownerName + "】未找到对应关系", 2);
                    return "0";
                }

                // The warehouse follows the same rule: the import goes on only when the store
                // storage has a mapped ERP warehouse.
                KtypeInfo shopktype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(cmd, cfg.shopID, buy.storageID);

                string KTypeID = (shopktype == null || string.IsNullOrEmpty(shopktype.KtypeID)) ? erpcfg.KTypeId : shopktype.KtypeID;

                if (shopktype == null || string.IsNullOrEmpty(shopktype.KtypeID))
                {
                    cmd.RollbackTransaction();

                    //记录日志
                    qclog.addLog(cfg.shopID, JobbatchId, buy, "未找到仓库的对应关系", 2);
                    return "0";
                }

                EtypeInfo shopetype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(cmd, cfg.shopID, buy.employeeID);

                // Unlike the supplier and the warehouse, a missing employee mapping is not an
                // error; the configured default employee id is used instead.
                string ETypeID = (shopetype == null || string.IsNullOrEmpty(shopetype.EtypeID)) ? erpcfg.ETypeId : shopetype.EtypeID;

                // The resolved ids are written back into erpcfg. addBuyIndex and addBuyDetail read
                // them from there for the header and for every detail row.
                erpcfg.BTypeId = BTypeID;
                erpcfg.KTypeId = KTypeID;
                erpcfg.ETypeId = ETypeID;

                // The create time is cut to midnight, so the header date and every detail date
                // carry no time of day. A value that cannot be read falls back to today.
                buy.createTime = buy.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd 00:00:00.000");

                // -1 means ExistsBill already found this bill number. That case returns "" so
                // ImportBuy counts it as existing, and no log row is written.
                int indexId = addBuyIndex(cmd, cfg, erpcfg, buy);
                if (indexId == -1) {
                    cmd.RollbackTransaction();
                    return "";
                }
                // Any other id below 1, such as the 0 returned when the insert yields no identity,
                // counts as a failure.
                if (indexId < 1)
                {
                    cmd.RollbackTransaction();
                    //记录日志
                    qclog.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2);
                    return "0";
                }


                // createTime was rewritten above, so it normally parses, and the default DateTime
                // is only the fallback if it cannot be read back. indexId ties every detail row to
                // the header.
                string detailResult = addBuyDetail(cmd, cfg, erpcfg, indexId, buy.buyItems, buy.createTime.ToDateTimeIfNull(new DateTime()));
                // addBuyDetail returns an empty string on success; otherwise it returns a message
                // naming the product, which becomes the log text.
                if (!string.IsNullOrEmpty(detailResult))
                {
                    cmd.RollbackTransaction();

                    //记录日志
                    qclog.addLog(cfg.shopID, JobbatchId, buy, detailResult, 2);
                    return "0";
                }

                // The relation between the store order and the ERP bill is saved in the same
                // transaction, so a failure here also removes the header and its details.
                if (!new RaldalinBuyDal().addRelation(cmd, cfg.shopID, buy))
                {

                    cmd.RollbackTransaction();

                    //记录日志
                    qclog.addLog(cfg.shopID, JobbatchId, buy, "订单导入失败", 2);
                    return "0";
                }

                //记录日志
                qclog.addLog(cfg.shopID, JobbatchId, buy, "导入订单成功", 1, "", cmd);

                // Committing last makes the header, its rows, the relation and the success log
                // appear together.
                cmd.CommitTransaction();
                return "1";
            }
            catch (Exception e)
            {
                // An exception at any step rolls everything back and is logged with state 3 and
                // the exception message.
                cmd.RollbackTransaction();
                //记录日志
                qclog.addLog(cfg.shopID, JobbatchId, buy, "导入订单引发异常:" + e.Message, 3);

                return "0";
            }
        }


        /// <summary>
        /// Finds bills of the given voucher type whose Number or UserDefined03 equals the code.
        /// addBuyIndex stores the code in both columns, so a match on either one counts as an
        /// existing bill.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, String billCode, String billType)
        {

            db.AddInParam("Number", billCode);
            db.AddInParam("VchType", billType);
            return db.GetDataTable("select Number from DlyNdx where (Number=@Number or UserDefined03=@Number) and VchType=@VchType");
        }

        /// <summary>
        /// Returns the new DlyNdx identity, -1 when the bill number already exists, or 0 when no
        /// identity comes back. A non-empty ErpOrderNo is used as the bill number; otherwise the
        /// number is built from the store's buyID and the shop id.
        /// </summary>
        public virtual int addBuyIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, BuyIndexResult index, string ErpOrderNo = "")
        {

            string BillCode = ErpOrderNo;

            if (string.IsNullOrEmpty(BillCode))
            {
                BillCode = OrderImportUtil.getBuyNumber(index.buyID, cfg.shopID);
            }

            // The duplicate check runs before the insert, so importing the same order again does
            // not write a second header.
            DataTable dt = ExistsBill(db, BillCode, buyBillType);
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }

            String sql = @"INSERT INTO [DlyNdx] 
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
                                                                     [settlebtypeid],
                                                                     [SaveTime],[Appoint]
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
                                                                     @settlebtypeid,@SaveTime,@Appoint
                                                                );";
            // Appended so the same command returns the identity the insert created; that identity
            // becomes the vchcode of each detail row.
            sql += "select @@IDENTITY;";

            string period = getPeriod();

            // The summary carries the supplier name and the store memo as plain text in one field.
            string Summary = "供应商信息：" + index.ownerName + "  备注：" + index.memo;

            // The header date keeps only the day; if createTime cannot be read, today is used.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", BillCode);
            db.AddInParam("VchType", buyBillType);
            db.AddInParam("Summary", Summary);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Period", period);
            // inputno receives the employee id, the same value as etypeid.
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("RedOld", "F");

            // Total adds the cut-off money back onto the final fee, reading each as zero when
            // missing. For example, finalFee 95 and cutOffMoney 5 give Total 100, while BillTotal
            // below receives finalFee as given (95).
            decimal CutOffMoney = index.cutOffMoney.ToDecimalIfNull(Decimal.Zero);
            decimal Total = index.finalFee.ToDecimalIfNull(Decimal.Zero) + CutOffMoney;

            db.AddInParam("Total", Total);
            db.AddInParam("ifcheck", "");
            db.AddInParam("DifAtype", "0");
            db.AddInParam("GatheringDate", "");
            db.AddInParam("Projectid", "");
            db.AddInParam("ETypeID2", "");
            db.AddInParam("SourceVchcode", 0);
            db.AddInParam("SourceVchtype", 0);
            db.AddInParam("BillTotal", index.finalFee);
            db.AddInParam("UserDefined01", "");
            db.AddInParam("UserDefined02", "");
            // The bill number is repeated in UserDefined03, the second column that ExistsBill
            // searches.
            db.AddInParam("UserDefined03", BillCode);
            db.AddInParam("AuditLeveal", 0);
            db.AddInParam("BTypeID2", "");
            db.AddInParam("Acc", 1);
            // The settlement unit is the same supplier id as btypeid.
            db.AddInParam("settlebtypeid", erpcfg.BTypeId); 
            db.AddInParam("SaveTime", DateTime.Now);
            db.AddInParam("Appoint", 1);

            // A null or unreadable identity becomes 0, which both addErpBuy overloads treat as
            // failure.
            return db.ExecSQLReturnObj(sql).ToInt32IfNull(0);
        }


        /// <summary>
        /// Parameterized insert for one BakDly row. A subclass that overrides it must keep the
        /// parameter names that addBuyDetail supplies.
        /// </summary>
        public virtual string detailSql
        {
            get
            {
                return @"insert into BakDly
                              (vchcode,atypeid,btypeid,etypeid,ktypeid,
                               ptypeId, Qty,discount,DiscountPrice,Discounttotal,
                               CostTotal,CostPrice,Blockno, goodsno,Price,total,
                               TaxPrice,TaxTotal,Comment,date,usedtype,period,
                               Tax_total,tax,vchtype,Projectid,Costmode,Redword,unit,DetailSign,BOMType,HaveBOM
                              )values(
                               @vchcode,@atypeid,@btypeid,@etypeid,@ktypeid,
                               @ptypeId,@Qty,@discount,@DiscountPrice,@Discounttotal,
                               @CostTotal,@CostPrice,@Blockno,@goodsno,@Price,@total,
                               @TaxPrice,@TaxTotal,@Comment,@date,@usedtype,@period,
                               @Tax_total,@tax,@vchtype,@Projectid,@Costmode,@Redword,@unit,@DetailSign,@BOMType,@HaveBOM)";
            }
        }

        /// <summary>
        /// Inserts one row per item and stops at the first problem, returning its message. An empty
        /// string means every item was written, which is also the result for an empty list. On any
        /// message the caller rolls the whole bill back, so rows already inserted for earlier items
        /// do not remain.
        /// </summary>
        public virtual string addBuyDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, List<buyItemResult> details, DateTime BillDate)
        {
            for (int i = 0, itemCount = details.Count; i < itemCount; i++)
            {
                buyItemResult detail = details[i];

                String sql = detailSql;

                // Maps the store SKU and its owner to an ERP product id. An empty result and the
                // values "-1" and "-2" all count as having no mapping.
                string PtypeID = SyncFactory.GetProduct(cfg.shopID.ToString()).GetPtypeTypeIDBySkuID(db, cfg.shopID, detail.skuId, detail.skuOwnerID);

                if (string.IsNullOrEmpty(PtypeID) || PtypeID == "-1" || PtypeID == "-2")
                {
                    return "商品：【" + detail.skuName + "】未设置商品对应关系";
                }

                // vchcode links the row to the header id returned by addBuyIndex.
                db.AddInParam("vchcode", indexId);
                db.AddInParam("atypeid", "");
                db.AddInParam("btypeid", erpcfg.BTypeId);
                db.AddInParam("etypeid", erpcfg.ETypeId);
                db.AddInParam("ktypeid", erpcfg.KTypeId);
                db.AddInParam("ptypeId", PtypeID);
                db.AddInParam("Qty", detail.qty);
                db.AddInParam("discount", detail.discount);
                db.AddInParam("DiscountPrice", detail.discountPrice);
                db.AddInParam("Discounttotal", detail.discountTotal);
                // Cost total and cost price are filled from the discounted total and discounted
                // price.
                db.AddInParam("CostTotal", detail.discountTotal);
                db.AddInParam("CostPrice", detail.discountPrice);

                db.AddInParam("Blockno", "");
                db.AddInParam("goodsno", 0);

                db.AddInParam("Price", detail.price);

                db.AddInParam("total", detail.total);
                db.AddInParam("tax", detail.tax);
                db.AddInParam("TaxPrice", detail.taxedPrice); //含税单价

                // TaxTotal receives taxMoney, and Tax_total receives taxedMoney.
                db.AddInParam("TaxTotal", detail.taxMoney);
                db.AddInParam("Tax_total", detail.taxedMoney);
                db.AddInParam("Comment", "");
                // Each row takes the bill date passed in, cut to the day, and the current period,
                // matching what the header received.
                db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
                db.AddInParam("usedtype", 1);
                db.AddInParam("period", getPeriod());
                db.AddInParam("vchtype", buyBillType);

                db.AddInParam("Projectid", "");
                db.AddInParam("Costmode", 0);
                db.AddInParam("Redword", "F");
                db.AddInParam("unit", 1);

                // DetailSign is 1 only when productType reads as 1; any other or unreadable value
                // gives 0.
                db.AddInParam("DetailSign", detail.productType.ToInt32IfNull(0) == 1 ? 1 : 0);

                db.AddInParam("BOMType", "");
                db.AddInParam("HaveBOM", 0);

                // A failed insert stops the loop and returns a message naming the SKU.
                if (!db.ExecSQL(sql))
                {
                    return "导入采购单明细失败【" + detail.skuName + "】";
                }
            }
            return "";
        }

        /// <summary>
        /// Runs the same import as the logging overload but writes no log rows. It returns "0"
        /// after commit; otherwise it returns message text, including "单据已存在" for a bill already in
        /// the ERP, so ImportBuyByLog treats a duplicate as an error.
        /// </summary>
        public virtual string addErpBuy(RaldalinConfig cfg, BuyIndexResult buy)
        {

            IDataBase cmd = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                cmd.BeginTransaction();


                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(cmd, cfg);

                if (erpcfg == null)
                {
                    cmd.RollbackTransaction();

                    return "基础信息未配置,请前往“系统设置”中进行设置";

                }

                BtypeInfo shopbtype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopSupplierId(cmd, cfg.shopID, buy.ownerID);

                string BTypeID = (shopbtype == null || string.IsNullOrEmpty(shopbtype.BtypeID)) ? erpcfg.BTypeId : shopbtype.BtypeID;

                if (shopbtype == null || string.IsNullOrEmpty(shopbtype.BtypeID))
                {
                    cmd.RollbackTransaction();

                    return "往来单位【" + buy.ownerName + "】未找到对应关系";

                }

                KtypeInfo shopktype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpKtypeByEcShopStorageId(cmd, cfg.shopID, buy.storageID);

                string KTypeID = (shopktype == null || string.IsNullOrEmpty(shopktype.KtypeID)) ? erpcfg.KTypeId : shopktype.KtypeID;

                if (shopktype == null || string.IsNullOrEmpty(shopktype.KtypeID))
                {
                    cmd.RollbackTransaction();

                    return "未找仓库到对应关系";

                }

                EtypeInfo shopetype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpEtypeByEcShopEmployeeId(cmd, cfg.shopID, buy.employeeID);

                string ETypeID = (shopetype == null || string.IsNullOrEmpty(shopetype.EtypeID)) ? erpcfg.ETypeId : shopetype.EtypeID;

                erpcfg.BTypeId = BTypeID;
                erpcfg.KTypeId = KTypeID;
                erpcfg.ETypeId = ETypeID;


                // An empty createTime or modifyTime takes billDate. Unlike the other overload,
                // createTime is not cut to midnight here; the header date comes from createTime,
                // while the detail rows use billDate.
                if (string.IsNullOrEmpty(buy.createTime))
                {
                    buy.createTime = buy.billDate;
                }

                if (string.IsNullOrEmpty(buy.modifyTime))
                {
                    buy.modifyTime = buy.billDate;
                }

                int indexId = addBuyIndex(cmd, cfg, erpcfg, buy);
                if (indexId < 1)
                {
                    cmd.RollbackTransaction();
                    if (indexId == -1)
                    {
                        return "单据已存在";
                    }
                    return "导入失败";
                }


                // Detail dates come from billDate; a value that cannot be read falls back to the
                // default DateTime.
                string detailResult = addBuyDetail(cmd, cfg, erpcfg, indexId, buy.buyItems, buy.billDate.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(detailResult))
                {
                    cmd.RollbackTransaction();

                    return detailResult;
                }

                if (!new RaldalinBuyDal().addRelation(cmd, cfg.shopID, buy))
                {

                    cmd.RollbackTransaction();

                    return "导入失败";
                }

                cmd.CommitTransaction();
                return "0";
            }
            catch (Exception e)
            {
                // An exception rolls the order back, and its message is returned as the result
                // text.
                cmd.RollbackTransaction();

                return e.Message;
            }
        }

        /// <summary>
        /// Replays one logged order. It loads the log row for this shop, fetches the current order
        /// from the store API by its id, and imports it through the non-logging addErpBuy. On
        /// success it sets the log state to 1 and returns "0"; otherwise it returns a message.
        /// </summary>
        public override string ImportBuyByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase cmd = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RALDALINBuyLogDal qclog = new RALDALINBuyLogDal();

            RALDALINBuyLog logm = qclog.GetModel(cmd, logId, cfg.shopID);
            if (logm == null)
            {
                return "日志不存在";
            }

            // The API client is built from the shop's app secret and access token, and the lookup
            // sends the logged order id as buyId.
            RaldalinServiceAPI api = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> p = new Dictionary<string, string>();
            p["buyId"] = logm.OrderId;

            CoreAPIResult<BuyResult> result = api.BuyGetList(p);

            // A missing response, a non-zero code or an empty buys list all mean the store no
            // longer has the order. Only the first returned order is imported.
            if (result == null || result.code != 0 || result.result.buys.Count == 0)
            {
                return "商城采购单已不存在";
            }

            string mesg = addErpBuy(cfg, result.result.buys[0]);
            if (mesg != "0")
            {
                return mesg;
            }

            // The state is updated only after addErpBuy has committed, so a failed update here
            // leaves the imported bill in place.
            qclog.UpdateState(cmd, logId, 1, logm.OrderId, cfg.shopID.ToString());

            return "0";
        }

    }
}
