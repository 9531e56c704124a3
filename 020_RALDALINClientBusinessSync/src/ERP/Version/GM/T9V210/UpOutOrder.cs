/*
 * Reads a shop's outbound ERP bills through stored procedures and builds upload orders from them,
 * enriched with original-order data, custom fields and serial numbers. GetBillIndex pages the bill
 * index and GetBillDetail fetches detail lines for one order type. GetUpOutOrder then joins each
 * index row to its details and copies it into an upload order. A second path, GetIsUpdateErpBill,
 * re-reads ERP index rows through GetErpBillIndex, keeps the changed bills, fetches their details
 * by draft status through GetErpBillDetail and hands everything to the comparison helpers.
 * Parameters are added to the shared IDataBase right before each procedure call.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210
{
    public class UpOutOrder : IUpOutOrder
    {
        /// <summary>
        /// rowCount is 0 on an empty result; otherwise it comes from the procedure's second result
        /// table, or from this page's row count when only one table is returned.
        /// </summary>
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            var lists = new List<UploadOutStock>();
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNo", pageParam.keyword);
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            var ds = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
            // An empty result returns an empty list and leaves rowCount at 0.
            if (ds == null || ds.Tables==null || ds.Tables[0].Rows.Count == 0)
            {
                return lists;
            }
            lists = ds.Tables[0].ToEntitiyList<UploadOutStock>();
            // With two tables the first cell of the second table is the total, e.g. a page of 20
            // rows with 135 in that cell gives rowCount 135; with one table rowCount would be 20.
            rowCount = ds.Tables.Count==1? lists.Count: ds.Tables[1].Rows[0][0].ToInt32IfNull();
            return lists;
        }
        /// <summary>
        /// 获取单据明细
        /// </summary>
        /// <param name="billIndexList"></param>
        /// <returns></returns>
        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam
            , List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            // i numbers the batches of 50 order IDs, starting at 1 so batch i skips (i-1)*50 IDs.
            int i = 1, pageSize = 50;
            var result = new List<RaldalinUploadStockOutDetail>();
            
            // Only the first config whose OrderCode matches the type is used; with no match no
            // details are read at all.
            var queryConfig = listConfig.Where(p=>p.OrderCode == orderType).FirstOrDefault();
            if (queryConfig == null)
                return result;

            // IDs are de-duplicated so each order is queried in exactly one batch.
            var orderIds = billIndexList?.Where(p=>p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId)?.Distinct()?.ToList();
            if (orderIds == null || orderIds.Count() == 0)
                return result;
            // orderIds never shrinks, so the outer loop ends through the break when a batch is
            // empty; e.g. 120 IDs give batches of 50, 50 and 20, and the fourth Skip(150) yields
            // nothing.
            do
            {
                var currentIDs = orderIds.Skip((i - 1) * pageSize)?.Take(pageSize)?.ToList();
                if (currentIDs == null || currentIDs.Count() == 0)
                {
                    break;
                }
                i++;
                // Detail paging restarts at page 1 for every batch of IDs.
                var pageIndex = 1;
                while (true)
                {
                    db.AddInParam("shopId", pageParam.shopId);
                    db.AddInParam("orderIds",  currentIDs.ToJoinSqlString());
                    db.AddInParam("orderType", orderType);
                    db.AddInParam("pageIndex", pageIndex);
                    // Each batch reads pages of up to 1000 detail rows until a page comes back short.
                    db.AddInParam("pageSize", 1000);
                    // draft is 1 only when the config's OrderStatus is "1"; every other status
                    // value is sent as 2.
                    db.AddInParam("draft", (queryConfig.OrderStatus == "1" ? 1 : 2));
                    DataTable detailDt = db.GetDataTableByProc("RALDALIN_Upload_OutOrderDetail");
                    if (detailDt == null || detailDt.Rows.Count == 0)
                    {
                        break;
                    }
                    result.AddRange(detailDt.ToEntitiyList<RaldalinUploadStockOutDetail>());
                    // A full page of 1000 rows means more may follow, so an exact multiple of 1000
                    // costs one extra call that returns no rows.
                    if (detailDt.Rows.Count < 1000)
                    {
                        break;
                    }
                    pageIndex++;
                }
            } while (orderIds != null && orderIds.Count > 0);
            return result;
        }

        /// <summary>
        /// 组装订单
        /// </summary>
        public override List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, List<RaldalinUploadStockOutDetail> detailsList,List<string> erpOrderType)
        {
            // Matches each index row to its details, fills defaults and upload settings on the
            // index row, and returns one upload order per index row that has at least one detail.
            var result = new List<RaldalinUpOutOrder>();

            #region 一些后面会用到的列表
            List<string> raldalinErpOrderNos = new List<string>();//仓储付号码
            List<string> erpOrderNos = new List<string>();//ERP单号码

            // Distinct order numbers let original orders and custom fields be read once in bulk
            // instead of per bill.
            var billNos = billIndexList.Select(p=>p.RaldalinErpOrderNo).Distinct();
            raldalinErpOrderNos.AddRange(billNos.ToList());
            billNos = billIndexList.Select(p=>p.ErpOrderNo).Distinct();
            erpOrderNos.AddRange(billNos.ToList());

            #region 获取原始单据信息
            var shop = pageParam.cfg;
            // The order implementation is chosen by the shop ID through SyncFactory.
            var orderObj = SyncFactory.GetOrder(shop.shopID.ToString());
            List<RaldalinNewOrder> shopOriginalOutOrder = orderObj.GetShopOriginalOutOrder(db, raldalinErpOrderNos);
            DataTable customFields = orderObj.GetErpOrderCustomFields(db, erpOrderNos);
            #endregion
            #endregion

            string orderType = string.Empty;
            foreach (UploadOutStock item in billIndexList)
            {
                // Matching on both ID and type keeps details of another type with the same ID out;
                // bills with no details are skipped and yield no upload order.
                var details = detailsList.Where(p=>p.ErpOrderId==item.ErpOrderId && p.ErpOrderType==item.ErpOrderType)?.ToList();
                if (details == null || details.Count == 0 )
                {
                    continue;
                }
                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(details);
                if (string.IsNullOrEmpty(item.ErpOrderTypeName))
                {
                    item.ErpOrderTypeName = "出库类单据";
                }
                // OrderItems is the total quantity across details, not the number of lines; e.g.
                // lines of 3 and 2 give 5.
                item.OrderItems = item.Detail.Sum(p => p.Qty);
                // When the index row has no warehouse number, the first detail's warehouse fills
                // both sets of warehouse fields.
                if (item.WarehouseNo.StringIsNullOrEmpty())
                {
                    var detail = item.Detail.First();
                    item.WarehouseId = detail.WarehouseId;
                    item.WarehouseNo = detail.WarehouseNo;
                    item.WarehouseName = detail.WarehouseName;
                    item.Warehouse_Id = detail.Warehouse_Id;
                    item.Warehouse_No = detail.Warehouse_No;
                    item.Warehouse_Name = detail.Warehouse_Name;
                }
                // Changes made to item after this point by SetUplodOrder and ProcessSerialNo reach
                // the upload order through OriginalInfo below.
                RaldalinUpOutOrder uploadOut = item.Copy<RaldalinUpOutOrder>();
                #region 设置上传信息

                // newOrder is null when no original order has this number, and is passed on as
                // null.
                RaldalinNewOrder newOrder = shopOriginalOutOrder.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);

                // Only configs of the out order type whose code matches the bill's ERP type are
                // considered.
                RaldalinUpOrderBillConfig orderBillConfig = listConfig.Find(p => p.OrderType == (int)UpOrderTypeEnum.@out && p.OrderCode == item.ErpOrderType);

                DataRow customOrderField = null;
                if (customFields != null && customFields.Rows.Count > 0)
                {
                    // Picks the custom-field row whose number column equals the bill's ERP number,
                    // or null when there is none.
                    customOrderField=customFields.Select("number='" + item.ErpOrderNo + "'").FirstOrDefault();
                }
                this.SetUplodOrder(shop,item,newOrder, orderBillConfig, customOrderField);
                #endregion

                // Serial numbers are filled into the details before the bill is serialized, so
                // they are part of OriginalInfo.
                ProcessSerialNo(db, item, orderBillConfig);

                uploadOut.OriginalInfo = item.GetJsonByObj();
                orderType = item.ErpOrderType;

                // The upload type code and name are mapped from the ERP type through
                // GMOrderIndexHelper.
                uploadOut.ErpOrderType= GMOrderIndexHelper.UpOrderCode(orderType);
                uploadOut.ErpOrderTypeName= GMOrderIndexHelper.UpOrderName(orderType);
                // Keeps the creation date but takes the time of day from the update time; e.g.
                // creation at 08:00:00 and update at 17:30:15 give the creation date at 17:30:15.
                uploadOut.BillCreateTime = DateTime.Parse(uploadOut.BillCreateTime.ToString("yyyy-MM-dd") + " " + uploadOut.BillUpdateTime.ToString("HH:mm:ss"));
                result.Add(uploadOut);
            }
            return result;
        }

        /// <summary>
        /// Writes a debug log whose caption carries the shop ID, adding the exception trace when
        /// one is given.
        /// </summary>
        private void  writelog(string msg, int shopid, Exception ex=null)
        {
            var log = LogHelper.GetLogger();
            log.Caption = "获取自定义字段出错 shop:"+shopid;
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Debug);
        }

        #region 更新ERP单据

        /// <summary>
        /// 获取单据信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <param name="orderType"></param>
        /// <returns></returns>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            // Parameters are cleared first because this plain query takes none.
            db.ClearParam();
            // 保税出库申报单 is read from DlyNdxOrder; every other type is read from DlyNdx, limited to
            // rows with RedWord 'F'.
            string sql = "select * from DlyNdxOrder where Number in (" + list.ToJoinSqlString() + ") ";
            if (orderType != (int)EnumUpOrderType.保税出库申报单)
            {
                sql = "select * from DlyNdx where Number in (" + list.ToJoinSqlString() + ") and RedWord='F'";
            }
            return db.GetDataTable(sql);
        }
        #endregion

        /// <summary>
        /// 判断是否需要更新列表
        /// </summary>
        /// <param name="shopId">商户标识</param>
        /// <param name="raldalinUpOutOrders">单据列表</param>
        /// <returns></returns>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId,List<RaldalinUpOutOrder> raldalinUpOutOrders,List<EnumUpFilterCriteria> enumUpFilters)
        {
            // lists is filled in place by GetBllIndexIsUpdates and GetBllDetailIsUpdates; an empty
            // input or an empty ERP index returns it empty.
            List<ResultIsUpdate> lists = new List<ResultIsUpdate>();
            if (raldalinUpOutOrders == null || raldalinUpOutOrders.Count == 0)
            {
                return lists;
            }
            #region 获取单据对应的erp单据类型
            var orderIndex = GetErpBillIndex(db, shopId, raldalinUpOutOrders);
            if (orderIndex == null || orderIndex.Count == 0)
            {
                return lists;
            }
            #endregion

            #region 过滤已删除单据，获取状态有变的单据
            // Returns the bills whose details still need to be compared; those already decided go
            // into lists.
            var allBillIndex = GetBllIndexIsUpdates(lists, raldalinUpOutOrders, orderIndex, enumUpFilters);

            #endregion


            #region 获取更新单据明细数据
            if (allBillIndex != null && allBillIndex.Count > 0)
            {
                List<RaldalinUploadStockOutDetail> allOrderDetail = new List<RaldalinUploadStockOutDetail>();

                var orderTypes = allBillIndex.Select(p => p.ErpOrderType).Distinct();
                foreach (var type in orderTypes)
                {
                    // Draft "1" bills are fetched with draft "1", and Draft "2" or "0" bills with
                    // draft "2"; bills with any other Draft value get no details.
                    var query = allBillIndex.Where(p => p.ErpOrderType == type && p.Draft == "1");
                    var orderIds = query?.Select(p => p.ErpOrderId)?.Distinct()?.ToList();
                    if (orderIds != null && orderIds.Count() > 0)
                    {
                        allOrderDetail.AddRange(GetErpBillDetail(db, shopId, orderIds, type, "1"));
                    }
            
                    query = allBillIndex.Where(p => p.ErpOrderType == type && (p.Draft == "2" || p.Draft == "0"));
                    orderIds = query?.Select(p => p.ErpOrderId)?.Distinct()?.ToList();
                    if (orderIds != null && orderIds.Count() > 0)
                    {
                        allOrderDetail.AddRange(GetErpBillDetail(db, shopId, orderIds, type, "2"));
                    }
                }

                // Reaching here with bills to compare but no detail rows throws WMSException -3
                // instead of returning a partial result.
                if (allOrderDetail == null || allOrderDetail.Count == 0)
                {
                    throw new WMSException(-3, "获取单据明细出错");
                }

                GetBllDetailIsUpdates(lists, raldalinUpOutOrders, allBillIndex, allOrderDetail ,enumUpFilters);
            }
            #endregion
            return lists;
        }

        /// <summary>
        /// 获取ERP端单据索引数据
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="raldalinUpOutOrders">上传仓储订单</param>
        /// <returns></returns>
        public override List<UploadOutStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders)
        {
            // Issues up to three procedure calls, with selectType 1, 2 and 3, each only when its
            // group of bills is non-empty, and concatenates the rows.
            var orderIndex = new List<UploadOutStock>();

            //保税出库申报单
            var list = raldalinUpOutOrders.Where(p=>p.ErpOrderType.ToEnum<EnumUpOrderType>()== EnumUpOrderType.保税出库申报单).ToList();
            if (list != null && list.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", list.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 1);
                var dt = db.GetDataTableByProc("RALDALIN_Upload_GetOutBillIndex");
                if (dt != null && dt.Rows.Count > 0)
                {
                    orderIndex.AddRange(dt.ToEntitiyList<UploadOutStock>());
                }
            }

            //销售出库
            list = raldalinUpOutOrders.Where(p => p.ErpOrderType.ToEnum<EnumUpOrderType>() == EnumUpOrderType.统购单 || p.ErpOrderType.ToEnum<EnumUpOrderType>() == EnumUpOrderType.销售出库单).ToList();
            if (list != null && list.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", list.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 2);
                var dt = db.GetDataTableByProc("RALDALIN_Upload_GetOutBillIndex");
                if (dt != null && dt.Rows.Count > 0)
                {
                    orderIndex.AddRange(dt.ToEntitiyList<UploadOutStock>());
                }
            }

            //其他出库单据
            list = raldalinUpOutOrders.Where(p => p.ErpOrderType.ToEnum<EnumUpOrderType>() != EnumUpOrderType.保税出库申报单&&
               p.ErpOrderType.ToEnum<EnumUpOrderType>() != EnumUpOrderType.统购单 && p.ErpOrderType != 21.ToString()).ToList();
            if (list != null && list.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", list.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 3);
                var dt = db.GetDataTableByProc("RALDALIN_Upload_GetOutBillIndex");
                if (dt != null && dt.Rows.Count > 0)
                {
                    orderIndex.AddRange(dt.ToEntitiyList<UploadOutStock>());
                }
            }
            return orderIndex;
        }

        /// <summary>
        /// 获取ERP端单据明细数据
        /// </summary>
        /// <param name="shopId">店铺ID</param>
        /// <param name="orderIds">ERP出库单Id集合</param>
        /// <param name="orderType">单据类型</param>
        /// <param name="draft">单据状态，未审核，已审核</param>
        /// <returns></returns>
        public override List<RaldalinUploadStockOutDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            // Reads 1000-row pages until a page comes back short; pageIndex++ sends 1, then 2, and
            // so on.
            var result = new List<RaldalinUploadStockOutDetail>();
            int pageIndex = 1, pageSize = 1000, rows;
            do
            {
                // rows is reset on every pass so that an empty or missing result ends the loop.
                rows = 0;
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderIds", orderIds.ToJoinSqlString());
                db.AddInParam("orderType", orderType);
                db.AddInParam("pageIndex", pageIndex++);
                db.AddInParam("pageSize", pageSize);
                db.AddInParam("draft", draft);
                var detailDs = db.GetDataSetByProc("RALDALIN_Upload_OutOrderDetail");
                if (detailDs != null && detailDs.Tables.Count > 0 && detailDs.Tables[0].Rows.Count > 0)
                {
                    rows = detailDs.Tables[0].Rows.Count;
                    var list = detailDs.Tables[0].ToEntitiyList<RaldalinUploadStockOutDetail>();
                    list.ForEach(d => {
                        // Dates containing "1900-01-01" are replaced by empty strings.
                        d.ManufactureDate = d.ManufactureDate.Contains("1900-01-01") ? "" : d.ManufactureDate;
                        d.ValidityDate = d.ValidityDate.Contains("1900-01-01") ? "" : d.ValidityDate;
                    });
                    result.AddRange(list);
                }
            } while (rows == pageSize);
            return result;
        }

        /// <summary>
        /// 处理明细序列号
        /// </summary>
        /// <param name="uploadOut"></param>
        /// <param name="billConfig"></param>
        public virtual void ProcessSerialNo(IDataBase db, UploadOutStock uploadOut, RaldalinUpOrderBillConfig billConfig)
        {
            // Looks up serial numbers by ErpDetailId and sets each matching detail's SerialNo to
            // them joined by commas, e.g. A1 and A2 give "A1,A2". Details with no entry or an
            // empty list keep their SerialNo.
            var wms = new WMS();
            var dic = wms.GetSerialNoDic(db, uploadOut.ErpOrderId, uploadOut.ErpOrderType, billConfig);
            var detailSns = new List<string>();

            foreach (var detail in uploadOut.Detail)
            {
                // A null or empty dictionary leaves every detail unchanged.
                if (dic != null && dic.Count > 0 && dic.ContainsKey(detail.ErpDetailId))
                {
                    detailSns = dic[detail.ErpDetailId];
                    if (detailSns != null && detailSns.Count != 0)
                    {
                        detail.SerialNo = string.Join(",", detailSns);
                    }
                }
            }
        }
    }
}
