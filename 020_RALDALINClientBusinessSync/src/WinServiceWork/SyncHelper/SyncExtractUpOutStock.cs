/*
 * Uploads ERP outbound orders to a WMS-style service and later cancels those the ERP reports as
 * cancelled, keeping a local record of each attempt. The timer callback checks isUpOutStock, runs
 * the upload pass synchronously, then queues the cancel pass on the thread pool. Per-shop flags in
 * SyncTag make a pass return early while another of the same kind is running. Post gathers pending
 * orders page by page. PushOrder then sends them in slices of ten through AddOrder, which encrypts
 * the payload. Each result is stored by AddRaldalinUpOutOrder, which also raises failure
 * notifications and, for some shop types, a matching bill-code row. CancelOutBill reads
 * cancellations from a bounded look-back window.
 */
namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Business.Sync.ERP.Version;
    using global::RALDALIN.Client.Business.Sync.MyDBHelper;
    using global::RALDALIN.Client.Business.Sync.RALDALIN;
    using global::RALDALIN.Client.Business.Sync.Utils;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIResult;
    using global::RALDALIN.Client.Model.QueryParam;
    using global::RALDALIN.SDK;
    using SignHelper = global::RALDALIN.Client.Infrastructure.SignHelper;
    using System;
    using System.Collections.Generic;
