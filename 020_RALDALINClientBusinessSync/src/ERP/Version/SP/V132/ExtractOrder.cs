/*
 * Builds the pages of sales and warehousing orders to upload, plus a category check used for
 * product sharing. GetSalesWarehousingReceiptList calls a paging procedure, or its redo variant
 * when isRedo is set, to get order headers and a total count. It then calls
 * RALDALIN_Extract_OrderDetailList once for each distinct order type to fetch the lines. Each
 * header gets its own lines, its type code mapped through HHOrderIndexHelper, and is wrapped in a
 * RaldalinExtractOrder that carries a JSON snapshot. ValidateCategory returns Cancel only when a
 * reverse-share rule matches the start of the category id.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.ERP.Version.HH;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.ErpProductShare;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    //HH单据上传业务
    public class ExtractOrder : IExtractOrder
    {
        /// <summary>
        /// 销售入库单
        /// (进、销售单/批发单/贷记单；购物返回单、销售回传单)
        /// </summary>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {

            // When the procedure returns nothing usable, this object is returned as is, with no
            // data and zero counts.
            PageResult<List<RaldalinExtractOrder>> pageResult = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0,
            };

            string orderNo = null;
            // TryGetValue leaves orderNo null when the key is missing, so the procedure then gets
            // a null order number. The same applies to BeginTime and EndTime below.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            db.AddInParam("orderNo", orderNo);//单据编号 
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);
            db.AddInParam("shopId", pageParam.shopId);

            string beginTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            db.AddInParam("beginTime", beginTime);
            string endTime = null;
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);
            db.AddInParam("endTime", endTime);
            // isRedo chooses between two procedures; both take the same parameter set.
            DataSet resultData = db.GetDataSetByProc(pageParam.isRedo ? "RALDALIN_Extract_OrderIndexList_redo" : "RALDALIN_ExtractOrderIndexList");

            // The procedure must return exactly two tables: the header rows first, then the total
            // row count in the first cell of the second table.
            if (resultData == null || resultData.Tables == null || resultData.Tables.Count != 2 || resultData.Tables[0].Rows.Count == 0)
                return pageResult;

            //根据数据列表获取每个单据的明细
            List<RaldalinUploadExtractOrder> orderList = resultData.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();


            //取得所有单据类型
            IEnumerable<string> types = orderList.Select(p => p.OrderTypeCode).Distinct();

            //获取每个单据明细
            List<RaldalinUploadExtractOrderItem> items = new List<RaldalinUploadExtractOrderItem>();

            // One detail query is run per distinct OrderTypeCode, with that type's distinct
            // ErpOrderIds passed as a single string built by ToJoinSqlString.
            foreach (var type in types)
            {
                IEnumerable<string> orderIds = orderList.Where(p => p.OrderTypeCode == type)?.Select(p => p.ErpOrderId).Distinct();
                if (orderIds != null && orderIds.Count() != 0)
                {
                    db.AddInParam("shopId", pageParam.shopId);
                    db.AddInParam("orderType", type);
                    db.AddInParam("orderIds", orderIds.ToJoinSqlString());

                    DataTable itemResultData = db.GetDataTableByProc("RALDALIN_Extract_OrderDetailList");

                    // A type that returns no detail rows adds nothing, and its headers are dropped
                    // below.
                    if (itemResultData == null || itemResultData.Rows.Count == 0) continue;

                    items.AddRange(itemResultData?.ToEntitiyList<RaldalinUploadExtractOrderItem>());
                }
            }

            List<RaldalinExtractOrder> resultList = new List<RaldalinExtractOrder>();

            string currentOrderType = "";
            foreach (var item in orderList)
            {
                // Lines are matched on ErpOrderId alone, so detail rows from any type with the
                // same id are attached. Headers without lines are left out of data, but rowCount
                // still uses the procedure's total.
                List<RaldalinUploadExtractOrderItem> currentItems = items.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if (currentItems != null && currentItems.Any())
                {
                    currentItems.ForEach(p =>
                    {
                        // A TaxMoney of zero or less is replaced by DisMoney. For example,
                        // TaxMoney 0 and DisMoney 95.5 give 95.5.
                        if (p.TaxMoney <= 0)
                        {
                            p.TaxMoney = p.DisMoney;
                        }
                    });

                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    item.OrderDetail.AddRange(currentItems);

                    // The ERP code is kept in currentOrderType because OrderTypeCode is
                    // overwritten on the next line, and UpOrderName must still read the original
                    // code.
                    currentOrderType = item.OrderTypeCode;
                    item.OrderTypeCode = HHOrderIndexHelper.UpOrderCode(currentOrderType);
                    item.OrderType = HHOrderIndexHelper.UpOrderName(currentOrderType);

                    // orderItem is taken from item at this point. OrderItems and the warehouse
                    // fallback are set on item afterwards and reach the result through
                    // OriginalInfo and UploadExtractOrder.
                    var orderItem = item.Copy<RaldalinExtractOrder>();
                    orderItem.ShopId = pageParam.shopId;
                    orderItem.OrderState = item.RedWord;
                    // OrderItems is the total quantity of the lines. For example, lines of 2 and 3
                    // give 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);

                    // A header with a null, empty or zero warehouse id takes the warehouse of its
                    // first line. currentItems is non-empty here, so there is always a first line.
                    if (item.WarehouseId.ToInt32IfNullOrEmpty(0) == 0)
                    {
                        var firstItem = item.OrderDetail.First();
                        item.WarehouseId = firstItem.WarehouseId;
                        item.WarehouseNo = firstItem.WarehouseNo;
                        item.WarehouseName = firstItem.WarehouseName;
                    }
                    orderItem.OriginalInfo = item.GetJsonByObj();
                    orderItem.UploadExtractOrder = item;
                    resultList.Add(orderItem);
                }
            }
            pageResult.data = resultList;
            // The total count comes from the second table, and pageHelper turns it and pageSize
            // into pageCount.
            pageResult.rowCount = resultData.Tables[1].Rows[0][0].ToInt32IfNull(0);
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
        }


        /// <summary>
        /// 判断是否可用
        /// </summary>
        /// <param name="filterParams"></param>
        /// <returns></returns>
        public override EnumProductShareStatus ValidateCategory(ShareFilterParams filterParams)
        {
            // A rule applies only when IsIncludeReverse is 2 and its trimmed ProductId is a prefix
            // of the category id. For example, rule "01" and category "0102" match, which sets
            // shareRemark and returns Cancel.
            var productCategory = filterParams.erpProductCategoryId.Trim();

            //如果反选品类命中，则需要取消分享
            var reverseRule = filterParams.rule.SKUShareRuleList.FirstOrDefault(x => x.IsIncludeReverse == 2 && filterParams.erpProductCategoryId.Trim().Length >= x.ProductId.Trim().Length && x.ProductId.Trim() == filterParams.erpProductCategoryId.Substring(0, x.ProductId.Trim().Length).Trim());
            if (reverseRule != null)
            {
                filterParams.shareRemark = "通过品类命中分享";
                return EnumProductShareStatus.Cancel;
            }

            // Fail is returned whenever no reverse rule matches, including when the rule list is
            // empty.
            return EnumProductShareStatus.Fail;

        }



        /// <summary>
        /// 是否判断单据有变动
        /// </summary>
        public override bool isSupportCheckBillChange { get { return true; } }
    }
}
