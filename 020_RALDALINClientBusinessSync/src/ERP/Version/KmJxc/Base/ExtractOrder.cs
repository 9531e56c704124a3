/*
 * Gathers a shop's orders from a KmJxc database by running paged stored procedures for six
 * business types in turn and joining every page into one result. GetOrderList fetches one page of
 * order headers, then the detail lines for those headers, and passes both to GetSalesOrderList.
 * GetSalesOrderList attaches each header's lines and builds the upload model. The caller's
 * pageParam is shared and changed along the way: its pageSize is forced to 50, and its pageIndex
 * is reset for each business type.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.D9;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KmJxc.Base
{
    public class ExtractOrder : ERP.Interface.IExtractOrder
    {
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db,
            ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> m = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> salesOrderList = new List<RaldalinExtractOrder>();

            // This overrides the caller's page size, so each call to GetOrderList brings back at
            // most 50 headers.
            pageParam.pageSize = 50;
            // The loop runs at least once and keeps going while the next index is within
            // pageCount. For example, with a pageCount of 3 it fetches pages 1, 2 and 3, and stops
            // once pageIndex reaches 4.
            do
            {
                m = GetOrderList(db, pageParam, "销售单");

                // An empty page also ends the loop. GetOrderList returns one whenever the index or
                // detail procedure finds nothing, so paging for a type can stop before pageCount
                // is reached.
                if (m == null || m.data == null || m.data.Count <= 0)
                    break;
                salesOrderList.AddRange(m.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= m.pageCount);


            // The loop above left pageIndex past its last page. Without this reset, the next
            // business type would start partway through or be skipped.
            pageParam.pageIndex = 1;
            do
            {
                m = GetOrderList(db, pageParam, "销售退货");
                if (m == null || m.data == null || m.data.Count <= 0)
                    break;
                salesOrderList.AddRange(m.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= m.pageCount);

            pageParam.pageIndex = 1;
            do
            {
                m = GetOrderList(db, pageParam, "验收入库");

                if (m == null || m.data == null || m.data.Count <= 0)
                    break;
                salesOrderList.AddRange(m.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= m.pageCount);


            pageParam.pageIndex = 1;
            do
            {
                m = GetOrderList(db, pageParam, "采购退货");
                if (m == null || m.data == null || m.data.Count <= 0)
                    break;
                salesOrderList.AddRange(m.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= m.pageCount);



            pageParam.pageIndex = 1;
            do
            {
                m = GetOrderList(db, pageParam, "机构间调拨");

                if (m == null || m.data == null || m.data.Count <= 0)
                    break;
                salesOrderList.AddRange(m.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= m.pageCount);

       
            pageParam.pageIndex = 1;
            do
            {
                m = GetOrderList(db, pageParam, "店内调拨");
                if (m == null || m.data == null || m.data.Count <= 0)
                    break;
                salesOrderList.AddRange(m.data);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= m.pageCount);


            // Here m is the last page returned for the final business type. It is reused to carry
            // the combined list, reported as a single page holding every row.
            m.data = salesOrderList;
            m.rowCount = salesOrderList.Count();
            m.pageCount = 1;
            // The shared pageParam goes back to the caller with pageIndex set to 251, not left at
            // its last loop value.
            pageParam.pageIndex = 251;
            return m;
        }

        /// <summary>
        /// 获取电商订单列表
        /// </summary>
        public virtual PageResult<List<RaldalinExtractOrder>> GetOrderList(IDataBase db, ExtractQueryPageParam pageParam, string businesstype)
        {
            // This empty result has a null data, so it is what ends the caller's loop when either
            // procedure returns no rows.
            PageResult<List<RaldalinExtractOrder>> m = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0,
            };
            string orderNo = null;
            string beginTime = null;
            string endTime = null;
            // A missing filter key leaves its variable null, and that null is still passed to the
            // procedure as a parameter.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("businesstype", businesstype);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // The isRedo flag selects the _redo variant. Either one must return a header table
            // first and a single total-count cell in its second table, which is read further down.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");

            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return m;
            }

            List<RaldalinUploadExtractOrder> list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // The distinct order numbers on this page are joined into one string. This lets a
            // single detail call fetch the lines for just these headers.
            var ErpOrderNos = list.Select(p => p.ErpOrderNo).Distinct();

            db.AddInParam("businesstype", businesstype);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderNos", ErpOrderNos.ToJoinSqlString());
            DataTable dtDetails = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");
            // If no detail lines come back, the whole page is dropped and the empty result is
            // returned.
            if (dtDetails == null || dtDetails.Rows.Count == 0)
            {
                return m;
            }

            List<RaldalinUploadExtractOrderItem> dList = dtDetails.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            List<RaldalinExtractOrder> returnList = GetSalesOrderList(db, pageParam.shopId, businesstype, list, dList);
            m.data = returnList;
            // The total row count comes from the index procedure's second table. The page count is
            // derived from it and the page size, and the caller's loop relies on that page count.
            m.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            m.pageCount = pageHelper.getPageCount(m.rowCount, m.pageSize);
            return m;
        }

        /// <summary>
        /// Pairs each header with its detail lines by ErpOrderId and turns it into an extract
        /// order. A header with no matching lines is left out. Each kept header is itself changed:
        /// it gets a fresh OrderDetail list, a type code and name mapped from businesstype, and a
        /// total item count.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, string businesstype, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> returnList = new List<RaldalinExtractOrder>();
            foreach (RaldalinUploadExtractOrder item in list)
            {
                // This filters the whole detail list once per header. The cost is bounded because
                // a page holds at most 50 headers.
                List<RaldalinUploadExtractOrderItem> submission = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId)
                                                               .ToList();

                if (submission == null || !submission.Any())
                {
                    continue;
                }

                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();

                item.OrderTypeCode = KmJxcOrderIndexHelper.UpOrderCode(businesstype);
                item.OrderType = KmJxcOrderIndexHelper.UpOrderName(businesstype);
                item.OrderDetail.AddRange(submission);
                // The copy is taken before OrderItems is set below.
                RaldalinExtractOrder submissionOrder = item.Copy<RaldalinExtractOrder>();
                submissionOrder.ShopId = shopId;
                submissionOrder.OrderState = item.RedWord;
                submissionOrder.UploadExtractOrder = item;
                // OrderItems is the sum of Qty over the matched lines, so lines with Qty 2 and 3
                // give 5.
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                // This is serialized after OrderItems, OrderDetail and the type fields are set, so
                // the JSON includes them.
                submissionOrder.OriginalInfo = item.GetJsonByObj();//原始订单JSON

                returnList.Add(submissionOrder);
            }
            return returnList;
        }
    }
}
