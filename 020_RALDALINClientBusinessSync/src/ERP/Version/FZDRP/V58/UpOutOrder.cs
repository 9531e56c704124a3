/*
 * Reads outbound (stock-out) bills from the ERP database through stored procedures and turns them
 * into upload orders with their detail lines, and later checks whether already-uploaded orders
 * have changed. GetBillIndex collects index rows for each configured bill type, GetBillDetail
 * loads their lines in batches, and GetUpOutOrder joins rows to lines, fills in missing warehouse
 * and tax values, serializes the row into OriginalInfo and maps its type code and name.
 * GetIsUpdateErpBill re-reads the index and lines for uploaded orders, and GetBllDetailIsUpdates
 * compares them against each order's stored OriginalInfo, either by MD5 or by the chosen filter
 * criteria. GetCancelBill lists cancelled bills for each configured type.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.FZDERP;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZDRP.V58
{
    public class UpOutOrder : Sync.ERP.Interface.IUpOutOrder
    {
        /// <summary>
        /// 获取出库单索引
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="rowCount"></param>
        /// <returns></returns>
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // rowCount is set first so that a missing or empty bill config returns zero together
            // with an empty list.
            rowCount = 0;
            List<UploadOutStock> stocks = new List<UploadOutStock>();
            List<RaldalinUpOrderBillConfig> listConfig = pageParam.cfg.UpOrderBillConfig;
            if (listConfig == null || listConfig.Count == 0) return stocks;
            // The index procedure runs once per configured bill type, and the rows from all types
            // are concatenated before paging is applied.
            foreach (var item in listConfig)
            {
                // Parameters are cleared on each pass so the previous type's values do not go into
                // the next procedure call.
                db.ClearParam();
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderNo", pageParam.keyword);
                db.AddInParam("orderCode", item.OrderCode);
                db.AddInParam("draft", item.OrderStatus);
                db.AddInParam("beginTime", item.BeginTime);
                db.AddInParam("top", pageParam.top);
                DataTable dt = db.GetDataTableByProc( "RALDALIN_Upload_OutOrderIndex");
                if (dt != null && dt.Rows.Count > 0)
                {
                    stocks.AddRange(dt.ToEntitiyList<UploadOutStock>());
                }
            }
            // A pageSize of 0 falls back to 50. For example, pageIndex 2 with pageSize 50 skips
            // the first 50 combined rows and takes the next 50.
            int pageSize = pageParam.pageSize == 0 ? 50 : pageParam.pageSize;
            stocks = stocks.Skip((pageParam.pageIndex - 1) * pageSize).Take(pageSize)?.ToList();
            // rowCount is the size of the returned page, not the number of rows that matched
            // across all types.
            rowCount = stocks.Count;
            return stocks;
        }

        /// <summary>
        /// 获取单据明细
        /// </summary>
        /// <param name="db"></param>
        /// <param name="billIndexList"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            List<RaldalinUploadStockOutDetail> detailsList = new List<RaldalinUploadStockOutDetail>();

            // Only the config whose OrderCode equals orderType is used. Without such a config the
            // method returns null rather than an empty list.
            RaldalinUpOrderBillConfig billConfig = listConfig
                .Where(p => p.OrderCode == orderType)?.FirstOrDefault();
            if (billConfig == null)
            {
                return null;
            }
            // Only distinct ErpOrderId values of the requested type are fetched, so a bill listed
            // twice is queried once.
            List<string> erpOrderIds = billIndexList
                .Where(p => p.ErpOrderType == orderType)
                .Select(p => p.ErpOrderId).Distinct()?.ToList();
            if (erpOrderIds == null || erpOrderIds.Count() == 0)
            {
                return new List<RaldalinUploadStockOutDetail>();
            }
            // skip is a 1-based batch number and size is the number of ids per procedure call. For
            // example, 32 ids run as batches of 15, 15 and 2, and the fourth, empty batch ends the
            // loop.
            int skip = 1, size = 15;
            while (true)
            {
                var currentList = erpOrderIds.Skip((skip - 1) * size).Take(size)?.ToList();
                if (currentList == null || currentList.Count() == 0)
                {
                    break;
                }
                skip++;
                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderCode", billConfig.OrderCode);
                // The batch ids go into one string parameter, joined by commas and wrapped in
                // single quotes, for example 'A1,A2,A3'.
                db.AddInParam("orderIds", "'" + string.Join(",", currentList) + "'");
                DataTable dt = db.GetDataTableByProc( "RALDALIN_Upload_OutOrderDetail");
                if (dt != null && dt.Rows.Count != 0)
                {
                    detailsList.AddRange(dt.ToEntitiyList<RaldalinUploadStockOutDetail>());
                }
            }
            return detailsList;
        }

        public override List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, List<RaldalinUploadStockOutDetail> detailsList, List<string> erpOrderType)
        {
            List<RaldalinUpOutOrder> raldalinUpOutOrders = new List<RaldalinUpOutOrder>();
            List<string> raldalinErpOrderNos = new List<string>();
            List<string> erpOrderIds = new List<string>();

            // Distinct RaldalinErpOrderNo and ErpOrderId values are gathered across all index
            // rows. This lets shop original orders and custom fields be fetched in one call each
            // rather than once per bill.
            IEnumerable<string> currRaldalinErpOrderNos = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            raldalinErpOrderNos.AddRange(currRaldalinErpOrderNos.ToList());
            currRaldalinErpOrderNos = billIndexList.Select(p => p.ErpOrderId).Distinct();
            erpOrderIds.AddRange(currRaldalinErpOrderNos.ToList());

            RaldalinConfig cfg = pageParam.cfg;
            // The order implementation is chosen by the shop id taken from the config.
            IOrder bl = SyncFactory.GetOrder(cfg.shopID.ToString());
            List<RaldalinNewOrder> shopOriginalOutOrders = bl.GetShopOriginalOutOrder(db, raldalinErpOrderNos);
             
            //获取订单自定义字段
            DataTable dt = bl.GetErpOrderCustomFields(db,erpOrderIds,erpOrderType);
            string erpOrderTypeName = string.Empty;
            // Each index row yields at most one upload order. A row is skipped when it has no
            // matching lines, matched by both ErpOrderId and ErpOrderType.
            foreach (UploadOutStock itemOrder in billIndexList)
            {
                List<RaldalinUploadStockOutDetail> currDetail = detailsList.Where(p => p.ErpOrderId == itemOrder.ErpOrderId
                && p.ErpOrderType == itemOrder.ErpOrderType).ToList();
                if (currDetail == null || currDetail.Count == 0)
                {
                    continue;
                }
                // The quantity check applies only when OrderItems is positive. For example,
                // OrderItems 10 with lines of qty 4 and 5 sums to 9, so that bill is skipped until
                // its lines are complete.
                if (itemOrder.OrderItems > 0)
                {
                    if (itemOrder.OrderItems != currDetail.Sum(p => p.Qty))
                    {
                        continue;
                    }
                }
                if (string.IsNullOrEmpty(itemOrder.ErpOrderTypeName))
                {
                    itemOrder.ErpOrderTypeName = "出库类单据";
                }
                //订单明细仓库处理
                if (itemOrder.WarehouseNo.IsNullOrEmpty())
                {
                    var detailOrder = currDetail.First();
                    itemOrder.WarehouseId = detailOrder.WarehouseId;
                    itemOrder.WarehouseNo = detailOrder.WarehouseNo;
                    itemOrder.WarehouseName = detailOrder.WarehouseName;
                    itemOrder.Warehouse_Id = detailOrder.Warehouse_Id;
                    itemOrder.Warehouse_No = detailOrder.Warehouse_No;
                    itemOrder.Warehouse_Name = detailOrder.Warehouse_Name;
                }

                foreach (var detail in currDetail)
                {
                    // A line missing either of its two warehouse numbers receives all six
                    // warehouse fields from the header, which may themselves have just been taken
                    // from the first line.
                    if (detail.WarehouseNo.IsNullOrEmpty() || detail.Warehouse_No.IsNullOrEmpty())
                    {
                        detail.WarehouseId = itemOrder.WarehouseId;
                        detail.WarehouseNo = itemOrder.WarehouseNo;
                        detail.WarehouseName = itemOrder.WarehouseName;
                        detail.Warehouse_Id = itemOrder.Warehouse_Id;
                        detail.Warehouse_No = itemOrder.Warehouse_No;
                        detail.Warehouse_Name = itemOrder.Warehouse_Name;
                    }

                    // When TaxTotal or Tax is zero, the taxed price and taxed money fall back to
                    // the discounted price and money.
                    if (detail.TaxTotal == 0 || detail.Tax == 0)
                    {
                        detail.TaxedPrice = detail.DisPrice;
                        detail.TaxMoney = detail.DisMoney;
                    }
                }
                // The header's Detail is replaced with exactly the matched lines before copying
                // and serializing, so both the copy and OriginalInfo carry these lines.
                itemOrder.Detail = new List<RaldalinUploadStockOutDetail>();
                itemOrder.Detail.AddRange(currDetail);
                // upOrder is taken from itemOrder before SetUplodOrder is called, while
                // OriginalInfo further down is serialized after that call.
                var upOrder = itemOrder.Copy<RaldalinUpOutOrder>();
                RaldalinNewOrder shopOriginalOutOrder = shopOriginalOutOrders.FirstOrDefault(p => p.ErpOrderNo == itemOrder.RaldalinErpOrderNo);
                // The upload config is looked up by the Order upload type and the bill's ERP type
                // code. It is null when no config matches, and it is passed on as null in that
                // case.
                var upOrderBillConfig = listConfig.Find(p => p.OrderType == (int)EnumUploadOutType.Order && p.OrderCode == itemOrder.ErpOrderType);

                //获取订单自定义字段
                DataRow drOrder = null;
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The custom-field row is matched with a DataTable filter on Vchcode equal to
                    // ErpOrderId and vchtype equal to ErpOrderType. drOrder stays null when the
                    // table is empty or has no match.
                    drOrder = dt?.Select("Vchcode='" + itemOrder.ErpOrderId + "' and vchtype='"
                        + itemOrder.ErpOrderType + "'")?.FirstOrDefault();
                }
                //根据配置 是否上传,转换单据
                SetUplodOrder(cfg, itemOrder, shopOriginalOutOrder, upOrderBillConfig, drOrder);

                // OriginalInfo is the JSON of the header including its lines.
                // GetBllDetailIsUpdates parses it back and hashes a freshly built copy to detect
                // changes.
                upOrder.OriginalInfo = itemOrder.GetJsonByObj();
                
                erpOrderTypeName = itemOrder.ErpOrderType;
                // The ERP type code is kept from itemOrder, and the upload code and name are both
                // derived from it by the helper.
                upOrder.ErpOrderType = OrderFZDRPHelper.UpOrderCode(erpOrderTypeName);
                upOrder.ErpOrderTypeName = OrderFZDRPHelper.UpOrderName(erpOrderTypeName);

                // The create date is joined to the update time of day. For example, a bill created
                // on day D at 08:00 and updated at 17:30 gets D 17:30 as BillCreateTime.
                upOrder.BillCreateTime = DateTime.Parse(upOrder.BillCreateTime.ToString("yyyy-MM-dd")
                    + " " + upOrder.BillUpdateTime.ToString("HH:mm:ss"));
                raldalinUpOutOrders.Add(upOrder);
            }
            return raldalinUpOutOrders;
        }

        /// <summary>
        /// Writes a system-exception log entry captioned with the shop id, containing the message
        /// and, when an exception is given, its trace.
        /// </summary>
        private void writelog(string msg, int shopid, Exception ex = null)
        {
            ILog log = LogHelper.GetLogger();
            log.Caption = "获取自定义字段出错 shop:" + shopid.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.系统异常);
        }

        /// <summary>
        /// The uploaded orders are looked up by ErpOrderNo, then GetBllIndexIsUpdates narrows them
        /// to updatable rows while filling resultIsUpdates. Lines are loaded per type and the rows
        /// are compared line by line.
        /// </summary>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            List<ResultIsUpdate> resultIsUpdates = new List<ResultIsUpdate>();
            if (raldalinUpOutOrders == null || raldalinUpOutOrders.Count == 0)
            {
                return resultIsUpdates;
            }
            List<UploadOutStock> defaultList = GetErpBillIndex(db, shopId, raldalinUpOutOrders);
            if (defaultList == null || defaultList.Count == 0)
            {
                return resultIsUpdates;
            }
            List<UploadOutStock> canUpdateList = GetBllIndexIsUpdates(resultIsUpdates, raldalinUpOutOrders, defaultList, enumUpFilters);
            if (canUpdateList == null || canUpdateList.Count == 0)
            {
                return resultIsUpdates;
            }
            if (canUpdateList != null && canUpdateList.Count > 0)
            {
                List<RaldalinUploadStockOutDetail> detailsList = new List<RaldalinUploadStockOutDetail>();
                foreach (var orderType in canUpdateList.Select(p => p.ErpOrderType).Distinct())
                {
                    // Rows with Draft "1" are fetched with draft "1", while rows with Draft "2" or
                    // "0" are fetched with draft "2". Rows with any other Draft value get no lines
                    // here.
                    List<string> erpOrderIds = canUpdateList
                        .Where(p => p.ErpOrderType == orderType && p.Draft == "1")?.Select(p => p.ErpOrderId)?.Distinct().ToList();
                    if (erpOrderIds != null && erpOrderIds.Count() > 0)
                    {
                        detailsList.AddRange(GetErpBillDetail(db, shopId, erpOrderIds, orderType, "1"));
                    }

                    erpOrderIds = canUpdateList
                        .Where(p => p.ErpOrderType == orderType && (p.Draft == "2" || p.Draft=="0"))?.Select(p => p.ErpOrderId)?.Distinct().ToList();
                    if (erpOrderIds != null && erpOrderIds.Count() > 0)
                    {
                        detailsList.AddRange(GetErpBillDetail(db, shopId, erpOrderIds, orderType, "2"));
                    }
                }
                // Finding no lines for any updatable row is treated as an error rather than as an
                // unchanged result.
                if (detailsList == null || detailsList.Count == 0)
                {
                    throw new WMSException((int)WMSErrorCode.获取单据明细出错, "获取单据明细出错");
                }
                GetBllDetailIsUpdates(resultIsUpdates, raldalinUpOutOrders, canUpdateList, detailsList, enumUpFilters);
            }
            return resultIsUpdates;
        }

        /// <summary>
        /// 比较并更新明细
        /// </summary>
        /// <param name="resultIsUpdates"></param>
        /// <param name="RaldalinUpOutOrders"></param>
        /// <param name="defaultList"></param>
        /// <param name="detailsList"></param>
        public override void GetBllDetailIsUpdates(List<ResultIsUpdate> resultIsUpdates, List<RaldalinUpOutOrder> RaldalinUpOutOrders, List<UploadOutStock> defaultList, List<RaldalinUploadStockOutDetail> detailsList, List<EnumUpFilterCriteria> enumUpFilters)
        {

            // The shop id comes from the first row, so defaultList must be non-empty, which
            // GetIsUpdateErpBill ensures before calling. The database and config are loaded again
            // here for that shop.
            int shopId = defaultList[0].ShopId;            
            IDataBase db = DataBaseHelper.GetDB(shopId.ToString());
            RaldalinDal dal = new RaldalinDal();            
            RaldalinConfig cfg = dal.GetRaldalinConfig(db, shopId.ToString());
            foreach (UploadOutStock udstock in defaultList)
            {
                // Every index row must have lines matching both id and type; otherwise the whole
                // check stops with an exception naming the bill.
                List<RaldalinUploadStockOutDetail> detailsOutStocks = detailsList.Where(p => p.ErpOrderId == udstock.ErpOrderId && p.ErpOrderType == udstock.ErpOrderType).ToList();
                if (detailsOutStocks == null || !detailsOutStocks.Any())
                {
                    throw new WMSException((int)WMSErrorCode.获取单据明细出错, "[" + udstock.ErpOrderNo + "]单据为找到明细数据");
                }
                udstock.Detail = new List<RaldalinUploadStockOutDetail>();
                udstock.Detail.AddRange(detailsOutStocks);

                // The uploaded order is matched by ErpOrderNo, and its stored OriginalInfo is
                // parsed back into an index row with lines for comparison.
                RaldalinUpOutOrder currOrder = RaldalinUpOutOrders.Where(p => p.ErpOrderNo == udstock.ErpOrderNo).FirstOrDefault();
                UploadOutStock updateInfo = currOrder.OriginalInfo.ParseFormJson<UploadOutStock>();
                ResultIsUpdate currIsUpd = resultIsUpdates.Where(p => p.erpBillNo == udstock.ErpOrderNo).FirstOrDefault();
                // With no filter criteria, the bill is rebuilt through GetUpOutOrder from the
                // current row and lines alone. The MD5 of its OriginalInfo is then compared with
                // the stored DataVersion, and a differing hash marks the bill changed and records
                // the new hash. If the rebuild is skipped, for example because of a quantity
                // mismatch, the empty result raises an error.
                if (enumUpFilters == null || enumUpFilters.Count == 0)
                {
                    QueryPageParam queryPageParam = new QueryPageParam
                    {
                        shopId = updateInfo.ShopId,
                        pageIndex = 1,
                        pageSize = 10,
                        cfg = cfg,
                    };
                    List<RaldalinUpOutOrder> UpOutOrders = GetUpOutOrder(db, queryPageParam, cfg.UpOrderBillConfig, new List<UploadOutStock>() { udstock }, udstock.Detail,
                        new List<string>() { udstock.ErpOrderType });
                    if (UpOutOrders == null || UpOutOrders.Count == 0)
                    {
                        throw new WMSException((int)WMSErrorCode.获取单据明细出错, "获取[" + udstock.ErpOrderNo + "]单据数据错误");
                    }
                    string newMd5 = global::RALDALIN.Client.Infrastructure.SignHelper.GetMD5(UpOutOrders[0].OriginalInfo);
                    if (newMd5 != currOrder.DataVersion)
                    {
                        currIsUpd.orderChanged = EnumErpOrderStatus.订单信息发生变化.ToString();
                        currIsUpd.dataVersion = newMd5;
                    }
                    continue;
                }
                // With the product-quantity criterion, a different line count marks the bill
                // changed and skips the per-line comparison.
                if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.商品数量).Any())
                {
                    if (udstock.Detail.Count != updateInfo.Detail.Count)
                    {
                        currIsUpd.orderChanged = EnumErpOrderStatus.订单信息发生变化.ToString();
                        continue;
                    }
                }
                // Each current line is matched to a stored line by ErpDetailId, ErpProductId and
                // ProductSku_Id. An unmatched line marks the bill changed; a matched pair is
                // passed to FilterDetail with the criteria.
                foreach (var detail in udstock.Detail)
                {
                    var oDetail = updateInfo.Detail.Where(p => p.ErpDetailId == detail.ErpDetailId
                    && p.ErpProductId == detail.ErpProductId && p.ProductSku_Id == detail.ProductSku_Id).FirstOrDefault();
                    if (oDetail == null)
                    {
                        currIsUpd.orderChanged = EnumErpOrderStatus.订单信息发生变化.ToString();
                        continue;
                    }
                    FilterDetail(currIsUpd, detail, oDetail, enumUpFilters);
                }
            }
        }

        /// <summary>
        /// 查询索引
        /// </summary>
        /// <param name="raldalinUpOutOrders"></param>
        /// <returns></returns>
        public override List<UploadOutStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders)
        {
            // The distinct order numbers are turned into a single parameter value by
            // ToJoinSqlString, so one procedure call covers all uploaded orders.
            List<UploadOutStock> defaultList = new List<UploadOutStock>();
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderNo", raldalinUpOutOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
            DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_GetOutBillIndex");
            if (dt != null && dt.Rows.Count > 0)
            {
                defaultList.AddRange(dt.ToEntitiyList<UploadOutStock>());
            }
            return defaultList;
        }

        /// <summary>
        /// 获取单据明细
        /// </summary>
        /// <param name="orderIds"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockOutDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            // This calls the same detail procedure and passes the ids in the same quoted,
            // comma-joined form as GetBillDetail, but reads the result from the first table of a
            // DataSet. It returns an empty list when no rows come back.
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderCode", orderType);
            db.AddInParam("orderIds", "'" + string.Join(",", orderIds) + "'");
            DataSet ds = db.GetDataSetByProc("RALDALIN_Upload_OutOrderDetail");
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0]?.ToEntitiyList<RaldalinUploadStockOutDetail>();
            }
            return new List<RaldalinUploadStockOutDetail>();
        }


        /// <summary>
        /// 获取作废单据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="bgeinTime"></param>
        /// <param name="erpBillCode"></param>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        public override List<RaldalinUpOutOrder> GetCancelBill(IDataBase db, int shopId, DateTime bgeinTime, string erpBillCode = "", string erpBillType = "")
        {
            // Only upload bill configs of the Order type with the flag argument 1 are used; when
            // there are none, an empty list is returned.
            List<RaldalinUpOutOrder> cancels = new List<RaldalinUpOutOrder>();
            var configs = FactoryQCTDB.GetRaldalinDal(shopId).GetRaldalinUpOrderBillConfig(db, shopId, (int)EnumUploadOutType.Order, 1);
            if (configs == null || configs.Count == 0)
            {
                return cancels;
            }
            IWMS wms = SyncFactory.GetWMS(shopId.ToString());
            foreach (RaldalinUpOrderBillConfig item in configs)
            {
                ErpTableInfo tableInfo = wms.GetErpTableNameInfo(item.OrderCode);
                // Each config's ERP table info comes from the WMS implementation, and types
                // without an index table name are skipped.
                if (tableInfo == null || tableInfo.TableIndexName.IsNullOrEmpty()) { continue; }
                db.AddInParam("tableName", tableInfo.TableIndexName);
                db.AddInParam("shopId", shopId);
                // The begin time is cut to midnight of its day, so the whole starting day is
                // included.
                db.AddInParam("bgeinTime", bgeinTime.ToString("yyyy-MM-dd") + " 00:00:00");
                db.AddInParam("orderType", (int)EnumUploadOutType.Order);
                // The config's order code is converted by the helper before it is passed as the
                // ERP order type.
                db.AddInParam("erpOrderType", OrderFZDRPHelper.UploadBillCode(item.OrderCode));
                DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_CanceOrder");
                if (dt != null && dt.Rows.Count != 0)
                {
                    cancels.AddRange(dt.ToEntitiyList<RaldalinUpOutOrder>());
                }
            }
            return cancels;
        }
    }
}
