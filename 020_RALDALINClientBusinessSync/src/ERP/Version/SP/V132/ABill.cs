/*
 * Imports payment records as receipt bills into an ERP database, one transaction per payment.
 * ImportPay walks the list and tallies the code that each addErpPay call returns: "1" for
 * imported, "" for already present, and anything else for failed. addErpPay resolves the shop's
 * ERP settings and customer mapping. It then calls addABillIndex to write the Dlyndx header, which
 * first checks for a duplicate number through ExistsBill, then addPayDetail to write the BakDly
 * line, and finally records a payment relation. Header and detail share the id returned by the
 * header insert, so they must run in that order inside one transaction, and a failed step rolls
 * back and logs.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using System;
using System.Collections.Generic;
using System.Data;


namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    public class ABill : Interface.IABill //收款单
    {
        /// <summary>
        /// Voucher type written to both Dlyndx and BakDly and used in every duplicate lookup, so
        /// all bills from this class are matched under this one value.
        /// </summary>
        public const string VchType = "4";
        public override ImportOrderResult ImportPay(RaldalinConfig cfg,int JobbatchId,  List<PayListItemResult> pays)
        {
            ImportOrderResult Result = new ImportOrderResult();
            Result.successCount = 0;
            Result.failCount = 0;
            // Null or empty input returns the new result with success and fail counts of zero and
            // does no database work.
            if (pays == null || pays.Count == 0)
            {
                return Result;
            }
            var length = pays.Count;

            for (int i = 0; i < length; i++)
            {
                var resultType = addErpPay(cfg, JobbatchId, pays[i]);
                // For example, results "1", "", "0" and "1" give successCount 2, existCount 1 and
                // failCount 1.
                switch (resultType)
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

                // The optional callback is told about each payment, and a bill that already
                // existed counts as success here; any exception from the callback is swallowed so
                // the remaining payments still import.
                if (importABillDG != null)
                {
                    try
                    {
                        bool success = resultType == "1" || resultType == "";
                        importABillDG(cfg, pays[i], success);
                    }
                    catch
                    {
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Returns "1" after a commit, "" when the bill number is already in Dlyndx, and "0" on any
        /// other failure or exception. Every path that does not succeed rolls back before
        /// returning, and DestroyTransaction runs in all cases.
        /// </summary>
        public virtual String addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            QCTABillLogDal raldalinABillLogDal = new QCTABillLogDal();

            // The connection is chosen by shop id, so each payment is written to its own shop's
            // database.
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // Without ERP settings, the payment still counts as done when its computed bill
                // number already exists; only a missing bill is logged as a failure with status 2.
                if (erpcfg == null)
                {
                    String ErpBillNumber = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    DataTable dt = ExistsBill(db, ErpBillNumber, VchType);
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        db.RollbackTransaction();
                        raldalinABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                        return "0";
                    }
                    db.RollbackTransaction();//捞取无异常返回空(已存在则无需重复抛异常)
                    return "";
                }

                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    raldalinABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0", null);
                    return "0";
                }

                BtypeInfo btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                // The settings are refined with the customer before the customer is checked, so
                // GetOrderErpCfg receives btype even when it is null or has no id.
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, pay);
                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    db.RollbackTransaction();
                    raldalinABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0", null);
                    return "0";
                }

                int iDlyndxId = addABillIndex(db, cfg, erpcfg, pay);
                // -1 comes from addABillIndex finding the number already present, which is
                // reported as existing rather than failed.
                if (iDlyndxId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                
                // 0 means the insert gave back no identity value.
                if (iDlyndxId < 1)
                {
                    db.RollbackTransaction();
                    raldalinABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0", null);
                    return "0";
                }
                // ToDateTimeIfNull supplies the detail date when createTime is missing; a
                // non-empty string from addPayDetail is the error text that gets logged.
                string strError = addPayDetail(db, cfg, erpcfg, iDlyndxId, pay, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(strError))
                {
                    db.RollbackTransaction();
                    raldalinABillLogDal.addLog(cfg.shopID, JobbatchId, pay, strError, 2, "0", null);
                    return "0";
                }

                if (!new RaldalinABillDal().addRelation(db, cfg.shopID, pay, ""))
                {
                    db.RollbackTransaction();
                    raldalinABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0", null);
                    return "0";
                }
                // Only the success log receives db and is written before CommitTransaction;
                // failure logs pass null and are written after the rollback.
                raldalinABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, "", db);
                db.CommitTransaction();

                return "1";
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                // Exceptions are logged with status 3 instead of 2, and control then falls through
                // to the final return of "0".
                raldalinABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3,"0", null);
            }
            finally
            {
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// Parameterized lookup of a bill by number and voucher type; callers treat a null or empty
        /// table as meaning no such bill exists.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, String billCode, String billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);
            string sqlComm = "select number from Dlyndx where number=@billcode and VchType=@BillType";
            return db.GetDataTable(sqlComm);
        }

        /// <summary>
        /// Inserts the bill header and returns its new identity, -1 if the number is already used,
        /// or 0 if no id came back. When ErpOrderNo is given, it replaces the number derived from
        /// payNo and shop id.
        /// </summary>
        public virtual int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index,string ErpOrderNo="")
        {

            var number = ErpOrderNo;
            if (String.IsNullOrEmpty(ErpOrderNo))
            {
                number = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
          
            var data = ExistsBill(db, number, VchType);
            if (data != null && data.Rows.Count > 0)
            {

                return -1;
            }

            var sqlComm = @"INSERT INTO [Dlyndx] 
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
                                                    );";
            // Appending the identity select to the same batch returns the id of the row just
            // inserted, which ExecSQLReturnObj hands back as a single value.
            sqlComm += "select @@IDENTITY;";

            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", number);
            db.AddInParam("VchType", VchType);
            // GetCommentStr receives 255 as its length limit for the summary.
            String summary = ABillImportUtil.GetCommentStr(index, 255);
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", number);
            db.AddInParam("VchType", VchType);
            db.AddInParam("VchtypeState", "2");
            db.AddInParam("Summary", summary);
            db.AddInParam("Comment", index.payNo);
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
            // A missing money value is stored as a total of 0.
            decimal mMoney = index.money.ToDecimalIfNull(0m);
            db.AddInParam("Total", mMoney);
            db.AddInParam("YearPeriod", 1);

            Object o = db.ExecSQLReturnObj(sqlComm);
            return o.ToInt32IfNull(0);
        }

        /// <summary>
        /// Writes the single BakDly line for a header id and returns an empty string on success or
        /// a message on failure; addErpPay rolls back on any non-empty result.
        /// </summary>
        public virtual String addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // Repeats the account check so that the method returns an error message instead of
            // inserting a row with an empty account id.
            if (String.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }

            String sqlDetails = @"
                insert into BakDly 
                (vchCode,atypeid,btypeid,etypeId,ktypeid,total,usedtype,Vchtype,unitRate,[date],[comment])
                values(@vchCode,@atypeid,@btypeid,@etypeId,@ktypeid,@total,@usedtype,@Vchtype,@unitRate,@date,@comment);";
            // vchCode ties the line to the Dlyndx row created by addABillIndex.
            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeId", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            // Unlike the header Total, money is passed as it stands, without the default of 0.
            db.AddInParam("total", details.money);
            db.AddInParam("usedtype", 1);
            db.AddInParam("Vchtype", VchType);
            db.AddInParam("unitRate", 1);
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));

            db.AddInParam("comment", ABillImportUtil.GetDetailCommentStr(details, 255));

            if (!db.ExecSQL(sqlDetails))
            {
                return "插入明细失败";
            }

            return "";
        }
    }
}
