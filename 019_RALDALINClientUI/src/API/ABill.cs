/*
 * Exposes three API actions. Each one reads a JSON "data" request parameter, parses it into a bill
 * model, loads the Raldalin config from the current shop's database, pushes the bill into the ERP
 * and writes an operation log row. Save imports a receipt through SyncHelper.SyncABill.
 * UtilityBill and PaymentBillSave first store the raw request through RaldalinOtherBillOriginDal,
 * then call the provider returned by SyncFactory.GetABill. Failures are reported by throwing
 * ApiException, and a success returns a fixed string. The shop comes from the inherited shop
 * property, which APIBase resolves from the accessToken and ecshop request parameters.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using System;
using System.Collections.Generic;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// Inherits APIBase for the per-instance user and shop resolution that every action here uses
    /// to pick its database.
    /// </summary>
    public class ABill : APIBase
    {
        /// <summary>
        /// 新增单据
        /// </summary>
        /// <returns></returns>
        public object Save()
        {

            #region 参数校验
            // The parameter must be present and non-empty, and a null parse result is rejected
            // next, so the steps below can assume a bill object.
            var data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data)) throw new ApiException("请传入收款单数据信息");
            var obj = data.ParseFormJson<PayListItemResult>();
            if (obj == null) throw new ApiException("收款数据有误");
            #endregion

            #region 业务处理
            //收款
            obj.payTarget = 0;
            // The database is selected by the shop ID as a string, and the same string is used to
            // load that shop's config.
            var ecshopId = shop.ID;
            var db = DataBaseHelper.GetDB(ecshopId.ToString());
            // insertIntoDb takes a list, so the single receipt is wrapped in a one-item list.
            var list = new List<PayListItemResult>();
            list.Add(obj);

            //导入收款单
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, ecshopId.ToString());

            //临时增加强制导入
            RaldalinExtConfig config = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.KCP.ToString());
            // The KCP and BPJMDM entries are removed from the ExtInfo of the config loaded for
            // this request, so the import runs as if those settings were absent.
            if (config != null) raldalinConfig.ExtInfo.Remove(config);

            // The second lookup reuses the config variable. Each keyword is removed at most once,
            // because Find returns only the first match.
            config = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.BPJMDM.ToString());
            if (config != null) raldalinConfig.ExtInfo.Remove(config);

            //执行导入操作
            var result = new SyncHelper.SyncABill(raldalinConfig).insertIntoDb(list, raldalinConfig, 0);
            // Example: success 0, fail 0, exist 1 throws the already-exists message with payNo.
            // Success 0 and fail 1 throws the import-failed message. If all three counts are zero,
            // nothing is thrown and the method reports success.
            if (result.successCount == 0)
            {
                if (result.failCount > 0)
                {
                    throw new ApiException("收款数据导入失败");
                }
                else if (result.existCount > 0)
                {
                    throw new ApiException("收款单【" + obj.payNo + "】已存在");
                }
            }
            //写操作日志
            writeOptLog(db, raldalinConfig, obj);

            #endregion

            // The log row is written only after the count checks have passed, so a rejected
            // receipt leaves no operation log.
            return "新增成功";
        }

        /// <summary>
        /// 新增单据
        /// </summary>
        /// <returns></returns>
        public object UtilityBill()
        {

            #region 参数校验
            var data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data)) throw new ApiException("请传入费用单数据信息");
            // A null parse result reuses the same wording as the receipt action.
            var obj = data.ParseFormJson<UtilityBillRequest>();
            if (obj == null) throw new ApiException("收款数据有误");
            #endregion
            var ecshopId = shop.ID;
            var db = DataBaseHelper.GetDB(ecshopId.ToString());
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, ecshopId.ToString()); 
            // The ERP provider is chosen by the shopID stored in the loaded config, not by the
            // request's shop object.
            var erpProvider = SyncFactory.GetABill(raldalinConfig.shopID.ToString());
            ImportUtilityBillIResult result = null;

            var bo = new RaldalinOtherBillOriginDal();
            // Only a typeName exactly equal to the cash-expense literal takes the cash path. Any
            // other value, including null, goes to the general path.
            switch (obj.typeName)
            {
                case "现金费用单":
                    // The origin record is saved before the ERP import, so it remains stored even
                    // when the import fails.
                    bo.AddCashUtilityBillOrigin(db, raldalinConfig.shopID, obj);
                    result = erpProvider.ImportCashUtilityBill(raldalinConfig, obj);
                    break;
                default:
                    bo.AddUtilityBillOrigin(db, raldalinConfig.shopID, obj);
                    result = erpProvider.ImportUtilityBill(raldalinConfig, obj);
                    break;
            }
            
            // On failure the provider's message is thrown as is and no operation log is written
            // for utility bills.
            if (!result.success)
            {
                throw new ApiException(result.message);
            }
            //写操作日志
            writeOptLog(db, raldalinConfig, obj);
            return "新增成功";
        }

        /// <summary>
        /// 新增付款单
        /// </summary>
        /// <returns></returns>
        public object PaymentBillSave()
        {

            #region 参数校验
            var data = WebHelper.GetRequestParam("data");
            if (string.IsNullOrEmpty(data)) throw new ApiException("请传入付款单数据信息");
            var obj = data.ParseFormJson<PaymentBillListItemResult>();
            if (obj == null) throw new ApiException("付款单数据有误");
            #endregion
            var ecshopId = shop.ID;
            var db = DataBaseHelper.GetDB(ecshopId.ToString());
            var list = new List<PaymentBillListItemResult>();
            list.Add(obj);
            var raldalinConfig = new RaldalinDal().GetRaldalinConfig(db, ecshopId.ToString());
            //临时增加强制导入

            RaldalinExtConfig config = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.KCP.ToString());
            if (config != null) raldalinConfig.ExtInfo.Remove(config);

            config = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.BPJMDM.ToString());
            if (config != null) raldalinConfig.ExtInfo.Remove(config);

            // Unlike UtilityBill, this action strips the KCP and BPJMDM entries before choosing
            // the provider, as Save does.
            var erpProvider = SyncFactory.GetABill(raldalinConfig.shopID.ToString());
            ImportPaymentBillIResult result = null;
            var bo = new RaldalinOtherBillOriginDal();
            // The raw payment bill is recorded before the import is attempted.
            bo.AddPaymentBillOrigin(db, raldalinConfig.shopID, obj);
            result = erpProvider.ImportPaymentBill(raldalinConfig, obj);

            // On failure an error log row is written first and then the exception is thrown, so
            // the failure reason is kept in the log.
            if (!result.success)
            {
                writeOptErrLog(db, raldalinConfig, obj, result);
                throw new ApiException(result.message);
            }
            //写操作日志
            writeOptLog(db, raldalinConfig, obj);
            return "新增成功";
        }

        #region 操作日志
        private void writeOptLog(IDataBase db, RALDALIN.Client.Model.RaldalinConfig cfg, PayListItemResult data)
        {
            var payNo = data.payNo;
            var bll = new RaldalinOperationLogDal();
            RaldalinOperationLog logModel = new RaldalinOperationLog();
            logModel.shopId = cfg.shopID;
            logModel.keyword = "ABill-API";
            logModel.module = "Bill";
            logModel.createTime = DateTime.Now;
            logModel.webPath = "";
            logModel.rawUrl = "";
            logModel.IP = "0.0.0.0";
            logModel.OperationInfo = "收款单【" + payNo + "】支付方式" + data.payName + ",通过接口强制同步";
            logModel.reqbody = data.GetJsonByObj();
            bll.AddLog(db, logModel);
        }

        /// <summary>
        /// Logs the utilityNo as the bill number.
        /// </summary>
        private void writeOptLog(IDataBase db, RALDALIN.Client.Model.RaldalinConfig cfg, UtilityBillRequest data)
        {
            var payNo = data.utilityNo;
            var bll = new RaldalinOperationLogDal();
            RaldalinOperationLog logModel = new RaldalinOperationLog();
            logModel.shopId = cfg.shopID;
            logModel.keyword = "UtilityBill-API";
            logModel.module = "Bill";
            logModel.createTime = DateTime.Now;
            logModel.webPath = "";
            logModel.rawUrl = "";
            logModel.IP = "0.0.0.0";
            logModel.OperationInfo = "费用单【" + payNo + "】,通过接口同步";
            logModel.reqbody = data.GetJsonByObj();
            bll.AddLog(db, logModel);
        }

        /// <summary>
        /// Logs the payNo under the PaymentBill-API keyword that the error log also uses.
        /// </summary>
        private void writeOptLog(IDataBase db, RALDALIN.Client.Model.RaldalinConfig cfg, PaymentBillListItemResult data)
        {
            var payNo = data.payNo;
            var bll = new RaldalinOperationLogDal();
            RaldalinOperationLog logModel = new RaldalinOperationLog();
            logModel.shopId = cfg.shopID;
            logModel.keyword = "PaymentBill-API";
            logModel.module = "Bill";
            logModel.createTime = DateTime.Now;
            logModel.webPath = "";
            logModel.rawUrl = "";
            logModel.IP = "0.0.0.0";
            logModel.OperationInfo = "付款单【" + payNo + "】,通过接口同步";
            logModel.reqbody = data.GetJsonByObj();
            bll.AddLog(db, logModel);
        }
        /// <summary>
        /// Builds the failure row for a payment bill, naming the customer and the provider's error
        /// message.
        /// </summary>
        private void writeOptErrLog(IDataBase db, RALDALIN.Client.Model.RaldalinConfig cfg, PaymentBillListItemResult data, ImportPaymentBillIResult result)
        {
            var bll = new RaldalinOperationLogDal();
            var customerTag = data.userName;
            // The customer label falls back from userName to userCode to userID. For example, a
            // blank userName with userCode "C01" gives "C01".
            customerTag = string.IsNullOrWhiteSpace(customerTag) ? data.userCode : customerTag;
            customerTag = string.IsNullOrWhiteSpace(customerTag) ? data.userID : customerTag;
            RaldalinOperationLog logModel = new RaldalinOperationLog();
            logModel.shopId = cfg.shopID;
            logModel.keyword = "PaymentBill-API";
            logModel.module = "Bill";
            logModel.createTime = DateTime.Now;
            logModel.webPath = "";
            logModel.rawUrl = "";
            logModel.IP = "0.0.0.0";
            logModel.OperationInfo = "同步付款单【" + data.payNo + "】同步失败,客户【" + customerTag + "】，原因："+result.message+"。";
            logModel.reqbody = data.GetJsonByObj();
            bll.AddLog(db, logModel);
        }
        #endregion
    }
}
