/*
 * Serves paged JSON views of sync job batches and of successful and failed bill records for the
 * logged-in shop, and starts bill downloads either for all bills or for one bill number. Each
 * method reads its own request parameters, opens the shop's database through MyDBHelper keyed by
 * the login shop id, and writes one JSON response. The bill type parameter defaults to 采购 when
 * absent. It picks both the record filter and the sync helper: 采购退货 goes to SyncAddBuyReturn and
 * every other type goes to SyncMoveBill. No state is shared between the methods, so they can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.API;

namespace RALDALIN.Client.UI.UI.OtherBill
{
    public class ajax :BaseHandler
    {
        /// <summary>
        /// The override body is empty, so this class does no mth-based dispatch of its own; its
        /// request work lives in the public methods below.
        /// </summary>
        public override void handler(HttpContext context)
        {
        }

        public void joblist()
        {
            // Missing or non-numeric paging parameters fall back to page 1 of 20 rows, as in the
            // other list methods.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page =  WebHelper.GetRequestParam("page").ToInt(1);

            EOtherBill billType = WebHelper.GetRequestParam("billType").ToEnum<EOtherBill>( EOtherBill.采购);

            int totalRecord=0, totalPage=0;

            RaldalinOtherBillJobbatchDal bll = new RaldalinOtherBillJobbatchDal();

            Int32 shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // totalRecord and totalPage are filled by the DAL through the out parameters, so their
            // initial zeros are only placeholders.
            var list = bll.GetList(idatabase,shopId, billType, pageSize, page, out totalRecord, out totalPage);
            RaldalinConfig config=GetRaldalinConfig();
            bool isShowUpdateBtn=false;
            // The button stays hidden unless a config exists and has at least one ExtInfo entry.
            if (config != null && config.ExtInfo != null && config.ExtInfo.Count>0 )
            {
                //售价  成本明细仅仅针对采购单
                if (billType != EOtherBill.采购)
                {
                    //是否显示调价按钮
                    isShowUpdateBtn = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SyncUpdateSalePrice.ToString() && !string.IsNullOrWhiteSpace(x.KeyValue)) != null;
                }
                else if (billType == EOtherBill.采购)
                {
                    //是否显示成本明细按钮
                    isShowUpdateBtn = config.ExtInfo.Find(x => x.KeyWord == EnumIdentification.SyncUpdateCostDetailAmount.ToString() && !string.IsNullOrWhiteSpace(x.KeyValue)) != null;
                }
            }
            
            // Each row title joins the batch begin and end times, both formatted as yyyy-MM-dd
            // HH:mm:ss, with "  至  " between them. isShowUpdateBtn is sent once for the whole
            // page, not per row.
            WebHelper.ResponseWrite(new { totalRecord, totalPage, pageSize, rows = list.Select(q => new { ID = q.ID, Title = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"), DataCount = q.DataCount, failCount = q.FailCount, successCount = q.SuccessCount, existCount = q.ExistCount }), isShowUpdateBtn }.GetJsonByObj());
        }

        public void downAllOtherBill()
        {
            EOtherBill billType = WebHelper.GetRequestParam("billType").ToEnum<EOtherBill>(EOtherBill.采购);
            Int32 shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var config = new RaldalinDal().GetRaldalinConfig(idatabase, shopId.ToString());

            // Only 采购退货 uses the purchase-return helper. Any other value, including the default
            // 采购, runs the move-bill helper.
            if (billType == EOtherBill.采购退货)
            {
                // TimeCallBack runs inside this request, so the response below is sent only after
                // the whole sync pass returns.
                new RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper.SyncAddBuyReturn(config).TimeCallBack(config);
            }
            else
            {
                new RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper.SyncMoveBill(config).TimeCallBack(config);
            }
            
            // status 1 is written whenever TimeCallBack returns without throwing. It carries no
            // success or failure counts.
            WebHelper.ResponseWrite(new {status = 1}.GetJsonByObj());
        }

        public void successlist()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page = WebHelper.GetRequestParam("page").ToInt(1);

            EOtherBill billType = WebHelper.GetRequestParam("billType").ToEnum<EOtherBill>(EOtherBill.采购);
            int totalRecord = 0, totalPage = 0;

            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> query = new Dictionary<string, string>();
            // The keyword is stored as it came in, even when empty or missing, and BillType is the
            // enum member name; how the DAL filters on these is left to GetSuccessList.
            query["BillNo"] = keyword;
            query["BillType"] = billType.ToString();

            RaldalinOtherBillDal bll = new RaldalinOtherBillDal();
            Int32 shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var list = bll.GetSuccessList(idatabase,shopId, query, pageSize, page, out totalRecord, out totalPage);

            WebHelper.ResponseWrite(new
            {
                totalRecord,
                totalPage,
                pageSize,
                 rows = list!=null? list.Select(q => new
                 {
                     ID = q.ID,
                     BillType = q.BillType,
                     BillNo=q.BillNo,
                     ErpBillNo=q.ErpBillNo,
                     Json = q.Json,
                     SyncMsg = q.SyncMsg,
                     CreateTime = q.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                     ExecuteCount=q.SyncCount,
                     UpdateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    
                 }):null
            }.GetJsonByObj());
        }

        public void faillist()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int page = WebHelper.GetRequestParam("page").ToInt(1);

            EOtherBill billType = WebHelper.GetRequestParam("billType").ToEnum<EOtherBill>(EOtherBill.采购);
            int totalRecord = 0, totalPage = 0;

            RaldalinOtherBillDal bll = new RaldalinOtherBillDal();
            Int32 shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> query = new Dictionary<string, string>();
            query["BillNo"] = keyword;
            query["BillType"] = billType.ToString();
            // Unlike successlist, the result is used without a null check before Select.
            var list = bll.GetFailList(idatabase,shopId, query, pageSize, page, out totalRecord, out totalPage);

            WebHelper.ResponseWrite(new
            {
                totalRecord,
                totalPage,
                pageSize,
                //轻易云配置表为空默认启用  不为空比较值
                 isShowReSyncOnline = string.IsNullOrWhiteSpace(LoginUser.GetLoginAuthority.isSyncEcProduct) || LoginUser.GetLoginAuthority.isSyncEcProduct == "1",
                rows = list.Select(q => new
                {
                    ID = q.ID,
                    BillNo = q.BillNo,
                    Json = q.Json,
                    SyncMsg = q.SyncMsg,
                    CreateTime = q.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    ExecuteCount = q.SyncCount,
                    UpdateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss"),

                })
            }.GetJsonByObj());
        }

        //通过单号下载单据
        public void DownloadOtherBillByNo()
        {
            Int32 shopId = LoginUser.getLoginShopId;
            IDataBase idatabase = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinConfig config = new RaldalinDal().GetRaldalinConfig(idatabase, shopId.ToString());

            // Surrounding spaces are trimmed before the blank check, so a value of only spaces is
            // rejected below.
            string otherBillNo = WebHelper.GetRequestParam("billNo").Trim();
            EOtherBill billType = WebHelper.GetRequestParam("billType").ToEnum<EOtherBill>(EOtherBill.采购);

            if (string.IsNullOrWhiteSpace(otherBillNo))
            {
                // The ApiException stops the method before any sync helper is created.
                throw new ApiException("单号编号为空");
            }
            
            MethodResult.ImportOrderResult result;
            if (billType == EOtherBill.采购退货)
            {
                result=new RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper.SyncAddBuyReturn(config).syncByNo(config, otherBillNo);
            }
            else
            {
                result = new RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper.SyncMoveBill(config).syncByNo(config, otherBillNo);
            }

            // Any failed import for this number turns into an exception. A result with zero
            // failures, even if nothing was imported, counts as success.
            if (result.failCount > 0)
            {
                throw new ApiException("单据下载失败");
            }

            // Reached only when the bill number was present and no import failed.
            write(true,true);
        }
    }
}
