/*
 * Imports shop payment records into the ERP as receive vouchers. ImportPay walks the list and
 * hands each payment to MutexHelper.GetPayMutexExec, keyed by pay number and with addErpPay as the
 * delegate. It tallies the returned status string and notifies the optional importABillDG
 * callback. addErpPay runs inside one database transaction: it rejects payments already present,
 * checks the config, the receipt account and the customer mapping, finds or creates the bank
 * account, posts the voucher through the SDK and saves the relation before committing. Apart from
 * already-existing payments, each outcome is logged through QCTABillLogDal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using RALDALIN.SDK.JalveVan;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V160
{
    /// <summary>
    /// 收款单接口
    /// </summary>
    public class ABill : IABill
    {
        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            var result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns the result with zero success and fail counts and calls
            // nothing else.
            if (pays == null || pays.Count == 0)
            {
                return result;
            }
            for (int i = 0, count = pays.Count; i < count; i++)
            {
                var payAction = new MutexHelperPayAction(addErpPay);
                // addErpPay is passed as a delegate with the pay number, config, batch id and
                // payment; the status string that comes back drives the tally below.
                var sync_result = MutexHelper.GetPayMutexExec(pays[i].payNo, payAction, cfg, JobbatchId, pays[i]);
                // '1' counts as success and '2' as already existing; any other value, including
                // '0' and an empty string, counts as failure.
                switch (sync_result)
                {
                    case "1":
                        result.successCount++;
                        break;
                    case "2":
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }
                if (importABillDG != null)
                {
                    // Exceptions thrown by the callback are swallowed, so the loop goes on with
                    // the next payment.
                    try
                    {
                        // For the callback, success means '1' or an empty string, so an
                        // already-existing payment ('2') is reported as not successful.
                        bool isSuccess = sync_result == "1" || sync_result == "";
                        importABillDG.Invoke(cfg, pays[i], isSuccess);
                    }
                    catch
                    {
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 导入收款单
        /// </summary>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            // Returns '1' when the voucher is created and its relation saved, and '2' when the pay
            // number already matches a receive voucher. Every other outcome returns '0', including
            // exceptions caught below.
            AddErpCollectionBillResult syncresult = new AddErpCollectionBillResult();
            QCTABillLogDal quctabill = new QCTABillLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                var sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID, false);
                // The transaction starts before any check, so each early return below rolls it
                // back first; the finally block destroys it on every path.
                db.BeginTransaction();
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                // The pay number is both the duplicate-check key and the voucher's ExternalCode.
                var businessPrefix = pay.payNo;

                // A payment already in the ERP counts as existing, with or without a config.
                var exists = ExistsBill(db, businessPrefix);
                if (exists != null && exists.Rows.Count != 0)
                {
                    db.RollbackTransaction();
                    return "2";
                }
                if (erpcfg == null)
                {
                    db.RollbackTransaction();
                    quctabill.addLog(cfg.shopID, JobbatchId, pay, @"基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }

                // The receipt account comes from the shop's extension settings under the ABill
                // keyword, not from the ERP config, and must be non-empty to continue.
                erpcfg.AtypeId = cfg.ExtInfo.FirstOrDefault(e => e.KeyWord == EnumIdentification.ABill.ToString())?.KeyValue;
                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    db.RollbackTransaction();
                    syncresult.message = "未配置收款科目信息";
                    quctabill.addLog(cfg.shopID, JobbatchId, pay, syncresult.message, 2, "0", null);
                    return "0";
                }

                // The shop user id must map to an ERP customer with a BtypeID; that customer's
                // code and name become the voucher's Partner.
                var btypeinfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                if (btypeinfo == null || string.IsNullOrEmpty(btypeinfo.BtypeID))
                {
                    db.RollbackTransaction();
                    syncresult.message = "客户[" + pay.userName + "]未设置客户对应关系";
                    quctabill.addLog(cfg.shopID, JobbatchId, pay, syncresult.message, 2, "0", null);
                    return "0";
                }

                // The bank account is looked up by the payment's bank number; if it is absent, it
                // is created through the SDK and queried again.
                var getAccountType = "select ac.code aUserCode, ac.name aFullname from AA_BankAccount ac where  ac.code = @code";
                db.AddInParam("code", pay.bankNo);
                // The category name chosen here only matters when the account has to be created.
                var type = GetBankNoTypeName(pay.payMannerID);
                var ainfo = db.GetEntity<AtypeModel>(getAccountType);
                // If the account is still missing after creation, ainfo stays null and reading
                // ainfo.aFullname below throws. That lands in the catch block as a level-3 log and
                // '0'.
                if (ainfo == null)
                {
                    GetBankAccount(cfg, pay, db, type);
                    db.AddInParam("code", pay.bankNo);
                    ainfo = db.GetEntity<AtypeModel>(getAccountType);
                }

                // The settle style is found through the relation table that maps the shop's pay
                // manner id to an ERP settle style id.
                var getSettleStyle = "select ss.code From AA_SettleStyle ss join raldalin_sys_data.dbo.RaldalinAtypeRelations r on r.ErpAID = ss.id where r.EcShopAID=@EcShopAID";
                db.AddInParam("EcShopAID", pay.payMannerID);
                var settleCode = db.GetString(getSettleStyle);
                // The first AA_Person row supplies the clerk code; with no rows, the config's
                // ETypeId is used instead.
                var person = db.GetDataRow("select top 1 * from AA_Person ");
                // A payment with no createTime is dated today, formatted yyyy-MM-dd.
                var voucherDate = pay.createTime ?? DateTime.Now.ToString("yyyy-MM-dd");

                var addpayparam = new
                {
                    dto = new
                    {
                        VoucherDate = voucherDate,
                        ExternalCode = businessPrefix,
                        Partner = new { Code = btypeinfo.BUserCode, Name = btypeinfo.BFullName },
                        Clerk = new { Code = person == null ? erpcfg.ETypeId : person["code"].ToString() },
                        IsReceiveFlag = true,
                        BusiType = new { Code = "45" },
                        Memo = pay.remark,
                        ArapMultiSettleDetails = new[]
                        {
                            new
                            {
                                // A single settlement detail carries the whole payment amount, and
                                // VoucherDetails is sent empty.
                                SettleStyle = new { Code = settleCode },
                                BankAccount = new { Name = ainfo.aFullname },
                                OrigAmount = pay.money.ToDecimalIfNull()
                            }
                        },
                        VoucherDetails = new List<object>()
                    }
                };
                var jsonaddpay = addpayparam.GetJsonByObj();
                var sync_result = sdk.ReceiveVoucherCreate(jsonaddpay);
                // Any response containing the text 'message' is treated as an error, and the raw
                // response goes into the log.
                if (sync_result.Contains("message"))
                {
                    db.RollbackTransaction();
                    syncresult.message = "收款单导入失败：" + sync_result;
                    quctabill.addLog(cfg.shopID, JobbatchId, pay, syncresult.message, 2, "0", null);
                    return "0";
                }
                // Only the first returned voucher's Code is stored as the relation.
                var addPayResult = sync_result.ParseFormJson<List<ReceiveVoucherResult>>();
                if (!new RaldalinABillDal().addRelation(db, cfg.shopID, pay, addPayResult[0].Code))
                {
                    db.RollbackTransaction();
                    syncresult.message = "收款单导入失败";
                    quctabill.addLog(cfg.shopID, JobbatchId, pay, syncresult.message, 2, "0", null);
                    return "0";
                }

                syncresult.message = "导入收款单成功";
                // The success log is written with db, inside the same transaction before commit;
                // failure logs pass null instead.
                quctabill.addLog(cfg.shopID, JobbatchId, pay, syncresult.message, 1, "", db);
                db.CommitTransaction();
                syncresult.code = 1;
                return "1";
            }
            catch (Exception err)
            {
                // The exception path rolls back, logs with level 3 and falls through to return
                // '0'.
                db.RollbackTransaction();
                syncresult.message = "导入收款单引发异常:" + err.Message;
                //异常写异常日志
                quctabill.addLog(cfg.shopID, JobbatchId, pay, syncresult.message, 3, "0", null);
            }
            finally
            {
                db.DestroyTransaction();
            }

            return "0";
        }

        /// <summary>
        /// 创建银行账号
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="pay"></param>
        private static void GetBankAccount(RaldalinConfig cfg, PayListItemResult pay, IDataBase db, string typeNoName)
        {
            var sdk = RaldalinConfigHelper.GetSDK(db, cfg.shopID, false);
            // For category 银行, the account name is bank name plus number (bankName 'ABC' with
            // bankNo '6222' gives 'ABC-6222') and the bank is set. Otherwise the name is just
            // bankName.
            string param;
            if (typeNoName == "银行")
            {
                param = new
                {
                    dto = new
                    {
                        Code = pay.bankNo,
                        Name = pay.bankName + "-" + pay.bankNo,
                        AccountCategory = new { Name = typeNoName },
                        Bank = new { BankName = pay.bankName },
                        AccountCode = pay.bankNo
                    }
                }.GetJsonByObj();
            }
            else
            {
                param = new
                {
                    dto = new
                    {
                        Code = pay.bankNo,
                        Name = pay.bankName,
                        AccountCategory = new { Name = typeNoName },
                        AccountCode = pay.bankNo
                    }
                }.GetJsonByObj();
            }
            // The SDK response is ignored here; the caller's second lookup decides whether the
            // account now exists.
            sdk.BankAccountCreate(param);
        }

        /// <summary>
        /// 通过类型获取科目相应的类型名称
        /// </summary>
        /// <param name="settlementTypeID"></param>
        /// 1、现金 2、支票 3、电汇 4、信汇 5、承兑 6、贷记卡 7、借记卡 8、支票 9、其他
        /// <returns></returns>
        private string GetBankNoTypeName(string settlementTypeID)
        {
            // Codes '2' to '6' give 银行, '7' to '9' give 其他, and '10' to '12' give their own names.
            // '1', null and any unlisted code fall back to 现金, e.g. '4' gives 银行 and '13' gives
            // 现金.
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
        /// Matches either the voucher code or ExternalCode and returns at most one row; a non-empty
        /// table means the bill exists.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode)
        {
            db.AddInParam("billcode", billCode);
            return db.GetDataTable("select top 1 id, voucherCode number from ARAP_ReceivePayment where code=@billcode or ExternalCode=@billcode ");
        }
    }
}
