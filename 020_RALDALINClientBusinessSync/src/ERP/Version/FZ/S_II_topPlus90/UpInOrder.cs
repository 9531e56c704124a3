/*
 * Reads inbound stock bills from the ERP database through stored procedures and plain SQL, and
 * turns them into upload records for the warehouse side. GetBillIndex pages bill headers,
 * GetBillDetail fetches the lines for one order type, and GetUpInOrder joins headers with their
 * lines, fills defaults, applies bill rules and stores a JSON snapshot of each header as
 * OriginalInfo. For orders already uploaded, GetIsUpdateErpBill re-reads headers and lines, and
 * GetBllDetailIsUpdates compares them with the stored snapshot. Changes are recorded in a shared
 * ResultIsUpdate list. Each procedure call is preceded by its own AddInParam calls on the passed
 * db.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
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
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.S_II_topPlus90
{
    public class UpInOrder : IUpInOrder
    {
        public override List<UploadInStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            // rowCount stays 0 when nothing is found, so callers see an empty page with a zero
            // total.
            rowCount = 0;
            List<UploadInStock> retList = new List<UploadInStock>();
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNo", pageParam.keyword);
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            DataSet ds = db.GetDataSetByProc("RALDALIN_Upload_InOrderIndex");
            // When the first table has no rows, an empty list is returned and rowCount stays 0.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return retList;
            }

            retList = ds.Tables[0].ToEntitiyList<UploadInStock>();
            // With one table the total equals the rows on this page; with two, the second table's
            // first cell holds the total, defaulting to 0 when null. For example, a 20-row page
            // plus a second table holding 135 gives rowCount 135.
            rowCount = ds.Tables.Count == 1 ? retList.Count : ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            return retList;
        }

        public override List<RaldalinUploadStockInDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, string orderType)
        {
            List<RaldalinUploadStockInDetail> ret = new List<RaldalinUploadStockInDetail>();
            // Only the first config whose OrderCode equals orderType is used; without one, no
            // lines are fetched.
            RaldalinUpOrderBillConfig config = listConfig.Where(p => p.OrderCode == orderType).FirstOrDefault();
            if (config == null)
            {
                return ret;
            }
            // Only headers of this order type are used, and repeated ERP ids are collapsed before
            // they are sent.
            IEnumerable<string> ids = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId)?.Distinct();
            if (ids == null || ids.Count() == 0)
            {
                return ret;
            }
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderIds", ids.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            // An OrderStatus of "1" asks the procedure for draft 1; any other status, including
            // null, asks for 2.
            db.AddInParam("draft", config.OrderStatus == "1" ? 1 : 2);

            DataTable dt = db.GetDataTableByProc("RALDALIN_Upload_InOrderDetail");
            if (dt == null || dt.Rows.Count == 0)
            {
                return ret;
            }
            ret = dt.ToEntitiyList<RaldalinUploadStockInDetail>();
            return ret;
        }

        public override List<RaldalinUpInOrder> GetUpInOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadInStock> billIndexList, List<RaldalinUploadStockInDetail> detailsList, List<string> erpOrderType)
        {
            List<RaldalinUpInOrder> retList = new List<RaldalinUpInOrder>();
            List<String> erpBillNos = new List<String>();
            List<String> erpBillIds = new List<String>();
            // Distinct bill numbers and ids across all headers let original orders and custom
            // fields be loaded in one batch each instead of per bill.
            IEnumerable<String> erpBillNoIEnums = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            erpBillNos.AddRange(erpBillNoIEnums.ToList());
            erpBillNoIEnums = billIndexList.Select(p => p.ErpOrderId).Distinct();
            erpBillIds.AddRange(erpBillNoIEnums.ToList());
            var config = pageParam.cfg;
            // The ERP order implementation is chosen by the shop ID in pageParam.cfg.
            var erpOrder = SyncFactory.GetOrder(config.shopID.ToString());
            List<RaldalinNewOrder> newOrderList = null;
            newOrderList = erpOrder.GetShopOriginalOutOrder(db, erpBillNos);
            DataTable customFieldList = null;
            customFieldList = erpOrder.GetErpOrderCustomFields(db, erpBillIds, erpOrderType);
            string codekey = string.Empty;
            // Each header in billIndexList is modified in place (Detail, type, warehouse), so
            // callers see these changes.
            foreach (var item in billIndexList)
            {
                // Lines must match on both id and type; a header with no lines produces no upload
                // record.
                var billDetailList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType).ToList();
                if (billDetailList != null && billDetailList.Any())
                {
                    item.Detail = new List<RaldalinUploadStockInDetail>();
                    item.Detail.AddRange(billDetailList);
                    // An empty type falls back to code "0" with a fixed inbound bill name, so the
                    // later code mapping always has a key.
                    if (string.IsNullOrEmpty(item.ErpOrderType))
                    {
                        item.ErpOrderType = "0";
                        item.ErpOrderTypeName = "入库类单据";
                    }
                    // OrderItems is the total quantity over all lines; for example, lines of 3 and
                    // 5 give 8.
                    item.OrderItems = item.Detail.Sum(p => p.Qty);
                    //根据入库单索引的仓储别如果没有，则给仓储默认第一个明细中仓储；没有填充明细中默认仓储
                    if (item.WarehouseNo.IsNullOrEmpty())
                    {
                        var first = item.Detail.First();
                        item.WarehouseId = first.WarehouseId;
                        item.WarehouseNo = first.WarehouseNo;
                        item.WarehouseName = first.WarehouseName;
                        item.Warehouse_Id = first.Warehouse_Id;
                        item.Warehouse_No = first.Warehouse_No;
                        item.Warehouse_Name = first.Warehouse_Name;
                    }
                    // The copy is taken before SetUplodOrder runs, while OriginalInfo below is
                    // serialized from item after it.
                    var upInOrder = item.Copy<RaldalinUpInOrder>();
                    //单据规则
                    RaldalinNewOrder order = newOrderList.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);
                    // The bill rule needs OrderType 1 and an OrderCode equal to the header type;
                    // it may be null.
                    RaldalinUpOrderBillConfig upOrderConfig = listConfig.Find(p => p.OrderType == 1 && p.OrderCode == item.ErpOrderType);
                    DataRow customFieldModel = null;
                    if (customFieldList != null && customFieldList.Rows.Count > 0)
                    {
                        // Single quotes are doubled so ids and types can sit inside the
                        // DataTable.Select filter, and a null becomes an empty string. The first
                        // matching row is used, or null when none matches.
                        customFieldModel = customFieldList?.Select("Vchcode='" + (item.ErpOrderId ?? string.Empty).Replace("'", "''") + "' and vchtype='" + (item.ErpOrderType ?? string.Empty).Replace("'", "''") + "'")?.FirstOrDefault();
                    }
                    SetUplodOrder(config, item, order, upOrderConfig, customFieldModel);
                    // GetBllDetailIsUpdates later deserializes this snapshot and hashes it with
                    // MD5 to detect changes.
                    upInOrder.OriginalInfo = item.GetJsonByObj();
                    codekey = item.ErpOrderType;
                    upInOrder.ErpOrderType = OrderFZHelper.UpOrderCode(codekey);
                    upInOrder.ErpOrderTypeName = OrderFZHelper.UpOrderName(codekey);
                    // The date part of BillCreateTime is kept but its time of day is taken from
                    // BillUpdateTime. For example, a create time at 00:00:00 and an update time at
                    // 14:30:05 give the create date at 14:30:05.
                    upInOrder.BillCreateTime = DateTime.Parse(upInOrder.BillCreateTime.ToString("yyyy-MM-dd") + " " + upInOrder.BillUpdateTime.ToString("HH:mm:ss"));
                    retList.Add(upInOrder);
                }
            }
            return retList;
        }

        public override DataTable GetErpBill(IDataBase db, List<String> list, int orderType)
        {
            // Parameters are cleared because this method runs plain SQL, not a procedure.
            db.ClearParam();
            string sql = "select * from DlyNdxOrder where Number in (" + list.ToJoinSqlString() + ")";
            // Order type 150 reads DlyNdxOrder; any other type reads DlyNdx, limited to rows with
            // RedWord 'F'.
            if (orderType != 150)
            {
                sql = "select * from DlyNdx where Number in (" + list.ToJoinSqlString() + ") and RedWord='F'";
            }
            return db.GetDataTable(sql);
        }

        //更新时用
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders, List<EnumUpFilterCriteria> enumUpFilters)
        {
            // This list is filled by GetBllIndexIsUpdates and GetBllDetailIsUpdates; it comes back
            // empty when there is nothing to check.
            var resultIsUpdates = new List<ResultIsUpdate>();
            //查询lc单据 要求单据编号
            if (raldalinUpInOrders == null || raldalinUpInOrders.Count == 0)
            {
                return resultIsUpdates;
            }
            //关联查询出主表
            var defaultList = GetErpBillIndex(db, shopId, raldalinUpInOrders);
            if (defaultList == null || defaultList.Count == 0)
            {
                return resultIsUpdates;
            }
            // The shared result list is passed in, and the headers that still need a line-level
            // check are returned.
            List<UploadInStock> resultDefaultList = GetBllIndexIsUpdates(resultIsUpdates, raldalinUpInOrders, defaultList, enumUpFilters);
            if (resultDefaultList == null || resultDefaultList.Count == 0)
            {
                return resultIsUpdates;
            }

            if (resultDefaultList != null && resultDefaultList.Count > 0)
            {
                List<RaldalinUploadStockInDetail> detailsList = new List<RaldalinUploadStockInDetail>();
                // For each type, lines are fetched in up to two batches. Headers with Draft "1"
                // use draft "1", and those with Draft "2" or "0" use draft "2". Headers with any
                // other Draft value get no lines.
                foreach (var orderType in resultDefaultList.Select(p => p.ErpOrderType).Distinct())
                {
                    //查询明细
                    var tempErpBillId = resultDefaultList.Where(p => p.ErpOrderType == orderType && p.Draft == "1")?.Select(p => p.ErpOrderId).Distinct()?.ToList();
                    if (tempErpBillId != null && tempErpBillId.Count() > 0)
                    {
                        detailsList.AddRange(GetErpBillDetail(db, shopId, tempErpBillId, orderType, "1"));
                    }
                    tempErpBillId = resultDefaultList.Where(p => p.ErpOrderType == orderType && (p.Draft == "2" || p.Draft == "0"))?.Select(p => p.ErpOrderId).Distinct()?.ToList();
                    if (tempErpBillId != null && tempErpBillId.Count() > 0)
                    {
                        detailsList.AddRange(GetErpBillDetail(db, shopId, tempErpBillId, orderType, "2"));
                    }
                }
                // If every batch returns nothing, no comparison can be made, so a WMSException
                // with code -3 is thrown.
                if (detailsList == null || detailsList.Count == 0)
                {
                    throw new WMSException(-3, $"获取单据明细出错");
                }
                GetBllDetailIsUpdates(resultIsUpdates, raldalinUpInOrders, resultDefaultList, detailsList, enumUpFilters);
            }
            return resultIsUpdates;
        }

        /// <summary>
        /// The shop comes from the first header, so defaultList must not be empty. A separate
        /// database handle and the shop configuration are loaded here so GetUpInOrder can be rerun.
        /// </summary>
        public override void GetBllDetailIsUpdates(List<ResultIsUpdate> resultIsUpdates, List<RaldalinUpInOrder> raldalinUpInOrders, List<UploadInStock> defaultList, List<RaldalinUploadStockInDetail> detailsList, List<EnumUpFilterCriteria> enumUpFilters)
        {
            int shopId = defaultList[0].ShopId;
            var db = DataBaseHelper.GetDB(shopId.ToString());
            var raldalinConfigDal = new RaldalinDal();
            RaldalinConfig config = raldalinConfigDal.GetRaldalinConfig(db, shopId.ToString());
            foreach (var item in defaultList)
            {
                var itemDetail = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType)?.ToList();
                // Every header must have lines; a header without any stops the whole check with
                // code -3.
                if (itemDetail == null || itemDetail.Any() == false)
                {
                    throw new WMSException(-3, $"[" + item.ErpOrderNo + "]单据为找到明细数据");
                }
                item.Detail = new List<RaldalinUploadStockInDetail>();
                item.Detail.AddRange(itemDetail);
                // The uploaded record is matched by ERP bill number, and its OriginalInfo JSON
                // gives the earlier header and lines.
                var curRaldalinModel = raldalinUpInOrders.Where(p => p.ErpOrderNo == item.ErpOrderNo)?.FirstOrDefault();
                var originalUploadInStock = curRaldalinModel.OriginalInfo.ParseFormJson<UploadInStock>();
                // The result entry for this bill is changed in place; it is matched by bill
                // number.
                var resultIsUpdate = resultIsUpdates.Where(p => p.erpBillNo == item.ErpOrderNo)?.FirstOrDefault();
                // With no filters, the upload record for this one header is rebuilt and the MD5 of
                // its new snapshot is compared with the stored DataVersion. On a mismatch the bill
                // is marked changed and the new version is recorded.
                if (enumUpFilters == null || enumUpFilters.Count == 0)
                {
                    //当筛选条件为空的时候
                    var upInOrderModel = GetUpInOrder(db, new QueryPageParam()
                    {
                        shopId = originalUploadInStock.ShopId,
                        pageIndex = 1,
                        pageSize = 10,
                        cfg = config
                    }, config.UpOrderBillConfig, new List<UploadInStock>() { item }, item.Detail, new List<string>() { item.ErpOrderType });
                    if (upInOrderModel == null || upInOrderModel.Count == 0)
                    {
                        throw new WMSException(-3, $"获取[" + item.ErpOrderNo + "]单据数据错误");
                    }
                    string dataversion = SignHelper.GetMD5(upInOrderModel[0].OriginalInfo);
                    if (dataversion != curRaldalinModel.DataVersion)
                    {
                        resultIsUpdate.orderChanged = EnumErpOrderStatus.WMSOrderChanged.ToString();
                        resultIsUpdate.dataVersion = dataversion;
                    }
                }
                else if (enumUpFilters.Where(p => p == EnumUpFilterCriteria.Number).Any() && item.Detail.Count != originalUploadInStock.Detail.Count)
                {
                    resultIsUpdate.orderChanged = EnumErpOrderStatus.WMSOrderChanged.ToString();
                }
                else
                {
                    foreach (var detail in item.Detail)
                    {
                        // A current line matches a snapshot line only when detail id, product id
                        // and SKU id all agree; a line with no match marks the bill as changed.
                        var originalDetail = originalUploadInStock.Detail.Where(p => p.ErpDetailId == detail.ErpDetailId && p.ErpProductId == detail.ErpProductId && p.ProductSku_Id == detail.ProductSku_Id)?.FirstOrDefault();
                        if (originalDetail == null)
                        {
                            resultIsUpdate.orderChanged = EnumErpOrderStatus.WMSOrderChanged.ToString();
                        }
                        else
                        {
                            // Matched lines are compared field by field according to the given
                            // filters.
                            FilterDetail(resultIsUpdate, detail, originalDetail, enumUpFilters);
                        }
                    }
                }
            }
        }

        #region 明细获取

        public override List<UploadInStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpInOrder> raldalinUpInOrders)
        {
            List<UploadInStock> list = new List<UploadInStock>();
            db.AddInParam("shopId", shopId);
            // Headers are looked up in one call by the distinct ERP bill numbers of the uploaded
            // orders.
            db.AddInParam("orderNo", raldalinUpInOrders.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
            DataTable dtList = db.GetDataTableByProc("RALDALIN_Upload_GetInBillIndex");
            if (dtList != null && dtList.Rows.Count > 0)
            {
                list.AddRange(dtList.ToEntitiyList<UploadInStock>());
            }
            return list;
        }

        /// <summary>
        /// 获取单据明细
        /// </summary>
        public override List<RaldalinUploadStockInDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            db.AddInParam("shopId", shopId);
            db.AddInParam("orderIds", orderIds.ToJoinSqlString());
            db.AddInParam("orderType", orderType);
            // GetIsUpdateErpBill passes draft as the string "1" or "2".
            db.AddInParam("draft", draft);
            DataSet dataSet = db.GetDataSetByProc("RALDALIN_Upload_InOrderDetail");
            // An empty list is returned when the first table has no rows, so callers can AddRange
            // the result without a null check.
            if (dataSet != null && dataSet.Tables.Count >= 0 && dataSet.Tables[0].Rows.Count > 0)
            {
                return dataSet.Tables[0]?.ToEntitiyList<RaldalinUploadStockInDetail>();
            }
            return new List<RaldalinUploadStockInDetail>();
        }
        #endregion
    }
}
