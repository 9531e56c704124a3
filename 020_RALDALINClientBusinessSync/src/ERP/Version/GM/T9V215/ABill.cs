/*
 * Imports one online-store payment into the ERP as a sales receipt through the CMSQ API, replacing
 * the T9V210 version of addErpPay. It first checks the ERP base configuration and skips a payment
 * whose generated bill number already exists. It then finds the receipt account from the shop's
 * extension settings and the customer mapping from the payment's user ID, builds a one-line
 * receipt and posts it, and afterwards records the payment-to-bill relation. Each outcome is
 * logged through QCTABillLogDal, and the method returns "1" on success, "" when the bill already
 * exists, and "0" on any failure or exception.
 */
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.ERP.Version.CM;
using RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.RENMETRA.ModelParam;
using System.Collections.Immutable;
using System.Data.Odbc;
using System.Data.OleDb;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215
{
  public class ABill:T9V210.ABill
  {
     public override string addErpPay(RaldalinConfig cfg,int JobbatchId, PayListItemResult pay)
        {
            QCTABillLogDal qCTABillLogDal = new QCTABillLogDal();
            //获取数据连接db
            IDataBase db;

            db = DataBaseHelper.GetDB(cfg.shopID.ToString());

            try
            {
                RaldalinConfigErp bc = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpType(db, cfg);
                if (bc == null)
                {
                    qCTABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0");
                    return "0";
                }

                // The bill number is derived from the pay number and shop, so one payment always
                // maps to the same ERP number; it is used both as the receipt number and as
                // userdefined03.
                string billno = OrderImportUtil.getErpABillNumber(pay.payNo,cfg.shopID);
                var ds = ExistsBill(db, billno, "4");
                // An existing bill returns "" with no log entry, which callers can tell apart from
                // the "0" failure result.
                if (ds != null && ds.Rows.Count != 0)
                {
                    return "";
                }

                #region 科目信息获取
                AtypeModel aATypeModel = null;
                // The account ID is read from the shop's extension settings under the AId keyword;
                // when that entry is missing or empty, aATypeModel stays null and the check below
                // rejects the payment.
                RaldalinExtConfig extA = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.AId.ToString());//外部会员对应的科目
                if (extA != null && !string.IsNullOrEmpty(extA.KeyValue))
                {
                    aATypeModel = SyncFactory.GetAtype(cfg.shopID.ToString()).GetAtypeById(db, extA.KeyValue);
                }

                // Both the configured AtypeId and a resolved account model are required, but the
                // detail line itself only uses aATypeModel.
                if (string.IsNullOrEmpty(bc.AtypeId) || aATypeModel == null)
                {
                    qCTABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0");
                    return "0";
                }
                BtypeInfo btypeInfo = SyncFactory.GetConfig(cfg.shopID.ToString()).GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                // The configuration is refined with the customer mapping and the payment, and its
                // EtypeInfo then supplies the staff and department fields; any null part becomes
                // an empty string.
                bc = ABillImportUtil.GetOrderErpCfg(db, bc, btypeInfo, cfg, pay);
                if (btypeInfo == null || string.IsNullOrEmpty(btypeInfo.BtypeID))
                {
                    qCTABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0");
                    return "0";
                }
                #endregion
                RENMETRAApiHelper renmetra = new RENMETRAApiHelper();
                CMSQAPI SQSDK = renmetra.GetCMSQSDK(db, cfg);
                //组装数据
                string summary = ABillImportUtil.GetCommentStr(pay, 255);
                summary = OrderImportUtil.SubOrderCommentLength(summary,250);
                // A missing pay time falls back to the current time; the same day string fills
                // both date and LogOnDate.
                string date = pay.payTime.ToDateTimeIfNull(DateTime.Now).ToString("yyyy-MM-dd");
                var param = new ParamSaleReceiptAdd()
                {
                    number = billno,
                    userdefined03 = billno,
                    date = date,
                    summary = summary,
                    busercode = btypeInfo.BUserCode,
                    bfullname = btypeInfo.BFullName,
                    eusercode = bc.EtypeInfo ?.EUserCode??"",
                    efullname = bc.EtypeInfo?.EFullName??"",
                    dusercode = bc.EtypeInfo?.DUserCode??"",
                    dfullname = bc.EtypeInfo?.DFullName??"",
                    kfullname= "",
                    kusercode = "",
                    mfullname = "",
                    musercode = "",
                    inputno = bc.EtypeInfo?.EFullName,
                    isprearap = 1,
                    billtype = 0,
                    LogOnDate = date,
                    detail = new List<object>(){
                   new ParamSaleReceiptAddDetail1()
                   {
                       ausercode = aATypeModel.aUserCode,
                       afullname = aATypeModel.aFullname,
                       total =pay.money.ToDecimalIfNull(0),
                       discounttotal = pay.money.ToDecimalIfNull(0),
                       tax_total = pay.money.ToDecimalIfNull(0),
                       comment = ABillImportUtil.GetDetailCommentStr(pay, 255),
                       //（0=常规金额、1=收款类、2=回款类、3=进项税、4=手续费、5=换汇差异、6=退回类）
                       usedtype = 1,
                   }
               }
                };
                var ret = SQSDK.SaleReceiptAdd(param, 6, 0);
                // A null result or a code of zero or less counts as failure, and the log joins the
                // API message with every error message in the response.
                if (ret == null || ret.code <= 0)
                {
                    qCTABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败，单据过账消息:" + ret?.message + ",API返回信息：" + (ret?.response?.Select(i=>i.errormessage)?.ToJoinString(',')), 2, "0");
                    return "0";
                }
                //添加对应关系                
                if (!new RaldalinABillDal().addRelation(db, cfg.shopID, pay, ""))
                {
                    qCTABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0");
                    return "0";
                }

                // Only the success entry passes db to the logger.
                qCTABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, "", db);
                return "1";
            }
            catch (Exception ex)
            {
                qCTABillLogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3, "0");
                return "0";
            }
        }
  }
}
