/*
 * Sends sync notifications to a chat webhook and keeps failure notices in the local SQLite cache
 * so they are not repeated too often. The constructor parses the push settings from the shop
 * configuration. If no usable settings are found, pushConfig stays null and every public Send
 * method returns at once. Success methods post their message directly, with no throttling and no
 * stored record. Failure methods first ask CheckSend whether sending is allowed. When it is, they
 * post the message, fill in the returned notice record and store it with SetNoticeInfo. Posting
 * happens on the thread pool, so every Send method returns before the webhook call has finished.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ExtCfg;
using RALDALIN.Msg.Push;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.Utils
{
    /// <summary>
    /// 封装 消息推送 发送封装
    /// </summary>
    public class MsgPushHelper
    {

        //给客户推送的次数限制
        const int BillPushCount = 10;
        //更新基础数据推送次数限制
        const int BaseInfoPushCount = 10;
        /// <summary>
        /// Null means pushing is off. It is set only by initCfg, and only when the parsed settings
        /// include an APIUrl.
        /// </summary>
        PushMsgConfig pushConfig;
        RaldalinConfig raldalinConfig;
        /// <summary>
        /// Builds a new helper on every call; nothing is cached. Each call therefore parses the
        /// settings again and may run the notice cache cleanup in initCfg.
        /// </summary>
        public static MsgPushHelper instance(RaldalinConfig cfg)
        {
            MsgPushHelper pushHelper = new MsgPushHelper(cfg);
            return pushHelper;
        }
        public MsgPushHelper(RaldalinConfig cfg)
        {
            initCfg(cfg);
        }

        /// <summary>
        /// The push settings come from the ExtInfo entry whose KeyWord is the MsgConfig enum name.
        /// raldalinConfig is set before any early return, because CheckSend and the Send methods read
        /// shopID from it.
        /// </summary>
        private void initCfg(RaldalinConfig cfg)
        {
            var pushConfigStr = cfg.ExtInfo?.Find(x => x.KeyWord == EnumIdentification.MsgConfig.ToString())?.KeyValue;
            raldalinConfig = cfg;
            if (!string.IsNullOrEmpty(pushConfigStr))
            {
                // If the JSON parses to null, pushConfig stays null but the check below is
                // skipped, so the cache cleanup on the next statement still runs.
                pushConfig = pushConfigStr.ParseFormJson<PushMsgConfig>();
                if (pushConfig != null && string.IsNullOrEmpty(pushConfig.APIUrl))
                {
                    // Settings with an empty APIUrl are treated as disabled, and the early return
                    // also skips the cache cleanup.
                    pushConfig = null;
                    return;
                }
                // Calls the notice cache delete for this shop with a cut-off three days before
                // now, formatted as yyyy-MM-dd HH:mm:ss, and with the three remaining filters
                // empty.
                CacheSQLiteHelper.Instance.DeleteNoticeInfo(cfg.shopID, DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd HH:mm:ss"), "", "", "");
            }

        }


        #region 给客户发送，包含 Add，失败通知

        /// <summary>
        /// 订单同步成功 推送
        /// </summary>
        /// <param name="orderId"></param>
        public void SendOrderAdd(string orderId)
        {
            if (pushConfig == null || !pushConfig.OrderAdd)
            {
                return;
            }
            // Success notices always go straight to Send: no CheckSend limit applies and nothing
            // is written to the cache.
            string ctx = $"订单【{orderId}】已成功同步至ERP，请前往ERP中发货";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
        }

        /// <summary>
        /// 订单同步失败 推送
        /// </summary>
        /// <param name="orderId"></param>
        public void SendOrderAddFail(string orderId)
        {
            if (pushConfig == null || !pushConfig.OrderAddFail)
            {
                return;
            }
            string noticeType = "OrderAddFail";
            // A null result means the send is throttled, so nothing is posted or stored. A
            // non-null result is either a fresh empty record or the existing record for this order
            // and notice type.
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, orderId, BillPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string ctx = $"订单【{orderId}】同步至ERP失败，请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            // The record is filled only after Send has been queued, so it is stored whether or not
            // the webhook call later succeeds.
            notice.ShopId = raldalinConfig.shopID;
            notice.ErpBillNo = orderId;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }

        /// <summary>
        /// 订单发货同步失败 推送
        /// </summary>
        /// <param name="orderId"></param>
        public void SendOrderDeliverFail(string orderId)
        {
            if (pushConfig == null || !pushConfig.OrderDeliverFail)
            {
                return;
            }
            string noticeType = "OrderDeliverFail";
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, orderId, BillPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string ctx = $"订单【{orderId}】同步发货失败！请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = raldalinConfig.shopID;
            notice.ErpBillNo = orderId;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }

        /// <summary>
        /// 应收单同步成功 推送
        /// </summary>
        /// <param name="orderId"></param>
        public void SendAbillAdd(string orderId)
        {
            if (pushConfig == null || !pushConfig.ABillAdd)
            {
                return;
            }
            string ctx = $"收款单【{orderId}】已成功同步至ERP，请前往ERP中处理过账";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
        }

        /// <summary>
        /// 应收单同步失败 推送
        /// </summary>
        /// <param name="abillId"></param>
        public void SendABillAddFail(string abillId)
        {
            if (pushConfig == null || !pushConfig.ABillAddFail)
            {
                return;
            }
            string noticeType = "ABillAddFail";
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, abillId, BillPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string ctx = $"收款单【{abillId}】同步至ERP失败，请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = raldalinConfig.shopID;
            notice.ErpBillNo = abillId;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }

        /// <summary>
        /// 退款单同步成功推送
        /// </summary>
        /// <param name="refundId"></param>
        public void SendRefundbillAdd(string refundId)
        {
        }

        /// <summary>
        /// 退款单同步失败推送
        /// </summary>
        /// <param name="refundbillId"></param>
        public void SendRefundBillAddFail(string refundbillId)
        {
        }

        /// <summary>
        /// 调拨单同步成功推送
        /// </summary>
        /// <param name="billNo"></param>
        public void SendMoveBillAdd(string billNo)
        {
        }

        /// <summary>
        /// 调拨单同步失败推送
        /// </summary>
        /// <param name="billNo"></param>
        public void SendMoveBillAddFail(string billNo)
        {
        }

        /// <summary>
        /// 更新发货成功推送
        /// </summary>
        /// <param name="billNo"></param>
        public void SendBuyReturnAdd(string billNo)
        {
        }

        /// <summary>
        /// 更新发货失败推送
        /// </summary>
        /// <param name="billNo"></param>
        public void SendBuyReturnAddFail(string billNo)
        {
        }

        /// <summary>
        /// 收款状态回写失败推送
        /// </summary>
        /// <param name="orderId"></param>
        public void SendABillReciptFail(string orderId)
        {
            // Follows the same throttled pattern as the other failure methods, keyed by the
            // ABillReceiptFail type and the order id.
            if (pushConfig == null || !pushConfig.ABillReceiptFail)
            {
                return;
            }
            string noticeType = "ABillReceiptFail";
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, orderId, BillPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string ctx = $"订单回写【{orderId}】同步收款状态失败！请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = raldalinConfig.shopID;
            notice.ErpBillNo = orderId;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }
        #endregion


        #region 发送给内部人

        /// <summary>
        /// 商品同步失败 推送
        /// </summary>
        /// <param name="pInfo"></param>
        public void SendProductFail(string pInfo)
        {
            if (pushConfig == null || !pushConfig.ProductFail)
            {
                return;
            }
            string noticeType = "ProductFail";
            // An empty pInfo is replaced by a fixed placeholder text. As a result, every call
            // without product info shares one cache key and one backoff counter.
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, pInfo.IsNullOrEmpty() ? "有商品" : pInfo, BaseInfoPushCount, -3);
            if (notice == null)
            {
                return;
            }
            // pText holds the display form of pInfo. ErpBillNo below stores the same raw key
            // that was passed to CheckSend above.
            string pText = pInfo.IsNullOrEmpty() ? "有商品" : $"商品【{pInfo}】";
            string ctx = $"{pText}信息同步失败！请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = raldalinConfig.shopID;
            // Must match the key given to CheckSend above. Otherwise the next lookup would not
            // find this record and the per-item backoff would restart.
            notice.ErpBillNo = pInfo.IsNullOrEmpty() ? "有商品" : pInfo;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }

        /// <summary>
        /// 客户同步失败 推送
        /// </summary>
        /// <param name="bInfo"></param>
        public void SendCustomerFail(string bInfo)
        {
            if (pushConfig == null || !pushConfig.CustomerFail)
            {
                return;
            }
            string noticeType = "CustomerFail";
            // As with products, an empty bInfo falls back to one shared placeholder key, so all
            // anonymous customer failures throttle together.
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, bInfo.IsNullOrEmpty() ? "有客户" : bInfo, BaseInfoPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string bText = bInfo.IsNullOrEmpty() ? "有客户" : $"客户【{bInfo}】";
            string ctx = $"{bText}信息同步失败！请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = raldalinConfig.shopID;
            notice.ErpBillNo = bInfo.IsNullOrEmpty() ? "有客户" : bInfo;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }

        /// <summary>
        /// 商品库存同步失败 推送
        /// </summary>
        /// <param name="pinfo"></param>
        public void SendStockFail(string pinfo)
        {
            if (pushConfig == null || !pushConfig.StockFail)
            {
                return;
            }
            string noticeType = "StockFail";
            // Stock failures are counted under their own StockFail type. They use the base-info
            // limit, not the bill limit.
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, pinfo.IsNullOrEmpty() ? "有商品" : pinfo, BaseInfoPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string pText = pinfo.IsNullOrEmpty() ? "有商品" : $"商品【{pinfo}】";
            string ctx = $"{pText}库存信息同步失败！请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = raldalinConfig.shopID;
            notice.ErpBillNo = pinfo.IsNullOrEmpty() ? "有商品" : pinfo;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }

        /// <summary>
        /// 商品基础价同步失败 推送
        /// </summary>
        /// <param name="pinfo"></param>
        public void SendBasePriceFail(string pinfo)
        {
            if (pushConfig == null || !pushConfig.BasePriceFail)
            {
                return;
            }
            string noticeType = "BasePriceFail";
            // Same placeholder-key rule as the other product failures, under the BasePriceFail
            // type.
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, pinfo.IsNullOrEmpty() ? "有商品" : pinfo, BaseInfoPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string pText = pinfo.IsNullOrEmpty() ? "有商品" : $"商品【{pinfo}】";
            string ctx = $"{pText}基础价格信息同步失败！请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = raldalinConfig.shopID;
            notice.ErpBillNo = pinfo.IsNullOrEmpty() ? "有商品" : pinfo;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }

        /// <summary>
        /// 商品预售价同步失败 推送
        /// </summary>
        /// <param name="pinfo"></param>
        public void SendPrePriceFail(string pinfo)
        {
            if (pushConfig == null || !pushConfig.PrePriceFail)
            {
                return;
            }
            string noticeType = "PrePriceFail";
            // Same placeholder-key rule, under the PrePriceFail type.
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, pinfo.IsNullOrEmpty() ? "有商品" : pinfo, BaseInfoPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string pText = pinfo.IsNullOrEmpty() ? "有商品" : $"商品【{pinfo}】";
            string ctx = $"{pText}预设售价信息同步失败！请前往全程通处理";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = raldalinConfig.shopID;
            notice.ErpBillNo = pinfo.IsNullOrEmpty() ? "有商品" : pinfo;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(notice.ShopId, notice);
        }

        /// <summary>
        /// The caller supplies the shop id and shop name. The stored record is saved under this
        /// shopId argument, while CheckSend reads its counts and records under the configured
        /// shopID.
        /// </summary>
        public void SendUploadInBillFail(int shopId,string billCode,string shopName)
        {
            //false 不允许推送
            if (pushConfig == null || !pushConfig.UploadInBillFail)
            {
                return;
            }
            string noticeType = "UploadInBillFail";
            // Throttled per bill code under the UploadInBillFail type, with the bill limit of 10
            // per window.
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, billCode, BillPushCount, -3);
            if (notice == null)
            {
                return;
            }

            string ctx = $"【{shopName}】-入库单据：{billCode}操作失败请及时在全程通中查看情况，处理异常";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = shopId;
            notice.ErpBillNo = billCode;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(shopId, notice);
        }

        /// <summary>
        /// Mirrors SendUploadInBillFail for outbound bills, under the UploadOutBillFail type.
        /// </summary>
        public void SendUploadOutBillFail(int shopId, string billCode, string shopName)
        {
            if (pushConfig == null || !pushConfig.UploadOutBillFail)
            {
                return;
            }
            string noticeType = "UploadOutBillFail";
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, billCode, BillPushCount, -3);
            if (notice == null)
            {
                return;
            }
            string ctx = $"【{shopName}】-出库单据：{billCode}操作失败请及时在全程通中查看情况，处理异常";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.ShopId = shopId;
            notice.ErpBillNo = billCode;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(shopId, notice);
        }

        /// <summary>
        /// Reports a failed write-back involving both an ERP bill and a third-party bill. The two
        /// codes together form the throttling key.
        /// </summary>
        public void SendCallBackBillFail(int shopId, string erpBillCode, string wmsBillCode, string errorMessage, string shopName)
        {
            if (pushConfig == null || !pushConfig.CallBackBillFail)
            {
                return;
            }
            string noticeType = "CallBackBillFail";
            // wmsBillCode is passed as thirdBillNo, so the same ERP bill paired with a different
            // third-party bill is tracked as a separate notice.
            RaldalinUserNoticeInfo notice = CheckSend(noticeType, erpBillCode, BillPushCount, -3, wmsBillCode);
            if (notice == null)
            {
                return;
            }
            // The record fields are copied before the parameters are overwritten below. After that
            // step, erpBillCode and wmsBillCode hold display fragments rather than raw codes.
            notice.ShopId = shopId;
            notice.ErpBillNo = erpBillCode;
            notice.ThirdBillNo = wmsBillCode;
            notice.ErrorMessage = errorMessage;
            notice.NoticeType = noticeType;
            notice.NoticeUrl = pushConfig.APIUrl;
            // Empty codes drop out of the message. For example, ERP code A1 with an empty
            // third-party code yields only the fragment ERP单据:A1, in the text.
            erpBillCode = erpBillCode.IsNullOrEmpty() ? "" : $"ERP单据:{erpBillCode},";
            wmsBillCode = wmsBillCode.IsNullOrEmpty() ? "" : $"第三方单据:{wmsBillCode},";
            string ctx = $"【{shopName}】-单据回写失败：{erpBillCode}{wmsBillCode}操作失败请及时在全程通中查看情况。";
            Send(ctx, pushConfig.PushType, pushConfig.APIUrl);
            notice.NoticeInfo = ctx;
            CacheSQLiteHelper.Instance.SetNoticeInfo(shopId, notice);
        }



        /// <summary>
        /// Decides whether a failure notice may be sent. It returns null to suppress the send, a
        /// new empty record when no prior notice exists for this key, or the existing record when
        /// its backoff has passed. Two checks apply: a per-type cap across the shop, then a per-key
        /// backoff.
        /// </summary>
        private RaldalinUserNoticeInfo CheckSend(string noticeType, string erpBillCode, int limit = 30, int hours = -3, string thirdBillNo = "")
        {
            RaldalinUserNoticeInfo notice = null;
            // Loads at most limit stored notices of this type for the configured shop.
            List<RaldalinUserNoticeInfo> noticeList = CacheSQLiteHelper.Instance.GetNoticeInfoList<RaldalinUserNoticeInfo>(raldalinConfig.shopID, noticeType, limit);
            // hours is negative, so -3 means AddTime within the last three hours. All callers pass
            // limit 10 and hours -3, so ten recent notices of one type block any further sends of
            // that type.
            int sendCount = noticeList.Where(p => p.AddTime >= DateTime.Now.AddHours(hours)).ToList().Count;

            if (noticeList != null && sendCount >= limit)
            {
                return null;
            }
            // The per-key lookup uses the shop, the bill code, the third-party code (empty unless
            // the caller passed one) and the notice type.
            notice = CacheSQLiteHelper.Instance.GetNoticeInfo<RaldalinUserNoticeInfo>(raldalinConfig.shopID, erpBillCode, thirdBillNo, noticeType);

            // A missing record, or one with Id 0, counts as never sent, so a new record is
            // returned and sending goes ahead.
            if (notice == null || notice.Id == 0)
            {
                return new RaldalinUserNoticeInfo();
            }
            //发送次数超过5则不再发送
            if (notice.NoticeCount > 5)
            {
                return null;
            }

            // The wait grows with the count: 1 needs 30 minutes since AddTime, 2 needs 60, 3 needs
            // 120, 4 needs 240 and 5 needs 360. For example, count 3 with AddTime 90 minutes ago
            // is still inside 120 minutes and returns null.
            if (notice.NoticeCount == 1)
            {
                var time = DateTime.Now.AddMinutes(-30);
                if (notice.AddTime >= time)
                {
                    return null;
                }
            }
            if (notice.NoticeCount == 2)
            {
                var time = DateTime.Now.AddMinutes(-60);
                if (notice.AddTime >= time)
                {
                    return null;
                }
            }
            if (notice.NoticeCount == 3)
            {
                var time = DateTime.Now.AddMinutes(-120);
                if (notice.AddTime >= time)
                {
                    return null;
                }
            }
            if (notice.NoticeCount == 4)
            {
                var time = DateTime.Now.AddMinutes(-240);
                if (notice.AddTime >= time)
                {
                    return null;
                }
            }
            if (notice.NoticeCount == 5)
            {
                var time = DateTime.Now.AddMinutes(-360);
                if (notice.AddTime >= time)
                {
                    return null;
                }
            }
            // Reached once the wait for the current count has passed. An existing record with
            // NoticeCount 0 (or below) skips every wait and is returned immediately.
            return notice;
        }
        #endregion


        /// <summary>
        /// 消息推送入口
        /// </summary>
        private void Send(string ctx, PushMsgType pushType, string url)
        {
            // The work is queued on the thread pool, and ctx and url are captured by the closure.
            // The caller continues and stores its notice record without waiting for delivery.
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
             {
                 try
                 {
                     // Only QiYeWeixin and DingTalk post anything; any other PushType silently
                     // sends nothing.
                     switch (pushType)
                     {
                         case PushMsgType.QiYeWeixin:
                             QiYeSend(ctx, url);
                             break;
                         case PushMsgType.DingTalk:
                             DingTalkSend(ctx, url);
                             break;
                         // Any exception from a webhook call is caught and dropped here, so a
                         // delivery failure never reaches the caller or the stored record.
                         default:
                             break;
                     }
                 }
                 catch
                 {

                 }
             });

        }

        private void DingTalkSend(string ctx, string url)
        {
            // A new webhook client is created for each message; no client instance is reused.
            DingTalkWebHook dingTalkWebHook = new DingTalkWebHook();
            dingTalkWebHook.send(ctx, url);
        }

        private void QiYeSend(string ctx, string url)
        {
            QiyeWeixinWebHook qiyeWeixinWebHook = new QiyeWeixinWebHook();
            qiyeWeixinWebHook.send(ctx, url);
        }
    }
}