using System.Data;
using System.Linq;

    /// <summary>
    /// 描述：上传出库订单到WMS
    /// </summary>
    public class SyncExtractUpOutStock : BaseServiceWork
    {
        public SyncExtractUpOutStock(object _data) : base(_data) { }

        /// <summary>
        /// 跑数据方法
        /// </summary>
        /// <param name="obj"></param>
        public override void TimeCallBack(object obj)
        {
            // The timer state is expected to be an RaldalinConfig.
            RaldalinConfig cfg = (RaldalinConfig)obj;
            // The upload switch gates both passes: when it is off, neither the upload nor the
            // cancellation runs.
            if (!cfg.isUpOutStock)
            {
                return;
            }
            // The upload finishes before the cancel pass is queued, so cancellations start only
            // after this tick's upload pass has returned.
            UpOutStock(cfg);
            System.Threading.Thread.Sleep(10);
            System.Threading.ThreadPool.QueueUserWorkItem(
 (x) =>
 {
     UpCanceOutStock(cfg);
 }
            );
        }

        #region 下载出库通知单
        /// <summary>
        /// Uses its own SyncTag flag, separate from the cancel flag, so uploads and cancellations
        /// can overlap but two upload passes for one shop do not.
        /// </summary>
        private void UpOutStock(RaldalinConfig cfg)
        {
            if (SyncTag.getSyncExtractUpOutStockState(cfg.shopID))
            {
                writelog("已有出库类单据下载队列在下载", cfg);
                return;
            }

            try
            {
                // The flag is set before Post and cleared on success, on exception and again in
                // finally, so it is down whichever way Post ends.
                SyncTag.setSyncExtractUpOutStockState(true, cfg.shopID);

                Post(cfg);

                SyncTag.setSyncExtractUpOutStockState(false, cfg.shopID);
            }
            catch (Exception e)
            {
                SyncTag.setSyncExtractUpOutStockState(false, cfg.shopID);
                writelog(e.Message, cfg, e);
            }
            finally
            {
                SyncTag.setSyncExtractUpOutStockState(false, cfg.shopID);
            }
        }


        /// <summary>
        /// Does the same as UpOutStock with the cancel flag, around SyncCancelBill.
        /// </summary>
        public void UpCanceOutStock(RaldalinConfig cfg)
        {
            if (SyncTag.getSyncExtractCancelUpOutStockState(cfg.shopID))
            {
                writelog("已有出库类单据取消队列在下载", cfg);
                return;
            }

            try
            {
                SyncTag.setSyncExtractCancelUpOutStockState(true, cfg.shopID);

                SyncCancelBill(cfg);

                SyncTag.setSyncExtractCancelUpOutStockState(false, cfg.shopID);
            }
            catch (Exception e)
            {
                SyncTag.setSyncExtractCancelUpOutStockState(false, cfg.shopID);
                writelog(e.Message, cfg, e);
            }
            finally
            {
                SyncTag.setSyncExtractCancelUpOutStockState(false, cfg.shopID);
            }
        }


        #endregion 下载出库通知单
        #region 下载出库通知单
        /// <summary>
        /// Manual entry for one bill: same switch and flag checks as the timer path, but it passes
        /// the bill number, code and type on to Post as filters.
        /// </summary>
        public void TimeCallBack(object obj, string erpBillNo, string erpBillCode = "", string erpBillType = "")
        {
            RaldalinConfig cfg = (RaldalinConfig)obj;
            if (!cfg.isUpOutStock)
            {
                return;
            }

            if (SyncTag.getSyncExtractUpOutStockState(cfg.shopID))
            {
                writelog("已有出库类单据下载队列在下载", cfg);
                return;
            }

            try
            {
                SyncTag.setSyncExtractUpOutStockState(true, cfg.shopID);

                Post(cfg, erpBillNo, erpBillCode, erpBillType);

                SyncTag.setSyncExtractUpOutStockState(false, cfg.shopID);
            }
            catch (Exception e)
            {
                SyncTag.setSyncExtractUpOutStockState(false, cfg.shopID);

                writelog(e.Message, cfg, e);
            }
            finally
            {
                SyncTag.setSyncExtractUpOutStockState(false, cfg.shopID);
            }
        }

        /// <summary>
        /// Fetches pending outbound orders for the shop, stopping early if no enabled config of
        /// OrderType 2 exists, then hands the whole list and the allowed-warehouse setting to
        /// PushOrder.
        /// </summary>
        public void Post(RaldalinConfig cfg, string erpBillNo = "", string erpBillCode = "", string erpBillType = "")
        {
            IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
            IUpOutOrder sup = SyncFactory.GetUpOutOrder(cfg.shopID.ToString());
            // Defaults to the ErpOrderNo request parameter; a non-blank erpBillNo argument
            // replaces it.
            string keyword = WebHelper.GetRequestParam("ErpOrderNo");
            if (!erpBillNo.IsNullOrWhiteSpace())
            {
                keyword = erpBillNo;
            }
            string erpDbName = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "dbname");
            // Only checked for presence; with a null UpOrderBillConfig or no enabled type-2 entry,
            // nothing is queried or uploaded.
            var orderOutConfig = cfg.UpOrderBillConfig?.Where(p => p.OrderUsing == true && p.OrderType == 2).ToList();
            if (orderOutConfig == null || orderOutConfig.Count==0)
            {
                return;
            }
            Dictionary<string, string> where = new Dictionary<string, string>();
            // Code and type filters are added to dicWhere only when given, so the default call
            // queries without them.
            if (!erpBillCode.IsNullOrEmpty())
            {
                where.Add("erpBillCode", erpBillCode);
            }
            if (!erpBillType.IsNullOrEmpty())
            {
                where.Add("erpBillType", erpBillType);
            }
            QueryPageParam queryParam = new QueryPageParam
            {
               shopId=cfg.shopID,
                pageIndex= 1,
                pageSize= 0,
                keyword = keyword,//拼接查询条件
                erpDbName = erpDbName,
                dicWhere = where,
                cfg= cfg,
                top=1000
            };
            PageResult<List<RaldalinUpOutOrder>> page = new PageResult<List<RaldalinUpOutOrder>>();

            List<RaldalinUpOutOrder> upOrderList = new List<RaldalinUpOutOrder>();
            // Pages are fetched from 1 until a page is empty or either limit is reached; e.g.
            // pageCount 3 reads pages 1 to 3 and stops when pageIndex becomes 4, and no more than
            // 20 pages are ever read.
            do
            {
                page = sup.GetToUpPageList(db, queryParam);
                if (page == null || (page.data == null || page.data.Count == 0))
                {
                    break;
                }
                upOrderList.AddRange(page.data);
                queryParam.pageIndex++;

                System.Threading.Thread.Sleep(10);
            } while (queryParam.pageIndex <= 20 && queryParam.pageIndex <= page.pageCount);


            if (upOrderList == null || upOrderList.Count == 0)
            {
                return;
            }

            // 允许下载的仓库号(多个仓库号以逗号(非中文逗号)分隔)
            RaldalinExtConfig allowWarehouseCfg = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.UpAllowWarehouse.ToString());
            string upAllowWarehouse = string.Empty;
            if (allowWarehouseCfg != null && !allowWarehouseCfg.KeyValue.IsNullOrWhiteSpace())
            {
                upAllowWarehouse = allowWarehouseCfg.KeyValue;
            }
            PushOrder(cfg, db, sup, queryParam, upOrderList, upAllowWarehouse);
        }
        /// <summary>
        /// Walks the list in slices of pageSize, checks each order, uploads it and saves the
        /// outcome; the loop ends only through the break on an empty slice.
        /// </summary>
        public void PushOrder(RaldalinConfig cfg, IDataBase db, IUpOutOrder dal, QueryPageParam pageParam, List<RaldalinUpOutOrder> list, string upAllowWarehouse)
        {
            int i = 1;
            string errorMsg = "";
            var sdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var wmsdal = SyncFactory.GetWMS(cfg.shopID.ToString());
            int code = -1;
            string wmsBillNo = "";
            int pageSize = 10;
            RaldalinUpOutOrderDal orderDal = new RaldalinUpOutOrderDal();
            do
            {
                //分页插入
                List<RaldalinUpOutOrder> upOrderList = list.Skip((i - 1) * pageSize).Take(pageSize).ToList();
                if (upOrderList == null || !upOrderList.Any())
                {
                    break;
                }
                foreach (var item in upOrderList)
                {
                    UploadOutStock stock = item.OriginalInfo.ParseFormJson<UploadOutStock>();
                    // Orders rejected by the WMS check are saved with status Unknow and the
                    // returned message, and no upload is sent for them.
                    if (!dal.IsUploadByBill(wmsdal, cfg, stock, upAllowWarehouse, out errorMsg))
                    {
                        item.IsSync = (int)ResultStatus.Unknow;
                        item.Message = errorMsg;
                        AddRaldalinUpOutOrder(db, orderDal, cfg, item);
                        continue;
                    }
                    // A non-empty BillSource extension value overrides the order's BillSource, and
                    // OriginalInfo is re-serialized so the upload, its MD5 and the stored record
                    // all use the updated JSON.
                    RaldalinExtConfig extBillSourceCfg = cfg.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.BillSource.ToString());
                    if (extBillSourceCfg != null && !extBillSourceCfg.KeyValue.IsNullOrEmpty())
                    {
                        stock.BillSource = extBillSourceCfg.KeyValue;
                    }
                    item.OriginalInfo = stock.GetJsonByObj();
                    //上载订单
                    var response = AddOrder(cfg, item, sdk);
                    // A null response or non-zero code marks the order Fail with the response
                    // message; with code 0, result.state "1" means Success, and any other state is
                    // Fail with the result message.
                    if (response == null || response.code != 0)
                    {
                        item.Message = response?.message;
                        item.IsSync = (int)ResultStatus.Fail;

                    }
                    else if (response.code == 0)
                    {
                        var result = response.result;
                        if (result.state == "1")
                        {
                            item.IsSync = (int)ResultStatus.Success;
                            item.Message = "";
                            code = 1;
                        }
                        else
                        {
                            item.Message = result.message;
                            item.IsSync = (int)ResultStatus.Fail;
                        }
                        // The returned number is stored as ThirdOrderNo whether state is "1" or
                        // not; it is what CancelBill later sends.
                        item.ThirdOrderNo = result.number;
                        wmsBillNo = result.number;

                    }


                    // Every uploaded order is saved, including failures, and failures also trigger
                    // the notification in AddRaldalinUpOutOrder.
                    AddRaldalinUpOutOrder(db, orderDal, cfg, item);

                    // API logging runs only when the isAddAPILog extension value parses as true,
                    // and it is queued on the thread pool so it does not delay the next order.
                    extBillSourceCfg = cfg.ExtInfo.FirstOrDefault(p => p.KeyWord == EnumIdentification.isAddAPILog.ToString());
                    if (extBillSourceCfg != null && !extBillSourceCfg.KeyValue.IsNullOrEmpty() && extBillSourceCfg.KeyValue.ToBoolean(false))
                    {
                        System.Threading.ThreadPool.QueueUserWorkItem(
                            (_) =>
                            {
                                AddAPILog(cfg.shopID, wmsBillNo, item.ErpOrderNo, sdk.APIUrl, item.ReqParam, item.Response, code);
                            }
                        );
                    }

                    System.Threading.Thread.Sleep(10);

                }
                i++;
            } while (list != null && list.Count > 0);
        }

        /// <summary>
        /// Builds the upload request with the data version as the MD5 of the plain JSON, encrypts
        /// Data with the app secret and key, and turns an empty reply into a code -1 result.
        /// </summary>
        private CoreAPIResult<UploadStockResult> AddOrder(RaldalinConfig cfg, RaldalinUpOutOrder order, RaldalinServiceAPI sdk)
        {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("IsEncrypt", "1");//IsEncrypt  是 参数是否加密（传入数字1、0）
                dic.Add("OrderTypeCode", order.ErpOrderType);//OrderTypeCode  是 单据类型
                dic.Add("DataVersion", SignHelper.GetMD5(order.OriginalInfo));//DataVersion  是 当前数据的版本号,使用当前加密前Data的MD5

                dic.Add("Data", order.OriginalInfo);//Data  是 加密后的数据
                // ReqParam is captured before Data is replaced by ciphertext, so the stored
                // request shows the plain JSON.
                order.ReqParam = dic.GetJsonByObj();
                if (dic["IsEncrypt"] == "1")
                {
                    dic["Data"] = EncryptHelper.EncryptAES(order.OriginalInfo, cfg.appSecret, cfg.appKey);
                }
                CoreAPIResult<UploadStockResult> coreApiResult = new CoreAPIResult<UploadStockResult>();
                string res = sdk.AddOutStock(dic);
                if (res.IsNullOrEmpty())
                {
                    coreApiResult.code = -1;
                    coreApiResult.message = "上载单据结果返回空信息";
                }
                else {
                    // A non-empty reply is parsed as JSON; the final result, parsed or built, is
                    // saved on the order as Response.
                    coreApiResult = res.ParseFormJson<CoreAPIResult<UploadStockResult>>();
                }
                order.Response = coreApiResult.GetJsonByObj();
                return coreApiResult;
        }
        /// <summary>
        /// 单据下载完成后加入平台对接单
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        private void AddRaldalinWmsBillCode(IDataBase db, RaldalinConfig cfg, RaldalinUpOutOrder order)
        {
            /*
             * 19其他：表示特殊的单据需要维护对接单,不适合放在客户端，因为只用于WMS服务【出库服务,如调拨出库、其他出库】
             * 17：普通的出库单也需要插入对接表，因为其他出库单上载不会映射，无法有对接单，所以加上
             */
            if (cfg.ecshopType != 19 && cfg.ecshopType != 17)
            {
                return;
            }
            // Beyond the shop-type gate for 17 or 19, only orders saved as Success with a
            // ThirdOrderNo get a bill-code row.
            if (order == null || order.IsSync != (int)ResultStatus.Success || order.ThirdOrderNo.IsNullOrEmpty())
            {
                return;
            }
            // An empty ShopOrderNo skips the row unless ErpOrderType is 151 or 11; e.g. type "11"
            // with no shop order number still proceeds.
            if (order.ShopOrderNo.IsNullOrEmpty() && order.ErpOrderType.ToInt32IfNull(0) != 151 && order.ErpOrderType.ToInt32IfNull(0) != 11)//平台单号为空，不插入对接表
            {
                return;
            }
            var sup = SyncFactory.GetRaldalinWmsBillCode(cfg.shopID.ToString());
            sup.AddRaldalinWmsBillCode(db,cfg, order);
        }

        /// <summary>
        /// 添加本地上载订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="outDal"></param>
        /// <param name="cfg"></param>
        /// <param name="order"></param>
        private void AddRaldalinUpOutOrder(IDataBase db, RaldalinUpOutOrderDal outDal, RaldalinConfig cfg, RaldalinUpOutOrder order, bool isPush = true)
        {
            // The save result decides only the bill-code step; the failure notification below is
            // sent even if the save returned false.
            bool flag = outDal.AddRaldalinUpOutOrder(db, order);
            //上载失败推送服务通知
            if (order.IsSync == (int)ResultStatus.Fail || order.IsSync == (int)ResultStatus.ExpCancel)
            {
                // Both upload failures (Fail) and failed cancellations (ExpCancel) send the shop
                // an upload-failure push.
                MsgPushHelper.instance(cfg).SendUploadOutBillFail(order.ShopId, order.ErpOrderNo, cfg.shopName);
            }
            if (flag && isPush)//添加本地订单成功之后再对接表
            {
                // The cancel path passes isPush false, so only upload results can create bill-code
                // rows.
                AddRaldalinWmsBillCode(db, cfg, order);
            }
        }
        /// <summary>
        /// Every entry is written at error level with the shop id in the caption, and the exception
        /// trace is added only when ex is passed.
        /// </summary>
        private void writelog(string msg, RaldalinConfig cfg, Exception ex = null)
        {
            ILog logger = LogHelper.GetLogger();
            logger.Caption = "Winform服务之SyncExtractUpOutStock出错 shop:" + cfg.shopID;
            logger.Content.AppendNewLine(msg);
            if (ex != null)
            {
                logger.WriteTraceLog(ex);
            }
            logger.WriteLog(LogType.Error);
        }
        #endregion 下载出库通知单

        #region 取消出库通知单

        public void SyncCancelBill(RaldalinConfig cfg)
        {
            CancelOutBill(cfg);
        }

        /// <summary>
        /// 出库单据取消
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpBillCode"></param>
        /// <param name="upOrderType"></param>
        public void CancelOutBill(RaldalinConfig cfg, string erpBillCode = "", string upOrderType = "")
        {
            try
            {
                // The look-back comes from the t_extractcancelbillday setting, defaults to 10 and
                // is capped at 30; e.g. 45 becomes 30, so orders since 30 days before now are
                // considered.
                int days = WebConfigHelper.GetappSettings(cfg.shopID.ToString(), "t_extractcancelbillday").ToInt32IfNull(10);
                days = days > 30 ? 30 : days;
                DateTime dt = DateTime.Now.AddDays(-days);
                IDataBase db = DataBaseHelper.GetDB(cfg.shopID.ToString());
                IUpOutOrder sup = SyncFactory.GetUpOutOrder(cfg.shopID.ToString());
                // The code and type filters are empty on the timer path, so the query is bounded
                // by shop and date only.
                List<RaldalinUpOutOrder> list = sup.GetCancelBill(db, cfg.shopID, dt, erpBillCode, upOrderType);
                if (list == null || list.Count == 0)
                {
                    return;
                }

                var outDal = new RaldalinUpOutOrderDal();
                int i = 1;
                do
                {
                    // Uses the same 10-item slicing as PushOrder and stops on the first empty
                    // slice.
                    var pageList = list.Skip((i - 1) * 10).Take(10).ToList();
                    if (pageList == null || !pageList.Any())
                    {
                        break;
                    }
                    foreach (var item in pageList)
                    {
                        var response = CancelBill(cfg, item);
                        // A failed cancel is saved as ExpCancel, which sends a notification; a
                        // successful one becomes Cancel with ErpOrderState "T" and a cleared
                        // message.
                        if (response == null || response.code != 0)
                        {
                            item.Message = response?.message;
                            item.IsSync = (int)ResultStatus.ExpCancel;
                        }
                        else if (response.code == 0)
                        {
                            item.IsSync = (int)ResultStatus.Cancel;
                            item.ErpOrderState = "T";
                            item.Message = "";
                           

                        }
                        AddRaldalinUpOutOrder(db, outDal, cfg, item, false);
                    }
                    i++;
                    System.Threading.Thread.Sleep(10);
                } while (list != null && list.Count > 0);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the query, ends the whole cancel pass and is
                // logged with its trace.
                this.writelog(ex.Message, cfg, ex);
            }
        }
        /// <summary>
        /// Sends ThirdOrderNo, ErpOrderNo and ErpOrderType as unencrypted JSON in Data, and stores
        /// both the request and the response on the order for saving.
        /// </summary>
        private CoreAPIResult CancelBill(RaldalinConfig cfg, RaldalinUpOutOrder order)
        {
            var d = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            var dic = new Dictionary<string, string>();
            var obj = new
            {
                ThirdOrderNo = order.ThirdOrderNo,
                ErpOrderNo = order.ErpOrderNo,
                ErpOrderType = order.ErpOrderType,
            };
            dic.Add("Data", obj.GetJsonByObj());
            order.ReqParam = dic.GetJsonByObj();
            CoreAPIResult res = d.CancelOutBill(dic);
            order.Response = res.GetJsonByObj();
            return res;
        }

        /// <summary>
        /// Writes one API log entry under the method name UploadOutBill.OutStock and discards any
        /// exception, so the queued work item never throws.
        /// </summary>
        private void AddAPILog(int shopId, string wmsBillNo, string erpBillNo, string url, string data, string result, int code)
        {
            try
            {
                var logDal = new QCTAPILogDal();
                logDal.AddAPILog(shopId, wmsBillNo, erpBillNo, url, data, "UploadOutBill.OutStock", result, "", code);
            }
            catch
            {
            }
        }
        #endregion 取消出库通知单
    }
}
