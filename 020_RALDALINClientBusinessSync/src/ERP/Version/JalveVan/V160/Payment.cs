/*
 * Imports shop payment records into the ERP as receive-payment vouchers through the SDK.
 * ImportPayment and ImportPaymentByLog both pass single records to addErpPayment. That method
 * checks for an existing voucher and resolves the account subject, customer, bank account,
 * settlement style and operator. It then sends the voucher and records the shop-to-ERP relation,
 * all inside one database transaction. Every outcome except a duplicate is written to the payment
 * log: status 1 for success, 2 for a handled failure and 3 for an exception. A bank account that
 * is not found in AA_BankAccount is created through the SDK before the voucher is sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.SDK;
using RALDALIN.SDK.JalveVan;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    public class Payment : Interface.IPayment
    {
        public const string PaymentBillType = "34";

        /// <summary>
        /// Replays one logged payment. The log supplies the payNo, the shop API is queried for the
        /// current record, and only the first match is imported, with batch id 0. Returns "0" on
        /// success and a message otherwise; the log state is updated only after a successful
        /// import.
        /// </summary>
        public override string ImportPaymentByLog(RaldalinConfig cfg, int logId)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            var logDb = new RALDALIN.RALDALINPaymentLogDal();
            var log = logDb.GetModel(db, logId, cfg.shopID);
            if (log == null) { return "日志不存在"; }

            var qApi = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> query = new Dictionary<string, string>();
            query["payNo"] = log.payNo;
            var result = qApi.PaymentGetList(query);
            if (result == null || result.code != 0 || result.result.pays == null || result.result.pays.Count == 0) { return "商城付款单已不存在"; }
            var rstbll = addErpPayment(cfg, 0, result.result.pays[0]);
            if (!rstbll.success) { return rstbll.message; }
            logDb.UpdateState(db, logId, (int)StatusType.根据日志完成, log.payNo, cfg.shopID.ToString());
            return "0";
        }


        /// <summary>
        /// 导入付款单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="Payments"></param>
        /// <returns></returns>
        public override ImportOrderResult ImportPayment(RaldalinConfig cfg, int JobbatchId, List<PaymentsListItemResult> Payments)
        {
            ImportOrderResult rst = new ImportOrderResult();
            rst.successCount = 0;
            rst.failCount = 0;
            // A null or empty list returns the result without touching the database or any
            // counter.
            if (Payments == null || Payments.Count == 0) { return rst; }
            for (int i = 0, ic = Payments.Count; i < ic; i++)
            {
                var result = addErpPayment(cfg, JobbatchId, Payments[i]);
                // Code 1 means the payment was imported and 2 means its voucher already existed;
                // any other code counts as a failure. callEvent runs for every record, whatever
                // the outcome.
                switch (result.code)
                {
                    case 1: rst.successCount++; break;
                    case 2: rst.existCount++; break;
                    default:
                        rst.failCount++; break;
                }
                callEvent(cfg, Payments[i], result);
            }
            return rst;
        }


        /// <summary>
        /// 添加付款单到erp
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="JobbatchId"></param>
        /// <param name="pay"></param>
        /// <returns></returns>
        public virtual AddErpPaymentBillResult addErpPayment(RaldalinConfig cfg, int JobbatchId, PaymentsListItemResult pay)
        {
            var dealresult = new AddErpPaymentBillResult();
            var logDb = new RALDALIN.RALDALINPaymentLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                var sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID);
                // The SDK is obtained before this point, and everything after it runs in one
                // transaction. Each early return rolls the transaction back, and the finally block
                // releases it on every path.
                db.BeginTransaction();
                //获取配置信息
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // billCode is sent as the voucher Code. ExistsBill matches on Code or
                // ExternalCode, so a record that was already imported returns code 2 and writes no
                // log entry.
                string billCode = OrderImportUtil.getPaymentNumber(pay.payNo, cfg.shopID);
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    logDb.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return dealresult;
                }
                //检测订单是否已经存在 
                var dtBill = ExistsBill(db, billCode);
                if (dtBill != null && dtBill.Rows.Count > 0)
                {
                    db.RollbackTransaction();
                    dealresult.code = 2;
                    return dealresult;
                }
                //获取付款方式对应的科目
                var atypeId = cfg.ExtInfo.FirstOrDefault(e => e.KeyWord == EnumIdentification.付款科目.ToString())?.KeyValue;
                // The account subject comes from the shop's extended settings and is copied onto
                // erpcfg. Without it the method rolls back and sends nothing.
                erpcfg.AtypeId = atypeId;
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    dealresult.message = "未配置付款科目信息";
                    logDb.addLog(cfg.shopID, JobbatchId, pay, dealresult.message, 2, "0");
                    return dealresult;
                }
                var btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    db.RollbackTransaction();
                    dealresult.message = "客户[" + pay.userName + "]未设置客户对应关系";
                    logDb.addLog(cfg.shopID, JobbatchId, pay, dealresult.message, 2, "0");
                    return dealresult;
                }
                //银行账号
                string strBankNo = "select ac.code aUserCode, ac.name aFullname from AA_BankAccount ac where  ac.code = @code";
                db.AddInParam("code", pay.bankNo);
                // The type name is worked out from payMannerID before the lookup, because it is
                // needed only if the account has to be created.
                string strBankNoTypeName = GetBankNoTypeName(pay.payMannerID);
                AtypeModel bankNoAccInfor = db.GetEntity<AtypeModel>(strBankNo);
                // When the bank account is missing it is created through the SDK and then read
                // again, so bankNoAccInfor is available when AccountName is built below.
                if (bankNoAccInfor == null)
                {
                    //没有该银行账号信息，需要新增
                    GetBankAccount(cfg, pay, db, strBankNoTypeName);
                    // The code parameter is added again before the repeat query, following the
                    // one-AddInParam-per-query pattern used throughout. If the account is still
                    // null after this, reading aFullname below throws, and the catch block logs
                    // status 3.
                    db.AddInParam("code", pay.bankNo);
                    bankNoAccInfor = db.GetEntity<AtypeModel>(strBankNo);
                }
                //获取结算方式
                string sqlJsfs = "select ss.code From AA_SettleStyle ss join raldalin_sys_data.dbo.RaldalinAtypeRelations r on r.ErpAID = ss.id where r.EcShopAID=@payMannerID";
                // The settlement style is found through the relation table that links the shop's
                // payment manner id to an AA_SettleStyle row. This is the same mapping that
                // GetList in AType exposes.
                db.AddInParam("payMannerID", pay.payMannerID);
                string settleStyle = db.GetString(sqlJsfs);
                // Any single AA_Person row supplies the operator code. erpcfg.ETypeId is used only
                // when the table is empty.
                var erpPerson = db.GetDataRow("select top 1 * from AA_Person ");
                //付款日期使用支付时间
                string billDate = pay.createTime;
                // A payment without createTime is dated today, in yyyy-MM-dd form.
                if (billDate == null)
                {
                    billDate = DateTime.Now.ToString("yyyy-MM-dd");
                }
                var json = new
                {
                    dto = new
                    {
                        date = billDate,
                        Code = billCode,
                        Partner = new { Code = btypeInfo.BUserCode, Name = btypeInfo.BFullName },
                        Operator = new { Code = erpPerson == null ? erpcfg.ETypeId : erpPerson["code"].ToString() },
                        collection = false,
                        businesstype = new { Code = "46" },
                        memo = pay.remark,
                        vouchers = new[]
                        {
                            new
                            {
                                SettleStyle = new { Code = settleStyle },
                                AccountName = new { Name = bankNoAccInfor.aFullname },
                                Amount = pay.money.ToDecimalIfNull(0)
                            }
                        },
                        ReceBillDetails = new List<object>()
                    }
                }.GetJsonByObj();
                string retjson = sdk.ReceiveVoucherCreate(json);
                // A response that contains "message" is treated as an error, and its raw text goes
                // into the log message.
                if (retjson.Contains("message"))
                {
                    //报错信息
                    db.RollbackTransaction();
                    dealresult.message = "付款单导入失败：" + retjson;
                    logDb.addLog(cfg.shopID, JobbatchId, pay, dealresult.message, 2, "0");
                    return dealresult;
                }
                // The response is read as a list, and the Code of its first element is stored as
                // the ERP side of the payment relation.
                var response = retjson.ParseFormJson<List<ReceiveVoucherResult>>();

                if (!new RALDALIN.RaldalinPaymentDal().addRelation(db, cfg.shopID, pay, response[0].Code))
                {
                    // The voucher has already been created through the SDK at this point, so this
                    // rollback discards only the local database work.
                    db.RollbackTransaction();
                    dealresult.message = "付款单导入失败";
                    logDb.addLog(cfg.shopID, JobbatchId, pay, dealresult.message, 2, "0");
                    return dealresult;
                }
                dealresult.message = "导入付款单成功";
                // The success log is written through db, so it joins the transaction committed on
                // the next line. Code 1 is set only after the commit.
                logDb.addLog(cfg.shopID, JobbatchId, pay, dealresult.message, 1, "", db);
                db.CommitTransaction();
                dealresult.code = 1;
                return dealresult;
            }
            catch (Exception ex)
            {
                // Any exception from the SDK, the queries or JSON parsing ends here: the
                // transaction is rolled back and the error is logged with status 3.
                db.RollbackTransaction();
                dealresult.message = "导入付款单引发异常:" + ex.Message;
                logDb.addLog(cfg.shopID, JobbatchId, pay, dealresult.message, 3, "0");
                return dealresult;
            }
            finally
            {
                db.DestroyTransaction();
            }
        }

        /// <summary>
        /// Creates the ERP bank account named by pay.bankNo through the SDK. Only the bank type
        /// name adds an AccountGrouping named after bankNo. The caller confirms the outcome by
        /// reading AA_BankAccount again.
        /// </summary>
        private static void GetBankAccount(RaldalinConfig cfg, PaymentsListItemResult pay, IDataBase db, string typeNoName)
        {
            JalveVanSDK2 sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID, false);
            String retjosn;
            if (typeNoName == "银行")
            {
                retjosn = new
                {
                    dto = new
                    {
                        Code = pay.bankNo,
                        AccountName = pay.bankName,
                        AccountType = new { Name = typeNoName },
                        AccountGrouping = new { Name = pay.bankNo },
                        Account = pay.bankNo
                    },
                }.GetJsonByObj();
            }
            else
            {
                retjosn = new
                {
                    dto = new
                    {
                        Code = pay.bankNo,
                        AccountName = pay.bankName,
                        AccountType = new { Name = typeNoName },
                        Account = pay.bankNo
                    },
                }.GetJsonByObj();
            }
            sdk.BankAccountCreate(retjosn);
        }
        /// <summary>
        /// Maps the shop settlement type id to the account type name used when creating a bank
        /// account. An unknown or null id gets the same name as "1". For example, "4" yields the
        /// name that GetBankAccount treats as a bank, so the new account gets an AccountGrouping.
        /// </summary>
        private string GetBankNoTypeName(string settlementTypeID)//1现金，（2-6银行），（7-9 其他），10 微信，11支付宝，12在线支付
        {
            switch (settlementTypeID)
            {
                case "1":
                    return "现金";
                case "2":
                case "3":
                case "4":
                case "5":
                case "6":
                    return "银行";
                case "7":
                case "8":
                case "9":
                    return "其他";
                case "10":
                    return "微信支付";
                case "11":
                    return "支付宝";
                case "12":
                    return "在线支付";
                default:
                    return "现金";
            }
        }

        /// <summary>
        /// 检测订单是否存在
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billCode"></param>
        /// <returns></returns>
        public virtual DataTable ExistsBill(IDataBase db, string billCode)
        {
            // Matches either the voucher Code or its ExternalCode, so the voucher is found
            // whichever field holds billCode. A returned table with rows means the voucher exists.
            db.AddInParam("billcode", billCode);
            string sql = "select top 1 id, voucherCode number from ARAP_ReceivePayment where Code=@billcode or ExternalCode=@billcode ";//定位一个单据 
            return db.GetDataTable(sql);
        }
    }
}
