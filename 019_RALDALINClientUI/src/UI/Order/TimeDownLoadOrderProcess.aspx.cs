/*
 * Streams a live progress page while downloading orders in a date range. Page_Load first flushes
 * an HTML shell that defines the JavaScript addInfo function. Then downOrdersByTime reads
 * startTime and endTime, enforces a monthly quota stored in the shop's ext config, and pages
 * through RaldalinServiceAPI.OrderGetAll. Each returned order is inserted through one shared
 * SyncGetOrder. Every step writes a flushed script fragment that calls addInfo. A final message
 * ends the response.
 */
using RALDALIN.Client.Business;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Web;

namespace RALDALIN.Client.UI.UI.Order
{
    public partial class TimeDownLoadOrderProcess : BasePage
    {
        /// <summary>
        /// Created lazily in addBill and reused for every page of results in this request.
        /// </summary>
        private SyncGetOrder syncOrder = null;
        /// <summary>
        /// When false, write is a no-op, so neither progress output nor Response.End happens.
        /// </summary>
        private bool isWirteInfo = true;
        public TimeDownLoadOrderProcess() : base()
        {

        }

        public TimeDownLoadOrderProcess(bool isWirte)
        {
            this.isWirteInfo = isWirte;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The shell must be flushed before any write call, because each fragment calls addInfo
            // and only works once that function exists in the browser.
            Response.Clear();
            Response.Write(gethtml());
            Response.Flush();
            downOrdersByTime();
        }

        private void downOrdersByTime()
        {
            Response.Clear();
            var cfg = this.GetRaldalinConfig();
            // write(..., true) calls Response.End, which in ASP.NET raises ThreadAbortException.
            // The dedicated catch swallows that exception so a normal end is not reported as an
            // import error by the general catch.
            try
            {
                string startTime = WebHelper.GetRequestParam("startTime");

                string endTime = WebHelper.GetRequestParam("endTime");

                // A missing parameter fails on Trim and bad text fails in Parse. Either failure is
                // reported through the general catch as an import error.
                DateTime BeginTime = DateTime.Parse(startTime.Trim());

                DateTime EndTime = DateTime.Parse(endTime.Trim());

                // Reading the count also records one more use. So the check itself consumes a use,
                // even when the limit is then refused.
                int total = GetToMonthCanSyncCount(cfg.shopID);

                if (total >= MonthMaxSyncTotal)
                {
                    write("根据时间范围强制下载订单使用次数已使用完", true);
                    return;
                }

                // The remaining count uses the value read before the increment. With 3 uses
                // already stored, this shows 10 - 3 = 7.
                write(string.Format("根据时间范围强制下载订单本月还剩：{0}次",(MonthMaxSyncTotal - total)), false);

                downOrders(BeginTime, EndTime, cfg);
            }
            catch (System.Threading.ThreadAbortException tex)
            {
                //这里是强制中断线居exception
            }
            catch (Exception ex)
            {
                write("导入出现异常：" + ex.Message, true);
            }
        }

        private void downOrders(DateTime BeginTime, DateTime EndTime, RaldalinConfig cfg)
        {
            write("开始下载订单时间范围：" + BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "至" + EndTime.ToString("yyyy-MM-dd HH:mm:ss"), false);


            // The client is built from the shop's appSecret, AccessToken and shopID in the config.
            RaldalinServiceAPI qsa = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);

            Dictionary<string, string> dic = new Dictionary<string, string>();

            dic["orderState"] = "";
            dic["startTime"] = BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
            dic["endTime"] = EndTime.ToString("yyyy-MM-dd HH:mm:ss");
            dic["timeType"] = "0";//按下单时
            dic["page"] = "1";
            dic["pageSize"] = "10";//10笔订单提交一次
            int pageCount = 0;


            CoreAPIResult<OrdersListResult> result;
            int page = 1;
            // This do-while always sends at least one request. pageCount is 0 until a successful
            // reply sets it, and the loop runs while pageCount >= page. With pageCount 3, pages 1
            // to 3 are fetched and page 4 stops the loop. If the first call fails, the loop stops
            // after one request.
            do
            {
                dic["page"] = page.ToString();
                result = qsa.OrderGetAll(dic);
                if (result != null && result.code == 0)
                {
                    if (result.result?.orders != null)
                        addBill(result.result.orders, cfg);
                }
                // pageCount is updated only on a successful reply. A failed later page keeps the
                // previous value, so the loop moves on to the next page.
                if (result != null && result.code == 0 && result.result != null)
                {
                    pageCount = result.result.pageCount;
                }
                page++;
            }
            while (pageCount >= page);
            write("订单下载完成", true);
        }

        

