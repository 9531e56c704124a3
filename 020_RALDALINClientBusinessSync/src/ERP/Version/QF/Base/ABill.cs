/*
 * Imports online-store payment records into the ERP as receipt bills of type "4", using one
 * database transaction for each payment. ImportPay walks the batch and counts each payment's
 * outcome from addErpPay. addErpPay checks configuration and the customer mapping, writes a bill
 * header through addABillIndex, then a detail line through addPayDetail, then a relation record,
 * and commits only when every step succeeds. ExistsBill finds an existing bill number, so a repeat
 * counts as already present rather than failed. GetAtypeid turns a configured account type ID into
 * the Rec value the stored procedures take, and every method adds its parameters to the shared db
 * object just before it runs its query or procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RALDALIN.Client.Business.Sync.ERP.Interface;

using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.Base
{
    public class ABill : IABill
    {
        /// <summary>
        /// Bill type code written into BillType and used in every duplicate lookup, so a payment
        /// number only collides with existing bills of this type.
        /// </summary>
        public const string ABillType = "4";
        /// <summary>
        /// 导入收款单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="pays"></param>
        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns all-zero counts without touching the database.
            if (pays == null || pays.Count <= 0)
            {
                return result;
            }
            foreach (var pay in pays)
            {
                // addErpPay returns "1" on success, "" when the bill number already exists in the
                // ERP, and "0" on any failure; for example, three payments with outcomes "1", "",
                // "0" give successCount 1, existCount 1 and failCount 1.
                string res = addErpPay(cfg, JobbatchId, pay);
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
                // The callback runs after every payment whatever its outcome. Its flag is true for
                // both imported and duplicate payments, since in both cases the ERP holds the
                // bill. Exceptions from it are swallowed, so one failing callback does not stop
                // the rest of the batch.
                if (importABillDG != null)
                {
                    try
                    {
                        bool async = (res == "1" || res == "") ? true : false;//返回值1表示导入成功
                        importABillDG(cfg, pay, async);
                    }
                    catch
                    { }
                }

            }
            return result;
        }
        /// <summary>
        /// 将一笔收款流水写入ERP，重复返回空，导入成功返回1，导入失败返回0
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="pay"></param>
        /// <returns></returns>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            QCTABillLogDal raldalinBillLogDal =
                                new QCTABillLogDal();
            // The database is chosen by shop ID, so each shop's payments go into that shop's own
            // ERP database.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                #region 事务开启
                // Everything from the config read onward runs inside one transaction. Each early
                // exit rolls back before it logs, and the finally block destroys the transaction
                // on every path.
                db.BeginTransaction();
                RaldalinConfigErp erpCfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);

                // With no ERP config, the payment is still checked for an existing bill number, so
                // a payment imported earlier counts as a duplicate, not an error. Both branches
                // roll back because nothing has been written.
                if (erpCfg == null)
                {
                    string erpbillcode = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    DataTable dt = ExistsBill(db, erpbillcode, ABillType);
                    if (dt != null && dt.Rows.Count != 0) //erp中存在这个单号
                    {
                        db.RollbackTransaction();
                        return "";//重复导单
                    }
                    db.RollbackTransaction();

                    raldalinBillLogDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogType.Error, "0");

                    return "0";
                }
                if (string.IsNullOrEmpty(erpCfg.AtypeId))
                {
                    db.RollbackTransaction();
                    raldalinBillLogDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", (int)LogType.Error, "0");
                    return "0";
                }
                // The customer mapping is looked up by the store user ID and merged into erpCfg
                // before the null check, so GetOrderErpCfg receives btypeInfo even when it is
                // null.
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                erpCfg = ABillImportUtil.GetOrderErpCfg(db, erpCfg, btypeInfo, cfg, pay);
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    raldalinBillLogDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", (int)LogType.Error, "0");
                    return "0";
                }
                // -1 means addABillIndex found the bill number already present; any other value
                // below 1 is a failed insert; a positive value is the new bill ID that links the
                // detail row.
                int CBDABillID = addABillIndex(db, cfg, erpCfg, pay);
                if (CBDABillID == -1)//存在重复单号
                {
                    db.RollbackTransaction();
                    return "";
                }
                if (CBDABillID < 1)//收款单据插入失败
                {
                    db.RollbackTransaction();
                    raldalinBillLogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", (int)LogType.Error, "0");
                    return "0";
                };

                // The payment's createTime becomes the bill date. addPayDetail returns an empty
                // string on success, or a message that is logged as the failure reason.
                string desc1 = addPayDetail(db, cfg, erpCfg, CBDABillID, pay, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(desc1))
                {
                    db.RollbackTransaction();
                    raldalinBillLogDal.addLog(cfg.shopID, JobbatchId, pay, desc1, (int)LogType.Error, "0");
                    return "0";
                }

                RaldalinABillDal billDal = new RaldalinABillDal();



                // A false result here rolls back the header and detail rows already written in
                // this transaction.
                if (!billDal.addRelation(db, cfg.shopID, pay))
                {
                    db.RollbackTransaction();
                    raldalinBillLogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", (int)LogType.Error, "0");
                    return "0";
                };

                // The success log is given db so it is written inside the transaction and commits
                // or disappears together with the bill; the error logs above are written after
                // rollback without db.
                raldalinBillLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", (int)LogType.Info, "", db);

                db.CommitTransaction();  //所有过程成功提交

                return "1";

                #endregion
            }
            catch (Exception e)
            {
                // Any exception rolls back the whole bill and logs its message, then control falls
                // through to return "0".
                db.RollbackTransaction();
                raldalinBillLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + e.Message, (int)LogType.Exception, "0");
            }
            finally
            {
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// 判断一个单据编号是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <param name="billType"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // Matches the code against either BillCode or explain. addABillIndex stores the bill
            // number in both columns, so a hit in either one means the payment was already
            // imported. The code is trimmed before matching.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            string cmdText = "select billcode from BillIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType";
            return db.GetDataTable(cmdText);
        }
        /// <summary>
        /// 向账套数据表的CBDABillIndex中插入信息
        /// 收款单据头部
        /// 返回值说明：1－插入成功，返回BillId，一般大于1
        /// -1－插入失败，存在相同的单据号
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public virtual int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            #region 单据编号
            // A number supplied by the caller overrides the one derived from the payment number
            // and shop ID.
            string ErpOrderNo1 = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ErpOrderNo1 = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
            // A duplicate returns -1 before any parameter for the insert procedure is added.
            DataTable dt = ExistsBill(db, ErpOrderNo1, ABillType);
            if (dt != null && dt.Rows.Count != 0) //erp中存在这个单号
            {
                return -1;//插入失败，存在相同的单据号
            }
            #endregion
            string storeprocedure = "Gp_InsertBillIndex";

            // The employee record prefers EtypeInfo.Erec and falls back to ETypeId when EtypeInfo
            // or its Erec is null. The same value fills ERec and BillE, and also CheckE unless
            // audit is skipped.
            string eRec = erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId;

            var defPeriod = new Order().GetPeriod(db);//单据期间
            // The comment is built from the payment and limited by the 255 argument.
            string comment = ABillImportUtil.GetCommentStr(index, 255);
            string atypeid = GetAtypeid(db, erpcfg.STypeId, erpcfg.AtypeId);
            var cargoID = erpcfg.CargoID;

            // A missing createTime becomes DateTime.MinValue and is sent as 0001-01-01.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull(DateTime.MinValue).ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", ErpOrderNo1);
            db.AddInParam("BillType", ABillType);
            db.AddInParam("Comment", comment);
            db.AddInParam("ARec", atypeid);
            db.AddInParam("BREc", erpcfg.BtypeInfo == null ? erpcfg.BTypeId : erpcfg.BtypeInfo.Brec.ToString());
            db.AddInParam("ERec", eRec);
            db.AddInParam("KRec", 0);
            db.AddInParam("KRec2", 0);
            // When IsSkipErpBillAudit is true the checker is 0; otherwise it is eRec converted to
            // an integer.
            db.AddInParam("CheckE", cfg.IsSkipErpBillAudit == true ? 0 : eRec.ToInt32IfNullOrEmpty());
            db.AddInParam("ifchecked", 0);
            db.AddInParam("BillE", eRec);
            // TotalMoney and TotalInMoney both take the payment amount; quantity stays 0 because a
            // receipt carries no goods.
            db.AddInParam("TotalMoney", index.money);
            db.AddInParam("TotalQty", 0);
            db.AddInParam("TotalInMoney", index.money);
            db.AddInParam("BenefitMoney", 0);
            db.AddInParam("jsyetotal", 0);
            db.AddInParam("Tax", 0);
            db.AddInParam("Explain", ErpOrderNo1);
            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", 0);
            // MoneyDate stays null when payTime is empty or cannot be parsed. TryParse leaves
            // result at MinValue on failure, and the comparison then rejects it.
            DateTime? payTime = null;
            if (!string.IsNullOrEmpty(index.payTime))
            {
                DateTime result = DateTime.MinValue;
                DateTime.TryParse(index.payTime, out result);
                if (result != DateTime.MinValue)
                {
                    payTime = result;
                }
            }
            db.AddInParam("MoneyDate", payTime);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            db.AddInParam("UniqueBillid", null);
            db.AddInParam("BillStatus", 0);
            db.AddInParam("PrintTime", 0);
            db.AddInParam("nSysFlag", 0);
            db.AddInParam("NextBillId", null);
            db.AddInParam("OfficeId", 0);
            db.AddInParam("OutStockLaw", 'z');
            db.AddInParam("SendWay", "");
            db.AddInParam("RedBillid", null);
            db.AddInParam("BillDetailCount", 1);
            db.AddInParam("InvoiceID", null);
            db.AddInParam("HandOverTime", null);
            db.AddInParam("invoice", "");
            db.AddInParam("JsFlag", "");
            db.AddInParam("BillID", 0);
            db.AddInParam("KeepBillID", 0);
            db.AddInParam("flag", 0);
            db.AddInParam("DRec", cfg.Drec);
            // VipCardID is 0 for an empty card number; otherwise it is the card number converted
            // to an integer, with 0 as the default.
            db.AddInParam("VipCardID", (string.IsNullOrEmpty(index.cardNo) ? 0 : index.cardNo.ToInt32IfNullOrEmpty(0)));
            db.AddInParam("BTYPEAttorneyid", 0);
            db.AddInParam("YS_Weway", "");
            db.AddInParam("YS_ADDR", "");
            db.AddInParam("YS_DW", "");
            db.AddInParam("YS_WKFS", "");
            db.AddInParam("YS_Date", null);
            db.AddInParam("YS_WKZT", "");
            db.AddInParam("YS_DHWD", "");
            db.AddInParam("CGJLSinge", "");
            db.AddInParam("ZGJLSinge", "");
            db.AddInParam("TSChecker", 0);
            db.AddInParam("IPAddress", "");
            db.AddInParam("ComputerName", "");
            db.AddInParam("LoginUserID", cfg.userID);
            db.AddInParam("Auditid", 0);
            db.AddInParam("WTPosid", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("costrate", 0);
            db.AddInParam("JSBRec", 0);
            db.AddInParam("DealBlackJGM", 0);
            // The procedure's return value becomes the method's result; addErpPay treats a value
            // of at least 1 as the new bill ID.
            db.AddReturnParam();
            db.ExecProc(storeprocedure);
            return db.GetReturnValue<int>();

        }
        /// <summary>
        /// 向账套数据表CBDABillDetail中插入明细记录
        /// 返回值说明：成功返回空字符串，失败返回错误信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // The account check is repeated so that this method fails cleanly when it is called on
            // its own.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }

            string storeprocedure = "Gp_Insertmoneybill";

            // The same Rec lookup as for the header is used, and it is passed as both ARec and
            // Ord.
            string atypeid = GetAtypeid(db, erpcfg.STypeId, erpcfg.AtypeId);
            db.AddInParam("BillID", indexId);
            db.AddInParam("ARec", atypeid);
            db.AddInParam("Ord", atypeid);
            db.AddInParam("total", details.money);
            string strBizNos = string.Empty;
            // Business numbers are joined with '、' after the label. A null or empty list leaves
            // Comment empty.
            if (details.bizNo != null && details.bizNo.Count > 0)
            {
                strBizNos = "业务单号：" + details.bizNo.ToJoinString('、');
            }
            db.AddInParam("Comment", strBizNos);

            db.AddReturnParam();
            db.ExecProc(storeprocedure);

            // For this procedure a return of 0 means success, unlike the header procedure, whose
            // return value is a bill ID.
            if (db.GetReturnValue<int>() != 0)
            {
                return "插入明细失败";
            }
            return "";
        }
        /// <summary>
        /// 获取科目代码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="_stypeid"></param>
        /// <param name="billtype"></param>
        /// <returns></returns>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            // Returns, as text, the Rec of the first Atype row whose typeId equals billtype, or an
            // empty string when no row matches.
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            DataTable dt = db.GetDataTable("select top 1 * from Atype where typeId=@billtype ");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            return dt.Rows[0]["Rec"].ToString();
        }
    }
}
