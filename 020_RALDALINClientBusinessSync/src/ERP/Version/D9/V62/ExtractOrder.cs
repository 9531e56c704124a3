/*
 * Collects order headers and their detail lines for one shop from stored procedures and turns them
 * into RaldalinExtractOrder entities. GetSalesWarehousingReceiptList runs the same paging loop for
 * eleven business-type codes in a fixed sequence. Each page goes through GetOrderList, which
 * fetches a page of headers, then the details for those headers, and passes both to
 * GetSalesOrderList to assemble the orders. One pageParam carries the shop, filters, redo flag and
 * current page index through every call, so every loop after the first resets pageIndex before it
 * starts. The merged list is returned as a single page.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// Derives from IExtractOrder, which must be a class, because GetSalesWarehousingReceiptList is
    /// declared with override.
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {
        #region 销售商品入库单

        /// <summary>
        /// 获取销售商品入库单[销货选品,销售退货入库]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> list = new List<RaldalinExtractOrder>();
            List<RaldalinExtractOrder> salesChange = new List<RaldalinExtractOrder>();
            // The page size is forced to 50 for every pass, replacing whatever the caller set,
            // because all passes share pageParam.
            pageParam.pageSize = 50;
            // The first pass starts from the pageIndex the caller supplied, which is not
            // necessarily 1. The loop continues while the incremented index stays within the
            // pageCount of the last page read. With pageCount 3, pages 1, 2 and 3 are read, and
            // the loop stops once pageIndex becomes 4.
            do
            {
                result = GetOrderList(db, pageParam, 201);

                // An empty page ends this pass early. GetOrderList also returns an empty page when
                // a page of headers has no detail rows at all, so later pages of the same business
                // type are then skipped.
                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);


            // pageParam is shared by every pass, so the index must go back to 1, or this pass
            // would begin where the previous business type stopped.
            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 202);

                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);


            // Each remaining pass repeats the same reset, page and merge steps for its own
            // business-type code, appending to the one shared list in this order.
            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 101);
                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 102);
                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);


            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 301);

                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 309);

                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);


            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 303);

                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);


            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 304);

                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 310);

                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);


            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 305);

                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            pageParam.pageIndex = 1;
            do
            {
                result = GetOrderList(db, pageParam, 306);

                if (result == null || result.data == null || result.data.Count <= 0)
                {
                    break;
                }
                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);
            // The merged list replaces the last page's data. rowCount becomes the merged count and
            // pageCount becomes 1, so the caller sees one page holding every business type.
            result.data = list;
            result.rowCount = list.Count();
            result.pageCount = 1;
            pageParam.pageIndex = 251;
            return result;
        }

        /// <summary>
        /// 获取订单基础信息
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrder>> GetOrderList(IDataBase db, ExtractQueryPageParam pageParam, int businesstype)
        {
            // These defaults give an empty page with pageCount and rowCount at 0. That page is
            // returned unchanged on every early exit below.
            PageResult<List<RaldalinExtractOrder>> page = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string dbName;
            string sOrderNo = string.Empty;

            string sBeginTime;
            string sEndTime;
            dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            // TryGetValue sets the out string to null when a key is absent, so a missing orderNo,
            // BeginTime or EndTime filter reaches the procedure as null.
            pageParam.dicWhere.TryGetValue("orderNo", out sOrderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out sBeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out sEndTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("businesstype", businesstype);
            db.AddInParam("beginTime", sBeginTime);
            db.AddInParam("endTime", sEndTime);
            db.AddInParam("orderNo", sOrderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // The redo flag selects the _redo variant of the header procedure. Either variant must
            // return exactly two tables: header rows first, then a table whose first cell holds
            // the total row count.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return page;
            }

            List<RaldalinUploadExtractOrder> headlist = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // The distinct order ids are joined into one string, so the detail procedure loads the
            // lines for the whole header page in a single call.
            IEnumerable<string> ErpOrderIds = headlist.Select(p => p.ErpOrderId).Distinct();
            db.AddInParam("businesstype", businesstype);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderIds", ErpOrderIds.ToJoinSqlString());
            DataTable datalist = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");
            // When there are headers but no detail rows, the empty default page is returned and
            // the headers are discarded as well.
            if (datalist == null || datalist.Rows.Count == 0)
            {
                return page;
            }
            List<RaldalinUploadExtractOrderItem> detailsList = datalist.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            List<RaldalinExtractOrder> list = GetSalesOrderList(db, pageParam.shopId, businesstype, headlist, detailsList);
            page.data = list;
            // rowCount comes from the second table of the header call, not from the assembled
            // list, which can be shorter. pageCount is derived from that total and the page size.
            page.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            page.pageCount = pageHelper.getPageCount(page.rowCount, page.pageSize);
            return page;
        }

        /// <summary>
        /// 装配订单基础信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, int businesstype, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {

            List<RaldalinExtractOrder> data = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                // Details are matched to each header by ErpOrderId with a scan over all detail
                // rows. A header with no matching lines is skipped, so the result can be shorter
                // than the header page.
                List<RaldalinUploadExtractOrderItem> orderItems = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (orderItems == null || !orderItems.Any()) { continue; }

                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                // The order type code and name come only from businesstype, so every order on one
                // page gets the same pair.
                item.OrderTypeCode = D9OrderIndexHelper.UpOrderCode(businesstype.ToString());
                item.OrderType = D9OrderIndexHelper.UpOrderName(businesstype.ToString());
                item.OrderDetail.AddRange(orderItems);

                item.OrderDetail.ForEach(p =>
                {
                    // For RedWord "T" lines, UsedType 1 becomes 2 and any other value becomes 1,
                    // so 2 turns into 1 and 0 turns into 1. Other lines are left as they are. The
                    // change is made on the same detail instances held in detailsList.
                    if (p.RedWord == "T")
                    {
                        p.UsedType = p.UsedType == 1 ? 2 : 1;
                    }
                });

                // The copy is taken after the lines are attached and flipped. entity keeps a
                // reference to item through UploadExtractOrder.
                RaldalinExtractOrder entity = item.Copy<RaldalinExtractOrder>();
                entity.ShopId = shopId;
                // OrderState holds the header's RedWord value unchanged.
                entity.OrderState = item.RedWord;
                // OrderItems is set after the copy but before serialization, so the total appears
                // in OriginalInfo. For example, lines with Qty 2 and 3 give 5.
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                entity.OriginalInfo = item.GetJsonByObj();
                entity.UploadExtractOrder = item;
                data.Add(entity);
            }
            return data;
        }
        #endregion


    }
}
