/*
 * Serves the up-order pages' AJAX calls for one logged-in shop, dispatching on the request
 * parameter "mth" to actions for in-stock orders, out-stock orders and waybill tracking. Each
 * action takes the shop id from LoginUser and opens that shop's database through MyDBHelper by the
 * id as a string. It answers with JSON through WebHelper.ResponseWrite. List actions build a
 * QueryPageParam and return pageSize, rowCount and rows. Upload actions load the shop's
 * RaldalinConfig, run a sync worker's TimeCallBack inside the request and then reply result 1.
 * Reload actions reply 1 or 0 from the data layer's boolean.
 */
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.UI.Utils;
using System;
using System.Linq;
using System.Web;

namespace RALDALIN.Client.UI.UI.UpOrder
{
    /// <summary>
    /// ajax 的摘要说明
    /// </summary>
    public class ajax : BaseHandler
    {
        /// <summary>
        /// Entry point called through BaseHandler. The "mth" value is lowercased before matching,
        /// so "GetInOrderFailList" and "getinorderfaillist" reach the same action. There is no
        /// default branch: a value matching no case ends the request with nothing written.
        /// </summary>
        public override void handler(HttpContext context)
        {
            switch (WebHelper.GetRequestParam("mth").ToLower())
            {
                //入库单
                case "getinorderfaillist":
                    getInOrderFailList();
                    break;
                case "getinordersuccesslist":
                    getInOrderSuccessList();
                    break;
                case "uploadallinorder":
                    uploadAllInOrder();
                    break;
                case "unsyncedinorderlist":
                    unSyncedInOrderList();
                    break;
                case "reloadinorder":
                    reloadInOrder();
                    break;
                //出库单
                case "getoutorderfaillist":
                    getOutOrderFailList();
                    break;
                case "getoutordersuccesslist":
                    getOutOrderSuccessList();
                    break;
                case "uploadalloutorder":
                    uploadAllOutOrder();
                    break;
                case "unsyncedoutorderlist":
                    unSyncedOutOrderList();
                    break;
                case "reloadoutorder":
                    reloadOutOrder();
                    break;
                //电子面单追踪
                case "syncwmsbillcode":
                    SyncWmsBillCode();
                    break;
                case "pushwmsbillcode":
                    PushWmsBillCode();
                    break;
            }

        }
        #region 入库单
        /// <summary>
        /// 入库单--获取同步失败列表
        /// </summary>
        private void getInOrderFailList()
        {
            // Paging comes from the query, with 20 and 1 handed to ToInt as the fallback page size
            // and page index; keyword is passed on as read.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(1);
            string keyword = WebHelper.GetRequestParam("keyword");
            int shopId = LoginUser.getLoginShopId;

            // Unlike the in-progress lists, this query sets no erpDbName or cfg, because
            // GetFailList reads only the shop's own records.
            QueryPageParam queryParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
            };

            RaldalinUpInOrderDal raldalinUpInOrderDal = new RaldalinUpInOrderDal();
            // Every action opens the database by the shop id string, so each shop's records stay
            // in that shop's database.
            var dbMRP = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var orderListPage = raldalinUpInOrderDal.GetFailList(dbMRP, queryParam);

