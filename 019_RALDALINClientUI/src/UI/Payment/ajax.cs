/*
 * Serves paged JSON views of payment job batches and of successful and failed payment logs for the
 * logged-in shop, and starts payment imports from the mall side. handler picks one of five private
 * methods from the lower-cased mth parameter. HandDownloadPaymentOrder is public and is not
 * reached through that switch. Every method opens the shop database by the login shop id. The
 * download paths also load the shop's RaldalinConfig and hand it to a sync helper or to the
 * factory's payment importer, then write a JSON reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model.Enum;
using System.Web;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.SDK;

namespace RALDALIN.Client.UI.UI.Payment
{
    public class ajax : BaseHandler
    {
        public override void handler(HttpContext context)
        {
            // Lower-casing makes the mth match case-insensitive, so "JobList" and "joblist" both
            // reach getJobBatchList. An mth outside the five cases matches nothing and no response
            // is written here.
            var mth = WebHelper.GetRequestParam("mth").ToLower();

            switch (mth)
            {
                case "joblist":
                    getJobBatchList();
                    break;
                case "faillist":
                    getFailList();
                    break;

                case "successlist":
                    getSuccessList();
                    break;

                case "downpayment":
                    downPayment();
                    break;

                case "downallpayment":
                    downAllPayment();
                    break;
            }
        }


        //工作批次
        void getJobBatchList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page = WebHelper.GetRequestParam("page").ToInt(1);

            int totalRecord, totalPage;

            RaldalinPaymentJobbatchDal bll = new RaldalinPaymentJobbatchDal();
            int shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // This DAL call takes no keyword or status filter, only shop and paging. totalRecord
            // and totalPage come back through the out parameters.
            var list = bll.GetList(idatabase, shopId, pageSize, page, out totalRecord, out totalPage);

            WebHelper.ResponseWrite(new
            {
                totalRecord,
                totalPage,
                pageSize,
                rows = list.Select(q => new
                {
                    ID = q.ID,
                    Title = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " +
                        q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    DataCount = q.DataCount,
                    failCount = q.failCount,
                    successCount = q.successCount,
                    existCount = q.existCount
                })
            }.GetJsonByObj());
        }

        //失败列表
        void getFailList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page = WebHelper.GetRequestParam("page").ToInt(1);
            int totalRecord, totalPage;

            RALDALINPaymentLogDal bll = new RALDALINPaymentLogDal();
            int shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> query = new Dictionary<string, string>();
            // The search keyword is sent under the key orderno, while the rows expose it as payNo.
            query["orderno"] = keyword;
            // The result is used without a null check before Select.
            var list = bll.GetFailList(idatabase, shopId, query, pageSize, page, out totalRecord, out totalPage);

            WebHelper.ResponseWrite(new
            {
                totalRecord,
                totalPage,
                pageSize,
                rows = list.Select(q => new
                {
                    ID = q.ID,
                    payNo = q.payNo,
                    Json = q.content,
                    Desc = q.desc,
                    CreateTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    ExecuteCount = q.syncCount,
                    UpdateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),

                })
            }.GetJsonByObj());
        }

        //成功列表
        void getSuccessList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page = WebHelper.GetRequestParam("page").ToInt(1);
            int totalRecord, totalPage;
            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> query = new Dictionary<string, string>();
            // The same orderno key as getFailList, so one search box can drive both lists.
            query["orderno"] = keyword;
            RALDALINPaymentLogDal bll = new RALDALINPaymentLogDal();
            int shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var list = bll.GetSuccessList(idatabase, shopId, query, pageSize, page, out totalRecord, out totalPage);

            WebHelper.ResponseWrite(new
            {
                totalRecord,
                totalPage,
                pageSize,
                rows = list != null ? list.Select(q =>
                 {
                     var obj = q.content.ParseFormJson<PaymentsListItemResult>();
                     // syncStatus is turned into its enum member description so the page can show
                     // readable text next to the raw code.
                     var desc = EnumHelper.GetMemberDescription<RALDALIN.Client.Model.Enum.EnumErpOrderSyncStatus>(q.syncStatus);
                     return
                     new
                     {
                         ID = q.ID,
                         Message = q.message,
                         payNo = q.payNo,
                         ErpPayNo = q.ErpPayNO,
                         Json = q.content,
                         Desc = q.desc,
                         syncStatus = q.syncStatus,
                         syncStatusDesc = desc,
                         CreateTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                         ExecuteCount = q.syncCount,
                         UpdateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                     };
                 }) : null
            }.GetJsonByObj());
        }

        //单个付款单下载
        void downPayment()
        {
            Int32 shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinConfig config = new RaldalinDal().GetRaldalinConfig(idatabase, shopId.ToString());
            // A missing or non-numeric logId becomes 0 and is still passed to the importer and the
            // log updates.
            int logId = WebHelper.GetRequestParam("logId").ToInt(0);
            // The importer returns a string status, where "0" means the import succeeded. Any
            // other value is treated as a failure description.
            string desc = SyncFactory.GetPayment(LoginUser.getLoginShopId.ToString()).ImportPaymentByLog(config, logId);
            var logBll = new RALDALINPaymentLogDal();
            // The sync count is raised on every attempt, before the result is checked, so failed
            // and successful retries are both counted.
            logBll.UpdateSyncCount(idatabase, logId, LoginUser.getLoginShopId);
            if (desc != "0") //0表示成功
            {
                // The description is overwritten only on failure, so a successful retry keeps the
                // last stored text.
                logBll.UpdateDesc(idatabase, logId, desc, LoginUser.getLoginShopId);
            }
            // status 1 means only that the attempt ran. The import result itself is recorded in
            // the log, not in this reply.
            WebHelper.ResponseWrite(new
            {
                status = 1
            }.GetJsonByObj());
        }

        void downAllPayment()
        {
            Int32 shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinConfig config = new RaldalinDal().GetRaldalinConfig(idatabase, shopId.ToString());
            // Runs one full payment sync pass inside the request and responds only after it
            // returns.
            new RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper.SyncAddPayment(config).TimeCallBack(config);
            WebHelper.ResponseWrite(new
            {
                status = 1
            }.GetJsonByObj());
        }


        public void HandDownloadPaymentOrder()
        {
            Int32 shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinConfig config = new RaldalinDal().GetRaldalinConfig(idatabase, shopId.ToString());

            // The API client is built from the shop config's secret, token and shop id, so the
            // config must be loaded first.
            var client = new RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            var reqDic = new Dictionary<string, string>();
            string payNo = WebHelper.GetRequestParam("payNo");
            if (string.IsNullOrWhiteSpace(payNo))
            {
                // A blank payNo ends the request here, before any remote call.
                WebHelper.ResponseWrite("付款单号不存在",true);
                return;
            }
            reqDic["payNo"] = payNo;
            var paymentListResult = client.PaymentGetList(reqDic);
            // A null reply, a non-zero code or an empty pays list are all reported the same way,
            // as a payment that no longer exists on the mall side.
            if (paymentListResult == null || paymentListResult.code != 0 || paymentListResult.result.pays.Count==0)
            {
                WebHelper.ResponseWrite("商城付款单已不存在", true);
                return;
            }
            // The importer is chosen by the config's shopID, not the login shop id. It receives
            // exactly the pays returned for this payNo, and its result is serialized straight into
            // the reply.
            WebHelper.ResponseWrite(SyncFactory.GetPayment(config.shopID.ToString()).ImportPayment(config, 0, paymentListResult.result.pays).GetJsonByObj(), true);
        }
    }
}
