/*
 * Imports utility (expense) bills and cash utility bills from the platform into the ERP database,
 * and sorts platform payment records into ones to download and ones to exclude. Each import first
 * checks BillIndex for a bill with the same computed code and bill type, then resolves the ERP
 * settings. Inside one transaction it writes the header through Gp_InsertBillIndex, then the cash
 * payment row for cash bills, then the detail lines through GP_InsertMoneyBillDT, and finally a
 * relation record. Any failure rolls back and records the relation with a failure status.
 * Stored-procedure parameters build up on the shared db object between AddInParam calls and the
 * ExecProc that consumes them.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.V993;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V994
{
    /// <summary>
    /// Derives from V993.ABill and overrides its pay-detail, utility-bill import and
    /// payment-filtering members. Members that are not overridden keep the base behaviour.
    /// </summary>
    public class ABill : V993.ABill
    {

        /// <summary>
        /// BillType written to BillIndex for utility bills. It is also used in the duplicate check
        /// and in the account lookup key, which becomes "36_client".
        /// </summary>
        public const int UtilityBillType = 36;

        /// <summary>
        /// BillType for cash utility bills. It is used in the header, in the duplicate check and as
        /// the billtype passed to Gp_InsertMultAtype.
        /// </summary>
        public const int CashUtilityBillType = 158;


        /// <summary>
        /// 插入付款信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        public override string addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // Returns an empty string on success and a message otherwise. The configured AtypeId
            // is required even when a card id is present, because this check runs before isVipCard
            // is computed.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            // A one-row table sent to Gp_InsertGatheringBillDT as a structured parameter of type
            // TBType_Gathering.
            DataTable GatheringBilldt = new DataTable();
            GatheringBilldt.Columns.Add("BillNumberId", typeof(string));
            GatheringBilldt.Columns.Add("AtypeId", typeof(string));
            GatheringBilldt.Columns.Add("Total", typeof(string));
            GatheringBilldt.Columns.Add("Comment", typeof(string));
            GatheringBilldt.Columns.Add("STypeID", typeof(string));
            GatheringBilldt.Columns.Add("vipcardid", typeof(string));
            GatheringBilldt.Columns.Add("ntotal", typeof(string));
            GatheringBilldt.Columns.Add("RelevanceBillId", typeof(string));
            GatheringBilldt.Columns.Add("ShowOrder", typeof(string));
            GatheringBilldt.Columns.Add("brandartypeid", typeof(string));
            GatheringBilldt.Columns.Add("preferencemoney", typeof(string));
            GatheringBilldt.Columns.Add("npreferencemoney", typeof(string));
            GatheringBilldt.Columns.Add("contractid", typeof(string));
            // A non-blank cardId switches the account to VipCardAType and stores the card id.
            // Otherwise the row uses the configured AtypeId and vipcardid "-1".
            bool isVipCard = !string.IsNullOrWhiteSpace(details.cardId) ? true : false;
            DataRow GatheringBilldtDr = GatheringBilldt.NewRow();
            GatheringBilldtDr["BillNumberId"] = indexId;
            GatheringBilldtDr["AtypeId"] = isVipCard ? VipCardAType : erpcfg.AtypeId;
            GatheringBilldtDr["Total"] = details.money;
            // Business numbers are joined with "、" after a prefix and cut to 100 by
            // SubOrderCommentLength. For example, bizNo ["A1","B2"] gives "业务单号：A1、B2".
            if (details.bizNo != null && details.bizNo.Count > 0)
            {
                GatheringBilldtDr["Comment"] = OrderImportUtil.SubOrderCommentLength("业务单号：" + details.bizNo.ToJoinString('、'), 100);
            }
            else
            {
                GatheringBilldtDr["Comment"] = "";
            }
            GatheringBilldtDr["STypeID"] = erpcfg.STypeId;
            GatheringBilldtDr["vipcardid"] = isVipCard ? details.cardId : "-1";
            GatheringBilldtDr["ntotal"] = details.money;
            GatheringBilldtDr["RelevanceBillId"] = 0;
            GatheringBilldtDr["ShowOrder"] = 1;
            GatheringBilldtDr["brandartypeid"] = "";
            GatheringBilldtDr["preferencemoney"] = 0;
            GatheringBilldtDr["npreferencemoney"] = 0;
            GatheringBilldtDr["contractid"] = "";
            GatheringBilldt.Rows.Add(GatheringBilldtDr);
            // Any return value other than 0 is reported as a detail failure; 0 gives the empty
            // success string.
            db.AddInParam("details", SqlDbType.Structured, "TBType_Gathering", GatheringBilldt);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertGatheringBillDT");
            int result = db.GetReturnValue<int>();
            if (result != 0)
            {
                return ("插入明细失败");
            }
            return "";
        }


        /// <summary>
        /// Writes the utility bill header. Returns the Gp_InsertBillIndex return value as Key,
        /// which is the new bill id when positive, together with a message. Callers treat any Key
        /// &lt;= 0 as failure and roll back.
        /// </summary>
        public virtual KeyValuePair<int, string> AddUtilityBillndex(IDataBase db, RaldalinConfig raldalinConfig, RaldalinConfigErp raldalinConfigErp, UtilityBillRequest param, string erpNumber)
        {
            string period = new A8.Base.Order().GetPeriod(db);
            // The header account comes from GetAtypeid, called on a new ABill with the
            // employee-info stype id and the key "36_client". It is sent as atypeid1, while
            // ATypeID is left empty.
            string GatheringBillATypeId = new ABill().GetAtypeid(db, raldalinConfigErp.EtypeInfo.StypeId, (UtilityBillType) + "_client");
            // A null or empty createTime falls back to now. Only the date part is sent as
            // BillDate.
            DateTime realCreateDate = param.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now);
            db.AddInParam("BillDate", "" + realCreateDate.ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", erpNumber);
            db.AddInParam("BillType", UtilityBillType);
            var payInfo = "单号:" + param.utilityNo + " ";
            // GetSummaryOrComment must return both the "Summary" and "Comment" keys, or the
            // indexers below throw KeyNotFoundException. Summary goes to the Comment parameter and
            // Comment goes to Explain.
            Dictionary<string, string> dic = GetSummaryOrComment(raldalinConfig.SummaryOrComment, payInfo, param.remark);
            db.AddInParam("Comment", dic["Summary"]);
            db.AddInParam("Explain", dic["Comment"]);


            db.AddInParam("ATypeID", "");
            db.AddInParam("PTypeID", "");
            db.AddInParam("BtypeId", raldalinConfigErp.BTypeId);
            db.AddInParam("DEALBTYPEID", raldalinConfigErp.BTypeId2);
            db.AddInParam("ETypeID", raldalinConfigErp.ETypeId);
            db.AddInParam("KTypeID", raldalinConfigErp.KTypeId);
            db.AddInParam("KTypeID2", "");
            db.AddInParam("IfCheck", "f");
            db.AddInParam("CheckE", raldalinConfigErp.ETypeId);

            // Null detail amounts count as zero. For example, amounts 100, null and 20.5 give
            // 120.5, which is sent as both TotalMoney and ntotalmoney while TotalQty stays 0.
            var cost = param.details.Sum(p => p.money.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("TotalMoney", cost);
            db.AddInParam("TotalQty", 0);
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("AlertDay", 9999);
            db.AddInParam("Tax", 0);
            db.AddInParam("szPeriod", period);

            db.AddInParam("Draft", 1);
            db.AddInParam("RedWord", 0);
            db.AddInParam("OrderID", -1);
            // This header takes DtypeID and StypeId from EtypeInfo. The cash header takes them
            // from the config's own DTypeId and STypeId.
            db.AddInParam("DtypeId", raldalinConfigErp.EtypeInfo.DtypeID);
            db.AddInParam("VipCardID", -1);
            db.AddInParam("JieJianBillNumberID", -1);
            db.AddInParam("JieJianID", -1);
            db.AddInParam("BaoXiuBillNumberID", -1);
            db.AddInParam("BaoXiuID", -1);

            db.AddInParam("STypeID", raldalinConfigErp.EtypeInfo.StypeId);
            db.AddInParam("completedate", "9999-12-31 23:59:59");
            db.AddInParam("billstate", 1);
            db.AddInParam("ifmulaccount", 0);
            db.AddInParam("vipczmoney", 0);
            db.AddInParam("otherinouttype", 0);
            db.AddInParam("czbeforetimes", 0);
            db.AddInParam("PosBillType", 0);
            db.AddInParam("sharemode", 0);
            db.AddInParam("TransportId", "");
            db.AddInParam("IsFreightMoney", 0);
            db.AddInParam("FreightAddr", null);
            db.AddInParam("freightperson", null);
            db.AddInParam("freighttel", null);
            db.AddInParam("cid", 1);
            db.AddInParam("rate", 1);
            db.AddInParam("ntotalmoney", cost);

            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("npreferencemoney", 0);
            db.AddInParam("nvipczmoney", 0);
            db.AddInParam("atypeid1", GatheringBillATypeId);
            db.AddInParam("billproperty", -1);
            db.AddInParam("ncompletetotal", 0);
            db.AddInParam("isini", 0);
            db.AddInParam("ATID", 0);
            db.AddInParam("completetotal", 0);
            db.AddInParam("IfCargo", 0);
            db.AddInParam("IfInvoice", 0);
            db.AddInParam("invoicemoney", 0);
            db.AddInParam("ninvoicemoney", 0);

            db.AddInParam("importtype", 0);
            db.AddInParam("AssetBusinessTypeId", 0);
            db.AddInParam("promoruleid", 0);
            db.AddInParam("beforepromobillnumberid", 0);
            db.AddInParam("WarehouseOutDay", 9999);
            db.AddInParam("StockInDeadline", 9999);
            db.AddInParam("FeeDeductType", 0);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            int Number = db.GetReturnValue<int>();
            var msg = "添加成功";
            // Known negative codes map to fixed messages, and any other negative code gets the
            // generic procedure error. Zero and positive values keep "添加成功".
            switch (Number)
            {
                case -1:
                    msg = "版本号为空或试用版已录入超过200条单据";
                    break;
                case -2:
                    msg = "录单日期小于本期开始日期";
                    break;
                case -3:
                    msg = "检查程序版本错误";
                    break;
                case -4:
                    msg = "录单日期必须与当前日期一致";
                    break;
                case -5:
                    msg = "更新单据发生错误";
                    break;
                case -8:
                    msg = "开单时间大于开账期初时间";
                    break;
                default:
                    if (Number < 0)
                    {
                        msg = "存储过程未知错误";
                    }
                    break;
            }
            return new KeyValuePair<int, string>(Number, msg);
        }

        /// <summary>
        /// Returns a result whose success is set only when header, details and relation are all
        /// saved and committed. Otherwise message holds the reason.
        /// </summary>
        public override ImportUtilityBillIResult ImportUtilityBill(RaldalinConfig cfg, UtilityBillRequest bill)
        {

            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            ImportUtilityBillIResult msg = new ImportUtilityBillIResult();
            RaldalinOtherBillDal otherBillDal = new RaldalinOtherBillDal();
            var billNumber = OrderImportUtil.getUtilityBillNumber(bill.utilityNo, cfg.shopID);
            // Single quotes in the bill code are doubled so that the code stays one SQL literal. A
            // matching row means the bill was already imported, and the method returns without
            // touching the database further.
            DataTable dt = db.GetDataTable(string.Format("select * from BillIndex where BillCode = '{0}' and BillType={1}", (billNumber ?? "").Replace("'", "''"), UtilityBillType));
            if (dt != null && dt.Rows.Count > 0)
            {
                msg.message = "费用单[" + bill.utilityNo + "]已生成相关单据";
                return msg;
            }

            // The ERP settings are built in three steps: the ERP type config, the business unit
            // found by the platform user id, and the merge in GetOrderErpCfg. These calls sit
            // before the try, so their exceptions reach the caller without a relation record.
            RaldalinConfigErp erpConfig = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
            BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, bill.userID);
            erpConfig = OrderImportUtil.GetOrderErpCfg(db, erpConfig, btypeInfo, cfg, "", "");
            try
            {
                db.BeginTransaction();
                // createTime is rewritten to its date at 00:00:00.000. The header date and the
                // detail date therefore both come from the same normalized value.
                bill.createTime = (bill.createTime.ToDateTimeIfNull()).ToString("yyyy-MM-dd 00:00:00.000");
                //添加单据
                var saveOrderResult = AddUtilityBillndex(db, cfg, erpConfig, bill, billNumber);
                if (saveOrderResult.Key <= 0)
                {
                    db.RollbackTransaction();
                    msg.message = saveOrderResult.Value;
                    // After a rollback the failure relation is written with status 2 and error
                    // "0". Unexpected exceptions use status 3.
                    otherBillDal.AddUtilityBillRelation(db, cfg.shopID, bill, 2, msg.message, "0");
                    return msg;
                }

                //添加明细
                var saveDetailResult = this.addUtilityBillDetail(db, cfg, erpConfig, saveOrderResult.Key, bill.details, bill.createTime.ToDateTimeIfNull());
                // A non-empty string from addUtilityBillDetail is a failure message, for example
                // an expense name that has no matching account.
                if (!string.IsNullOrEmpty(saveDetailResult))
                {
                    db.RollbackTransaction();
                    msg.message = saveDetailResult;
                    otherBillDal.AddUtilityBillRelation(db, cfg.shopID, bill, 2, msg.message, "0");
                    return msg;
                }
                //添加关联关系
                if (!otherBillDal.AddUtilityBillRelation(db, cfg.shopID, bill, 1, "", ""))
                {
                    db.RollbackTransaction();
                    msg.message = "添加关联关系失败";
                    return msg;
                }
                db.CommitTransaction();
                msg.success = true;
                msg.message = "导入订单成功";
                // erpBillId is the header id returned by Gp_InsertBillIndex, and erpBillNo is the
                // computed bill code.
                msg.erpBillId = saveOrderResult.Key.ToString();
                msg.erpBillNo = billNumber;
                return msg;
            }
            catch (BusinessException ex)
            {
                db.RollbackTransaction();
                msg.message = ex.Message;
                otherBillDal.AddUtilityBillRelation(db, cfg.shopID, bill, 2, ex.Message, "0");
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                msg.message = "导入订单引发异常:" + ex.Message;
                otherBillDal.AddUtilityBillRelation(db, cfg.shopID, bill, 3, msg.message, "0");
            }
            return msg;
        }

        /// <summary>
        /// Follows the same steps as ImportUtilityBill, but uses cash bill numbering and type 158,
        /// and records relations through AddCashUtilityBillRelation. A payment row is inserted
        /// between the header and the details.
        /// </summary>
        public override ImportUtilityBillIResult ImportCashUtilityBill(RaldalinConfig cfg, UtilityBillRequest bill)
        {
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            ImportUtilityBillIResult msg = new ImportUtilityBillIResult();
            RaldalinOtherBillDal otherBillDal = new RaldalinOtherBillDal();
            var billNumber = OrderImportUtil.getCashUtilityBillNumber(bill.utilityNo, cfg.shopID);
            DataTable dt = db.GetDataTable(string.Format("select * from BillIndex where BillCode = '{0}' and BillType={1}", (billNumber ?? "").Replace("'", "''"), CashUtilityBillType));
            if (dt != null && dt.Rows.Count > 0)
            {
                msg.message = "现金费用单[" + bill.utilityNo + "]已生成相关单据";
                return msg;
            }

            RaldalinConfigErp erpConfig = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
            BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, bill.userID);
            erpConfig = OrderImportUtil.GetOrderErpCfg(db, erpConfig, btypeInfo, cfg, "", "");
            // Runs before the transaction, given erpConfig and the platform pay name. Both
            // AddCashUtilityBillndex and addCashUtilityBillPayInfo later read erpConfig.AtypeId.
            A8ABillHelper.InitAtypeIdByEcName(db, cfg, erpConfig, bill.payName);
            try
            {
                db.BeginTransaction();
                bill.createTime = (bill.createTime.ToDateTimeIfNull()).ToString("yyyy-MM-dd 00:00:00.000");
                //添加单据
                var saveOrderResult = AddCashUtilityBillndex(db, cfg, erpConfig, bill, billNumber);
                if (saveOrderResult.Key <= 0)
                {
                    db.RollbackTransaction();
                    msg.message = saveOrderResult.Value;
                    otherBillDal.AddCashUtilityBillRelation(db, cfg.shopID, bill, 2, msg.message, "0");
                    return msg;
                }
                //添加收款单子表
                var savePayResult = this.addCashUtilityBillPayInfo(db, cfg, erpConfig, saveOrderResult.Key, bill);
                // addCashUtilityBillPayInfo returns null on success, which string.IsNullOrEmpty
                // treats the same as the empty success string of the detail step.
                if (!string.IsNullOrEmpty(savePayResult))
                {
                    db.RollbackTransaction();
                    msg.message = savePayResult;
                    otherBillDal.AddCashUtilityBillRelation(db, cfg.shopID, bill, 2, msg.message, "0");
                    return msg;
                }
                //添加明细
                var saveDetailResult = this.addUtilityBillDetail(db, cfg, erpConfig, saveOrderResult.Key, bill.details, bill.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(saveDetailResult))
                {
                    db.RollbackTransaction();
                    msg.message = saveDetailResult;
                    otherBillDal.AddCashUtilityBillRelation(db, cfg.shopID, bill, 2, msg.message, "0");
                    return msg;
                }
                //添加关联关系
                if (!otherBillDal.AddCashUtilityBillRelation(db, cfg.shopID, bill, 1, "", ""))
                {
                    db.RollbackTransaction();
                    msg.message = "添加关联关系失败";
                    return msg;
                }
                db.CommitTransaction();
                msg.success = true;
                msg.message = "导入订单成功";
                msg.erpBillId = saveOrderResult.Key.ToString();
                msg.erpBillNo = billNumber;
                return msg;
            }
            catch (BusinessException ex)
            {
                db.RollbackTransaction();
                msg.message = ex.Message;
                otherBillDal.AddCashUtilityBillRelation(db, cfg.shopID, bill, 2, ex.Message, "0");
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                msg.message = "导入订单引发异常:" + ex.Message;
                otherBillDal.AddCashUtilityBillRelation(db, cfg.shopID, bill, 3, msg.message, "0");
            }
            return msg;
        }

        /// <summary>
        /// 添加费用单交易支出信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        public virtual string addCashUtilityBillPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, UtilityBillRequest order)
        {
            var payAmountTotal = order.details.Sum(d => d.money);
            // Drops any parameters still held by db, such as those added for the header, so that
            // Gp_InsertMultAtype receives only the ones below.
            db.ClearParam();
            db.AddInParam("Total", payAmountTotal);
            db.AddInParam("NTotalMoney", payAmountTotal);
            db.AddInParam("BillNumberID", indexId);
            // The configured account id is converted to an int, and it falls back to 1 when null
            // or empty.
            db.AddInParam("atypeid", erpcfg.AtypeId.ToInt32IfNullOrEmpty(1));
            db.AddInParam("comment", "");
            db.AddInParam("vipcardid", null);
            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);
            db.AddInParam("billtype", CashUtilityBillType);
            db.AddInParam("yhtype", 0);
            db.AddInParam("couponcode", "");
            db.AddInParam("viptotal", 0);
            // A failure of the procedure, a negative return value, is reported to the caller.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertMultAtype");
            if (db.GetReturnValue<int>() < 0)
            {
                return "导入收款方式出错!";
            }
            return null;
        }

        /// <summary>
        /// Cash bill header. It differs from AddUtilityBillndex as follows: the account is sent as
        /// ATypeID and atypeid1 is empty, the business units are empty, TotalQty and ntotalinmoney
        /// equal the total amount, and TransferType is 1. Return codes map to messages in the same
        /// way.
        /// </summary>
        public virtual KeyValuePair<int, string> AddCashUtilityBillndex(IDataBase db, RaldalinConfig raldalinConfig, RaldalinConfigErp raldalinConfigErp, UtilityBillRequest param, string erpNumber)
        {
            string period = new A8.Base.Order().GetPeriod(db);
            // This header uses the config account directly, with no GetAtypeid lookup. It
            // therefore depends on whatever InitAtypeIdByEcName left in erpConfig.
            var GatheringBillATypeId = raldalinConfigErp.AtypeId;
            DateTime realCreateDate = param.createTime.ToDateTimeIfNullOrEmpty(DateTime.Now);
            db.AddInParam("BillDate", "" + realCreateDate.ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", erpNumber);
            db.AddInParam("BillType", CashUtilityBillType);
            var payInfo = "单号:" + param.utilityNo + " ";
            Dictionary<string, string> dic = GetSummaryOrComment(raldalinConfig.SummaryOrComment, payInfo, param.remark);
            db.AddInParam("Comment", dic["Summary"]);
            db.AddInParam("Explain", dic["Comment"]);


            db.AddInParam("ATypeID", GatheringBillATypeId);
            db.AddInParam("PTypeID", "");
            db.AddInParam("BtypeId", "");
            db.AddInParam("DEALBTYPEID", "");
            db.AddInParam("ETypeID", raldalinConfigErp.ETypeId);
            db.AddInParam("KTypeID", raldalinConfigErp.KTypeId);
            db.AddInParam("KTypeID2", "");
            db.AddInParam("IfCheck", "f");
            db.AddInParam("CheckE", raldalinConfigErp.ETypeId);

            // Null amounts count as zero. The same total is sent as TotalMoney, TotalQty,
            // ntotalmoney and ntotalinmoney.
            var cost = param.details.Sum(p => p.money.ToDecimalIfNull(decimal.Zero));
            db.AddInParam("TotalMoney", cost);
            db.AddInParam("TotalQty", cost);
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("AlertDay", 9999);
            db.AddInParam("Tax", 0);
            db.AddInParam("szPeriod", period);

            db.AddInParam("Draft", 1);
            db.AddInParam("RedWord", 0);
            db.AddInParam("OrderID", -1);
            db.AddInParam("DtypeId", raldalinConfigErp.DTypeId);
            db.AddInParam("VipCardID", -1);
            db.AddInParam("JieJianBillNumberID", -1);
            db.AddInParam("JieJianID", -1);
            db.AddInParam("BaoXiuBillNumberID", -1);
            db.AddInParam("BaoXiuID", -1);

            db.AddInParam("STypeID", raldalinConfigErp.STypeId);
            db.AddInParam("completedate", "9999-12-31 23:59:59");
            db.AddInParam("billstate", 1);
            db.AddInParam("ifmulaccount", 0);
            db.AddInParam("vipczmoney", 0);
            db.AddInParam("otherinouttype", 0);
            db.AddInParam("czbeforetimes", 0);
            db.AddInParam("PosBillType", 0);
            db.AddInParam("sharemode", 0);
            db.AddInParam("TransportId", "");
            db.AddInParam("IsFreightMoney", 0);
            db.AddInParam("FreightAddr", null);
            db.AddInParam("freightperson", null);
            db.AddInParam("freighttel", null);
            db.AddInParam("cid", 1);
            db.AddInParam("rate", 1);
            db.AddInParam("ntotalmoney", cost);

            db.AddInParam("ntotalinmoney", cost);
            db.AddInParam("npreferencemoney", 0);
            db.AddInParam("nvipczmoney", 0);
            db.AddInParam("atypeid1", "");
            db.AddInParam("billproperty", -1);
            db.AddInParam("ncompletetotal", 0);
            db.AddInParam("isini", 0);
            db.AddInParam("ATID", 0);
            db.AddInParam("completetotal", 0);
            db.AddInParam("IfCargo", 0);
            db.AddInParam("IfInvoice", 0);
            db.AddInParam("invoicemoney", 0);
            db.AddInParam("ninvoicemoney", 0);

            db.AddInParam("importtype", 0);
            db.AddInParam("AssetBusinessTypeId", 0);
            db.AddInParam("promoruleid", 0);
            db.AddInParam("beforepromobillnumberid", 0);
            db.AddInParam("WarehouseOutDay", 9999);
            db.AddInParam("StockInDeadline", 9999);
            db.AddInParam("TransferType", 1);
            db.AddInParam("FeeDeductType", 0);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            int Number = db.GetReturnValue<int>();
            var msg = "添加成功";
            switch (Number)
            {
                case -1:
                    msg = "版本号为空或试用版已录入超过200条单据";
                    break;
                case -2:
                    msg = "录单日期小于本期开始日期";
                    break;
                case -3:
                    msg = "检查程序版本错误";
                    break;
                case -4:
                    msg = "录单日期必须与当前日期一致";
                    break;
                case -5:
                    msg = "更新单据发生错误";
                    break;
                case -8:
                    msg = "开单时间大于开账期初时间";
                    break;
                default:
                    if (Number < 0)
                    {
                        msg = "存储过程未知错误";
                    }
                    break;
            }
            return new KeyValuePair<int, string>(Number, msg);
        }




        /// <summary>
        /// Turns each expense line into a money-detail row whose account is found by the line's
        /// expense type name. It returns a message when no names match, or when a single name is
        /// missing. The rows go to GP_InsertMoneyBillDT and an empty string is returned; the
        /// procedure's result is not checked.
        /// </summary>
        private string addUtilityBillDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int orderIndexId, List<UtilityBillItem> details, DateTime dateTime)
        {
            // Duplicate type names are removed before ToJoinSqlString builds the list for the IN
            // clause, so each name is queried once.
            var FullNames = string.Join(",", details.Select(d => d.utilityTyepeName).Distinct().ToJoinSqlString());
            // Only account items whose nTypeId starts with '0000400003' can match, and a match
            // needs the FullName to be exactly equal.
            DataTable ATypes = db.GetDataTable("select nId,UserCode,FullName from  Ac_Items where nTypeId like '0000400003%' and FullName in (" + FullNames + ")");
            if (ATypes == null || ATypes.Rows.Count == 0)
            {
                return "费用类型匹配失败";
            }
            DataTable Mdetails = new DataTable();
            Mdetails.Columns.Add(new DataColumn("ATypeId"));
            Mdetails.Columns.Add(new DataColumn("Total"));
            Mdetails.Columns.Add(new DataColumn("Comment"));
            Mdetails.Columns.Add(new DataColumn("NTotal"));
            Mdetails.Columns.Add(new DataColumn("DTypeId"));
            Mdetails.Columns.Add(new DataColumn("ETypeId"));
            Mdetails.Columns.Add(new DataColumn("ShowOrder"));
            Mdetails.Columns.Add(new DataColumn("BrandarTypeId"));
            Mdetails.Columns.Add(new DataColumn("ContractId"));
            Mdetails.Columns.Add(new DataColumn("NCompleteTotal"));
            int ShowOrder = 1;
            foreach (var d in details)
            {
                // Each line picks the first queried account with the same full name. When the
                // filter gives no table, the row is null and the method stops at that line with
                // its name.
                var atype = ATypes.FilterDataTable(" Fullname='" + d.utilityTyepeName + "'")?.Rows?[0];
                if (atype == null)
                {
                    return "费用项目不可用" + d.utilityTyepeName;
                }
                var dr = Mdetails.NewRow();
                dr["ATypeId"] = atype["nId"];
                dr["Total"] = d.money;
                dr["Comment"] = d.remark ?? "";
                dr["NTotal"] = d.money;
                dr["DTypeId"] = erpcfg.DTypeId;
                dr["ETypeId"] = erpcfg.ETypeId;
                // ShowOrder numbers the rows 1, 2, 3 in the order of the details list. Every row
                // shares the config's DTypeId and ETypeId.
                dr["ShowOrder"] = ShowOrder;
                dr["BrandarTypeId"] = "";
                dr["ContractId"] = "";
                dr["NCompleteTotal"] = 0;
                ShowOrder++;
                Mdetails.Rows.Add(dr);
            }
            // The rows go as a structured parameter of type TbType_Money, keyed to the header by
            // BillNumberId.
            db.AddInParam("tb", SqlDbType.Structured, "TbType_Money", Mdetails);
            db.AddInParam("BillNumberId", orderIndexId);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.ExecProc("GP_InsertMoneyBillDT");
            return "";
        }

        /// <summary>
        /// Derives the ERP number from utilityNo and shopID through getErpNumber with "_" as
        /// separator.
        /// </summary>
        private string GetUtilityBillNumber(IDataBase db, int shopID, string utilityNo)
        {
            return OrderImportUtil.getErpNumber(utilityNo, shopID, "_");
        }




        /// <summary>
        /// Reads the DownABillType entry from ExtInfo. A missing entry gives
        /// default(EnumPayBillWayType), and an unparsable value falls back to Order. Order and All
        /// each go to their splitter; any other mode downloads every pay and excludes none.
        /// </summary>
        public override ClearBizBillDownABillResult ClearBizBillDownABill(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            ClearBizBillDownABillResult result = new ClearBizBillDownABillResult();
            result.Exclude = new List<PayListItemResult>();
            result.Download = pays;
            var downABillType = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.DownABillType.ToString());
            var type = downABillType == null ? default(EnumPayBillWayType) : downABillType.KeyValue.ToEnum(EnumPayBillWayType.Order);
            switch (type)
            {
                case EnumPayBillWayType.Order:
                    return ClearBizBillDownABillByBizBill(pays, cfg);
                case EnumPayBillWayType.All:
                    return ClearBizBillDownABillByAllBill(pays, cfg);
                default:
                    return result;
            }
        }

        /// <summary>
        /// Non-order pays, and order pays whose payMent is not avdance, are always downloaded.
        /// Online order pays go to clearOrderExistPayInfo. The pays it returns, those whose ERP
        /// bill has totalinmoney &lt;= 0, are downloaded, and the rest stay in onlinePay, which
        /// becomes Exclude. For example, with one fee pay, one offline order pay, and two online
        /// pays whose bills hold 0 and 50, Download has 3 and Exclude holds the 50 one.
        /// </summary>
        protected ClearBizBillDownABillResult ClearBizBillDownABillByBizBill(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            ClearBizBillDownABillResult result = new ClearBizBillDownABillResult() { Exclude = new List<PayListItemResult>(), Download = new List<PayListItemResult>() };
            //附加类型 全部下载
            result.Download.AddRange(pays.FindAll(x => x.bizType != ((int)PaybizType.Order).ToString()));
            //订单支付类型 非线上的 全部下载
            result.Download.AddRange(pays.FindAll(x => x.bizType == ((int)PaybizType.Order).ToString() && x.payMent != ((int)EnumEcPayMent.avdance).ToString()));
            //订单支付类型 线上的 加入待处理列表
            var onlinePay = pays.FindAll(x => x.bizType == ((int)PaybizType.Order).ToString() && x.payMent == ((int)EnumEcPayMent.avdance).ToString());
            // clearOrderExistPayInfo removes the returned pays from onlinePay. This is why
            // Exclude, set below, no longer holds them.
            var notDownPayInfo = this.clearOrderExistPayInfo(onlinePay, cfg);
            result.Download.AddRange(notDownPayInfo);
            result.Exclude = onlinePay;
            return result;
        }

        /// <summary>
        /// Every order-type pay is excluded whatever its payMent, and all other pays are
        /// downloaded. The Download set in the initializer is replaced straight away.
        /// </summary>
        protected ClearBizBillDownABillResult ClearBizBillDownABillByAllBill(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            ClearBizBillDownABillResult result = new ClearBizBillDownABillResult()
            {
                Exclude = new List<PayListItemResult>(),
                Download = pays
            };
            result.Download = pays.FindAll(x => x.bizType != ((int)PaybizType.Order).ToString());
            result.Exclude = pays.FindAll(x => x.bizType == ((int)PaybizType.Order).ToString());
            return result;
        }

        /// <summary>
        /// Returns the pays whose ERP bill has totalinmoney &lt;= 0, and removes them from the list
        /// it was given. Pays with no matching bill, or with a positive totalinmoney, stay in the
        /// list.
        /// </summary>
        public virtual List<PayListItemResult> clearOrderExistPayInfo(List<PayListItemResult> pays, RaldalinConfig cfg)
        {
            // Each business number becomes one item: its ERP number as Number, and the platform
            // number as ECOrderNo. fieldMapping below maps these to the ecId and ecVarchar1
            // columns. Pays without bizNo add nothing.
            List<object> orders = new List<object>();
            for (int i = 0, len = pays.Count; i < len; i++)
            {
                if (pays[i].bizNo == null)
                {
                    continue;
                }
                orders.AddRange(pays[i].bizNo.Select(x => new { Number = OrderImportUtil.getErpNumber(x, cfg.shopID), ECOrderNo = x }));
            }
            // The table named by defaultParamNamePrefix only exists after addRaldalinParamTable has
            // run on this same db. The query must stay after that call. The distinct removes
            // duplicate rows when the same order number appears in more than one pay.
            var sql = @" select distinct * from ( 
                        select c.ecVarchar1 as ECOrderNo,b.billcode,b.totalinmoney 
                        from billindex b
                        inner join " + RaldalinTableParamHelper.defaultParamNamePrefix + @" c on b.billcode=c.ecId 
                    ) as t";
            var fieldMapping = new Dictionary<string, string>();
            fieldMapping["Number"] = "ecId";
            fieldMapping["ECOrderNo"] = "ecVarchar1";
            var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            RaldalinTableParamHelper.addRaldalinParamTable(db, orders, fieldMapping);
            var dt = db.GetDataTable(sql);

            List<PayListItemResult> noRaldalinOrderPay = new List<PayListItemResult>();
            // The loop runs backwards so that RemoveAt(i) shifts only indexes that have already
            // been visited.
            for (int i = pays.Count - 1; i > -1; i--)
            {
                // A pay matches the first result row whose ECOrderNo is one of its business
                // numbers. Only that row's totalinmoney is checked, even if other numbers of the
                // same pay also have bills.
                var payed = dt.AsEnumerable().FirstOrDefault(x => pays[i].bizNo != null && pays[i].bizNo.Contains(x["ECOrderNo"].ToStringIfNull()));
                if (payed != null)
                {
                    if (payed["totalinmoney"].ToDecimalIfNull() <= decimal.Zero)
                    {
                        noRaldalinOrderPay.Add(pays[i]);
                        pays.RemoveAt(i);
                    }
                }
            }

            return noRaldalinOrderPay;
        }

    }

}
