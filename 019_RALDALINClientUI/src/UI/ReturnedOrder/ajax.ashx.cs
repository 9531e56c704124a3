/*
 * Serves the returned-order AJAX calls for the logged-in shop, picking one action from the mth
 * request parameter. Each action opens the shop's database from the login shop id. The list
 * actions page through stored job batches or order logs and write JSON rows. The download and
 * callback actions load the shop's Raldalin config and hand it to a sync object. TimeDownLoad
 * queries the remote API by date range under a monthly quota, which is counted in the extended
 * config. addReturnBill stores each downloaded order through a SyncGetReturnedOrder kept in a
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK;
using RALDALIN.Client.Model.APIResult;

using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using System.Data;
using RALDALIN.Client.Business.Sync.WinServiceWork;

namespace RALDALIN.Client.UI.UI.ReturnedOrder
{

    /// <summary>
    /// 退货单处理
    /// @date 2015-09-09
    /// </summary>
    public class ajax : BaseHandler
    {
        /// <summary>
        /// Dispatches on the lower-cased mth parameter; a value that matches no case falls through
        /// the switch and writes no response.
        /// </summary>
        public override void handler(System.Web.HttpContext context)
        {
            string act = WebHelper.GetRequestParam("mth").ToLower();
            switch (act)
            {
                case "returnedorderjoblist": ReturnedOrderJobList(); break;
                case "downallreturnedorder": DownAllReturnedOrder(); break;
                case "returnedordersuccesslist": ReturnedOrderSuccessList(); break;
                case "returnedordercallback": ReturnedOrderCallBack(); break;
                case "returnedorderfaillist": ReturnedOrderFailList(); break;
                case "downreturnedorder": DownReturnedOrder(); break;

            }
        }



        /// <summary>
        /// 获取当天拉取记录
        /// </summary>
        private void ReturnedOrderJobList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);//每页大小
            int pageIndex = WebHelper.GetRequestParam("page").ToInt(1);
            int sumSuccessCount = 0;
            int totallength = 0;
            var dal = new RaldalinReturnedOrderDal();
            int shopid = LoginUser.getLoginShopId;
            IDataBase dataBase = DataBaseHelper.GetDB(shopid.ToString());
            // GetReturnedOrderJobList fills sumSuccessCount and totallength through out
            // parameters; below, totallength is sent as Pages and sumSuccessCount as Page.
            List<RaldalinReturnedOrderJobbatch> list = dal.GetReturnedOrderJobList(dataBase, shopid, pageSize, pageIndex, out sumSuccessCount, out totallength);
            //添加是否启用自动同步退货单
            RaldalinConfig raldalinConfig = (new RaldalinDal()).GetRaldalinConfig(dataBase, shopid.ToString());
            // Info tells the client whether automatic returned-order sync is on: it is false when
            // extCfg is missing and otherwise mirrors isSyncReturnedOrder. Each row joins
            // BeginTime and EndTime into one display range string.
            WebHelper.ResponseWrite(new
            {
                Pages = totallength,
                Page = sumSuccessCount,
                pageSize = pageSize,
                Rows = list.Select(q => new
                {
                    ID = q.ID,
                    Timediff = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),//开始结束时间
                    totalCount = q.DataCount,//共拉取的数据条数
                    failed = q.failCount,//同步失败条数
                    successful = q.successCount,//成功条数
                }),Info=raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncReturnedOrder
            }.GetJsonByObj(), true);
        }
         


        /// <summary>
        /// 全部下载
        /// </summary>
        private void DownAllReturnedOrder()
        {
            int ShopId = LoginUser.getLoginShopId;
            IDataBase dataBase = DataBaseHelper.GetDB(ShopId.ToString());
            RaldalinConfig raldalinConfig = (new RaldalinDal()).GetRaldalinConfig(dataBase, ShopId.ToString());
            // The sync object is built from the shop config, and the same config is passed again
            // to TimeCallBack; isHandle is written once TimeCallBack returns.
            SyncGetReturnedOrder syncReturnOrder = new SyncGetReturnedOrder(raldalinConfig);
            syncReturnOrder.TimeCallBack(raldalinConfig);
            WebHelper.ResponseWrite(new { isHandle = 1 }.GetJsonByObj(), true);

           
        }

        /// <summary>
        /// 退货单关联单据-成功列表
        /// </summary>
        private void ReturnedOrderSuccessList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("page").ToInt(1);
            int sumSuccessCount = 0;
            int totallength = 0;
            string keyword = WebHelper.GetRequestParam("keyword");
            // The keyword goes under the orderno key as-is, and GetReturnedOrderSuccessList
            // receives it together with the paging values.
            Dictionary<string, string> dw = new Dictionary<string, string>();//拼接成单号搜索
            dw["orderno"] = keyword;          

            var dal = new RaldalinReturnedOrderDal();
            int ShopId = LoginUser.getLoginShopId;
            IDataBase dataBase = DataBaseHelper.GetDB(ShopId.ToString());
            List<RALDALINReturnedOrderLog> list = dal.GetReturnedOrderSuccessList(dataBase, ShopId, dw, pageSize, pageIndex, out sumSuccessCount, out totallength);

            WebHelper.ResponseWrite(new
            {             
                Pages = totallength,
                Page = sumSuccessCount,
                pageSize = pageSize,
                Rows = list == null ? null : list.Select(q => new
                {
                    ID = q.ID,//raw数据库id
                    ReturnedOrderId = q.ReturnedOrderId,//返回的单号
                    ErpReturnedOrderId = q.ErpReturnedOrderId,//本地ERP退货单号
                    content = q.content,//内容
                    skuName = q.content.ParseFormJson<returnedOrderListResult>()?.returnedItems?.Select(i=>i.skuName).ToList(),//商品名称
                    desc = q.desc,//描述                       
                    syncStatus = q.syncStatus,//同步状态1成功0失败
                    syncStatusName = EnumHelper.GetMemberDescription<EnumErpOrderSyncStatus>(q.syncStatus),//同步状态描述                                       
                    createTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss")//生成时间

                })
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 回写
        /// @date 2016-7-20
        /// </summary>
        private void ReturnedOrderCallBack()
        {
            int ShopId = LoginUser.getLoginShopId;
            IDataBase dataBase = DataBaseHelper.GetDB(ShopId.ToString());
            RaldalinConfig raldalinConfig = (new RaldalinDal()).GetRaldalinConfig(dataBase, ShopId.ToString());
            // Follows the same steps as DownAllReturnedOrder but uses the callback sync class,
            // then reports isHandle after TimeCallBack returns.
            SyncReturnedOrderCallBack SyncReturnedOrderCallBack = new SyncReturnedOrderCallBack(raldalinConfig);
            SyncReturnedOrderCallBack.TimeCallBack(raldalinConfig);
            WebHelper.ResponseWrite(new { isHandle = 1 }.GetJsonByObj(), true);

        }

        /// <summary>
        /// 退货单关联单据-失败列表
        /// </summary>
        private void ReturnedOrderFailList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("page").ToInt(1);
            int sumSuccessCount = 0;
            int totallength = 0;
            var dal = new RaldalinReturnedOrderDal();
            int ShopId = LoginUser.getLoginShopId;
            IDataBase dataBase = DataBaseHelper.GetDB(ShopId.ToString());
            string keyword = WebHelper.GetRequestParam("keyword");
            Dictionary<string, string> dw = new Dictionary<string, string>();//拼接成单号搜索
            dw["orderno"] = keyword;
           
            // GetFailList takes the same orderno filter and paging as the success list; its rows
            // add updateTime and syncCount, the number of sync attempts recorded for that log.
            List<RALDALINReturnedOrderLog> list = dal.GetFailList(dataBase, ShopId, dw, pageSize, pageIndex, out sumSuccessCount, out totallength);
            WebHelper.ResponseWrite(new
            {
                Pages = totallength,
                Page = sumSuccessCount,
                pageSize = pageSize,
                Rows = list.Select(q => new
                {
                    ID = q.ID,//raw数据库id
                    ReturnedOrderId = q.ReturnedOrderId,//返回的单号
                    content = q.content,//内容
                    desc = q.desc,//描述                       
                    createTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),//生成时间
                    updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),//更新时间
                    syncCount = q.syncCount,//同步次数
                })
            }.GetJsonByObj(), true);
        }

        private void DownReturnedOrder()
        {
            int ShopId = LoginUser.getLoginShopId;
            IDataBase dataBase = DataBaseHelper.GetDB(ShopId.ToString());
            RaldalinConfig raldalinConfig = (new RaldalinDal()).GetRaldalinConfig(dataBase, ShopId.ToString());

            string logId = WebHelper.GetRequestParam("logId"); //日志ID
            // When the config has no extCfg or returned-order sync is off, nothing is fetched and
            // isHandle is still written.
            if (raldalinConfig.extCfg != null && raldalinConfig.extCfg.isSyncReturnedOrder)
            {               
                SyncGetReturnedOrder syncReturnOrder = new SyncGetReturnedOrder(raldalinConfig);
                // Order matters here: the batch from getBatch is passed to the fetch, addBatch
                // records it with the results and returns the batch with its ID, and insertIntoDb
                // needs that ID to link each order to the batch.
                RaldalinReturnedOrderJobbatch raldalinReturnedOrderJobbatch = syncReturnOrder.getBatch(raldalinConfig);//获取批次信息

                ReturnedResult results = syncReturnOrder.getReturnedOrder(raldalinReturnedOrderJobbatch, raldalinConfig, logId);//获取批次关联的退货单

                raldalinReturnedOrderJobbatch = syncReturnOrder.addBatch(raldalinConfig, raldalinReturnedOrderJobbatch, results);//添加批次内容      

                // A null result or a batch ID below 1 leaves the method before insertIntoDb and
                // before the isHandle response.
                if (results == null || raldalinReturnedOrderJobbatch.ID < 1)
                {                 
                    return;
                }
                syncReturnOrder.insertIntoDb(results.returnedOrderList, raldalinConfig, raldalinReturnedOrderJobbatch.ID); //将数据插入本地数据库
            }
            WebHelper.ResponseWrite(new { isHandle = 1 }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 定时下载退货单服务---通过时间范围下载退单
        /// </summary>
        public void TimeDownLoad()
        {
            string startTime = WebHelper.GetRequestParam("startTime");//开始日期
            string endTime = WebHelper.GetRequestParam("endTime");//结束日期
            // DateTime.Parse throws FormatException when the trimmed text is not a date, and
            // nothing here catches it.
            DateTime BeginTime = DateTime.Parse(startTime.Trim());//开始时间
            DateTime EndTime = DateTime.Parse(endTime.Trim());//结束时间
            int page = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);
              //获取全局配置
            RaldalinConfig raldalinConfig = GetRaldalinConfig();

            //如果超过每个月只能下载10次  出错
            string message = string.Format("当前应用名称信息：【{0}】<br/>", LoginUser.GetLoginShop.EcshopName);
            message += string.Format("开始下载退货单时间范围：{0}至{1}<br/>", BeginTime.ToString("yyyy-MM-dd HH:mm:ss"), EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
            // The monthly quota is checked and consumed only on page 1, so paging through one
            // range counts as a single use. GetToMonthCanSyncCount returns the uses made before
            // this one; with MonthMaxSyncTotal at 10, a returned 3 passes and reports 7 left,
            // while 10 is refused.
            if (page == 1)
            {
                int toMonthCanSyncCount = GetToMonthCanSyncCount(raldalinConfig.shopID);
                if (toMonthCanSyncCount >= MonthMaxSyncTotal)
                {
                    writeError(-1, string.Format("根据时间范围强制下载退货单使用次数已使用完"));
                    return;
                }
                else
                {
                    message += string.Format("根据时间范围强制下载退货单本月还剩：{0}次", MonthMaxSyncTotal - toMonthCanSyncCount);
                }
            }
            // getReturnedOrder returns null when the API code is non-zero, which is reported as an
            // error.
            Model.APIResult.CoreAPIResult<Model.APIResult.ReturnedResult> getFenxiaoOrders = getReturnedOrder(BeginTime, EndTime, raldalinConfig, page);
            if (getFenxiaoOrders == null)
            {
                writeError(-1, "下载退货单失败");
                return;
            }
            // The response echoes the requested page, the API's page count and total, an ID,
            // status and create time for each order, and the message built above.
            var dic = new
            {
                page = page,
                pages = getFenxiaoOrders.result.pageCount,
                count = getFenxiaoOrders.result.total,
                rows = getFenxiaoOrders.result.returnedOrderList.Select(q => new
                {
                    ID = q.returnedOrderID,
                    Status = q.returnedOrderStatus,
                    CreateTime = q.createTime,
                }),
                Msg = message
            };
            write(dic, true);
        }
    
        /// <summary>
        /// 根据查询条件查询退货单的数据
        /// </summary>
        /// <param name="BeginTime">开始时间</param>
        /// <param name="EndTime">结束时间</param>
        /// <param name="raldalinConfig">QCT配置信息</param>
        /// <param name="pageIndex">分页下标</param>
        /// <returns>API结果</returns>
        private CoreAPIResult<ReturnedResult> getReturnedOrder(DateTime BeginTime, DateTime EndTime, RaldalinConfig raldalinConfig, int pageIndex)
        {
            // The API is always asked for 10 orders per page with timeType 0;
            // CalculateReturnedOrder is sent as 1 only when the config flag is set and is left out
            // otherwise.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("startTime", BeginTime.ToString("yyyy-MM-dd HH:mm:ss"));
            parameters.Add("endTime", EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
            parameters.Add("timeType", "0");
            parameters.Add("pageSize", "10");
            if (raldalinConfig.CalculateReturnedOrder)
            {
                parameters.Add("CalculateReturnedOrder", "1");
            }

            parameters.Add("page", pageIndex.ToString());

            // The API client is built from the config's secret, access token and shop ID.
            RaldalinServiceAPI api = new RaldalinServiceAPI(raldalinConfig.appSecret, raldalinConfig.AccessToken,raldalinConfig.shopID);
            //根据条件查询数据
            CoreAPIResult<ReturnedResult> resultList = api.ReturnedOrderGetAll(parameters);
            // Returning here on a non-zero code means addReturnBill never runs, so a failed query
            // stores nothing locally.
            if (resultList.code != 0)
            {
                return null;
            }
            //将数据插入到ERP退货单表中  在下载退货单的时候 同时就添加到退货单表中
            addReturnBill(resultList.result.returnedOrderList, raldalinConfig);
            return resultList;
        }

        /// <summary>
        /// 月最大同步数 默认为10次
        /// </summary>
        public int MonthMaxSyncTotal = 10;


        /// <summary>
        /// 本月已强制下载次数
        /// </summary>
        /// <param name="shopId"></param>
        public int GetToMonthCanSyncCount(int shopId)
        {
            // The counter lives in the extended config row keyed by ReturnedOrderMonthSyncCount,
            // with KeyValue holding the count and KeyDesc holding the yyyy-MM month it belongs to.
            int count = 0;
            IDataBase dataBase = DataBaseHelper.GetDB(shopId.ToString());
            string keyword = EnumIdentification.ReturnedOrderMonthSyncCount.ToString();
            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinExtConfig raldalinExtConfig = raldalinDal.GetRaldalinExtConfig(dataBase, shopId, keyword);
            if (raldalinExtConfig != null)
            {
                // A row from another month counts as zero, so the quota resets when the month
                // changes: a matching month with KeyValue 3 returns 3 and saves 4, while a row
                // from an earlier month returns 0 and saves 1.
                if (raldalinExtConfig.KeyDesc == DateTime.Now.ToString("yyyy-MM"))
                {
                    count = raldalinExtConfig.KeyValue.ToInt32IfNull(0);
                }
            }
            //更新强制下载的次数 不管是在这个月内 还是在月初 
            raldalinExtConfig = new RaldalinExtConfig()
            {
                ShopId = shopId,
                KeyWord = keyword,
                KeyValue = (count + 1).ToString(),
                KeyDesc = DateTime.Now.ToString("yyyy-MM")
            };
            // The save runs on every call, whatever the count, so each call raises the stored
            // value by one.
            raldalinDal.SaveExtConfig(dataBase, raldalinExtConfig);
            return count;
        }
        /// <summary>
        /// 添加退货单
        /// </summary>
        /// <param name="list"></param>
        /// <param name="cfg"></param>
        public void addReturnBill(List<Model.APIResult.returnedOrderListResult> list, RaldalinConfig cfg)
        {
            // Any exception from building the syncer or from an insert ends the loop and is
            // discarded, so getReturnedOrder still returns the API result.
            try
            {
                // The syncer is created on first use and kept in the field, so later calls on the
                // same handler instance reuse the config from the first call.
                if (syncReturnOrder == null)
                {
                    syncReturnOrder = new SyncGetReturnedOrder(cfg);
                }

                foreach (var i in list)
                {
                    // Each order is inserted alone, as a one-item list with batch ID -1 instead of
                    // an ID from addBatch.
                    syncReturnOrder.insertIntoDb(new List<returnedOrderListResult>() { i }, cfg, -1);
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Set lazily by addReturnBill; DownReturnedOrder and DownAllReturnedOrder build their own
        /// local instances instead.
        /// </summary>
        private SyncGetReturnedOrder syncReturnOrder;

    }



}
