/*
 * Extracts TIGER purchase and sales bills for upload. GetSalesWarehousingReceiptList pages through
 * GetBillList once with bsType "采购单" and once with "销售单", merging every page into one result. Each
 * GetBillList call runs a stored procedure for one page of bill headers plus a total count, then a
 * second procedure for those bills' detail lines, attaches lines to headers by ErpOrderId and
 * keeps only bills whose type code is in _dicBillTypeMapper. pageParam.pageIndex is moved as it
 * goes, so the caller's paging state changes.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.TIGER.Base
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Keys are the OrderTypeCode values kept for upload; bills with any other code are
        /// dropped. The map is also passed to BillExtractHelper.SetBillTypeInfo. "OO-" and "KO-"
        /// share the value PurchaseWarehousing + 102.
        /// </summary>
        public Dictionary<string, EnumUpOrderType> _dicBillTypeMapper = new Dictionary<string, EnumUpOrderType>()
            {  
                    {"SO", EnumUpOrderType.SalesOrderReceipt},//"销售出库单"

                    {"RI",EnumUpOrderType.CustomerReturnReceipt},//"零售退货单"

                    {"GO", EnumUpOrderType.PurchaseWarehousing + 100},//"采购订单"
                    {"OO+", EnumUpOrderType.PurchaseWarehousing + 101},//"采购入库单"
                    {"OO-", EnumUpOrderType.PurchaseWarehousing + 102},//"采购退货单"
                    {"RO-",  EnumUpOrderType.StockIn},//"销售退货单"

                    {"JO-",  EnumUpOrderType.CheckLossReceipt},//"报损出库单"

                   {"KO-",  EnumUpOrderType.PurchaseWarehousing + 102},//"其他出库单"

                {"PI+", EnumUpOrderType.OtherIncomeReceipt}//其他入库单
        };

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            PageResult<List<RaldalinExtractOrder>> tmp = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> data = new List<RaldalinExtractOrder>();
            //采购订单
            do
            {
                tmp = GetBillList(db, pageParam, "采购单");
                if (tmp == null || tmp.data == null)
                {
                    break;
                }
                data.AddRange(tmp.data);
                // The loop stops on a page with no index rows or once pageIndex is past the pageCount reported
                // by the latest page.
                pageParam.pageIndex += 1;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= tmp.pageCount);

            //出入库单
            pageParam.pageIndex = 1;
            do
            {
                tmp = GetBillList(db, pageParam, "销售单");
                if (tmp == null || tmp.data == null)
                {
                    break;
                }
                data.AddRange(tmp.data);
                pageParam.pageIndex += 1;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= tmp.pageCount);

            // The merged list replaces the last page's data; rowCount becomes the number of bills
            // kept and pageCount 1, so the caller sees one single page.
            tmp.data = data;
            tmp.rowCount = data.Count();
            tmp.pageCount = 1;

            //标志提单结束
            pageParam.pageIndex = 251;
            return tmp;
        }

        private PageResult<List<RaldalinExtractOrder>> GetBillList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>() { pageSize = pageParam.pageSize, pageCount = 0, rowCount = 0 };
            string orderNo;
            string BeginTime;
            string EndTime;
            // The ERP database name comes from app settings keyed by shop id; a missing BeginTime
            // or EndTime key is sent as a null parameter.
            string dbname = WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out BeginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out EndTime);

            db.AddInParam("dbName", dbname);
            db.AddInParam("bsType", bsType);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("sTime", BeginTime);
            db.AddInParam("eTime", EndTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            // isRedo selects the _redo header procedure. Table 0 holds the page's header rows and
            // table 1 a total-count cell; an empty page returns the preset result with data null.
            DataSet result_order = db.GetDataSetByProc(pageParam.isRedo ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");
            if (result_order == null || result_order.Tables == null || result_order.Tables[0].Rows.Count == 0)
            {
                return result;
            }

            List<RaldalinUploadExtractOrder> listOrderIndex = result_order.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            var orderNos = listOrderIndex.Select(p => p.ErpOrderNo).Distinct();
            // The detail procedure gets its own dbName and bsType, plus this page's distinct
            // ErpOrderNo values joined by ToJoinSqlString.
            db.AddInParam("dbName", dbname);
            db.AddInParam("bsType", bsType);
            db.AddInParam("orderNos", orderNos.ToJoinSqlString());
            DataTable result_orderDetail = db.GetDataTableByProc("raldalin_sys_data..RALDALIN_Extract_OrderDetailList");
            if (result_orderDetail == null)
            {
                return result;
            }

            List<RaldalinUploadExtractOrderItem> listOrderDetail = result_orderDetail.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            List<RaldalinExtractOrder> extractorderList = new List<RaldalinExtractOrder>();

            foreach (RaldalinUploadExtractOrder item in listOrderIndex)
            {
                if (!_dicBillTypeMapper.Keys.Contains(item.OrderTypeCode))
                {
                    continue;
                }
                // Headers without detail rows are dropped, as are headers with an unmapped type
                // code.
                var listItem = listOrderDetail.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (listItem != null && listItem.Count() > 0)
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(listItem);

                    // Bill type info is set on the header before the copy is taken; the copy gets
                    // the shop id, RedWord as OrderState, the header as JSON in OriginalInfo, and
                    // the header itself.
                    BillExtractHelper.SetBillTypeInfo(item, _dicBillTypeMapper);

                    RaldalinExtractOrder extractorder = item.Copy<RaldalinExtractOrder>();
                    extractorder.ShopId = pageParam.shopId;
                    extractorder.OrderState = item.RedWord;
                    //入库单 用 红冲单状态
                    extractorder.OriginalInfo = item.GetJsonByObj();
                    extractorder.UploadExtractOrder = item;
                    extractorderList.Add(extractorder);
                }
            }

            result.data = extractorderList;
            // rowCount is the procedure's total over all pages, not the bills kept here, so
            // pageCount counts every header row even when some were dropped.
            result.rowCount = result_order.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }
    }
}
