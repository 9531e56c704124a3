/*
 * Reads pending base-data or bill notices for a query from the local notice store, groups them by
 * shop and then by data type, and passes each group as JSON to the subscribed consumer handler.
 * ConsumeNotice picks the path from the notice's push type. Every group, whether handled, skipped
 * or failed, is reported back to the store with a message or null. Groups with a non-positive shop
 * id or an unknown base-data type are never sent. The handlers must be subscribed first, normally
 * through the constructor that takes a SyncNoticeConsume, or consuming throws BusinessException.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.HH;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils
{
    public class IxsaVanNoticeServer : NoticeServer
    {
        public override event NoticeBaseInfoEventHandler NoticeBaseInfoEvent;
        public override event NoticeBillEventHandler NoticeBillEvent;

        public IxsaVanNoticeServer()
        {

        }
        public IxsaVanNoticeServer(SyncNoticeConsume consumer)
        {
            this.NoticeBaseInfoEvent += consumer.ConsumeBaseInfo;
            this.NoticeBillEvent += consumer.ConsumeBill;
        }

        public override void ConsumeNotice(NoticeSQLiteHelper dal, HHNoticeQuery notice)
        {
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

        /// <summary>
        /// Without a subscribed handler this throws before touching the store, and a null or empty
        /// result from GetNoticeBaseInfo ends the call with nothing recorded.
        /// </summary>
        public override void ConsumeBaseInfo(NoticeSQLiteHelper dal, HHNoticeQuery query)
        {
            var list = new List<HH_Notice_BaseInfo>();

            if (NoticeBaseInfoEvent == null)
            {
                throw new BusinessException("未注册基础信息消息消费方法", -1);
            }
            list = dal.GetNoticeBaseInfo(query);

            if (list == null || list.Count == 0)
            {
                return;
            }
            #region 按店铺分组

            // Example: notices with ShopId 0, 5 and 5 form two groups. The ShopId 0 group is
            // marked with the invalid-shop message and skipped, and only the ShopId 5 group loads
            // a config and reaches the handler.
            foreach (var temp in list.GroupBy(i => i.ShopId).ToList())
            {
                var shopId = temp.Key;
                var tempList = temp.ToList();
                if (shopId <= 0)
                {
                    string msg = "shopId无效，请重试初始化";
                    dal.ConsumeNoticeBaseInfoList(tempList, msg);
                    continue;
                }

                var config = GetConfig(shopId);
                foreach (var tt in tempList.GroupBy(i => i.CMode).ToList())
                {
                    // CMode keys are mapped through ToEnum. Groups that map to Unknown are
                    // recorded with an unsupported-type message and not sent, while other groups
                    // pass the enum name as the type argument.
                    var infoType = tt.Key.ToEnum<EHHCMode>();
                    var ts = tt.ToList();
                    if (infoType == EHHCMode.Unknown)
                    {
                        dal.ConsumeNoticeBaseInfoList(ts, "暂不支持此基础信息类型同步");
                        continue;
                    }
                    string result = null;
                    // A false result or any exception is captured into result, so the batch is
                    // recorded as failed and later groups still run.
                    try
                    {
                        if (!NoticeBaseInfoEvent(config, infoType.ToString(), ts.GetJsonByObj()))
                        {
                            result = "基础信息同步失败";
                        }
                    }
                    catch (System.Exception ex)
                    {
                        result = ex.Message;
                    }
                    finally
                    {
                        dal.ConsumeNoticeBaseInfoList(ts, result);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Follows the same flow as ConsumeBaseInfo, but groups each shop's notices by Vchtype and
        /// sends every such group, because no type check filters bill types. The handler receives
        /// the Vchtype's string form.
        /// </summary>
        public override void ConsumeBill(NoticeSQLiteHelper dal, HHNoticeQuery query)
        {
            var list = new List<HH_Notice_Bill>();

            if (NoticeBillEvent == null)
            {
                throw new BusinessException("未注册单据消息消费方法", -1);
            }
            list = dal.GetNoticeBill(query);

            if (list == null || list.Count == 0)
            {
                return;
            }
            #region 按店铺分组
            foreach (var temp in list.GroupBy(i => i.ShopId).ToList())
            {
                var shopId = temp.Key;
                var tempList = temp.ToList();
                if (shopId <= 0)
                {
                    string msg = "shopId无效，请重试初始化";
                    dal.ConsumeNoticeBillList(tempList, msg);
                    continue;
                }

                var config = GetConfig(shopId);
                foreach (var tt in tempList.GroupBy(i => i.Vchtype).ToList())
                {
                    var vchtype = tt.Key;
                    var ts = tt.ToList();

                    // result stays null when the handler returns true, and that null is what
                    // ConsumeNoticeBillList receives for a delivered group.
                    string result = null;
                    try
                    {
                        if (!NoticeBillEvent(config, vchtype.ToString(), ts.GetJsonByObj()))
                        {
                            result = "单据同步失败";
                        }
                    }
                    catch (System.Exception ex)
                    {
                        result = ex.Message;
                    }
                    finally
                    {
                        dal.ConsumeNoticeBillList(ts, result);
                    }
                }
            }
            #endregion
        }
    }
}
