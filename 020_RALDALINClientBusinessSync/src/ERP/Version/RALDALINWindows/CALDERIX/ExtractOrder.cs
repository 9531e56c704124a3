/*
 * Pulls audited sale orders and sale returns from the ERP's Oracle SQL tables (TO_DATE, NVL) into
 * two local staging tables, one for order headers and one for order lines. DoWhileOrder checks the
 * sync state, empties both staging tables, then calls BeginQuery once with the sale-order SQL
 * builders and once with the return SQL builders. BeginQuery pages through the header query. For
 * each page, GetOrderIndexList loads the lines by header id and writes headers and lines as
 * batched, parameterised inserts. After both passes, headers left without any line are deleted and
 * the run is marked finished, or marked as error if anything threw.
 */
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System.Data;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CALDERIX
{
    /// <summary>
    /// Only DoWhileOrder overrides the base extractor of the same name; the SQL builders and paging
    /// helpers below are private to this variant.
    /// </summary>
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractOrder
    {
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When bill extraction is switched off for this shop, the method returns without
            // changing the status or touching the staging tables.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);

                // Lines are cleared before headers, and both tables are emptied up front because
                // every page only appends; without this, rows from an earlier run would mix with
                // this one.
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");
                // Both passes share the same pageParam, and BeginQuery resets its pageIndex to 1
                // each time, so the order of these two calls does not change which pages are read.
                BeginQuery(db, pageParam, GetSaleOrderIndexSql, GetSaleOrderDetailSql);
                BeginQuery(db, pageParam, GetSaleReturnOrderIndexSql, GetSaleReturnOrderDetailSql);
                
                // A header can still end up with no lines when all its lines are filtered out by
                // the detail query, for example zero quantity or no matching item, brand or
                // warehouse row. This statement removes such headers, so it must run after both
                // passes.
                db.ExecSQL(@"DELETE from RaldalinExtractOrderOriginal where ErpOrderId not in (
                             SELECT DISTINCT ErpOrderId from RaldalinExtractOrderItemsOriginal
                      )");

                // This runs only after both passes succeeded; an exception jumps to the catch
                // below and skips it.
                clearBillChange(db);
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Errors while paging are recorded inside BeginQuery and rethrown to here, so the
                // run is not marked finished and bill changes are kept.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.StackTrace + "\r\n" + ex.Message);
            }
        }

        #region EGPF
        /// <summary>
        /// Builds the sale-order header query. It keeps only audited headers (AUDIT_BY set) whose
        /// LAST_UPDATE_DATE lies in the inclusive BeginTime to EndTime window from dicWhere. It
        /// inner-joins customer and warehouse, so a header lacking either match is dropped.
        /// </summary>
        private string GetSaleOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            string beginTime = null;
            string endTime = null;
            // TryGetValue leaves the value null when the key is missing; ToSqlDateTime then puts
            // an empty string into the TO_DATE literal.
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            string whereStrDate = "";
            if (pageParam.isRedo)
            {
                whereStrDate = "";
            }
            // The literal selected as ORDERTYPE is what getBillTypeCode matches later, so it must
            // stay identical to the case label there.
            string sql = $@"
                         SELECT
		                        A.SALE_HEADER_ID AS ERPORDERID,
		                        A.AUTO_XH_NUM AS ERPORDERNO,
		                        '销售单' ORDERTYPE,
		                        A.CUSTOMER_ID AS ERPUSERID,
		                        B.CUSTOMER_NUM AS ERPUSERCODE,
		                        B.CUSTOMER_NAME AS ERPUSERNAME,
		                        'F' AS REDWORD,
		                        A.CREATION_DATE AS BILLCREATETIME,
		                        A.LAST_UPDATE_DATE AS BILLUPDATETIME,
                                A.SALE_DATE AS BILLDATE,
	                            '' AS ECORDERNO,
		                        '' AS ECUSERID,
		                        '' AS ECUSERCODE,
		                        '' AS ECUSERNAME,
		                        A.TC_TE AS ORDERTRADETOTAL,--总金额
		                        A.TC_TE AS ORDERTOTAL,--实付总金额
		                        0 AS ORDERPREFERENTIALTOTAL,--优惠金额
		                        0 AS ORDERFREIGHT,--运费
		                        A.TC_TI  AS ORDERTAXTOTAL,--含税金额
		                        A.BOX_QUANTITY AS ORDERITEMS,--订单明细数量
		                        A.INVENTORY_ID AS WAREHOUSEID,
		                        C.INVENTORY_NUM AS WAREHOUSENO,
		                        C.INVENTORY_NAME AS WAREHOUSENAME
                        FROM api_so_sale_headers  A
                        INNER JOIN api_so_customers B ON A.CUSTOMER_ID=B.CUSTOMER_ID
                        INNER JOIN  api_or_inventories C ON A.INVENTORY_ID=C.INVENTORY_ID 
                        WHERE  A.AUDIT_BY IS NOT NULL  AND 
                       {whereStrDate}
                         a.LAST_UPDATE_DATE BETWEEN TO_DATE('{ToSqlDateTime(beginTime)}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{ToSqlDateTime(endTime)}', 'yyyy-mm-dd hh24:mi:ss') ";
            return sql;
        }
        /// <summary>
        /// Loads the lines for the given header ids; orderIds is spliced into the IN list exactly
        /// as passed in.
        /// </summary>
        private string GetSaleOrderDetailSql(string orderIds)
        {
            // Per-unit columns divide a line amount by MIN_UOM_QUANTITY and round to four places,
            // and percentage rates are divided by 100. For example, TC_TE 120 with
            // MIN_UOM_QUANTITY 24 gives DISPRICE 5.0000, and TAX_RATE 13 gives TAXRATE 0.1300.
            // Lines with zero QUANTITY are skipped, the sale barcode falls back to the single
            // barcode when the outer one is null, and USEDTYPE 1 marks sale lines.
            string sql = $@"
                    SELECT 
                    A.SALE_HEADER_ID ERPORDERID,
                    B.AUTO_XH_NUM ERPORDERNO,
                    A.ITEM_ID ERPPRODUCTID,
                    C.ITEM_NUM ERPPRODUCTNO,
                    C.ITEM_NAME ERPPRODUCTNAME,
                    D.COMMENTS ERPPRODUCTBRANDNAME,
                    '' UNITID,
                    A.MIN_UOM UNITNAME,
                    C.SINGLE_BAR_CODE  UNITBARCODE,
                    '' SALEUNITID,
                    A.UOM SALEUNITNAME,
                    NVL( C.OUTER_BAR_CODE,C.SINGLE_BAR_CODE)  SALEUNITBARCODE,
                    A.MIN_UOM_QUANTITY QTY,
                    A.QUANTITY SALEQTY,
                    A.CONVERSION_QUANTITY UNITRATE,
                    CAST(A.COST_TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))PRICE, 
                    A.COST_TC_TE MONEY,
                    CAST(A.FROM_DISCOUNT_RATE/100 AS DECIMAL(18,4)) DISCOUNT,
                    CAST(A.TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))  DISPRICE,
                    A.TC_TE   DISMONEY,
                    CAST(A.TAX_RATE/100 AS DECIMAL(18,4))TAXRATE,
                    A.TAX_AMOUNT TAX,
                    CAST(A.TC_TI/A.MIN_UOM_QUANTITY AS DECIMAL(18,4)) TAXEDPRICE,
                    A.TC_TI   TAXMONEY ,
                    B.INVENTORY_ID WAREHOUSEID,
                    E.INVENTORY_NUM WAREHOUSENO,
                    E.INVENTORY_NAME WAREHOUSENAME,
                    '' PRODUCTTYPE,
                    'F' REDWORD,
                    '' STANDARD,
                    '' MODEL,
                    '' JOBNUMBER,
                    '' OUTFACTORYDATE,
                    '' USEFULENDDATE,
                    1  USEDTYPE		      
                    FROM api_so_sale_lines A
                    INNER JOIN api_so_sale_headers B ON A.SALE_HEADER_ID=B.SALE_HEADER_ID
                    INNER JOIN api_gd_items C ON A.ITEM_ID=C.ITEM_ID
                    INNER JOIN api_co_brand D ON C.BRAND_ID=D.BRAND_ID
                    INNER JOIN api_or_inventories E ON B.INVENTORY_ID=E.INVENTORY_ID  
                    WHERE  A.QUANTITY<>0 AND A.SALE_HEADER_ID in ({orderIds}) ";
            return sql;
        }
        /// <summary>
        /// Has the same shape as the sale header query, but reads return headers with their own
        /// number and date columns. Its ORDERTYPE literal is the one getBillTypeCode maps to the
        /// return type.
        /// </summary>
        private string GetSaleReturnOrderIndexSql(ExtractQueryPageParam pageParam)
        {
            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            string whereStrDate = "";
            if (pageParam.isRedo)
            {
                whereStrDate = "";
            }
            // Unlike the sale query, the header totals here are cast to four decimal places.
            string sql = $@"
                         SELECT
	                            A.RETURN_HEADER_ID AS ERPORDERID,
	                            A.AUTO_XT_NUM AS ERPORDERNO,
	                            '销售退货单' ORDERTYPE,
	                            A.CUSTOMER_ID AS ERPUSERID,
	                            B.CUSTOMER_NUM AS ERPUSERCODE,
	                            B.CUSTOMER_NAME AS ERPUSERNAME,
	                            'F' AS REDWORD,
	                            A.CREATION_DATE AS BILLCREATETIME,
	                            A.LAST_UPDATE_DATE AS BILLUPDATETIME,
                               A.RETURN_DATE AS BILLDATE,
                               '' AS ECORDERNO,
	                            '' AS ECUSERID,
	                            '' AS ECUSERCODE,
	                            '' AS ECUSERNAME,
	                            CAST(A.TC_TE AS DECIMAL(18,4)) AS ORDERTRADETOTAL,--总金额
	                            CAST(A.TC_TE AS DECIMAL(18,4)) ORDERTOTAL,--实付总金额
	                            0 AS ORDERPREFERENTIALTOTAL,--优惠金额
	                            0 AS ORDERFREIGHT,--运费
	                            A.TC_TI  AS ORDERTAXTOTAL,--含税金额
	                            A.BOX_QUANTITY AS ORDERITEMS,--订单明细数量
	                            A.INVENTORY_ID AS WAREHOUSEID,
	                            C.INVENTORY_NUM AS WAREHOUSENO,
	                            C.INVENTORY_NAME AS WAREHOUSENAME
                        FROM api_so_return_headers  A
                        INNER JOIN api_so_customers B ON A.CUSTOMER_ID=B.CUSTOMER_ID
                        INNER JOIN  api_or_inventories C ON A.INVENTORY_ID=C.INVENTORY_ID 
                        WHERE  A.AUDIT_BY IS NOT NULL  AND 
                        {whereStrDate}
                         a.LAST_UPDATE_DATE BETWEEN TO_DATE('{ToSqlDateTime(beginTime)}', 'yyyy-mm-dd hh24:mi:ss') AND TO_DATE('{ToSqlDateTime(endTime)}', 'yyyy-mm-dd hh24:mi:ss') ";
            return sql;
        }
        /// <summary>
        /// Return lines mirror the sale lines with three differences. The zero filter is on
        /// MIN_UOM_QUANTITY, which is the divisor of every per-unit column. The discount comes from
        /// DISCOUNT_RATE. USEDTYPE is 2.
        /// </summary>
        private string GetSaleReturnOrderDetailSql(string orderIds)
        {
            string sql = $@"
                       SELECT 
                       A.RETURN_HEADER_ID ERPORDERID,
                       B.AUTO_XT_NUM ERPORDERNO,
                       A.ITEM_ID ERPPRODUCTID,
                       C.ITEM_NUM ERPPRODUCTNO,
                       C.ITEM_NAME ERPPRODUCTNAME,
                       D.COMMENTS ERPPRODUCTBRANDNAME,
                       '' UNITID,
                       A.MIN_UOM UNITNAME,
                       C.SINGLE_BAR_CODE  UNITBARCODE,
                       '' SALEUNITID,
                       A.UOM SALEUNITNAME,
                       NVL( C.OUTER_BAR_CODE,C.SINGLE_BAR_CODE)  SALEUNITBARCODE,
                       A.MIN_UOM_QUANTITY QTY,
                       A.QUANTITY SALEQTY,
                       A.CONVERSION_QUANTITY UNITRATE,
                       CAST(A.COST_TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))PRICE, 
                       A.COST_TC_TE MONEY,
                       CAST(A.DISCOUNT_RATE/100 AS DECIMAL(18,4)) DISCOUNT,
                       CAST(A.TC_TE/A.MIN_UOM_QUANTITY AS DECIMAL(18,4))  DISPRICE,
                       CAST(A.TC_TE AS  DECIMAL(18,4)) DISMONEY,
                       CAST(A.TAX_RATE/100 AS DECIMAL(18,4)) TAXRATE,
                       CAST(A.TAX_AMOUNT AS DECIMAL(18,4)) TAX,
                       CAST(A.TC_TI/A.MIN_UOM_QUANTITY AS DECIMAL(18,4)) TAXEDPRICE,
                       A.TC_TI   TAXMONEY ,
                       B.INVENTORY_ID WAREHOUSEID,
                       E.INVENTORY_NUM WAREHOUSENO,
                       E.INVENTORY_NAME WAREHOUSENAME,
                       '' PRODUCTTYPE,
                       'F' REDWORD,
                       '' STANDARD,
                       '' MODEL,
                       '' JOBNUMBER,
                       '' OUTFACTORYDATE,
                       '' USEFULENDDATE,
                       2  USEDTYPE		      
                       FROM api_so_return_lines A
                       INNER JOIN api_so_return_headers B ON A.RETURN_HEADER_ID=B.RETURN_HEADER_ID
                       INNER JOIN api_gd_items C ON A.ITEM_ID=C.ITEM_ID
                       INNER JOIN api_co_brand D ON C.BRAND_ID=D.BRAND_ID
                       INNER JOIN  api_or_inventories E ON B.INVENTORY_ID=E.INVENTORY_ID  
                    WHERE A.MIN_UOM_QUANTITY<>0 AND  A.RETURN_HEADER_ID in ({orderIds}) ";
            return sql;
        }
        /// <summary>
        /// Turns a dicWhere time into the form that the 'yyyy-mm-dd hh24:mi:ss' masks of the
        /// TO_DATE calls expect. Parsing uses the current culture, while formatting uses the
        /// invariant culture and a 24-hour clock. Null or unparseable input returns an empty string
        /// instead of throwing.
        /// </summary>
        private static string ToSqlDateTime(string value)
        {
            DateTime time;
            if (!DateTime.TryParse(value, out time))
            {
                return "";
            }
            return time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
        #endregion

        #region 公用提取方法
        /// <summary>
        /// Drives paging for one kind of order: actionList builds the header query and actionDetail
        /// builds the line query, and both are handed through unchanged to GetOrderIndexList on
        /// every page.
        /// </summary>
        private void BeginQuery(IDataBase db, ExtractQueryPageParam pageParam, Func<ExtractQueryPageParam, string> actionList, Func<string, string> actionDetail)
        {
            try
            {
                // The reset is needed because DoWhileOrder reuses pageParam; otherwise the return
                // pass would start at the page where the sale pass stopped.
                pageParam.pageIndex = 1;
                PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>();
                do
                {
                    // A null result or null data means the page was empty. Anything else, a page
                    // without lines too, keeps the page count.
                    result = GetOrderIndexList(db, pageParam, actionList, actionDetail);
                    if (result == null || result.data == null)
                    {
                        break;
                    }
                    // With pageCount 3, pages 1, 2 and 3 are fetched; after page 3 the index
                    // becomes 4 and the while test ends the loop.
                    pageParam.pageIndex += 1;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= result.pageCount);
            }
            catch (Exception ex)
            {
                // The error is recorded and rethrown, so DoWhileOrder stops before the cleanup
                // steps and does not mark the run finished.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.StackTrace + "\r\n 内部：" + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Fetches one page of headers, loads all their lines with a single query, and writes both
        /// to the staging tables. The returned data list is never filled. Null data signals an
        /// empty header page, and an empty list only carries the row and page counts that
        /// BeginQuery needs to keep going.
        /// </summary>
        private PageResult<List<RaldalinExtractOrder>> GetOrderIndexList(IDataBase db, ExtractQueryPageParam pageParam, Func<ExtractQueryPageParam, string> actionList, Func<string, string> actionDetail)
        {
            // pageSize here echoes pageParam, while the query itself is paged by the 100 set on
            // the database helper below.
            PageResult<List<RaldalinExtractOrder>> result = new PageResult<List<RaldalinExtractOrder>>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            string beginTime = null;
            string endTime = null;
            pageParam.dicWhere.TryGetValue("BeginTime", out beginTime);
            pageParam.dicWhere.TryGetValue("EndTime", out endTime);

            db.MultiDb.DB.PageSize = 100;

            // The header SQL is wrapped as derived table y so the paging helper can select from
            // it, with y.ERPORDERID passed as the column argument.
            db.MultiDb.DB.AddSelect("(" + actionList(pageParam) + ")y", "y.ERPORDERID");
            DataTable orderIndexDt;
            int rowCount;
            int pageCount;
            orderIndexDt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            // An empty page returns null data, which makes BeginQuery stop paging.
            if (orderIndexDt == null || orderIndexDt.Rows.Count <= 0)
            {
                result.data = null;
                return result;
            }

            // Header rows are mapped to entities only to collect the distinct ErpOrderId values,
            // which become the string used in the line query's IN list.
            string orderIds = orderIndexDt.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToJoinSqlString();
            DataTable orderItemDt = db.MultiDb.DB.GetDataTable(actionDetail(orderIds));
            // When no lines match, none of this page's headers are written, but the counts are
            // still returned so later pages are read.
            if (orderItemDt == null || orderItemDt.Rows.Count == 0)
            {
                result.data = new List<RaldalinExtractOrder>();
                result.rowCount = rowCount;
                result.pageCount = pageCount;
                return result;
            }
            string sql = "";
            // All headers of the page go into one multi-statement batch. Each parameter name ends
            // with the row index, so row 0 binds @ErpOrderId_0 and row 1 binds @ErpOrderId_1,
            // keeping names unique within the batch.
            for (int i = 0; i < orderIndexDt.Rows.Count; i++)
            {
                // An ORDERTYPE that matches neither literal falls back to the sale type in
                // getBillTypeCode.
                EnumUpOrderType billType = getBillTypeCode(orderIndexDt.Rows[i]["ORDERTYPE"].ToString());

                sql += $@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime)"
                        + $@" VALUES (@ErpOrderId_{i},@ErpOrderNo_{i},@OrderTypeCode_{i},@OrderType_{i},@ErpUserId_{i},@ErpUserCode_{i},@ErpUserName_{i},@BillDate_{i},@BillCreateTime_{i},@BillUpdateTime_{i}"
                        + $@",@RedWord_{i},@OrderTradeTotal_{i},@OrderTotal_{i},@OrderTaxTotal_{i},@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@AddTime_{i});";
                // A lookup such as ErpOrderId still finds the ERPORDERID alias, because a
                // DataTable column lookup falls back to a case-insensitive match.
                string erpOrderId = orderIndexDt.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam($"ErpOrderId_{i}", erpOrderId);
                db.AddInParam($"ErpOrderNo_{i}", orderIndexDt.Rows[i]["ErpOrderNo"]);
                db.AddInParam($"OrderTypeCode_{i}", (int)billType);
                db.AddInParam($"OrderType_{i}", billType.ToDescription());
                db.AddInParam($"ErpUserId_{i}", orderIndexDt.Rows[i]["ErpUserId"]);
                db.AddInParam($"ErpUserCode_{i}", orderIndexDt.Rows[i]["ErpUserCode"]);
                db.AddInParam($"ErpUserName_{i}", orderIndexDt.Rows[i]["ErpUserName"]);
                // Each date is converted with ToDateTimeStr, with default(DateTime) given as the
                // fallback value.
                db.AddInParam($"BillDate_{i}", orderIndexDt.Rows[i]["BillDate"].ToDateTimeStr(new DateTime()));
                db.AddInParam($"BillCreateTime_{i}", orderIndexDt.Rows[i]["BillCreateTime"].ToDateTimeStr(new DateTime()));
                db.AddInParam($"BillUpdateTime_{i}", orderIndexDt.Rows[i]["BillUpdateTime"].ToDateTimeStr(new DateTime()));
                // RedWord is written as a fixed "F" rather than read from the row.
                db.AddInParam($"RedWord_{i}", "F");
                db.AddInParam($"OrderTradeTotal_{i}", orderIndexDt.Rows[i]["ORDERTRADETOTAL"]);
                db.AddInParam($"OrderTotal_{i}", orderIndexDt.Rows[i]["OrderTotal"]);
                db.AddInParam($"OrderTaxTotal_{i}", orderIndexDt.Rows[i]["OrderTaxTotal"]);
                db.AddInParam($"WarehouseId_{i}", orderIndexDt.Rows[i]["WarehouseId"]);
                db.AddInParam($"WarehouseNo_{i}", orderIndexDt.Rows[i]["WarehouseNo"]);
                db.AddInParam($"WarehouseName_{i}", orderIndexDt.Rows[i]["WarehouseName"]);
                // AddTime is taken from the local clock, separately for each row.
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            if (!sql.IsNullOrEmpty())
            {
                db.ExecSQL(sql);
                //这里有可能订单明细被过滤掉，所以此处执行的结果无条数记录

            }
            sql = "";
            // Lines are flushed in batches rather than as one statement for the whole page.
            for (int i = 0; i < orderItemDt.Rows.Count; i++)
            {
                sql += $@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{i},@ErpOrderNo_{i},@ErpProductId_{i},@ErpProductNo_{i},@ErpProductName_{i},@ErpProductBrandName_{i},@UnitId_{i},@UnitName_{i},@UnitBarCode_{i},@SaleUnitId_{i},@SaleUnitName_{i}
                ,@SaleUnitBarCode_{i},@Qty_{i},@SaleQty_{i},@UnitRate_{i},@Price_{i},@Money_{i},@Discount_{i},@DisPrice_{i},@DisMoney_{i},@TaxRate_{i},@Tax_{i},@TaxedPrice_{i},@TaxMoney_{i},
                    @WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@ProductType_{i},@RedWord_{i},@Standard_{i},@Model_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},@UsedType_{i},@AddTime_{i});";
                db.AddInParam($"ErpOrderId_{i}", orderItemDt.Rows[i]["ErpOrderId"]);
                db.AddInParam($"ErpOrderNo_{i}", orderItemDt.Rows[i]["ErpOrderNo"]);
                db.AddInParam($"ErpProductId_{i}", orderItemDt.Rows[i]["ErpProductId"]);
                db.AddInParam($"ErpProductNo_{i}", orderItemDt.Rows[i]["ErpProductNo"]);
                db.AddInParam($"ErpProductName_{i}", orderItemDt.Rows[i]["ErpProductName"]);
                db.AddInParam($"ErpProductBrandName_{i}", orderItemDt.Rows[i]["ERPPRODUCTBRANDNAME"]);
                db.AddInParam($"UnitId_{i}", orderItemDt.Rows[i]["UnitId"]);
                db.AddInParam($"UnitName_{i}", orderItemDt.Rows[i]["UnitName"]);
                db.AddInParam($"UnitBarCode_{i}", orderItemDt.Rows[i]["UnitBarCode"]);
                db.AddInParam($"SaleUnitId_{i}", orderItemDt.Rows[i]["SaleUnitId"]);
                db.AddInParam($"SaleUnitName_{i}", orderItemDt.Rows[i]["SaleUnitName"]);
                db.AddInParam($"SaleUnitBarCode_{i}", orderItemDt.Rows[i]["SaleUnitBarCode"]);
                db.AddInParam($"Qty_{i}", orderItemDt.Rows[i]["Qty"]);
                db.AddInParam($"SaleQty_{i}", orderItemDt.Rows[i]["SaleQty"]);
                db.AddInParam($"UnitRate_{i}", orderItemDt.Rows[i]["UnitRate"]);
                db.AddInParam($"Price_{i}", orderItemDt.Rows[i]["Price"]);
                db.AddInParam($"Money_{i}", orderItemDt.Rows[i]["Money"]);
                db.AddInParam($"Discount_{i}", orderItemDt.Rows[i]["Discount"]);
                db.AddInParam($"DisPrice_{i}", orderItemDt.Rows[i]["DisPrice"]);
                db.AddInParam($"DisMoney_{i}", orderItemDt.Rows[i]["DisMoney"]);
                db.AddInParam($"TaxRate_{i}", orderItemDt.Rows[i]["TaxRate"]);
                db.AddInParam($"Tax_{i}", orderItemDt.Rows[i]["Tax"]);
                db.AddInParam($"TaxedPrice_{i}", orderItemDt.Rows[i]["TaxedPrice"]);
                db.AddInParam($"TaxMoney_{i}", orderItemDt.Rows[i]["TaxMoney"]);
                db.AddInParam($"WarehouseId_{i}", orderItemDt.Rows[i]["WarehouseId"]);
                db.AddInParam($"WarehouseNo_{i}", orderItemDt.Rows[i]["WarehouseNo"]);
                db.AddInParam($"WarehouseName_{i}", orderItemDt.Rows[i]["WarehouseName"]);
                db.AddInParam($"ProductType_{i}", "");
                db.AddInParam($"RedWord_{i}", "F");
                db.AddInParam($"Standard_{i}", "");
                db.AddInParam($"Model_{i}", "");
                db.AddInParam($"JobNumber_{i}", orderItemDt.Rows[i]["JobNumber"]);
                db.AddInParam($"OutFactoryDate_{i}", orderItemDt.Rows[i]["OutFactoryDate"]);
                db.AddInParam($"UsefulEndDate_{i}", orderItemDt.Rows[i]["UsefulEndDate"]);
                db.AddInParam($"UsedType_{i}", orderItemDt.Rows[i]["UsedType"]);
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // The flush fires at i = 20, 40, 60 and so on. The first batch holds rows 0 to 20
                // (21 inserts) and later batches hold 20 each. With 45 lines, flushes happen at 20
                // and 40, and rows 41 to 44 go in the final ExecSQL below. Since i is never reset,
                // parameter names stay distinct across batches.
                if ((i > 0) && i % 20 == 0)
                {
                    //插入订单明细表
                    db.ExecSQL(sql);
                    sql = "";
                }
            }
            // This sends whatever rows remain after the last multiple of 20.
            if (!sql.IsNullOrEmpty())
            {
                //这里有可能中断，导致订单记录已插入到订单表里而递没有插入到订单明细表里面，需要执行两次
                db.ExecSQL(sql);
            }
            // An empty list rather than null keeps BeginQuery paging; the inserted rows exist only
            // in the staging tables.
            result.data = new List<RaldalinExtractOrder>();
            result.rowCount = rowCount;
            result.pageCount = pageCount;
            return result;

        }
        /// <summary>
        /// 获取云POS订单类型
        /// </summary>
        /// <param name="erpBillType"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Matches the exact ORDERTYPE literals emitted by the two header queries; any other
            // text is treated as a sale order.
            switch (erpBillType)
            {
                case "销售单":
                    return EnumUpOrderType.销售单;
                case "销售退货单":
                    return EnumUpOrderType.销售退货单;
                default:
                    return EnumUpOrderType.销售单;
            }
        }



        #endregion
    }
}
