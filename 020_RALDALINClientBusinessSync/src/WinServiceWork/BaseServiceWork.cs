/*
 * Runs a sync job on a timer and gives subclasses shared helpers for the work each tick does. A
 * derived class implements TimeCallBack, and Start creates a Timer that passes _data to that
 * callback every Period milliseconds. A job may opt in to error upload through isUploadErrorLog;
 * it then registers the shop's database error handling and starts a single background uploader.
 * Before extracting, CheckShareTimeSpan limits work to configured weekdays and hours, and a forced
 * redo bypasses both checks. ReRequestMethod and its CoreAPI wrappers retry failing calls, and the
 * wrappers turn a final failure into a code -1 result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Threading;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using System.Web;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.Msg.Push;

namespace RALDALIN.Client.Business.Sync.WinServiceWork
{
    public abstract class BaseServiceWork : IServiceWork
    {
        /// <summary>
        /// Null until Start runs and again after Stop.
        /// </summary>
        protected Timer timer;
        /// <summary>
        /// Bound to the abstract TimeCallBack in the (dueTime, period) constructor, so every
        /// derived instance's timer calls its own override.
        /// </summary>
        protected TimerCallback timeCallBack;
        public abstract void TimeCallBack(object obj);

        /// <summary>
        /// Chains to the timer constructor with a 100 ms first delay and a 60000 ms period, then
        /// stores the data; _data must be set before uploadErrorRegister runs because that method
        /// casts it to RaldalinConfig.
        /// </summary>
        public BaseServiceWork(object obj) : this(100, 60000)
        {
            _data = obj;
            // isUploadErrorLog is virtual and is read inside the base constructor, so an override
            // must return its answer without relying on anything the derived constructor body
            // sets.
            if (isUploadErrorLog)
                uploadErrorRegister();
        }

        public BaseServiceWork(object obj,ErpExtractRedoParam param) : this(100,60000)
        {
            _data = obj;
            // The redo parameter is stored before error registration, so CheckShareTimeSpan can
            // later see isForceRedo.
            _RedoParam = param;

            if (isUploadErrorLog)
                uploadErrorRegister();
        }

        public object _data
        {
            get;
            set;
        }

        public ErpExtractRedoParam _RedoParam
        {
            get;
            set;
        }

        protected virtual bool isUploadErrorLog { get { return false; } }

        public BaseServiceWork(int dueTime, int period)
        {
            timeCallBack = new TimerCallback(TimeCallBack);
            DueTime = dueTime;
            Period = period;
        }
        /// <summary>
        /// 定时器开始时间
        /// </summary>
        public int DueTime
        {
            get;
            set;
        }
        /// <summary>
        /// 定时器周期
        /// </summary>
        public int Period
        {
            get;
            set;
        }
        /// <summary>
        /// 定时任务开始启动
        /// </summary>
        public void Start()
        {
            // Start must be called before Stop. Each call creates a new Timer that passes _data as
            // the state object to every TimeCallBack invocation.
            timer = new Timer(timeCallBack, _data, DueTime, Period);
        }
        /// <summary>
        /// 定时任务开始结束
        /// </summary>
        public void Stop()
        {
            // Stop throws if Start was never called, because timer is still null.
            timer.Dispose();
            timer = null;
        }

        protected void WriteLog(string logStr)
        {
        }


        /// <summary>
        /// The field is static, so one lock object is shared by every instance of every subclass.
        /// </summary>
        protected static object locker = new object();


        protected void WriteLog(RaldalinConfig cfg, string tit, string logStr, Exception ex = null)
        {
            ILog logger = LogHelper.GetLogger();
            // The caption carries the shop id, so log entries from different shops' jobs can be
            // told apart.
            logger.Caption = string.Format("---shop:{0} {1}---", cfg.shopID, tit);
            logger.Content.AppendNewLine(logStr);
            if (ex != null)
            {
                logger.WriteTraceLog(ex);
            }
            logger.WriteLog(LogType.Service);
        }


        #region 支持重抽接口

        public virtual void TimeCallBackRedo(object data)
        {
            throw new NotImplementedException("此服务未实现数据重抽");
        }
        #endregion


        #region 如果客户需要自定义机构，则进行设置

        public virtual void SetBaseInfoOwner<T>(IDataBase db, RaldalinConfig raldalinConfig, List<T> list)
        {

            // The extension entry is matched on the enum member's name as text.
            RaldalinExtConfig raldalinExt = raldalinConfig.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.设置组织机构.ToString());

            // Nothing is changed when the list is null or empty, when no matching entry exists, or
            // when its value is empty.
            if (list != null && list.Count > 0 && raldalinExt != null && !raldalinExt.KeyValue.IsNullOrEmpty())
            {
                list.ForEach(p =>
                {
                    // Each item's OFullName field is set to a one-element list holding the
                    // configured value.
                    p.SetFiledValue("OFullName", new List<string>() { raldalinExt.KeyValue });
                });
            }
        }

        #endregion



        #region 同步时段检测
        protected virtual void CheckShareTimeSpan(int shopId)
        {
            // The weekday check runs before the hour window, and either one aborts the run by
            // throwing.
            checkExtractWeek(shopId);

            checkTimeSpan(shopId);
        }

        private void checkExtractWeek(int shopId)
        {
            string extractWeekConfig = WebConfigHelper.GetShopAppSettings(shopId.ToString(), "ExtractWeek");
            if (string.IsNullOrEmpty(extractWeekConfig))
                return;

            // The value is a comma list of DayOfWeek numbers, where Sunday is 0 and Saturday is 6.
            // For example, "1,2,3" allows Monday to Wednesday.
            var weekList = extractWeekConfig.Split(',').Select(s => int.Parse(s)).ToList();

            if (!weekList.Contains((int)DateTime.Now.DayOfWeek))
            {
                if (_RedoParam == null || !_RedoParam.isForceRedo)
                    throw new Exception("异常: 未到开始分享时间,用户设置了 周 " + extractWeekConfig + " 进行抽数");
            }
        }

        private void checkTimeSpan(int shopId)
        {
            string timeSpanConfig = WebConfigHelper.GetShopAppSettings(shopId.ToString(), "ShareTimeSpan");
            if (string.IsNullOrWhiteSpace(timeSpanConfig))
                return;

            // The value is expected as "start-end" times, and only the time-of-day parts of both
            // are used.
            string[] timeSpanArr = timeSpanConfig.Split('-');

            DateTime now = DateTime.Now;
            DateTime starDt = DateTime.Parse(timeSpanArr[0]);
            DateTime endDt = DateTime.Parse(timeSpanArr[1]);

            TimeSpan startTs = new TimeSpan(starDt.Hour, starDt.Minute, starDt.Second);
            TimeSpan endTs = new TimeSpan(endDt.Hour, endDt.Minute, endDt.Second);
            TimeSpan nowTs = new TimeSpan(now.Hour, now.Minute, now.Second);
            // This handles a window that crosses midnight. With 22:00-06:00, a time of 03:00 moves
            // the start to -2h, giving the window -2h..6h, which contains it. A time of 23:00
            // moves the end to 30h, giving 22h..30h, which contains it. A time of 12:00 also gives
            // 22h..30h, so it falls outside and the check throws.
            if (startTs > endTs)
            {
                if (nowTs < endTs)
                    startTs = startTs.Add(new TimeSpan(-1, 0, 0, 0));
                else
                    endTs = endTs.Add(new TimeSpan(1, 0, 0, 0));
            }


            if (nowTs < startTs || nowTs > endTs)
            {
                if (_RedoParam == null || !_RedoParam.isForceRedo)
                    throw new Exception(string.Format("异常: 未到开始分享时间段,分享时间段为 : {0} 至 {1}", starDt, endDt));
            }
        }

        #endregion

        #region 上传抽数异常

        private void uploadErrorRegister()
        {
            // This cast requires _data to be a RaldalinConfig.
            RaldalinConfig raldalinCfg = (RaldalinConfig)_data;

            IDataBase raldalinDb = DataBaseHelper.GetDB(raldalinCfg.shopID.ToString());

            string version = WebConfigHelper.GetappSettings(raldalinCfg.shopID.ToString(), "Version");

            DataBaseExceptionCollector.RegistorEcShopInfo(raldalinDb, new ExcepitonShopInfo
            {
                ShopId = raldalinCfg.shopID,
                appId = raldalinCfg.appKey,
                secret = raldalinCfg.appSecret,
                token = raldalinCfg.AccessToken,
                version = version,
            });

            // When the database has a secondary database, that one is registered under the same
            // shop info, so its errors upload too.
            if (raldalinDb.MultiDb != null)
            {
                DataBaseExceptionCollector.RegistorEcShopInfo(raldalinDb.MultiDb.DB, new ExcepitonShopInfo
                {
                    ShopId = raldalinCfg.shopID,
                    appId = raldalinCfg.appKey,
                    secret = raldalinCfg.appSecret,
                    token = raldalinCfg.AccessToken,
                    version = version,
                });
            }

            // The uploader starts its loop only once per process, however many jobs register.
            RaldalinUploadExcepitonHelper.StartUploadExcepiton();
        }
        #endregion
        #region  支持抽数接口可通过 starWebClient  中的方法使用

        protected static T ReRequestMethod<T>(Func<T> action, int totalRequestCount = 3)
        {
            // The check happens before count is incremented, so the default of 3 allows four calls
            // and three 3-second pauses before the last exception is rethrown.
            int count = 0;

            T result;
            while (true)
            {
                try
                {
                    result = action.Invoke();
                    return result;
                }
                catch (Exception ex)
                {

                    if (count >= totalRequestCount)
                    {
                        throw ex;
                    }

                    Thread.Sleep(3000);
                }
                count++;

            }
        }


        protected static CoreAPIResult<T> ReRequestMethodCoreAPI<T>(Func<CoreAPIResult<T>> action, int totalRequestCount = 3)
        {
            try
            {
                var result = ReRequestMethod<CoreAPIResult<T>>(action, totalRequestCount);
                return result;
            }
            catch (Exception ex)
            {
                // Any exception left after the retries becomes a result with code -1 instead of
                // propagating.
                return new CoreAPIResult<T>()
                {
                    code = -1,
                    message = "http 网络错误",
                    result = default(T)
                };
            }
        }

        protected static CoreAPIResult ReRequestMethodCoreAPI(Func<CoreAPIResult> action, int totalRequestCount = 3)
        {
            try
            {
                var result = ReRequestMethod<CoreAPIResult>(action, totalRequestCount);
                return result;
            }
            catch (Exception ex)
            {
                return new CoreAPIResult()
                {
                    code = -1,
                    message = "http 网络错误",
                    result = ""
                };
            }
        }

        #endregion
    }
}
