/*
 * Imports refund orders into the ERP database as refund bills of voucher type VchType. ImportPay
 * runs AddErpRefund once per refund through MutexHelper.GetMutexExec, keyed on the refund order
 * id. It counts the string each run returns: "1" is a success, "" means the bill already exists,
 * and anything else is a failure. AddErpRefund first checks the ERP settings and the customer
 * mapping. It then writes, inside one transaction, the bill header (addRefundIndex), its BakDly
 * detail row (addRefundDetail), an optional foreign-currency copy (addFcBakdly) and a relation
 * record, and rolls all of them back if any step fails. PassDly runs the ERP audit procedures on a
 * given bill and reports whether the bill left draft state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Base
{
    /// <summary>
    /// 退款单
    /// </summary>
    public class RefundBill : IRefundBill
    {

        /// <summary>
        /// Voucher type written into Dlyndx and BakDly for every refund bill. ExistsBill also
        /// filters on it, so a bill number only counts as a duplicate within this type.
        /// </summary>
        public const string VchType = "66";

        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<RefundOrderIndex> pays)
        {
            ImportOrderResult ret = new ImportOrderResult();
            ret.successCount = 0;
            ret.failCount = 0;
            // A null or empty list returns all counts at zero without touching the database.
            if (pays == null || pays.Count == 0)
            {
                return ret;
            }
            for (int i = 0, j = pays.Count; i < j; i++)
            {
                MutexHelperAction<RefundOrderIndex> mt = AddErpRefund;
                // The mutex is keyed on refundOrderID, so two jobs cannot import the same refund
                // at once. The string returned is whatever AddErpRefund returned for this refund.
                string mutexReturn = MutexHelper.GetMutexExec(pays[i].refundOrderID, mt, cfg, JobbatchId, pays[i]);
                switch (mutexReturn)
                {
                    case "1":
                        ret.successCount++;
                        break;
                    // An empty string means the ERP bill was already there. It is counted in
                    // existCount, not as a success or a failure.
                    case "":
                        ret.existCount++;
                        break;
                    default:
                        ret.failCount++;
                        break;
                }
                // The importRefundBillDG callback, when set, is told per refund whether it counts
                // as handled (imported or already existing) or failed.
                if (importRefundBillDG != null)
                {
                    try
                    {
                        if (mutexReturn == "1" || mutexReturn == "")
                            importRefundBillDG(cfg, pays[i], true);
                        else
                            importRefundBillDG(cfg, pays[i], false);
                    }
                    catch { }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns "1" when imported, "" when the bill number already exists, and "0" on every
        /// failure, with a log entry written for each failure. ImportPay depends on these exact
        /// strings.
        /// </summary>
        public virtual string AddErpRefund(RaldalinConfig cfg, int JobbatchId, RefundOrderIndex pay)
        {
            RaldalinRefundBillLogDal Log = new RaldalinRefundBillLogDal();
            IDataBase DB;
            // The database is chosen per shop, using the shop id as its key.
            DB = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                //取客户端的关联信息
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(DB, cfg);
                // Even with no ERP settings, a bill that was already imported is reported as
                // existing ("") rather than failed. A re-run after the settings were removed
                // therefore does not log errors for old refunds.
                if (erpcfg == null)
                {
                    //已导入退款单跳过
                    string billno = OrderImportUtil.getErpRefundBillNumber(pay.refundOrderID, cfg.shopID);
                    DataTable dt = ExistsBill(DB, billno, VchType);
                    if (dt != null && dt.Rows.Count > 0)
                        return "";
                    Log.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }

                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    Log.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0", null);
                    return "0";
                }

                BtypeInfo btypeInfo = CustomerMemberRouter.GetErpBtypeByEcShopUserId(DB, cfg, pay.userID);
                // GetOrderErpCfg may return settings adjusted for this customer and refund. The
                // BTypeId, ETypeId, AtypeId and VipCardID used below come from this result.
                erpcfg = ABillImportUtil.GetOrderErpCfg(DB, erpcfg, btypeInfo, cfg, pay);

                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    Log.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0", null);
                    return "0";
                }

                // Everything from here to the commit is one transaction. An early return rolls
                // back first, and the finally block always calls DestroyTransaction.
                DB.BeginTransaction();

                int indexId = addRefundIndex(DB, cfg, erpcfg, pay);
                // -1 comes from the duplicate check inside addRefundIndex. It repeats the check
                // under the transaction, so a bill created since the mutex was taken is still
                // treated as existing.
                if (indexId == -1)
                {
                    DB.RollbackTransaction();
                    return "";
                }

                // Any other value below 1, such as 0 when the procedure returned null or a
                // non-numeric value, is a failure.
                if (indexId < 1)
                {
                    DB.RollbackTransaction();
                    Log.addLog(cfg.shopID, JobbatchId, pay, "退款单导入失败", 2, "0", null);
                    return "0";
                }

                // The refund's createTime becomes the detail date, and new DateTime() is given as
                // the fallback when it is missing.
                string Mes = addRefundDetail(DB, cfg, erpcfg, indexId, pay, pay.createTime.ToDateTimeIfNull(new DateTime()));
                if (!string.IsNullOrEmpty(Mes))
                {
                    DB.RollbackTransaction();
                    Log.addLog(cfg.shopID, JobbatchId, pay, Mes, 2, "0", null);
                    return "0";
                }

                Mes = addFcBakdly(DB, cfg, indexId, VchType);
                if (!string.IsNullOrEmpty(Mes))
                {
                    DB.RollbackTransaction();
                    Log.addLog(cfg.shopID, JobbatchId, pay, Mes, 2, "0", null);
                    return "0";
                }


                if (!new RaldalinRefundBillDal().addRelation(DB, cfg.shopID, pay, ""))
                {
                    DB.RollbackTransaction();
                    Log.addLog(cfg.shopID, JobbatchId, pay, "退款单导入失败", 2, "0", null);
                    return "0";
                }


                // The success log is given DB while the failure logs pass null. The success entry
                // is written before CommitTransaction.
                Log.addLog(cfg.shopID, JobbatchId, pay, "导入退款单成功", 1, "", DB);
                DB.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back, logs at level 3 with the exception message, and falls
                // through to return "0".
                DB.RollbackTransaction();
                Log.addLog(cfg.shopID, JobbatchId, pay, "导入退款单引发异常:" + ex.Message, 3, "0", null);
            }
            finally
            {
                DB.DestroyTransaction();
            }

            return "0";
        }


        /// <summary>
        /// Looks up a bill by number and voucher type with bound parameters. The caller treats a
        /// non-empty table as "already exists".
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode);
            db.AddInParam("BillType", billType);

            return db.GetDataTable("select number from Dlyndx where number=@billcode and VchType=@BillType");
        }


        /// <summary>
        /// When ErpOrderNo is supplied it is used as the bill number instead of the one generated
        /// from the refund id and shop. Returns -1 on a duplicate, otherwise the voucher code
        /// returned by Z_Insertdlyndx.
        /// </summary>
        public virtual int addRefundIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, RefundOrderIndex index, string ErpOrderNo = "")
        {

            string ErpRefundBillNO = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ErpRefundBillNO = OrderImportUtil.getErpRefundBillNumber(index.refundOrderID, cfg.shopID);
            }
            DataTable dt = ExistsBill(db, ErpRefundBillNO, VchType);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }


            // Only the date part of createTime is sent, formatted as yyyy-MM-dd.
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", ErpRefundBillNO);
            db.AddInParam("VchType", VchType);
            // The summary is truncated to 255 characters. The comment field stores the refund
            // order id, which links the ERP bill back to the refund.
            db.AddInParam("Summary", OrderImportUtil.SubOrderCommentLength(index.description, 255));
            db.AddInParam("Comment", index.refundOrderID);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("gatherbtypeid", erpcfg.BTypeId);
            db.AddInParam("zctypeid", "");
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Atypeid", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", "0");
            db.AddInParam("accounte", "");
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("inputno1", "");
            db.AddInParam("szPostNo", "00000");
            // The bill is inserted with draft = 1. PassDly treats draft = 2 as the mark of a
            // completed audit.
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            db.AddInParam("szGatheringDate", "");
            db.AddInParam("szProjectid", "");
            db.AddInParam("PRTypeid", "");
            db.AddInParam("VchtypeState", 2);
            db.AddInParam("VIPCardID", erpcfg.VipCardID);       //VIP卡ID
            db.AddInParam("VIPDisCount", 0);
            db.AddInParam("DefDiscount", 0);

            // A null refundFee becomes 0, so the header total is 0 rather than failing.
            decimal NTotal = index.refundFee.ToDecimalIfNull(0);
            db.AddInParam("nTotal", NTotal);                     //合计
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);                      //含税价格  
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", -1);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", 0);
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            // A fixed currency type id with rate 1, matching the fcrate of 1 written to the BakDly
            // detail row.
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            // The procedure's return value is read as a string and converted, with 0 as the
            // fallback. For example, a null return gives 0, which AddErpRefund treats as a
            // failure.
            int dlyndxVchcode = db.GetReturnValue<string>().ToInt32IfNull(0);
            return dlyndxVchcode;
        }

        /// <summary>
        /// 插入退款单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        public virtual string addRefundDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, RefundOrderIndex details, DateTime BillDate)
        {
            // AtypeId is checked again here because this public virtual method can be called on
            // its own. An error text is returned instead of throwing.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }

            // Writes one BakDly row per refund, carrying the full refund amount against the
            // configured receipt account.
            string sql = @"
                insert into BakDly 
                (vchCode,atypeid,btypeid,etypeId,ktypeid,total,usedtype,Vchtype,unitRate,[date],[comment],fctotal,fcrate)
                values(@vchCode,@atypeid,@btypeid,@etypeId,@ktypeid,@total,@usedtype,@Vchtype,@unitRate,@date,@comment,@fctotal,@fcrate);";

            db.AddInParam("vchcode", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId);
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("etypeId", erpcfg.ETypeId);
            db.AddInParam("ktypeid", "");
            // total and fctotal both take refundFee unchanged because the currency rate is 1. For
            // example, a refund of 35.50 gives total 35.50 and fctotal 35.50.
            db.AddInParam("total", details.refundFee);
            db.AddInParam("fctotal", details.refundFee);
            db.AddInParam("fcrate", 1);
            // usedtype 1 is the value addFcBakdly filters on when it copies detail rows.
            db.AddInParam("usedtype", 1);
            db.AddInParam("Vchtype", VchType);
            db.AddInParam("unitRate", 1);
            db.AddInParam("date", BillDate.ToString("yyyy-MM-dd"));
            // The detail comment is truncated to 200 characters, shorter than the 255 used for the
            // header summary.
            db.AddInParam("comment", OrderImportUtil.SubOrderCommentLength(details.description, 200));
            if (!db.ExecSQL(sql))
            {
                return "插入明细失败";
            }

            return "";
        }

        /// <summary>
        /// 更新BakDly中的数据到FcBakdly（外币表）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="indexId"></param>
        /// <param name="vchType"></param>
        public virtual string addFcBakdly(IDataBase db, RaldalinConfig cfg, int indexId, string vchType)
        {
            string sql;

            // When the syscon setting for foreign-currency accounting is not enabled, nothing is
            // copied. "" is returned, which the caller treats as success.
            sql = "select* from syscon where NAME = '启用外币核算' and[stats] = 1";
            if (db.GetDataRow(sql) == null)
            {
                return "";
            }

            // Copies every usedtype 1 BakDly row of this voucher code and type into FcBakdly in
            // one statement. indexId is formatted into the SQL as an integer, and the voucher type
            // is bound as a parameter.
            sql = string.Format(@"
                    insert into FcBakdly (
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    )
                    select 
                    vchcode,atypeid,ptypeid,qty,price,total,discountprice,discounttotal,vchtype,[date],usedtype,
                    taxprice,taxtotal,tax_total,tax,assprice,assdiscountprice,retailprice,
                    costprice,costtotal,feetotal,inprice,intotal,InvoceTotal,fctypeid,fcrate,dlyorder
                    from BakDly  where Vchcode={0} and Vchtype=@fcVchType and usedtype=1 ", indexId);
            db.AddInParam("fcVchType", vchType);
            if (!db.ExecSQL(sql))
            {
                return "插入外币失败";
            }
            return "";
        }


        /// <summary>
        /// 执行调拨销售单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="abillVchcode"></param>
        /// <param name="erpCfg"></param>
        /// <returns></returns>
        public virtual bool PassDly(IDataBase db, int abillVchcode, RaldalinConfigErp erpCfg)
        {
            #region 执行储存过程 Z_CreateDly审核单据
            // Z_CreateDly is run on the bill with in/out parameters. The storage type slot is
            // seeded with the configured KTypeId.
            db.AddInParam("nVchcode", abillVchcode);
            db.AddInParam("noldVchcode", 0);
            db.AddInOutParam("szPTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szBTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szATypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("szKTypeIDo", DbType.String, 1000, erpCfg.KTypeId);
            db.AddInOutParam("szKWTypeIDo", DbType.String, 1000, "");
            db.AddInOutParam("nUnito", DbType.Int32, 11, 0);
            db.AddInParam("nSwitch", 0);
            db.AddInParam("nHightAuditStatus", 0);
            db.AddInOutParam("szSlTypeIDo", DbType.String, 1000, "");
            db.AddReturnParam();


            db.ExecProc("Z_CreateDly");

            string Po = db.GetOutParamValue<string>("szPTypeIDo");
            string Bo = db.GetOutParamValue<string>("szBTypeIDo");
            string Ao = db.GetOutParamValue<string>("szATypeIDo");
            string Ko = db.GetOutParamValue<string>("szKTypeIDo");
            string KWo = db.GetOutParamValue<string>("szKWTypeIDo");
            int num = db.GetOutParamValue<int>("nUnito");
            string Slo = db.GetOutParamValue<string>("szSlTypeIDo");

            // A negative procedure return value stops here, before the gathering step runs.
            if (db.GetReturnValue<int>() < 0)
            {
                return false;
            }
            #endregion

            #region 保存到收预付款项单 Lcb_SaveToGatheringDly 存储过程
            // Lcb_SaveToGatheringDly receives the bill's voucher code as nGatheringVchCode, with
            // all amounts at 0 and rate 1. Its outcome is not read directly.
            db.AddInParam("szBTypeID", "");
            db.AddInParam("nVchCode", 0);
            db.AddInParam("nGatheringVchCode", abillVchcode);
            db.AddInParam("dTotal", 0);
            db.AddInParam("nType", 0);
            db.AddInParam("lsFee", 0);
            db.AddInParam("dfcTotal", 0);
            db.AddInParam("nFcRate", 1);
            db.AddInParam("szFctypeid", "00001");
            db.ExecProc("Lcb_SaveToGatheringDly");
            #endregion

            // Success is judged only by the Dlyndx row for this voucher code now having draft = 2.
            // A bill still in draft 1 returns false.
            if (db.GetDataRow(string.Format("Select vchcode from dlyndx where draft = 2 and vchcode = {0}", abillVchcode)) == null)
            {
                return false;
            }
            return true;
        }
    }
}
