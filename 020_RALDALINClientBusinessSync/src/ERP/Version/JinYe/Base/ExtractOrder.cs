/*
 * Builds one page of sales orders for a shop from two stored procedures in raldalin_sys_data. The
 * first returns a page of order headers plus the total row count. The second returns the lines for
 * the distinct ERP order numbers on that page. Headers are matched to lines by ErpOrderId and
 * copied into RaldalinExtractOrder records carrying the shop id, defaults and a JSON snapshot.
 * Parameters are added to db before each procedure call, and dbName and shopId are added again for
 * the detail call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JinYe.Base
{
    public class ExtractOrder : IExtractOrder
    {
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // This empty page, with no data and zero counts, is what comes back when no headers or
            // no lines are found.
            var pageResult = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0,
            };

            string orderNo = null, beginTime = null, endTime = null;
            // The ERP database name is read from per-shop settings keyed by the shop id.
            var dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            // A filter key that is missing leaves its variable null, and null is passed to the
            // procedure.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize); 
            // When isRedo is set, the _redo variant of the procedure is used.
            var ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }

            //获取列表
            var orders = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // Each ERP order number is sent once, joined into a single string by ToJoinSqlString.
            var erpOrderNos = orders.Select(p => p.ErpOrderNo).Distinct();
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNos", erpOrderNos.ToJoinSqlString());
            var details = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            if (details == null || details.Rows.Count == 0)
            {
                return pageResult;
            }

            var items = details.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            var ercOrders = new List<RaldalinExtractOrder>();
            //组装列表
            foreach (var item in orders)
            {
                // A header with no matching lines is left out of the page data, though the total
                // row count still includes it.
                var orderItems = items.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (orderItems != null && orderItems.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(orderItems);
                    // OrderDetail is filled before the copy so that the header and its lines
                    // travel together.
                    var erpOrder = item.Copy<RaldalinExtractOrder>();
                    erpOrder.ShopId = pageParam.shopId;
                    if (string.IsNullOrEmpty(erpOrder.OrderType))
                    {
                        // An empty order type defaults to this sales-order label.
                        erpOrder.OrderType = "销售单";
                    }
                    // The order state comes straight from the header's RedWord value.
                    erpOrder.OrderState = item.RedWord;
                    // OrderItems is the total quantity over all lines; for example, lines with Qty
                    // 2 and 3 give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    erpOrder.UploadExtractOrder = item;
                    // A header whose warehouse id is empty or 0 takes its warehouse from the first
                    // line.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                    {
                        var firstItem = item.OrderDetail.First();
                        item.WarehouseId = firstItem.WarehouseId;
                        item.WarehouseNo = firstItem.WarehouseNo;
                        item.WarehouseName = firstItem.WarehouseName;
                    }
                    // The snapshot is taken after the defaults and the warehouse fill-in, so it
                    // includes them and the lines.
                    erpOrder.OriginalInfo = ObjectExtensions.GetJsonByObj(item);
                    ercOrders.Add(erpOrder);
                }
            }
            pageResult.data = ercOrders;
            // The total comes from the first cell of the second table, with null read as 0, and
            // pageHelper derives the page count from it.
            pageResult.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
        }

        /// <summary>
        /// Writes the message as an Info log entry under a fixed caption.
        /// </summary>
        void writelog(string msg)
        {
            var Logger = LogHelper.GetLogger();
            Logger.Caption = "测试日志";
            Logger.Content.AppendNewLine(msg);
            Logger.WriteLog(LogType.Info);
        }
    }
}
