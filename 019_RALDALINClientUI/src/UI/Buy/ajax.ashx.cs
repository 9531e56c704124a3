/*
 * Serves the purchase-order (buy) AJAX calls for the logged-in shop. handler reads the mth
 * parameter and routes each call to a paged job-batch, fail or success log query, or to a single
 * or bulk purchase-order download. Each routed path takes the shop id from LoginUser and opens
 * that shop's database through DataBaseHelper.GetDB, so reads and writes are scoped to one shop.
 * The list methods write one JSON paging shape. The download paths first load the shop's Raldalin
 * config and pass it to the sync layer.
 */
namespace RALDALIN.Client.UI.UI.Buy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.SessionState;
    using RALDALIN.Client.UI.Utils;
    using RALDALIN.Client.Business.Sync.MyDBHelper;
    using RALDALIN.Client.Business.Sync.RALDALIN;
    using RALDALIN.Client.Infrastructure.Extension;
    using RALDALIN.Client.Infrastructure;
    using RALDALIN.SDK;
    using RALDALIN.Client.Model.APIResult;
    using RALDALIN.Client.Model;

    /// <summary>
    /// ajax 的摘要说明
    /// </summary>
    public class ajax : BaseHandler
    {
        /// <summary>
        /// mth is lower-cased before matching, so JobList and joblist reach the same method; a
        /// value matching no case runs none of the methods.
        /// </summary>
        public override void handler(HttpContext context)
        {
            var mth = WebHelper.GetRequestParam("mth").ToLower();
            switch (mth)
            {
                case "joblist": this.getJobBatchList(); break;
                case "faillist": this.getFailList(); break;
                case "successlist": this.getSuccessList(); break;
                case "downbuy": this.downBuy(); break;
                case "downallbuy": this.downAllBuy(); break;
            }
        }

        /// <summary>
        /// 获得批次集合
        /// </summary>
        private void getJobBatchList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int currentPage = WebHelper.GetRequestParam("page").ToInt(1);
            int totalRecord = 0;//总行数
            int pageCount = 0;//总页数

            RALDALIN.Client.Business.Sync.RALDALIN.RaldalinBuyJobbatchDal sDal = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinBuyJobbatchDal();
            int shopId = LoginUser.getLoginShopId;
            // The database is chosen by the shop id as a string, and the same id is passed to
            // GetList as well.
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var list = sDal.GetList(db, shopId, pageSize, currentPage, out totalRecord, out pageCount);
            // The JSON field totalRecord carries pageCount and currentNum carries the row count;
            // OrderNo is the batch window, BeginTime and EndTime each formatted yyyy-MM-dd
            // HH:mm:ss and joined by 至.
            WebHelper
                 .ResponseWrite(new { totalRecord = pageCount, currentNum = totalRecord, pagesize = pageSize, list = list.Select(q => new { q.ID, OrderNo = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"), q.DataCount, q.failCount, q.successCount, q.existCount }) }.GetJsonByObj());
        }

        /// <summary>
        /// 获得失败记录集合
        /// </summary>
        private void getFailList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int currentPage = WebHelper.GetRequestParam("page").ToInt(1);
            int totalRecord = 0;//总行数
            int pageCount = 0;//总页数
            RALDALIN.Client.Business.Sync.RALDALIN.RALDALINBuyLogDal sDal = new RALDALIN.Client.Business.Sync.RALDALIN.RALDALINBuyLogDal();
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> filter = new Dictionary<string, string>();
            // The keyword is stored under orderno unchanged, even when empty.
            filter["orderno"] = keyword;
            var list = sDal.GetFailList(db, shopId, filter, pageSize, currentPage, out totalRecord, out pageCount);
            WebHelper
                 .ResponseWrite(new { totalRecord = pageCount, currentNum = totalRecord, pagesize = pageSize, list = list.Select(q => new { q.ID, q.OrderId, q.content, q.desc, time = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"), q.syncCount, updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss") }) }.GetJsonByObj());
        }

        /// <summary>
        /// 获得成功记录集合
        /// </summary>
        private void getSuccessList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int currentPage = WebHelper.GetRequestParam("page").ToInt(1);
            int totalRecord = 0;//总行数
            int pageCount = 0;//总页数
            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> filter = new Dictionary<string, string>();
            filter["orderno"] = keyword;
            RALDALIN.Client.Business.Sync.RALDALIN.RALDALINBuyLogDal sDal = new RALDALIN.Client.Business.Sync.RALDALIN.RALDALINBuyLogDal();
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var list = sDal.GetSuccessList(db, shopId, filter, pageSize, currentPage, out totalRecord, out pageCount);
            // list?.Select leaves list as null in the JSON when GetSuccessList returns null,
            // instead of throwing.
            WebHelper
                 .ResponseWrite(new
                 {
                     totalRecord = pageCount,
                     currentNum = totalRecord,
                     pagesize = pageSize,
                     list = list?.Select(q =>
                     {
                         // content is parsed as BuyIndexResult only to collect skuNames; the
                         // null-conditional chain leaves skuNames null when parsing yields null or
                         // buyItems is null.
                         var buyIndex = q.content.ParseFormJson<BuyIndexResult>();
                        var  skuNames = buyIndex?.buyItems?.Select(i => i.skuName)?.ToList();
                         // stStr is the description of the EnumErpOrderSyncStatus member for
                         // syncStatus, sent next to the raw value.
                         var stStr = EnumHelper.GetMemberDescription<RALDALIN.Client.Model.Enum.EnumErpOrderSyncStatus>(q.syncStatus);
                         return new
                         {
                             q.ID,
                             q.message,
                             q.OrderId,
                             q.ErpOrderId,
                             q.content,
                             skuNames,
                             q.desc,
                             q.syncStatus,
                             stStr,
                             time = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                             q.syncCount,
                             updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss")
                         };
                     })
                 }
                   .GetJsonByObj());
        }

        /// <summary>
        /// 下载采购单
        /// </summary>
        private void downBuy()
        {
            int shopId = LoginUser.getLoginShopId;
            RALDALIN.Client.Infrastructure.DataBase.IDataBase db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
           var config = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            int logId = WebHelper.GetRequestParam("logId").ToInt(0);
            // SyncFactory.GetBuy picks the ERP implementation for this shop; a returned string
            // other than "0" is kept as a message.
            var msg = RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetBuy(shopId.ToString()).ImportBuyByLog(config, logId);
            var buyLog = new RALDALINBuyLogDal();
            // UpdateSyncCount runs before the result check, so it happens on every call whether
            // the import succeeded or not.
            buyLog.UpdateSyncCount(db, logId, shopId);
            if (msg != "0")
            {
                // Only a non-"0" result is written into the log row's desc.
                buyLog.UpdateDesc(db, logId, msg, shopId);
            }
            // result is 1 however the import went; the outcome shows only in the updated log row.
            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj());
        }
        /// <summary>
        /// 下载采购单
        /// </summary>
        private void downAllBuy()
        {
            int shopId = LoginUser.getLoginShopId;
            RALDALIN.Client.Infrastructure.DataBase.IDataBase db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var config = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            var syncs = new RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper.SyncAddBuy(config);
            // TimeCallBack runs inside this request, so result=1 is written only after it returns.
            syncs.TimeCallBack(config);
            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj());
        }

        /// <summary>
        /// 直接获取商城订单号下载采购单
        /// </summary>
        public void HandDownloadBuyOrder()
        {
            var shopId = LoginUser.getLoginShopId;
            RALDALIN.Client.Infrastructure.DataBase.IDataBase db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var config = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // The SDK client is built from this shop's appSecret, AccessToken and shopID.
            var qApi = new RALDALIN.SDK.RaldalinServiceAPI(config.appSecret, config.AccessToken, config.shopID);
            Dictionary<string, string> _buyFilter = new Dictionary<string, string>();
            string buyId = WebHelper.GetRequestParam("buyId");
            // A blank buyId gets a plain-text reply rather than JSON, and no API call is made.
            if (string.IsNullOrWhiteSpace(buyId))
            {
                WebHelper.ResponseWrite("采购单号不存在");
                return;
            }
            _buyFilter["buyId"] = buyId;
            var lReuslt = qApi.BuyGetList(_buyFilter);
            // A null reply, a non-zero code or an empty buys list all give the same plain-text
            // message; Count is read only after the first two checks pass.
            if (lReuslt == null || lReuslt.code != 0 || lReuslt.result.buys.Count == 0)
            {
                WebHelper.ResponseWrite("商城采购单已不存在");
                return;
            }
            // The buys found for this buyId go to ImportBuy with 0 as its second argument, and its
            // result is written as JSON.
            WebHelper.ResponseWrite(RALDALIN.Client.Business.Sync.ERP.Version.SyncFactory.GetBuy(config.shopID.ToString()).ImportBuy(config, 0, lReuslt.result.buys).GetJsonByObj());
        }
    }
}
