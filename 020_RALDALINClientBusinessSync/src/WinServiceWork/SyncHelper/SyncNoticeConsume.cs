/*
 * Consumes pushed notices for one shop and fans them out to the matching sync jobs. The timer
 * callback runs doWork under a per-shop busy flag. doWork takes the shop's notice store and notice
 * server from SyncFactory, attaches ConsumeBaseInfo and ConsumeBill as handlers, then consumes
 * base-info notices before bill notices. Base-info notices start product, customer, supplier,
 * employee, storage or price jobs by mode. Bill notices either start order and storage jobs or,
 * for WMS shops, hand the bills to the WMS consumer.
 */
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.SDK.HH;
using System;
using System.Collections.Generic;
using System.Threading;
using RALDALIN.Client.Business.Sync.ERP.Version;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 消息推送消费
    /// </summary>
    public class SyncNoticeConsume : BaseServiceWork
    {
        public SyncNoticeConsume(object _data)
            : base(_data)
        { }

        /// <summary>
        /// 执行　消息72小时内所有的 基础信息
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // A tick for a shop whose notices are already being consumed returns at once, without
            // logging.
            if (SyncTag.getSyncNoticeConsumeState(cfg.shopID))
            {
                return;
            }
            try
            {
                SyncTag.setSyncNoticeConsumeState(true, cfg.shopID);
                var db = new HHSQLiteHelper();
                HHNoticeQuery q = new HHNoticeQuery() { shopId = cfg.shopID };
                doWork(cfg, q);
            }
            catch (Exception ex)
            {
                WriteLog(cfg, "消息消费(全量)", ex.Message, ex);
            }
            finally
            {
                SyncTag.setSyncNoticeConsumeState(false, cfg.shopID);
            }
        }

        public void doWork(RaldalinConfig cfg, HHNoticeQuery query)
        {
            try
            {
                var dmshelper = SyncFactory.GetNoticeDB(cfg.shopID.ToString());
                var noticeServer = SyncFactory.GetNoticeServer(cfg.shopID.ToString());
                // A shop whose version has no notice server ends here, with no handlers attached
                // and nothing consumed.
                if (noticeServer == null)
                {
                    return ;
                }
                noticeServer.NoticeBaseInfoEvent += ConsumeBaseInfo;
                noticeServer.NoticeBillEvent += ConsumeBill;
                noticeServer.ConsumeBaseInfo(dmshelper, query);
                noticeServer.ConsumeBill(dmshelper, query);
            }
            catch (Exception ex)
            {
                // Errors are caught and logged here, so the catch in TimeCallBack only sees
                // failures raised outside doWork.
                WriteLog(cfg, "消息消费(全量)", ex.Message, ex);
            }
        }

        public bool ConsumeBaseInfo(RaldalinConfig cfg, string cmode, string json)
        {
            // An unrecognised mode maps to Unknown and matches no case, yet the notice is still
            // reported as consumed.
            EHHCMode mod = cmode.ToEnum(EHHCMode.Unknown);
            var data = json.ParseFormJson<List<HH_Notice_BaseInfo>>();
            LogHelper.WriteLog(cfg.shopID.ToString() + ":" + json);
            // Modes P, B, E, K and S run their jobs one after another on the calling thread, while
            // PRICE starts its jobs in the background.
            switch (mod)
            {
                case EHHCMode.P:
                    new SyncAddProduct(cfg).TimeCallBack(cfg);
                    new SyncUpdateProduct(cfg).TimeCallBack(cfg);
                    break;

                case EHHCMode.B:
                    new SyncCustomer(cfg).TimeCallBack(cfg);
                    new SyncCustomerUpdate(cfg).TimeCallBack(cfg);
                    new SyncSupplier(cfg).TimeCallBack(cfg);
                    break;

                case EHHCMode.E:
                    new SyncEmployee(cfg).TimeCallBack(cfg);
                    break;

                case EHHCMode.K:
                    new SyncAddStorage(cfg).TimeCallBack(cfg);
                    break;

                case EHHCMode.S:
                    new SyncStorage(cfg).TimeCallBack(cfg);
                    break;

                case EHHCMode.PRICE:
                    uploadPrice(cfg);
                    break;
            }
            // Returns true in every case, including a mode that starts nothing.
            return true;
        }
        public bool ConsumeBill(RaldalinConfig cfg, string billType, string json)
        {
            // For any shop type other than WMS, the notice content is ignored and the order
            // callback and storage jobs are started in the background. Only WMS shops pass the
            // json on.
            if (cfg.ecshopType != (int)EnumShopType.WMS)
            {
                ThreadHelper.StartNew(() =>
                {
                    new SyncOrderCallBack(cfg).TimeCallBack(cfg);
                });
                ThreadHelper.StartNew(() =>
                {
                    new SyncStorage(cfg).TimeCallBack(cfg);
                });
                return true;
            }

            UploadWms(cfg, billType, json);
            return true;
        }

        public void UploadWms(RaldalinConfig cfg, string billType, string json)
        {
            // UploadWms does nothing unless the shop is WMS, the json is non-empty, isUpInStock or
            // isUpOutStock is set, and the parsed list has items.
            if (cfg.ecshopType != (int)EnumShopType.WMS)
                return;
           if (json.IsNullOrEmpty())
                return;
           if (!cfg.isUpInStock && !cfg.isUpOutStock)
                return;
            var data = json.ParseFormJson<List<HH_Notice_Bill>>();
            if (data == null || data.Count == 0)
                return;
            Thread.Sleep(50);
            SyncFactory.GetWMS(cfg.shopID.ToString()).ConsumeBill(cfg, billType, data);
        }


        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            var blog = LogHelper.GetLogger();
            blog.Caption = "消费信息 shop:" + cfg.shopID;
            blog.Content.AppendNewLine(msg);
            if (ex != null)
            {
                blog.WriteTraceLog(ex);
            }
            // These entries go to the HHLog log type, not to the error log.
            blog.WriteLog(LogType.HHLog);
        }

        #region 上传价格

        public void uploadPrice(RaldalinConfig cfg)
        {
            // The three price jobs run on separate threads, and uploadPrice returns without
            // waiting for them.
            ThreadHelper.StartNew(() =>
            {
                new SyncProductPrice(cfg).TimeCallBack(cfg);
            });
            ThreadHelper.StartNew(() =>
            {
                new SyncProductBasePrice(cfg).TimeCallBack(cfg);
            });
            ThreadHelper.StartNew(() =>
            {
                new SyncPriceTrack(cfg).TimeCallBack(cfg);
            });

        }
        #endregion
    }
}
