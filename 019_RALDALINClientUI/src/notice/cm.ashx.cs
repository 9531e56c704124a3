/*
 * Receives push notices over HTTP and turns the body into an HH_Notice, then saves it with
 * RENMETRALiteHelper. When the save reports rows, it hands the notice id and push type to
 * SyncNoticeConsume through ThreadHelper.StartNew and answers success. getNotice first reads the
 * body as a typeid push, then as a stock push with a response list, and otherwise marks it
 * Unknown. As a result, a non-blank body always reaches SaveNotice as a notice object. The shop id
 * comes from the s request parameter.
 */
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using System;
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using RALDALIN.Client.Model;
using System.Linq;
using RALDALIN.SDK.HH;

namespace RALDALIN.Client.UI.notice
{
    public class cm : IHttpHandler
    {
        public bool IsReusable => false;

        /// <summary>
        /// A blank body throws API.ApiException before any parsing; ProcessRequest turns it into a
        /// text reply, and the log line at the end is skipped.
        /// </summary>
        public void Load()
        {
            var reqUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            var reqBody = WebHelper.GetReqBodyCtx;

            if (string.IsNullOrWhiteSpace(reqBody))
            {
                throw new API.ApiException($"body为空");
            }
            var notice = getNotice(reqUrl, reqBody);
            
            // Only a positive count starts background work, and the closure reads notice.Id after
            // SaveNotice has run.
            var saveCount = new RENMETRALiteHelper().SaveNotice(notice);
            if (saveCount > 0)
            {
                var shopId = WebHelper.GetRequestParam("s").ToInt32IfNull(0);
                // Load writes success right after handing the work to StartNew, without waiting on
                // anything StartNew returns.
                ThreadHelper.StartNew(() =>
                {
                    // The consumer receives only the notice Id and PushType cast to int, plus a
                    // config holding the shop id and a null sqliteFilePath.
                    var hHNoticeQuery = new HHNoticeQuery
                    {
                        NoticeId = notice.Id,
                        PushType = (int)notice.PushType,
                    };
                    var raldalinConfig = new RaldalinConfig
                    {
                        shopID = shopId,
                        sqliteFilePath = null,
                    };
                    var sync = new SyncNoticeConsume(raldalinConfig);
                    sync.doWork(raldalinConfig, hHNoticeQuery);
                });
                ResponseSuccess();
            }
            else
            {
                // A zero or negative count writes this retry message and starts no consumer.
                ResponseMsg($"保存推送信息失败，请重新推送");
            }

            // Both branches log here, with the full URL and the raw body.
            LogHelper.WriteLog($"reqUrl:{reqUrl};reqBody:{reqBody}");
        }

