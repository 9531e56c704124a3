/*
 * Logs a shop's operation when the request's path and mth parameter match an entry in a mapping
 * read from app_data/LogMapper.xml. The mapping is loaded lazily and held in a static field.
 * recordOperatLog finds the match, builds a new log entry with request details, and writes it to
 * the shop's database on a thread-pool thread.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Threading;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.UI.Utils
{
    /// <summary>
    /// 做记录需要记录成功的操作
    /// </summary>
    public class RaldalinOperationHelper
    {
        private static List<RaldalinOperationLog> _LogMapper;
        public static List<RaldalinOperationLog> getLogMapper
        {
            get
            {
                // Only a non-null result is cached, so a load that yields null is retried on the
                // next call.
                if (_LogMapper != null) return _LogMapper;
                _LogMapper = "~/app_data/LogMapper.xml".PareFormXMLByPath<List<Model.RaldalinOperationLog>>(false);
                return _LogMapper;
            }
        }
        public static void recordOperatLog()
        {
            if (getLogMapper == null) return;
            int shopId = LoginUser.getLoginShopId;
            if (shopId == 0) return;

            string webpath = WebHelper.RequestPath;
            string mth = WebHelper.GetRequestParam("mth");

            var model = getLogMapper.Find(x => x.webPath.ToLower() == webpath.ToLower() && x.keyword.ToLower() == mth.ToLower());
            if (model == null) return;
            // The matched entry is the shared cached object, so this request logs a new entry with
            // its keyword, module and description.
            model = new RaldalinOperationLog { keyword = model.keyword, module = model.module, OperationInfo = model.OperationInfo };
            model.webPath = webpath.ToLower();
            model.IP = WebHelper.ClientIP;
            model.reqbody = WebHelper.GetReqBodyCtx;
            model.rawUrl = WebHelper.RawUrl;
            model.shopId = shopId;

            Business.Sync.RALDALIN.RaldalinOperationLogDal logDal = new Business.Sync.RALDALIN.RaldalinOperationLogDal();
            // Request values are read above, on the request thread, and the worker uses only the
            // captured model and shopId; any failure while writing is swallowed and never reaches
            // the caller.
            ThreadPool.QueueUserWorkItem(_ => {
                try {
                    var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
                    logDal.AddLog(db, model);
                } catch { }
            });
        }
    }
}
