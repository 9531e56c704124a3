/*
 * Pulls order headers page by page from a stored procedure and fetches each page's items with a
 * second procedure. Each order that has items becomes a RaldalinExtractOrder, with its type code
 * mapped through OrderTypeCodes. GetSalesWarehousingReceiptList drives the paging by calling
 * GetOrderIndexList until the reported page count is passed. GetOrderIndexList hands each page to
 * GetSalesOrderList, which merges items into orders and maps them. The page index and size live in
 * the caller's ExtractQueryPageParam, which the loop changes in place.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic; 
using RALDALIN.Client.Model;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.V82
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// （（原接单编码OrderType-原接单名称）码表，码值4）
        /// </summary>
        public Dictionary<string, EnumUpOrderType> OrderTypeCodes = new Dictionary<string, EnumUpOrderType>
        {
            {"10",EnumUpOrderType.SalesOutWord }, //销售出库单
            {"11",EnumUpOrderType.PurchaseBack }, //采购退货出库单
            {"18",EnumUpOrderType.TransferPrice },//调价单
            {"12",EnumUpOrderType.SalesOutWord }, //销售出库红字单
            {"13",EnumUpOrderType.PurchaseBack }, //采购退货出库红字单
            {"20",EnumUpOrderType.ReChangePrice },//加工单
            {"21",EnumUpOrderType.PurchaseInWord }, //采购入库单
            {"28",EnumUpOrderType.PurchaseInWord }, //采购入库红字单
            {"48",EnumUpOrderType.PurReturn},//采退单
            {"49",EnumUpOrderType.PurReturnRed},//采退红字单
            {"41",EnumUpOrderType.SalesCreate },//销售开单
            {"42",EnumUpOrderType.SalesThrowInWord },//销售换货单（销售抛单）
            {"141",EnumUpOrderType.PurReturn }
        };

        /// <summary>
        /// Gathers every page from pageParam.pageIndex onward into one result with pageCount 1 and
        /// rowCount equal to the orders collected, so orders dropped for lacking items are not
        /// counted. pageSize is forced to 100 and the caller sees pageIndex as 251 afterwards.
        /// </summary>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> list = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> returnList = new List<RaldalinExtractOrder>();

            pageParam.pageSize = 100;
            do
            {

                list = GetOrderIndexList(db, pageParam);

                // Stops on a page with no orders; a page with orders but no items keeps the page count.
                if (list == null || list.data == null || (list.data.Count <= 0 && list.pageCount <= 0))
                {
                    break;
                }
                returnList.AddRange(list.data);
                pageParam.pageIndex += 1;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= list.pageCount);


            list.data = returnList;
            list.rowCount = returnList.Count();
            list.pageCount = 1;//一次性取完，pageCount给1。
            pageParam.pageIndex = 251;
            return list;
        }

        /// <summary>
        /// Reads one page: headers come from table 0 of the redo or normal index procedure, the
        /// total row count from table 1, and the items of all those orders from one further call.
        /// With no header rows it returns pageCount 0, which ends the caller's loop.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            var result = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string orderNo, sTime, eTime;
            // A missing key leaves the variable null, and that null is what is handed to
            // AddInParam.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinUploadExtractOrder> orderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // Distinct ids are joined into one string so the item procedure receives all of this
            // page's orders in one parameter.
            IEnumerable<string> ErpOrderIds = orderList.Select(p => p.ErpOrderId).Distinct();
            db.AddInParam("ErpOrderNo", ErpOrderIds.ToJoinSqlString());
            DataTable dt = db.GetDataTableByProc("RALDALIN_Extract_OrderItemList");
            if (dt == null || dt.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
                return result;
            }
            List<RaldalinUploadExtractOrderItem> detailsList = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            List<RaldalinExtractOrder> list = GetSalesOrderList(db, pageParam.shopId, orderList, detailsList);
            result.data = list;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// Attaches each order's items by ErpOrderId and skips orders with none. An OrderType
        /// missing from OrderTypeCodes throws KeyNotFoundException and aborts the whole page. For
        /// example, raw code "12" maps to SalesOutWord, so OrderType becomes that value's
        /// description and OrderTypeCode its integer as text.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> orders = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                List<RaldalinUploadExtractOrderItem> itemList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (itemList != null && !itemList.Any())
                {
                    continue;
                }
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(itemList);
                EnumUpOrderType orderType = OrderTypeCodes[item.OrderType];
                int intOrderType = (int)orderType;
                string strOrderType = orderType.ToDescription();
                // Both type fields are rewritten on item before Copy, so the new order is built
                // from the mapped values.
                item.OrderType = strOrderType;
                item.OrderTypeCode = intOrderType.ToString();
                RaldalinExtractOrder upOrder = item.Copy<RaldalinExtractOrder>();
                upOrder.ShopId = shopId;
                upOrder.OrderState = item.RedWord;
                // The summed quantity is set after Copy but before item is serialized into
                // OriginalInfo, so the stored JSON includes it.
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                upOrder.OriginalInfo = item.GetJsonByObj();
                upOrder.UploadExtractOrder = item;
                orders.Add(upOrder);
            }
            return orders;
        }

    }
}
