/*
 * Imports an online payment record into the ERP as a receipt bill for the V993 variant, and can
 * also link that receipt to one matching sale bill. addErpPay runs everything in one database
 * transaction. It validates the payment, resolves the ERP configuration and the customer, writes
 * the receipt header and its detail, then calls addSaleBillGathering and records the relation.
 * Every exit path logs a result and rolls back or commits. addSaleBillGathering uses
 * getSaleBillIndexId to find the sale bill and then writes draft settlement rows that tie the
 * receipt to it. saleBillIsGathering reports whether any of a comma-separated list of bill ids is
 * already in settlement state 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;

using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V992;
using RALDALIN.Client.Model.QueryParam;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class ABill : V992.ABill
    {
        /// <summary>
        /// Returns "1" on success, "0" after logging a failure, and "" on two quiet exits: a
        /// receipt with this number already exists while the configuration is missing, or
        /// addABillIndex returns -1. Both quiet exits roll back and write no failure log.
        /// </summary>
        public override string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            // Prepaid top-ups skip this transaction entirely and go through addErpPayYSBill.
            if (pay.bizTypeName == "预存款充值" || pay.payName == "预存款充值")
            {
                return addErpPayYSBill(cfg, JobbatchId, pay);
            }
            QCTABillLogDal _log = new QCTABillLogDal();
            IDataBase db;
            db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                db.BeginTransaction();
                // Stores the amount as its absolute value, with 0 as the fallback, so a
                // refund-style "-50" is imported as "50". Every later step that reads pay.money
                // sees the normalised string.
                pay.money = Math.Abs(pay.money.ToDecimalIfNull(0)).ToString();
                // A prepaid-balance payment with a card number is checked against the card first;
                // any message from checkVipCardMoney aborts the import before anything is written.
                if (pay.payName == "预存款支付" && !string.IsNullOrWhiteSpace(pay.cardNo))
                {
                    //校验
                    string message1 = checkVipCardMoney(db, pay);
                    if (!string.IsNullOrWhiteSpace(message1))
                    {
                        db.RollbackTransaction();
                        _log.addLog(cfg.shopID, JobbatchId, pay, message1, 2, "0");
                        return "0";
                    }
                }

                //默认收款科目来源于配置表
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // With no ERP configuration, the code looks for an existing bill of type "4" under
                // the derived receipt number. If one is found, the payment counts as already
                // imported and nothing is logged.
                if (erpcfg == null)
                {
                    string BillNumber = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    DataTable dt = ExistsBill(db, BillNumber, "4");
                    if(dt != null && dt.Rows.Count != 0){
                       db.RollbackTransaction();
                       return"";
                    }
                    db.RollbackTransaction();
                    _log.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    _log.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0");
                    return "0";
                }
                // Runs only after AtypeId is known to be set, so the account initialisation always
                // has a default receipt account to work from.
                A8ABillHelper.InitAtypeId(db, cfg, erpcfg, pay.payMannerID, pay.payName);

                //本单位 客户
                BtypeInfo btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                // The configuration is refined per customer before the null check on btype, so
                // GetOrderErpCfg must accept a null customer.
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, pay);

                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    db.RollbackTransaction();
                    _log.addLog(cfg.shopID, JobbatchId, pay, "客户" + "[" + pay.userName + "]" + "未设置客户对应关系", 2, "0");
                    return "0";
                }

                //插入收款单主表
                int indexId = addABillIndex(db, cfg, erpcfg, pay, "");
                // -1 from addABillIndex is handled apart from the other values below 1: it rolls
                // back and returns "" with no log entry.
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (indexId < 1)
                {
                    db.RollbackTransaction();
                    _log.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0");
                    return "0";
                }
                //添加收款单明细
                string message = addPayDetail(db, cfg, erpcfg, indexId, pay, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(message))
                {
                    db.RollbackTransaction();
                    _log.addLog(cfg.shopID, JobbatchId, pay, message, 2, "0");
                    return "0";
                }

                //按单收款--多次收款
                message = addSaleBillGathering(db, cfg, erpcfg, indexId, pay, pay.createTime.ToDateTimeIfNull());
                // Settlement against a sale bill runs after the detail rows exist and before the
                // relation is written. A non-empty message undoes the header and the detail.
                if (!string.IsNullOrEmpty(message))
                {
                    db.RollbackTransaction();
                    //判断销售单是否已经做了收款单 ，如果是对付款单做关联
                    var sign = message == "-9999";
                    // The message "-9999" counts as success. The log and addRelation run after the
                    // rollback, outside the transaction that was just undone, and the method
                    // returns "1".
                    if (sign)
                    {
                        _log.addLog(cfg.shopID, JobbatchId, pay, "此单据关联业务单已经做了收款无需再次收款", 1, "", db);
                        new RaldalinABillDal().addRelation(db, cfg.shopID, pay, "");
                    }
                    else
                    {
                        _log.addLog(cfg.shopID, JobbatchId, pay, message, 2, "0");
                    }

                    return sign ? "1" : "0";
                }

                //将导入后的收款单与服务单进行关联
                bool flag = new RaldalinABillDal().addRelation(db, cfg.shopID, pay, "");
                if (!flag)
                {
                    db.RollbackTransaction();
                    _log.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0");
                    return "0";
                }
                // The success log is written through db before the commit, so it commits together
                // with the bill.
                _log.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, "", db);
                db.CommitTransaction();

                // toPass runs only after the commit. Its outcome cannot undo the import, and the
                // method still returns "1".
                toPass(db, cfg, indexId, pay);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception in the steps above undoes all writes and is logged with level 3
                // rather than 2.
                db.RollbackTransaction();
                _log.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3, "0");
            }
            finally
            {
                // DestroyTransaction runs on every path, including the early returns inside try.
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// Returns "" both on success and when settlement is skipped; only a failed SQL batch
        /// yields a message. Settlement is skipped when SettlementModes is not 0, when bizNo is
        /// empty, or when the numbers match anything other than exactly one sale bill.
        /// </summary>
        public virtual string addSaleBillGathering(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            if (erpcfg.SettlementModes != 0) return "";
            if (details.bizNo == null || details.bizNo.Count == 0) return "";
            // Converts each business number in place, so the caller's pay.bizNo list is changed as
            // well.
            for (int index = 0, l = details.bizNo.Count; index < l; index++)
            {
                details.bizNo[index] = OrderImportUtil.getErpNumber(details.bizNo[index], cfg.shopID);
            }

            List<string> GatheringVchCode = getSaleBillIndexId(db, details.bizNo);
            // Zero matches or several matches (for example two order numbers that map to two sale
            // bills) both leave the receipt unsettled without raising an error.
            if (GatheringVchCode.Count != 1)
            {
                return "";
            }

            //不需要判断做过收款
            string saleBillIndexId = GatheringVchCode[0];
            // First clears this receipt's draft settlement rows, which makes a rerun for the same
            // MoneyBillID replace its row rather than duplicate it. It then inserts the new link
            // and deletes draft goods and brand rows whose GoodsBillID no longer appears in
            // CompleteTotal for this receipt.
            string MoneyBillText = @"
                delete from CompleteTotal Where MoneyBillID=@MoneyBillID And Draft=1;
                insert into CompleteTotal(
                    GoodsBillID,
                    MoneyBillID,
                    CompleteTotal,
                    Draft,
                    NCompleteTotal,
                    GoodsBillDetailID,
                    BillType,
                    IsSelect
                ) values (
                    @GoodsBillID,
                    @MoneyBillID,
                    @CompleteTotal,
                    @Draft,
                    @NCompleteTotal,
                    @GoodsBillDetailID,
                    @BillType,
                    @IsSelect
                );
                delete from CompleteGoodTotal WHERE Draft=1 AND MoneyBillID=@MoneyBillID AND GoodsBillID NOT IN (SELECT GoodsBillID FROM CompleteTotal WHERE MoneyBillID=@MoneyBillID);
                delete from CompleteBrandarTotal WHERE IsDraft=1 and MoneyBillID=@MoneyBillID AND GoodsBillID NOT IN (SELECT GoodsBillID FROM CompleteTotal WHERE MoneyBillID=@MoneyBillID);
            ";

            // The whole receipt amount is settled against the sale bill: CompleteTotal and
            // NCompleteTotal both take it, for example 120.00 for a 120.00 payment.
            decimal totalAmount = details.money.ToDecimalIfNull(0);
            db.AddInParam("GoodsBillID", saleBillIndexId);
            db.AddInParam("MoneyBillID", indexId);
            db.AddInParam("CompleteTotal", totalAmount);
            db.AddInParam("Draft", 1);
            db.AddInParam("NCompleteTotal", totalAmount);
            // GoodsBillDetailID 0 links the whole sale bill rather than a single line. BillType 11
            // matches the bill type that getSaleBillIndexId searches.
            db.AddInParam("GoodsBillDetailID", 0);
            db.AddInParam("BillType", 11);
            db.AddInParam("IsSelect", 1);
            bool mb = db.ExecSQL(MoneyBillText);
            return mb ? "" : "按单收款失败";
        }
        /// <summary>
        /// Expects a non-empty list; an empty one would produce "in()". addSaleBillGathering checks
        /// for that before calling.
        /// </summary>
        public virtual List<string> getSaleBillIndexId(IDataBase db, List<string> number)
        {
            List<string> paramNames = new List<string>();
            // Each number gets its own parameter, @bizNo0, @bizNo1 and so on, and the same list
            // feeds both IN clauses.
            for (int i = 0; i < number.Count; i++)
            {
                db.AddInParam("bizNo" + i, number[i]);
                paramNames.Add("@bizNo" + i);
            }
            string inList = string.Join(",", paramNames);
            // Matches a number against either billCode or UF5 on checked, non-red, non-draft bills
            // of type 11. UNION removes duplicates, so a bill that matches on both columns is
            // counted once.
            string sql = @"select BillNumberId from BillIndex where ifcheck='t' and BillType=11 and redword=0 and draft = 0 and billCode in(" + inList + @")
                            union
                            select BillNumberId from BillIndex where ifcheck='t' and BillType=11 and redword=0 and draft = 0 and UF5 in(" + inList + @")
                            ";
            return db.GetDataTable(sql).ToStringList("BillNumberId");
        }
        public virtual bool saleBillIsGathering(IDataBase db, string GatheringVchCode)
        {
            // A null or empty input produces no codes, and blank entries between commas are
            // dropped. Each remaining code is trimmed before it becomes a parameter.
            string[] codes = (GatheringVchCode ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<string> paramNames = new List<string>();
            for (int i = 0; i < codes.Length; i++)
            {
                db.AddInParam("vchCode" + i, codes[i].Trim());
                paramNames.Add("@vchCode" + i);
            }
            // With no codes, no query runs and the result is false.
            if (paramNames.Count == 0) return false;
            string sql = @"
                    select BillNumberId
                    from BillIndex  
                    where draft=0 and jsState=2
                    and BillNumberId in(" + string.Join(",", paramNames) + ")";
            DataTable dt = db.GetDataTable(sql);
            return dt != null && dt.Rows.Count > 0;
        }
    }

}
