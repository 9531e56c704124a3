/*
 * Turns one payment record into a receipt bill in the ERP through the SDK's SaleReceiptAdd call,
 * overriding addErpPay of the CMSQIIV210 ABill. It checks the ERP settings and skips payments
 * whose generated bill number already exists. It then resolves the settlement account and the
 * customer mapping, builds a single-line receipt and, once the ERP accepts it, records the payment
 * relation. It returns "1" on success, "" when the bill already exists, and "0" on every logged
 * failure, including exceptions, with addLog status 1 for success, 2 for rejected input or API
 * failure and 3 for exceptions.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215
{
    /// <summary>
    /// 收款单导入
    /// </summary>
    public class ABill : Version.CM.CMSQIIV210.ABill
    {
        public override string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            var log = new QCTABillLogDal();


            // The database handle is chosen per shop by shopID and is passed to every lookup and
            // to the relation write below.
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            try
            {
                //寻找钱款-结算方式跟ERP科目的配置关系
                var erpcfg = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (erpcfg == null)
                {
                    log.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }

                //检查订单是否重复下载
                string billno = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);

                // The duplicate test uses bill type "4" and the same billno that later becomes
                // both number and userdefined03, so a payment already imported returns "" without
                // any log entry.
                var result = ExistsBill(db, billno, "4");
                if (result != null && result.Rows.Count != 0)
                    return "";

                AtypeModel atype = null;
                // The account lookup only runs when an MGT46 ext entry with a non-empty value
                // exists; otherwise atype stays null and the check below stops the import with
                // "0".
                var extAtypeCfg = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.MGT46.ToString());

                if (extAtypeCfg != null && !string.IsNullOrEmpty(extAtypeCfg.KeyValue))
                {
                    //重新获取结算科目（将订单上的付款方式配置到对应商店）
                    var atypeInterface = SyncFactory.GetAtype(cfg.shopID.ToString());
                    // A payment manner ID takes priority over the pay name; if neither maps to a
                    // shop-specific account, the MGT46 value itself is used as the account id.
                    if (!string.IsNullOrEmpty(pay.payMannerID))
                    {
                        atype = atypeInterface.GetAtypeByEcshopPayId(db, cfg.shopID, pay.payMannerID);
                    }
                    else
                    {
                        atype = atypeInterface.GetAtypeByEcshopPayName(db, cfg.shopID, pay.payName);
                    }
                    if (atype == null)
                    {
                        atype = atypeInterface.GetAtypeById(db, extAtypeCfg.KeyValue);
                    }
                }

                //检验结算科目是否填写
                if (string.IsNullOrEmpty(erpcfg.AtypeId) || atype == null)
                {
                    log.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0");
                    return "0";
                }

                //寻找客户-往来单位的配置关系
                var btype = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID); ;

                //获取配置信息
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, btype, cfg, pay);

                // Passing this check guarantees btype is non-null for busercode and bfullname
                // below, just as the earlier check guarantees atype for the detail line.
                if (btype == null || string.IsNullOrEmpty(btype.BtypeID))
                {
                    log.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0");
                    return "0";
                }

                //获取详细数据
                RENMETRAApiHelper helper = new RENMETRAApiHelper();
                var input = helper.GetCMSQSDK(db, cfg);

                //处理备注
                var memo = ABillImportUtil.GetCommentStr(pay, 255);
                memo = OrderImportUtil.SubOrderCommentLength(memo, 250);

                //保存订单
                var createtime = pay.payTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                var input2 = input.SaleReceiptAdd(new ParamSaleReceiptAdd()
                {
                    number = billno,
                    userdefined03 = billno,
                    date = createtime,
                    summary = memo,
                    busercode = btype.BUserCode,
                    bfullname = btype.BFullName,
                    inputno = erpcfg.EtypeInfo?.EFullName,
                    isprearap = 1,//1预收款，2:预付款
                    billtype = 0,
                    LogOnDate = createtime,
                    eusercode = erpcfg.EtypeInfo?.EUserCode ?? "",
                    efullname = erpcfg.EtypeInfo?.EFullName ?? "",
                    dusercode = erpcfg.EtypeInfo?.DUserCode ?? "",
                    dfullname = erpcfg.EtypeInfo?.DFullName ?? "",
                    kusercode = "",
                    kfullname = "",
                    musercode = "",
                    mfullname = "",

                    detail = new System.Collections.Generic.List<object>()
                    {
                        new ParamSaleReceiptAddDetail1()
                        {
                            // The single detail line books the full payment amount as total,
                            // discounttotal and tax_total alike, against the resolved account.
                            ausercode = atype.aUserCode,
                            afullname = atype.aFullname,
                            total=pay.money.ToDecimalIfNull(),
                            discounttotal=pay.money.ToDecimalIfNull(),
                            tax_total=pay.money.ToDecimalIfNull(),
                            comment = ABillImportUtil.GetDetailCommentStr(pay, 255),
                            usedtype=1//是否按批号出库
                        }
                    }
                }, 6, 0);

                // 验证保存成功与否
                if (input2 == null || input2.code <= 0)
                {
                    // A null response or a code of zero or less counts as failure; the log message
                    // joins every errormessage from the response with commas.
                    log.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败，单据过账消息:" + input2?.message + ",API返回信息：" + input2?.response?.Select(i => i.errormessage).ToJoinString(','), 2, "0");
                    return "0";
                }

                // 加入qct配置表
                var result2 = new RaldalinABillDal().addRelation(db, cfg.shopID, pay, "");
                // If recording the relation fails the method returns "0", although SaleReceiptAdd
                // has already accepted the receipt.
                if (!result2)
                {
                    log.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0");
                    return "0";
                }

                // 加入成功日志
                log.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, "", db);

                return "1";
            }
            catch (Exception ex)
            {
                // Exceptions are logged with status 3 and then fall through to the final return of
                // "0".
                log.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3, "0");
            }
            return "0";
        }
    }
}
