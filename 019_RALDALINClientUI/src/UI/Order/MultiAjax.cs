/*
 * Serves the order-sync pages of the logged-in shop over HTTP. handler reads the "mth" request
 * parameter and routes it to private actions. These list job batches and failed, synced or
 * cancel-pending orders, or start downloads and status syncs. Every action finds the shop's
 * database through DataBaseHelper.GetDB using LoginUser.getLoginShopId, and loads the shop's
 * RaldalinConfig where a sync worker needs it. It then calls a DAL or sync class and writes a JSON
 * reply with WebHelper.ResponseWrite or the inherited write. DownFullOrder relies on
 * GetTodayCanSyncCount and AddTodaySyncCount, which share a per-day quota stored as an ext-config
 * row whose KeyDesc holds the date.
 */
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Business.Sync.WinServiceWork;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper;
using RALDALIN.Client.Business.Sync.WinServiceWork.SyncUtils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.API;
using RALDALIN.Client.UI.Utils;
using RALDALIN.SDK.HH;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.UI.Order
{
    /// <summary>
    /// 吉客印订单处理
    /// </summary>
    public class MultiAjax : Client.UI.Utils.MultiBaseHandler
    {
        /// <summary>
        /// Routing compares the lower-cased "mth" value, so "JobList" and "joblist" both reach
        /// getJobBatchList. A value that matches no case falls through the switch, and nothing is
        /// written to the response.
        /// </summary>
        public override void handler(HttpContext context)
        {
            switch (WebHelper.GetRequestParam("mth").ToLower())
            {
                case "joblist":
                    getJobBatchList();
                    break;
                case "faillist":
                    getFailList();
                    break;
                case "successlist":
                    getSuccessList();
                    break;
                case "downorder":
                    downOrder();
                    break;
                case "downallorder":
                    downAllOrder();
                    break;
                case "sync":                //同步商城订单发货状态
                    syncStatus();
                    break;
                case "synccancel":          //同步商城订单取消状态
                    syncCancel();
                    break;
                case "getcancellist":
                    getCancelList();
                    break;
                case "mandatorymarkup":
                    MandatoryMarkup();
                    break;
            }
        }


        /// <summary>
        /// Pages the shop's order download job batches. pageSize falls back to 20 and page falls
        /// back to 1 when ToInt cannot give a value.
        /// </summary>
        private void getJobBatchList()
        {
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt(defaultValue: 20);
            var pageIndex = WebHelper.GetRequestParam("page").ToInt(defaultValue: 1);

            var totalRecord = 0;
            var pageCount = 0;

            var dal = new RaldalinOrderJobbatchDal();

            var shopId = LoginUser.getLoginShopId;
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            // GetList returns the rows for the requested page and fills totalRecord and pageCount
            // through its out parameters. The reply echoes the requested pageSize, not a value
            // from the DAL.
            var dt = dal.GetList(db, shopId, pageSize, pageIndex, out totalRecord, out pageCount);

            //返回json数据
            WebHelper.ResponseWrite(new
            {
                pageCount = pageCount,
                rowCount = totalRecord,
                pageSize = pageSize,

                data = dt.Select(q => new
                {
                    id = q.ID,
                    jobName = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),//任务名称
                    dataCount = q.DataCount,//数据条数
                    failCount = q.failCount,
                    successCount = q.successCount,
                    existCount = q.existCount
                })
            }.GetJsonByObj());
        }

        /// <summary>
        /// Lists orders that failed to download or to import into the ERP, including partial
        /// imports. The filter is the three EnumMultiOrderDownLoad states set in param.state.
        /// </summary>
        private void getFailList()
        {
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt(defaultValue: 20);
            var pageIndex = WebHelper.GetRequestParam("page").ToInt(defaultValue: 1);


            var shopId = LoginUser.getLoginShopId;
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());

            // The keyword is passed as OrderId, so the search box filters by order number.
            var keyword = WebHelper.GetRequestParam("keyword");

            var dal = new Client.Business.Sync.RALDALIN.RaldalinMultiNewOrderDal();
            var param = new QueryOrderParam()
            {
                ShopId = shopId,
                OrderId = keyword,
                PageSize = pageSize,
                PageIndex = pageIndex,
                state = new List<int>()
                {
                    (int)EnumMultiOrderDownLoad.DownLoadFail,(int)EnumMultiOrderDownLoad.ERPImportFail,(int)EnumMultiOrderDownLoad.ERPImportPart
                }
            };
            // Both the paging numbers and the rows come from this single DAL call. The call
            // filters by shop, order number, state and page at once.
            var pagedata = dal.GetList(db, param);
            var dt = pagedata.data;

            WebHelper.ResponseWrite(new
            {
                pageCount = pagedata?.pageCount,
                rowCount = pagedata?.rowCount,
                pageSize = pageSize,
                syncOrderButtonIsHide = LoginUser.GetLoginAuthority.isSyncEcProduct.IsNullOrWhiteSpace() || LoginUser.GetLoginAuthority.isSyncEcProduct == "1",
                data = dt.Select(q => new
                {
                    id = q.ID,
                    orderId = q.orderID,
                    ErpOrderNo = "",
                    remark = q.remark,
                    SplitRule = q.SplitRule,
                    createTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    syncCount = q.syncCount,
                    updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    isChild = false,
                    child = q.child.Select(c => new
                    {
                        orderId = c.orderID,
                        SplitRule = c.SplitRule,
                        remark = c.remark,
                        dbid = c.dbInfoId,
                        dbName = c.dbName,
                        syncCount = q.syncCount,
                        createTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        isChild = true
                    })
                })
            }.GetJsonByObj());
        }

        /// <summary>
        /// Lists orders that reached the ERP, filtered by their bill sync state. It adds per-order
        /// item summaries and switches from the master config that the page uses to show or hide
        /// features.
        /// </summary>
        private void getSuccessList()
        {
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt(defaultValue: 20);
            var pageIndex = WebHelper.GetRequestParam("page").ToInt(defaultValue: 1);

            var keyword = WebHelper.GetRequestParam("keyword");

            // syncStatus is parsed to a nullable int that selects the state filter. For example, 0
            // gives SyncSkip, 1 gives SyncSucc and 2 gives SyncFail. Any other number, such as 7,
            // or a missing or non-numeric value leaves all three states in the filter.
            var syncStatus = WebHelper.GetRequestParam("syncStatus").ToInt32();
            var synState = new List<int>();
            if (syncStatus != null)
            {
                switch (syncStatus.Value)
                {
                    case 0:
                        synState.Add((int)EnumMultiErpBillSyncState.SyncSkip);
                        break;
                    case 1:
                        synState.Add((int)EnumMultiErpBillSyncState.SyncSucc);
                        break;
                    case 2:
                        synState.Add((int)EnumMultiErpBillSyncState.SyncFail);
                        break;
                    default:
                        synState = new List<int>()
                        {
                            (int)EnumMultiErpBillSyncState.SyncSkip,
                            (int)EnumMultiErpBillSyncState.SyncFail,
                            (int)EnumMultiErpBillSyncState.SyncSucc
                        };
                        break;
                }
            }
            else
            {
                synState = new List<int>()
                {
                    (int)EnumMultiErpBillSyncState.SyncSkip,
                    (int)EnumMultiErpBillSyncState.SyncFail,
                    (int)EnumMultiErpBillSyncState.SyncSucc
                };
            }
            var dal = new Client.Business.Sync.RALDALIN.RaldalinMultiNewOrderDal();
            var shopId = LoginUser.getLoginShopId;
            var param = new QueryOrderParam()
            {
                ShopId = shopId,
                OrderId = keyword,
                PageSize = pageSize,
                PageIndex = pageIndex,
                state = synState
            };
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var pagedata = dal.GetList(db, param);
            var dt = pagedata.data;
            // All three flags stay false when no master config is returned or its ExtInfo list is
            // empty.
            var appConfig = GetMasterRaldalinConfig();
            var cancelOrder = false;
            var isShowExpressList = false;
            var isShowEspressFreight = false;
            if (appConfig != null)
            {
                if (appConfig.ExtInfo != null && appConfig.ExtInfo.Count > 0)
                {
                    // Each flag is true only when ExtInfo has an entry with the matching
                    // EnumIdentification keyword whose KeyValue parses to true. ToBoolean(false)
                    // turns an unparsable value into false. A missing entry or a value of "false"
                    // both give false.
                    cancelOrder = (appConfig.ExtInfo.Find(f => f.KeyWord == EnumIdentification.SynUpdateOrderStatus.ToString() && f.KeyValue.ToBoolean(false)) != null);
                    isShowExpressList = (appConfig.ExtInfo.Find(f => f.KeyWord == EnumIdentification.AutoSelectRate.ToString() && f.KeyValue.ToBoolean(false)) != null);
                    isShowEspressFreight = (appConfig.ExtInfo.Find(f => f.KeyWord == EnumIdentification.UnitFare.ToString() && f.KeyValue.ToBoolean(false)) != null);
                }
            }
            WebHelper.ResponseWrite(new
            {
                pageCount = pagedata?.pageCount,
                rowCount = pagedata?.rowCount,
                pageSize = pageSize,

                data = dt?.Select(q =>
                {
                    var itemTitles = new List<string>();
                    // issyncDesc adds the member description of q.issync after the prefix.
                    // payStateDesc and stopOutDesc are only their fixed prefixes, with no status
                    // appended here.
                    var issyncDesc = "【货】" + EnumHelper.GetMemberDescription<EnumMultiBillSysncState>(q.issync);
                    var payStateDesc = "【款】";
                    var stopOutDesc = "【止】";
                    // The parent's stored OriginalInfo JSON is parsed back into OrderIndexResult
                    // to build the item summary.
                    var orderInfo = q.OriginalInfo.ParseFormJson<OrderIndexResult>();
                    // buyCount adds up maxQty and counts a null quantity as 0. For example, two
                    // items with 1.5 and null give 1.5. The summary then shows the item count 2
                    // and the quantity formatted by ToFormatDecimalMaxTwoPlace.
                    var buyCount = orderInfo.orderItems.Sum(x => x.maxQty.ToDecimalIfNull(0));
                    var summary = string.Format("共{0}个商品，购买数量：{1}", orderInfo.orderItems.Count, buyCount.ToFormatDecimalMaxTwoPlace());
                    itemTitles.Add(summary);
                    return new
                    {
                        id = q.ID,
                        remark = q.remark,
                        orderId = q.orderID,
                        ErpOrderNo = "",
                        SplitRule = q.SplitRule,
                        expressNo = "",
                        itemTitles = itemTitles,
                        issync = q.issync,
                        issyncDesc = issyncDesc,
                        payStateDesc = payStateDesc,
                        SyncOrderStopOutStorage = q.SyncOrderStopOutStorage != 0,
                        stopOutDesc = stopOutDesc,
                        createTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        isChild = false,
                        child = q.child.Select(c => new
                        {
                            orderId = c.orderID,
                            ErpOrderNo = c.ErpOrderNo,
                            dbName = c.dbName,
                            SplitRule = c.SplitRule,
                            itemTitles = c.OriginalInfo.ParseFormJson<OrderIndexResult>()?.orderItems?.Select(i => i.skuName).ToList(),
                            issyncDesc = "【货】" + EnumHelper.GetMemberDescription<EnumMultiBillSysncState>(c.issync),
                            remark = c.remark,
                            dbid = c.dbInfoId,
                            createTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            syncCount = 0,
                            updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                            isChild = true
                        })
                    };
                }),
                syncState = appConfig?.isSyncOrder,
                syncOrderCallBack = appConfig?.isSyncOrderCallBack,
                isCancelOrder = cancelOrder,
                isShowExpressList = isShowExpressList,
                isShowEspressFreight = isShowEspressFreight
            }.GetJsonByObj());
        }

        /// <summary>
        /// Re-imports the orders recorded under the job log given by logId, which is 0 when absent.
        /// The shop's DownLoadOrderType picks which SyncFactory importer runs.
        /// </summary>
        private void downOrder()
        {
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            RaldalinConfig Master_appConfig = new Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(dataBase, LoginUser.getLoginShopId.ToString());
            var logId = WebHelper.GetRequestParam("logId").ToInt(defaultValue: 0);
            // Each named download type maps to its own factory method (GetOrderM5, GetOrderM4,
            // GetOrderM3, GetOrderM2). Any other type uses SyncFactory.GetOrder. Every branch
            // calls ImportOrderByLog with the same config and logId.
            switch (Master_appConfig.DownLoadOrderType)
            {

                case DownLoadOrderTypeEnum.吉客印OMS系统:
                    SyncFactory.GetOrderM5(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(Master_appConfig, logId);
                    break;
                case DownLoadOrderTypeEnum.吉客印WMS系统:
                    SyncFactory.GetOrderM4(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(Master_appConfig, logId);
                    break;

                case DownLoadOrderTypeEnum.吉客印CRM系统:
                    SyncFactory.GetOrderM3(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(Master_appConfig, logId);
                    break;

                case DownLoadOrderTypeEnum.吉客印ERP系统:
                    SyncFactory.GetOrderM2(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(Master_appConfig, logId);
                    break;
                default:
                    SyncFactory.GetOrder(LoginUser.getLoginShopId.ToString()).ImportOrderByLog(Master_appConfig, logId);
                    break;
            }

            // success=1 is written only after ImportOrderByLog returns. An exception from the
            // import skips this reply.
            WebHelper.ResponseWrite(new
            {
                success = 1
            }.GetJsonByObj());
        }

        /// <summary>
        /// Runs one order-download pass at once, on the request thread. It calls
        /// SyncGetOrder.TimeCallBack directly instead of waiting for a timer.
        /// </summary>
        private void downAllOrder()
        {
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinConfig Master_appConfig = new Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(dataBase, LoginUser.getLoginShopId.ToString());

            // The config is handed to both the constructor and TimeCallBack as the same object
            // reference.
            object obj = Master_appConfig;
            var sync = new SyncGetOrder(obj);

            sync.TimeCallBack(obj);

            WebHelper.ResponseWrite(new
            {
                success = 1
            }.GetJsonByObj());
        }

        /// <summary>
        /// Pushes mall-side status for the shop in a fixed order: shipping callback, then pay
        /// state, then stop-out-storage. Each worker is built from the same config object. A pass
        /// that throws stops the later passes, and no success reply is written.
        /// </summary>
        private void syncStatus()
        {
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinConfig Master_appConfig = new Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(dataBase, LoginUser.getLoginShopId.ToString());

            object obj = Master_appConfig;
            var sync = new SyncOrderCallBack(obj);
            sync.TimeCallBack(obj);
            var syncPayState = new SyncOrderPayState(obj);
            syncPayState.TimeCallBack(obj);
            var syncStopOut = new SyncOrderStopOutStorage(obj);
            syncStopOut.TimeCallBack(obj);
            WebHelper.ResponseWrite(new
            {
                success = 1
            }.GetJsonByObj());
        }

        /// <summary>
        /// Runs a single SyncCancelOrder pass for the shop and reports success=1 once it returns.
        /// </summary>
        private void syncCancel()
        {
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinConfig Master_appConfig = new Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(dataBase, LoginUser.getLoginShopId.ToString());

            object obj = Master_appConfig;
            var sync = new SyncCancelOrder(obj);
            sync.TimeCallBack(obj);
            WebHelper.ResponseWrite(new
            {
                success = 1
            }.GetJsonByObj());
        }

        /// <summary>
        /// Turns the stored ERP draft flag into a display text. Null or empty gives "已删除" and "1"
        /// gives "草稿". Text that does not parse as an integer is returned unchanged, so "abc" stays
        /// "abc". Any other integer, for example "0", gives "已过账无法删除".
        /// </summary>
        private string getCanceErpStatus(string Erpdraft)
        {
            if (string.IsNullOrEmpty(Erpdraft))
            {
                return "已删除";
            }

            if (Erpdraft == "1")
            {
                return "草稿";
            }

            // -999 is the fallback for an unparsable value. The literal input "-999" therefore
            // also takes this branch and is returned as-is.
            if (Erpdraft.ToInt32IfNull(-999) == -999)
            {
                return Erpdraft;
            }

            return "已过账无法删除";
        }


        /// <summary>
        /// Lists orders waiting for cancellation in the ERP, either in the stop state or in the
        /// normal wait state. Each parent and child row carries its draft status from
        /// getCanceErpStatus.
        /// </summary>
        private void getCancelList()
        {
            var keyword = WebHelper.GetRequestParam("keyword");
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt(defaultValue: 20);
            var pageIndex = WebHelper.GetRequestParam("page").ToInt(defaultValue: 1);
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            var dal = new RaldalinMultiNewOrderDal();
            var shopId = LoginUser.getLoginShopId;
            var param = new QueryOrderParam()
            {
                ShopId = shopId,
                OrderId = keyword,
                PageSize = pageSize,
                PageIndex = pageIndex,
                state = new List<int>()
                {
                    (int)EnumMultiOrderDownLoad.ERPStopWaitCancel,
                    (int)EnumMultiOrderDownLoad.ERPWaitCancel
                }
            };
            var pagedata = dal.GetList(dataBase, param);
            var dt = pagedata.data;

            WebHelper.ResponseWrite(new
            {
                pageCount = pagedata.pageCount,
                rowCount = pagedata.rowCount,
                pageSize = pageSize,

                data = dt.Select(q => new
                {
                    id = q.ID,
                    orderId = q.orderID,
                    ErpOrderNo = q.ErpOrderNo,//ERP编码
                    finalFee = q.finalFee,//订单金额
                    dlyFee = q.dlyFee,//运费金额
                    issync = q.issync,// state 状态
                    userName = q.userName,
                    Erpdraft = getCanceErpStatus(q.Erpdraft),//业务锁状态
                    createTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                    isChild = false,
                    child = q.child.Select(c => new
                    {
                        orderId = c.orderID,
                        ErpOrderNo = c.ErpOrderNo,
                        dbName = c.dbName,
                        SplitRule = c.SplitRule,
                        Erpdraft = getCanceErpStatus(c.Erpdraft),//业务锁状态
                        itemTitles = c.OriginalInfo.ParseFormJson<OrderIndexResult>()?.orderItems?.Select(i => i.skuName).ToList(),
                        issyncDesc = "【货】" + EnumHelper.GetMemberDescription<EnumMultiBillSysncState>(c.issync),
                        remark = c.remark,
                        dbid = c.dbInfoId,
                        createTime = q.createTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        syncCount = 0,
                        updateTime = q.updateTime.ToString("yyyy-MM-dd HH:mm:ss"),
                        isChild = true
                    })
                })
            }.GetJsonByObj());
        }

        /// <summary>
        /// Forwards orderId and the "ErpOrderNO" request parameter (this exact casing) to the DAL's
        /// MandatoryMarkup for the current shop. Neither value is checked here before the call, and
        /// success=1 is written once the DAL returns.
        /// </summary>
        public void MandatoryMarkup()
        {
            var shopId = LoginUser.getLoginShopId;
            var orderId = WebHelper.GetRequestParam("orderId");
            var erpOrderNO = WebHelper.GetRequestParam("ErpOrderNO");
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var dal = new RaldalinMultiNewOrderDal();
            dal.MandatoryMarkup(dataBase, shopId, orderId, erpOrderNO);
            WebHelper.ResponseWrite(new
            {
                success = 1
            }.GetJsonByObj());
        }

        /// <summary>
        /// Calls ResetReBackFail on RaldalinOrderDal for the current shop's database, then writes
        /// success=1.
        /// </summary>
        public void resetfail()
        {
            var shopId = LoginUser.getLoginShopId;
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var dal = new RaldalinOrderDal();
            dal.ResetReBackFail(dataBase, shopId);
            WebHelper.ResponseWrite(new
            {
                success = 1
            }.GetJsonByObj());
        }

        /// <summary>
        /// Pages the shop's original (as-downloaded) orders. Unlike the other list actions, it
        /// reads the page number from "pageIndex" and not "page". Both it and pageSize default
        /// through ToInt32IfNullOrEmpty to 1 and 20.
        /// </summary>
        public void GetOriginOrderList()
        {
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            var Master_appConfig = new Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(dataBase, LoginUser.getLoginShopId.ToString());
            QueryPageParam param = new QueryPageParam()
            {
                shopId = LoginUser.getLoginShopId,
                keyword = WebHelper.GetRequestParam("keyword"),
                pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt32IfNullOrEmpty(1),
                pageSize = WebHelper.GetRequestParam("pageSize").ToInt32IfNullOrEmpty(20)
            };
            var pagedata = new RaldalinOriginalOrderDal().GetOriginOrderList(dataBase, param);
            // currentPage echoes the requested pageIndex, while rowCount and pageSize come from
            // the DAL result.
            var data = new
            {
                rowCount = pagedata.rowCount,
                pageSize = pagedata.pageSize,
                currentPage = param.pageIndex,
                data = pagedata.data.Select(i =>
                {
                    // The item titles come from the order JSON kept in OriginalInfo. A null parse
                    // result or null orderItems yields null titles instead of an exception.
                    var r = i.OriginalInfo.ParseFormJson<OrderIndexResult>();
                    var itemTitles = r?.orderItems?.Select(j => j.skuName).ToList();
                    var issync_Desc = EnumHelper.GetMemberDescription<EnumErpOrderSyncStatus>(i.issync);
                    var OrderState_Dec = EnumHelper.GetMemberDescription<OrderTradeStatusEnum>(i.OrderState);
                    return new
                    {
                        id = i.ID,
                        orderId = i.orderID,
                        ErpOrderNo = i.ErpOrderNo?.Split(','),
                        itemTitles = itemTitles,
                        OrderState = i.OrderState,
                        OrderState_Dec = string.IsNullOrEmpty(OrderState_Dec) ? "未知状态" : OrderState_Dec,
                        issync = i.issync,
                        issync_Desc
                    };
                })
            };
            write(data);
        }

        /// <summary>
        /// Downloads a single mall order by number and stores it as an original order. An empty
        /// number or a number the mall does not return raises ApiException before anything is
        /// written.
        /// </summary>
        public void DownloadOriginOrder()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var raldalinConfig = new Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            var orderId = WebHelper.GetRequestParam("OrderId").Trim();
            if (orderId.IsNullOrWhiteSpace())
            {
                throw new ApiException($"订单编号为空");
            }
            var syncGetOrder = new SyncGetOrder(raldalinConfig);
            // getOrderByNo is called with an empty third argument. A null result means the order
            // was not found.
            var orderIndexResult = syncGetOrder.getOrderByNo(raldalinConfig, orderId, "");
            if (orderIndexResult == null)
            {
                throw new ApiException($"商城订单不存在");
            }

            // When the shop's IsDownReturnOrder extension is true, the return orders for this
            // parent order are re-done first. Any non-empty message from ReDoByParenOrderId aborts
            // the download with that message.
            var config = raldalinConfig.ExtInfo.Find(x => x.KeyWord == EnumIdentification.IsDownReturnOrder.ToString());
            if (config != null && config.KeyValue.ToBoolean(false))
            {
                var reDoDownOrderHelper = new ReDoDownOrderHelper();
                var exceptionMsg = reDoDownOrderHelper.ReDoByParenOrderId(db, raldalinConfig, orderId);
                if (!string.IsNullOrEmpty(exceptionMsg))
                {
                    throw new ApiException(exceptionMsg);
                }
            }

            // Setting modifyTime to a far-past value before marking and inserting makes this
            // single order look older than any stored copy, so the insert path treats it as
            // changed. The exact effect depends on how MarkRaldalinOriginalOrder and insertIntoDb
            // compare times.
            orderIndexResult.modifyTime = "2000-01-01 00:00:00";
            // The single order is wrapped in a list because MarkRaldalinOriginalOrder and
            // insertIntoDb take lists. Marking runs before the insert.
            List<OrderIndexResult> data = new List<OrderIndexResult>();
            data.Add(orderIndexResult);
            syncGetOrder.MarkRaldalinOriginalOrder(data, raldalinConfig);
            syncGetOrder.insertIntoDb(data, raldalinConfig, -1);

            write(true);
        }


        /// <summary>
        /// Deletes one original order of the current shop by its numeric id. A missing or
        /// unparsable originId becomes 0 and is rejected with ApiException. The reply is the DAL's
        /// result value.
        /// </summary>
        public void DeleteOriginOrder()
        {
            var originOrderId = WebHelper.GetRequestParam("originId").ToInt(defaultValue: 0);
            if (originOrderId == 0)
            {
                throw new ApiException($"参数不能为空");
            }
            var shopId = LoginUser.getLoginShopId;
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var resultb = new RaldalinOriginalOrderDal().DeleteOriginOrder(db, shopId, originOrderId);

            write(resultb);
        }


        /// <summary>
        /// Pages the shop's full-verification job batches in the same way as getJobBatchList. It
        /// uses RaldalinOrderFullJobbatchDal, has no existCount column, and replies through write.
        /// </summary>
        public void JobFullList()
        {
            var pageSize = WebHelper.GetRequestParam("pageSize").ToInt(defaultValue: 20);
            var pageIndex = WebHelper.GetRequestParam("page").ToInt(defaultValue: 1);

            var totalRecord = 0;
            var pageCount = 0;

            var dal = new RaldalinOrderFullJobbatchDal();

            var shopId = LoginUser.getLoginShopId;
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var dt = dal.GetList(db, shopId, pageSize, pageIndex, out totalRecord, out pageCount);

            //返回json数据
            var jsondata = new
            {
                pageCount = pageCount,
                rowCount = totalRecord,
                pageSize = pageSize,

                data = dt.Select(q => new
                {
                    id = q.Id,
                    jobName = q.BeginTime.ToString("yyyy-MM-dd HH:mm:ss") + "  至  " + q.EndTime.ToString("yyyy-MM-dd HH:mm:ss"),//任务名称
                    dataCount = q.DataCount,//数据条数
                    failCount = q.FailCount,
                    successCount = q.SuccessCount
                })
            };
            write(jsondata);
        }

        /// <summary>
        /// Runs one full order verification pass, limited by a per-day quota. The quota is checked
        /// first and reduced only after TimeCallBack returns, so a pass that throws does not use up
        /// a run. For example, with 1 run left the pass runs and the stored count becomes 0. The
        /// next call sees 0 and is refused.
        /// </summary>
        public void DownFullOrder()
        {
            var shopId = LoginUser.getLoginShopId;
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var raldalinConfig = new Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(db, shopId.ToString());
            var syncGetFullOrder = new SyncGetFullOrder(raldalinConfig);

            var todayCanSyncCount = GetTodayCanSyncCount(shopId);
            if (todayCanSyncCount <= 0)
            {
                throw new ApiException($"今日校验订单次数已耗尽，请明日再试");
            }

            syncGetFullOrder.TimeCallBack(raldalinConfig);
            AddTodaySyncCount(shopId);
            write(true);
        }

        /// <summary>
        /// 获取 今日 还可以 校验订单次数
        ///（new key todaySyncFullOrderCount 获取不到就取new key DefaultEveryDayCanSyncFullOrderCount 
        ///     都取不到就取默认配置文件）
        /// </summary>
        public int GetTodayCanSyncCount(int shopId)
        {
            // The counter row is keyed by todaySyncFullOrderCount, and its KeyDesc stores the day
            // it belongs to as "yyyy-MM-dd".
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var key = EnumIdentification.todaySyncFullOrderCount.ToString();
            var dal = new RaldalinDal();
            var extConfig = dal.GetRaldalinExtConfig(db, shopId, key);
            var count = DefaultEveryDayCanSyncFullOrderCount;
            // A row dated today supplies the remaining count, and KeyValue that cannot be parsed
            // counts as 0. A missing row or a row from an earlier day falls through to the else
            // branch.
            if (extConfig != null && extConfig.KeyDesc == DateTime.Now.ToString("yyyy-MM-dd"))
            {
                count = extConfig.KeyValue.ToInt32IfNull(0);
            }
            else
            {
                // On the first read of a new day, a row seeded with the default count and today's
                // date is saved. For example, yesterday's row holding "0" becomes "5" dated today
                // when the default is 5.
                extConfig = new Client.Model.RaldalinExtConfig()
                {
                    ShopId = shopId,
                    KeyWord = key,
                    KeyValue = count.ToString(),
                    KeyDesc = DateTime.Now.ToString("yyyy-MM-dd"),
                };
                dal.SaveExtConfig(db, extConfig);
            }

            return count;
        }

        /// <summary>
        /// 默认 每天 运行 校验订单次数（取店铺的配置文件，未配置时为5）
        /// </summary>
        private int DefaultEveryDayCanSyncFullOrderCount
        {
            get
            {
                // The default comes from the shop's app setting
                // DefaultEveryDayCanSyncFullOrderCount for the logged-in shop, not the shopId
                // passed to the callers. A missing or non-integer setting gives 5.
                var count = WebConfigHelper.GetShopAppSettings(LoginUser.getLoginShopId.ToString(), "DefaultEveryDayCanSyncFullOrderCount").ToInt32();
                if (!count.HasValue)
                {
                    return 5;
                }

                return count.Value;
            }
        }



        /// <summary>
        /// 今日 增加 一次 校验订单次数
        /// 每次 执行 当天可用 次数减1
        /// </summary>
        public bool AddTodaySyncCount(int shopId)
        {
            // Despite its name, this lowers the remaining count by one and saves it under today's
            // date. It returns whatever SaveExtConfig returns.
            var db = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var key = EnumIdentification.todaySyncFullOrderCount.ToString();
            var dal = new RaldalinDal();
            var extConfig = dal.GetRaldalinExtConfig(db, shopId, key);
            var canSyncCount = DefaultEveryDayCanSyncFullOrderCount;
            // Only a row dated today supplies the starting value. A missing or stale row starts
            // from the default, so with a default of 5 the saved value is "4". Today's "3" becomes
            // "2".
            if (extConfig != null)
            {
                if (extConfig.KeyDesc == DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    canSyncCount = extConfig.KeyValue.ToInt32IfNull(0);
                }
            }

            //每次用掉一笔
            canSyncCount--;
            // A new RaldalinExtConfig is built instead of changing the fetched one. ShopId,
            // KeyWord, KeyValue and KeyDesc are all set again each time.
            extConfig = new Client.Model.RaldalinExtConfig()
            {
                ShopId = shopId,
                KeyWord = key,
                KeyValue = canSyncCount.ToString(),
                KeyDesc = DateTime.Now.ToString("yyyy-MM-dd")
            };

            return dal.SaveExtConfig(db, extConfig);
        }

        /// <summary>
        /// Passes the "orderID" request value, the shop's database and its RaldalinConfig to
        /// ImportWaveOrder.createSurplusNumberOrder. The database and config go to both the
        /// constructor and the method. The reply is true once the call returns.
        /// </summary>
        public void CreateSurplusNumberOrder()
        {
            var orderID = WebHelper.GetRequestParam("orderID");
            var shopID = LoginUser.getLoginShopId;
            var dataBase = Client.Business.Sync.MyDBHelper.DataBaseHelper.GetDB(shopID.ToString());
            var appconfig = new Client.Business.Sync.RALDALIN.RaldalinDal().GetRaldalinConfig(dataBase, shopID.ToString());
            new ImportWaveOrder(dataBase, appconfig).createSurplusNumberOrder(dataBase, appconfig, orderID, shopID);
            write(true);
        }
    }
}
