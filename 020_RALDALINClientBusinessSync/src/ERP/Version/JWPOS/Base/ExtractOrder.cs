/*
 * Collects order headers and their line items for one shop through stored procedures, first for
 * the "采购单" type and then for "销售单", and returns them merged as one page.
 * GetSalesWarehousingReceiptList loops over pages through GetOrderIndexList. That method reads one
 * page of headers, then fetches the items for those header ids and passes both to
 * GetSalesOrderList, which attaches the items to their headers. The full database name is resolved
 * once and cached in _dbName. The caller's pageParam has its pageIndex and pageSize changed during
 * and after the call.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JWPOS.Base
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Set from shopId on the first call only; later calls on the same instance reuse it
        /// without checking shopId.
        /// </summary>
        private string _dbName;

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            if (string.IsNullOrEmpty(_dbName) == true)
                _dbName =  MyDBHelper.DataBaseHelper.GetFullDbName(pageParam.shopId.ToString());

            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> list = new List<RaldalinExtractOrder>();
            // The caller's page size is overridden, and the page counts below are computed from
            // this size.
            pageParam.pageSize = 50;

            // Purchase orders are read page by page until a page with no headers or the last page reported
            // by the procedure.
            do
            {
                result = GetOrderIndexList(db, pageParam, "采购单");

                // A page with no orders but a positive pageCount does not stop the loop. This
                // happens when headers exist but have no items. For example, if getPageCount
                // reports 3, pages 1, 2 and 3 are read.
                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                    break;

                list.AddRange(result.data);
                pageParam.pageIndex++; 
                // Each page request is followed by a 10 ms pause.
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            // Resetting the index makes the second order type start from its first page.
            pageParam.pageIndex = 1;

            do
            {
                result = GetOrderIndexList(db, pageParam, "销售单");

                if (result == null || result.data == null || (result.data.Count <= 0 && result.pageCount <= 0))
                    break;

                list.AddRange(result.data);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

            // The last page result is reused as the container for the whole collection, and
            // pageCount 1 presents it as a single page.
            result.data = list;
            result.rowCount = list.Count();
            result.pageCount = 1;
            pageParam.pageIndex = 251;
           
            return result;
        }

        /// <summary>
        ///  获取订单列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            //查询条件
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // TryGetValue leaves a value null when its key is absent, so the procedure then
            // receives null for that parameter.
            string orderNo = null, sTime = null, eTime = null;
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out sTime);
            pageParam.dicWhere.TryGetValue("EndTime", out eTime);

            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("bsType", bsType);
            db.AddInParam("sTime", sTime);
            db.AddInParam("eTime", eTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            // isRedo selects the _redo procedure. The first table holds the headers and the second
            // holds the total row count.
            DataSet ds = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            // An empty header table returns pageCount 0, which ends the caller's loop.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
                return result;

            List<RaldalinUploadExtractOrder> orderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // Distinct order ids are joined by ToJoinSqlString into a single parameter for the
            // item procedure.
            IEnumerable<string> ErpOrderNos = orderList.Select(p => p.ErpOrderId).Distinct();


            db.AddInParam("dbname", _dbName);
            db.AddInParam("bsType", bsType);
            db.AddInParam("ErpOrderNo", ErpOrderNos.ToJoinSqlString());

            DataTable dtDetails = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderItemList");

            // When no line items come back, the headers are dropped but the page count is kept.
            if (dtDetails == null || dtDetails.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                // A null count reads as 0. The page count is kept even though no orders are
                // returned, so paging continues.
                result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
                return result;
            }

            List<RaldalinUploadExtractOrderItem> detailsList = dtDetails.ToEntitiyList<RaldalinUploadExtractOrderItem>();

            List<RaldalinExtractOrder> rtnOrders = GetSalesOrderList(db, pageParam.shopId, bsType, orderList, detailsList);

            result.data = rtnOrders;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }

        /// <summary>
        ///  拼装对应的订单对象
        /// </summary>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, string bsType, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> data = new List<RaldalinExtractOrder>();
            foreach (var item in  list)
            {
                // Items are matched to their header by ErpOrderId, scanning the whole item list
                // once per header.
                var details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();

                // All three totals are set to the sum of TaxMoney over the matched items.
                item.OrderTotal = item.OrderTradeTotal = item.OrderTaxTotal = details.Sum(n => n.TaxMoney);


                // Headers without any items are left out of the result.
                if (details != null && details.Any())
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(details);
                    var upload = item.Copy<RaldalinExtractOrder>();
                    upload.ShopId = shopId;
                    // OrderState is taken from RedWord.
                    upload.OrderState = item.RedWord;
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // The JSON is made after OrderDetail and OrderItems are set on the source
                    // header, so both appear in it.
                    upload.OriginalInfo = item.GetJsonByObj();
                    upload.UploadExtractOrder = item;
                    data.Add(upload);
                }
            }
            
            return data;
        }



    }
}
