/*
 * Dispatches one stored push notice to base-data or bill handling, choosing by the notice's push
 * type, and ignores any other type. Constructing it with a SyncNoticeConsume subscribes that
 * consumer's two methods to the events, while the parameterless constructor leaves both events
 * without handlers.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.HH;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.SDK.RENMETRA;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    /// <summary>
    /// 晨曼基础资料
    /// </summary>
    public class CMNoticeServer : NoticeServer
    {

        public override event NoticeBaseInfoEventHandler NoticeBaseInfoEvent;
        public override event NoticeBillEventHandler NoticeBillEvent;

        public CMNoticeServer()
        {

        }
        public CMNoticeServer(SyncNoticeConsume consumer)
        {
            this.NoticeBaseInfoEvent += consumer.ConsumeBaseInfo;
            this.NoticeBillEvent += consumer.ConsumeBill;
        }

        public override void ConsumeNotice(NoticeSQLiteHelper dal, HHNoticeQuery notice)
        {
            // The ConsumeBaseInfo and ConsumeBill called here are not declared in this class, so
            // NoticeServer's versions run.
            switch (notice.PushType.Value.ToEnum<EHHPushModel>())
            {
                case EHHPushModel.@base:
                    ConsumeBaseInfo(dal, notice);
                    break;
                case EHHPushModel.bill:
                    ConsumeBill(dal, notice);
                    break;
                default:
                    break;
            }
        }







    }
}
