/*
 * Pulls ERP documents for one shop page by page through stored procedures, attaches each
 * document's item lines, maps its ERP type name to EnumUpOrderType, and returns every page merged
 * into a single result. GetSalesWarehousingReceiptList drives the loop and calls GetOrderIndexList
 * once per page. That method fetches the page's headers, then fetches the items of all those
 * headers in one call, and hands both lists to GetSalesOrderList to join them and map the types.
 * Headers with no items are dropped. The shared pageParam is modified along the way: its pageSize
 * and pageIndex are overwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia;
using System.Threading;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.AlneRix;
using System.Data;
using System.Security.Policy;
using System.Web.UI;


namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractOrder
    {
        /// <summary>
        /// Returns all pages in one result: data holds the merged orders, rowCount counts those
        /// orders after item-less headers were dropped rather than the database total, and
        /// pageCount is 1. For example, if pageIndex starts at 1 and the reported pageCount is 3,
        /// the loop reads pages 1, 2 and 3 and stops when pageIndex becomes 4.
        /// </summary>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {

            PageResult<List<RaldalinExtractOrder>> indexPageResult = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> resultList = new List<RaldalinExtractOrder>();
            List<RaldalinExtractOrder> orderList = new List<RaldalinExtractOrder>();
            // The page size is forced to 100 whatever the caller asked for, and the change stays
            // on the caller's pageParam.
            pageParam.pageSize = 100;
            // Collects every page into one list; the loop stops on a page with no headers or once pageIndex
            // passes the page count reported by the last page.
            do
            {
                //分页获取订单列表
                indexPageResult = GetOrderIndexList(db, pageParam);
                // An empty page with a positive pageCount does not stop the loop.
                // GetOrderIndexList returns that shape when none of a page's headers has items, so
                // later pages are still read.
                if (indexPageResult == null || indexPageResult.data == null || (indexPageResult.data.Count <= 0 && indexPageResult.pageCount <= 0)) break;

                orderList.AddRange(indexPageResult.data);
                pageParam.pageIndex++;
                // Waits 10 ms before the next page request.
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= indexPageResult.pageCount);

            //得到这次订单列表
            indexPageResult.data = orderList;
            indexPageResult.rowCount = orderList.Count();
            indexPageResult.pageCount = 1;
            pageParam.pageIndex = 251;

            return indexPageResult;
        }


        /// <summary>
        /// Reads one page: headers come from Tables[0] of the index procedure and the total header
        /// count from the first cell of Tables[1]; pageCount is derived from that total and
        /// pageSize.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam)
        {

            PageResult<List<RaldalinExtractOrder>> indexPageResult = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };


            //订单索引
            string storeOrderNo = null; string sTime = null; string eTime = null;
            // Absent keys leave sTime and eTime null, and those nulls are still passed to the
            // procedure.
            pageParam.dicWhere.TryGetValue("orderNo", out storeOrderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo switches to the _redo variant of the index procedure with the same
            // parameters.
            DataSet orderSetOrder = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            // With no header rows, the zero-count result goes back, which ends the caller's loop.
            if (orderSetOrder == null || orderSetOrder.Tables == null || orderSetOrder.Tables[0].Rows.Count == 0) return indexPageResult;
            var listOrder = orderSetOrder.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // The distinct header ids are joined into one string parameter, so the item procedure
            // returns the lines of the whole page in a single call.
            IEnumerable<string> orderNoList = listOrder.Select(p => p.ErpOrderId).Distinct();
            db.AddInParam("ErpOrderNo", orderNoList.ToJoinSqlString());

            //获取订单明细数据
            DataTable dtOrderDetail = db.GetDataTableByProc("RALDALIN_Extract_OrderItemList");
            // If no order on the page has any items, the page is returned with no orders but with
            // the page count, so the paging loop goes on.
            if (dtOrderDetail == null || dtOrderDetail.Rows.Count == 0)
            {
                indexPageResult.data = new List<RaldalinExtractOrder>();
                indexPageResult.rowCount = orderSetOrder.Tables[1].Rows[0][0].ToInt32IfNull();
                indexPageResult.pageCount = pageHelper.getPageCount(indexPageResult.rowCount, indexPageResult.pageSize);
                return indexPageResult;
            }
            var orderDetailList = dtOrderDetail.ToEntitiyList<RaldalinUploadExtractOrderItem>();


            List<RaldalinExtractOrder> list = GetSalesOrderList(db, pageParam.shopId, listOrder, orderDetailList);
            //得到这次订单列表
            indexPageResult.data = list;
            indexPageResult.rowCount = orderSetOrder.Tables[1].Rows[0][0].ToInt32IfNull();
            indexPageResult.pageCount = pageHelper.getPageCount(indexPageResult.rowCount, indexPageResult.pageSize);
            return indexPageResult;
        }


        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            // Builds one RaldalinExtractOrder per header that has at least one item. Each header's
            // items are found by scanning detailsList for a matching ErpOrderId.
            List<RaldalinExtractOrder> ret = new List<RaldalinExtractOrder>();

            foreach (var item in list)
            {
                List<RaldalinUploadExtractOrderItem> details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (details == null || details.Any() == false) continue;//没有明细的订单过滤掉

                // The header object from the caller's list is modified in place: OrderDetail,
                // OrderType, OrderTypeCode and OrderItems are all set on it.
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(details);

                //订单类型映射(OMS 标准定义参考 EnumUpOrderType)
                EnumUpOrderType type = this.OrderTypeCodes[item.OrderType];
                // The lookup above throws KeyNotFoundException for an OrderType that is not in
                // OrderTypeCodes. Otherwise the enum's integer value and its description replace
                // the raw type name on the header.
                int typeCode = (int)type;
                string t = type.ToDescription();
                item.OrderType = t;
                item.OrderTypeCode = typeCode.ToString();

                // Copy takes the header's fields into a new RaldalinExtractOrder. The header
                // itself is also kept on UploadExtractOrder and serialized into OriginalInfo.
                RaldalinExtractOrder sales = item.Copy<RaldalinExtractOrder>();
                sales.ShopId = shopId;
                // OrderState takes the header's RedWord value.
                sales.OrderState = item.RedWord;
                // OrderItems is the total Qty over the header's lines, so lines of 2 and 3 give 5.
                // It is set after the Copy but before serialization, so OriginalInfo includes it.
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                sales.OriginalInfo = item.GetJsonByObj();
                sales.UploadExtractOrder = item;
                ret.Add(sales);
            }
            return ret;
        }

        //订单类型映射
        public Dictionary<string, EnumUpOrderType> OrderTypeCodes = new Dictionary<string, EnumUpOrderType>() {
        {"销售出库单",EnumUpOrderType.销售出库订单},
		{"销售单",EnumUpOrderType.销售出库订单},
		{"销售退货单",EnumUpOrderType.销售退货},
		{"销售退换货单",EnumUpOrderType.销售换出单},//销售换货入库
		{"零售单",EnumUpOrderType.销售出库订单},
		{"零售退货单",EnumUpOrderType.销售退货},
		{"采购单",EnumUpOrderType.采购单},
		{"采购入库单",EnumUpOrderType.采购单},
		{"采购退货单",EnumUpOrderType.采购退货},
		{"采购退换货单",EnumUpOrderType.采购退货},//采购退货出库
		{"入库单",EnumUpOrderType.入库订单},
		{"出库单",EnumUpOrderType.出库订单},
		{"报损单",EnumUpOrderType.报损单},
		{"报溢单",EnumUpOrderType.报溢单},
		{"期初库存录入单",EnumUpOrderType.入库订单}//期初入库
		};

    }
}