            // The reply carries the page size, the total row count and the current page's rows;
            // rows is null when the page has no data list, because of the ?. operator.
            WebHelper.ResponseWrite(new
            {
                pageSize = orderListPage.pageSize,
                rowCount = orderListPage.rowCount,
                rows = orderListPage.data?.Select(q =>
                {
                    // Timestamps are formatted as 24-hour "yyyy-MM-dd HH:mm:ss" text before
                    // serialization, so the client receives a fixed string rather than a
                    // serialized DateTime.
                    var updateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    return new
                    {
                        q.Id,
                        q.ErpOrderNo,
                        q.ErpOrderTypeName,
                        q.SyncCount,
                        q.Message,
                        q.ErpUserCode,
                        q.ErpUserName,
                        updateTime
                    };
                }),
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 入库单--获取同步成功列表
        /// </summary>
        private void getInOrderSuccessList()
        {
            // Same paging inputs as the failure list; only the data-layer call and the row shape
            // differ.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(1);
            string keyword = WebHelper.GetRequestParam("keyword");
            int shopId = LoginUser.getLoginShopId;

            QueryPageParam queryParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
            };

            RaldalinUpInOrderDal raldalinUpInOrderDal = new RaldalinUpInOrderDal();
            var dbMRP = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var orderListPage = raldalinUpInOrderDal.GetSuccessList(dbMRP, queryParam);

            WebHelper.ResponseWrite(new
            {
                pageSize = orderListPage.pageSize,
                rowCount = orderListPage.rowCount,
                rows = orderListPage.data?.Select(q =>
                {
                    var updateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    // The status text is the description attached to the EnumUpOrderStatus member
                    // for IsSync.
                    var state = EnumHelper.GetMemberDescription<EnumUpOrderStatus>(q.IsSync);
                    // IsSync 4 gets an extra note saying the ERP document was deleted or reversed,
                    // appended after the enum description.
                    if (q.IsSync == 4)
                        state += "(ERP单据已删除或红冲)";
                    // OriginalInfo holds the uploaded order as JSON. When it parses to null,
                    // realDetail stays null and the row is sent without product lines.
                    var details = q.OriginalInfo.ParseFormJson<UploadInStock>();
                    dynamic realDetail = null;
                    if (details != null) {
                        // Each product line is flagged IsErp = true, while the order row itself is
                        // sent with IsErp = false, so the two kinds of row can be told apart in
                        // one JSON tree.
                        realDetail = details?.Detail.Select(c=>new {
                            ErpProductNo = c.ErpProductNo,
                            ErpProductName = c.ErpProductName,
                            SaleQty = c.SaleQty,
                            SaleUnitName = c.SaleUnitName,
                            IsErp = true
                        });
                    }

                    return new
                    {
                        q.Id,
                        q.ErpOrderNo,
                        q.ErpOrderTypeName,
                        q.SyncCount,
                        q.ThirdOrderNo,
                        q.Message,
                        updateTime,
                        state,
                        IsErp = false,
                        realDetail
                    };
                }),
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 入库单--同步全部WMS入库单到ERP
        /// </summary>
        private void uploadAllInOrder() {
            // The shop's sync configuration is loaded first because the worker needs it both in
            // its constructor and in TimeCallBack.
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig sysConfig = raldalinDal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            Business.Sync.WinServiceWork.SyncHelper.SyncExtractUpInStock extractUpInOrder = new Business.Sync.WinServiceWork.SyncHelper.SyncExtractUpInStock(sysConfig);
            // The upload runs synchronously in this request, and the reply below is written only
            // after TimeCallBack returns. Result 1 therefore means the run ended, not that any
            // given order uploaded.
            extractUpInOrder.TimeCallBack(sysConfig);

            WebHelper.ResponseWrite(new
            {
                result = 1,
            }.GetJsonByObj(), true);

        }

        /// <summary>
        /// 入库单--获取同步中列表
        /// </summary>
        private void unSyncedInOrderList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(1);
            string keyword = WebHelper.GetRequestParam("keyword");
            int shopId = LoginUser.getLoginShopId;
            // The ERP database name is read from app settings under the shop id with key "dbname"
            // and is passed to the page query as erpDbName.
            var erpDb = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");

            var dbMRP = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var config = raldalinDal.GetRaldalinConfig(dbMRP, shopId.ToString());

            // Only bill configs that are switched on (OrderUsing) and have OrderType 1 apply to
            // this in-order list; the out-order list uses 2. With none, or no config list at all,
            // the method returns without writing a response.
            var upOrderList = config.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 1).ToList();
            if (upOrderList == null || upOrderList.Count == 0)
                return;
            // The loaded config's list is narrowed to the matching entries before it travels as
            // cfg, so GetToUpPageList sees only these bill types.
            config.UpOrderBillConfig = upOrderList;

            QueryPageParam queryParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
                erpDbName = erpDb,
                cfg = config
            };

            // SyncFactory picks the in-order implementation for this shop, and that object runs
            // the page query against both databases through queryParam.
            var since = SyncFactory.GetUpInOrder(shopId.ToString());
            var result = since.GetToUpPageList(dbMRP, queryParam);

            WebHelper.ResponseWrite(new
            {
                pageSize = result.pageSize,
                rowCount = result.rowCount,
                rows = result.data?.Select(q =>
                {
                    // The in-progress list shows BillUpdateTime as the push time rather than the
                    // record's UpdateTime.
                    var pushTime = q.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    var details = q.OriginalInfo.ParseFormJson<UploadInStock>();
                    // Builds the summary text "N products, quantity X" from the parsed lines. For
                    // example, lines with SaleQty 3 and 2 give a count of 2 and a total of 5,
                    // formatted by ToKeepDecimalPlaces. If OriginalInfo does not parse, the count
                    // falls back to 0.
                    var result = $"共{details?.Detail.Count() ?? 0}个商品，购买数量：{details?.Detail.Sum(p=>p.SaleQty).ToKeepDecimalPlaces()}";

                    return new
                    {
                        q.Id,
                        q.ErpOrderNo,
                        result,
                        q.ErpOrderTypeName,
                        q.ErpUserCode,
                        q.ErpUserName,
                        pushTime,
                        IsErp = false,
                        detail = details?.Detail.Select(c=>new
                        {
                            c.ErpProductNo,
                            c.ErpProductName,
                            SaleQty = c.SaleQty.ToKeepDecimalPlaces(),
                            c.SaleUnitName,
                            IsErp = true
                        })
                    };
                }),
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 入库单--重新上传入库单
        /// </summary>
        private void reloadInOrder() {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // The order to re-upload is chosen only by the ErpOrderNo request parameter, within
            // the logged-in shop.
            string erpOrderNo = WebHelper.GetRequestParam("ErpOrderNo");

            RaldalinUpInOrderDal raldalinUpInOrderDal = new RaldalinUpInOrderDal();
            var shopId = LoginUser.getLoginShopId;
            var dbMRP = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());

            // ReloadInOrder's boolean is mapped to 1 for true and 0 for false, so the client
            // checks a number instead of a JSON boolean.
            WebHelper.ResponseWrite(new
            {
                result = raldalinUpInOrderDal.ReloadInOrder(dbMRP, shopId, erpOrderNo) ? 1 : 0,
            }.GetJsonByObj(), true);
        }
        #endregion

        #region 出库单
        /// <summary>
        /// 出库单--获取同步失败列表
        /// </summary>
        private void getOutOrderFailList()
        {
            // Mirrors the in-order failure list, but reads through RaldalinUpOutOrderDal.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(1);
            string keyword = WebHelper.GetRequestParam("keyword");
            int shopId = LoginUser.getLoginShopId;

            QueryPageParam queryParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
            };

            RaldalinUpOutOrderDal raldalinUpOutOrderDal = new RaldalinUpOutOrderDal();
            var dbMRP = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var orderListPage = raldalinUpOutOrderDal.GetFailList(dbMRP, queryParam);

            WebHelper.ResponseWrite(new
            {
                pageSize = orderListPage.pageSize,
                rowCount = orderListPage.rowCount,
                rows = orderListPage.data?.Select(q =>
                {
                    var updateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    return new
                    {
                        q.Id,
                        q.ErpOrderNo,
                        q.ErpOrderTypeName,
                        q.SyncCount,
                        q.Message,
                        q.ErpUserCode,
                        q.ErpUserName,
                        updateTime
                    };
                }),
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 出库单--获取同步成功列表
        /// </summary>
        private void getOutOrderSuccessList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(1);
            string keyword = WebHelper.GetRequestParam("keyword");
            int shopId = LoginUser.getLoginShopId;

            QueryPageParam queryParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
            };

            RaldalinUpOutOrderDal raldalinUpOutOrderDal = new RaldalinUpOutOrderDal();
            var dbMRP = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            var orderListPage = raldalinUpOutOrderDal.GetSuccessList(dbMRP, queryParam);

            WebHelper.ResponseWrite(new
            {
                pageSize = orderListPage.pageSize,
                rowCount = orderListPage.rowCount,
                rows = orderListPage.data?.Select(q =>
                {
                    var updateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    // Same status rule as in-orders: the enum description, plus the
                    // deleted-or-reversed note when IsSync is 4.
                    var state = EnumHelper.GetMemberDescription<EnumUpOrderStatus>(q.IsSync);
                    if (q.IsSync == 4)
                        state += "(ERP单据已删除或红冲)";
                    // OriginalInfo is parsed as UploadOutStock here; the detail projection matches
                    // the in-order one field for field.
                    var details = q.OriginalInfo.ParseFormJson<UploadOutStock>();
                    dynamic realDetail = null;
                    if (details != null)
                    {
                        realDetail = details?.Detail.Select(c => new {
                            ErpProductNo = c.ErpProductNo,
                            ErpProductName = c.ErpProductName,
                            SaleQty = c.SaleQty,
                            SaleUnitName = c.SaleUnitName,
                            IsErp = true
                        });
                    }

                    return new
                    {
                        q.Id,
                        q.ErpOrderNo,
                        q.ErpOrderTypeName,
                        q.SyncCount,
                        q.ThirdOrderNo,
                        q.Message,
                        updateTime,
                        state,
                        IsErp = false,
                        realDetail
                    };
                }),
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 出库单--同步全部WMS出库单到ERP
        /// </summary>
        private void uploadAllOutOrder()
        {
            // Same flow as the in-order upload, with SyncExtractUpOutStock as the worker.
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig sysConfig = raldalinDal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            Business.Sync.WinServiceWork.SyncHelper.SyncExtractUpOutStock extractUpOutOrder = new Business.Sync.WinServiceWork.SyncHelper.SyncExtractUpOutStock(sysConfig);
            // Runs inside the request; result 1 is written once the call returns.
            extractUpOutOrder.TimeCallBack(sysConfig);

            WebHelper.ResponseWrite(new
            {
                result = 1,
            }.GetJsonByObj(), true);

        }

        /// <summary>
        /// 出库单--获取同步中列表
        /// </summary>
        private void unSyncedOutOrderList()
        {
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(1);
            string keyword = WebHelper.GetRequestParam("keyword");
            int shopId = LoginUser.getLoginShopId;
            // The ERP database name comes from the same "dbname" setting as in the in-order list.
            var erpDb = WebConfigHelper.GetappSettings(shopId.ToString(), "dbname");

            var dbMRP = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal raldalinDal = new RaldalinDal();
            var config = raldalinDal.GetRaldalinConfig(dbMRP, shopId.ToString());

            // OrderType 2 selects the out-stock bill configs. When no enabled one exists, the
            // request ends without a response body.
            var upOrderList = config.UpOrderBillConfig?.Where(p => p.OrderUsing && p.OrderType == 2).ToList();
            if (upOrderList == null || upOrderList.Count == 0)
                return;
            config.UpOrderBillConfig = upOrderList;

            QueryPageParam queryParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
                erpDbName = erpDb,
                cfg = config
            };

            // SyncFactory supplies the out-order implementation; the same filtered config reaches
            // it through cfg.
            var since = SyncFactory.GetUpOutOrder(shopId.ToString());
            var result = since.GetToUpPageList(dbMRP, queryParam);

            WebHelper.ResponseWrite(new
            {
                pageSize = result.pageSize,
                rowCount = result.rowCount,
                rows = result.data?.Select(q =>
                {
                    var pushTime = q.BillUpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    var details = q.OriginalInfo.ParseFormJson<UploadOutStock>();
                    // Same summary as the in-order list, computed over the UploadOutStock lines.
                    var result = $"共{details?.Detail.Count() ?? 0}个商品，购买数量：{details?.Detail.Sum(p=>p.SaleQty).ToKeepDecimalPlaces()}";

                    return new
                    {
                        q.Id,
                        q.ErpOrderNo,
                        result,
                        q.ErpOrderTypeName,
                        q.ErpUserCode,
                        q.ErpUserName,
                        pushTime,
                        IsErp = false,
                        detail = details?.Detail.Select(c => new {
                            c.ErpProductNo,
                            c.ErpProductName,
                            SaleQty = c.SaleQty.ToKeepDecimalPlaces(),
                            c.SaleUnitName,
                            IsErp = true
                        })
                    };
                }),
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// 出库单--重新上传出库单
        /// </summary>
        private void reloadOutOrder()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());
            // As with in-orders, the ErpOrderNo request parameter names the order to re-upload.
            string erpOrderNo = WebHelper.GetRequestParam("ErpOrderNo");

            RaldalinUpOutOrderDal raldalinUpOutOrderDal = new RaldalinUpOutOrderDal();
            var shopId = LoginUser.getLoginShopId;
            var dbMRP = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());

            // Replies 1 when ReloadOutOrder returns true and 0 otherwise.
            WebHelper.ResponseWrite(new
            {
                result = raldalinUpOutOrderDal.ReloadOutOrder(dbMRP, shopId, erpOrderNo) ? 1 : 0,
            }.GetJsonByObj(), true);
        }
        #endregion

        #region 电子面单追踪
        /// <summary>
        /// 同步运单
        /// </summary>
        private void SyncWmsBillCode()
        {
            // Paging inputs for the waybill list, read in the same way as the order lists.
            int pageSize = WebHelper.GetRequestParam("pageSize").ToInt(20);
            int pageIndex = WebHelper.GetRequestParam("pageIndex").ToInt(1);
            string keyword = WebHelper.GetRequestParam("keyword");
            int shopId = LoginUser.getLoginShopId;

            var db = MyDBHelper.DataBaseHelper.GetDB(shopId.ToString());

            RaldalinDal raldalinDal = new RaldalinDal();
            // Unlike the order failure lists, the waybill query carries the shop's full config as
            // cfg and no ERP database name.
            RaldalinConfig sysConfig = raldalinDal.GetRaldalinConfig(db, shopId.ToString());

            QueryPageParam queryParam = new QueryPageParam
            {
                shopId = shopId,
                pageIndex = pageIndex,
                pageSize = pageSize,
                keyword = keyword,
                cfg = sysConfig
            };

            // SyncFactory supplies the shop's waybill object, and its GetSyncRaldalinWmsBillCodes
            // produces the page.
            var since = SyncFactory.GetRaldalinWmsBillCode(shopId.ToString());
            var result = since.GetSyncRaldalinWmsBillCodes(db, queryParam);

            // When there is no page or no data, the method returns without writing anything, so
            // the client receives an empty body rather than an empty rows array.
            if (result == null || result.data == null)//没有可上传的单据
                return;
            WebHelper.ResponseWrite(new
            {
                pageSize = result.pageSize,
                rowCount = result.rowCount,
                rows = result.data?.Select(q =>
                {
                    var updateTime = q.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    // Status text depends on IsSync: 0 means not pushed and -1 means push failed.
                    // Any other value, including values above 1, shows as pushed successfully.
                    var status = "推送成功";
                    if (q.IsSync == 0)
                        status = "未推送";
                    else if (q.IsSync == -1)
                        status = "推送失败";
                    // SyncType is read with ToInt32IfNull(1), so a null counts as 1 and shows as a
                    // logistics push; any other number shows as a sign-off push.
                    return new
                    {
                        q.Id,
                        q.ErpOrderNo,
                        q.ErpBillType,
                        SyncType = q.SyncType.ToInt32IfNull(1) == 1 ? "物流推送" : "签收推送",
                        q.EcOrderNo,
                        q.TMSBillCode,
                        status,
                        q.SyncCount,
                        q.Message,
                        updateTime
                    };
                }),
            }.GetJsonByObj(), true);
        }

        /// <summary>
        /// Runs the SyncWriteBackLogisticsNumber worker's TimeCallBack for the shop with its loaded
        /// config, inside this request. It then replies result 1 once the run returns, as the order
        /// upload actions do.
        /// </summary>
        private void PushWmsBillCode()
        {
            var db = MyDBHelper.DataBaseHelper.GetDB(LoginUser.getLoginShopId.ToString());

            RaldalinDal raldalinDal = new RaldalinDal();
            RaldalinConfig sysConfig = raldalinDal.GetRaldalinConfig(db, LoginUser.getLoginShopId.ToString());

            Business.Sync.WinServiceWork.SyncHelper.SyncWriteBackLogisticsNumber extractUpOutOrder = new Business.Sync.WinServiceWork.SyncHelper.SyncWriteBackLogisticsNumber(sysConfig);
            extractUpOutOrder.TimeCallBack(sysConfig);

            WebHelper.ResponseWrite(new
            {
                result = 1,
            }.GetJsonByObj(), true);
        }
        #endregion
    }
}
