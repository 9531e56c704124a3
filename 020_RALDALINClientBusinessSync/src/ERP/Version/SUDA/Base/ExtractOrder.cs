/*
 * Collects SUDA orders for upload through stored procedures on IDataBase.
 * GetSalesWarehousingReceiptList pages through seven business types in a fixed order and merges
 * them into one single-page result. Each page comes from GetOrderList, which runs a header-list
 * procedure (or its redo variant when isRedo is set) and then a detail procedure for that page's
 * order ids. GetSalesOrderList joins headers to their detail lines, sets upload codes and names,
 * flips UsedType on red-word lines, and wraps each order with a JSON snapshot. The caller's
 * pageParam is shared and changed throughout: pageSize, pageIndex and a final exit value are
 * written here.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using RALDALIN.SDK.HH;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.Base
{
    public class ExtractOrder : IExtractOrder
    {



        /// <summary>
        /// 获取销售发货单据列表 一次性取得所有
        /// （销售发货单、销售退货单、进货发货单、进货退货单、调拨单、盘点单、销售开单）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            var data = new PageResult<List<RaldalinExtractOrder>>();
            var list = new List<RaldalinExtractOrder>();
            // Page size is forced to 60 for every business type, whatever the caller asked for.
            pageParam.pageSize = 60;
            //① 销售发货单
            do
            {
                // The first type starts at the caller's pageIndex, while each later type resets it
                // to 1 first. With a pageCount of 3, pages 1, 2 and 3 are fetched, and then
                // pageIndex 4 ends the loop.
                data = GetOrderList(db, pageParam, SDOrderIndexHelper.SDBusinessType.XSKD);
                if (data == null || data.data == null)
                {
                    // A page without data (a failed or empty query) ends this type's loop, so it
                    // stops paging early instead of throwing; an empty list goes on to the next page.
                    break;
                }
                list.AddRange(data.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= data.pageCount);

            //② 销售退货单
            pageParam.pageIndex = 1;
            do
            {
                data = GetOrderList(db, pageParam, SDOrderIndexHelper.SDBusinessType.XSTHD);
                if (data == null || data.data == null)
                {
                    break;
                }
                list.AddRange(data.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= data.pageCount);

            //③ 进货发货单
            pageParam.pageIndex = 1;
            do
            {
                data = GetOrderList(db, pageParam, SDOrderIndexHelper.SDBusinessType.CGSHD);
                if (data == null || data.data == null)
                {
                    break;
                }
                list.AddRange(data.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= data.pageCount);

            //④ 进货退货单
            pageParam.pageIndex = 1;
            do
            {
                data = GetOrderList(db, pageParam, SDOrderIndexHelper.SDBusinessType.CGTHD);
                if (data == null || data.data == null)
                {
                    break;
                }
                list.AddRange(data.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= data.pageCount);

            //⑤ 调拨单
            pageParam.pageIndex = 1;
            do
            {
                data = GetOrderList(db, pageParam, SDOrderIndexHelper.SDBusinessType.DBD);
                if (data == null || data.data == null)
                {
                    break;
                }
                list.AddRange(data.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= data.pageCount);

            //⑥ 盘点单
            pageParam.pageIndex = 1;
            do
            {
                // This loop's condition compares against data.pageCount, as the other loops do.
                data = GetOrderList(db, pageParam, SDOrderIndexHelper.SDBusinessType.PDD);
                if (data == null || data.data == null)
                {
                    break;
                }
                list.AddRange(data.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= data.pageCount);

            //⑦ 销售开单
            pageParam.pageIndex = 1;
            do
            {
                data = GetOrderList(db, pageParam, SDOrderIndexHelper.SDBusinessType.XKKD);
                if (data == null || data.data == null)
                {
                    break;
                }
                list.AddRange(data.data);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= data.pageCount);

            // data is the last page returned for the final type, reused here as the container for
            // the merged list, so fields not set below, such as pageSize, come from that call.
            data.data = list;
            // The merged result shows every type's rows as one page: rowCount is the merged count,
            // not any procedure's total.
            data.rowCount = list.Count();
            data.pageCount = 1;
            // pageIndex is left far past the returned pageCount of 1.
            pageParam.pageIndex = 251; //退出循环
            return data;
        }

        /// <summary>
        /// 共用此方法根据不同的情况处理
        /// 根据businesstype判断是取出库单或者入库单
        /// 根据参数查询单据列表及单据详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="businesstype"></param>
        /// <returns></returns>
        public virtual PageResult<List<RaldalinExtractOrder>> GetOrderList(IDataBase db, ExtractQueryPageParam pageParam, SDOrderIndexHelper.SDBusinessType businesstype)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>> { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string orderNo = null;
            string BeginTime = null;
            string EndTime = null;
            // A missing key leaves its filter null, and that null is passed to the procedure as
            // is.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("businesstype", (int)businesstype);
            db.AddInParam("beginTime", BeginTime);
            db.AddInParam("endTime", EndTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            DataSet dsList = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            //这里就两张表一个数据表tb一个总条数表
            if (dsList == null || dsList.Tables == null || dsList.Tables.Count <= 0 || dsList.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinUploadExtractOrder> details = dsList.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // 根据单据列表ID查询详情
            IEnumerable<string> orderIds = details.Select(p => p.ErpOrderId).Distinct();
            // The detail procedure gets its own parameter set: business type, shop, and the
            // distinct ids joined by ToJoinSqlString.
            db.AddInParam("businesstype", (int)businesstype);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("orderIds", orderIds.ToJoinSqlString());
            DataTable dtDetailItems = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");
            if (dtDetailItems == null)
            {
                // If the detail query fails, the header rows are dropped and the page counts as
                // empty.
                return result;
            }
            List<RaldalinUploadExtractOrderItem> detailsList = dtDetailItems.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            // 处理单据返回对象
            List<RaldalinExtractOrder> list = GetSalesOrderList(db, pageParam.shopId, businesstype, details, detailsList);
            result.data = list;
            // rowCount is the total from the second table and covers all pages, not this page's
            // header rows. pageCount is derived from it and pageSize, and it is what the paging
            // loops above compare against.
            result.rowCount = dsList.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = Infrastructure.pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }


        /// <summary>
        /// Builds one RaldalinExtractOrder per distinct (ErpOrderId, ErpOrderNo) pair. For
        /// duplicate header rows only the first is kept, and detail lines must match on both the id
        /// and the number.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, SDOrderIndexHelper.SDBusinessType businesstype, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> data = new List<RaldalinExtractOrder>();
            var newbusinesstype = businesstype;
            foreach (var item in list.GroupBy(p => new { p.ErpOrderId, p.ErpOrderNo }).Select(g => g.First()))
            {
                List<RaldalinUploadExtractOrderItem> itemList = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId && p.ErpOrderNo == item.ErpOrderNo).ToList();
                // An order with no detail lines produces no entry.
                if (itemList != null && itemList.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();

                    // For KCBDD, the real type comes from the row's own OrderTypeCode, parsed as
                    // an enum name or number. A value that does not parse throws and ends the
                    // whole call. Other types keep the requested one.
                    if (businesstype == SDOrderIndexHelper.SDBusinessType.KCBDD)
                    {
                        newbusinesstype = (SDOrderIndexHelper.SDBusinessType)Enum.Parse(typeof(SDOrderIndexHelper.SDBusinessType), item.OrderTypeCode);
                    }
                    item.OrderTypeCode = SDOrderIndexHelper.UpOrderCode(newbusinesstype);
                    item.OrderType = SDOrderIndexHelper.UpOrderName(newbusinesstype);
                    itemList.ForEach(n =>
                    {
                        // Red-word lines swap UsedType: 1 becomes 2, and any other value, 2
                        // included, becomes 1.
                        if (n.RedWord == "T")
                        {
                            n.UsedType = n.UsedType == 1 ? 2 : 1;
                        }
                    });
                    item.OrderDetail.AddRange(itemList);
                    // The copy is taken before OrderItems is set below. The JSON in OriginalInfo
                    // and the UploadExtractOrder reference both see the new value.
                    RaldalinExtractOrder ExtractOrder = item.Copy();
                    ExtractOrder.ShopId = shopId;
                    ExtractOrder.OrderState = item.RedWord;
                    // OrderItems counts units regardless of sign: quantities of 3 and -2 give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => Math.Abs(p.Qty));
                    ExtractOrder.OriginalInfo = item.GetJsonByObj();
                    ExtractOrder.UploadExtractOrder = item;
                    data.Add(ExtractOrder);
                }
            }
            return data;
        }

    }
}
