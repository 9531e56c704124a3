/*
 * Answers the refund-bill pages of the logged-in shop: paged job-batch, success and fail log
 * queries keyed by refund number, plus bulk and single refund downloads. The handler override has
 * an empty body, and the work sits in the public methods. Each of them takes the shop id from
 * LoginUser and opens that shop's database through DataBaseHelper.GetDB. The list methods write
 * the same JSON paging shape as the buy lists. The download methods load the shop's Raldalin
 * config and hand it to SyncRefundBill.
 */
namespace RALDALIN.Client.UI.UI.RefundBill
{
    using RALDALIN.Client.Business.Sync.MyDBHelper;
    using RALDALIN.Client.Business.Sync.RALDALIN;
    using RALDALIN.Client.Infrastructure;
    using RALDALIN.Client.Infrastructure.Extension;
    using RALDALIN.Client.Model;
    using RALDALIN.Client.Model.APIResult;
    using RALDALIN.Client.UI.API;
    using RALDALIN.Client.UI.Utils;
    using RALDALIN.SDK;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    /// <summary>
    /// ajax 的摘要说明
    /// </summary>
    public class ajax : BaseHandler
    {
        public override void handler(HttpContext context)
        {
            
        }

        public void joblist()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int currentPage = WebHelper.GetRequestParam("page").ToInt(1);
            int totalRecord = 0;//总行数
            int pageCount = 0;//总页数

            // showDown turns true only for a shop config with an ExtInfo entry whose KeyWord is
            // the IsSameWithPurchase name and whose KeyValue converts to true; a null config or
            // empty ExtInfo keeps it false.
            bool showDown = false;//是否显示按钮
            RaldalinRefundBillJobbatchDal sDal = new RaldalinRefundBillJobbatchDal();
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var list = sDal.GetList(db, shopId, pageSize, currentPage, out totalRecord, out pageCount);
            var cfg = this.GetRaldalinConfig();
            if (cfg != null)
            {
                if (cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
                {
                    // Example: an entry with KeyWord "IsSameWithPurchase" and KeyValue "true" is
                    // found, so showDown is true; with KeyValue "false", Find returns null and
                    // showDown stays false.
                    showDown = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsSameWithPurchase.ToString() && x.KeyValue.ToBoolean()) != null;
                }
            }

            // totalRecord holds pageCount and currentNum the row count, as in the buy lists, with
            // showDown added at the top level beside list.
            WebHelper
                 .ResponseWrite(new
                 {
                     totalRecord = pageCount,
                     currentNum = totalRecord,
                     pagesize = pageSize,
                     list = list.Select(q => new
                     {
                         q.ID,
                         OrderNo = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                         q.DataCount,
                         q.FailCount,
                         q.SuccessCount,
                         q.ExistCount
                     }),
                     showDown
                 }
                   .GetJsonByObj());
        }

        /// <summary>
        /// 批量下载售后单
        /// </summary>
        public void downallRefundBill()
        {
            int shopId = LoginUser.getLoginShopId;
            RALDALIN.Client.Infrastructure.DataBase.IDataBase db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var config = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            var syncs = new RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper.SyncRefundBill(config);
            // TimeCallBack runs inside the request, so result=1 is written only after it returns.
            syncs.TimeCallBack(config);
            WebHelper.ResponseWrite(new { result = 1 }.GetJsonByObj());
        }

      

        /// <summary>
        /// 获得成功记录集合
        /// </summary>
        public void successlist()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int currentPage = WebHelper.GetRequestParam("page").ToInt(1);
            int totalRecord = 0;//总行数
            int pageCount = 0;//总页数
            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> filter = new Dictionary<string, string>();
            // The keyword is stored under refundNo unchanged, even when empty.
            filter["refundNo"] = keyword;
            RaldalinRefundBillLogDal sDal = new RaldalinRefundBillLogDal();
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var list = sDal.GetSuccessList(db, shopId, filter, pageSize, currentPage, out totalRecord, out pageCount);
            // list?.Select leaves list null in the JSON when GetSuccessList returns null.
            WebHelper
                 .ResponseWrite(new
                 {
                     totalRecord = pageCount,
                     currentNum = totalRecord,
                     pagesize = pageSize,
                     list = list?.Select(q => new
                     {
                         q.ID,
                         q.RefundNo,
                         q.ErpRefundNo,
                         q.Content,
                         q.Desc,
                         time = q.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                         q.SyncCount,
                         updateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss")
                     })
                 }
                   .GetJsonByObj());
        }

        /// <summary>
        /// 获得失败记录集合
        /// </summary>
        public void faillist()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int currentPage = WebHelper.GetRequestParam("page").ToInt(1);
            int totalRecord = 0;//总行数
            int pageCount = 0;//总页数
            RaldalinRefundBillLogDal sDal = new RaldalinRefundBillLogDal();
            int shopId = LoginUser.getLoginShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> filter = new Dictionary<string, string>();
            filter["refundNo"] = keyword;
            var list = sDal.GetFailList(db, shopId, filter, pageSize, currentPage, out totalRecord, out pageCount);
            // Fail rows carry the same fields as success rows except ErpRefundNo.
            WebHelper
                 .ResponseWrite(new { totalRecord = pageCount, currentNum = totalRecord, pagesize = pageSize, list = list.Select(q => new { q.ID, q.RefundNo, q.Content, q.Desc, time = q.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), q.SyncCount, updateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss") }) }.GetJsonByObj());
        }

        /// <summary>
        /// 通过单号下载商城退款单
        /// </summary>
        public void DownloadRefundBillByNo()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = RALDALIN.Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var config = new RALDALIN.Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // The refund number is trimmed before the blank check, so input made only of spaces
            // counts as empty.
            var refundNo = WebHelper.GetRequestParam("refundNo").Trim();
            if (string.IsNullOrWhiteSpace(refundNo))
            {
                // Failures are raised as ApiException rather than written here, so the reply
                // depends on whatever handles that exception.
                throw new ApiException("单号编号为空");
            }
            var syncs = new RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper.SyncRefundBill(config);
            // syncByNo downloads just this refund number with the shop config; a failCount above
            // zero becomes an ApiException.
            var result = syncs.syncByNo(config, refundNo);
            if (result.failCount > 0)
            {
                throw new ApiException("退款单下载失败");
            }
            // write(true) is reached only when the sync counted no failures.
            write(true);
        }
    }
}
