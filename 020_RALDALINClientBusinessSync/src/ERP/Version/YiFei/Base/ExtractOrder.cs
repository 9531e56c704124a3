/*
 * Gathers a shop's extracted orders by paging a stored procedure once for each of five
 * document-type labels and merging every page into one list. Each page comes from
 * GetOrderIndexList, which fetches headers, then the lines for those headers, then hands both to
 * GetSalesOrderList. GetSalesOrderList pairs lines with headers and copies each header into a
 * RaldalinExtractOrder. The database name is resolved from the first call's shop id and cached in
 * _dbName for all later calls. The caller gets one combined result with pageCount 1, and
 * pageParam.pageIndex is changed on the way out.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YiFei.Base
{
    public class ExtractOrder : IExtractOrder
    {
        private string _dbName;
        /// <summary>
        /// Page size is forced to 50 whatever the caller sent, and pageParam.pageIndex is reset to
        /// 1 before every label after the first. Being do-while loops, each label always fetches at
        /// least page 1. Example: a label with pageCount 3 fetches pages 1, 2 and 3, and stops once
        /// pageIndex reaches 4.
        /// </summary>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = DataBaseHelper.GetFullDbName(pageParam.shopId.ToString());
            }

            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> resultData = new List<RaldalinExtractOrder>();

            int maxPageCount = 50;
            pageParam.pageSize = 50;
            do
            {
                // A null page or one with no headers ends the loop; a page whose headers have no
                // lines keeps the page count, so paging goes on.
                result = GetOrderIndexList(db, pageParam, "采购单");
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                else {
                    resultData.AddRange(result.data);
                    pageParam.pageIndex++;
                    // Short pause between page calls to the database.
                    Thread.Sleep(10);
                }
            }
            while (pageParam.pageIndex <= result.pageCount) ;

            //采购退货单
            pageParam.pageIndex = 1;
            // Same paging as above, for the next label.
            do
            {
                result = GetOrderIndexList(db, pageParam, "采购退货单");
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                else
                {
                    resultData.AddRange(result.data);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
            }
            while (pageParam.pageIndex <= result.pageCount);

            //销售单
            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderIndexList(db, pageParam, "销售单");
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                else
                {
                    resultData.AddRange(result.data);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
            }
            while (pageParam.pageIndex <= result.pageCount);


            //销售退货单
            pageParam.pageIndex = 1;
            // Unlike the other labels, this loop also stops after page maxPageCount (50), even
            // when pageCount is higher.
            do
            {
                result = GetOrderIndexList(db, pageParam, "销售退货单");
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                else
                {
                    resultData.AddRange(result.data);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
            }
            while (pageParam.pageIndex <= maxPageCount && pageParam.pageIndex <= result.pageCount);


            //其他单据
            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderIndexList(db, pageParam, "其他单据");
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                {
                    break;
                }
                else
                {
                    resultData.AddRange(result.data);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
            }
            while (pageParam.pageIndex <= result.pageCount);
            // The merged list replaces the data of the last page fetched; the row count is the
            // merged count, and pageCount 1 presents everything as a single page.
            result.data = resultData;
            result.rowCount = resultData.Count();
            result.pageCount = 1;
            // The caller's pageIndex is overwritten with 251 rather than left at the last page
            // read.
            pageParam.pageIndex = 251;
            return result;
        }

        /// <summary>
        /// Returns one page for one document type. An empty header set gives pageCount 0, which
        /// ends the caller's loop. Otherwise the row total comes from the first cell of the header
        /// procedure's second table.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam,string bsType)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            // Keys missing from dicWhere leave these null, and the null is passed on as the time
            // parameter.
            string orderNo = null, beginTime = null, endTime = null;
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("bsType", bsType);   
            db.AddInParam("sTime", beginTime);
            db.AddInParam("eTime", endTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);        
            // The _redo procedure is used when isRedo is set; both take the same parameters.
            var dataSet = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            var orderList = dataSet.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();


            //订单明细
            var erpOrderNoList = orderList.Select(p => p.ErpOrderNo).Distinct();
            // The item procedure is queried with the distinct ErpOrderNo values of this page,
            // joined into one string by ToJoinSqlString.
            db.AddInParam("dbname", _dbName);
            db.AddInParam("bsType", bsType);           
            db.AddInParam("ErpOrderNo", erpOrderNoList.ToJoinSqlString());
            var detailsDataSet = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderItemList");
            if (detailsDataSet == null || detailsDataSet.Rows.Count == 0)
            {
                // Headers without any detail rows give no orders but keep the page count, so
                // the caller's loop goes on.
                result.data = new List<RaldalinExtractOrder>();
                // Fall back to 0 when the total is null.
                result.rowCount = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
                return result;
            }
            var detailsList = detailsDataSet.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            List<RaldalinExtractOrder> resultOrderList = GetSalesOrderList(db,pageParam.shopId, bsType, orderList, detailsList);

            result.data = resultOrderList;
            result.rowCount = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }

        /// <summary>
        /// Virtual, so a derived type can change how headers and lines are joined. Lines are
        /// matched to headers by ErpOrderId, not by the ErpOrderNo used in the item query. Headers
        /// with no matching line are dropped, so a page can yield fewer orders than headers.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db,int shopId, string bsType, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> resultOrderList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                var orderItems = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (orderItems != null && orderItems.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(orderItems);

                    RaldalinExtractOrder order = item.Copy<RaldalinExtractOrder>();
                    order.ShopId = shopId;
                    // The order state is taken straight from the header's RedWord value.
                    order.OrderState = item.RedWord;
                    // OrderItems is summed after the copy is made, so the total shows up in the
                    // OriginalInfo JSON and in the attached UploadExtractOrder. It does not come
                    // through Copy. Example: lines with Qty 2 and 3 give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    order.OriginalInfo = item.GetJsonByObj();
                    order.UploadExtractOrder = item;
                    resultOrderList.Add(order);
                }
            }
            return resultOrderList;
        }       

    }
}
