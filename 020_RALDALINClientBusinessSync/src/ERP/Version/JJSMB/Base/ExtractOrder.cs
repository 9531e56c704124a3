/*
 * Gathers purchase and sales documents from the ERP through stored procedures and turns them into
 * extract orders for upload. GetSalesWarehousingReceiptList pages through GetBillList once for the
 * "采购单" type and once for the "销售单" type, collecting every page into one result. GetBillList
 * fetches a page of order headers, then the detail lines for those orders in one call, and pairs
 * them by ErpOrderId through GetUsedType. GetUsedType reclassifies each order by its type and the
 * sign of its total quantity, rewriting its type fields and totals in place before the order is
 * copied.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.QueryParam;
using System.Linq;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JJSMB.Base
{
    /// <summary>
    /// 抽取单据
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {

        #region 查询sql

        /// <summary>
        /// Changes pageParam.pageIndex while paging, so the caller sees it altered on return.
        /// </summary>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {

            var result = new PageResult<List<RaldalinExtractOrder>>();
            var ls = new List<RaldalinExtractOrder>();
            var lsOrder = new List<RaldalinExtractOrder>();

            // With pageCount 3 this fetches pages 1, 2 and 3 and stops when pageIndex reaches 4; a
            // result with null data, as when the header query returns no rows, ends the loop at
            // once.
            do
            {
                result = GetBillList(db, pageParam, "采购单");
                if (result == null || result.data == null)
                    break;
                ls.AddRange(result.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= result.pageCount);

            // Restarts at page one for the sales pass; without this it would begin past the last
            // purchase page.
            pageParam.pageIndex = 1;

            do
            {
                result = GetBillList(db, pageParam, "销售单");
                if (result == null || result.data == null)
                    break;
                ls.AddRange(result.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= result.pageCount);


            // The last page's result object is reused to present every collected order as a single
            // page.
            result.data = ls;
            result.rowCount = ls.Count();
            result.pageCount = 1;
            pageParam.pageIndex = 251;
            return result;
        }

        /// <summary>
        /// Returns null data when the header query has no rows, and an empty list when headers
        /// exist but no detail rows do. Otherwise it returns one extract order per header that has
        /// details, dropping headers without any.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

             var dbname = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            string orderNo = null, sTime = null, eTime = null;
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);
            db.AddInParam("dbName", dbname);
            db.AddInParam("bsType", bsType);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            // isRedo picks the _redo variant of the header procedure, called with the same
            // parameters.
            var ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            var tempOrderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // Duplicate order numbers are removed before being joined for the single detail query.
            var orderNoArew = tempOrderList.Select(p => p.ErpOrderNo).Distinct();

            db.AddInParam("dbName", dbname);
            db.AddInParam("bsType", bsType);
            db.AddInParam("orderNos", orderNoArew.ToJoinSqlString());
            var dtOrderItem = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");

            if (dtOrderItem == null || dtOrderItem.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                // The first cell of the second table holds the total header count used for paging.
                result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
                return result;
            }
            var tempOrderItemList = dtOrderItem.ToEntitiyList<RaldalinUploadExtractOrderItem>();


            List<RaldalinExtractOrder> lsUpload = new List<RaldalinExtractOrder>();

            // GetUsedType changes item before it is copied, so the copy carries the reclassified
            // type and totals.
            foreach (var item in tempOrderList)
            {
                var orderDetails = GetUsedType(tempOrderItemList, item);
                if (orderDetails != null)
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(orderDetails);
                    var addOrder = item.Copy<RaldalinExtractOrder>();
                    addOrder.ShopId = pageParam.shopId;
                    addOrder.OrderState = item.RedWord;
                    // OrderItems is set after the copy, so it lands only on the original item,
                    // which is serialized into OriginalInfo and kept in UploadExtractOrder.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    addOrder.OriginalInfo = item.GetJsonByObj();
                    addOrder.UploadExtractOrder = item;
                    lsUpload.Add(addOrder);

                }
            }

            result.data = lsUpload;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }

        private List<RaldalinUploadExtractOrderItem> GetUsedType(List<RaldalinUploadExtractOrderItem> detailsList, RaldalinUploadExtractOrder item)
        {
            // No matching detail lines returns null, and the caller then skips the order.
            var itemDetailsList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
            if (itemDetailsList == null || !itemDetailsList.Any())
            {
                return null;
            }
            EnumUpOrderType type = EnumUpOrderType.Purchase;
            var usedType = 2;

            var totalCount = itemDetailsList.Sum(p => p.Qty);
            // Only a "销售单" with code "-1" takes this branch: a non-negative total gives Purchase
            // with UsedType 1, a negative one SaleRed with UsedType 2.
            if (item.OrderType == "销售单" && item.OrderTypeCode =="-1")
            {
                if (totalCount >= 0)
                {
                   type = EnumUpOrderType.Purchase;
                   usedType = 1;
                }
                else
                    type = EnumUpOrderType.SaleRed;
            }
            else
            {
                // Other orders are judged by sign alone; lines of 3 and -5 sum to -2, giving Sale
                // with UsedType 1, while a zero or positive sum gives PurchaseRed with UsedType 2.
                if (totalCount >= 0)
                    type = EnumUpOrderType.PurchaseRed;
                else
                {
                    type = EnumUpOrderType.Sale;
                    usedType = 1;
                }
            }
                itemDetailsList.ForEach(n =>
                {
                    n.UsedType = usedType;
                });
                // The enum's numeric value and description replace the type fields, and all three
                // totals become the sum of the lines' TaxMoney.
                item.OrderTypeCode = ((int)type).ToString();
                item.OrderType = type.ToDescription();
                item.OrderTradeTotal = item.OrderTaxTotal =
                item.OrderTotal = itemDetailsList.Sum(n => n.TaxMoney);
                return itemDetailsList;
        }
        #endregion
    }
}
