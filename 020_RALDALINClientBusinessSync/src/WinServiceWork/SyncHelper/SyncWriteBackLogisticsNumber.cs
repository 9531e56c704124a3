/*
 * Reads bill-code records that are waiting to sync for one shop, pushes them to the shops they
 * came from through the RALDALIN SDK, and records each push's outcome in the database. A timer
 * callback guards each run with a per-shop running flag. PushToEcShop then fetches one page of up
 * to 200 pending records and splits them by SyncType: type 1 goes to the logistics-number push and
 * type 2 to the receipt push. Both push methods group records by source shop, send them in batches
 * of 20 and call UpdateSyncWmsBillCodes for every batch with a success flag and the API message.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 向店铺回写物流单号
    /// </summary>
    public class SyncWriteBackLogisticsNumber : BaseServiceWork
    {

        public SyncWriteBackLogisticsNumber(object _data) : base(_data) { }

        /// <summary>
        /// Timer entry point. The state object must be a RaldalinConfig, or the cast throws before
        /// the try block is reached.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // While a run for this shop still holds the flag, a new tick only logs and returns, so
            // two runs never push the same records at once.
            if (SyncTag.getSyncWriteBackLogisticsNumberState(cfg.shopID))
            {
                writelog("已有向商城回写物流单号队列在下载", cfg);
                return;
            }
            else
            {
                try
                {

                    SyncTag.setSyncWriteBackLogisticsNumberState(true, cfg.shopID);
                    PushToEcShop(cfg);
                    SyncTag.setSyncWriteBackLogisticsNumberState(false, cfg.shopID);
                }
                catch (Exception ex)
                {
                    writelog(ex.Message, cfg, ex);
                }
                finally
                {
                    // Clears the flag even when PushToEcShop throws, so a failed run does not
                    // block every later tick for this shop.
                    SyncTag.setSyncWriteBackLogisticsNumberState(false, cfg.shopID);
                }
            }
        }

        /// <summary>
        /// 向商城回写物流信息
        /// </summary>
        /// <param name="cfg"></param>
        public void PushToEcShop(RaldalinConfig cfg)
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            IWmsBillCode dal = SyncFactory.GetRaldalinWmsBillCode(cfg.shopID.ToString());
            // Optional filters come from request parameters. An empty SyncCount falls back to "5"
            // before it goes into the where dictionary.
            string keyWord = WebHelper.GetRequestParam("ErpOrderNo");
            string id = WebHelper.GetRequestParam("Id");
            string syncCount = WebHelper.GetRequestParam("SyncCount");
            syncCount = syncCount.IsNullOrEmpty() ? "5" : syncCount;
            // Only the first page of 200 is read per run, so any further pending records wait for
            // a later tick.
            QueryPageParam param = new QueryPageParam()
            {
                shopId = cfg.shopID,
                pageIndex = 1,
                pageSize = 200,
                keyword = keyWord,
                dicWhere = new Dictionary<string, string>() { { "Id", id }, { "SyncStatus", "Sync" }, { "SyncCount", syncCount } },
                cfg = cfg
            };

            var result = dal.GetSyncRaldalinWmsBillCodes(db, param);
            if (result == null || result.rowCount == 0)
            {
                return;
            }
            var listCode = result.data;
            // Distinct source shop ids across both sync types. Each push method walks this whole
            // list and keeps only its own records per shop.
            List<int> SourceShopId = listCode.Select(p => p.SourceShopId).Distinct().ToList();//找下全部的店铺id
            // 全部取单
            //1、经销商订单回传物流信息
            PushOrderLogistics(cfg, db, dal, listCode.Where(p => p.SyncType == 1).ToList(), SourceShopId);
            //2、经销商订单回传签收
            PushOrderReceipted(cfg, db, dal, listCode.Where(p => p.SyncType == 2).ToList(), SourceShopId);
        }

        /// <summary>
        /// 1、经销商订单回传物流信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="db"></param>
        private void PushOrderLogistics(RaldalinConfig cfg, IDataBase db, IWmsBillCode dal, List<RaldalinWmsBillCode> listCode, List<int> SourceShopId)
        {
            if (listCode == null || listCode.Count == 0)
            {
                return;
            }
            else
            {
                // Unlike the receipt push, shop id 0 is not skipped here. A shop with no type-1
                // records still loads its config and builds an SDK client, then breaks on its
                // first empty page.
                foreach (int shopId in SourceShopId)
                {
                    IDataBase ecdb = DataBaseHelper.GetDB(shopId.ToString());
                    //1、取config
                    RaldalinConfig _config = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
                    RaldalinServiceAPI _sdk = new RaldalinServiceAPI(_config.appSecret, _config.AccessToken, _config.shopID);

                    //2、循环上传
                    int num = 1;
                    // Batches of 20, up to 10 batches, cap a shop at 200 records, which matches
                    // the page size. For example, 45 records give batches of 20, 20 and 5, and the
                    // fourth page is empty, so the loop breaks.
                    int rows = 20;// 1 pageSize
                    do
                    {
                        List<RaldalinWmsBillCode> subList = listCode.Where(p => p.SourceShopId == shopId).Skip((num - 1) * rows).Take(rows).ToList();
                        if (subList == null || subList.Count == 0)
                        {
                            break;
                        }
                        var ret = PushToShopLogistics(_sdk, subList, cfg.shopID);
                        // Every batch is marked in the database: -1 unless the call succeeded.
                        // Detail stays empty unless the result parses.
                        int success = -1;
                        var detail = new Dictionary<string, string>();
                        // Success needs code 0, no message and a non-empty result. The result is
                        // parsed as a JSON string-to-string map and handed to the update as
                        // per-record detail.
                        if (ret.code == 0 && ret.message.IsNullOrEmpty() && !ret.result.IsNullOrEmpty())
                        {
                            ret.message = string.Empty;
                            detail = ret.result.ParseFormJson<Dictionary<string, string>>();
                            success = 1;
                        }
                        //3、更新回传标识
                        dal.UpdateSyncWmsBillCodes(db, cfg, subList, detail, success, ret?.message);
                        num++;
                        System.Threading.Thread.Sleep(10);
                    } while (listCode != null && num <= 10);
                }
            }
        }

        /// <summary>
        /// 商城新接口API
        /// </summary>
        /// <param name="sdk"></param>
        /// <param name="listCode"></param>
        /// <param name="pushShopId"></param>
        /// <returns></returns>
        private CoreAPIResult PushToShopLogistics(RaldalinServiceAPI sdk, List<RaldalinWmsBillCode> listCode, int pushShopId)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            foreach (var item in listCode)
            {
                // One entry per record. TMSName is sent through ToString, and the record's ShopId
                // goes out as wmsId.
                list.Add(new Dictionary<string, string>() { { "ShopOrderNo", item.EcOrderNo }, { "TMSOrderNo", item.TMSBillCode }, { "TMSNo", item.TMSName.ToString() }, { "wmsId", item.ShopId.ToString() } });
            }
            // The receiving shop is told which shop pushed the data, namely the current shop
            // (cfg.shopID), not the source shop.
            return sdk.PushToShopLogisticsNumber(list, pushShopId.ToString());
        }

        /// <summary>
        /// 2、经销商订单回传签收信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="db"></param>
        private void PushOrderReceipted(RaldalinConfig cfg, IDataBase db, IWmsBillCode dal, List<RaldalinWmsBillCode> listCode, List<int> SourceShopId)
        {
            if (listCode == null || listCode.Count == 0)
            {
                return;
            }
            else
            {
                foreach (int shopId in SourceShopId)
                {
                    // Records whose source shop id is 0 are never pushed and never updated here.
                    if (shopId != 0)
                    {
                        IDataBase ecdb = DataBaseHelper.GetDB(shopId.ToString());
                        //1、取config
                        RaldalinConfig _config = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
                        RaldalinServiceAPI _sdk = new RaldalinServiceAPI(_config.appSecret, _config.AccessToken, _config.shopID);

                        //2、循环上传
                        int num = 1;
                        int rows = 20;// 1 pageSize
                        do
                        {
                            List<RaldalinWmsBillCode> subList = listCode.Where(p => p.SourceShopId == shopId).Skip((num - 1) * rows).Take(rows).ToList();
                            if (subList == null || subList.Count == 0)
                            {
                                break;
                            }
                            var ret = PushToShopSaleReceipted(_sdk, subList, cfg.shopID);
                            int success = -1;
                            // Receipt success depends only on code 0 and an empty message. No
                            // result is parsed, so the update gets null detail.
                            if (ret.code == 0 && ret.message.IsNullOrEmpty())
                            {
                                ret.message = string.Empty;
                                success = 1;
                            }
                            //3、更新回传标识
                            dal.UpdateSyncWmsBillCodes(db, cfg, subList, null, success, ret?.message);
                            num++;
                            System.Threading.Thread.Sleep(10);
                        } while (listCode != null && num <= 10);
                    }
                }
            }
        }

        /// <summary>
        /// 商城新接口API
        /// </summary>
        /// <param name="sdk"></param>
        /// <param name="listCode"></param>
        /// <param name="pushShopId"></param>
        /// <returns></returns>
        private CoreAPIResult PushToShopSaleReceipted(RaldalinServiceAPI sdk, List<RaldalinWmsBillCode> listCode, int pushShopId)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            // Maps the status text to "1" (whole order signed), "0" (partly signed) or "-1" (whole
            // order refused). Because the variable lives outside the loop, an unmatched status
            // keeps the previous item's value, or "1" for the first item.
            string wmsStatus = "1";
            foreach (var item in listCode)
            {
                switch (item.WmsStatus)
                {
                    case "整单签收"://-1、	整单拒收, 0、	部分签收, 1、	整单签收
                        wmsStatus = "1";
                        break;
                    case "部分签收":
                        wmsStatus = "0";
                        break;
                    case "整单拒收":
                        wmsStatus = "-1";
                        break;
                }
                list.Add(new Dictionary<string, string>() { { "ShopOrderNo", item.EcOrderNo }, { "SignUrl", item.SignUrl }, { "WmsStatus", wmsStatus } });
            }
            return sdk.PushToShopSaleReceipted(list, pushShopId.ToString());
        }

        /// <summary>
        /// Builds one log entry captioned with the shop id. It holds the message and, when an
        /// exception is given, its trace.
        /// </summary>
        void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog logger = LogHelper.GetLogger();
            logger.Caption = "Winform服务之SyncGetExtractOrder出错 shop:" + cfg.shopID.ToString();
            logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                logger.WriteTraceLog(ex);
            }
            logger.WriteLog();
        }

        private bool isDebug
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

    }
}
