/*
 * Pages order documents out of a KIS database in two stored-procedure calls and reshapes them for
 * upload. GetSalesWarehousingReceiptList resolves and caches the full database name, fixes the
 * page size at 100 and hands off to GetOrderIndexList. That method reads one page of order headers
 * plus a total row count, then fetches the item rows for just those orders in a second call.
 * GetSalesOrderList maps each header's ERP type code to an upload type, attaches its items, fills
 * in missing item usage and returns one copy per order carrying the raw header as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV80
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Full database name for the shop, resolved on the first call and reused by every later
        /// call on this instance.
        /// </summary>
        private string _dbName = null;

        /// <summary>
        /// Maps the ERP's document type codes to upload types; "3001" and "3010" both map to
        /// RetailInvoiceSale, so once mapped the two cannot be told apart.
        /// </summary>
        private Dictionary<String, EnumUpOrderType> _ordertypeDic = new Dictionary<string, EnumUpOrderType>()
        {
            {"2011", EnumUpOrderType.SalesRefundReceipt },          //退货单
            {"2012", EnumUpOrderType.SalesOutReceipt },             //赠品单
            {"3001", EnumUpOrderType.RetailInvoiceSale },           // 零售单
            {"3002", EnumUpOrderType.HuiLingOutReceipt },           // 会领出库单
            {"3010", EnumUpOrderType.RetailInvoiceSale },           // 零售单
        };

        /// <summary>
        /// 获取Erp销售出入库单列表(出库)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        public override PageResult<System.Collections.Generic.List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Only the first call resolves the name, so a later call with a different shopId on
            // the same instance still uses the first shop's database name.
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = DataBaseHelper.GetFullDbName(pageParam.shopId.ToString());
            }
            // Overrides whatever page size the caller sent, so both the procedure and
            // result.pageSize use 100.
            pageParam.pageSize = 100; //固定值
            return GetOrderIndexList(db, pageParam);
        }

        /// <summary>
        /// 获取销售出入库单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Default result for an empty page: counts are zero and data stays null.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string SOrderNoWhere = null;
            string BeginTime = null;
            string EndTime = null;
            // A missing key leaves the variable null, and the time bounds are then passed to the
            // procedure as null.
            pageParam.dicWhere.TryGetValue("orderNo", out SOrderNoWhere);   //指定单号查询
            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);     //开始时间
            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);         //结束时间

            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", BeginTime);
            db.AddInParam("eTime", EndTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            // isRedo switches to the _redo variant of the list procedure; both are expected to
            // return the page rows in table 0 and the total count in table 1.
            var dataSet = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            // Header rows for this page only; their ERP order ids drive the item query below.
            var listOrder = dataSet.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // Duplicate ids are removed first, so headers A, A, B query items for A and B once
            // each.
            var erpOrderNos = listOrder.Select(p => p.ErpOrderId).Distinct();
            db.AddInParam("dbname", _dbName);
            // The distinct ids are joined into one string parameter, so a single procedure call
            // returns the items of every order on the page.
            db.AddInParam("ErpOrderNo", erpOrderNos.ToJoinSqlString());
            var dtOrderDetail = db.GetDataTableByProc($"raldalin_sys_data..RALDALIN_Extract_OrderItemList");
            // When the orders have no item rows at all, the page comes back with no orders but
            // keeps the page count, so paging goes on.
            if (dtOrderDetail == null || dtOrderDetail.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = dataSet.Tables[1].Rows[0][0].ToInt32IfNull();
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
                return result;
            }
            // Item rows for all orders on the page, matched back to their headers by ErpOrderId in
            // GetSalesOrderList.
            var listOrderDetail = dtOrderDetail.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            var listSales = GetSalesOrderList(db, pageParam.shopId, listOrder, listOrderDetail);
            result.data = listSales;
            // The total comes from table 1 and not from the number of orders built, so headers
            // dropped for lacking items do not change the paging.
            result.rowCount = dataSet.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// Builds the upload orders from headers and items; a header with no matching items is left
        /// out of the returned list.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            var result = new List<RaldalinExtractOrder>();

            var dicReplaceType = _ordertypeDic;

            foreach (var item in list)
            {
                // The indexer throws KeyNotFoundException for a code not in the map, which aborts
                // the whole page.
                var orderType = dicReplaceType[item.OrderTypeCode];
                item.OrderType = orderType.ToDescription();
                // Overwrites the ERP code with the upload enum's integer value, so from here on
                // the item no longer holds the original code.
                item.OrderTypeCode = ((int)orderType).ToString();
                var detailsItems = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (detailsItems != null && detailsItems.Any())
                {
                    // The first item's warehouse stands for the whole order.
                    var ware = detailsItems.FirstOrDefault();
                    if (ware != null)
                    {
                        item.WarehouseId = ware.WarehouseId;
                        item.WarehouseNo = ware.WarehouseNo;
                        item.WarehouseName = ware.WarehouseName;
                    }

                    foreach (var detailItem in detailsItems)
                    {
                        // Only items with UsedType 0 are filled in; non-zero values are kept. For
                        // example, a "3001" retail item gets 1 and a "2011" return item gets 2.
                        if (detailItem.UsedType == 0)
                        {
                            if (orderType == EnumUpOrderType.SalesOutReceipt || orderType == EnumUpOrderType.RetailInvoiceSale)
                            {
                                detailItem.UsedType = 1;
                            }
                            else
                            {
                                detailItem.UsedType = 2;
                            }
                        }
                    }

                    // Items are attached before the copy is taken so the copied order carries its
                    // details.
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(detailsItems);
                    var order = item.Copy<RaldalinExtractOrder>();
                    order.ShopId = shopId;
                    // The order state is taken from the header's RedWord value.
                    order.OrderState = item.RedWord;
                    // Set after the copy but before serialising, so OriginalInfo includes the
                    // total; items with Qty 2 and 3 give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    order.OriginalInfo = item.GetJsonByObj();
                    // Keeps the source header, with its item list, on the order beside its JSON
                    // form.
                    order.UploadExtractOrder = item;
                    result.Add(order);
                }
            }
            return result;
        }
    }
}
