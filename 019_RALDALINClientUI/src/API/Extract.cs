/*
 * Serves per-shop extract requests, reading input from the request's "data" or "scripts" parameter
 * and scoping every lookup to the current shop's ID. Redo checks the shop's schedule and ETL
 * limits, decides whether the redo covers the full range, and passes the serialized parameters to
 * ExtractRedoHelper. GetRedoStatus later reads that helper's status back. The query endpoints open
 * the shop database and delegate to ExtractDataDal. The ETL script endpoints store a DES-encrypted
 * copy under c:/qctetl and exchange it with the client AES-encrypted with the user's app secret
 * and app ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.UI.Utils;
using Raldalin.DESEncrypt;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;

namespace RALDALIN.Client.UI.API
{
    /// <summary>
    /// Factory.Invoke resolves classes in this namespace by name and calls their public
    /// parameterless instance methods, creating a fresh Extract for each call; shop and User come
    /// from APIBase.
    /// </summary>
    public class Extract : APIBase
    {
        /// <summary>
        /// 业务逻辑，返回请求成功没有
        /// </summary>
        /// <returns></returns>
        public RequestRedoResult Redo()
        {
            // ParseFormJson may yield null, so the null-conditional check below covers both a
            // missing body and a missing limitParam.
            var data = WebHelper.GetRequestParam("data").ParseFormJson<ErpExtractRedoParam>();

            if (data?.limitParam == null)
            {
                throw new ApiException("100", "参数异常");
            }

            var res = new RequestRedoResult();
            // The shop ID is overwritten with the logged-in shop's, so the redo file and settings
            // lookups use that shop whatever the request sent.
            data.shopId = this.shop.ID;

            // 判断重抽周几
            try
            {
                // isForceRedo skips only the two schedule checks; the ETL restriction and the
                // full-redo decision still run.
                if (!data.isForceRedo)
                {
                    checkExtractWeek(data);
                    checkShareTimeStamp(data);
                }
            }
            catch (Exception e)
            {
                // The exception is caught rather than rethrown, so execution continues to the ETL
                // check and file creation. Both schedule checks raise a message containing the
                // outside-window text, giving code 9999; other failures, such as an unparsable
                // setting, give code 1.
                res.result = false;
                res.code = 1;
                if (e.Message.Contains("未到开始分享时间"))
                {
                    res.code = 9999;
                }
                res.message = e.Message;
            }

            // 判断是否有etl脚本设置
            checkETLDefined(data);

            // The flag is only ever set to true here; when the rule says no, the client's own
            // isFullRedo value is kept as sent.
            if (JugeIsFullRedo(data))
            {
                data.isFullRedo = true;
            }
            // A false result means a redo task is already pending for this shop, which is reported
            // as an error below.
            res.result = ExtractRedoHelper.CreateRedoFile(data.shopId, data.GetJsonByObj());
            if (!res.result)
            {
                throw new ApiException("您有正在执行的重抽任务，请勿重复点击重抽");
            }


            return res;
        }

        /// <summary>
        /// 获取重抽状态
        /// </summary>
        /// <returns></returns>
        public ExtractRedoResult GetRedoStatus()
        {
            var res = new ExtractRedoResult();
            bool redoStatus = false;  // 是否在进度中
            var progresSchedule = String.Empty;  // 进度摘要

            // The out flag reports whether a redo is in progress; it is mapped to 9999 for running
            // and 0 for idle.
            progresSchedule = ExtractRedoHelper.ReadRedoStatusFile(this.shop.ID, out redoStatus);

            res.result = progresSchedule;
            res.redoStatus = redoStatus ? 9999 : 0;

            return res;
        }

        public object GetWarningProductCount()
        {
            var query = WebHelper.GetRequestParam("data").ParseFormJson<ErpExtractProductWaringCountParam>();
            // Both ends of the update time range are required; their format is checked by nothing
            // here and is left to the DAL.
            if (string.IsNullOrEmpty(query.updateStartTime) || string.IsNullOrEmpty(query.updateEndTime))
            {
                throw new ApiException("100", "参数异常");
            }

            var db = MyDBHelper.DataBaseHelper.GetDB(shop.ID.ToString());
            query.shopId = shop.ID;

            ExtractDataDal dal = new ExtractDataDal();
            return dal.GetExtractWarningProductCount(db, query);
        }

        public object IsDeleteOrder()
        {
            var query = WebHelper.GetRequestParam("data").ParseFormJson<ErpExtractIsDeleteOrderParam>();
            if (string.IsNullOrEmpty(query.ErpOrderId) || string.IsNullOrEmpty(query.ErpOrderNo))
            {
                throw new ApiException("100", "参数异常，ErpOrderId、ErpOrderNo 必填");
            }

            var db = MyDBHelper.DataBaseHelper.GetDB(shop.ID.ToString());
            query.shopId = shop.ID;

            ExtractDataDal dal = new ExtractDataDal();
            return dal.IsDeleteOrder(db, query);
        }

        public object GetUploadInfo()
        {
            var query = WebHelper.GetRequestParam("data").ParseFormJson<ErpGetUploadInfoOrderParam>();
            if (string.IsNullOrEmpty(query.startTime) || string.IsNullOrEmpty(query.endTime))
            {
                throw new ApiException("100", "参数异常，startTime、endTime 必填");
            }

            query.shopId = shop.ID;
            var db = MyDBHelper.DataBaseHelper.GetDB(shop.ID.ToString());
            ExtractDataDal dal = new ExtractDataDal();
            return dal.GetUploadInfo(db, query);
        }

        public object TriggerCheckData()
        {
            return "";
        }

        public object ETLScriptSetting()
        {
            var scripts = WebHelper.GetRequestParam("data");
            // The payload arrives AES-encrypted with the app secret and app ID. It is decrypted,
            // then re-encrypted with DES under the app secret alone before being written.
            scripts = EncryptHelper.DecryptAES(scripts, this.User.appsercet, this.User.appId);
            // There is one file per shop, named by prefixing the shop ID. GetETLScriptSetting
            // builds the same path, so both must change together.
            var path = $"c:/qctetl/{shop.ID}raldalin.sec";
            File.WriteAllText(path, Raldalin.DESEncrypt.DESEncrypt.Encrypt(scripts, this.User.appsercet));
            return true;
        }

        public object GetETLScriptSetting()
        {
            var path = $"c:/qctetl/{shop.ID}raldalin.sec";
            // With no saved scripts, a plain empty JSON object is returned instead of an AES
            // payload.
            if (!File.Exists(path)) return "{}";

            // Reverses ETLScriptSetting: the file is DES-decrypted with the app secret, then
            // AES-encrypted with the app secret and app ID for the client.
            return EncryptHelper.EncryptAES(Raldalin.DESEncrypt.DESEncrypt.Decrypt(File.ReadAllText(path), this.User.appsercet), User.appsercet, User.appId);
        }

        public DataTable TestSqlScripts()
        {
            // Unlike the other endpoints, the model comes from the "scripts" parameter and is
            // AES-decrypted before parsing.
            var model = EncryptHelper.DecryptAES(WebHelper.GetRequestParam("scripts"), User.appsercet, User.appId).ParseFormJson<ScriptQueryModelParam>();

            var shopid = shop.ID;
            // If the shop database wraps a MultiDb database, the query runs against that nested
            // one.
            var db = getErpDb(MyDBHelper.DataBaseHelper.GetDB(shopid.ToString()));

            var filter = "";
            if (!string.IsNullOrEmpty(model.where))
            {
                filter = "WHERE " + model.where;
            }
            // For example, queryFields "a,b", from "t" and where "x=1" give " SELECT a,b FROM t
            // WHERE x=1"; an empty where adds no WHERE.
            var sql = $" SELECT {model.queryFields} FROM {model.from}  {filter}";

            // Page size is capped at 100: a request for 500 gets 100, while any value of 100 or
            // less passes through unchanged.
            db.PageSize = model.pageSize > 100 ? 100 : model.pageSize;
            // A pageIndex of 0 is treated as the first page.
            if (model.pageIndex == 0)
            {
                model.pageIndex = 1;
            }

            if (db.IsSupportPaging)
            {
                // The query is wrapped as a derived table aliased y and ordered by y.{orderBy};
                // for example, orderBy "id" sorts by y.id.
                db.AddSelect($"({sql}) y ", $"y.{model.orderBy}");
                var tp = 0;

                return db.GetResultToTable(model.pageIndex, out shopid, out tp);
            }
            else
            {
                // Without paging support the whole result is returned, and pageSize and pageIndex
                // have no effect.
                return db.GetDataTable(sql);
            };

        }

        /// <summary>
        /// 获取全量重抽状态
        /// </summary>
        /// <returns></returns>
        public FullRedoStatusForBillResult GetBillFullRedoStatus()
        {
            var query = WebHelper.GetRequestParam("data").ParseFormJson<GetFullRedoStatusParam>();
            if (query == null)
            {
                throw new ApiException("100", "参数异常");
            }

            var path = AppDomain.CurrentDomain.BaseDirectory;
            // Directory.GetParent on a path ending in a separator returns that same directory. So
            // with a trailing separator, App_Data/userFullRedo sits inside the base directory.
            var pre = Path.Combine(Directory.GetParent(path).FullName, "App_Data", "userFullRedo");
            var file = Path.Combine(pre, $"{shop.ID}.fRedo");
            var historyFile = Path.Combine(pre, $"{shop.ID}.fhistory");
            var res = new FullRedoStatusForBillResult();
            // With no status file, a default result is returned instead of an error.
            if (File.Exists(file))
            {
                res = File.ReadAllText(file).ParseFormJson<FullRedoStatusForBillResult>();
            }

            // 历史
            res.historys = new List<FullRedoStatus>();
            // History is loaded only when queryStatus is 1 and the history file exists; otherwise
            // historys stays an empty list.
            if (query.queryStatus == 1 && File.Exists(historyFile))
            {
                var statuses = File.ReadAllText(historyFile);
                res.historys = statuses.ParseFormJson<List<FullRedoStatus>>();
            }

            return res;
        }

        #region private

        /// <summary>
        /// Returns the nested MultiDb database when one is configured, otherwise the database
        /// passed in.
        /// </summary>
        private IDataBase getErpDb(IDataBase db)
        {
            if (db.MultiDb?.DB == null)
            {
                return db;
            }

            return db.MultiDb.DB;
        }

        private void checkExtractWeek(ErpExtractRedoParam query)
        {
            // ExtractWeek lists day numbers as DayOfWeek counts them, from Sunday 0 to Saturday 6.
            // An empty setting allows every day.
            var weeksAppSetting = WebConfigHelper.GetShopAppSettings($"{query.shopId}", "ExtractWeek");
            if (string.IsNullOrEmpty(weeksAppSetting))
            {
                return;
            }

            // For example, "1,3,5" allows Monday, Wednesday and Friday. A non-numeric entry makes
            // int.Parse throw, which Redo reports with code 1.
            var set = weeksAppSetting.Split(',').Select(s => { return int.Parse(s); }).ToList();
            if (!set.Contains((int)DateTime.Now.DayOfWeek))
            {
                throw new Exception("异常：未到开始分享时间,用户设置了 周 " + weeksAppSetting + " 进行抽数");
            }
        }

        private void checkShareTimeStamp(ErpExtractRedoParam query)
        {
            // ShareTimeSpan is "start-end" in any time form DateTime.Parse accepts, such as
            // "22:00-02:00". Only the time of day is compared, and an empty setting allows any
            // time.
            var timespanSetting = WebConfigHelper.GetShopAppSettings($"{query.shopId}", "ShareTimeSpan");

            if (string.IsNullOrWhiteSpace(timespanSetting))
            {
                return;
            }

            var timeArray = timespanSetting.Split('-');
            var n = DateTime.Now;
            // A setting without a "-" leaves a single element, so reading timeArray[1] throws.
            var start = DateTime.Parse(timeArray[0]);
            var end = DateTime.Parse(timeArray[1]);

            TimeSpan s = new TimeSpan(start.Hour, start.Minute, start.Second);
            TimeSpan e = new TimeSpan(end.Hour, end.Minute, end.Second);
            TimeSpan now = new TimeSpan(n.Hour, n.Minute, n.Second);

            // A start later than the end means the window wraps past midnight. Trace 22:00-02:00:
            // at 01:00, now < e, so s becomes -02:00 and 01:00 is inside. At 23:00, e becomes
            // 26:00 and 23:00 is inside. At 12:00, e becomes 26:00 but 12:00 is before 22:00, so
            // it is rejected.
            if (s > e)
            {
                // 跨越0点的情况
                if (now < e)
                {
                    // 表示在第二天的 00:00 到 2:00
                    s = s.Add(new TimeSpan(-1, 0, 0, 0));
                }
                else
                {
                    // 在今天的 22：00 到 23：59
                    e = e.Add(new TimeSpan(1, 0, 0, 0));
                }
            }

            // Both ends of the window are inclusive.
            if (now < s || now > e)
            {
                throw new ApiException($"异常：未到开始分享时间, 经销商设置时间段为 : {start} 至 {end}");
            }
        }

        /// <summary>
        /// 判断是否应该全量
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        private bool JugeIsFullRedo(ErpExtractRedoParam query)
        {
            // For redoType 1 the redo is full only when both bill-date ends are given and no order
            // number narrows it.
            if (query.redoType == 1)
            {
                if (string.IsNullOrEmpty(query.limitParam?.billDateStartTime) ||
                    string.IsNullOrEmpty(query.limitParam?.billDateEndTime))
                {
                    return false;
                }

                return string.IsNullOrEmpty(query.limitParam?.erpOrderNo);
            }
            else if (query.redoType == 2)
            {
                // For redoType 2 the redo is full when neither a product number nor a warehouse
                // number is given.
                return string.IsNullOrEmpty(query.limitParam?.erpProductNo) &&
                    string.IsNullOrEmpty(query.limitParam?.wareHouseNo);
            }

            // Any other redo type is not treated as full.
            return false;
        }
        
        /// <summary>
        /// 通用版本仅支持按照时间范围重抽
        /// </summary>
        /// <param name="query"></param>
        private void checkETLDefined(ErpExtractRedoParam query)
        {
            // Only the DataHub ERP type is restricted: for it, a redo that names an order number
            // is refused, so it must go by time range.
            var erp = WebConfigHelper.GetShopAppSettings(shop.ID.ToString(), "erptype").ToEnum(EnumErpType.None);
            if (erp == EnumErpType.DataHub)
            {
                if (!string.IsNullOrEmpty(query.limitParam?.erpOrderNo))
                {
                    throw new ApiException("抽数通用版本仅支持按照时间范围重抽");
                }
            }
        }

        #endregion
    }
}
