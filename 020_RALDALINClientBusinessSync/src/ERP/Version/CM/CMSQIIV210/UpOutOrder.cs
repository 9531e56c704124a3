/*
 * Reads outbound stock documents from the ERP database through stored procedures, turns them into
 * upload orders, and checks whether orders already uploaded have since changed in the ERP.
 * GetBillIndex returns one page of document headers. GetBillDetail loads the lines for one
 * document type. GetUpOutOrder combines headers and lines with original-order data, custom fields
 * and serial numbers to build each upload order. GetIsUpdateErpBill reads headers again through
 * GetErpBillIndex and lines through GetErpBillDetail, then hands both to the comparison helpers.
 * Every query adds its parameters to the shared IDataBase immediately before calling the
 * procedure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    /// <summary>
    /// CM-specific implementation of the outbound upload contract. It overrides the query and
    /// shaping steps and adds ProcessSerialNo, which is virtual so a derived class can replace it.
    /// </summary>
    public class UpOutOrder : IUpOutOrder
    {
        /// <summary>
        /// rowCount returns the total number of matching headers, not just the number on this page.
        /// </summary>
        public override List<UploadOutStock> GetBillIndex(IDataBase db, QueryPageParam pageParam, out int rowCount)
        {
            rowCount = 0;
            List<UploadOutStock> billIndexList = new List<UploadOutStock>();
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNo", pageParam.keyword);
            db.AddInParam("top", pageParam.top);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            var ds = db.GetDataSetByProc("RALDALIN_Upload_OutOrderIndex");
            // An empty first table ends the call here, so rowCount stays 0.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return billIndexList;
            }
            else
            {
                billIndexList = ds.Tables[0].ToEntitiyList<UploadOutStock>();
                // When the procedure returns a second table, its first cell is used as the total
                // and a non-numeric value becomes 0. With only one table, the page size stands in
                // for the total, so 20 rows on the page gives rowCount 20.
                rowCount = ds.Tables.Count == 1 ? billIndexList.Count : ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            }
            return billIndexList;
        }

        /// <summary>
        /// Returns an empty list when no config has OrderCode equal to orderType, or when no header
        /// has that ERP type. The config only controls the draft flag that is sent to the
        /// procedure.
        /// </summary>
        public override List<RaldalinUploadStockOutDetail> GetBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, string orderType)
        {
            var detailsList = new List<RaldalinUploadStockOutDetail>();

            var config = listConfig.Where(p=>p.OrderCode == orderType).FirstOrDefault();
            if (config == null)
            {
                return detailsList; 
            }    

            // Ids are made distinct so an order listed twice in the index is not queried twice.
            var _orderIds = billIndexList.Where(p => p.ErpOrderType == orderType)?.Select(p => p.ErpOrderId).Distinct().ToList();
            if (_orderIds == null || _orderIds.Count() == 0)
            {
                return detailsList;
            }
            // The name pageSize is misleading: it holds the 1-based batch number, and length holds
            // the number of ids per batch.
            var pageSize = 1;
            var length = 50;
            do
            {
                // With 120 ids, the batches cover ids 0-49, 50-99 and 100-119. The fourth pass
                // gets an empty slice and exits the loop through the break.
                var _list = _orderIds.Skip((pageSize - 1) * length).Take(length)?.ToList();
                if (_list == null || _list.Count() == 0)
                {
                    break;
                }
                // The batch counter advances before the query, so every pass through the body
                // moves on to the next batch even when a batch returns no rows.
                pageSize++;
                var pageIndex = 1;
                while (true)
                {
                    db.AddInParam("shopId", pageParam.shopId);
                    db.AddInParam("orderIds", _list.ToJoinSqlString());
                    db.AddInParam("orderType", orderType);
                    db.AddInParam("pageIndex", pageIndex);
                    // Each batch reads pages of at most 1000 detail rows until a page comes back
                    // short.
                    db.AddInParam("pageSize", 1000);
                    // An OrderStatus of "1" sends draft 1; every other value, including null,
                    // sends 2.
                    db.AddInParam("draft", config.OrderStatus == "1" ? 1 : 2);

                    var querylist = db.GetDataTableByProc("RALDALIN_Upload_OutOrderDetail");
                    if (querylist == null || querylist.Rows.Count == 0)
                    {
                        break;
                    }

                    detailsList.AddRange(querylist.ToEntitiyList<RaldalinUploadStockOutDetail>());
                    // A full page of 1000 rows means more rows may follow, so the next page index
                    // is queried. A page of 2000 rows exactly ends with an empty third page.
                    if (querylist.Rows.Count < 1000)
                    {
                        break;
                    }
                    pageIndex++;
                }
            } while (_orderIds != null && _orderIds.Count > 0);
            return detailsList;
        }

        /// <summary>
        /// Headers with no matching detail line, matched by both ErpOrderId and ErpOrderType, are
        /// skipped. The result can therefore be shorter than billIndexList.
        /// </summary>
        public override List<RaldalinUpOutOrder> GetUpOutOrder(IDataBase db, QueryPageParam pageParam, List<RaldalinUpOrderBillConfig> listConfig, List<UploadOutStock> billIndexList, List<RaldalinUploadStockOutDetail> detailsList, List<string> erpOrderType)
        {
            List<RaldalinUpOutOrder> quploadorder = new List<RaldalinUpOutOrder>();

            List<string> erpOriginalNos = new List<string>();
            List<string> erpOrderNos = new List<string>();
            List<string> erpOrderIds = new List<string>();

            // 这个是原始单号
            var uploadOutOrderIndex = billIndexList.Select(p => p.RaldalinErpOrderNo).Distinct();
            erpOriginalNos.AddRange(uploadOutOrderIndex.ToList());

            // 这个是我们拼接后的单号
            var uploadOutOrderIndexNos = billIndexList.Select(p => p.ErpOrderNo).Distinct();
            erpOrderNos.AddRange(uploadOutOrderIndexNos.ToList());

            // 获取订单Id
            var uploadOutOrderIndexIds = billIndexList.Select(p => p.ErpOrderId).Distinct();
            erpOrderIds.AddRange(uploadOutOrderIndexIds.ToList());

            var cfg = pageParam.cfg;

            // 获取ERP的原始单据ID与QCT单号（根据ERP的原始单据的单号查询）
            var IOrder = SyncFactory.GetOrder(cfg.shopID.ToString());
            // The order implementation is picked by the shop id from the page config. Original
            // orders are looked up by RaldalinErpOrderNo; custom fields are looked up by ERP
            // number and id.
            var orderList = IOrder.GetShopOriginalOutOrder(db, erpOriginalNos);

            var orderCustomFields = IOrder.GetErpOrderCustomFields(db, erpOrderNos, erpOrderIds);

            var orderTypeTemp = string.Empty;
            foreach (var item in billIndexList)
            {
                // A line must match both id and type, because the same id can appear under
                // different document types.
                var details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderType == item.ErpOrderType)?.ToList();
                if (details == null || details.Count == 0)
                {
                    continue;
                }

                item.Detail = new List<RaldalinUploadStockOutDetail>();
                item.Detail.AddRange(details);
                // A default type name is set only when the header has none.
                if (string.IsNullOrEmpty(item.ErpOrderTypeName))
                {
                    item.ErpOrderTypeName = "出库类单据";
                }
                // OrderItems is the total Qty of all matched lines, not the number of lines.
                item.OrderItems = item.Detail.Sum(p => p.Qty);

                // When the header has no warehouse number, both warehouse field sets are filled
                // from the first matched line. The line list is known to be non-empty at this
                // point.
                if (item.WarehouseNo.IsNullOrEmpty())
                {
                    var df = item.Detail.First();
                    item.WarehouseId = df.WarehouseId;
                    item.WarehouseNo = df.WarehouseNo;
                    item.WarehouseName = df.WarehouseName;

                    item.Warehouse_Id = df.Warehouse_Id;
                    item.Warehouse_No = df.Warehouse_No;
                    item.Warehouse_Name = df.Warehouse_Name;
                }

                // The upload order is created from item before SetUplodOrder and ProcessSerialNo
                // change item.
                var o = item.Copy<RaldalinUpOutOrder>();

                // List.Find returns null when nothing matches. Both upload and billConfig can
                // therefore reach SetUplodOrder as null.
                var upload = orderList.Find(p => p.ErpOrderNo == item.RaldalinErpOrderNo);
                var billConfig = listConfig.Find(p => p.OrderType == 2 && p.OrderCode == item.ErpOrderType);

                DataRow orderCustFieldsRow = null;
                if (orderCustomFields != null && orderCustomFields.Rows.Count > 0)
                {
                    // The row is picked with a DataTable filter on the number column, using the
                    // header's ERP order number. It stays null when there are no custom fields or
                    // no row matches.
                    orderCustFieldsRow = orderCustomFields.Select("number='" + item.ErpOrderNo + "'").FirstOrDefault();
                }

                // 处理上传单据数据
                SetUplodOrder(cfg, item, upload, billConfig, orderCustFieldsRow);

                // 处理序列号
                ProcessSerialNo(db, item, billConfig);

                // OriginalInfo stores the JSON of item after the upload data and serial numbers
                // have been applied.
                o.OriginalInfo = item.GetJsonByObj();
                orderTypeTemp = item.ErpOrderType;
                // The ERP type code is mapped to the upload code and name through
                // CMOrderIndexHelper.
                o.ErpOrderType = CMOrderIndexHelper.UpOrderCode(orderTypeTemp);
                o.ErpOrderTypeName = CMOrderIndexHelper.UpOrderName(orderTypeTemp);

                // 订单日期
                o.BillCreateTime = DateTime.Parse((o.BillCreateTime.ToString("yyyy-MM-dd")) + " " + o.BillUpdateTime.ToString("HH:mm:ss"));
                // BillCreateTime now combines the creation day with the clock time of
                // BillUpdateTime. A creation time of 00:00:00 and an update time of 14:30:00 give
                // the creation day at 14:30:00.
                quploadorder.Add(o);
            }
            return quploadorder;
        }
        /// <summary>
        /// Writes a trace-level log whose caption names the shop id. The exception trace is added
        /// only when ex is given.
        /// </summary>
        private void writelog(string msg, int shopid, Exception ex = null)
        {
            var log = LogHelper.GetLogger();
            log.Caption = "获取自定义字段出错 shop:" + shopid.ToString();
            log.Content.AppendNewLine(msg);
            if (ex != null)
            {
                log.WriteTraceLog(ex);
            }
            log.WriteLog(LogType.Trace);
        }
        /// <summary>
        /// Parameters are cleared first because this call uses inline SQL rather than procedure
        /// parameters.
        /// </summary>
        public override DataTable GetErpBill(IDataBase db, List<string> list, int orderType)
        {
            db.ClearParam();
            string sql = $@"select * from DlyNdxOrder where Number in ({list.ToJoinSqlString()})";
            // Only orderType 151 reads DlyNdxOrder. Every other type reads DlyNdx and keeps only
            // rows whose RedWord is 'F'.
            if (orderType != 151)
                sql = $@"select * from DlyNdx where Number in ({list.ToJoinSqlString()}) and RedWord='F'";

            return db.GetDataTable(sql);
        }
        /// <summary>
        /// Returns an empty list when there are no input orders, when the ERP returns no headers,
        /// or when the header comparison passes nothing on. Otherwise results is filled by both
        /// comparison helpers.
        /// </summary>
        public override List<ResultIsUpdate> GetIsUpdateErpBill(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders, List<Model.Enum.EnumUpFilterCriteria> enumUpFilters)
        {
            var results = new List<ResultIsUpdate>();
            if (raldalinUpOutOrders == null || raldalinUpOutOrders.Count == 0)
            {
                return results;
            }

            var erpOrders = GetErpBillIndex(db, shopId, raldalinUpOutOrders);
            if (erpOrders == null || erpOrders.Count == 0)
            {
                return results;
            }

            // 比对单据数据
            var uploadOutStocks = GetBllIndexIsUpdates(results, raldalinUpOutOrders, erpOrders, enumUpFilters);
            if (uploadOutStocks == null || uploadOutStocks.Count == 0)
            {
                return results;
            }

            // 比对明细数据
            if (uploadOutStocks != null && uploadOutStocks.Count > 0)
            {
                var details = new List<RaldalinUploadStockOutDetail>();
                foreach (var orderType in uploadOutStocks.Select(p => p.ErpOrderType).Distinct())
                {
                    // For each ERP type, ids with Draft "1" are read with draft "1". Ids with
                    // Draft "2" or "0" are read with draft "2". Any other Draft value is not read.
                    var drafWord = uploadOutStocks.Where(p => p.ErpOrderType == orderType && p.Draft == "1");
                    var _orderIds = drafWord?.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (_orderIds != null && _orderIds.Count() > 0)
                    {
                        details.AddRange(GetErpBillDetail(db, shopId, _orderIds, orderType, "1"));
                    }
                    var wrongWord = uploadOutStocks.Where(p => p.ErpOrderType == orderType && (p.Draft == "2" || p.Draft == "0"));
                    _orderIds = wrongWord?.Select(p => p.ErpOrderId).Distinct().ToList();
                    if (_orderIds != null && _orderIds.Count() > 0)
                    {
                        details.AddRange(GetErpBillDetail(db, shopId, _orderIds, orderType, "2"));
                    }
                }
                // If none of the lines can be read, an exception with code -3 is thrown instead of
                // reporting the orders as unchanged.
                if (details == null || details.Count == 0)
                {
                    throw new WMSException(-3, "获取单据明细出错");
                }
                GetBllDetailIsUpdates(results, raldalinUpOutOrders, uploadOutStocks, details, enumUpFilters);
            }
            return results;
        }
        /// <summary>
        /// Headers are read in up to three procedure calls, one per group, each with a selectType.
        /// Group results are added in order: retail delivery (1), retail delivery red (2), and all
        /// other types (3).
        /// </summary>
        public override List<UploadOutStock> GetErpBillIndex(IDataBase db, int shopId, List<RaldalinUpOutOrder> raldalinUpOutOrders)
        {
            var flist = new List<UploadOutStock>();
            //1.避免获取数据太多
            //2.零售出库，零售出库红冲分开
            var raldalinUpOutOrderListRetail = raldalinUpOutOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.DBCK) == EnumUpOrderType.RetailOutDelivery)?.ToList();
            // The first two groups parse ErpOrderType to the enum and fall back to DBCK when
            // parsing fails.
            if (raldalinUpOutOrderListRetail != null && raldalinUpOutOrderListRetail.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", raldalinUpOutOrderListRetail.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 1);
                var o1 = db.GetDataTableByProc("RALDALIN_Upload_GetOutBillIndex");
                if (o1 != null && o1.Rows.Count > 0)
                {
                    flist.AddRange(o1.ToEntitiyList<UploadOutStock>());
                }
            }
            var raldalinUpOutOrderListRetailRed = raldalinUpOutOrders.Where(p => p.ErpOrderType.ToEnum(EnumUpOrderType.DBCK) == EnumUpOrderType.RetailOutDeliveryRed)?.ToList();
            if (raldalinUpOutOrderListRetailRed != null && raldalinUpOutOrderListRetailRed.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", raldalinUpOutOrderListRetailRed.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 2);
                var o2 = db.GetDataTableByProc("RALDALIN_Upload_GetOutBillIndex");
                if (o2 != null && o2.Rows.Count > 0)
                {
                    flist.AddRange(o2.ToEntitiyList<UploadOutStock>());
                }
            }

            // 处理除了零售出库和红冲的单据
            var raldalinUpOutOrderList = raldalinUpOutOrders.Where(p => p.ErpOrderType != ((int)EnumUpOrderType.RetailOutDelivery).ToString() && p.ErpOrderType != ((int)EnumUpOrderType.RetailOutDeliveryRed).ToString())?.ToList();
            // This group compares the raw string with the enum's integer value. An order that
            // matches neither string lands here.
            if (raldalinUpOutOrderList != null && raldalinUpOutOrderList.Count > 0)
            {
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderNo", raldalinUpOutOrderList.Select(p => p.ErpOrderNo).Distinct().ToJoinSqlString());
                db.AddInParam("selectType", 3);
                var o3 = db.GetDataTableByProc("RALDALIN_Upload_GetOutBillIndex");
                if (o3 != null && o3.Rows.Count > 0)
                {
                    flist.AddRange(o3.ToEntitiyList<UploadOutStock>());
                }
            }

            return flist;
        }

        /// <summary>
        /// Reads every line for the given ids, type and draft flag in pages of 1000 rows.
        /// </summary>
        public override List<RaldalinUploadStockOutDetail> GetErpBillDetail(IDataBase db, int shopId, List<string> orderIds, string orderType, string draft)
        {
            var result = new List<RaldalinUploadStockOutDetail>();
            int pageIndex = 1, pageSize = 1000, rows;
            do
            {
                rows = 0;
                db.AddInParam("shopId", shopId);
                db.AddInParam("orderIds", orderIds.ToJoinSqlString());
                db.AddInParam("orderType", orderType);
                // Post-increment, so the first call sends page 1 and the next call sends page 2.
                db.AddInParam("pageIndex", pageIndex++);
                db.AddInParam("pageSize", pageSize);
                db.AddInParam("draft", draft);
                var dataset = db.GetDataSetByProc("RALDALIN_Upload_OutOrderDetail");
                // rows is reset to 0 on each pass, so an empty or missing table ends the loop.
                // Reads of 2300 rows take pages of 1000, 1000 and 300, and stop after the third.
                if (dataset != null && dataset.Tables.Count >= 0 && dataset.Tables[0].Rows.Count > 0)
                {
                    var dt = dataset.Tables[0];
                    rows = dt.Rows.Count;
                    var detailList = dt?.ToEntitiyList<RaldalinUploadStockOutDetail>();
                    detailList.ForEach(d => {
                        // A date that contains this literal is replaced with an empty string;
                        // other values are kept as they are.
                        d.ManufactureDate = d.ManufactureDate.Contains("1900-01-01") ? "" : d.ManufactureDate;
                        d.ValidityDate = d.ValidityDate.Contains("1900-01-01") ? "" : d.ValidityDate;
                    });
                    result.AddRange(detailList);
                }
            } while (rows == pageSize);
            return result;
        }

        public virtual void ProcessSerialNo(IDataBase db, UploadOutStock uploadOut, RaldalinUpOrderBillConfig billConfig)
        {
            // Serial numbers are fetched as a dictionary keyed by ERP line id for this order and
            // type.
            var serialNosDic = new WMS().GetSerialNoDic(db, uploadOut.ErpOrderId, uploadOut.ErpOrderType, billConfig);
            //处理序列号
            List<string> detailSerialNos = new List<string>();
            foreach (var detail in uploadOut.Detail)
            {
                // Lines with no key, or with an empty list, keep their existing SerialNo.
                // Otherwise the numbers are joined with commas.
                if (serialNosDic != null && serialNosDic.Count > 0 && serialNosDic.ContainsKey(detail.ErpDetailId))
                {
                    detailSerialNos = serialNosDic[detail.ErpDetailId];
                    if (detailSerialNos != null && detailSerialNos.Count > 0)
                    {
                        detail.SerialNo = string.Join(",", detailSerialNos);
                    }
                }
            }
        }
    }
}
