/*
 * Imports shop payment records into the ERP database as receipt bills, one payment at a time, and
 * reports success, already-imported and failed counts. ImportPay hands each payment through
 * MutexHelper to addErpPay, which in one transaction checks the configuration, the customer
 * mapping and, for card deposit payments, the card balance, then writes a draft BillIndex header,
 * a detail row and a relation record before committing. After the commit, toPass may post the bill
 * through the Gp_Auditing procedure and record the outcome in the log description. Payments marked
 * as deposit top-ups take a parallel path (addErpPayYSBill) that writes bill type 189 with a
 * PreBill detail row and is never posted. Every import method returns "1" for imported, "" for
 * already present and "0" for failed, and the PayListItemResult is changed along the way: money is
 * made non-negative and the card balance check fills cardId and cardMoney, which the header and
 * detail writers then read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Data.SqlClient;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    /// <summary>
    /// Receipt-bill importer whose members are all virtual, so a derived version can replace single
    /// steps such as the header insert or posting while keeping the flow in addErpPay.
    /// </summary>
    public class ABill : IABill
    {
        /// <summary>
        /// Bill type written for ordinary receipts and used in every existence check and in
        /// posting; the draft-balance query in checkVipCardMoney hard-codes the same 4, so the two
        /// must change together.
        /// </summary>
        public const string ABillType = "4";
        /// <summary>
        /// Detail account written in place of the configured account when the payment carries a
        /// card id; checkVipCardMoney adds up detail rows with this account to find balance still
        /// held by unposted bills.
        /// </summary>
        public const string VipCardAType = "34";
        /// <summary>
        /// Bill type used only by the deposit top-up path, both for its header and its PreBill
        /// detail row.
        /// </summary>
        public const string YSBillType = "189";

        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            // Only successCount and failCount are set here; existCount is incremented below
            // without being set first in this method.
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;

            // Null or empty input returns zero counts without touching the database.
            if (pays == null || pays.Count == 0)
            {
                return result;
            }
            int len = pays.Count;

            // Each payment is handled on its own, so a failure for one entry is counted and the
            // loop continues with the next.
            for (int i = 0; i < len; i++)
            {
                MutexHelperPayAction action = new MutexHelperPayAction(addErpPay);
                // addErpPay runs through MutexHelper with the payment number as its first
                // argument, and the string that comes back is read using addErpPay's status codes.
                string strResultCode = MutexHelper.GetPayMutexExec(pays[i].payNo, action, cfg, JobbatchId, pays[i]);
                // "1" means imported, "" means the bill was already there (or the import was
                // skipped as a duplicate), and any other value, normally "0", is a failure.
                switch (strResultCode)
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
                if (this.importABillDG != null)
                {
                    try
                    {
                        // The callback gets true for both imported and already-present payments;
                        // any exception it throws is swallowed, so it can neither change the
                        // counts nor end the loop.
                        bool isSuccess = (strResultCode == "1" || strResultCode == "");
                        importABillDG(cfg, pays[i], isSuccess);
                    }
                    catch { }
                }
            }
            return result;
        }


        /// <summary>
        /// 检查会员卡余额是否足
        /// </summary>
        /// <returns></returns>
        protected virtual string checkVipCardMoney(IDataBase db, PayListItemResult pay)
        {
            // Without a card number there is nothing to check, and the empty string tells the
            // caller the check passed.
            if (string.IsNullOrWhiteSpace(pay.cardNo))
            {
                return "";
            }
            // draftMoney adds up detail totals on account 34 in receipt bills (type 4) that are
            // still drafts for this card, so money already promised by unposted imports counts
            // against the stored balance czyemoney.
            string queryDataCmd = @"select VipcardId,VipCardCode,BName,czyemoney,
                                isnull((select 
                                    sum(a.total) 
                                    from dbo.gatheringBill a 
                                    inner join dbo.billindex b on a.BillNumberId=b.BillNumberId and a.atypeid=34
                                    where  b.draft=1 and  a.vipcardid=vip.VipcardId and b.Billtype=4),0) 
                                as draftMoney 
                                from nVipCardSign vip 
                                where vipcardcode=@vipcardcode";
            // Parameter names here must match the @-names in the query text above.
            db.AddInParam("vipcardcode", pay.cardNo);
            DataRow dr = db.GetDataRow(queryDataCmd);
            // No matching card row returns a message, which addErpPay logs as a failure.
            if (dr == null)
            {
                return "会员卡[" + pay.cardNo + "]不存在";
            }
            // Available balance is stored balance minus draft holds; for example czyemoney 500
            // with 120 in draft bills leaves 380.
            decimal vipcardMoney = dr["czyemoney"].ToDecimalIfNull() - dr["draftMoney"].ToDecimalIfNull();

            // Continuing the example, a payment of 400 gives 380 - 400 = -20, so the payment is
            // rejected; a payment of exactly 380 passes.
            if (vipcardMoney - pay.money.ToDecimalIfNull() < 0)
            {
                return "会员卡[" + pay.cardNo + "]余额不足";
            }
            // These two fields are written only after the check passes, and their presence later
            // makes addABillIndex and addPayDetail treat the payment as a card payment.
            pay.cardId = dr["VipcardId"].ToString();
            pay.cardMoney = dr["czyemoney"].ToString();
            return "";
        }
        /// <summary>
        /// 检查单据是否存在
        /// </summary>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // The code is trimmed and compared with both BillCode and explain, because the header
            // insert stores the same bill number in both columns (and in UF5).
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType); //收款单类型
            DataTable existsData = db.GetDataTable("select billcode from BillIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType");
            return existsData;
        }
        /// <summary>
        /// 检查单据是否存在
        /// </summary>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, int billId, string billType)
        {
            db.AddInParam("BillNumberId", billId);
            db.AddInParam("BillType", billType); //收款单类型
            DataTable existsData = db.GetDataTable("select billcode,BillNumberId,etypeId from BillIndex where BillNumberId=@BillNumberId and BillType=@BillType");
            return existsData;
        }
        /// <summary>
        /// 订单科目AtypeId
        /// </summary>
        /// <param name="_stypeid"></param>
        /// <returns></returns>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            // Takes the first row mapped to this bill type and the given STypeId; with no mapping
            // an empty string is returned and written as the header's ATypeID1.
            DataTable atypeData = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (atypeData == null || atypeData.Rows.Count == 0)
            {
                return "";
            }
            return atypeData.Rows[0]["AtypeId"].ToString();
        }


        /// <summary>
        /// 导入收款单
        /// </summary>
        /// <returns></returns>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            // A top-up named in either field goes through the separate deposit path, which opens
            // its own database connection and transaction.
            if (pay.bizTypeName == "预存款充值" || pay.payName == "预存款充值")
            {
                return addErpPayYSBill(cfg, JobbatchId, pay);
            }
            // Failure logs are written without the transaction, so they stay after the rollback;
            // only the success log below passes db and commits with the bill.
            QCTABillLogDal logDal = new QCTABillLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                // The amount is stored as its absolute value, so a refund-style "-50.00" is
                // imported as "50.00"; every later writer reads this string.
                pay.money = Math.Abs(pay.money.ToDecimalIfNull(0)).ToString();
                //会员卡-预存款支付。检查会员卡余额是否足
                if (pay.payName == "预存款支付" && !string.IsNullOrWhiteSpace(pay.cardNo))
                {
                    string cardmsg = checkVipCardMoney(db, pay);
                    if (!string.IsNullOrWhiteSpace(cardmsg))
                    {
                        db.RollbackTransaction();
                        logDal.addLog(cfg.shopID, JobbatchId, pay, cardmsg, (int)LogLevel.NOLOG, "0");
                        return "0";
                    }
                }

                #region 检查配置信息
                // With no ERP configuration, a bill that already exists under the generated number
                // is still reported as already present ("") rather than as a failure.
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    string billCode = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    DataTable billdt = ExistsBill(db, billCode, ABillType);
                    if (billdt != null && billdt.Rows.Count != 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }


                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogLevel.NOLOG, "0");

                    return "0";
                }
                // A receipt cannot be written without a collection account, so this check comes
                // before any insert.
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", (int)LogLevel.NOLOG, "0");

                    return "0";
                }
                A8ABillHelper.InitAtypeId(db, cfg, erpcfg, pay.payMannerID, pay.payName);
                // The customer is looked up from the shop user id, and erpcfg is then replaced by
                // the configuration returned for this customer and payment before the customer
                // check.
                BtypeInfo btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, pay);

                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", (int)LogLevel.NOLOG, "0");
                    return "0";
                }
                #endregion

                // addABillIndex returns -1 when the bill number already exists, which counts as
                // already present; 0 or less means the insert produced no row.
                int indexId = addABillIndex(db, cfg, erpcfg, pay);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", (int)LogLevel.NOLOG, "0");
                    return "0";
                }

                // The payment's createTime is passed as the bill date, and any non-empty message
                // from the detail writer rolls back the header as well.
                var validatemsg = addPayDetail(db, cfg, erpcfg, indexId, pay, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(validatemsg))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, validatemsg, (int)LogLevel.NOLOG, "0");
                    return "0";
                }

                #region 记录到关系表
                RaldalinABillDal ABillDal = new RaldalinABillDal();
                // The relation row is written in the same transaction, so a failure here undoes
                // the header and detail.
                if (!ABillDal.addRelation(db, cfg.shopID, pay))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", (int)LogLevel.NOLOG, "0");
                    return "0";
                }
                #endregion

                // This log is written through db, so it is committed or rolled back together with
                // the bill.
                logDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", (int)LogLevel.MESSAGE, "", db);

                db.CommitTransaction();
                // Posting runs only after the commit, so the draft bill stays committed whatever
                // Gp_Auditing does; its outcome is recorded only by updating the log description.
                toPass(db, cfg, indexId, pay);
                return "1";
            }
            catch (Exception exx)
            {
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + exx.Message, (int)LogLevel.ERROR, "0");
            }
            finally
            {
                // The transaction is released on every path, including the early returns inside
                // try.
                db.DestroyTransaction();
            }
            // Reached only after the catch block has rolled back and logged the exception.
            return "0";
        }

        public virtual void toPass(IDataBase db, RaldalinConfig cfg, int billId, PayListItemResult pay)
        {
            if (isPassABill(cfg))
            {
               
                #region 过账
                // A bill id of 0 or less means there is nothing to post.
                if (billId <= 0)
                {
                    return;
                }

                // The bill is read back by id to get its database number and the etypeId that the
                // procedure uses as checker and operator.
                DataTable billdt = ExistsBill(db, billId, ABillType);
                if (billdt == null || billdt.Rows.Count == 0)
                {
                    return;
                }
                DataRow dr = billdt.Rows[0];
                string BillNumberId = dr["BillNumberId"].ToString();
                string _etypeId = dr["etypeId"].ToString();

                db.AddInParam("nBillID", BillNumberId);
                db.AddInParam("szCheckMan", _etypeId);
                // Every output parameter has to be registered before ExecProc so it can be read
                // afterwards; sizes of 1000 limit how much text each can return.
                db.AddOutParam("szPID", DbType.String, 1000);
                db.AddInParam("chvOpID", _etypeId);
                db.AddOutParam("KTypeID", DbType.String, 1000);
                db.AddInParam("billtype", ABillType);
                db.AddOutParam("voucherMsg", DbType.String, 1000);
                db.AddOutParam("VipCentInfo", DbType.String, 1000);
                db.AddOutParam("AssetMsg", DbType.String, 1000);
                db.AddOutParam("VipCardCode", DbType.String, 1000);
                db.AddInParam("CommissionConfirm", 1);
                db.AddOutParam("strReturnBillCode", System.Data.DbType.String, 1000);
                db.AddReturnParam();


                // Gp_Auditing does the posting; its return value and szPID only fill the message
                // below, and the verdict comes from the draft flag read afterwards.
                db.ExecProc("Gp_Auditing");


                string szPID = db.GetOutParamValue<string>("szPID");
                string KTypeID = db.GetOutParamValue<string>("KTypeID");
                string voucherMsg = db.GetOutParamValue<string>("voucherMsg");
                string VipCentInfo = db.GetOutParamValue<string>("VipCentInfo");
                string AssetMsg = db.GetOutParamValue<string>("AssetMsg");
                string VipCardCode = db.GetOutParamValue<string>("VipCardCode");
                string strReturnBillCode = db.GetOutParamValue<string>("strReturnBillCode");
                string ret = db.GetReturnValue<string>();

                string erpMsg = "";
                // The message gets the failing item id, then the return code, when each is
                // present; for example szPID "12" and return "-3" give both bracketed parts in
                // that order.
                if (!string.IsNullOrEmpty(szPID))
                {
                    erpMsg += "【出错商品ID值：" + szPID + "】";
                }
                if (!string.IsNullOrWhiteSpace(ret))
                {
                    erpMsg += "【返回错误码：" + ret + "】";
                }


                // The draft flag is read again after the procedure; the join to RaldalinNewOrder
                // adds columns that are not used here.
                DataRow ndr = db.GetDataRow("select a.draft,a.BillCode,b.orderID,b.erpOrderNo from BillIndex a\r\n                            left join RaldalinNewOrder b on a.BillCode = b.erpOrderNo \r\n                            where a.BillNumberId=" + BillNumberId);
                bool isPass = ndr["draft"].ToString().ToBoolean();
                // A draft flag that is now false means the posting went through; otherwise the
                // failure prefix is put in front of any collected procedure detail.
                if (!isPass)
                {
                    new QCTABillLogDal().UpdateDesc(db, cfg.shopID, pay.payNo, "【订单自动过账成功】");
                }
                else
                {
                    erpMsg = "【订单自动过账失败】" + erpMsg;
                    new QCTABillLogDal().UpdateDesc(db, cfg.shopID, pay.payNo, erpMsg);
                }
                #endregion
            }
        }
        /// <summary>
        /// 增加收款单主表下。导入订单到ERP
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo"></param>
        /// <returns></returns>
        public virtual int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            // An explicit ERP number is used as given; otherwise the number is built from the
            // payment number and shop id, the same way addErpPay builds it.
            string billNo = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                billNo = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
            // Existing bill under this number and type returns -1 so the caller reports it as
            // already present instead of failing.
            DataTable billdt = ExistsBill(db, billNo, ABillType);
            if (billdt != null && billdt.Rows.Count != 0)
            {
                return -1;
            }
            // INSERT … SELECT … WHERE NOT EXISTS inserts nothing if a bill with this code or UF5
            // appeared after the check above; values are matched to columns by position, so the
            // select list must keep the column list's order (the c-aliases do not matter).
            string sql = @"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,vipcardId,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5,discount
                                                   )
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24,@vipcardId as vipcardid, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  9999  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,
                                @UF5 as c42,0 as c43)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";
            // SCOPE_IDENTITY gives the new BillIndex id from this batch; when the NOT EXISTS guard
            // skipped the insert there is no identity, and the value is converted below with a
            // default of 0.
            string endsql = "select SCOPE_IDENTITY();";
            #region 参数赋值

            string Period = new Order().GetPeriod(db);
            // The payment's comment text is cut to 200 characters for this header.
            string Comment = ABillImportUtil.GetCommentStr(index, 200);
            // The account mapped for this bill type goes into ATypeID1, while the atypeid column
            // itself is written empty.
            string atypeid = GetAtypeid(db, erpcfg.STypeId, ABillType);
            string cargoid = erpcfg.CargoID;
            // True only if checkVipCardMoney ran earlier and passed, since that is where cardId is
            // set.
            bool hascard = !string.IsNullOrWhiteSpace(index.cardId);
            db.AddInParam("totalinmoney", index.money);
            db.AddInParam("ntotalinmoney", index.money);
            db.AddInParam("atypeid", "");
            db.AddInParam("BillCode", billNo);
            // The bill date is the payment time cut to the day; the detail insert is given
            // createTime instead.
            db.AddInParam("BillDate", index.payTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", ABillType);
            db.AddInParam("Explain", billNo);
            db.AddInParam("Comment", Comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId2);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", "");
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("Period", Period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // Bills are created as drafts, and toPass uses a cleared draft flag as the sign that
            // posting worked.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            db.AddInParam("totalmoney", index.money);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);
            db.AddInParam("totalqty", 0);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            // Card payments store the card id and the stored balance read during the balance
            // check; other payments store "0" and card id "-1".
            db.AddInParam("vipCZMoney", hascard ? index.cardMoney : "0");
            db.AddInParam("vipcardId", hascard ? index.cardId : "-1");
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", billNo);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("Ntotalmoney", index.money);
            // UF5 holds the bill number so the NOT EXISTS guard can also match bills whose
            // BillCode was changed.
            db.AddInParam("UF5", billNo);
            #endregion
            // A positive result is the new header id that addPayDetail uses as BillNumberId.
            int id = db.ExecSQLReturnObj(sql + endsql).ToInt32IfNull(0);
            return id;
        }
        /// <summary>
        /// 增加收款单明细。导入订单到ERP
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
            // Repeats the caller's account check so the method fails with a message when called
            // directly with incomplete configuration.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            // Table-valued parameter columns are matched by position, so these twelve columns must
            // keep the order of the TBType_Gathering type.
            DataTable table = new DataTable();
            table.Columns.Add("BillNumberId", typeof(string));
            table.Columns.Add("AtypeId", typeof(string));
            table.Columns.Add("Total", typeof(string));
            table.Columns.Add("Comment", typeof(string));
            table.Columns.Add("STypeID", typeof(string));
            table.Columns.Add("vipcardid", typeof(string));
            table.Columns.Add("ntotal", typeof(string));
            table.Columns.Add("RelevanceBillId", typeof(string));
            table.Columns.Add("ShowOrder", typeof(string));
            table.Columns.Add("brandartypeid", typeof(string));
            table.Columns.Add("preferencemoney", typeof(string));
            table.Columns.Add("npreferencemoney", typeof(string));
            bool hascard = !string.IsNullOrWhiteSpace(details.cardId);
            DataRow row = table.NewRow();
            row["BillNumberId"] = indexId;
            // Card payments are booked to the card account 34 instead of the configured account,
            // which is how checkVipCardMoney later finds them as draft holds.
            row["AtypeId"] = hascard ? VipCardAType : erpcfg.AtypeId;
            row["Total"] = details.money;
            // Business numbers are joined with "、" behind a fixed prefix and cut to 255
            // characters; with no numbers the comment is empty.
            if (details.bizNo != null && details.bizNo.Count > 0)
            {
                row["Comment"] = OrderImportUtil.SubOrderCommentLength("业务单号：" + details.bizNo.ToJoinString('、'), 255);
            }
            else
            {
                row["Comment"] = "";
            }
            row["STypeID"] = erpcfg.STypeId;
            row["vipcardid"] = hascard ? details.cardId : "-1";
            row["ntotal"] = details.money;
            row["RelevanceBillId"] = 0;
            row["ShowOrder"] = 1;
            row["brandartypeid"] = "";
            row["preferencemoney"] = 0;
            row["npreferencemoney"] = 0;
            table.Rows.Add(row);
            // The single-row table is passed as a structured parameter of type TBType_Gathering to
            // the insert procedure.
            db.AddInParam("details", System.Data.SqlDbType.Structured, "TBType_Gathering", table);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertGatheringBillDT");

            // Any non-zero return value from the procedure is treated as a failed detail insert,
            // and the caller rolls back the header.
            if (db.GetReturnValue<int>() != 0)
            {
                return "插入明细失败";
            }
            return "";
        }
        /// <summary>
        /// 导入收款单
        /// </summary>
        /// <returns></returns>
        public virtual string addErpPayYSBill(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            // Same flow as addErpPay without the card balance check, without InitAtypeId and
            // without posting, writing a type 189 header through addYSABillIndex and a PreBill row
            // through addYSPayDetail, with the same "1", "" and "0" codes.
            QCTABillLogDal logDal = new QCTABillLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                db.BeginTransaction();
                // The amount is made non-negative here as well, before either insert reads it.
                pay.money = Math.Abs(pay.money.ToDecimalIfNull(0)).ToString();

                #region 检查配置信息
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    // With no configuration, the generated number is checked under the ordinary
                    // receipt type 4, and a match is reported as already present.
                    string billCode = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    DataTable billdt = ExistsBill(db, billCode, ABillType);
                    if (billdt != null && billdt.Rows.Count != 0)
                    {
                        db.RollbackTransaction();
                        return "";
                    }


                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", (int)LogLevel.NOLOG, "0");

                    return "0";
                }
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", (int)LogLevel.NOLOG, "0");

                    return "0";
                }
                // The customer must map to an ERP customer; erpcfg is again replaced by the
                // per-customer configuration before that check.
                BtypeInfo btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, pay);

                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", (int)LogLevel.NOLOG, "0");
                    return "0";
                }
                #endregion


                // -1 means a type 189 bill with this number exists, and 0 or less means no header
                // row was inserted.
                int indexId = addYSABillIndex(db, cfg, erpcfg, pay);
                if (indexId == -1)
                {
                    db.RollbackTransaction();
                    return "";
                }
                else if (indexId < 1)
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "预收款单导入失败", (int)LogLevel.NOLOG, "0");
                    return "0";
                }

                var validatemsg = addYSPayDetail(db, cfg, erpcfg, indexId, pay, pay.createTime.ToDateTimeIfNull());
                if (!string.IsNullOrEmpty(validatemsg))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, validatemsg, (int)LogLevel.NOLOG, "0");
                    return "0";
                }

                #region 记录到关系表
                RaldalinABillDal ABillDal = new RaldalinABillDal();
                if (!ABillDal.addRelation(db, cfg.shopID, pay))
                {
                    db.RollbackTransaction();
                    logDal.addLog(cfg.shopID, JobbatchId, pay, "预收款单导入失败", (int)LogLevel.NOLOG, "0");
                    return "0";
                }
                #endregion

                logDal.addLog(cfg.shopID, JobbatchId, pay, "导入预收款单成功", (int)LogLevel.MESSAGE, "", db);

                // Top-up bills stay as drafts because this path never calls toPass.
                db.CommitTransaction();
                return "1";
            }
            catch (Exception exx)
            {
                db.RollbackTransaction();
                logDal.addLog(cfg.shopID, JobbatchId, pay, "导入预收款单引发异常:" + exx.Message, (int)LogLevel.ERROR, "0");
            }
            finally
            {
                db.DestroyTransaction();
            }
            return "0";
        }
        /// <summary>
        /// Writes the deposit top-up header the same way as addABillIndex but with bill type 189
        /// and three extra columns.
        /// </summary>
        protected virtual int addYSABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            string billNo = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                billNo = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
            DataTable billdt = ExistsBill(db, billNo, YSBillType);
            if (billdt != null && billdt.Rows.Count != 0)
            {
                return -1;
            }

            // BillTime is put into the SQL text as the current local time in HH:mm:ss form, taken
            // when the statement is built, while BillDate comes from the payment's createTime.
            string sql = $@"
                        INSERT  INTO [BillIndex] ( [btypeid], [etypeid], [ktypeid], [BillDate], [Billcode], [billtype], [totalmoney],
                                                   [totalinmoney], [totalqty], [period], [Checke], [RedWord], [comment], [explain], [Tax],
                                                   [OrderId], [waybillcode], [TEL], [DtypeId], STypeID, ifcheck, ptypeid, ktypeid2, vipCZMoney,vipcardId,
                                                   ktypeid3, checkTime, IfAudit, Assessor, Audit_explain, OtherInOutType, alertday, atypeid,
                                                   draft, CID, DealBTypeID, Ntotalmoney, ATypeID1, Rate,preferencemoney,NPreferenceMoney,ntotalinmoney,UF5,discount,
                                                   allowinvoicing,FeeDeductType,BillTime
                                                   )
                        select * from ( select @btypeid as c1, @etypeid as c2, @ktypeid as c3, @BillDate as c4, @Billcode as c5, @billtype as c6, @totalmoney as c7, 
                                    @totalinmoney as c8, @totalqty as c9, @period as c10,
                                  @Checke as c11, @RedWord as c12, @Comment as c13, @explain as c14, @Tax as c15, @OrderId as c16, @WayBillCode as c17, @TEL as c18,
                                @DtypeId as c19, @STypeID as c20, @ifcheck as c21,
                                  @ptypeid as c22, @ktypeid2 as c23, @vipCZMoney  as c24,@vipcardId as vipcardid, @ktypeid3  as c25, @checkTime  as c26, @IfAudit  as c27, @Assessor  as c28, @Audit_explain  as c29, @OtherInOutType  as c30,
                                  9999  as c31, @atypeid  as c32, @draft  as c33, @CID  as c34, @DealBTypeID  as c35, @Ntotalmoney  as c36, @atypeid1  as c37, 1  as c38,@preferencemoney  as c39,@NPreferenceMoney  as c40,@ntotalinmoney  as c41,
                                @UF5 as c42,0 as c43,
                                0 as allowinvoicing,0 as FeeDeductType,'{DateTime.Now.ToString("HH:mm:ss")}' as BillTime)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";
            string endsql = "select SCOPE_IDENTITY();";
            #region 参数赋值

            string Period = new Order().GetPeriod(db);
            // The comment limit here is 255 characters, against 200 for ordinary receipts.
            string Comment = ABillImportUtil.GetCommentStr(index, 255);
            // The account mapping is read for type 189, so a separate BillAtype row is needed for
            // top-ups.
            string atypeid = GetAtypeid(db, erpcfg.STypeId, YSBillType);
            bool hascard = !string.IsNullOrWhiteSpace(index.cardId);
            // Received amounts are written as 0 while totalmoney and Ntotalmoney carry the payment
            // amount.
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("atypeid", "");
            db.AddInParam("BillCode", billNo);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));

            db.AddInParam("BillType", YSBillType);
            db.AddInParam("Explain", billNo);
            db.AddInParam("Comment", Comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId2);
            db.AddInParam("EtypeId", erpcfg.ETypeId);
            db.AddInParam("Ktypeid", "");
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("Checke", erpcfg.EtypeId2);
            db.AddInParam("Period", Period);
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");
            db.AddInParam("Tax", "0");
            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", "");
            db.AddInParam("totalmoney", index.money);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);
            db.AddInParam("totalqty", 0);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", hascard ? index.cardMoney : "0");
            // cardId is set only by checkVipCardMoney, which this path never calls, so here it
            // holds only what the incoming record already had.
            db.AddInParam("vipcardId", hascard ? index.cardId : "-1");
            db.AddInParam("checkTime", DateTime.Now);
            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");
            db.AddInParam("Audit_explain", billNo);
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid);
            db.AddInParam("Ntotalmoney", index.money);
            db.AddInParam("UF5", billNo);
            #endregion
            // As in addABillIndex, a skipped insert yields no identity, and the caller treats a
            // result below 1 as a failure.
            int id = db.ExecSQLReturnObj(sql + endsql).ToInt32IfNull(0);
            return id;
        }
        /// <summary>
        /// 预收款单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addYSPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            // The top-up detail goes straight into PreBill with a plain parameterised insert
            // instead of the table-valued procedure used for receipts.
            string sql = @"INSERT INTO [dbo].[PreBill] 
                                (
	                                [BillNumberId],
	                                [BillType],
	                                [Comment],
	                                [AtypeId],
	                                [total],
	                                [STypeID],
	                                vipcardid, 
	                                NTotal,
	                                RelevanceBillId,
	                                ShowOrder,
	                                BrandarTypeId
                                ) VALUES (
                                    @BillNumberId,
	                                @BillType,
	                                @Comment,
	                                @AtypeId,
	                                @total,
	                                @STypeID,
	                                @vipcardid,
	                                @NTotal,
	                                @RelevanceBillId,
	                                @ShowOrder,
	                                @BrandarTypeId
                                )";
            bool hascard = !string.IsNullOrWhiteSpace(details.cardId);
            string Comment = "";
            if (details.bizNo != null && details.bizNo.Count > 0)
            {
                Comment = OrderImportUtil.SubOrderCommentLength("业务单号：" + details.bizNo.ToJoinString('、'), 255);
            }

            db.AddInParam("BillNumberId", indexId);
            db.AddInParam("BillType", YSBillType);
            db.AddInParam("Comment", Comment);
            // A card id on the payment switches the account to the card account 34, as in the
            // receipt detail.
            db.AddInParam("AtypeId", hascard ? VipCardAType : erpcfg.AtypeId);
            db.AddInParam("total", details.money);
            db.AddInParam("STypeID", erpcfg.STypeId);
            db.AddInParam("vipcardid", hascard ? details.cardId : "-1");
            db.AddInParam("NTotal", details.money);
            db.AddInParam("RelevanceBillId", 0);
            db.AddInParam("ShowOrder", 1);
            db.AddInParam("BrandarTypeId", "");
            // A false result from ExecSQL becomes the failure message, which makes the caller roll
            // back the header.
            if (!db.ExecSQL(sql))
            {
                return "插入明细失败";
            }
            return "";
        }
    }
}
