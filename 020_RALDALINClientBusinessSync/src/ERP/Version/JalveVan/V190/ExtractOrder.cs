/*
 * Pulls ERP order headers and their lines through stored procedures in raldalin_sys_data and turns
 * them into RaldalinExtractOrder records for upload. GetOrderList runs an index procedure for one
 * business type and fetches the detail lines for the returned order numbers. It hands both to the
 * sales or buy mapper chosen by that type. The mappers attach matching lines, set the type code
 * and name, sum quantities (and amounts for purchases), and keep the JSON of the source header.
 * GetSalesWarehousingReceiptList gathers six order types into one unpaged result through the
 * inherited GetOrderListByType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.SDK.JalveVan;
using System.Data;
using RALDALIN.SDK.JalveVan.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V190
{
    public class ExtractOrder : V120.ExtractOrder
    {

        /// <summary>
        /// 销售订单
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {

            // All six types are collected into one list. The page size is forced to 100, and the
            // caller's page number applies only to the first type.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
            List<RaldalinExtractOrder> data = new List<RaldalinExtractOrder>();

            pageParam.pageSize = 100;
            GetOrderListByType(db, pageParam, (int)ERPOrderTypeMap.SalesOrderIn, ref data);//　销售订单

            // Paging restarts at page 1 for each following type.
            pageParam.pageIndex = 1;
            GetOrderListByType(db, pageParam, (int)ERPOrderTypeMap.SalesRefundOrder, ref data);//　销售退货/退货订单

            pageParam.pageIndex = 1;
            GetOrderListByType(db, pageParam, (int)ERPOrderTypeMap.BuyOrder, ref data);//　采购订单

            pageParam.pageIndex = 1;
            GetOrderListByType(db, pageParam, (int)ERPOrderTypeMap.BuyReturnOrder, ref data);//　采购退货/退货订单

            pageParam.pageIndex = 1;
            GetOrderListByType(db, pageParam, (int)ERPOrderTypeMap.BarterBorrow, ref data);//　换出/换货订单

            pageParam.pageIndex = 1;
            GetOrderListByType(db, pageParam, (int)ERPOrderTypeMap.ChangeOrder, ref data);//　换入/换货订单
            result.data = data;
            // The result is one page holding everything gathered, so rowCount is the list length
            // and pageCount is 1.
            result.rowCount = data.Count();
            result.pageCount = 1;
            // pageParam is shared with the caller and is left with pageSize 100 and pageIndex 251
            // after return.
            pageParam.pageIndex = 251;
            return result;
        }
        /// <summary>
        /// 通过调存储过程的形式去抓取特定类型的订单 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractOrder>> GetOrderList(IDataBase db, ExtractQueryPageParam pageParam, int businesstype)
        {
            // Starts as an empty page; every early return hands back this object with zero rows
            // and zero pages.
            PageResult<List<RaldalinExtractOrder>> data = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            string orderNo = null;
            string beginTime = null;
            string endTime = null;

            // The ERP database name comes from app settings keyed by the shop ID and is passed to
            // both procedures.
            string dbName = global::RALDALIN.Client.Infrastructure.WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "dbname");

            // A missing filter leaves orderNo, beginTime or endTime null, and the null is passed
            // to the procedure as such.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("businesstype", businesstype);
            //过滤货单的开始时间和结束时间
            db.AddInParam("beginTime", beginTime);
            db.AddInParam("endTime", endTime);

            db.AddInParam("orderNo", orderNo);
            db.AddInParam("pageIndex", pageParam.pageIndex);
            db.AddInParam("pageSize", pageParam.pageSize);

            // isRedo true selects the redo variant of the index procedure. Its first table holds
            // the order headers and its second holds the total row count.
            var dataSetx = db.GetDataSetByProc(pageParam.isRedo == true ? "raldalin_sys_data..RALDALIN_Extract_OrderIndexList_redo" : "raldalin_sys_data..RALDALIN_Extract_OrderIndexList");

            // With no header rows there is nothing to map, so the empty page is returned.
            if (dataSetx == null || dataSetx.Tables == null || dataSetx.Tables[0].Rows.Count == 0)
            {
                return data;
            }

            var listOrder = dataSetx.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();//获取订单头

            // The detail procedure gets its own parameters, including the distinct ERP order IDs
            // of this page joined into one SQL string.
            db.AddInParam("businesstype", businesstype);
            db.AddInParam("shopId", pageParam.shopId);
            db.AddInParam("dbName", dbName);
            db.AddInParam("orderNos", listOrder.Select(p => p.ErpOrderId).Distinct().ToJoinSqlString());
            //获取订单明细表
            DataTable dt = new DataTable();
            dt = db.GetDataTableByProc(pageParam.isRedo == true ? "raldalin_sys_data..RALDALIN_Extract_OrderDetailList" : "raldalin_sys_data..RALDALIN_Extract_OrderDetailList");

            // If the headers have no detail lines at all, an empty page is returned, even though
            // the index call found rows.
            if (dt == null || dt.Rows.Count == 0)
            {
                return data;
            }
            var listOrderDetail = dt.ToEntitiyList<RaldalinUploadExtractOrderItem>();//获取订单明细

            var listResom = new List<RaldalinExtractOrder>();
            // Change, barter, sales and sales refund types use the sales mapper, and the two
            // purchase types use the buy mapper. Any other type leaves the list empty.
            switch (businesstype)
            {
                case (int)ERPOrderTypeMap.ChangeOrder:
                case (int)ERPOrderTypeMap.BarterBorrow:
                case (int)ERPOrderTypeMap.BarterDelete:
                case (int)ERPOrderTypeMap.SalesOrderIn://销售出库
                case (int)ERPOrderTypeMap.SalesRefundOrder://{退货申请/退货单}
                    listResom = GetSalesOrderList(db, pageParam.shopId, businesstype, listOrder, listOrderDetail);
                    break;
                case (int)ERPOrderTypeMap.BuyOrder://采购入库
                case (int)ERPOrderTypeMap.BuyReturnOrder://采购退货
                    listResom = GetBuyOrderList(db, pageParam.shopId, businesstype, listOrder, listOrderDetail);
                    break;
            }
            data.data = listResom;
            // The total comes from the first cell of the index procedure's second table.
            // pageHelper derives pageCount from it and the page size.
            data.rowCount = dataSetx.Tables[1].Rows[0][0].ToInt32IfNull();
            data.pageCount = pageHelper.getPageCount(data.rowCount, data.pageSize);
            return data;
        }
        /// <summary>
        ///  销售类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="businesstype"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected override List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, int businesstype, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> listReceipt = new List<RaldalinExtractOrder>();

            foreach (var item in list)
            {
                // Lines are matched to a header by ErpOrderId; a header with no lines is left out
                // of the result.
                var detailsL = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();

                if (detailsL != null && detailsL.Any())
                {
                    //需要上传的订单明细
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    //设置货单类型
                    item.OrderTypeCode = JalveVanOrderIndexHelper.UpOrderCode(businesstype.ToString());
                    // The code and the name both come from the helper, keyed by the business type
                    // as a string.
                    item.OrderType = JalveVanOrderIndexHelper.UpOrderName(businesstype.ToString());


                    item.OrderDetail.AddRange(detailsL);
                    // The copy is taken after OrderDetail and the type fields are set. ShopId and
                    // OrderState (taken from RedWord) are then set on the copy only.
                    RaldalinExtractOrder obj = item.Copy<RaldalinExtractOrder>();
                    obj.ShopId = shopId;

                    obj.OrderState = item.RedWord;
                    // The quantity total is set on the header before OriginalInfo is built from
                    // it; lines with Qty 2 and 3 give OrderItems 5.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);//订单商品总数
                    obj.OriginalInfo = item.GetJsonByObj();
                    // The header itself, with its lines, stays attached to the record for the
                    // upload step.
                    obj.UploadExtractOrder = item;
                    listReceipt.Add(obj);

                }
            }
            return listReceipt;
        }

        /// <summary>
        /// 采购类型
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="businesstype"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        /// <returns></returns>
        protected override List<RaldalinExtractOrder> GetBuyOrderList(IDataBase db, int shopId, int businesstype, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> listReceipt = new List<RaldalinExtractOrder>();

            foreach (var item in list)
            {
                // Uses the same matching as the sales mapper, so headers lacking lines are
                // dropped.
                var detailsL = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();

                if (detailsL != null && detailsL.Any())
                {
                    //需要上传的订单明细
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    //设置货单类型
                    item.OrderTypeCode = JalveVanOrderIndexHelper.UpOrderCode(businesstype.ToString());
                    item.OrderType = JalveVanOrderIndexHelper.UpOrderName(businesstype.ToString());
                    item.OrderDetail.AddRange(detailsL);
                    RaldalinExtractOrder obj = item.Copy<RaldalinExtractOrder>();
                    obj.ShopId = shopId;

                    obj.OrderState = item.RedWord;
                    // Besides the quantity, purchase orders total Money, DisMoney and TaxMoney
                    // over their lines; for example, lines with Money 100 and 50 give
                    // OrderTradeTotal 150.
                    item.OrderItems = item.OrderDetail.Sum(p => p.Qty);//订单商品总数
                    //订单的价税合计
                    item.OrderTradeTotal = item.OrderDetail.Sum(p => p.Money);
                    //订单的实收金额
                    item.OrderTotal = item.OrderDetail.Sum(p => p.DisMoney);

                    //订单的税额合计
                    item.OrderTaxTotal = item.OrderDetail.Sum(p => p.TaxMoney);
                    // These totals are set before OriginalInfo is serialised from the header.
                    obj.OriginalInfo = item.GetJsonByObj();
                    obj.UploadExtractOrder = item;
                    listReceipt.Add(obj);

                }
            }
            return listReceipt;
        }
    }
}
