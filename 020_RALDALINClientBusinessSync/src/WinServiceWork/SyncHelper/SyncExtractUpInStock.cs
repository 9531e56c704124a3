/*
 * Uploads inbound stock bills (purchase, shelving and other receipts) from a shop's ERP database
 * to the WMS service, and cancels bills there that the ERP has cancelled. Each timer tick first
 * runs the upload on the calling thread, then queues the cancel pass and a nightly API-log cleanup
 * on the thread pool. Upload and cancel each guard themselves with a per-shop flag kept by
 * SyncTag, so a second run for the same shop returns at once while one is active. Both passes
 * handle bills ten at a time, call the WMS API per bill, and write every outcome back through
 * RaldalinUpInOrderDal with an IsSync status code.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using SignHelper = RALDALIN.Client.Infrastructure.SignHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// 入库类单据上传（采购入库，上架入库，其他入库）
    /// </summary>
    public class SyncExtractUpInStock : BaseServiceWork
    {
        public SyncExtractUpInStock(object _data) : base(_data) { }

        public override void TimeCallBack(object obj)
        {
            // The timer state must be an RaldalinConfig. Nothing runs when isUpInStock is off.
            RaldalinConfig cfg = (RaldalinConfig)obj;
            if (!cfg.isUpInStock) return;
            // The upload runs synchronously here, so the cancel and cleanup work below is only
            // queued after it returns; neither queued item is awaited, so this tick can end while
            // they still run.
            UpInStock(cfg);
            Thread.Sleep(10);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                CancelInStock(cfg);
            });

            ThreadPool.QueueUserWorkItem(_ =>
            {
                ClearAPILog(cfg);
            });
        }

        private void UpInStock(RaldalinConfig cfg)
        {
            // The flag is per shop, so different shops can upload at the same time while a repeat
            // for one shop is skipped.
            bool isSyncState = SyncTag.getSyncExtractUpInStockState(cfg.shopID);
            if (isSyncState)
            {
                writelog("已有入库类单据下载队列在下载", cfg);
                return;
            }
            try
            {
                // The flag is set before the work and cleared again in catch and finally, so an
                // exception in Post never leaves the shop locked out of later ticks.
                SyncTag.setSyncExtractUpInStockState(true, cfg.shopID);
                Post(cfg);
                SyncTag.setSyncExtractUpInStockState(false, cfg.shopID);

            }
            catch (Exception ex)
            {
                SyncTag.setSyncExtractUpInStockState(false, cfg.shopID);
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractUpInStockState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 取消同步单据
        /// </summary>
        public void CancelInStock(RaldalinConfig cfg)
        {
            // Uses a separate flag from the upload, so a cancel pass can run alongside the next
            // tick's upload for the same shop.
            bool isSyncState = SyncTag.getSyncExtractCancelUpInStockState(cfg.shopID);
            if (isSyncState)
            {
                writelog("已有入库类单据取消队列在下载", cfg);
                return;
            }
            try
            {
                SyncTag.setSyncExtractCancelUpInStockState(true, cfg.shopID);
                SyncCancelBill(cfg);
                SyncTag.setSyncExtractCancelUpInStockState(false, cfg.shopID);

            }
            catch (Exception ex)
            {
                SyncTag.setSyncExtractCancelUpInStockState(false, cfg.shopID);
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractCancelUpInStockState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 单一单据推送任务
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="erpBillNo"></param>
        public void TimeCallBack(object obj, string erpBillNo, string erpBillCode = "", string erpBillType = "")
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // Unlike the timer path, this pushes only the given bill number, with optional code
            // and type filters, and runs no cancel or cleanup pass afterwards.
            if (!cfg.isUpInStock) return;
            // Shares the upload flag with UpInStock, so a single-bill push is dropped rather than
            // queued while a full upload for the shop is running.
            bool isSyncState = SyncTag.getSyncExtractUpInStockState(cfg.shopID);
            if (isSyncState)
            {
                writelog("已有入库类单据下载队列在下载", cfg);
                return;
            }
            try
            {
                SyncTag.setSyncExtractUpInStockState(true, cfg.shopID);
                Post(cfg, erpBillNo, erpBillCode, erpBillType);
                SyncTag.setSyncExtractUpInStockState(false, cfg.shopID);

            }
            catch (Exception ex)
            {
                SyncTag.setSyncExtractUpInStockState(false, cfg.shopID);
                writelog(ex.Message, cfg, ex);
            }
            finally
            {
                SyncTag.setSyncExtractUpInStockState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// 上传入库类单据
        /// </summary>
        /// <param name="cfg">WMS系统配置</param>
        /// <param name="erpBillCode">单据类型</param>
        /// <param name="erpBillNo">单据编码</param>
        /// <param name="erpBillType">ERP单据类型</param>
        public void Post(RaldalinConfig cfg, string erpBillNo = "", string erpBillCode = "", string erpBillType = "")
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(cfg.shopID.ToString());
            var dal = SyncFactory.GetUpInOrder(cfg.shopID.ToString());

            //主单id,多个用逗号隔开(可选)
            var keyword = WebHelper.GetRequestParam("ErpOrderNo");
            // An explicit bill number replaces any ErpOrderNo request parameter as the keyword.
            if (!erpBillNo.IsNullOrWhiteSpace()) keyword = erpBillNo;
            var erpDbName = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "dbname");

            // Nothing is uploaded unless the shop has at least one UpOrderBillConfig entry with
            // OrderUsing true and OrderType 1; a null config list returns the same way.
            var hasUpOrderBillConfigInfo = cfg.UpOrderBillConfig?.Where(p => p.OrderUsing == true && p.OrderType == 1)?.ToList();
            if (hasUpOrderBillConfigInfo == null || hasUpOrderBillConfigInfo.Count == 0) return;

            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            // Only non-empty filters go into dicWhere, so empty arguments put no code or type
            // condition on the query.
            if (!erpBillCode.IsNullOrEmpty()) dicWhere.Add("erpBillCode", erpBillCode);
            if (!erpBillType.IsNullOrEmpty()) dicWhere.Add("erpBillType", erpBillType);
            //上传单据查询条件
            QueryPageParam pageParam = new QueryPageParam
            {
                shopId = cfg.shopID,
                pageIndex = 1,//页码（可选)
                pageSize = 0,//每页数(推送处用到）
                keyword = keyword,//主单id,多个用逗号隔开(可选)
                erpDbName = erpDbName,
                dicWhere = dicWhere,
                cfg = cfg,
                top = 500,
            };
            PageResult<List<RaldalinUpInOrder>> page = new PageResult<List<RaldalinUpInOrder>>();
            List<RaldalinUpInOrder> list = new List<RaldalinUpInOrder>();

            // Pages are read until an empty page comes back, or the loop's page limits are
            // reached. The loop continues only while the next page index is at most 20 and at most
            // page.pageCount, so one run reads at most 20 pages of up to 500 rows each.
            do
            {
                page = dal.GetToUpPageList(db, pageParam);
                if (page == null || page.data == null || page.data.Count == 0) break;
                list.AddRange(page.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= 20 && pageParam.pageIndex <= page.pageCount);
            if (list == null || list.Count == 0) return;

            // When the UpInStockNormalAllowWarehouse extension is missing or blank, an empty
            // string is passed on as the allowed-warehouse value.
            var upExt = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.UpInStockNormalAllowWarehouse.ToString());
            string upAllowWarehouse = string.Empty;
            if (upExt != null && !upExt.KeyValue.IsNullOrWhiteSpace())
                upAllowWarehouse = upExt.KeyValue;

            PushOrder(cfg, db, dal, pageParam, list, upAllowWarehouse);
        }

        //每次推送10条单据
        public void PushOrder(RaldalinConfig cfg, IDataBase db, IUpInOrder dal, QueryPageParam pageParam, List<RaldalinUpInOrder> list, string upAllowWarehouse)
        {
            // pageIndex here counts batches of ten within the list already loaded, and is separate
            // from the query's pageIndex in pageParam.
            int pageIndex = 1;
            string messageDesc = "";
            // One SDK client is reused for every bill in this run.
            RaldalinServiceAPI sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var outDal = SyncFactory.GetWMS(cfg.shopID.ToString());
            int code = -1;
            string wmsBillNo = "";

            RaldalinUpInOrderDal inDal = new RaldalinUpInOrderDal();
            do
            {
                // Example: 23 bills give batches of 10, 10 and 3; on the fourth pass Skip(30) is
                // empty and the break ends the loop, since the while condition stays true for any
                // non-empty list.
                var result = list.Skip((pageIndex - 1) * 10).Take(10).ToList();
                if (result == null || !result.Any()) break;
                foreach (var item in result)
                {
                    var upInStockInfo = item.OriginalInfo.ParseFormJson<UploadInStock>();
                    // Bills that IsUploadByBill rejects are saved with IsSync 1 and the returned
                    // reason, and are never sent to the WMS.
                    if (!dal.IsUploadByBill(outDal, cfg, upInStockInfo, upAllowWarehouse, out messageDesc))
                    {
                        item.IsSync = 1;
                        item.Message = messageDesc;
                        AddRaldalinUpInOrder(db, inDal, cfg, item);
                        continue;
                    }
                    var wmsCfg = cfg.ExtInfo?.FirstOrDefault(p => p.KeyWord == EnumIdentification.BillSource.ToString());
                    // A BillSource extension value overrides the bill's source, and the bill is
                    // serialized again so the JSON that is sent and hashed includes it.
                    if (wmsCfg != null && !wmsCfg.KeyValue.IsNullOrEmpty()) upInStockInfo.BillSource = wmsCfg.KeyValue;
                    item.OriginalInfo = upInStockInfo.GetJsonByObj();

                    // code and wmsBillNo are reset for every bill so that a failed bill never logs
                    // the previous bill's values.
                    code = -1;
                    wmsBillNo = "";
                    var postResult = AddOrder(cfg, item, sdk);
                    // A null result or any non-zero code marks the bill IsSync -1 with the API
                    // message; a null result leaves the message null.
                    if (postResult == null || postResult.code != 0)
                    {
                        item.Message = postResult?.message;
                        item.IsSync = -1;
                    }
                    else if (postResult.code == 0)
                    {
                        var res = postResult.result;
                        // A code of 0 only means the call succeeded; the bill counts as uploaded
                        // (IsSync 0, log code 1) only when the returned state is "1".
                        if (res.state == "1")
                        {
                            item.IsSync = 0;
                            item.Message = "";
                            code = 1;
                        }
                        else
                        {
                            item.Message = res.message;
                            item.IsSync = -1;
                        }
                        // The WMS number is stored even when the state is not "1"; CancelBill
                        // later sends ThirdOrderNo as ThirdOrderCode.
                        item.ThirdOrderNo = res.number;
                        wmsBillNo = res.number;
                    }
                    AddRaldalinUpInOrder(db, inDal, cfg, item);

                    wmsCfg = cfg.ExtInfo?.FirstOrDefault(p => p.KeyWord == EnumIdentification.isAddAPILog.ToString());
                    if (wmsCfg != null && !wmsCfg.KeyValue.IsNullOrEmpty() && wmsCfg.KeyValue.ToBoolean())
                    {
                        // Copies are taken because code and wmsBillNo are reused by the loop, and
                        // the queued lambda could otherwise read values from a later bill.
                        var logCode = code;
                        var logBillNo = wmsBillNo;
                        //开启线程保存同步日志(对API请求日志)
                        ThreadPool.QueueUserWorkItem(_ =>
                        {
                            AddAPILog(cfg.shopID, logBillNo, item.ErpOrderNo, sdk.APIUrl, item.ReqParam, item.Response, logCode);
                        });
                    }
                    Thread.Sleep(10);
                }
                pageIndex++;
            } while (list != null && list.Count > 0);
        }

        private CoreAPIResult<UploadStockResult> AddOrder(RaldalinConfig cfg, RaldalinUpInOrder order, RaldalinServiceAPI sdk)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            // With IsEncrypt "1", Data is AES-encrypted below using the app secret and key.
            keyValues.Add("IsEncrypt", "1");//是否加密:0不加密、1前端加密,2后端加密
            keyValues.Add("OrderTypeCode", order.ErpOrderType);//单据类型
            // DataVersion is the MD5 of the plain JSON, computed before Data is replaced by its
            // encrypted form.
            keyValues.Add("DataVersion", SignHelper.GetMD5(order.OriginalInfo));
            keyValues.Add("Data", order.OriginalInfo);

            // ReqParam is captured before encryption, so the stored request and the API log hold
            // the plain bill JSON.
            order.ReqParam = keyValues.GetJsonByObj();
            if (keyValues["IsEncrypt"] == "1")
            {
                keyValues["Data"] = EncryptHelper.EncryptAES(order.OriginalInfo, cfg.appSecret, cfg.appKey);
            }
            CoreAPIResult<UploadStockResult> coreAPIResult = new CoreAPIResult<UploadStockResult>();
            string result = sdk.AddInStock(keyValues);
            // An empty response is turned into a result with code -1, which PushOrder then records
            // as a failed upload.
            if (result.IsNullOrEmpty())
            {
                coreAPIResult.code = -1;
                coreAPIResult.message = "上载单据结果返回空信息";
            }
            else
            {
                coreAPIResult = result.ParseFormJson<CoreAPIResult<UploadStockResult>>();
            }
            // The response is stored on the order so it is persisted with the bill and can be
            // passed to the API log.
            order.Response = coreAPIResult.GetJsonByObj();
            return coreAPIResult;
        }

        private void AddRaldalinUpInOrder(IDataBase db, RaldalinUpInOrderDal inDal, RaldalinConfig cfg, RaldalinUpInOrder order)
        {
            inDal.AddRaldalinUpInOrder(db, order);
            // Failure codes -1 (upload) and 5 (cancel) also send a failure message for the bill;
            // the bill itself is saved in every case.
            if (order.IsSync == -1 || order.IsSync == 5)
            {
                MsgPushHelper.instance(cfg).SendUploadInBillFail(order.ShopId, order.ErpOrderNo, cfg.shopName);
            }
        }

        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog log = LogHelper.GetLogger();
            // The caption carries the shop id so log entries from several shops can be told apart.
            log.Caption = "Winform服务之SyncExtractUpInStock出错 shop:" + cfg.shopID;
            log.Content.AppendNewLine(msg);
            // The stack trace is written only when an exception is passed in; the busy-queue
            // messages log just the text.
            if (ex != null) log.WriteTraceLog(ex);
            log.WriteLog(LogType.System);
        }

        private bool isDebug
        {
            get
            {
                return WebConfigHelper.GetSiteAppSetting("isdebug").ToLower() == "true";
            }
        }

        /// <summary>
        /// 根据ERP单据状态同步取消WMS单据状态
        /// </summary>
        public void SyncCancelBill(RaldalinConfig cfg)
        {
            CancelInBill(cfg);
        }

        /// <summary>
        /// 入库单取消
        /// </summary>
        /// <param name="cfg">WMS系统配置</param>
        /// <param name="erpBillCode">单据类型</param>
        /// <param name="upOrderType">上传单据类型</param>
        public void CancelInBill(RaldalinConfig cfg, string erpBillCode = "", string upOrderType = "")
        {
            try
            {
                //查询取消单据的天数
                var queryDays = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "t_extractcancelbillday").ToInt32IfNull(10);
                queryDays = queryDays > 30 ? 30 : queryDays;
                // Only cancelled bills from beginTime onward are fetched, measured from local
                // time.
                var beginTime = DateTime.Now.AddDays(-queryDays);
                var db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                var dal = SyncFactory.GetUpInOrder(cfg.shopID.ToString());

                var list = dal.GetCancelBill(db, cfg.shopID, beginTime, erpBillCode, upOrderType);
                if (list == null || list.Count == 0) return;

                RaldalinUpInOrderDal inDal = new RaldalinUpInOrderDal();

                int pageIndex = 1;
                do
                {
                    // Bills are processed ten at a time, like uploads; the break on an empty batch
                    // is what ends the loop.
                    var result = list.Skip((pageIndex - 1) * 10).Take(10).ToList();
                    if (result == null || !result.Any()) break;

                    foreach (var item in result)
                    {
                        var cancelResult = CancelBill(cfg, item);
                        // A failed cancel marks the bill IsSync 5, which also triggers the failure
                        // message in AddRaldalinUpInOrder.
                        if (cancelResult == null || cancelResult.code != 0)
                        {
                            item.Message = cancelResult?.message;
                            item.IsSync = 5;
                        }
                        else if (cancelResult.code == 0)
                        {
                            // A successful cancel sets IsSync 4 and the ERP state to "T" before
                            // the bill is saved.
                            item.IsSync = 4;
                            item.ErpOrderState = "T";//取消
                            item.Message = "";
                        }
                        AddRaldalinUpInOrder(db, inDal, cfg, item);
                    }
                    pageIndex++;
                    Thread.Sleep(10);
                } while (list != null && list.Count > 0);
            }
            catch (Exception ex)
            {
                // Any exception ends the whole pass for this tick; bills already handled stay
                // saved.
                writelog(ex.Message, cfg, ex);
            }
        }

        private CoreAPIResult CancelBill(RaldalinConfig cfg, RaldalinUpInOrder order)
        {
            // A new SDK client is built for each cancelled bill, unlike PushOrder, which shares
            // one per run.
            RaldalinServiceAPI sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            // The WMS is told which bill to cancel by its own number (ThirdOrderNo, set during
            // upload) together with the ERP bill number and type.
            var param = new
            {
                ThirdOrderCode = order.ThirdOrderNo,
                ERPOrder = order.ErpOrderNo,
                ERPOrderType = order.ErpOrderType,
            };
            // Data here is plain JSON with no IsEncrypt flag, unlike the upload request.
            keyValues.Add("Data", param.GetJsonByObj());
            order.ReqParam = (keyValues).GetJsonByObj();
            var result = sdk.CancelInBill(keyValues);
            order.Response = result.GetJsonByObj();
            return result;
        }

        private void AddAPILog(int shopId, string wmsBillNo, string erpBillNo, string url, string data, string result, int code)
        {
            try
            {
                // Every entry is tagged with the fixed operation name "UploadOutBill.InStock", and
                // errors while logging are ignored so they cannot affect the upload.
                new QCTAPILogDal().AddAPILog(shopId, wmsBillNo, erpBillNo, url, data, "UploadOutBill.InStock", result, "", code);
            }
            catch { }
        }

        private void ClearAPILog(RaldalinConfig cfg)
        {
            try
            {
                var now = DateTime.Now;
                // Cleanup runs only for ticks that fall between 00:00 and 00:20 local time, so how
                // often it runs per night depends on the timer interval.
                if (now.Hour == 0 && now.Minute <= 20)
                    new QCTAPILogDal().ClearAPILog(cfg.shopID);
            }
            catch { }
        }

    }
}
