/*
 * Consumes push notices. A dispatcher picks base-info or bill handling from the push type, and
 * each handler loads the stored notices that match the query. It groups them by shop, then by
 * base-info kind or voucher type, and passes each group as JSON to the subscribed event together
 * with the shop's configuration. The result of each group is then written back. The flow is the
 * same as in NoticeServer, except that a missing subscriber raises a BusinessException instead of
 * returning quietly.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.SDK.HH;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    public class HHNoticeServer : NoticeServer
    {
        /// <summary>
        /// 基础信息同步消息
        /// 注意：在子类中重新声明才生效，否则无效
        /// </summary>
        public override event NoticeBaseInfoEventHandler NoticeBaseInfoEvent;

        /// <summary>
        /// 单据信息同步消息
        /// 注意：在子类中重新声明才生效，否则无效
        /// </summary>
        public override event NoticeBillEventHandler NoticeBillEvent;

        public HHNoticeServer()
            : base()
        {

        }

        public HHNoticeServer(SyncNoticeConsume consumer)
            : base(consumer)
        {

        }

        public override void ConsumeNotice(NoticeSQLiteHelper dal, HHNoticeQuery notice)
        {
            // PushType.Value needs a value; NoticeServer.Start rejects messages without one before
            // dispatching. A push type that converts to Unknown leaves the notice untouched.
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
        public override void ConsumeBaseInfo(NoticeSQLiteHelper dal, HHNoticeQuery query)
        {
            // A missing subscriber throws before any notice is read or marked.
            if (NoticeBaseInfoEvent == null) { throw new BusinessException("未注册基础信息消息消费方法", -1); }
            var notices = dal.GetNoticeBaseInfo(query);
            if (notices == null || notices.Count == 0) { return; }
            // Example: one notice for shop 0, plus shop 5 notices with modes A, A, B, gives one
            // invalid-shop mark for shop 0 and two handler calls for shop 5: one with both A
            // notices and one with the B notice.
            var shopGroup = notices.GroupBy(i => i.ShopId).ToList();
            foreach (var shopNotices in shopGroup)
            {
                int shopId = shopNotices.Key;
                var shops = shopNotices.ToList();
                RaldalinConfig config;
                if (shopId <= 0) { dal.ConsumeNoticeBaseInfoList(shops, "shopId无效，请重试初始化"); continue; }
                // GetConfig runs outside the try, so an exception here leaves the method and the
                // later shop groups are not processed.
                config = GetConfig(shopId);
                var cModeGroup =shops.GroupBy(i => i.CMode).ToList();
                foreach (var cModeNotices in cModeGroup)
                {
                    EHHCMode cMode = cModeNotices.Key.ToEnum(EHHCMode.Unknown);
                    var notice = cModeNotices.ToList();
                    if (cMode == EHHCMode.Unknown) { dal.ConsumeNoticeBaseInfoList(notice, "暂不支持此基础信息类型同步"); continue; }
                    string errorMsg = null;
                    try
                    {
                        var noticeJson = notice.GetJsonByObj();
                        if (!NoticeBaseInfoEvent(config, cMode.ToString(), noticeJson))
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
                        // Runs on success and failure alike. errorMsg stays null when the handler
                        // returns true; otherwise it holds the failure text or the exception
                        // message, so each group is marked once.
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
        public override void ConsumeBill(NoticeSQLiteHelper dal, HHNoticeQuery query)
        {
            if (NoticeBillEvent == null) { throw new BusinessException("未注册单据消息消费方法", -1); }
            var notices = dal.GetNoticeBill(query);
            if (notices == null || notices.Count == 0) { return; }
            var shopGroup = notices.GroupBy(i => i.ShopId).ToList();
            foreach (var shopNotices in shopGroup)
            {
                int shopId = shopNotices.Key;
                var shops = shopNotices.ToList();
                if (shopId <= 0) { dal.ConsumeNoticeBillList(shops, "shopId无效，请重试初始化"); continue; }
                RaldalinConfig config = GetConfig(shopId);
                var vchtypeGroup = shops.GroupBy(i => i.Vchtype).ToList();
                foreach (var vchtypeNotices in vchtypeGroup)
                {
                    int vchtype = vchtypeNotices.Key;
                    var notice = vchtypeNotices.ToList();
                    string errorMsg = null;
                    try
                    {
                        // The voucher type key goes out as its decimal string (11 becomes "11"),
                        // whereas base info passes the enum name.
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
    }
}
