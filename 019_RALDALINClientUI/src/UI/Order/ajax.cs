/*
 * Serves the order-sync pages of a shop's admin UI as an ajax endpoint. The overridden handler
 * reads the lowercased "mth" parameter and dispatches to a private method, and the public methods
 * are further actions on the same class. Most actions resolve the logged-in shop id, open that
 * shop's database with MyDBHelper.DataBaseHelper.GetDB and load the shop's RaldalinConfig before
 * reading logs, starting a sync pass or calling the mall API. List actions share one paging shape
 * and write a JSON object with total, page, pageSize and rows. Other actions reply r = 1 or true
 * once their synchronous work returns. Full-order checks are limited per day through an ext-config
 * row, and time-range downloads are limited by a monthly count checked on the first page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.UI.Utils;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.API;

namespace RALDALIN.Client.UI.UI.Order
{
    /// <summary>
    /// The switch in handler covers only the listed "mth" values; the public actions further down
    /// are separate members of the same class.
    /// </summary>
    public class ajax : BaseHandler
    {
        public override void handler(HttpContext context)
        {
            // The method name is lowercased before matching, so "JobList" and "joblist" reach the
            // same branch. A value that matches no case leaves the switch without writing any
            // response here.
            string mth = WebHelper.GetRequestParam("mth").ToLower();
            switch (mth)
            {
                case "joblist"://批次列表
                    getJobBatchList(); break;
                case "faillist"://错误日志
                    getFailList(); break;
                case "successlist"://成功日志
                    getSuccessList(); break;
                case "downorder"://下载订单
                    downOrder(); break;
                case "downallorder"://下载订单
                    downAllOrder(); break;
                case "sync"://主动同步
                    syncStatus(); break;
                case "synccancel"://主动同步
                    syncCancel(); break;
                case "getcancellist"://取消订单列表
                    getCancelList(); break;
                case "mandatorymarkup":
                    MandatoryMarkup(); break;
            }
        }
        //批次列表
        private void getJobBatchList()
        {
            // The argument given to ToInt is the default used for that parameter, 20 rows per page
            // and page 1; the other list actions use the same defaults.
            int pagesize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageindex = WebHelper.GetRequestParam("page").ToInt(1);
            int pageCount, rowCount;
            var bll = new RaldalinOrderJobbatchDal();

            int shopId = LoginUser.getLoginShopId;

            // GetList fills rowCount and pageCount through out parameters. The response's page
            // field carries pageCount, the number of pages, not the page index that was requested.
            var list = bll.GetList(MyDBHelper.DataBaseHelper.GetDB(shopId.ToString()), shopId, pagesize, pageindex, out rowCount, out pageCount);
            // Each batch row's key joins BeginTime and EndTime, both formatted as yyyy-MM-dd
            // HH:mm:ss, with " 至 " between them.
            WebHelper.ResponseWrite(new
            {
                total = rowCount,
                page = pageCount,
                pageSize = pagesize,
                rows = list.Select(q => new
                {
                    id = q.ID,
                    key = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    num = q.DataCount,
                    failCount=q.failCount,
                    successCount=q.successCount,
                    existCount=q.existCount
                })
            }.GetJsonByObj(), true);

        }
        //错误日志
        private void getFailList()
        {
            int pagesize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageindex = WebHelper.GetRequestParam("page").ToInt(1);
            int pageCount, rowCount;
            var bll = new RALDALINOrderLogDal();
            int shopId = LoginUser.getLoginShopId;

            var key = WebHelper.GetRequestParam("keyword");

            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            // The keyword is stored under "orderno" even when it is empty, so GetFailList always
            // receives that key.
            dicWhere["orderno"] = key;
            var list = bll.GetFailList(MyDBHelper.DataBaseHelper.GetDB(shopId.ToString()), shopId, dicWhere, pagesize, pageindex, out rowCount, out pageCount);
            // showReDown is true when isSyncEcProduct is null, empty or whitespace, or exactly
            // "1". Any other value, such as "0", hides the re-order button.
            WebHelper.ResponseWrite(new
            {
                total = rowCount,
                page = pageCount,
                pageSize = pagesize,
                showReDown = LoginUser.GetLoginAuthority.isSyncEcProduct.IsNullOrWhiteSpace() || LoginUser.GetLoginAuthority.isSyncEcProduct == "1",//控制是否展示重新下单按钮
                rows = list.Select(q => new
                {
                    id = q.ID,
                    orderno = q.OrderId,
                    message = q.content,
                    desc = q.desc,
                    createtime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    syncCount = q.syncCount,
                    updatetime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss")
                })
            }.GetJsonByObj(), true);

        }
        //成功日志
        private void getSuccessList()
        {
            int pagesize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageindex = WebHelper.GetRequestParam("page").ToInt(1);
            int pageCount, rowCount;
            var bll = new RALDALINOrderLogDal();
            int shopId = LoginUser.getLoginShopId;

            var key = WebHelper.GetRequestParam("keyword");
            // syncStatus is a nullable int. The "syncStatus" filter is added only when the
            // parameter parses; without it, the dictionary holds only the order number key.
            int? syncStatus = WebHelper.GetRequestParam("syncStatus").ToInt32();

            Dictionary<string, string> dicWhere = new Dictionary<string, string>();

            dicWhere["orderno"] = key;
            if (syncStatus.HasValue) dicWhere["syncStatus"] = syncStatus.Value.ToString();

            var list = bll.GetSuccessList(MyDBHelper.DataBaseHelper.GetDB(shopId.ToString()), shopId, dicWhere, pagesize, pageindex, out rowCount, out pageCount);

            // The config is loaded here only for the feature flags and the isSyncOrder switches
            // sent with the list.
            RaldalinConfig cfg = new RaldalinDal().GetRaldalinConfig(MyDBHelper.DataBaseHelper.GetDB(shopId.ToString()), LoginUser.getLoginShopId.ToString());

            bool syncOrderToM1Flag = false, syncOrderMessageToM1Flag = false, syncOrderCheckFlag = false;
            bool isSplitBill = false;

            // Each flag is true only when ExtInfo holds an entry whose KeyWord equals the enum
            // member's name and whose KeyValue converts to true. A missing entry, "false" or
            // unparseable text leaves the flag false. For example, an entry with KeyWord "OrderC"
            // and KeyValue "true" makes isSplitBill true.
            if (cfg != null && cfg.ExtInfo != null && cfg.ExtInfo.Count > 0)
            {
                syncOrderToM1Flag = cfg.ExtInfo.Find(f => f.KeyWord == EnumIdentification.OrderCall.ToString() && f.KeyValue.ToBoolean(false)) != null;
                syncOrderMessageToM1Flag = cfg.ExtInfo.Find(f => f.KeyWord == EnumIdentification.OrderCallB.ToString() && f.KeyValue.ToBoolean(false)) != null;
                syncOrderCheckFlag = cfg.ExtInfo.Find(f => f.KeyWord == EnumIdentification.OrderCallC.ToString() && f.KeyValue.ToBoolean(false)) != null;
                isSplitBill = cfg.ExtInfo.Find(f => f.KeyWord == EnumIdentification.OrderC.ToString() && f.KeyValue.ToBoolean(false)) != null;
            }

            // rows is null when the DAL returns null. The trailing isSyncOrder and
            // isSyncOrderCallBack are read from cfg directly, so this response expects the shop to
            // have a config.
            WebHelper.ResponseWrite(new
            {
                total = rowCount,
                page = pageCount,
                pageSize = pagesize,
                rows = list==null?null: list.Select(q =>
              {
                  // Each log's content is JSON of the mall order and is parsed per row to count
                  // items and list the SKUs. itemsQty sums maxQty with null counted as 0, so
                  // quantities 2, null and 3 give "共3种商品，购买数量：5".
                  var order = q.content.ParseFormJson<OrderIndexResult>();
                  var itemsQty = order.orderItems.Sum(i => i.maxQty.ToDecimalIfNull(0));
                  string itemDesc = string.Format("共{0}种商品，购买数量：{1}", order.orderItems.Count, itemsQty);
                  // Each label is the enum description of the log's goods, payment or
                  // stop-out-storage state, behind a fixed 【货】, 【款】 or 【止】 prefix.
                  var desc = "【货】" + EnumHelper.GetMemberDescription<EnumErpOrderSyncStatus>(q.syncStatus);
                  var payStatus = "【款】" + EnumHelper.GetMemberDescription<EnumOrderSyncPayState>(q.SyncPayState);
                  var stopOutStroage = "【止】" + EnumHelper.GetMemberDescription<EnumSyncOrderStopOutStorage>(q.SyncOrderStopOutStorage);
                  var isAddBuyBillDesc = EnumHelper.GetMemberDescription<EnumOrderIsAddBuyBill>(q.IsAddBuyBill);

                  // isSync is true for any SyncOrderStopOutStorage other than 0. CanDealReBack is
                  // always sent as false, and the shop-level isSplitBill is repeated on every row.
                  return new
                  {
                      id = q.ID,
                      message = q.message,
                      orderno = q.OrderId,
                      erporderno = q.ErpOrderId,
                      content = q.content,
                      itemDesc = itemDesc,
                      desc = q.desc,
                      syncstatus = q.syncStatus,
                      syncstatusdesc = desc,
                      payStatus = payStatus,
                      isSync = q.SyncOrderStopOutStorage != 0,
                      stopOutStroage = stopOutStroage,
                      createtime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                      syncCount = q.syncCount,
                      updatetime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                      ParentOrderId = q.ParentOrderId,
                      IsAddBuyBill = q.IsAddBuyBill,
                      isAddBuyBillDesc = isAddBuyBillDesc,
                      logDetail = q.RALDALINBuyLog,//拆单记录
                      isSplitBill = isSplitBill,//是否开启拆单同步
                      CanDealReBack = false,//是否可以断点重回发货
                      skulist = order.orderItems.Select(c => new
                      {
                          logId = q.ID,
                          skuno = c.skuNo,
                          skuName = c.skuName,
                          maxQty = c.maxQty,
                          maxUnit = c.maxUnit,
                          isSplitBill = true//客户端可能存在没有修改导致错误 重新下单功能直接默认为true
                      })//订单中商品列表

                  };
              }),
                isSyncOrder = cfg.isSyncOrder,//允许同步 订单
                isSyncOrderCallBack = cfg.isSyncOrderCallBack,//允许同步 发货
                syncOrderToM1 = syncOrderToM1Flag,//是否允许订单信息同步 M1
                syncOrderMessageToM1 = syncOrderMessageToM1Flag,//是否允许订单留言单独同步 M1
                syncOrderCheck = syncOrderCheckFlag//是否允许修改订单审核状态
            }.GetJsonByObj(), true);

        }
        //主动下载订单
        private void downOrder()
        {

            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // logId selects the log entry whose order is imported again; a missing or non-numeric
            // value becomes 0.
            int id = WebHelper.GetRequestParam("logId").ToInt(0);
            // The importer follows DownLoadOrderType: M1 uses GetOrderM2, M2 uses GetOrderM3, M3
            // uses GetOrderM4 and M5 uses GetOrderM5. Any other value falls to the default branch
            // and uses GetOrder.
            switch (cfg.DownLoadOrderType)
            {
                default:
                    SyncFactory.GetOrder(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(cfg, id); break;
                case DownLoadOrderTypeEnum.M1:
                    SyncFactory.GetOrderM2(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(cfg, id); break;
                case DownLoadOrderTypeEnum.M2:
                    SyncFactory.GetOrderM3(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(cfg, id); break;
                case DownLoadOrderTypeEnum.M3:
                    SyncFactory.GetOrderM4(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(cfg, id); break;
                case DownLoadOrderTypeEnum.M5:
                    SyncFactory.GetOrderM5(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(cfg, id); break;
            }
            // r = 1 is written only after ImportOrderByLog returns, so an exception from the
            // import skips this reply.
            WebHelper.ResponseWrite(new
            {
                r = 1
            }.GetJsonByObj(), true);
        }
        //批量下载订单
        private void downAllOrder()
        {

            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // Runs one TimeCallBack pass of SyncGetOrder inline within the request, with the same
            // config passed to the constructor and to TimeCallBack.
            new SyncGetOrder(cfg).TimeCallBack(cfg);
            WebHelper.ResponseWrite(new
            {
                r = 1
            }.GetJsonByObj(), true);
        }
        //恢复同步状态
        private void syncStatus()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            // The three passes run one after another: shipment callback, then payment state, then
            // stop-out-storage. Each runs on a new instance built from the same config, so an
            // exception in one stops those after it.
            new SyncOrderCallBack(cfg).TimeCallBack(cfg);
            new SyncOrderPayState(cfg).TimeCallBack(cfg);
            new SyncOrderStopOutStorage(cfg).TimeCallBack(cfg);

            WebHelper.ResponseWrite(new { r = 1 }.GetJsonByObj(), true);
        }
        private void syncCancel()
        {

            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            // Runs one SyncCancelOrder pass inline before replying r = 1.
            new SyncCancelOrder(cfg).TimeCallBack(cfg);

            WebHelper.ResponseWrite(new
            {
                r = 1
            }.GetJsonByObj(), true);
        }
        /// <summary>
        /// Maps the ERP draft marker to a label. Null or "" gives "已删除" and "1" gives "草稿". Text
        /// for which ToInt32IfNull returns the -999 default is passed through unchanged, which
        /// includes the literal "-999". Any other number, for example "0", gives "已过账无法删除".
        /// </summary>
        private string getCanceErpStatus(string Erpdraft)
        {
            if (string.IsNullOrEmpty(Erpdraft))
            {
                return "已删除";
            }
            else if (Erpdraft == "1")
            {
                return "草稿";
            }
            else if (Erpdraft.ToInt32IfNull(-999) == -999)
            {
                return Erpdraft;
            }
            else
            {
                return "已过账无法删除";
            }
        }
        private void getCancelList()
        {
            string key = WebHelper.GetRequestParam("keyword");
            int pagesize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageindex = WebHelper.GetRequestParam("page").ToInt(1);

            Dictionary<string, string> dicWhere = new Dictionary<string, string>();
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());
            // The order API comes from SyncFactory.GetOrder keyed by the config's shopID. The
            // query bundles the keyword, the paging values, an empty dicWhere and the config
            // itself.
            var apiOrder = SyncFactory.GetOrder(cfg.shopID.ToString());

            QueryPageParam param = new QueryPageParam()
            {
                keyword = key,
                pageIndex = pageindex,
                pageSize = pagesize,
                shopId = cfg.shopID,
                dicWhere = dicWhere,
                cfg = cfg
            };

            // GetCancelList returns the rows together with rowCount and pageCount in one result
            // object.
            var pageResult = apiOrder.GetCancelList(db, param);
            var list = pageResult.data;

            // As in the other lists, page carries pageCount, and erpdraft is turned into a label
            // by getCanceErpStatus.
            WebHelper.ResponseWrite(new
            {
                total = pageResult.rowCount,
                page = pageResult.pageCount,
                pageSize = pagesize,
                rows = list.Select(q => new
                {
                    id = q.ID,
                    orderno = q.orderID,
                    erporderno = q.ErpOrderNo,
                    amount = q.finalFee,
                    dlyfee = q.dlyFee,
                    issync = q.issync,
                    username = q.userName,
                    erpdraft = getCanceErpStatus(q.Erpdraft),
                    createtime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                })

            }.GetJsonByObj(), true);
        }

      

        /// <summary>
        /// 强制将发货状态标记为 订单被手动强制标记为已回写
        /// </summary>
        public void MandatoryMarkup()
        {
            int shopId = LoginUser.getLoginShopId;
            var orderId = WebHelper.GetRequestParam("orderId");
            // orderId and ErpOrderNO are taken straight from the request; ErpOrderNO is used only
            // by the message update.
            var ErpOrderNO = WebHelper.GetRequestParam("ErpOrderNO");

            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var bll = new RaldalinOrderDal();

            // The sync tag is updated first. UpdateSyncMessage then records the fixed text
            // "订单被手动强制标记为已回写" for the same order and shop.
            bll.UpdateSyncTag(db, orderId, shopId);
            bll.UpdateSyncMessage(db, "订单被手动强制标记为已回写", orderId, ErpOrderNO, shopId);

            WebHelper.ResponseWrite(new
            {
                r = 1
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 将强制回写的订单恢复到下单失败的订单中
        /// </summary>
        public void resetfail()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var bll = new RaldalinOrderDal();
            // ResetReBackFail takes only the shop id, with no order id from the request.
            bll.ResetReBackFail(db, shopId);
            WebHelper.ResponseWrite(new
            {
                r = 1
            }.GetJsonByObj(), true);
        }

        #region 原始订单
        /// <summary>
        /// 获取原始单列表
        /// </summary>
        public void GetOriginOrderList()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            new RaldalinDal().GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            // Unlike the other lists, this one reads "pageIndex" rather than "page", with
            // ToInt32IfNullOrEmpty defaults of 1 and 20.
            QueryPageParam param = new QueryPageParam()
            {
                shopId = LoginUser.getLoginShopId,
                keyword = WebHelper.GetRequestParam("keyword"),
                pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1),
                pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(20),
            };

            var data = new RaldalinOriginalOrderDal().GetOriginOrderList(db, param);
            // page echoes the requested pageIndex and pagesize comes back from the DAL result,
            // whereas the other lists send pageCount as page.
            var orderList = new
            {
                total = data.rowCount,
                pagesize = data.pageSize,
                page = param.pageIndex,
                rows = data.data.Select(q =>
                {
                    // itemDesc uses the order's own itemsQty instead of summing the items.
                    // orderStateText falls back to "未知状态" when OrderTradeStatusEnum gives no
                    // description, and the row's total field carries the raw OrderState.
                    var order = q.OriginalInfo.ParseFormJson<OrderIndexResult>();
                    var itemDesc = string.Format("共{0}个商品，购买数量：{1}", order.orderItems.Count, order.itemsQty);
                    var badge = EnumHelper.GetMemberDescription<EnumErpOrderSyncStatus>(q.issync);
                    var orderStateText = EnumHelper.GetMemberDescription<OrderTradeStatusEnum>(q.OrderState);
                    return new
                    {
                        id = q.ID,
                        orderno = q.orderID,
                        erporderNo = q.ErpOrderNo,
                        itemDesc = itemDesc,
                        total = q.OrderState,
                        orderStateText = String.IsNullOrEmpty(orderStateText) ? "未知状态" : orderStateText,
                        syncstatus = q.issync,
                        badge = badge,
                        selected = false,
                        skulist = order.orderItems.Select(c => new
                        {
                            logId = q.ID,
                            skuno = c.skuNo,
                            skuName = c.skuName,
                            maxQty = c.maxQty,
                            maxUnit = c.maxUnit,
                            isSplitBill = true//客户端可能存在没有修改导致错误 重新下单功能直接默认为true
                        })//订单中商品列表
                    };
                })
            };
            this.write(orderList, true);
        }

        /// <summary>
        /// 重新下载原始单
        /// </summary>
        public void DownloadOriginOrder() {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            // Trim is applied before the blank check, so a value made only of spaces is rejected
            // as "订单编号为空".
            string orderNo = WebHelper.GetRequestParam("OrderId").Trim();
            if (String.IsNullOrWhiteSpace(orderNo)) {
                throw new ApiException("订单编号为空");
            }
            var getOrderBll = new SyncGetOrder(cfg);//不能用工厂类型，会造成订单重下
            // getOrderByNo fetches the order from the mall by its number. A null result stops the
            // request with an ApiException before anything is written.
            var orderResult = getOrderBll.getOrderByNo(cfg, orderNo, "");
            if (orderResult == null)
            {
                throw new ApiException("商城订单不存在");
            }

            // When the OrderC ext entry converts to true, ReDoByParenOrderId runs on the order
            // first. Any non-empty string it returns is raised as the error message and aborts the
            // redownload.
            var extConfig = cfg.ExtInfo.Find(x => x.KeyWord == EnumIdentification.OrderC.ToString());
            if (extConfig != null && extConfig.KeyValue.ToBoolean(false))
            {
                string res = new ReDoDownOrderHelper().ReDoByParenOrderId(db, cfg, orderNo);
                if (!string.IsNullOrEmpty(res)) {
                    throw new ApiException(res);
                }
            }
            // modifyTime is overwritten with a fixed early timestamp. The single-order list then
            // goes through MarkRaldalinOriginalOrder, insertIntoDb and UploadStockByOrder, in that
            // order and as the same list object.
            orderResult.modifyTime = "2000-01-01 00:00:00";
            List<OrderIndexResult> orders = new List<OrderIndexResult>() { orderResult };
            getOrderBll.MarkRaldalinOriginalOrder(orders, cfg);
            getOrderBll.insertIntoDb(orders, cfg, 0);
            getOrderBll.UploadStockByOrder(cfg, orders);
            this.write(true, true);
        }
        #endregion

        /// <summary>
        /// 删除原始单
        /// </summary>
        public void DeleteOriginOrder()
        {
            string orderId = WebHelper.GetRequestParam("orderId");
            // ToInt receives 0 as the default and the full Int32 range as bounds. A result of 0,
            // whether sent or defaulted, is rejected as a missing parameter.
            int originId = WebHelper.GetRequestParam("originId").ToInt(0, Int32.MinValue, Int32.MaxValue);
            if (originId == 0)
            {
                throw new ApiException("参数不能为空");
            }
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // The original order is deleted first. The fail log for orderId is removed only when
            // an orderId was sent, and the response carries only the flag from the first delete.
            var flag = new RaldalinOriginalOrderDal().DeleteOriginOrder(db, shopId, originId);
            if (!String.IsNullOrWhiteSpace(orderId))
            {
                new RALDALINOrderLogDal().DeleteFailLog(db, shopId, orderId);
            }
            this.write(flag, true);
        }



        #region 全量订单
        /// <summary>
        /// 批次列表
        /// </summary>
        public void JobFullList()
        {
            int pagesize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageindex = WebHelper.GetRequestParam("page").ToInt(1);
            int pageCount, rowCount;
            // Uses the same paging and row shape as the incremental batch list, but reads the
            // full-order batch table and has no existCount; page again holds pageCount.
            var bll = new RaldalinOrderFullJobbatchDal();

            int shopId = LoginUser.getLoginShopId;

            var list = bll.GetList(MyDBHelper.DataBaseHelper.GetDB(shopId.ToString()), shopId, pagesize, pageindex, out rowCount, out pageCount);
            var r = new
            {
                total = rowCount,
                page = pageCount,
                pageSize = pagesize,
                rows = list.Select(q => new
                {
                    id = q.Id,
                    key = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    num = q.DataCount,
                    failCount = q.FailCount,
                    successCount = q.SuccessCount
                })
            };
            this.write(r, true);
        }

        /// <summary>
        /// 下载全量订单
        /// </summary>
        public void DownFullOrder()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());

            SyncGetFullOrder processOrder = new SyncGetFullOrder(cfg);

            // The daily allowance is checked before TimeCallBack and decremented only after it
            // returns, so a pass that throws leaves the count unchanged. With the default of 5,
            // the counts go 5→4→3→2→1→0, and the sixth run on the same day finds 0 and is refused.
            if (GetTodayCanSyncCount(shopId) <= 0) {
                throw new ApiException("今日校验订单次数已耗尽，请明日再试");
            }

            processOrder.TimeCallBack(cfg);

            AddTodaySyncCount(shopId);
            this.write(true, true);
        }

        /// <summary>
        /// Returns today's remaining allowance from the FullOrderCompared ext-config row, where
        /// KeyDesc holds the day as yyyy-MM-dd and KeyValue the remaining count. A missing row, or
        /// one dated an earlier day, is replaced by a new row holding the default count, saved
        /// before it is returned. A today value that does not parse counts as 0. Days follow the
        /// server's local DateTime.Now.
        /// </summary>
        public int GetTodayCanSyncCount(int shopId) {
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var keyWord = EnumIdentification.FullOrderCompared.ToString();
            RaldalinDal cfgDal = new RaldalinDal();
            var todayCount = cfgDal.GetRaldalinExtConfig(db, shopId, keyWord);
            int count = DefaultEveryDayCanSyncFullOrderCount;
            if (todayCount != null && todayCount.KeyDesc == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                count = todayCount.KeyValue.ToInt32IfNull(0);
            }
            else { 
                todayCount = new RaldalinExtConfig() { 
                    ShopId = shopId,
                    KeyWord = keyWord,
                    KeyValue = count.ToString(),
                    KeyDesc = DateTime.Now.ToString("yyyy-MM-dd"),
                };
                cfgDal.SaveExtConfig(db, todayCount);
            }
            return count;
        }

        /// <summary>
        /// Reads the DefaultEveryDayCanSyncFullOrderCount app setting for the logged-in shop, not
        /// for the shopId passed to the callers. It falls back to 5 when the setting gives no
        /// number.
        /// </summary>
        private int DefaultEveryDayCanSyncFullOrderCount
        {
            get
            {
                var c = WebConfigHelper.GetShopAppSettings(LoginUser.getLoginShopId.ToString(), "DefaultEveryDayCanSyncFullOrderCount").ToInt32();
                return c.HasValue ? c.Value : 5;
            }
        }

        /// <summary>
        /// Works out the remaining count the same way as GetTodayCanSyncCount, subtracts one and
        /// saves a new row stamped with today's date. It returns SaveExtConfig's result. A stale or
        /// missing row starts from the default, so with the default of 5 the saved value is 4.
        /// </summary>
        public Boolean AddTodaySyncCount(int shopId) {
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var keyWord = EnumIdentification.FullOrderCompared.ToString();
            RaldalinDal cfgDal = new RaldalinDal();
            var todayCount = cfgDal.GetRaldalinExtConfig(db,shopId, keyWord);
            int count = DefaultEveryDayCanSyncFullOrderCount;
            if (todayCount != null)
            {
                if (todayCount.KeyDesc == DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    count = todayCount.KeyValue.ToInt32IfNull(0);
                }
            }

            count--;

            todayCount = new RaldalinExtConfig()
            {
                ShopId = shopId,
                KeyWord = keyWord,
                KeyValue = count.ToString(),
                KeyDesc = DateTime.Now.ToString("yyyy-MM-dd"),
            };


            return cfgDal.SaveExtConfig(db, todayCount);
        }

        /// <summary>
        /// 创建剩余数量的订单
        /// </summary>
        public void CreateSurplusNumberOrder()
        {
            var orderId = WebHelper.GetRequestParam("orderID");
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());

            // ImportWaveOrder is built with this shop's db and config, and
            // createSurplusNumberOrder receives the request's orderID as read.
            var processOrder = new ImportWaveOrder(db, cfg);//不能用工厂类型，会造成订单重下
            processOrder.createSurplusNumberOrder(db, cfg, orderId, shopId);

            this.write(true, true);
        }

        #endregion

        /// <summary>
        /// 通过时间强制下载订单
        /// </summary>
        public void TimeDownLoadOrder()
        {
            // The two times are parsed with DateTime.Parse, so an absent or malformed value throws
            // before any download starts.
            string startTime = WebHelper.GetRequestParam("startTime");
            string endTime = WebHelper.GetRequestParam("endTime");

            //--日期处理
            DateTime BeginTime = DateTime.Parse(startTime.Trim());
            DateTime EndTime = DateTime.Parse(endTime.Trim());

            // pageIndex defaults to 1. The client moves through the results by sending further
            // requests, each fetching one API page of 10 orders.
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNull(1);

            RaldalinConfig cfg = GetRaldalinConfig();


            var bll = new TimeDownLoadOrderProcess(false);
            string desc = "当前网店信息：【" + LoginUser.GetLoginShop.EcshopName + "】<br/>";
            desc += "开始下载订单时间范围：" + BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "至" + EndTime.ToString("yyyy-MM-dd HH:mm:ss") + "<br/>";

            // The monthly quota is checked only for page 1, so later pages of the same download
            // run without a check. For example, with MonthMaxSyncTotal 10 and 7 uses counted, desc
            // reports 3 left; at 10 the request is refused before the API is called.
            if (pageIndex == 1)
            {
                //只统计第一次下载单据的 次数
                int count = bll.GetToMonthCanSyncCount(cfg.shopID);

                if (count >= bll.MonthMaxSyncTotal)
                {
                    this.writeError(-1, "根据时间范围强制下载订单使用次数已使用完");
                    return;
                }

                desc += string.Format("根据时间范围强制下载订单本月还剩：{0}次", bll.MonthMaxSyncTotal - count);
            }

            // A null result, a nonzero code and a missing result body all get the same generic
            // failure reply. A successful result may still have null orders, in which case rows is
            // null.
            var result = this.downOrdersByTime(BeginTime, EndTime, cfg, pageIndex);
            if (result == null || result.code != 0 || result.result == null)
            {
                this.writeError(-1, "根据时间范围下载订单失败");
                return;
            }

            var r = new
            {
                page = result.result.pageCount,
                total = result.result.total,
                rows = result.result.orders == null ? null : result.result.orders.Select(q => new
                {
                    orderId = q.orderID,
                    orderStatus = q.tradeStatus,
                    createtime = q.createTime
                }),
                desc=desc
            };

            this.write(r, true);
        }


        /// <summary>
        /// 根据时间下载订单
        /// </summary>
        /// <param name="BeginTime"></param>
        /// <param name="EndTime"></param>
        /// <param name="cfg"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        private CoreAPIResult<OrdersListResult> downOrdersByTime(DateTime BeginTime, DateTime EndTime, RaldalinConfig cfg, int pageIndex)
        {
            // Calls the mall API with the shop's appSecret, AccessToken and shopID. The query uses
            // the given window, timeType "0", the requested page and a fixed page size of 10.
            var raldalinSdk = new RaldalinServiceAPI(cfg.appSecret, cfg.AccessToken, cfg.shopID);
            Dictionary<string, string> customFields = new Dictionary<string, string>();
            string orderStatus = "";//为空时候不分状态
            customFields["orderState"] = orderStatus;
            customFields["startTime"] = BeginTime.ToString("yyyy-MM-dd HH:mm:ss");
            customFields["endTime"] = EndTime.ToString("yyyy-MM-dd HH:mm:ss");
            customFields["timeType"] = "0";
            customFields["page"] = pageIndex.ToString();
            customFields["pageSize"] = "10";

            var apiResult = raldalinSdk.OrderGetAll(customFields);
            // Orders are passed to addBill only on code 0 with a non-null list. The raw API result
            // is returned either way, so the caller can report failure.
            if (apiResult != null && apiResult.code == 0 && apiResult.result?.orders != null)
            {
                var bll = new TimeDownLoadOrderProcess(false);
                bll.addBill(apiResult.result.orders, cfg);
            }

            return apiResult;
        }


        public void RepairRaldalinNewOrder()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());

            // A null or empty list from the repair is reported as error -1 "无需要修复的单据"; otherwise
            // the returned list is written as the response.
            var errorMsgs = SyncFactory.GetOrder(cfg.shopID.ToString()).RepairRaldalinNewOrder(db, cfg);
            if (errorMsgs == null || errorMsgs.Count == 0)
            {
                this.writeError(-1, "无需要修复的单据");
                return;
            }
            else
            {
                this.write(errorMsgs, true);
            }
        }


        /// <summary>
        /// 删除旧订单
        /// </summary>
        public void DeleteOldOrder()
        {
            int shopId = LoginUser.getLoginShopId;
            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var cfg = new RaldalinDal().GetRaldalinConfig(db, shopId.ToString());

            // Runs one SyncDeleteOldOrder pass inline and replies true once it returns.
            new SyncDeleteOldOrder(cfg).TimeCallBack(cfg);

            this.write(true, true);
        }
    }
}
