/*
 * Reads a page of ERP order headers and their lines through stored procedures and turns them into
 * upload records for one shop; it also decides whether a product category is shared.
 * GetSalesWarehousingReceiptList runs the header procedure (or its redo variant) and fetches lines
 * once per distinct order type. It then attaches the lines to their headers by ErpOrderId, maps
 * the type codes through HHOrderIndexHelper and wraps each header together with its raw JSON.
 * ValidateCategory matches the category id against prefix rules.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V63
{
   public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// 获取 销售 出入库 订单 行
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db,ExtractQueryPageParam pageParam)
        {
            // Returned as is when the procedure yields nothing usable, giving the caller a page
            // with zero counts and no data assigned.
            PageResult<List<RaldalinExtractOrder>> data = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            var orderNo = "";
            // When a filter key is absent, TryGetValue leaves the variable null, and that null is
            // still passed on as the procedure parameter.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.AddInParam("shopId", pageParam.shopId);
            //订单时间范围
            var beginTime = "";
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            db.AddInParam("beginTime", beginTime);//比较Date 
            var endTime = "";
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("endTime", endTime);//比较Date
            var ds = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_Extract_OrderIndexList");
            // The procedure must return exactly two tables: first the page of headers, then a
            // single cell holding the total row count, which is read at the end.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0) return data;
            var orderList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>(); //订单
            //订单类型去重，
            var orderTypeCodeList = orderList.Select(p => p.OrderTypeCode).Distinct();
            var orderDetailListTemp = new List<RaldalinUploadExtractOrderItem>();
            // One detail call runs per distinct order type, with that type and the joined distinct
            // ErpOrderIds of the page's orders of that type; for example, five orders of two types
            // cost two calls.
            foreach (var item in orderTypeCodeList)
            {
                var subOrderList = orderList.Where(p => p.OrderTypeCode == item);
                var immput = subOrderList?.Select(p => p.ErpOrderId)?.Distinct();
                if (immput != null && immput.Count() != 0)
                {
                    db.AddInParam("shopId", pageParam.shopId);
                    db.AddInParam("orderType", item);
                    db.AddInParam("orderIds", immput.ToJoinSqlString());
                    var orderDetailList = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");
                    if (orderDetailList != null && orderDetailList.Rows.Count != 0)
                        orderDetailListTemp.AddRange(orderDetailList?.ToEntitiyList<RaldalinUploadExtractOrderItem>());
                }
            }

            var list = new List<RaldalinExtractOrder>();
            var orderNoTemp = "";
            // Headers with no matching detail rows are left out of the page data, while rowCount
            // still comes from the procedure.
            foreach (var item in orderList)
            {
                var subOrderItems = orderDetailListTemp.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (subOrderItems != null && subOrderItems.Any())
                {

                    //金额相关处理
                    subOrderItems.ForEach(p =>
                    {
                        // A line with zero or negative TaxMoney takes its DisMoney instead, so
                        // TaxMoney 0 with DisMoney 12.5 reports 12.5.
                        if (p.TaxMoney <= 0)
                            p.TaxMoney = p.DisMoney;
                    });
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(subOrderItems);
                    // The raw ERP type code is kept in orderNoTemp because OrderTypeCode is
                    // overwritten next, and UpOrderName still needs the original value.
                    orderNoTemp = item.OrderTypeCode;
                    //转换成系统单据代码
                    item.OrderTypeCode = HH.HHOrderIndexHelper.UpOrderCode(orderNoTemp);
                    item.OrderType = HH.HHOrderIndexHelper.UpOrderName(orderNoTemp);
                    // The copy is taken before OrderItems and the warehouse fallback are set on
                    // item, so those values reach the output only through OriginalInfo and
                    // UploadExtractOrder.
                    var uploamd = item.Copy<RaldalinExtractOrder>();
                    uploamd.ShopId = pageParam.shopId;
                    uploamd.OrderState = item.RedWord;
                    // Total quantity across all lines; for example, line quantities 2 and 3 give
                    // 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);

                    // A header whose WarehouseId is empty or 0 takes the warehouse of its first
                    // line; First cannot fail here because subOrderItems was checked to be
                    // non-empty.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                    {
                        var upd = item.OrderDetail.First();
                        item.WarehouseId = upd.WarehouseId;
                        item.WarehouseNo = upd.WarehouseNo;
                        item.WarehouseName = upd.WarehouseName;
                    }
                    uploamd.OriginalInfo = item.GetJsonByObj();
                    uploamd.UploadExtractOrder = item;
                    list.Add(uploamd);
                }
            }

            data.data = list;
            // The total row count comes from the second result table, and pageCount is derived
            // from it together with the page size.
            data.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            data.pageCount = pageHelper.getPageCount(data.rowCount, data.pageSize);
            return data;
        }

        /// <summary>
        /// 重写方法 验证从 ERP 获取的产品是否符合分享规则
        /// </summary>
        public override bool IsSupportByPtypeCategory()
        {
            return true;// 表示支持按照产品品类检测是否产品分享
        }
        /// <summary>
        /// Only the first matching rule counts, and shareRemark is set only when the result is
        /// share.
        /// </summary>
        public override EnumProductShareStatus ValidateCategory(Model.ErpProductShare.ShareFilterParams filterParams)
        {
            _ = filterParams.erpProductCategoryId.Trim().Length;
            // Only rules with IsIncludeReverse 2 apply. The length check keeps Substring in range,
            // and a rule hits when its trimmed ProductId is a prefix of the category id; for
            // example, rule 0102 matches category 010203 but not 0103.
            var rulesTemp = filterParams.rule.SKUShareRuleList.FirstOrDefault(x => x.IsIncludeReverse == 2 && filterParams.erpProductCategoryId.Trim().Length >= x.ProductId.Trim().Length && x.ProductId.Trim() == filterParams.erpProductCategoryId.Substring(0, x.ProductId.Trim().Length).Trim());
            if (rulesTemp != null)
            {
                filterParams.shareRemark = "通过品类命中分享";
                return EnumProductShareStatus.share;
            }
            return EnumProductShareStatus.noshare;
        }
    }
}
