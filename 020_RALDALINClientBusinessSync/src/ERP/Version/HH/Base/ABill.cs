/*
 * Imports platform payment records into the ERP database as receipt vouchers, and decides which
 * downloaded payments should be imported at all. ImportPay runs addErpPay for each payment through
 * MutexHelper, keyed on payNo. addErpPay opens a transaction on the shop's database, resolves the
 * ERP settings and the customer mapping, then writes a Dlyndx header, BakDly detail rows, optional
 * FcBakdly copies and a relation record, and commits only when every step reports success. Each
 * step signals failure with a non-empty message or a sentinel id, and addErpPay turns that into a
 * rollback and a log entry. ClearBizBillDownABill runs separately. It splits payments into
 * Download and Exclude sets according to a shop extension setting, and for order payments it
 * checks existing ERP sale bills and their gathering records through a parameter table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.ERP.Interface;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// Most steps are public virtual, so a subclass can replace one step (header, detail,
    /// foreign-currency copy) while addErpPay keeps their order and the transaction handling.
    /// </summary>
    public class ABill : global::RALDALIN.Client.Business.Sync.ERP.Interface.IABill
    {
        /// <summary>
        /// 收款单类型
        /// </summary>
        public const string VchType = "4";

        /// <summary>
        /// Returns counts only; the per-payment outcome goes out through importABillDG. Counting
        /// follows addErpPay's string contract: "1" means imported, "" means already present,
        /// anything else means failed. Example: three payments returning "1", "", "0" give
        /// successCount 1, existCount 1 and failCount 1, with callback flags true, true, false.
        /// </summary>
        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            ImportOrderResult result = new ImportOrderResult();
            // existCount is not set here and keeps its default; the loop increments it from there.
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns the all-zero result without opening any database.
            if (pays == null || pays.Count == 0)
            {
                return result;
            }
            for (int i = 0, l = pays.Count; i < l; i++)
            {
                // A new delegate is built for each payment. GetPayMutexExec receives payNo plus
                // the same arguments addErpPay takes, and its return string is read as addErpPay's
                // result.
                MutexHelperPayAction MutexAction = new MutexHelperPayAction(this.addErpPay);
                string rst = MutexHelper.GetPayMutexExec(pays[i].payNo, MutexAction, cfg, JobbatchId, pays[i]);
                switch (rst)
                {
                    case "1":
                        result.successCount++;
                        break;
                    // An empty string means the bill was already in Dlyndx, so it is counted apart
                    // from failures.
                    case "":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                // The callback gets true both for new imports and for bills that already existed,
                // so either case reads as done. Exceptions from the callback are swallowed, so
                // they neither stop the loop nor change the counts.
                if (importABillDG != null)
                {
                    try
                    {
                        importABillDG(cfg, pays[i], (rst == "1" || rst == "") ? true : false);
                    }
                    catch
                    { }
                }
            }
            return result;
        }

        /// <summary>
        /// 导入收款单入库
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="pay"></param>
        /// <returns></returns>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            // Return contract used by ImportPay: "1" means committed; "" means the bill is already
            // in Dlyndx (nothing logged); "0" means failed, logged with level 2 for validation or
            // step failures and level 3 for exceptions.
            QCTABillLogDal qcorder = new QCTABillLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {

                // The transaction begins before the configuration lookups, so lookups and inserts
                // use the same transaction. Every exit before CommitTransaction rolls back first.
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = global::RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);//获取配置
                // Even with no ERP configuration, the generated bill number is checked. A payment
                // imported earlier then reports "" instead of a configuration failure.
                if (erpcfg == null)
                {
                    string erpOrderNo = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    DataTable dt = this.ExistsBill(db, erpOrderNo, VchType);
                    if (dt != null && dt.Rows.Count != 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }
                    db.RollbackTransaction();
                    qcorder.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2);
                    return "0";
                }
                // The receipt account is required. Checking it here stops the import before any
                // header row is inserted.
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    qcorder.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2);
                    return "0";
                }
                // The customer is looked up by the platform userID. GetOrderErpCfg is called
                // before the null check below, so it also receives a null btypeinfo when no
                // mapping exists.
                global::RALDALIN.Client.Model.BtypeInfo btypeinfo = global::RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, btypeinfo, cfg, pay);//ERP的单据配置参数
                // Without a mapped BtypeID the bill cannot name its customer, so the import stops
                // and logs the customer name.
                if (btypeinfo == null || string.IsNullOrEmpty(btypeinfo.BtypeID))
                {
                    db.RollbackTransaction();
                    qcorder.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2);
                    return "0";
                }
                // Runs after erpcfg holds its final values and before any insert, so the header
                // and detail inserts below see whatever it sets up.
                HHABillHelper.InitAtypeId(db, cfg, erpcfg, pay);
                int payId = this.addABillIndex(db, cfg, erpcfg, pay);
                // -1 is addABillIndex's duplicate sentinel. It returns "" with no log, matching
                // the no-config branch above.
                if (payId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                // Any other value below 1 (0 or an unconvertible result) is treated as a failed
                // header insert.
                if (payId < 1)
                {
                    db.RollbackTransaction();
                    qcorder.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2);
                    return "0";
                }
                // The detail date comes from the payment's createTime through ToDateTimeIfNull,
                // and is passed to the detail methods as a DateTime.
                string msg = this.addPayDetail(db, cfg, erpcfg, payId, pay, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    qcorder.addLog(cfg.shopID, JobbatchId, pay, msg, 2);
                    return "0";
                }
                // A prepaid recharge is recognised when either the business type name or the pay
                // name equals "预存款充值". It gets a second BakDly row with usedtype 2 alongside the
                // usedtype 1 row.
                if (pay.bizTypeName == "预存款充值" || pay.payName == "预存款充值")
                {
                    msg = this.addYsPayDetail(db, cfg, erpcfg, payId, pay, pay.createTime.ToDateTimeIfNull());
                    if (!string.IsNullOrEmpty(msg))
                    {
                        db.RollbackTransaction();
                        qcorder.addLog(cfg.shopID, JobbatchId, pay, msg, 2);
                        return "0";
                    }
                }
                // Must follow the detail inserts, because addFcBakdly copies the BakDly rows
                // already written for this vchcode.
                msg = this.addFcBakdly(db, cfg, payId, VchType);
                if (!string.IsNullOrEmpty(msg))
                {
                    db.RollbackTransaction();
                    qcorder.addLog(cfg.shopID, JobbatchId, pay, msg, 2);
                    return "0";
                }
                RaldalinABillDal abillDal = new RaldalinABillDal();
                // If the relation record fails, everything is rolled back, including the header
                // and details inserted so far.
                if (!abillDal.addRelation(db, cfg.shopID, pay))
                {
                    db.RollbackTransaction();
                    qcorder.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2);
                    return "0";
                }
                // The success log receives db, so it is written inside the transaction and
                // committed with the bill. The failure logs above are written after the rollback
                // and are not given db.
                qcorder.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, erpPayNO: "", db: db);
                db.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back, logs level 3 with the exception message, and falls
                // through to the final return "0".
                db.RollbackTransaction();
                qcorder.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3, erpPayNO: "0");
            }
            finally
            {
                // DestroyTransaction runs on every path, including the returns inside try.
                db.DestroyTransaction();
            }
            return "0";
        }

        /// <summary>
        /// A parameterised lookup on number and VchType. Callers treat any returned row as "already
        /// imported".
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            string sql;
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            sql = "select number from Dlyndx where number=@billcode and VchType=@BillType";
            return db.GetDataTable(sql);
        }

        /// <summary>
        /// 添加收款单头
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            // When ErpOrderNo is empty, the number is derived from payNo and shopID with
            // getErpABillNumber. addErpPay uses the same derivation in its no-config branch, so
            // both checks look for the same number.
            string erpOrderNo = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erpOrderNo = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }


            //已经存在单据不导入
            DataTable dt = this.ExistsBill(db, erpOrderNo, VchType);
            // -1 keeps "already exists" apart from a failed insert; addErpPay relies on the
            // difference.
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }
            // The header is inserted with draft 1, redword 'F', Period 0, YearPeriod 1 and
            // VchtypeState 2. The trailing select @@IDENTITY in the same batch returns the new
            // row's identity, which the detail rows then use as vchCode.
            StringBuilder sql = new StringBuilder();
            sql.Append(@"INSERT INTO [Dlyndx] 
	                                                     (	 
	                                                     [Date],
	                                                     [number],
	                                                     [VchType],
	                                                     [summary],
	                                                     [Comment],
	                                                     [btypeid],
	                                                     [etypeid],
	                                                     [ktypeid],
	                                                     [ktypeid2],
	                                                     [ifcheck],
	                                                     [checke],
	                                                     [period],
	                                                     [accounte],
	                                                     [inputno],
	                                                     [draft],
	                                                     [DefDiscount],
	                                                     [redword],
	                                                     [GatheringDate],
	                                                     [Total],
	                                                     [YearPeriod],
                                                        VchtypeState
                                                    ) 
                                                    VALUES 
	                                                    (	 
	                                                     @Date,
	                                                     @number,
	                                                     @VchType,
	                                                     @summary,
	                                                     @Comment,
	                                                     @btypeid,
	                                                     @etypeid,
	                                                     @ktypeid,
	                                                     @ktypeid2,
	                                                     @ifcheck,
	                                                     @checke,
	                                                     @Period,
	                                                     @accounte,	
	                                                     @inputno,
	                                                     @draft,
	                                                     @DefDiscount,
	                                                     @redword,
	                                                     @szGatheringDate,
	                                                     @Total,
	                                                     @YearPeriod,@VchtypeState
                                                    );");
            sql.Append("select @@IDENTITY;");

            db.AddInParam("Date", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpOrderNo);
            db.AddInParam("VchType", VchType);
            // The summary comes from GetCommentStr. Comment stores the raw payNo, so the platform
            // payment number stays on the bill.
            string summary = "366ec:";
            summary = ABillImportUtil.GetCommentStr(index);
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", erpOrderNo);
            db.AddInParam("VchType", VchType);
            db.AddInParam("VchtypeState", "2");
            db.AddInParam("Summary", summary);
            db.AddInParam("Comment", index.payNo);
            // btypeid and etypeid come from erpcfg after GetOrderErpCfg has processed it; inputno
            // reuses ETypeId.
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", "0");
            db.AddInParam("accounte", "");
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("draft", 1);
            db.AddInParam("DefDiscount", 0);
            db.AddInParam("redword", "F");
            db.AddInParam("szGatheringDate", "");
            // The header Total is the payment money converted with ToDecimalIfNull.
            decimal Total = index.money.ToDecimalIfNull();
            db.AddInParam("Total", Total);
            db.AddInParam("YearPeriod", 1);
            // The identity result is converted with ToInt32IfNull; addErpPay treats anything below
            // 1 as failure.
            return db.ExecSQLReturnObj(sql.ToString()).ToInt32IfNull();
        }

        /// <summary>
        /// 添加收款单明细明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="pay"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // Repeats addErpPay's account check, so a direct call with no receipt account returns
            // the message instead of inserting a row.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            // Writes one BakDly row with usedtype 1 and the configured receipt account. Total and
            // fctotal both take the payment money with unitRate 1; for example, money 150 gives
            // total 150 and fctotal 150.
            string BakdlySql = @"
                insert into BakDly 
                (vchCode,atypeid,btypeid,etypeId,ktypeid,total,usedtype,Vchtype,unitRate,[date],[comment],fctotal)
                values(@vchCode,@atypeid,@btypeid,@etypeId,@ktypeid,@total,@usedtype,@Vchtype,@unitRate,@date,@comment,@fctotal);";
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeId", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("total", details.money);
            db.AddInParam("usedtype", 1);
            db.AddInParam("Vchtype", VchType);
            db.AddInParam("unitRate", 1);
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("fctotal", details.money);
            db.AddInParam("comment", ABillImportUtil.GetDetailCommentStr(details));
            // Returns "" on success. A non-empty message is logged and rolled back by addErpPay.
            if (!db.ExecSQL(BakdlySql))
            {
                return "插入明细失败";
            }
            return "";
        }

        /// <summary>
        /// 收款单新增收款记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="payId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addSaleBillGathering(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // Links only when SettlementModes is 0. In any other mode the method returns ""
            // (success) without touching the database.
            if (erpcfg.SettlementModes != 0)
            {
                return "";
            }
            if (details.bizNo == null || details.bizNo.Count == 0)
            {
                return "";
            }
            // Rewrites details.bizNo in place with ERP numbers, so after the call the caller's
            // list holds ERP numbers instead of platform numbers.
            for (int i = 0, l = details.bizNo.Count; i < l; i++)
            {
                details.bizNo[i] = OrderImportUtil.getErpNumber(details.bizNo[i], cfg.shopID);
            }
            List<string> ids = this.getSaleBillIndexId(db, details.bizNo);
            // A link is made only when exactly one posted sale bill matches. Zero or several
            // matches skip the link and still return success.
            if (ids.Count != 1)
            {
                return "";
            }
            // The stored procedure gets the sale bill vchcode, the receipt vchcode and the amount
            // (local and foreign equal, rate 1). A return value of -100 is the only failure
            // signal; any other value counts as success.
            string nVchCode = ids[0];
            decimal dTotal = details.money.ToDecimalIfNull();
            db.AddInParam("szBTypeID", erpcfg.BTypeId);
            db.AddInParam("nVchCode", nVchCode);
            db.AddInParam("nGatheringVchCode", indexId);
            db.AddInParam("dTotal", dTotal);
            db.AddInParam("nType", 1);
            db.AddInParam("lsFee", 0);
            db.AddInParam("dfcTotal", dTotal);
            db.AddInParam("nFcRate", 1);
            db.AddInParam("szFctypeid", "");
            db.AddReturnParam();
            db.ExecProc("p_hh_SaveToBakGathering");
            if (db.GetReturnValue<int>() != -100)
            {
                return "";
            }
            return "按单收款失败";
        }
        public virtual List<string> getSaleBillIndexId(IDataBase db, List<string> number)
        {
            List<string> paramNames = new List<string>();
            for (int i = 0; number != null && i < number.Count; i++)
            {
                db.AddInParam("number" + i, number[i]);
                paramNames.Add("@number" + i);
            }
            var sql = "select Vchcode,Number,BtypeId from dlyndx where draft=2 and RedOld='F' and VchType=11 and Number in(" + string.Join(",", paramNames) + ")";
            return db.GetEntityList<HHBakGatheringInfo>(sql).Select(x => x.vchcode.ToString()).ToList();
        }
        /// <summary>
        /// The argument is inserted as-is into three IN lists, so it is expected to be one or more
        /// vchcodes separated by commas. Returns true if any of them has a BakGathering or
        /// GatheringDly row, or a usedtype 2 sale BakDly row whose atypeid is not one of the two
        /// listed.
        /// </summary>
        public virtual bool saleBillIsGathering(IDataBase db, string GatheringVchCode)
        {
            string sql = @"
                    select VchCode,GatheringVchCode from BakGathering where VchCode in(" + GatheringVchCode + @")
                    union all 
                    select VchCode,GatheringVchCode from GatheringDly where  VchCode in(" + GatheringVchCode + @")
                    union all 
                    /*销售单草稿单没过账*/
                    select VchCode,0 as  GatheringVchCode
                    from BakDly where  
                    usedtype=2 and Vchtype=11 and atypeid not in ('0000100001','000040000390000')
                    and VchCode in(" + GatheringVchCode + ")";
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 增加外币明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        /// <returns></returns>
        public virtual string addFcBakdly(IDataBase db, RaldalinConfig cfg, int indexId, string vchType)
        {
            // The foreign-currency copy happens only when syscon has a row named 启用外币核算 with stats
            // 1. Otherwise the method returns "" and FcBakdly is left untouched.
            string isfcSql = @"select* from syscon where NAME = '启用外币核算' and[stats] = 1";
            if (db.GetDataRow(isfcSql) == null)
            {
                return "";
            }
            // Copies only the usedtype 1 rows of this vchcode and type. The usedtype 2 prepaid row
            // from addYsPayDetail therefore gets no FcBakdly copy.
            string fcsql = @"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    )
                    select 
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    from BakDly  where Vchcode=@fcVchcode and Vchtype=@fcVchtype and usedtype=1 ";
            db.AddInParam("fcVchcode", indexId);
            db.AddInParam("fcVchtype", vchType);
            if (!db.ExecSQL(fcsql))
            {
                return "插入外币失败";
            }
            return "";
        }

        /// <summary>
        /// 收款单新增预收款明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addYsPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // Same account check as addPayDetail, though the row below does not use
            // erpcfg.AtypeId.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            string BakdlySql = @"
                insert into BakDly 
                (vchCode,atypeid,btypeid,etypeId,ktypeid,total,usedtype,Vchtype,unitRate,[date],[comment],fctotal)
                values(@vchCode,@atypeid,@btypeid,@etypeId,@ktypeid,@total,@usedtype,@Vchtype,@unitRate,@date,@comment,@fctotal);";
            db.AddInParam("vchcode", indexId);
            // This row uses the fixed atypeid instead of the configured receipt account. usedtype
            // 2 marks it apart from the usedtype 1 row, which also keeps it out of addFcBakdly's
            // copy.
            string atypeid = "0000200005";
            db.AddInParam("atypeid", atypeid);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeId", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("total", details.money);
            db.AddInParam("usedtype", 2);
            db.AddInParam("Vchtype", VchType);
            db.AddInParam("unitRate", 1);
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            db.AddInParam("fctotal", details.money);
            db.AddInParam("comment", ABillImportUtil.GetDetailCommentStr(details));
            if (!db.ExecSQL(BakdlySql))
            {
                return "插入明细失败";
            }
            return "";
        }


        /// <summary>
        /// The mode is read from the ExtInfo entry keyed ERPPayGatheringClear. With no entry the
        /// mode stays 订单模式, which no case handles, so Download is the original list and Exclude is
        /// empty. When the entry exists, its value is parsed with ToEnum, with 单据确认模式 as the
        /// fallback.
        /// </summary>
        public override ClearBizBillDownABillResult ClearBizBillDownABill(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            global::RALDALIN.Client.Business.Sync.ERP.Interface.ClearBizBillDownABillResult result = new global::RALDALIN.Client.Business.Sync.ERP.Interface.ClearBizBillDownABillResult();
            //排除集
            result.Exclude = new List<PayListItemResult>();
            //下载集
            result.Download = pays;

            RaldalinExtConfig cloneExt = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.ERPPayGatheringClear.ToString());
            EnumPayBillWayType clearType = EnumPayBillWayType.订单模式;
            if (cloneExt != null)
            {
                clearType = cloneExt.KeyValue.ToEnum(EnumPayBillWayType.单据确认模式);
            }
            // Any mode besides the two cases returns the default result, whose Download is the
            // same list object that was passed in.
            switch (clearType)
            {
                case EnumPayBillWayType.单据确认模式:
                    return ClearBizBillDownABillByBizBill(pays, cfg);
                case EnumPayBillWayType.手工确认模式:
                    return ClearBizBillDownABillByAllBill(pays, cfg);
            }
            return result;
        }
        /// <summary>
        /// 单据模式
        /// </summary>
        /// <param name="pays"></param>
        /// <param name="cfg"></param>
        /// <returns></returns>
        protected ClearBizBillDownABillResult ClearBizBillDownABillByBizBill(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            // bizType and payMent are compared as the strings "0" and "1". Every bizType other
            // than "0" is downloaded, and so is every bizType "0" payment whose payMent is not
            // "1". Only bizType "0" with payMent "1" goes through clearOrderExistPayInfo.
            ClearBizBillDownABillResult result = new ClearBizBillDownABillResult()
            {
                Exclude = new List<PayListItemResult>(),
                Download = new List<PayListItemResult>()
            };
            //售后需下载
            result.Download.AddRange(pays.FindAll(x => x.bizType != 0.ToString()));
            //判定非售后待下载
            result.Download.AddRange(pays.FindAll(x => x.bizType == 0.ToString() && x.payMent != 1.ToString()));

            //需清除移除
            List<PayListItemResult> exBizPays = pays.FindAll(x => x.bizType == 0.ToString() && x.payMent == 1.ToString());
            // clearOrderExistPayInfo removes the payments it returns from exBizPays. Afterwards
            // exBizPays holds only the payments that stay excluded: those with no matching ERP
            // sale bill, or with a gathering already recorded. Example: for A (bizType "1"), B
            // ("0", payMent "2") and C ("0", payMent "1") where C's bill exists with no gathering,
            // Download is A, B, C and Exclude is empty.
            List<PayListItemResult> cloneOrderPay = this.clearOrderExistPayInfo(exBizPays, cfg);

            result.Download.AddRange(cloneOrderPay);
            result.Exclude = exBizPays;
            return result;

        }
        protected ClearBizBillDownABillResult ClearBizBillDownABillByAllBill(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            // Manual mode excludes every bizType "0" payment whatever its payMent and downloads
            // the rest. The Download set in the initializer is replaced by the filtered list.
            ClearBizBillDownABillResult result = new ClearBizBillDownABillResult()
            {
                Exclude = new List<PayListItemResult>(),
                Download = pays
            };
            result.Download = pays.FindAll(x => x.bizType != 0.ToString());
            result.Exclude = pays.FindAll(x => x.bizType == 0.ToString());
            return result;
        }
        public virtual List<PayListItemResult> clearOrderExistPayInfo(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            // The pays list passed in is changed: payments whose ERP sale bill exists but has no
            // gathering are moved from it into the returned list.
            List<HHBakGatheringInfo> bizpaylogList = new List<HHBakGatheringInfo>();
            for (int i = 0, j = pays.Count; i < j; i++)
            {
                // Each order number is kept both as the platform value and as its ERP number. The
                // query joins on the ERP number and reports the platform value back so results can
                // be matched to bizNo.
                if (pays[i].bizNo == null)
                {
                    // A payment with null bizNo adds no rows and matches nothing, so it stays in
                    // pays.
                    continue;
                }
                bizpaylogList.AddRange(pays[i].bizNo.Select(x => new HHBakGatheringInfo()
                {
                    Number = OrderImportUtil.getErpNumber(x, cfg.shopID),
                    ECOrderNo = x
                }));
            }
            // The query has three branches. Draft sale bills (draft 1) with usedtype 2 BakDly rows
            // report their own vchcode as GatheringVchCode. Posted VchType 11 bills report the
            // BakGathering code, or 0 if none. Posted bills report the GatheringDly code or 0;
            // here vchtype 11 is a left-join condition, so other types give 0. distinct removes
            // rows repeated across branches.
            string sql = @" select distinct * from ( 
                    select c.ecVarchar1 as ECOrderNo,b.number,b.vchcode as GatheringVchCode 
                    from dlyndx b
                    inner join " + RaldalinTableParamHelper.defaultParamNamePrefix + @" c on b.Number=c.ecId and b.draft=1
                    inner join BakDly a on b.Vchcode=a.Vchcode and a.usedtype=2 and a.Vchtype=11 and a.atypeid not in ('0000100001','000040000390000')
                    union all 
                    select c.ecVarchar1 as ECOrderNo,b.number,isnull(a.GatheringVchCode,0)
                    from  dlyndx b
                    inner join " + RaldalinTableParamHelper.defaultParamNamePrefix + @" c on b.Number=c.ecId and b.vchtype=11 and b.draft=2
                    left join  BakGathering a on a.vchcode=b.Vchcode and b.vchtype=11
                    union all 
                    select c.ecVarchar1 as ECOrderNo,b.number,isnull(a.GatheringVchCode,0)
                    from  dlyndx b
                    inner join " + RaldalinTableParamHelper.defaultParamNamePrefix + @" c on b.Number=c.ecId  and b.draft=2
                    left join  GatheringDly a on a.vchcode=b.Vchcode and b.vchtype=11 ) as t";
            // Maps entity properties to parameter table columns: Number to ecId and ECOrderNo to
            // ecVarchar1. These must match the c.ecId join and the c.ecVarchar1 alias in the SQL.
            Dictionary<string, string> joinWhere = new Dictionary<string, string>();
            joinWhere["Number"] = "ecId";
            joinWhere["ECOrderNo"] = "ecVarchar1";
            // A separate database handle with no transaction. The parameter table is filled on
            // this same handle so the query can join it.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID + "");
            RaldalinTableParamHelper.addRaldalinParamTable(db, bizpaylogList, joinWhere);
            List<HHBakGatheringInfo> entity = db.GetEntityList<HHBakGatheringInfo>(sql);
            List<PayListItemResult> clearPay = new List<PayListItemResult>();
            // Iterates from the end, so RemoveAt does not shift entries that have not been visited
            // yet.
            for (int i = pays.Count - 1; i > -1; i--)
            {
                //该单据已下载
                var bakInfos = entity.Where(x => pays[i].bizNo != null && pays[i].bizNo.Contains(x.ECOrderNo)).ToList();
                if (bakInfos.Count == 0)
                {
                    continue;
                }
                //当前抵消金额是否已经添加
                if (!bakInfos.Any(g => g.GatheringVchCode > 0))
                {
                    clearPay.Add(pays[i]);
                    pays.RemoveAt(i);
                }
            }
            return clearPay;
        }
    }
}
