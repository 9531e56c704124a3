/*
 * Builds pages of ERP sales orders for extraction and finds ERP orders deleted within a recent
 * window. GetSalesWarehousingReceiptList calls a stored procedure that returns one page of order
 * headers plus a total count. It then calls a second procedure for the detail lines of those
 * orders and joins the two by ErpOrderId into RaldalinExtractOrder objects. GetDeleteOrderInfo
 * calls a procedure in the database that FactoryQCTDB names for the shop, over a window that
 * starts 80 days back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractOrder
    {

        /// <summary>
        /// When either query comes back empty, the method returns a page with pageSize set, zero
        /// counts and no data.
        /// </summary>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            var pageResult = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            string orderNo;
            string BeginTime;
            string EndTime;
            // The ERP database name comes from the per-shop setting dbname, keyed by the shop ID;
            // a filter that is missing from dicWhere leaves its variable null.
            var ERPdbname = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);
            
            db.AddInParam("dbName", ERPdbname);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", BeginTime);
            db.AddInParam("endTime", EndTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            
            // isRedo selects the _redo variant of the index procedure, and both variants get the
            // same parameters; the first table holds the headers and the second holds the total
            // row count that is read below.
            DataSet dt = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");

            if (dt == null || dt.Tables == null || dt.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }

            var orderIndexs = dt.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            //该门店，只取qtyShipped大于的单据明细
            var orderNos = orderIndexs.Select(p => p.ErpOrderId).Distinct();
            // dbName and shopId are added again for the detail procedure, together with the
            // distinct order numbers joined by ToJoinSqlString.
            db.AddInParam("dbName", ERPdbname);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNos", orderNos.ToJoinSqlString());
            DataTable dtitem = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            // If no detail lines come back, the whole page is returned empty even though headers
            // were found.
            if (dtitem == null || dtitem.Rows.Count == 0)
            {
                return pageResult;
            }
            var Items = dtitem.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            var orders = new List<RaldalinExtractOrder>();
            foreach (var item in orderIndexs)
            {

                // Each header is matched to its detail lines by ErpOrderId; headers with no lines
                // are left out, so data can hold fewer orders than the header page.
                var mOrderDetail = Items.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (mOrderDetail != null && mOrderDetail.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(mOrderDetail);

                    var order = item.Copy<RaldalinExtractOrder>();
                    order.ShopId = pageParam.shopId;
                    // OrderState is filled from the header's RedWord value.
                    order.OrderState = item.RedWord;
                    // OrderItems is the total quantity of the lines; for example, lines with Qty 2
                    // and 3 give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // A header without a WarehouseId takes the warehouse ID, number and name from
                    // its first detail line.
                    if (string.IsNullOrEmpty(item.WarehouseId))
                    {
                        var items = item.OrderDetail.First();
                        item.WarehouseId = items.WarehouseId;
                        item.WarehouseNo = items.WarehouseNo;
                        item.WarehouseName = items.WarehouseName;
                    }
                    // OriginalInfo holds the header as JSON, taken after the details, the item
                    // total and the warehouse fields have been filled in.
                    order.OriginalInfo = item.GetJsonByObj();
                    order.UploadExtractOrder = item;
                    orders.Add(order);
                }
            };
            pageResult.data = orders;
            // The total comes from the first cell of the second result table, and the page count
            // is derived from that total and pageSize.
            pageResult.rowCount = dt.Tables[1].Rows[0][0].ToInt32IfNull();
            pageResult.pageCount = global::RALDALIN.Client.Infrastructure.pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
           
        }





        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            // The window starts 80 days before the current local date, formatted as yyyy-MM-dd,
            // and ends at endTime from dicWhere.
            var beginTime = DateTime.Now.AddDays(-80).ToString("yyyy-MM-dd");
            string endTime;
            pageParam.dicWhere.TryGetValue("endTime", out endTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            var ERPInfo = FactoryQCTDB.GetDBSpaceName(pageParam.shopId.ToString());
            var ERPDBName = ERPInfo.QCTDBFullName;
            // dbName is passed only when IsCreateRALDALINDataBase is set, while the procedure name
            // is always prefixed with QCTDBFullName.
            if (ERPInfo.IsCreateRALDALINDataBase)
            {
                db.AddInParam("dbName", ERPInfo.ERPDBName);
            }
            var dt = db.GetDataTableByProc(ERPDBName + "RALDALIN_Extract_GetDeleteErpOrders");
            return dt.ToList<RaldalinExtractDeleteOrderInfo>(false);
        }
    }


}
