/*
 * Gathers extract orders for two bill types and merges them into a single result. For each type
 * the first method fetches pages from GetBillList until the page index passes the reported page
 * count. GetBillList reads one page of order headers plus a total count from one stored procedure,
 * then loads the detail lines for those order numbers from a second one. It keeps only orders that
 * have detail lines and wraps each one as a RaldalinExtractOrder. The caller's pageParam is
 * changed along the way: its page size, and its page index after every page.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using System.Linq;
using cus = RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.MethodResult;
using System.Data;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System.Threading;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SiXun.Base
{
    public class ExtractOrder : cus.IExtractOrder
    {
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> data = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> resultList = new List<RaldalinExtractOrder>();
            // The page size is forced to 50, whatever the caller asked for.
            pageParam.pageSize = 50;
            while (true)
            {
                // The first loop starts at the caller's pageIndex, not at 1.
                data = GetBillList(db, pageParam, "采购单");
                if (data == null) break;
                if (data.data != null) resultList.AddRange(data.data);
                pageParam.pageIndex += 1;
                Thread.Sleep(10);
                // When a type has no rows, pageCount stays 0, so the loop ends after one call.
                if (pageParam.pageIndex > data.pageCount) break;
            }
            // The second bill type is always read from page 1.
            pageParam.pageIndex = 1;
            while (true)
            {
                data = GetBillList(db, pageParam, "销售单");
                if (data == null) break;
                if (data.data != null) resultList.AddRange(data.data);
                pageParam.pageIndex += 1;
                Thread.Sleep(10);
                if (pageParam.pageIndex > data.pageCount) break;
            }
            // Both types end up in one list, shown to the caller as a single page with rowCount
            // set to its length.
            data.data = resultList;
            data.rowCount = resultList.Count();
            data.pageCount= 1;
            pageParam.pageIndex = 251;
            return data;
        }

        /// <summary>
        /// Returns one page for the given bill type. When the header query comes back empty, data
        /// stays null and both counts stay 0.
        /// </summary>
        private static PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string orderNo = null, sTime = null, eTime = null;
            // The ERP database name comes from a per-shop "dbname" app setting and is passed to
            // both procedures.
            string dbName = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            // A missing key leaves the value null, and the procedure then receives a null
            // parameter.
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);
            db.AddInParam("dbName", dbName);
            db.AddInParam("bsType", bsType);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo chooses the _redo variant of the header procedure.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0) return result;

            var list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            var erpNO = list.Select(p => p.ErpOrderNo).Distinct();
            // The second table holds the total row count, which sets the page count for the loop
            // above.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            db.AddInParam("dbName", dbName);
            db.AddInParam("bsType", bsType);
            // The detail call takes the distinct ErpOrderNo values of this page, joined into one
            // string by ToJoinSqlString.
            db.AddInParam("orderNos", erpNO.ToJoinSqlString());
            DataTable dt = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            // If there are no detail rows, the counts are kept but data stays null.
            if (dt == null || dt.Rows.Count == 0) return result;
            var detailList = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            List<RaldalinExtractOrder> resultList = new List<RaldalinExtractOrder>();
            foreach (var item in list)
            {
                // Details are matched by ErpOrderId. Orders without any are dropped, so a page can
                // hold fewer orders than its size.
                var itemDetails = detailList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (itemDetails != null && itemDetails.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(itemDetails);
                    var stock = item.Copy<RaldalinExtractOrder>();
                    stock.ShopId = pageParam.shopId;
                    stock.OrderState = item.RedWord;
                    // OrderItems is set on the source after the copy; for lines with Qty 2 and 3
                    // it is 5, and it reaches the result through OriginalInfo and the
                    // UploadExtractOrder reference.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    stock.OriginalInfo = item.GetJsonByObj();
                    stock.UploadExtractOrder = item;
                    resultList.Add(stock);
                }
            }
            result.data = resultList;
            return result;
        }
    }
}
