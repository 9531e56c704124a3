/*
 * Runs a named-pipe listener on a background thread and turns each incoming text message into a
 * notice query, which is checked and then dispatched by push type to base-info or bill
 * consumption. Those consumers read pending notices through the SQLite helper and group them by
 * shop and then by kind. Each group goes as JSON to the subscribed event with the shop's
 * configuration, and a result is written back per group. Subscribers come from the
 * SyncNoticeConsume passed to the constructor; without one the consumers return early. The class
 * also purges old notices from three stores and writes logs.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.SDK.HH;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    public class NoticeServer
    {
        /// <summary>
        /// 管道名称的标题
        /// </summary>
        public static string PipeNameTitle { get { return "hhnotice"; } }

        /// <summary>
        /// 当前通知服务是否需要运行中
        /// </summary>
        public static bool IsRunning { get { return ProcessCommunication.isRunNamedPipeServer; } }

        /// <summary>
        /// 基础信息同步消息
        /// </summary>
        public virtual event NoticeBaseInfoEventHandler NoticeBaseInfoEvent;

        /// <summary>
        /// 单据信息同步消息
        /// </summary>
        public virtual event NoticeBillEventHandler NoticeBillEvent;

        public NoticeServer()
        {

        }

        public NoticeServer(SyncNoticeConsume consumer)
        {
            // += calls the virtual add accessors, so a subclass that overrides these events
            // receives the handlers in its own event fields.
            NoticeBaseInfoEvent += consumer.ConsumeBaseInfo;

            NoticeBillEvent += consumer.ConsumeBill;
        }

        /// <summary>
        /// 开始工作
        /// </summary>
        public void Start()
        {
            // Start returns at once; the listener lives on this thread, and End calls
            // stopNamedPipeServer to end it.
            ThreadHelper.StartNew(() => {
                string pipeName = ProcessCommunication.GetPipeName(PipeNameTitle);
                // The full pipe name is the title, an underscore and the name ProcessCommunication
                // derives from that title.
                ProcessCommunication.startNamedPipeServer(PipeNameTitle + "_" + pipeName, (msg) =>
                {
                    // A new HHSQLiteHelper is made per message and serves as the
                    // NoticeSQLiteHelper for the whole dispatch.
                    var dal = new HHSQLiteHelper();
                    var query = msg.ParseFormJson<HHNoticeQuery>();
                    // Rejects text that does not parse or lacks a positive NoticeId or a PushType;
                    // this is what makes PushType.Value safe in ConsumeNotice. The raw message
                    // goes into the exception text.
                    if (query == null || !query.NoticeId.HasValue || query.NoticeId.Value <= 0 || !query.PushType.HasValue)
                    {
                        throw new BusinessException("推送消息不符合规范。消息实体字符串：" + msg, -1);
                    }
                    ConsumeNotice(dal, query);
                });
            });
        }

        public void End()
        {
            ProcessCommunication.stopNamedPipeServer();
        }

        public void writeLog(string info)
        {
            // Locking on the instance keeps concurrent calls from interleaving on the logger;
            // entries use the Exception log type.
            lock (this)
            {
                var logger = LogHelper.GetLogger();

                logger.Caption = "示例平台消费同步服务";
                logger.Content.AppendNewLine(info);
                logger.WriteLog(LogType.Exception);
            }
        }

        #region 消费处理方法

        public virtual void ConsumeNotice(NoticeSQLiteHelper dal, HHNoticeQuery notice)
        {
            switch (notice.PushType.Value.ToEnum(EHHPushModel.Unknown))
            {
                case EHHPushModel.@base: ConsumeBaseInfo(dal, notice); break;
                case EHHPushModel.bill: ConsumeBill(dal, notice); break;
                default: return;
            }
        }

        /// <summary>
        /// 消费基础信息消息
        /// </summary>
        /// <param name="dal"></param>
        /// <param name="query"></param>
        public virtual void ConsumeBaseInfo(NoticeSQLiteHelper dal, HHNoticeQuery query)
        {
            // With no subscriber the notices are neither read nor marked.
            if (NoticeBaseInfoEvent == null) { return; }
            var notices = dal.GetNoticeBaseInfo(query);
            if (notices == null || notices.Count == 0) { return; }
            var shopGroup = notices.GroupBy(i => i.ShopId).ToList();
            foreach (var shopNotices in shopGroup)
            {
                int shopId = shopNotices.Key;
                var shops = shopNotices.ToList();
                RaldalinConfig config;
                // A ShopId of zero or less cannot be mapped to a configuration, so those notices
                // are marked with an error instead of being sent on.
                if (shopId <= 0) { dal.ConsumeNoticeBaseInfoList(shops, "shopId无效，请重试初始化"); continue; }
                config = GetConfig(shopId);
                var cModeGroup = shops.GroupBy(i => i.CMode).ToList();
                foreach (var cModeNotices in cModeGroup)
                {
                    EHHCMode cMode = cModeNotices.Key.ToEnum(EHHCMode.Unknown);
                    var notice = cModeNotices.ToList();
                    // Kinds that do not convert to EHHCMode are marked as unsupported; supported
                    // ones reach the handler as the enum name, not the stored value.
                    if (cMode == EHHCMode.Unknown) { dal.ConsumeNoticeBaseInfoList(notice, "暂不支持此基础信息类型同步"); continue; }
                    string errorMsg = null;
                    try
                    {
                        if (!NoticeBaseInfoEvent(config, cMode.ToString(), notice.GetJsonByObj()))
                        {
                            errorMsg = "基础信息同步失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMsg = ex.Message;
                    }
                    finally
                    {
                        // Marks the group once: null on success, otherwise the failure text,
                        // including when the handler throws.
                        dal.ConsumeNoticeBaseInfoList(notice, errorMsg);
                    }
                }
            }
        }

        /// <summary>
        /// 消费单据同步消息
        /// </summary>
        /// <param name="dal"></param>
        /// <param name="query"></param>
        public virtual void ConsumeBill(NoticeSQLiteHelper dal, HHNoticeQuery query)
        {
            if (NoticeBillEvent == null) { return; }
            var notices = dal.GetNoticeBill(query);
            if (notices == null || notices.Count == 0) { return; }
            var shopGroup = notices.GroupBy(i => i.ShopId).ToList();
            foreach (var shopNotices in shopGroup)
            {
                int shopId = shopNotices.Key;
                var shops = shopNotices.ToList();
                if (shopId <= 0) { dal.ConsumeNoticeBillList(shops, "shopId无效，请重试初始化"); continue; }
                RaldalinConfig config = GetConfig(shopId);
                // Bills are batched per voucher type, so one handler call covers all of a shop's
                // notices of that type.
                var vchtypeGroup = shops.GroupBy(i => i.Vchtype).ToList();
                foreach (var vchtypeNotices in vchtypeGroup)
                {
                    int vchtype = vchtypeNotices.Key;
                    var notice = vchtypeNotices.ToList();
                    string errorMsg = null;
                    try
                    {
                        if (!NoticeBillEvent(config, vchtype.ToString(), notice.GetJsonByObj()))
                        {
                            errorMsg = "单据同步失败";
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMsg = ex.Message;
                    }
                    finally
                    {
                        dal.ConsumeNoticeBillList(notice, errorMsg);
                    }
                }
            }
        }

        /// <summary>
        /// 删除指定时间前的推送消息
        /// </summary>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public virtual bool DeleteExpiredNotice(string endTime)
        {
            // The notices are purged from the HH, CM and IxsaVan stores in turn. An exception from
            // one store stops the later ones.
            var hhdal = new HHSQLiteHelper(); hhdal.DeleteNotice(endTime);

            var cmdal = new RENMETRALiteHelper(); cmdal.DeleteNotice(endTime);

            var fxerpdal = new IxsaVanSQLiteHelper(); fxerpdal.DeleteNotice(endTime);

            // True is returned whenever all three deletes finish without throwing; their own
            // results are not consulted.
            return true;
        }

        /// <summary>
        /// 获取当前门店的配置信息
        /// </summary>
        /// <param name="shopId">门店ID</param>
        /// <returns></returns>
        protected RaldalinConfig GetConfig(int shopId)
        {
            // The shop's database is looked up by the shop id as a string, and the configuration
            // is read from that database for the same id.
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RALDALIN.RaldalinDal qdal = new RALDALIN.RaldalinDal();
            return qdal.GetRaldalinConfig(db, shopId.ToString());
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="title"></param>
        /// <param name="ex"></param>
        protected void writeLog(string title, Exception ex)
        {
            //获取日志
            var logger = LogHelper.GetLogger();

            //设置日志标题
            logger.Caption = title;

            //写异常日志
            logger.WriteTraceLog(ex);

            //记录日志类型
            logger.WriteLog(LogType.Trace);
        }
        #endregion
    }
}
