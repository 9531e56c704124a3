/*
 * Turns a list of payment records into gathering bills in the S3 ERP and tallies the outcome.
 * ImportPay walks the list and hands each payment to addErpPay. addErpPay checks the ERP
 * configuration and the customer mapping, skips payments whose bill number already exists, builds
 * a bill header with addABillIndex and one detail line with addPayDetail, then posts the bill
 * through toS3API. Each payment ends as a string code, which ImportPay turns into a success,
 * existing or failure count. Rejections and successes are written to the bill log, and a
 * successful save is also recorded as a relation for the payment.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.FxS3.ModelParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V20
{
    public class ABill : IABill
    {
        /// <summary>
        /// Bill type passed to ExistsBill in both duplicate checks; it is compared as text against
        /// BillIndex.BillType.
        /// </summary>
        public const string ABillType = "189";

        /// <summary>
        /// Payments are handled one at a time in list order. addErpPay turns errors raised inside
        /// its try block into a failure code, so a bad payment normally only adds to failCount and
        /// the loop goes on.
        /// </summary>
        public override ImportOrderResult ImportPay(RaldalinConfig cfg, int JobbatchId, List<PayListItemResult> pays)
        {
            ImportOrderResult result = new ImportOrderResult();
            result.successCount = 0;
            result.failCount = 0;
            // A null or empty list returns a result with both counts at zero, and the callback is
            // never invoked.
            if (pays == null || pays.Count == 0)
            {
                return result;
            }
            for (int i = 0, k = pays.Count; i < k; i++)
            {
                string rs = addErpPay(cfg, JobbatchId, pays[i]);
                // "1" means saved, "" means the bill already existed, and any other value ("0" or
                // an ERP message) is a failure. For example, codes "1", "" and "0" give one
                // success, one existing and one failure.
                switch (rs)
                {
                    case "1":
                        result.successCount += 1;
                        break;
                    case "":
                        result.existCount += 1;
                        break;
                    default:
                        result.failCount += 1;
                        break;
                }
                // The optional importABillDG callback gets each payment with true when it was
                // saved or already present. Anything it throws is caught and ignored, so the loop
                // continues.
                if (importABillDG != null)
                {
                    try
                    {
                        bool isE = rs == "1" || rs == "";
                        importABillDG(cfg,pays[i], isE);
                    }
                    catch{}
                }
            }
            return result;
        }
        /// <summary>
        /// Returns "1" on a successful save and "" when the bill already exists. It returns "0" on
        /// configuration, mapping, save or exception failures, or the ERP message when the save
        /// returns no bill id.
        /// </summary>
        public virtual string addErpPay(RaldalinConfig cfg, int JobbatchId, PayListItemResult pay)
        {
            QCTABillLogDal LogDal = new QCTABillLogDal();
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID + "");

            try
            {
                RaldalinConfigErp erpcfg = SyncFactory.GetConfig(cfg.shopID+"").GetErpType(db, cfg); //如果基本信息配置错误，则禁止导入
                // Without an ERP config, the payment is still reported as existing if its
                // generated bill number is already in BillIndex. That way reruns don't log it as a
                // failure.
                if (erpcfg == null)
                {
                    string erporderno = OrderImportUtil.getErpABillNumber(pay.payNo, cfg.shopID);
                    var dtexists = ExistsBill(db, erporderno, ABillType);
                    if (dtexists != null && dtexists.Rows.Count > 0)
                    {
                        return "";
                    }
                    LogDal.addLog(cfg.shopID, JobbatchId, pay, "基础信息未配置或基本信息已分层级,请前往“系统设置”中进行设置", 2, "0", null);
                    return "0";
                }

                if (string.IsNullOrEmpty(erpcfg.AtypeId))
                {
                    LogDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目信息", 2, "0", null);
                    return "0";
                }
                // The customer is looked up by the payment's userID. GetOrderErpCfg may return a
                // different config built from this customer and payment, and that value is what
                // the header and detail use.
                BtypeInfo erpbtype = SyncFactory.GetConfig(cfg.shopID + "").GetErpBtypeByEcShopUserId(db, cfg.shopID, pay.userID);
                erpcfg = ABillImportUtil.GetOrderErpCfg(db, erpcfg, erpbtype, cfg, pay);

                if (erpbtype == null || string.IsNullOrEmpty(erpbtype.BtypeID))
                {
                    LogDal.addLog(cfg.shopID, JobbatchId, pay, "客户[" + pay.userName + "]未设置客户对应关系", 2, "0", null);
                    return "0";
                }
                
                // A null header means addABillIndex found the bill number already present, which
                // is reported as existing rather than failed.
                FxERPS3GatheringBillIndex index = addABillIndex(db, cfg, erpcfg, pay);
                if (index == null)
                {
                    return "";
                }
                // The detail comes back null only when AtypeId is empty; the payment's createTime
                // is passed as the bill date.
                List<FxERPS3GatheringBillDetail> details = addPayDetail(db, cfg, erpcfg, pay, pay.createTime.ToDateTimeIfNull());
                if (details == null)
                {
                    LogDal.addLog(cfg.shopID, JobbatchId, pay, "未配置收款科目", 2, "0", null);
                    return "0";
                }
                index.Details = details;
                var result = toS3API(db,cfg,index);

                // No result object: the first ERP error message is logged if there is one,
                // otherwise a generic failure text.
                if (result.Result == null)
                {
                    string error = "收款单导入失败";
                    if (result.Errors != null && result.Errors.Count > 0)
                    {
                        error = result.Errors[0].ErrorMessage;
                    }
                    LogDal.addLog(cfg.shopID, JobbatchId, pay, error, 2, "0", null);
                    return "0";
                }

                // A result without a bill id returns the ERP message itself instead of "0", and
                // ImportPay counts it as a failure.
                if (result.Result.BillNumberid < 1)
                {
                    string error = result.Result.Message;
                    LogDal.addLog(cfg.shopID, JobbatchId, pay, error, 2, "0", null);
                    return error;
                }

                // The payment-to-bill relation is written only after the ERP save succeeds. If it
                // cannot be written, the payment is logged and counted as failed.
                RaldalinABillDal adal = new RaldalinABillDal();
                if (!adal.addRelation(db, cfg.shopID, pay, ""))
                {
                    LogDal.addLog(cfg.shopID, JobbatchId, pay, "收款单导入失败", 2, "0", null);
                    return "0";
                }
                LogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单成功", 1, "", db);
                return "1";
            }
            catch (Exception ex)
            {
                // Any exception inside the try is logged with its message and falls through to the
                // final "0".
                LogDal.addLog(cfg.shopID, JobbatchId, pay, "导入收款单引发异常:" + ex.Message, 3, "0", null);
            }
            return "0";
        }
        /// <summary>
        /// Builds a new SDK client on each call from the shop's stored S3 settings. It sends the
        /// header with its details in one GatheringBillSave request.
        /// </summary>
        protected virtual FxERPS3APIBaseResult<FxERPS3APIGatheringBillResult> toS3API(IDataBase db,RaldalinConfig cfg, FxERPS3GatheringBillIndex gatherIndex)
        {
            IxsaVanS3SDK sdk = new IxsaVanS3SDK(
                new IxsaVanS3Helper().GetFxSDKCfgInfo(db,cfg.shopID));
            return sdk.GatheringBillSave(gatherIndex);
        }

        /// <summary>
        /// Parameters are added to db right before the query that consumes them. The code is
        /// trimmed, so a null billCode throws. A bill matches on BillCode or on explain, and
        /// addABillIndex writes the generated number into Explain as well.
        /// </summary>
        public virtual DataTable ExistsBill(IDataBase db, string billCode, string billType)
        {
            db.AddInParam("billcode", billCode.Trim());
            db.AddInParam("BillType", billType);
            return db.GetDataTable("select billcode from BillIndex where (BillCode=@billcode or explain=@billcode) and BillType=@BillType");
        }
        /// <summary>
        /// Returns the AtypeId of the first BillAtype row for the bill type and StypeId, or an
        /// empty string when none matches.
        /// </summary>
        public virtual string GetAtypeid(IDataBase db, string _stypeid, string billtype)
        {
            db.AddInParam("_stypeid", _stypeid);
            db.AddInParam("billtype", billtype);
            var dt = db.GetDataTable("select top 1 * from BillAtype where BillTypeId=@billtype and StypeId=@_stypeid ");
            if (dt == null || dt.Rows.Count == 0)
            {
                return "";
            }
            return dt.Rows[0]["AtypeId"].ToString();
        }
        /// <summary>
        /// When ErpOrderNo is empty, the number is generated from payNo and the shop id, the same
        /// number addErpPay checks when no ERP config exists. Returns null if that number already
        /// exists; otherwise returns a draft header whose total is the payment amount.
        /// </summary>
        public virtual FxERPS3GatheringBillIndex addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            string erporderno = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                erporderno = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }
            var dtexists = ExistsBill(db, erporderno, ABillType);
            if (dtexists != null && dtexists.Rows.Count > 0)
            {
                return null;
            }

            string atypeid = erpcfg.AtypeId;
            // 255 is passed to GetCommentStr as the length limit for the comment.
            string commentstr = ABillImportUtil.GetCommentStr(index, 255);
            
            var model = new FxERPS3GatheringBillIndex();
            model.BillDate = index.createTime.ToDateTimeIfNull().ToString("yyyy-MM-dd");
            model.BillCode = erporderno;
            model.BillType = 4;
            model.BID = erpcfg.BTypeId2;
            model.BFullName = index.userName;
            model.DealBID = erpcfg.BTypeId;
            model.DealBName = index.userName;
            model.EID = erpcfg.ETypeId;
            model.EFullName = "职员";
            model.DID = erpcfg.DTypeId;
            model.DFullName = "部门";
            model.AID = atypeid;
            model.SID = erpcfg.STypeId;
            model.SFullName = "分支机构";
            // Currency is fixed to id 1 at rate 1 with no discount, so TotalMoney and NTotalMoney
            // both equal the payment money.
            model.CID = 1;
            model.CFullName = "人民币";
            model.Rate = 1;
            model.Maker = erpcfg.ETypeId;
            model.MakerName = "制单人";
            model.TotalMoney = index.money;
            model.NTotalMoney = index.money;
            model.PreferenceMoney = 0;
            model.NPreferenceMoney = 0;
            // Explain carries the bill number, which lets ExistsBill find this bill through its
            // explain column.
            model.Explain = erporderno;
            model.Comment = commentstr;
            model.Draft = 1;
            model.MultAType = new List<FxERPS3GatheringBillMultAType>();
            model.SettleStyle = 0;
            model.SettleState = 0;
            return model;
        }
        /// <summary>
        /// Builds a single detail line that books the whole payment money to erpcfg.AtypeId.
        /// Returns null when that id is empty, which addErpPay logs as a missing account.
        /// </summary>
        public virtual List<FxERPS3GatheringBillDetail> addPayDetail(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult details, DateTime BillDate)
        {
            if (string.IsNullOrEmpty(erpcfg.AtypeId))
            {
                return null;
            }
            List<FxERPS3GatheringBillDetail> listDetail = new List<FxERPS3GatheringBillDetail>();
            FxERPS3GatheringBillDetail dmodel = new FxERPS3GatheringBillDetail();
            dmodel.BillNumberID = 0;
            dmodel.AID = erpcfg.AtypeId;
            dmodel.FullName = "-";
            dmodel.UserCode = "-";
            dmodel.__RowIndex = 0;
            dmodel.SID = erpcfg.STypeId;
            dmodel.VipID = "0";
            dmodel.Total = details.money.ToDecimalIfNull();
            dmodel.NTotal = details.money.ToDecimalIfNull();
            dmodel.BalanceChargeMoney = 0m;
            dmodel.Draft = 1; //草稿
            // Business numbers are joined with commas after the prefix and cut to 255 characters;
            // for bizNo A1 and B2 the text ends with "A1,B2". A null or empty list leaves Remarks
            // empty.
            if (details.bizNo != null && details.bizNo.Count > 0)
            {
                dmodel.Remarks = OrderImportUtil.SubOrderCommentLength("业务单号：" + details.bizNo.ToJoinString(','), 255); //备注
            }
            else
            {
                dmodel.Remarks = "";
            }
            listDetail.Add(dmodel);
            return listDetail;
        }
        
    }
}
