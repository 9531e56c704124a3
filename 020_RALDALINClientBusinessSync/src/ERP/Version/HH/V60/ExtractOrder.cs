/*
 * Loads one page of order headers for extraction from the V60 ERP through stored procedures. It
 * fetches their detail lines with one call per order type and shapes each order that has details
 * into a RaldalinExtractOrder. The header procedure must return two tables, the headers and then
 * the total row count; otherwise an empty page comes back. Details are matched to headers by
 * ErpOrderId, and each raw header is kept as JSON in OriginalInfo.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using RALDALIN.Client.Model.Common;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V60
{
    public class ExtractOrder : IExtractOrder
    {

        /// <summary>
        ///采销是否支持根据支持按商品分类
        /// </summary>
        /// <returns></returns>
        public override Boolean IsSupportByPtypeCategory()
        {
            return false;
        }

        public override Boolean IsSupportByPtypeBrand()
        {
            return false;
        }

        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // This default page with zero counts is returned whenever the header procedure yields
            // nothing usable.
            var re = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0,

            };

            string orderNo = null;
            // A missing key leaves orderNo, beginTime or endTime null, and the value is still
            // added as a parameter.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.AddInParam("shopId", pageParam.shopId);

            string beginTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            db.AddInParam("beginTime", beginTime);
            string endTime = null;
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("endTime", endTime);
            // isRedo switches to the redo header procedure; the same parameters are passed to
            // either procedure.
            DataSet _dset = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo_v60" : "RALDALIN_ExtractOrderIndexList_v60");
            if (_dset == null
                || _dset.Tables == null
                || _dset.Tables.Count != 2
                || _dset.Tables[0].Rows.Count == 0)
            {
                return re;
            }
            var orderList = _dset.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();
            var orderTypes = orderList.Select(p => p.OrderTypeCode).Distinct();
            var orderItem = new List<RaldalinUploadExtractOrderItem>();
            foreach (var item in orderTypes)
            {
                // Details are fetched per order type, and the distinct ids of that type are passed
                // as one joined string. shopId is added again before each call.
                var ids = orderList.Where(p => p.OrderTypeCode == item)?.Select(p => p.ErpOrderId).Distinct();
                if (ids != null && ids.Count() != 0)
                {
                    db.AddInParam("shopId", pageParam.shopId);
                    db.AddInParam("orderType", item);
                    db.AddInParam("orderIds", ids.ToJoinSqlString());
                    DataTable _dtable = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList_v60");
                    if (_dtable != null && _dtable.Rows.Count != 0)
                    {
                        orderItem.AddRange(_dtable?.ToEntitiyList<RaldalinUploadExtractOrderItem>());
                    }
                }
            }
            var result = new List<RaldalinExtractOrder>();
            var oldid = "";
            foreach (var item in orderList)
            {

                var orderdetail = orderItem.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                // An order whose details came back empty is left out of the result, which also
                // means First() below always has an element.
                if (orderdetail == null || !orderdetail.Any())
                {

                    continue;
                }
                orderdetail.ForEach(p =>
                {
                    // Lines with zero or negative TaxMoney fall back to DisMoney.
                    if (p.TaxMoney <= 0)
                    {
                        p.TaxMoney = p.DisMoney;
                    }

                });
                // The UsedType flip depends on this order's raw type code, checked before the code
                // is converted below.
                if (item.OrderTypeCode == "142")
                {
                    orderdetail.ForEach(p =>
                    {
                        p.UsedType = p.UsedType == 1 ? 2 : 1;
                    });
                }
                item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                item.OrderDetail.AddRange(orderdetail);
                oldid = item.OrderTypeCode;
                // The raw code is stored in oldid before the code and name are converted, because
                // both conversions need the unconverted value.
                item.OrderTypeCode = HHOrderIndexHelper.UpOrderCode(oldid);
                item.OrderType = HHOrderIndexHelper.UpOrderName(oldid);
                // The copy is taken after the code and name conversion, so order carries the
                // converted values. OrderItems, the warehouse fallback and the red-word flip below
                // are applied to item afterwards and reach OriginalInfo and UploadExtractOrder.
                var order = item.Copy<RaldalinExtractOrder>();
                order.ShopId = pageParam.shopId;
                order.OrderState = item.RedWord;
                item.OrderItems = item.OrderDetail.Sum(p => p.Qty);
                // A header warehouse that converts to 0 takes the id, number and name of the first
                // detail line's warehouse.
                if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                {
                    var p = item.OrderDetail.First();
                    item.WarehouseId = p.WarehouseId;
                    item.WarehouseNo = p.WarehouseNo;
                    item.WarehouseName = p.WarehouseName;
                }
                item.OrderDetail.ForEach(p =>
                {

                    // Red-word T lines flip UsedType again, 1 to 2 and anything else to 1. On a
                    // 142 order, a line that starts at 1 becomes 2 above and goes back to 1 here.
                    if (p.RedWord == "T")
                    {
                        p.UsedType = p.UsedType == 1 ? 2 : 1;
                    }
                });

                order.OriginalInfo = item.GetJsonByObj();
                order.UploadExtractOrder = item;
                result.Add(order);

            }

            re.data = result;
            // The total comes from the first cell of the second table, and the page count is
            // derived from it using the requested page size.
            re.rowCount = _dset.Tables[1].Rows[0][0].ToInt32IfNull(0);
            re.pageCount = pageHelper.getPageCount(re.rowCount, re.pageSize);
            return re;
        }

    }
}
