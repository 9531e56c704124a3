/*
 * Builds one page of ERP orders for upload. A stored procedure returns the order index rows and,
 * in a second result set, the total row count; the redo variant runs when isRedo is set. Detail
 * lines are fetched with one procedure call per distinct order type and joined back to their
 * orders by ErpOrderId. Each order that has details is then copied into a RaldalinExtractOrder,
 * with its mapped type, state and JSON snapshot. Database parameters are added again before each
 * procedure call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Data.SqlClient;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.Base
{
    public class ExtractOrder : IExtractOrder
    {
    

        
        public override bool isSupportCheckBillChange
        {
            get { return true; }
        }

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            string orderNo, startTime, endTime;
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out startTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", startTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            DataSet dsOrderIndex = db.GetDataSetByProc(pageParam.isRedo?"RALDALIN_Extract_OrderIndexList_redo":"RALDALIN_Extract_OrderIndexList");
            // With no index rows, the page comes back with empty data and rowCount and pageCount
            // at 0.
            if (dsOrderIndex == null || dsOrderIndex.Tables == null || dsOrderIndex.Tables[0].Rows.Count == 0)
                return result;

            var uploadOrderList =  dsOrderIndex.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // Detail queries are grouped by the raw type code, so index rows of types A, A and B
            // cost two detail procedure calls, not three.
            var orderTypes = uploadOrderList.Select(p => p.OrderTypeCode).Distinct();
            var uploadOrderItemList = new List<RaldalinUploadExtractOrderItem>();
            foreach (var item in orderTypes)
            {
                var erpchBillNos = uploadOrderList.Where(p => p.OrderTypeCode == item)?.Select(p => p.ErpOrderId).Distinct();
                if (erpchBillNos == null || erpchBillNos.Count() == 0)
                    continue;

                db.AddInParam("shopId", pageParam.shopId);
                db.AddInParam("orderType", item);
                // The order IDs of one type go to the procedure as one joined string.
                db.AddInParam("orderIds", erpchBillNos.ToJoinSqlString());
                var dtOrderItemResult = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");
               
                if (dtOrderItemResult == null || dtOrderItemResult.Rows.Count == 0)
                    continue;

                uploadOrderItemList.AddRange(dtOrderItemResult?.ToEntitiyList<RaldalinUploadExtractOrderItem>());
            }

            var queryOrderList = new List<RaldalinExtractOrder>();
            var sOrderTypeCode = "";
            // The raw OrderTypeCode is still needed up to this point for the per-type detail
            // queries, so it is only remapped inside this loop.
            foreach (var queryOrder in uploadOrderList)
            {
                var queryOrderItemList = uploadOrderItemList.Where(p => p.ErpOrderId == queryOrder.ErpOrderId).ToList();
                // Orders with no matching detail lines are dropped from the page, although
                // rowCount still comes from the index procedure.
                if (queryOrderItemList == null || !queryOrderItemList.Any())
                    continue;

                queryOrder.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                queryOrder.OrderDetail.AddRange(queryOrderItemList);

                sOrderTypeCode = queryOrder.OrderTypeCode;
                // The raw code is saved first because both the code and the name are mapped from
                // it, and the first call overwrites the field.
                queryOrder.OrderTypeCode = IxsaVanOrderIndexHelper.UpOrderCode(sOrderTypeCode);
                queryOrder.OrderType = IxsaVanOrderIndexHelper.UpOrderName(sOrderTypeCode);
                var RaldalinExtractOrder = queryOrder.Copy<RaldalinExtractOrder>();
                RaldalinExtractOrder.ShopId = pageParam.shopId;
                RaldalinExtractOrder.OrderState = queryOrder.RedWord;

                // OrderItems is the sum of the detail quantities, so lines with Qty 2 and 3 give
                // 5.
                queryOrder.OrderItems = queryOrder.OrderDetail.Sum(p => p.Qty);
                //队友的筛选商家仓库功能导出后客户端excel的仓库赋值程序有误，单据的仓库不为空但采购入库，其他入库，采购退货，其他出库，盘空入库，盘空出库单据的明细仓库为空
                if (queryOrder.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                {
                    // First() cannot fail here because an order with no details was skipped above.
                    var upLoadOrderItem = queryOrder.OrderDetail.First();// api 是将OrderDetail赋值给 OrderItems
                    queryOrder.WarehouseId = upLoadOrderItem.WarehouseId;
                    queryOrder.WarehouseNo = upLoadOrderItem.WarehouseNo;
                    queryOrder.WarehouseName = upLoadOrderItem.WarehouseName;
                }
                // The snapshot is serialized after the warehouse fallback, so the JSON carries the
                // filled warehouse and the OrderItems total.
                RaldalinExtractOrder.OriginalInfo = queryOrder.GetJsonByObj();
                RaldalinExtractOrder.UploadExtractOrder = queryOrder;
                queryOrderList.Add(RaldalinExtractOrder);
            }

            result.data = queryOrderList;
            // The total row count is the first cell of the second result table, and 0 when that
            // cell is null.
            result.rowCount = dsOrderIndex.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }
    }
}