        /// <summary>
        /// Only API.ApiException becomes a text reply; other exceptions from parsing or saving
        /// propagate.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                Load();
            }
            catch (API.ApiException ex)
            {
                ResponseMsg(ex.Message);
            }
        }

        protected void ResponseMsg(string msg)
        {
            HttpContext.Current.Response.ContentType = "text/plain";
            HttpContext.Current.Response.Write(msg);
        }

        protected void ResponseSuccess()
        {
            HttpContext.Current.Response.ContentType = "text/plain";
            HttpContext.Current.Response.Write("success");
        }

        /// <summary>
        /// The null return for a blank body is only a guard, because Load has already thrown for
        /// that case.
        /// </summary>
        HH_Notice getNotice(string reqUrl, string reqBody)
        {
            if (string.IsNullOrWhiteSpace(reqBody))
            {
                return null;
            }

            var shopIdStr = WebHelper.GetRequestParam("s");
            // A missing s gives 0. For example, s=12 gives shopId 12, and the database name is
            // then read with GetappSettings("12", "dbname").
            var shopId = shopIdStr?.ToInt32() ?? 0;
            var dbname = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");
            // If the body does not parse as HHPushPtypeParam, it is saved as Unknown. That notice
            // keeps the shop id, dbname, URL and raw body, but DataJson is empty.
            var param = reqBody.ParseFormJson<HHPushPtypeParam>();
            if (param == null)
            {
                return new HH_Notice
                {
                    ShopId = shopId,
                    PushType = EHHPushModel.Unknown,
                    DatabaseName = dbname,
                    CustomerName = "",
                    DataJson = "",
                    RawUrl = reqUrl,
                    RawBody = reqBody,
                };
            }

            HH_Notice notice = null;
            // A non-blank typeid gives one entry with CMode P, operator add and the current local
            // time as yyyy-MM-dd HH:mm:ss; DataJson and RawBody both hold the whole body.
            if (!param.typeid.IsNullOrWhiteSpace())
            {
                notice = new HH_Notice
                {
                    ShopId = shopId,
                    PushType = EHHPushModel.@base,
                    DatabaseName = dbname,
                    CustomerName = "",
                    DataJson = reqBody,
                    RawUrl = reqUrl,
                    RawBody = reqBody,
                    BaseInfoList = new List<HH_Notice_BaseInfo>
                    {
                        new HH_Notice_BaseInfo
                        {
                            OperatorType = EHHOperatorType.add,
                            OperatorTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            CMode = "P",
                            TypeId = param.typeid,
                            OldTypeId = "",
                        }
                    }
                };
            }
            else
            {
                // Without a typeid, the body is parsed again as a stock push; a null result or a
                // null or empty response leaves notice null.
                var stockParam = reqBody.ParseFormJson<HHPushStockParam>();
                if (stockParam != null && stockParam.response != null && stockParam.response.Any())
                {
                    // Each response entry becomes its own entry with CMode S and TypeId taken from
                    // ptypeid, so two entries with ptypeid a and b give two entries; PushType is
                    // still base.
                    notice = new HH_Notice
                    {
                        ShopId = shopId,
                        PushType = EHHPushModel.@base,
                        DatabaseName = dbname,
                        CustomerName = "",
                        DataJson = reqBody,
                        RawUrl = reqUrl,
                        RawBody = reqBody,
                        BaseInfoList = stockParam.response.Select(r => new HH_Notice_BaseInfo
                        {
                            OperatorType = EHHOperatorType.add,
                            OperatorTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                            CMode = "S",
                            TypeId = r.ptypeid,
                            OldTypeId = "",
                        }).ToList()
                    };
                }
            }

            // This covers a body that matched neither shape. Unlike the parse-failure case above,
            // DatabaseName is left empty.
            if (notice == null)
            {
                return new HH_Notice
                {
                    ShopId = shopId,
                    PushType = EHHPushModel.Unknown,
                    DatabaseName = "",
                    CustomerName = "",
                    DataJson = "",
                    RawUrl = reqUrl,
                    RawBody = reqBody,
                };
            }

            return notice;

        }

    }


    /// <summary>
    /// Body shape for the typeid path; getNotice reads only typeid from it.
    /// </summary>
    public class HHPushPtypeParam
    {
        public string message { get; set; }
        public string basetype { get; set; }
        public string dealtype { get; set; }
        public string typeid { get; set; }
        public string code { get; set; }
    }
    /// <summary>
    /// Body shape for the stock path; response must be non-null and non-empty to build entries.
    /// </summary>
    public class HHPushStockParam
    {
        public string message { get; set; }
        public List<HHPushStockResponse> response { get; set; }
        public string code { get; set; }
    }
    /// <summary>
    /// One stock entry; getNotice copies its ptypeid into TypeId.
    /// </summary>
    public class HHPushStockResponse
    {
        public string ptypeid { get; set; }
        public int qty { get; set; }
        public string pusercode { get; set; }
        public string kusercode { get; set; }
        public string c2fullname { get; set; }
        public string prodate { get; set; }
        public string c1usercode { get; set; }
        public string custom4 { get; set; }
        public string custom3 { get; set; }
        public string custom2 { get; set; }
        public string custom1 { get; set; }
        public string blockno { get; set; }
        public string pfullname { get; set; }
        public string kfullname { get; set; }
        public string custom2rec { get; set; }
        public string custom1rec { get; set; }
        public string c1fullname { get; set; }
        public string ktypeid { get; set; }
        public int prec { get; set; }
        public int krec { get; set; }
        public int? qtyother { get; set; }
        public string c2usercode { get; set; }
    }
}
