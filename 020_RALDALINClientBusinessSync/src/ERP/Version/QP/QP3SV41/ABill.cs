using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Business.Sync.ERP.Version.A8;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QP.QP3SV41
{
    /// <summary>
    /// 应收款单
    /// </summary>
    public class ABill : IABill
    {
        /// <summary>
        /// 销售收入单 ibilltype
        /// </summary>
        public const string ABillType = "4";

        /// <summary>
        /// 会员卡充值科目
        /// </summary>
        public const string VipCardAType = "34";
        /// <summary>
        /// 预收款单
        /// </summary>
        public const string YSBillType = "189";
        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            // Counters start at zero so an empty or null list returns a result with no successes
            // and no failures.
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            if (pays == null || pays.Count == 0)
            {
                return result;
            }

            // Each pay is imported on its own, so one failure never stops the rest of the batch.
            for (int i = 0, cnt = pays.Count; i < cnt; i++)
            {
                // The import runs under a mutex keyed by payNo, so the same pay cannot be imported
                // by two workers at once.
                MutexHelperPayAction addErpPayAction = new MutexHelperPayAction(this.addErpPay);
                var rs = MutexHelper.GetPayMutexExec(pays[i].payNo, addErpPayAction, cfg, JobbatchId, pays[i]);
                // The result follows addErpPay's codes: "1" means imported, "" means the bill
                // already exists, and anything else ("0") means failed.
                switch (rs)
                {
                    case "1": result.successCount++; break;
                    case "": result.existCount++; break;
                    default: result.failCount++; break;
                }

                // The callback reports an already existing bill as a success, since the pay is in
                // the database either way.
                if (importABillDG != null)
                {
                    try
                    {
                        // Exceptions from the callback are swallowed, so a failing callback never
                        // changes the counts or stops the loop.
                        bool isSucc = (rs == "1" || rs == "");
                        importABillDG(cfg, pays[i], isSucc);
                    }
                    catch { }
                }
            }

            return result;
        }
       /// <summary>
        /// 检查会员卡余额是否足够
        /// </summary>
        protected virtual string checkVipCardMoney(IDataBase db, PayListItemResult pay)
        {
            // An empty card number means the payment was not made by member card, so there is
            // nothing to check and no error.
            if (string.IsNullOrWhiteSpace(pay.cardNo))
            {
                return "";//非会员卡收款
            }
            // The balance still free on a card is its stored balance minus the receipt lines
            // already on draft sales bills (Billtype 4) posted to the card account 34. Those
            // drafts have not reduced czyemoney yet.
            string sql = @"select VipcardId,VipCardCode,BName,czyemoney,
                                isnull((select 
                                    sum(a.total) 
                                    from dbo.gatheringBill a 
                                    inner join dbo.billindex b on a.BillNumberId=b.BillNumberId and a.atypeid=34
                                    where  b.draft=1 and  a.vipcardid=vip.VipcardId and b.Billtype=4),0) 
                                as draftMoney 
                                from nVipCardSign vip 
                                where vipcardcode=@vipcardcode";
            db.AddInParam("vipcardcode", pay.cardNo);
            DataRow dr = db.GetDataRow(sql);
            if (dr == null)
            {
                return "会员卡[" + pay.cardNo + "]" + "不存在";
            }
            // Worked example: with a balance of 500, 120 in drafts and a payment of 400, the
            // result is 500 - 120 - 400 = -20, which is rejected. A payment of exactly 380 leaves
            // 0 and is accepted.
            decimal currMoney = dr["czyemoney"].ToDecimalIfNull() - dr["draftMoney"].ToDecimalIfNull() - pay.money.ToDecimalIfNull();  //卡余额-草稿单余额-当前收款单余额
            if (currMoney < 0)
            {
                return "会员卡[" + pay.cardNo + "]余额不足";
            }
            // cardId and cardMoney are set only on success. Later steps treat a non-empty cardId
            // as a card payment, and use it to pick account 34 and store the card balance.
            pay.cardId = dr["VipcardId"].ToString();
            pay.cardMoney = dr["czyemoney"].ToString();
            return "";
        }
    /// <param name="billType">4销售收入单</param>
    public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            // The code is trimmed and matched against both BillCode and explain. The insert writes
            // the same code into both columns, so either one finds a bill written here.
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode from BillIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType");
        }

        /// <summary>
        /// Returns "" when no BillAtype row matches, and the empty value is then written as is.
        /// </summary>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            var dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0)
                return "";
            else
                return dt.Rows[0]["AtypeId"].ToString();
        }
        /// <summary>
        /// Top-up pays are recognised by their business or pay name and go to the prepayment-bill
        /// path. Every other pay becomes a draft sales receipt bill (type 4).
        /// </summary>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            if (pay.bizTypeName == "预存款充值" || pay.payName == "预存款充值")
            {
                return addErpPayYSBill(cfg, JobbatchId, pay);
            }
            QCTABillLogDal logdal = new QCTABillLogDal();
            IDataBase dbFK;
            // All reads and writes for one pay share this connection and transaction. Every early
            // exit rolls back, so a failed pay leaves no partial bill.
            dbFK = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                dbFK.BeginTransaction();
                // pPay refers to the same object as pay, so the sign is removed on the caller's
                // pay too. For example, "-30.5" becomes "30.5", and the card check, header and
                // detail all use the positive amount.
                var pPay = pay;
                pPay.money = Math.Abs(pay.money.ToDecimalIfNull()).ToString();
                // The balance is checked only for pays named as prepaid-balance payments that
                // carry a card number. This runs after the amount is made positive, so a refund is
                // checked the same as a payment.
                if (pay.payName== "预存款支付" && !string.IsNullOrWhiteSpace(pay.cardNo))
                {
                    string msg = checkVipCardMoney(dbFK, pay);
                    if (!string.IsNullOrWhiteSpace(msg))
                    {
                        dbFK.RollbackTransaction();
                        logdal.addLog(cfg.shopID, JobbatchId, pay, msg, 2, "0"); //记录错误日志
                        return "0";
                    }
                }
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(dbFK, cfg);
                // Even without configuration, a bill that already exists is reported as existing
                // rather than failed, so a re-run does not log an error for an imported pay.
                if (erpcfg == null)
                {
                    string ordernumber = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID); //获取单号
                    var d = ExistsBill(dbFK, ordernumber, ABillType);
                    if (d != null && d.Rows.Count > 0)
                    {
                        dbFK.RollbackTransaction();
                        return "";
                    }
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0"); //记录错误日志
                    return "0";
                }

                // A receipt account is required, because the detail line posts to it when the pay
                // is not a card payment.
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0"); //记录错误日志
                    return "0";
                }

                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(dbFK, cfg.shopID, pay.userID);
                // GetOrderErpCfg runs before the customer check, so it receives btypeInfo even
                // when that is null.
                erpcfg = ABillImportUtil.GetOrderErpCfg(dbFK, erpcfg, btypeInfo, cfg, pay);
                // A pay whose shop user has no mapped customer is rejected and logged with the
                // user's name.
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0"); //记录错误日志
                    return "0";
                }

                int orderId = addABillIndex(dbFK, cfg, erpcfg, pPay);// 创建订单头
                // -1 means the bill code is already present. This counts as "already imported",
                // not as a failure, and nothing is logged.
                if (orderId == -1)
                {
                    dbFK.RollbackTransaction();
                    return "";//已经创建
                }
                else if (orderId < 1)
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0"); //记录错误日志
                    return "0";
                }
                var errmsgDetails = addPayDetail(dbFK, cfg, erpcfg, orderId, pPay, pay.createTime.ToDateTimeIfNull()); // 创建订单明细
                if (!string.IsNullOrEmpty(errmsgDetails))
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, errmsgDetails, 2, "0"); //记录错误日志
                    return "0";
                }
                // The pay-to-bill link is written in the same transaction, so a bill never exists
                // without its link.
                if (!new RaldalinABillDal().addRelation(dbFK, cfg.shopID, pay, ""))
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0"); //记录错误日志
                    return "0";
                }
                // The success log is written through dbFK inside the transaction, so it is kept
                // only if the commit succeeds. Failure logs are written after rollback without the
                // transaction, so they survive it.
                logdal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, "",dbFK); //记录成功日志
                dbFK.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception rolls back the whole pay and is logged with level 3, separate from
                // the level-2 validation failures.
                dbFK.RollbackTransaction();
                logdal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3, "0"); //记录失败日志
                return "0";
            }
            finally
            {
                // Runs on every exit, including early returns, after commit or rollback.
                dbFK.DestroyTransaction();
            }
        }

        /// <summary>
        /// 插入收款单主表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <param name="ErpOrderNo">系统导入的单号</param>
        /// <returns></returns>
        public virtual int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            // A passed-in code is used as is. Otherwise the code is derived from payNo and shop,
            // so the same pay always maps to the same bill code.
            string codeNoStr = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                codeNoStr = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID); //获取单号
            }
            // A bill with this code and type already present returns -1 before any insert.
            var d = ExistsBill(db, codeNoStr, ABillType);
            if (d != null && d.Rows.Count > 0)
            {
                return -1;
            }

            // The INSERT … SELECT maps values to the column list by position, not by alias. Any
            // column added to the list needs a value at the same place in the select. The NOT
            // EXISTS guard checks BillCode and UF5 again inside the statement.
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
            // The header id is read back in the same batch and becomes BillNumberId for the detail
            // line.
            sql += "select @@IDENTITY;";

            // The accounting period is read from the database at insert time, not from the pay
            // date.
            string PeriodStr = new Order().GetPeriod(db);

            string comment = ABillImportUtil.GetCommentStr(index, 255);

            string atypeid1Str = GetAtypeid(db, erpcfg.STypeId, ABillType);//0收入单 4销售收入单

            // True only when checkVipCardMoney ran and found the card, because it is the only
            // place that sets cardId.
            bool isvip = !string.IsNullOrWhiteSpace(index.cardId);
            // The received amount, the total and the native total are all the positive pay amount.
            db.AddInParam("totalinmoney", index.money);
            db.AddInParam("ntotalinmoney", index.money);
            db.AddInParam("atypeid", "");
            // The code is written to BillCode, explain, Audit_explain and UF5. The duplicate
            // checks match on BillCode, explain or UF5.
            db.AddInParam("BillCode", codeNoStr);
            // Only the date part is kept. The stored time of day comes from checkTime, the moment
            // of import.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", ABillType);
            db.AddInParam("Explain", codeNoStr);
            db.AddInParam("Comment", comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId2);//业务类型id原单位档案
            db.AddInParam("EtypeId", erpcfg.ETypeId); //个人档案id
            db.AddInParam("Ktypeid", "");
            db.AddInParam("STypeID", erpcfg.STypeId); //科目id(存在先进先出)
            db.AddInParam("Checke", erpcfg.EtypeId2);  //审核人 
            db.AddInParam("Period", PeriodStr); //会计区间
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            // Bills are created as drafts. Drafts are also what checkVipCardMoney subtracts from a
            // card's free balance.
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");//运费类型
            db.AddInParam("Tax", "0");

            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", ""); //物流单号

            db.AddInParam("totalmoney", index.money);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);

            db.AddInParam("totalqty", 0);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");

            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", isvip ? index.cardMoney : "0");
            // -1 marks a bill with no member card.
            db.AddInParam("vipcardId", isvip ? index.cardId : "-1");
            db.AddInParam("checkTime", DateTime.Now);

            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");

            db.AddInParam("Audit_explain", codeNoStr);//存账号
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);

            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid1Str);
            db.AddInParam("Ntotalmoney", index.money);
            db.AddInParam("UF5", codeNoStr);//用于关联订单

            return db.ExecSQLReturnObj(sql).ToInt32IfNull();
        }

        /// <summary>
        /// 插入收款单明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <param name="BillDate"></param>
        /// <returns></returns>
        public virtual string addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details, DateTime BillDate)
        {
            // Checked again here because the method is public and virtual and can be called
            // without addErpPay's checks.
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return "未配置收款科目信息";
            }
            // A DataTable passed as a table-valued parameter maps to the table type
            // TBType_Gathering by column position. The order and count of these columns must match
            // that type.
            DataTable dtentry = new DataTable();
            dtentry.Columns.Add("BillNumberId", typeof(string));
            dtentry.Columns.Add("AtypeId", typeof(string));
            dtentry.Columns.Add("Total", typeof(string));
            dtentry.Columns.Add("Comment", typeof(string));
            dtentry.Columns.Add("STypeID", typeof(string));
            dtentry.Columns.Add("vipcardid", typeof(string));

            dtentry.Columns.Add("ntotal", typeof(string));
            dtentry.Columns.Add("RelevanceBillId", typeof(string));
            dtentry.Columns.Add("ShowOrder", typeof(string));

            dtentry.Columns.Add("brandartypeid", typeof(string));

            dtentry.Columns.Add("preferencemoney", typeof(string));
            dtentry.Columns.Add("npreferencemoney", typeof(string));

            bool isvip = !string.IsNullOrWhiteSpace(details.cardId);
            DataRow dr = dtentry.NewRow();
            dr["BillNumberId"] = indexId;
            // Card payments always post to the card account 34 instead of the configured receipt
            // account. This is the account checkVipCardMoney sums over.
            dr["AtypeId"] =  isvip ? VipCardAType : erpcfg.AtypeId;
            dr["Total"] = details.money;
            // The business numbers are joined with "、" and cut to 255 characters. With none, the
            // comment is an empty string, not null.
            if (details.bizNo!=null&&details.bizNo.Count>0)
            {
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength("业务单号：" + details.bizNo.ToJoinString('、'), 255);
            }
            else
            {
                dr["Comment"] = "";
            }
            
            dr["STypeID"] = erpcfg.STypeId; //科目id

            dr["vipcardid"] = isvip ? details.cardId : "-1";
            dr["ntotal"] = details.money;
            dr["RelevanceBillId"] = "0";
            dr["ShowOrder"] = "1";
            dr["brandartypeid"] = "";

            dr["preferencemoney"] = "0";
            dr["npreferencemoney"] = "0";

            dtentry.Rows.Add(dr);

          
            // Exactly one detail row is sent for each pay, and its amount is the same as the
            // header total.
            db.AddInParam("details", SqlDbType.Structured, "TBType_Gathering", dtentry);
            db.AddReturnParam();
            db.ExecProc("Gp_InsertGatheringBillDT");
            // The procedure reports failure through a non-zero return value, not an exception. The
            // caller then rolls back the header.
            if (db.GetReturnValue<int>() != 0)
            {
                return "插入明细失败";
            }

            return "";
        }
        /// <summary>
        /// Follows the same steps and exit codes as addErpPay, but writes a prepayment bill (type
        /// 189) and skips the card balance check.
        /// </summary>
        public virtual string addErpPayYSBill(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            QCTABillLogDal logdal = new QCTABillLogDal();
            IDataBase dbFK;
            dbFK = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                dbFK.BeginTransaction();
                var pPay = pay;
                // As in addErpPay, this also changes pay itself, because pPay is the same object.
                pPay.money = Math.Abs(pay.money.ToDecimalIfNull()).ToString();

                
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(dbFK, cfg);
                if (erpcfg == null)
                {
                    string ordernumber = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID); //获取单号
                    var d = ExistsBill(dbFK, ordernumber, ABillType);
                    if (d != null && d.Rows.Count > 0)
                    {
                        dbFK.RollbackTransaction();
                        return "";
                    }
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0"); //记录错误日志
                    return "0";
                }

                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0"); //记录错误日志
                    return "0";
                }

                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(dbFK, cfg.shopID, pay.userID);
                erpcfg = ABillImportUtil.GetOrderErpCfg(dbFK, erpcfg, btypeInfo, cfg, pay);
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0"); //记录错误日志
                    return "0";
                }

                // -1 means a prepayment bill with this code already exists.
                int orderId = addYSABillIndex(dbFK, cfg, erpcfg, pPay);// 创建订单头
                if (orderId == -1)
                {
                    dbFK.RollbackTransaction();
                    return "";//已经创建
                }
                else if (orderId < 1)
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "预收款单导入失败", 2, "0"); //记录错误日志
                    return "0";
                }
                var errmsgDetails = addYSPayDetail(dbFK, cfg, erpcfg, orderId, pPay, pay.createTime.ToDateTimeIfNull()); // 创建订单明细
                if (!string.IsNullOrEmpty(errmsgDetails))
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, errmsgDetails, 2, "0"); //记录错误日志
                    return "0";
                }
                if (!new RaldalinABillDal().addRelation(dbFK, cfg.shopID, pay, ""))
                {
                    dbFK.RollbackTransaction();
                    logdal.addLog(cfg.shopID, JobbatchId, pay, "预收款单导入失败", 2, "0"); //记录错误日志
                    return "0";
                }
                logdal.addLog(cfg.shopID, JobbatchId, pay, "导入预收款单成功", 1, "", dbFK); //记录成功日志
                dbFK.CommitTransaction();
                return "1";
            }
            catch (Exception ex)
            {
                dbFK.RollbackTransaction();
                logdal.addLog(cfg.shopID, JobbatchId, pay, "导入预收款单引发异常:" + ex.Message, 3, "0"); //记录失败日志
                return "0";
            }
            finally
            {
                dbFK.DestroyTransaction();
            }
        }
        /// <summary>
        /// Same header layout as addABillIndex, with three more columns at the end. The values are
        /// matched by position in the same way.
        /// </summary>
        protected virtual int addYSABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            string codeNoStr = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                codeNoStr = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID); //获取单号
            }
            // Duplicates are checked against prepayment bills (type 189) only.
            var d = ExistsBill(db, codeNoStr, YSBillType);
            if (d != null && d.Rows.Count > 0)
            {
                return -1;
            }

            string sql = @"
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
                                0 as allowinvoicing,0 as FeeDeductType,'" + DateTime.Now.ToString("HH:mm:ss") + @"' as BillTime)a
                        where Not EXISTS(select billcode from BillIndex where (BillCode=@Billcode or UF5=@UF5) and BillType=@billtype);";
            sql += "select @@IDENTITY;";

            string PeriodStr = new Order().GetPeriod(db);

            string comment = ABillImportUtil.GetCommentStr(index, 255);

            // The secondary account is looked up under the sales receipt type 4, not the
            // prepayment type.
            string atypeid1Str = GetAtypeid(db, erpcfg.STypeId, ABillType);//0收入单 4销售收入单

            bool isvip = !string.IsNullOrWhiteSpace(index.cardId);
            // Received amounts are 0 on a prepayment bill, and only the totals carry the pay
            // amount.
            db.AddInParam("totalinmoney", 0);
            db.AddInParam("ntotalinmoney", 0);
            db.AddInParam("atypeid", "");
            db.AddInParam("BillCode", codeNoStr);
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd"));
            db.AddInParam("BillType", YSBillType);
            db.AddInParam("Explain", codeNoStr);
            db.AddInParam("Comment", comment);
            db.AddInParam("BtypeId", erpcfg.BTypeId2);//业务类型id原单位档案
            db.AddInParam("EtypeId", erpcfg.ETypeId); //个人档案id
            db.AddInParam("Ktypeid", "");
            db.AddInParam("STypeID", erpcfg.STypeId); //科目id(存在先进先出)
            db.AddInParam("Checke", erpcfg.EtypeId2);  //审核人 
            db.AddInParam("Period", PeriodStr); //会计区间
            db.AddInParam("RedWord", "0");
            db.AddInParam("DtypeId", erpcfg.DTypeId);
            db.AddInParam("draft", true);
            db.AddInParam("TEL", "");
            db.AddInParam("PackWay", "");//运费类型
            db.AddInParam("Tax", "0");

            db.AddInParam("OrderId", 0);
            db.AddInParam("waybillcode", ""); //物流单号

            db.AddInParam("totalmoney", index.money);
            db.AddInParam("preferencemoney", 0);
            db.AddInParam("NPreferenceMoney", 0);

            db.AddInParam("totalqty", 0);
            db.AddInParam("ifcheck", "f");
            db.AddInParam("ptypeid", "");
            db.AddInParam("ktypeid2", "");

            db.AddInParam("ktypeid3", "");
            db.AddInParam("vipCZMoney", isvip ? index.cardMoney : "0");
            db.AddInParam("vipcardId", isvip ? index.cardId : "-1");
            db.AddInParam("checkTime", DateTime.Now);

            db.AddInParam("IfAudit", "");
            db.AddInParam("Assessor", "");

            db.AddInParam("Audit_explain", codeNoStr);//存账号
            db.AddInParam("OtherInOutType", "-1");
            db.AddInParam("CID", 1);
            
            db.AddInParam("DealBTypeID", erpcfg.BTypeId);
            db.AddInParam("atypeid1", atypeid1Str);
            db.AddInParam("Ntotalmoney", index.money);
            db.AddInParam("UF5", codeNoStr);//用于关联订单

            return db.ExecSQLReturnObj(sql).ToInt32IfNull();
        }

        /// <summary>
        /// 插入收款单明细
        /// </summary>
        /// <param name="db"></param>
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
            // The column order must match the table type TBType_Pre. Unlike the receipt detail,
            // this table has a BillType column and no discount columns.
            DataTable dtentry = new DataTable();

            dtentry.Columns.Add("BillNumberId", typeof(string));
            dtentry.Columns.Add("BillType", typeof(string));
            dtentry.Columns.Add("AtypeId", typeof(string));
            dtentry.Columns.Add("Total", typeof(string));
            dtentry.Columns.Add("Comment", typeof(string));
            dtentry.Columns.Add("STypeID", typeof(string));
            dtentry.Columns.Add("vipcardid", typeof(string));
            dtentry.Columns.Add("ntotal", typeof(string));
            dtentry.Columns.Add("RelevanceBillId", typeof(string));
            dtentry.Columns.Add("ShowOrder", typeof(string));
            dtentry.Columns.Add("BrandarTypeId", typeof(string));

            bool isvip = !string.IsNullOrWhiteSpace(details.cardId);
            DataRow dr = dtentry.NewRow();
            dr["BillNumberId"] = indexId;
            dr["BillType"] = YSBillType;
            dr["AtypeId"] = isvip ? VipCardAType : erpcfg.AtypeId;
            dr["Total"] = details.money;
            if (details.bizNo != null && details.bizNo.Count > 0)
            {
                dr["Comment"] = OrderImportUtil.SubOrderCommentLength("业务单号：" + details.bizNo.ToJoinString('、'), 255);
            }
            else
            {
                dr["Comment"] = "";
            }

            dr["STypeID"] = erpcfg.STypeId; //科目id
            dr["vipcardid"] = isvip ? details.cardId : "-1";
            dr["ntotal"] = details.money;
            dr["RelevanceBillId"] = "0";
            dr["ShowOrder"] = "1";
            // DataTable column lookup ignores case, so this fills the BrandarTypeId column.
            dr["brandartypeid"] = "";
            dtentry.Rows.Add(dr);


            // One row is sent, and a non-zero return value from GP_InsertPreBillDT means the
            // detail failed.
            db.AddInParam("details", SqlDbType.Structured, "TBType_Pre", dtentry);
            db.AddReturnParam();
            db.ExecProc("GP_InsertPreBillDT");
            if (db.GetReturnValue<int>() != 0)
            {
                return "插入明细失败";
            }

            return "";
        }
    }
}
