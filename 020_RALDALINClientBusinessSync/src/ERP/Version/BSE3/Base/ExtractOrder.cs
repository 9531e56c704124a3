/*
 * Pages sales orders out of the distributor database through stored procedures and turns them into
 * RaldalinExtractOrder records. GetSalesWarehousingReceiptList turns away full-fetch requests and
 * requests without a distributor, then passes a fixed sales-order business type to
 * GetOrderIndexList. That method reads one page of order headers plus a total-count table. It then
 * fetches the items for the distinct ERP order numbers on that page. GetSalesOrderList attaches
 * those items to their headers and drops headers that have none.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.BSE3.Base
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.QueryParam;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class ExtractOrder : IExtractOrder
    {
        public override bool isRecordBillShareLog =>false;

        /// <summary>
        /// Always returns the constant 500; nothing in this class reads it.
        /// </summary>
        public override int GetMaxPageIndex()
        {
            return 500;

        }

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // A full-fetch request gets an empty result with no data and default counts, without
            // any database call.
            if (pageParam.isGetFull)
            {
                return new PageResult<List<RaldalinExtractOrder>>();
            }
      
            // Both stored procedures filter by distributor code, so a request without one returns
            // an empty result instead of querying.
            if (string.IsNullOrEmpty(pageParam.DistributorCode))
            {
                return new PageResult<List<RaldalinExtractOrder>>();
            }
            return this.GetOrderIndexList(db, pageParam, "销售订单");
        }

        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam, string bsType)
        {
            // Forces 200 rows per page and overwrites the caller's value on the shared pageParam,
            // so the procedure call and result.pageSize both use 200.
            pageParam.pageSize = 200;
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string orderNo = null;
            string beginTime = null;
            string endTime = null;
            WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname"); 
            // A missing filter key leaves its variable null, and that null is passed on as the
            // procedure parameter.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("bsType", bsType);
            db.AddInParam("sTime", beginTime);
            db.AddInParam("eTime", endTime);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.AddInParam("distributorCode", pageParam.DistributorCode);
            // The header procedure returns page rows first, then a single-cell total row count
            // that is read below; isRedo switches to the _redo variant.
            var ds = db.GetDataSetByProc(pageParam.isRedo? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            // An empty page returns zero counts with null data.
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinUploadExtractOrder> orderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            // Items are fetched only for the distinct ERP order numbers on this page, joined by
            // ToJoinSqlString into one parameter value.
            var erpOrderNoList = orderList.Select(p => p.ErpOrderNo).Distinct();

            db.AddInParam("bsType", bsType);
            db.AddInParam("ErpOrderNo", erpOrderNoList.ToJoinSqlString());
            db.AddInParam("distributorCode", pageParam.DistributorCode);
            DataTable orderItemListTable = db.GetDataTableByProc("RALDALIN_Extract_OrderItemList");
            // When no items come back, data is an empty list but the counts still come from the
            // header procedure's second table, so paging can continue past this page.
            if (orderItemListTable == null || orderItemListTable.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
                result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

                return result;
            }
            List<RaldalinUploadExtractOrderItem> orderItemList = orderItemListTable.ToEntitiyList<RaldalinUploadExtractOrderItem>();
            // Headers without matching items are left out, so data can hold fewer entries than the
            // page's header rows.
            List<RaldalinExtractOrder> listv6 = this.GetSalesOrderList(db, pageParam.shopId, bsType, orderList, orderItemList);
            result.data = listv6;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }
        /// <summary>
        /// Builds one output order for each header that has at least one matching item, changing
        /// that header in place; headers with no items are skipped and left untouched.
        /// </summary>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, string bsType, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> result = new List<RaldalinExtractOrder>();
            string typeCode = "";
            foreach (var syn in list)
            {
                // Items match on ErpOrderId and on ErpOrderType equal to the header's OrderType;
                // this runs before OrderType is rewritten below, so the match uses the original
                // value.
                List<RaldalinUploadExtractOrderItem> V6DetailsNew =
                    (from p in detailsList
                     where p.ErpOrderId == syn.ErpOrderId &&  p.ErpOrderType == syn.OrderType
                     select p).ToList(); 

                if (V6DetailsNew!=null&& V6DetailsNew.Any())
                {
                    syn.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    // The original type code is kept so that both the mapped code and the mapped
                    // name are derived from it rather than from the rewritten OrderTypeCode.
                    typeCode = syn.OrderTypeCode;
                    var TypeName = syn.OrderType;
                    syn.OrderTypeCode = BSE3OrderIndexHelper.UpOrderCode(typeCode);
                    syn.OrderType= BSE3OrderIndexHelper.UpOrderName(typeCode);
                    syn.OrderDetail.AddRange(V6DetailsNew); 
                    // The copy is taken after the type rewrite and item attachment but before
                    // OrderItems is summed, so the total reaches the output through OriginalInfo
                    // and UploadExtractOrder.
                    RaldalinExtractOrder extractOrder = syn.Copy<RaldalinExtractOrder>();
                    extractOrder.ShopId = shopId;
                    // OrderState takes the header's RedWord value.
                    extractOrder.OrderState = syn.RedWord;
                    // OrderItems is the sum of item quantities, e.g. items with Qty 2 and 3 give
                    // 5.
                    syn.OrderItems = syn.OrderDetail.Sum(p => p.Qty);
                    extractOrder.OriginalInfo = syn.GetJsonByObj();
                    extractOrder.UploadExtractOrder = syn;
                    result.Add(extractOrder);
                }


            }
            return result;
        }

    }
}
