/*
 * Customer handler with two JSON queries over logistics accounts: a sales account list and a
 * general account list. Each method resolves the database, the WLZ service and the config service
 * from the logged-in customer's shopId. It maps the customer to an ERP btype and fills a
 * WLZQueryParam with a date range chosen by the "type" request parameter. For A8, V1 and V3
 * versions it also adds a stype found through the config's Srec. Each method writes its own JSON
 * response and returns nothing, and the base handler override does no work.
 */
using System;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.UI.Customer
{
    public class ajax : BaseCustomerHandler
    {
        /// <summary>
        /// Empty override: no request work happens here; the public methods below produce the
        /// responses.
        /// </summary>
        public override void handler(HttpContext context)
        {
        }

        /// <summary>
        /// 获取销售物流账
        /// </summary>
        public void GetSaleWLZList()
        {
            // The database, WLZ service and config service are all keyed by the same shopId
            // string, so every lookup below targets the same shop.
            var db = DataBaseHelper.GetDB(LoginCustomer.getInfo.shopId);
            IWLZ service = SyncFactory.GetWLZ(LoginCustomer.getInfo.shopId);
            
            IConfig cfgService = SyncFactory.GetConfig(LoginCustomer.getInfo.shopId);
            WLZQueryParam param = new WLZQueryParam();
            // int.Parse throws on a non-numeric shopId; the btype found here supplies BtypeID and
            // ParID, which scope the query to this customer.
            var sysEtype = cfgService.GetErpBtypeByEcShopUserId(db, int.Parse(LoginCustomer.getInfo.shopId), LoginCustomer.getInfo.ecshopCustomerId);

            param.btypeId = sysEtype.BtypeID;
            param.ParID = sysEtype.ParID;
            param.shopId = LoginCustomer.getInfo.shopId;
            // Page size comes from the pagesize request parameter, with 1000 passed to
            // ToInt32IfNull as the fallback.
            param.pageSize = WebHelper.GetRequestParam("pagesize").ToInt32IfNull(1000);

            // Any "type" other than "1" to "4", including a missing one, skips the switch and
            // leaves startTime and endTime at whatever WLZQueryParam starts with.
            var datePreType = WebHelper.GetRequestParam("type");

            switch (datePreType)
            {
                case "1"://本周
                    {
                        param.startTime = TimeHelper.GetWeekFirstDay(DateTime.Now).ToString("yyyy-MM-dd");
                        param.endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                    break;
                case "2":
                    {
                        // The format puts a literal "01" in the day position, so the range runs
                        // from the first of the current month to today.
                        param.startTime = DateTime.Now.ToString("yyyy-MM-01");
                        param.endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                    break;
                case "3"://上月
                    {
                        // AddMonths(-1) is used for both ends, giving the first and the last day
                        // of the previous month.
                        param.startTime = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-01");
                        param.endTime = TimeHelper.GetMonthEndDay(DateTime.Now.AddMonths(-1)).ToString("yyyy-MM-dd");
                    }
                    break;
                case "4":
                    {
                        // Only the year and month of the month-end two months back survive the
                        // "yyyy-MM-01" format, so in month 7 the range starts on the 01 of month 5
                        // and ends today; GetWLZList's case "4" starts at the season's first day
                        // instead.
                        param.startTime = TimeHelper.GetMonthEndDay(DateTime.Now.AddMonths(-2)).ToString("yyyy-MM-01");
                        param.endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    }

                    break;
            }


            // Built before the version check so the same empty result can be returned when no
            // stype is found.
            BTypeWLZByUserApiPageResult<Model.QCTWLZSaleAccountModel> pageListEntity = new BTypeWLZByUserApiPageResult<Model.QCTWLZSaleAccountModel>();

            // For these versions the query must also carry a stype taken from the configured Srec;
            // without one, an empty page result is sent and the service is not called.
            if (LoginCustomer.IsA8() || LoginCustomer.IsV1() || LoginCustomer.IsV3())
            {
                var cfg = GetRaldalinConfig();
                var sInfo = cfgService.GetStypeInfoBySrec(db, cfg.Srec);
                if (sInfo == null)
                {
                    WebHelper.ResponseWrite(pageListEntity.GetJsonByObj(), true);
                    return;
                }
                param.StypeId = sInfo.StypeID;
            }

            // The service fills pageListEntity, replacing the empty placeholder, and the result is
            // written as JSON.
            pageListEntity = service.GetSaleAccountList(db, param);
            WebHelper.ResponseWrite(pageListEntity.GetJsonByObj(), true);
        }
        /// <summary>
        /// 获取物流账
        /// </summary>
        public void GetWLZList()
        {
            // Same setup as GetSaleWLZList, but this query sets neither ParID nor pageSize, and it
            // returns a PageListModleEntity shape.
            var db = DataBaseHelper.GetDB(LoginCustomer.getInfo.shopId);
            IWLZ service = SyncFactory.GetWLZ(LoginCustomer.getInfo.shopId);

            IConfig cfgService = SyncFactory.GetConfig(LoginCustomer.getInfo.shopId);
            WLZQueryParam param = new WLZQueryParam();
            var sysEtype = cfgService.GetErpBtypeByEcShopUserId(db, int.Parse(LoginCustomer.getInfo.shopId), LoginCustomer.getInfo.ecshopCustomerId);
            param.btypeId = sysEtype.BtypeID;
            param.shopId = LoginCustomer.getInfo.shopId;

            var datePreType = WebHelper.GetRequestParam("type");

            switch (datePreType)
            {
                
                case "1"://本周
                    {
                        param.startTime = TimeHelper.GetWeekFirstDay(DateTime.Now).ToString("yyyy-MM-dd");
                        param.endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                    break;
                case "2":
                    {
                        param.startTime = DateTime.Now.ToString("yyyy-MM-01");
                        param.endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    }
                    break;
                case "3"://上月
                    {
                        param.startTime = DateTime.Now.AddMonths(-1).ToString("yyyy-MM-01");
                        param.endTime = TimeHelper.GetMonthEndDay(DateTime.Now.AddMonths(-1)).ToString("yyyy-MM-dd");
                    }
                    break;
                case "4":
                    {
                        // Starts at TimeHelper.GetSeasonFirstDay of today, unlike the month-based
                        // start used by the sales list.
                        param.startTime = TimeHelper.GetSeasonFirstDay(DateTime.Now).ToString("yyyy-MM-dd");
                        param.endTime = DateTime.Now.ToString("yyyy-MM-dd");
                    }

                    break;
            
            }


            if (LoginCustomer.IsA8() || LoginCustomer.IsV1() || LoginCustomer.IsV3())
            {
                var cfg = GetRaldalinConfig();
                var sInfo = cfgService.GetStypeInfoBySrec(db, cfg.Srec);
                if (sInfo == null)
                {
                    // An empty PageListModleEntity keeps the response shape the same as a
                    // successful GetList call.
                    WebHelper.ResponseWrite(new Model.PageListModleEntity().GetJsonByObj(), true);
                    return;
                }
                param.StypeId = sInfo.StypeID;
            }

            WebHelper.ResponseWrite(service.GetList(db, param).GetJsonByObj(), true);
        }


    }
}
