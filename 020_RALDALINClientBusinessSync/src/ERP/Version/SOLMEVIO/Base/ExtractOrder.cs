/*
 * Pulls bills from the ERP tables and turns them into RaldalinExtractOrder models. It also finds
 * orders that were extracted before but no longer match a qualifying bill.
 * GetSalesWarehousingReceiptList fixes the page size and calls GetOrderIndexList. That method runs
 * a paged header query plus found_rows(), then a line-item query for the header IDs on that page.
 * GetSalesOrderList then joins the lines to their headers, sums the totals and sets each line's
 * UsedType through getUsedType. GetDeleteOrderInfo works on its own: it compares
 * raldalin_sys_data.qctextractorder with bill_information over the last 30 days.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System.Runtime.ConstrainedExecution;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using static RALDALIN.Client.Business.Sync.Base.SyncFrom;
using System.Security.Policy;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SOLMEVIO.Base
{
    /// <summary>
    /// 提取单据
    /// </summary>
    public class ExtractOrder : IExtractOrder
    {


        public override PageResult<List<RaldalinExtractOrder>> GetSalesWarehousingReceiptList(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The caller's pageSize is overwritten on pageParam itself, so every page holds at
            // most 100 headers.
            pageParam.pageSize = 100;
            return GetOrderIndexList(db, pageParam);
        }
        /// <summary>
        /// 通用接口方法
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private PageResult<List<RaldalinExtractOrder>>
            GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam)

        {

            // This is also what the method returns when no header rows are found: the counts are 0
            // and data is left unset.
            PageResult<List<RaldalinExtractOrder>> Result = new PageResult<List<RaldalinExtractOrder>>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };




            string orderNo;
            string startTime;
            string endTime;
            // A missing key leaves the variable null. dicWhere itself must not be null, or
            // TryGetValue throws.
            pageParam.dicWhere.TryGetValue("orderNo", out orderNo);
            pageParam.dicWhere.TryGetValue("BeginTime", out startTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            // If no range is given, it defaults to the 180 days before now.
            endTime = !endTime.IsNullOrEmpty() ? endTime : DateTime.Now.ToString();
            startTime = !startTime.IsNullOrEmpty() ? startTime : DateTime.Now.AddDays(-180).ToString();

            DateTime dataTime = DateTime.Parse("2024-01-01");
            // A start before 2024-01-01 is raised to that date. For example, "2023-06-01" becomes
            // "2024-01-01".
            if (startTime.ToDateTimeNullable(dataTime) < dataTime)
            {
                startTime = "2024-01-01";
            }
            DateTime parsedTime;
            // Both bounds are rewritten as yyyy-MM-dd HH:mm:ss for the SQL literals. An unparsable
            // start falls back to 2024-01-01 00:00:00, and an unparsable end falls back to now.
            // For example, "2024/3/5" becomes "2024-03-05 00:00:00".
            startTime = DateTime.TryParse(startTime, out parsedTime) ? parsedTime.ToString("yyyy-MM-dd HH:mm:ss") : dataTime.ToString("yyyy-MM-dd HH:mm:ss");
            endTime = DateTime.TryParse(endTime, out parsedTime) ? parsedTime.ToString("yyyy-MM-dd HH:mm:ss") : DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // In incremental mode a bill is kept only if it has no qctextractorder row, its row
            // has IsSync -1, or its UPDATE_TIME differs from the stored BillUpdateTime. When
            // isRedo is set, the filter is dropped and every bill in the date range comes back.
            string whereSql = "AND(  d.Id IS NULL  OR d.IsSync=-1 OR a.UPDATE_TIME <> d.BillUpdateTime )";
            if (pageParam.isRedo)
            {
                whereSql = "";
            }

            //订单汇总
            string sql = $@"
                                 SELECT  sql_calc_found_rows 'F' RedWord,a.`BILL_ID` ErpOrderId, a.`BT_ID` OrderTypeCode,b.BT_NAME OrderType,
                                   CONCAT(a.`BILL_CODE` ,'-',a.`BILL_ID`) ErpOrderNo, a.`BILL_DATE` BillDate, a.`CUSTOMER_ID` ErpUserId,c.CUSTOMER_CODE ErpUserCode,c.CUSTOMER_NAME ErpUserName, a.`UPDATE_TIME` BillUpdateTime,  a.`CREATE_TIME` BillCreateTime,e.WH_ID WarehouseId,e.WH_CODE WarehouseNo,e.WH_NAME WarehouseName  
                                 FROM `bill_information` a INNER JOIN bill_type b ON a.BT_ID = b.BT_ID 
                                 INNER JOIN contact_customer c ON a.CUSTOMER_ID = c.CUSTOMER_ID  
                                 INNER JOIN ware_house e ON CASE WHEN  a.WHOUT_ID IS NULL THEN A.WHIN_ID ELSE A.WHOUT_ID END = e.WH_ID 
                                 LEFT JOIN raldalin_sys_data.qctextractorder d ON D.ErpOrderId=a.BILL_ID                                 
                                 WHERE a.STATE = 3 and a.BT_ID   IN (2,3,4,5,8,9,10,11) 
                                  " + whereSql + $@" AND a.BILL_DATE >='{startTime}' AND a.BILL_DATE <= '{endTime}' limit {(pageParam.pageIndex - 1) * pageParam.pageSize},{pageParam.pageSize};
                                 select found_rows();"
                ;

            var ds = db.GetDataSet(sql);

            // An empty page returns early, so Tables[1] is read only when the first table has
            // rows.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return Result;
            }
            List<RaldalinUploadExtractOrder> list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractOrder>();

            // The distinct header IDs become the IN list of the detail query, so lines are loaded
            // only for headers on this page.
            var ErpOrders = list.Select(p => p.ErpOrderId).Distinct();
            //订单详情
            sql = $@"
                        SELECT
	                         b.BILL_ID ErpOrderId,
	                        CONCAT( b.`BILL_CODE`, '-', b.`BILL_ID` ) ErpOrderNo,
	                        c.GOODS_ID ErpProductId,
	                        c.GOODS_CODE ErpProductNo,
	                        c.GOODS_NAME ErpProductName,
	                        a.MEAS_ID UnitId,
	                        a.MEAS_ID SaleUnitId,
	                        d.MEAS_NAME UnitName,
	                        d.MEAS_NAME SaleUnitName,
	                        e.MEAS_BARCODE UnitBarCode,
	                        e.MEAS_BARCODE SaleUnitBarCode,
	                        a.GOODS_NUM Qty,
	                        a.GOODS_NUM SaleQty,
	                        a.GOODS_PRICE Price,
                            1 UnitRate,
	                        ifnull(a.DISCOUNT_TOTALPRICE, 0 ) Money,
	                        a.GOODS_DISCOUNT Discount,
	                        a.DISCOUNT_PRICE DisPrice,
	                        ifnull(a.DISCOUNT_TOTALPRICE, 0 ) DisMoney,
	                        a.`GOODS_TYPE` ProductType,
	                        0 TaxRate,
                            'F' RedWord,
	                        0 Tax,
	                        a.DISCOUNT_PRICE	TaxedPrice,
	                        ifnull(a.DISCOUNT_TOTALPRICE, 0 ) TaxMoney,
	                        ifnull(a.BATCH_CODE,'') JobNumber,
	                        f.WH_ID WarehouseId,
	                        f.WH_CODE WarehouseNo,
	                        f.WH_NAME WarehouseName,
                            '' Standard,
                            '' Model
                        FROM
	                        dtl_goodsbill a
	                        INNER JOIN bill_information b ON a.BILL_ID = b.BILL_ID
	                        INNER JOIN goods c ON a.GOODS_ID = c.GOODS_ID
	                        INNER JOIN ware_house f ON CASE WHEN b.WHOUT_ID IS NULL THEN b.WHIN_ID ELSE b.WHOUT_ID 	END = f.WH_ID
	                        LEFT JOIN measurement d ON a.MEAS_ID = d.MEAS_ID
	                        LEFT JOIN goods_measurement e ON a.GOODS_ID = e.GOODS_ID 
	                        AND a.MEAS_ID = e.MEAS_ID 
	                        AND e.IS_BASUNIT = 1 
                        WHERE
	                        b.BILL_ID IN({ ErpOrders.ToJoinSqlString()})";
            var arr = db.GetDataTable(sql).ToEntitiyList<RaldalinUploadExtractOrderItem>();
            //组装单据数据
            var data = GetSalesOrderList(db, pageParam.shopId, list, arr);

            Result.data = data;
            // The total from found_rows() counts every header that matched, including headers
            // GetSalesOrderList later drops because they have no lines.
            Result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            Result.pageCount = pageHelper.getPageCount(Result.rowCount, Result.pageSize);
            return Result;
        }
        /// <summary>
        /// 封装订单数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="shopId"></param>
        /// <param name="list"></param>
        /// <param name="detailsList"></param>
        protected virtual List<RaldalinExtractOrder> GetSalesOrderList(IDataBase db, int shopId, List<RaldalinUploadExtractOrder> list, List<RaldalinUploadExtractOrderItem> detailsList)
        {
            List<RaldalinExtractOrder> Result = new List<RaldalinExtractOrder>();
            // A header with no matching lines is not added, so a page can hold fewer models than
            // header rows.
            foreach (var item in list)
            {
                var details = detailsList.Where(p => p.ErpOrderId == item.ErpOrderId).ToList();
                if ((details != null) && (details.Any()))
                {
                    item.OrderDetail = new List<RaldalinUploadExtractOrderItem>();
                    // OrderTotal sums Money, and the other two totals both sum TaxMoney. Since the
                    // query fills both from the same column, all three are equal; for example,
                    // lines of 10 and 5.5 give 15.5 each.
                    item.OrderTotal = details.Sum(n => n.Money);//折后总价
                    item.OrderTaxTotal = details.Sum(n => n.TaxMoney);//含税
                    item.OrderTradeTotal = details.Sum(n => n.TaxMoney);//交易额
                    details.ForEach(n =>
                    {
                        n.UsedType = getUsedType(item.OrderType);//类型
                    });
                    // The numeric BT_ID read as OrderTypeCode is replaced by the code that
                    // SOLMEVIOOrderIndexHelper derives from the type name.
                    item.OrderTypeCode = SOLMEVIOOrderIndexHelper.UpOrderCode(item.OrderType);
                    item.OrderDetail.AddRange(details);
                    // OrderItems is set on item after the copy is made but before serialization,
                    // so OriginalInfo and UploadExtractOrder include the quantity total. For
                    // example, lines with Qty 2 and 3 give 5.
                    var model = item.Copy<RaldalinExtractOrder>();
                    model.ShopId = shopId;
                    // OrderState takes RedWord, which the header query always sets to 'F'.
                    model.OrderState = item.RedWord;
                    item.OrderItems = item.OrderDetail.Sum(p=>p.Qty);
                    model.OriginalInfo = item.GetJsonByObj();
                    model.UploadExtractOrder = item;
                    Result.Add(model);
                }
            }
            return Result;
        }
        /// <summary>
        /// Maps a bill type name to an SDOrderUsedType value. Names not listed fall to 消耗, the same
        /// as the first group.
        /// </summary>
        private int getUsedType(string orderTypeName)
        {
            switch (orderTypeName)
            {
                case "销售单":
                case "销售换货单":
                case "采购退货单":
                case "其他出库单":
                    return (int)SDOrderUsedType.消耗;
                case "采购单":
                case "采购换货单":
                case "销售退货单":
                case "其他入库单":
                    return (int)SDOrderUsedType.入库;
                default:
                    return (int)SDOrderUsedType.消耗;

            }
        }

        /// <summary>
        /// 获取删除订单信息
        /// </summary>
        /// <returns></returns>
        public override List<RaldalinExtractDeleteOrderInfo> GetDeleteOrderInfo(IDataBase db, QueryPageParam pageParam)
        {
            // The window is fixed to the last 30 days, and only shopId is taken from pageParam.
            DateTime startTime = DateTime.Now.AddDays(-30), endTime = DateTime.Now;
            // This is an anti-join: it selects this shop's extracted rows with IsSync >= 0 and
            // BillDate in the window that no longer have a bill_information row with STATE 3 and
            // one of the listed BT_ID values.
            var sql = @" 
                        select a.Id, A.OrderType ErpOrderType, A.ErpOrderId, A.ErpOrderNo
                        from raldalin_sys_data.qctextractorder a
                                 left join `bill_information` b
                                           on a.ErpOrderId = b.BILL_ID and b.STATE = 3 and b.BT_ID IN (2, 3, 4, 5, 8, 9, 10, 11)
                        where b.BILL_ID is null and a.ShopId="+ pageParam.shopId.ToString() + $" and a.BillDate BETWEEN '{startTime:yyyy-MM-dd HH:mm:ss}' and '{endTime:yyyy-MM-dd HH:mm:ss}' and A.IsSync>=0";
            DataTable dataTable = db.GetDataTable(sql);
            // A null or empty result gives an empty list, never null.
            if (dataTable == null || dataTable.Rows.Count <= 0)
            {
                return new List<RaldalinExtractDeleteOrderInfo>();
            }
            return dataTable.ToEntitiyList<RaldalinExtractDeleteOrderInfo>();

        }
    }
}
