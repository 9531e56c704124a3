/*
 * Builds a page of ERP orders for upload in three steps. getBillIndex runs a paged stored
 * procedure for order headers, getBillDetail fetches their lines with one procedure call per
 * distinct ERP type code, and getResultData joins lines to headers, maps the type code to
 * EnumUpOrderType and wraps each header in a RaldalinExtractOrder. getResultData overwrites
 * OrderTypeCode in place, so getBillDetail must run first while the codes are still the raw ERP
 * values. Headers with no lines are left out of the page, but rowCount still comes from the index
 * query.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFSP.V94
{
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// Keys are raw ERP bill type codes as held in OrderTypeCode; getOrderType reads them, and
        /// any code not listed falls through to its fallback value.
        /// </summary>
        private Dictionary<string, EnumUpOrderType> billTypeMapper = new Dictionary<string, EnumUpOrderType> {
            {"34",EnumUpOrderType.d_销售单 },
            {"6",EnumUpOrderType.销售退货单 },
            {"241",EnumUpOrderType.ERP销售单_拒收转退货 },
            {"421",EnumUpOrderType.ERP销售单_拒收转换货 },
            {"11",EnumUpOrderType.采购单 },
            {"45",EnumUpOrderType.采购订单 },
            {"242",EnumUpOrderType.ERP采购单_拒收转退货 },
            {"422",EnumUpOrderType.ERP采购退货单 },
            {"91",EnumUpOrderType.ERP采购单_换货 },
            {"92",EnumUpOrderType.采购退货换货单_外购 },
            {"9",EnumUpOrderType.出库单 },
            {"14",EnumUpOrderType.库存调整单_调增 },
            {"16",EnumUpOrderType.库存调整单_调减 },

        };
        /// <summary>
        /// 缓冲区收货入库单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {

            var result = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0,
            };

            var rowCount = 0;

            // rowCount is the total across all pages as reported by the index procedure, not the
            // number of headers in this page.
            var list = getBillIndex(db, pageParam, out rowCount);

            // Distinct codes decide how many detail queries run; for example, headers typed "34",
            // "34" and "6" give two calls.
            var orderTypeCode = list.Select(p => p.OrderTypeCode).Distinct().ToList();

            var detailsList = getBillDetail(db, pageParam, list, orderTypeCode);
            var data = getResultData(pageParam, list, detailsList);

            result.data = data;
            result.rowCount = rowCount;
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }

        /// <summary>
        /// An empty header list runs no query and returns an empty list.
        /// </summary>
        private List<RaldalinUploadExtractOrderItem> getBillDetail(IDataBase db, QueryPageParam pageParam, List<RaldalinUploadExtractOrder> list, List<string> orderTypeCode)
        {
            List<RaldalinUploadExtractOrderItem> details = new List<RaldalinUploadExtractOrderItem>();
            foreach (var item in orderTypeCode)
            {
                var orderIds = list.Where(p => p.OrderTypeCode == item)?.Select(p => p.ErpOrderId).Distinct();
                if (orderIds != null && orderIds.Count() > 0)
                {
                    db.AddInParam("shopId", pageParam.shopId);
                    db.AddInParam("orderType", item);
                    // Every ERP order ID of this type goes into one parameter, joined by
                    // ToJoinSqlString, so the procedure receives the whole batch at once.
                    db.AddInParam("orderIds", orderIds.ToJoinSqlString());
                    var table = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");

                    if (table != null && table.Rows.Count > 0)
                    {
                        details.AddRange(table?.ToEntitiyList<RaldalinUploadExtractOrderItem>());
                    }
                }
            }
            return details;
        }
        private List<RaldalinExtractOrder> getResultData(QueryPageParam pageParam, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> result = new List<RaldalinExtractOrder>();
            string erpOrderTypeCode = "";
            foreach (var item in list)
            {
                // Only "False" or "0" become "F"; any other value, null included, becomes "T", and
                // that flag is copied onto every line and into OrderState.
                item.RedWord = item.RedWord == "False" || item.RedWord == "0" ? "F" : "T";

                // Lines are matched to headers by ErpOrderId alone; a header with no lines is
                // skipped and never reaches the result.
                var details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();

                if (details != null && details.Any())
                {
                    details.ForEach(n =>
                    {
                        n.RedWord = item.RedWord;
                    });
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(details);
                    erpOrderTypeCode = item.OrderTypeCode;
                    var orderType = getOrderType(erpOrderTypeCode);
                    // The raw code becomes the enum's numeric value and OrderType its description,
                    // both set before Copy is called.
                    item.OrderTypeCode = ((int)orderType).ToString();
                    item.OrderType = EnumHelper.GetMemberDescription(orderType);
                    var result_item = item.Copy<RaldalinExtractOrder>();
                    result_item.ShopId = pageParam.shopId;
                    result_item.OrderState = item.RedWord;
                    // OrderItems and the warehouse fallback below are set on item after Copy; the
                    // result reaches them through OriginalInfo and UploadExtractOrder.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                    // A null, empty or zero header warehouse is replaced by the first line's
                    // warehouse.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                    {
                        //商派的入库单没有主表仓库，因此用明细的仓库，并且只能单个仓库推送。
                        var details_item = item.OrderDetail.First();
                        item.WarehouseId = details_item.WarehouseId;
                        item.WarehouseNo = details_item.WarehouseNo;
                        item.WarehouseName = details_item.WarehouseName;
                    }
                    result_item.OriginalInfo = item.GetJsonByObj();
                    result_item.UploadExtractOrder = item;
                    result.Add(result_item);
                }
            }
            return result;
        }

        protected List<RaldalinUploadExtractOrder> getBillIndex(IDataBase db, ExtractQueryPageParam pageParam, out int rowCount)
        {

            rowCount = 0;
            string orderNo = null;
            string beginTime = null;
            string endTime = null;
            // A missing filter key leaves its value null, and null is passed to the procedure as
            // is.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            // isRedo switches to the _redo variant, which takes the same six parameters.
            var ds = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            // No dataset or an empty first table gives an empty list with rowCount 0; otherwise
            // the second table's first cell holds the total.
            if (ds?.Tables == null || ds.Tables[0].Rows.Count == 0)
            {
                return new List<RaldalinUploadExtractOrder>();
            }
            rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);

            return ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
        }

        protected EnumUpOrderType getOrderType(string erpbillType)
        {
            if (billTypeMapper.ContainsKey(erpbillType))
                return billTypeMapper[erpbillType];
            // A code missing from billTypeMapper gives this fixed value cast to the enum instead
            // of throwing.
            return (EnumUpOrderType)9999999;
        }

    }
}