        /// <summary>
        /// 获取本月可以用强制同步的个数
        /// </summary>
        /// <returns></returns>
        public int GetToMonthCanSyncCount(int shopId)
        {
            int count = 0;
            IDataBase DB = DataBaseHelper.GetDB(shopId.ToString());
            string word = EnumIdentification.强制同步订单当月已同步次数.ToString();

            RaldalinDal qctdal = new RaldalinDal();

            RaldalinExtConfig ecfg = qctdal.GetRaldalinExtConfig(DB, shopId, word);

            if (ecfg != null)
            {
                //判断是否是本月的
                if (ecfg.KeyDesc == DateTime.Now.ToString("yyyy-MM"))
                {
                    count = ecfg.KeyValue.ToInt32IfNull(0);
                }
            }
            // The saved record always holds count + 1 for the current month. Example: stored month
            // equal to now with value 3 returns 3 and saves 4. A stored earlier month returns 0
            // and saves 1.
            ecfg = new RaldalinExtConfig()
            {
                ShopId = shopId,
                KeyWord = word,
                KeyValue = (count + 1).ToString(),
                KeyDesc = DateTime.Now.ToString("yyyy-MM")
            };

            qctdal.SaveExtConfig(DB, ecfg);
            return count;
        }

        /// <summary>
        /// The monthly limit that downOrdersByTime compares against the stored count.
        /// </summary>
        public int MonthMaxSyncTotal = 10;


        //订单表的信息 进库操作开始
        public void addBill(List<OrderIndexResult> list, RaldalinConfig cfg)
        {
            // The SyncGetOrder is built once and then kept, so later pages reuse it with the cfg
            // from the first call.
            if (syncOrder == null)
            {
                syncOrder = new SyncGetOrder(cfg);
            }
            foreach (var model in list)
            {
                write("正在下载订单:" + model.orderID, false);
                // Orders are inserted one at a time, each in a single-item list, so the progress
                // line written above comes before each insert.
                syncOrder.insertIntoDb(new List<OrderIndexResult>() { model }, cfg, -1);
            }
        }

        private void write(string info, bool isEnd = false)
        {
            // Returning early here also skips Response.End, so with output off, execution carries
            // on past calls meant to end the response.
            if (!isWirteInfo) return;
            Response.Clear();
            // Clear drops only unsent buffered output, since earlier content has already been
            // flushed. JavaScriptStringEncode keeps quotes and line breaks in the text from
            // breaking the single-quoted script argument.
            Response.Write("<script>addInfo('" + HttpUtility.JavaScriptStringEncode(info) + "')</script>");
            Response.Flush();
            if (isEnd) Response.End();
        }

        private string gethtml()
        {
            // Static shell: addInfo appends each message as a paragraph to #resultInfo using
            // jQuery, which is loaded from /UI/js.
            return @"<!DOCTYPE html>
                            <html xmlns='http://www.w3.org/1999/xhtml'>
                            <head>
	                            <meta http-equiv='Content-Type' content='text/html; charset=utf-8'>
                                <title>根据时间范围强制下载订单</title>
                                <link href=""../css/style.css"" rel=""stylesheet"" />
                                <link href=""../css/setshop.css"" rel=""stylesheet"" />
                                <script src='/UI/js/jquery-1.8.0.min.js' type='text/javascript'></script>
                                   <style>
                                    .center { width: 800px; margin: 0 auto; position: relative; color: #333;  background: #fff;min-height:100px}
                                    .tit-td { font-size: 16px; text-align: center; height: 50px; line-height: 50px; }
                                    .td-tit { width: 70px }
                                    .td-txt { width: 220px; }
                                    .content_title{ height: 40px;font: bold 18px/40px microsoft yahei;padding-left: 30px;color: #333;background: #fff; text-align: center;}
                                    html { width: 100%; height: 100%; }
                                    #resultInfo p{ line-height:20px;}
                                </style>
                            </head>
                            <body class='bgGuide' style='width: 100%;'>
                                 <div class=""center"">
                                    <div class='content_title'>
                                        根据时间范围强制下载订单
                                    </div>
                                   <div class='content news' id='resultInfo'></div>
                                </div>
                                <script>
                                    function addInfo(info) {
                                        $('#resultInfo').append('<p>' + info + '</p>');
                                    }
                                </script>
                            </body>
                            </html>";

        }

    }
}
