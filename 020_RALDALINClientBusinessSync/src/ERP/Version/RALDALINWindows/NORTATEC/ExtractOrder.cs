/*
 * Rebuilds two local staging tables of sales bills from the sales_msjp source so they can be
 * compared later. DoWhileOrder first checks the shop's bill sync state. It then clears both tables
 * and pages through recent bill headers by calling GetOriginalSaleOrder until the page index
 * passes the reported page count. Each page call reads one page of headers and fetches every
 * detail line for those bill ids in a single query. It derives the bill type from the bill number
 * and writes headers, then lines, as parameterised INSERT batches. Start, finish and error states
 * are recorded through ETLSyncTimesHelper.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.NORTATEC
{
    /// <summary>
    /// 提取原始数据供数据库对比
    /// </summary>
    public class ExtractOrder : BRARIVEL.ExtractOrder
    {
        /// <summary>
        /// Runs the whole bill extraction for one shop. Exceptions are caught and stored as an
        /// error status with their message rather than rethrown, so the caller gets no exception
        /// from a failed run.
        /// </summary>
        public override void DoWhileOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // When the bill extract state for this shop is false, everything is skipped, including
            // the table wipe below.
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);

                // Lines are deleted before headers. Both tables are emptied once per run, so the
                // pages appended below never mix with rows from an earlier run.
                db.ExecSQL(@"delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                PageResult<object> pageResult = new PageResult<object>();

                // The do-while makes at least one page call even when there is no data. pageCount
                // is refreshed by every call: starting at pageIndex 1 with pageCount 3, pages 1, 2
                // and 3 are read, and the loop ends when pageIndex becomes 4.
                do
                {
                    pageResult = GetOriginalSaleOrder(db, pageParam);
                    // This advances the caller's pageParam in place, so after the run it points
                    // one past the last page read.
                    pageParam.pageIndex = pageParam.pageIndex + 1;//调用查询完之后页码自动+1
                    System.Threading.Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= pageResult.pageCount);

                // Only reached when every page call has completed without throwing.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// Builds the header query, which returns distinct header rows from sales_msjp dated after
        /// the day 95 days before now. Several output columns repeat the same source column so the
        /// result fits the header entity's field set.
        /// </summary>
        public string GetSaleIndexOriginalSql()
        {
            DateTime start = DateTime.Now.AddDays(-95);
            string sql = string.Format(@"SELECT DISTINCT
                      billid AS ErpOrderId,
                      billid AS ErpOrderNo,
                      billtype AS OrderTypeCode,
                      billtype AS OrderType,
                      customerId AS ErpUserId,
                      customerId AS ErpUserCode,
                      customerName AS ErpUserName,
                      businessDate AS BillDate,
                      businessDate AS BillCreateTime,
                      businessDate AS BillUpdateTime
                      FROM `sales_msjp`
                      WHERE businessDate>'{0}'
                      ORDER BY billid ASC
                      ", start.ToString("yyyy-MM-dd"));
            return sql;
        }

        /// <summary>
        /// Builds the detail query for one page of bill ids. Literal columns fill fields the source
        /// lacks, and ToJoinSqlString turns the id list into the IN list.
        /// </summary>
        private string GetDetailOriginalSql(List<string> ids)
        {
            string sql = @"
                     SELECT 
                                 billid AS ErpOrderId,
                                 billId AS ErpOrderNo,
                                 billtype AS OrderTypeCode,
                                 goodsid AS  ErpProductId,
                                 spell AS ErpProductNo,
                                 goodsName AS ErpProductName,
                                 '' AS ErpProductCategoryId,
                                 unitName AS UnitName,
                                 unitName AS UnitId,
                                 '' AS SaleUnitBarCode,
                                 unitNum AS qty,
                                 unitNum AS Saleqty,
                                 '1' AS UnitRate,
                                 unitName AS SaleUnitId,
                                 unitName AS SaleUnitName,
                                 taxprice AS Price,
                                 taxAmount AS Money,
                                 storageId AS WarehouseId,
                                 storageId AS WarehouseNo,
                                 storageName AS WarehouseName,
                                 '1' AS UsedType,
                                 '' AS JobNumber,
                                 '' AS OutFactoryDate,
                                 '' AS UsefulEndDate
                     FROM  sales_msjp
                  where  billid IN (" + ids.ToJoinSqlString() + ")";
            return sql;

        }

        /// <summary>
        /// 保存提取的数据
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Reads one header page and its detail lines and inserts both into the staging tables.
            // It returns only paging information; the rows themselves are never returned.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", 50);

            PageResult<object> pageResult = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The header query is wrapped as subquery y and handed to the paged reader together
            // with y.ErpOrderId. GetResultToTable then returns the rows for pageParam.pageIndex
            // and the total page count.
            db.MultiDb.DB.AddSelect("(" + GetSaleIndexOriginalSql() + ")y", "y.ErpOrderId");

            int pageSize;
            int pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out pageSize, out pageCount);

            pageResult.pageCount = pageCount;
            // Ids are de-duplicated because the header query's DISTINCT covers all selected
            // columns, so one bill id can still appear in more than one header row.
            List<string> ids = dt.ToEntitiyList<RaldalinUploadExtractOrder>().Select(p => p.ErpOrderId).Distinct().ToList();
            // An empty page returns early with pageCount already set, so DoWhileOrder can still
            // end its loop.
            if (ids.Count == 0) { return pageResult; }
            // All detail lines for the page come back in one query and are filtered per header in
            // memory below.
            DataTable dtitems = db.MultiDb.DB.GetDataTable(GetDetailOriginalSql(ids));

            //很多ERP原始单据头表和明细通过一个语句搜索返回会重复的.所以要把他们判断区分单头
            string sql = "";
            // Each header row appends one INSERT whose parameter names carry the row index i (row
            // 2 uses @ErpOrderId_2, and so on). This lets the whole page run as a single batch
            // without name clashes.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sql += string.Format(@"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId, ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal, OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@OrderTypeCode_{2},@OrderType_{3},@ErpUserId_{4},@ErpUserCode_{5},@ErpUserName_{6},@BillDate_{7},@BillCreateTime_{8},@BillUpdateTime_{9},@RedWord_{10},@OrderTradeTotal_{11},@OrderTotal_{12},@OrderTaxTotal_{13},@WarehouseId_{14},@WarehouseNo_{15},@WarehouseName_{16},@AddTime_{17});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                string id = dt.Rows[i]["ErpOrderId"].ToString();
                db.AddInParam(string.Format("ErpOrderId_{0}", i), id);
                db.AddInParam(string.Format("ErpOrderNo_{0}", i), dt.Rows[i]["ErpOrderNo"]);
                // The type is derived from the bill number, not from the billtype column.
                // OrderTypeCode stores the enum's hash code as text, and OrderType stores its
                // description.
                var billType = getBillTypeOrderNo(dt.Rows[i]["ErpOrderNo"]?.ToString());
                db.AddInParam(string.Format("OrderTypeCode_{0}", i), billType.GetHashCode().ToString());
                db.AddInParam(string.Format("OrderType_{0}", i), billType.ToDescription());
                db.AddInParam(string.Format("ErpUserId_{0}", i), dt.Rows[i]["ErpUserId"]);
                db.AddInParam(string.Format("ErpUserCode_{0}", i), dt.Rows[i]["ErpUserCode"]);
                db.AddInParam(string.Format("ErpUserName_{0}", i), dt.Rows[i]["ErpUserName"]);
                db.AddInParam(string.Format("BillDate_{0}", i), dt.Rows[i]["BillDate"]);
                db.AddInParam(string.Format("BillCreateTime_{0}", i), dt.Rows[i]["BillCreateTime"]);
                db.AddInParam(string.Format("BillUpdateTime_{0}", i), dt.Rows[i]["BillUpdateTime"].ToDateTimeStrMiniseconds());

                // The red-word flag and all three totals are fixed values, so the header carries
                // no amounts.
                db.AddInParam(string.Format("RedWord_{0}", i), "F");
                db.AddInParam(string.Format("OrderTradeTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTotal_{0}", i), "0");
                db.AddInParam(string.Format("OrderTaxTotal_{0}", i), "0");


                // Warehouse fields come from the first detail line of this bill, so at least one
                // line must match. Otherwise rows[0] throws, none of this page's headers are
                // written, and DoWhileOrder records the error.
                var rows = dtitems.Select(" ErpOrderId='" + id + "' ");
                string WarehouseId = rows[0]["WarehouseId"].ToString();
                string WarehouseNo = rows[0]["WarehouseNo"].ToString();
                string WarehouseName = rows[0]["WarehouseName"].ToString();
                db.AddInParam(string.Format("WarehouseId_{0}", i), WarehouseId);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), WarehouseNo);
                db.AddInParam(string.Format("WarehouseName_{0}", i), WarehouseName);

                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToString());
            }

            // Headers are written before any line is built. sql is then reset so the line batches
            // start empty.
            if (!sql.IsNullOrEmpty()) { db.ExecSQL(sql); }

            sql = "";

            // Each detail line appends a 36-parameter INSERT whose parameter names are suffixed
            // with j, following the same naming pattern as the headers.
            for (int j = 0; j < dtitems.Rows.Count; j++)
            {
                sql += string.Format(@"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty, UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (@ErpOrderId_{0},@ErpOrderNo_{1},@ErpProductId_{2},@ErpProductNo_{3},@ErpProductName_{4},@ErpProductBrandName_{5},@UnitId_{6},@UnitName_{7},@UnitBarCode_{8},@SaleUnitId_{9},@SaleUnitName_{10},@SaleUnitBarCode_{11},@Qty_{12},@SaleQty_{13},@UnitRate_{14},@Price_{15},@Money_{16},@Discount_{17},@DisPrice_{18},@DisMoney_{19},@TaxRate_{20},@Tax_{21},@TaxedPrice_{22},@TaxMoney_{23},@WarehouseId_{24},@WarehouseNo_{25},@WarehouseName_{26},@ProductType_{27},@RedWord_{28},@Standard_{29},@Model_{30},@JobNumber_{31},@OutFactoryDate_{32},@UsefulEndDate_{33},@UsedType_{34},@AddTime_{35});",
             j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j, j);

                db.AddInParam(string.Format("ErpOrderId_{0}", j), dtitems.Rows[j]["ErpOrderId"]);
                db.AddInParam(string.Format("ErpOrderNo_{0}", j), dtitems.Rows[j]["ErpOrderNo"]);
                db.AddInParam(string.Format("ErpProductId_{0}", j), dtitems.Rows[j]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", j), dtitems.Rows[j]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", j), dtitems.Rows[j]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", j), "");
                db.AddInParam(string.Format("UnitId_{0}", j), dtitems.Rows[j]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", j), dtitems.Rows[j]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", j), "");
                db.AddInParam(string.Format("SaleUnitId_{0}", j), dtitems.Rows[j]["SaleUnitId"]);
                db.AddInParam(string.Format("SaleUnitName_{0}", j), dtitems.Rows[j]["SaleUnitName"]);
                db.AddInParam(string.Format("SaleUnitBarCode_{0}", j), "");

                // UsedType is recomputed from the quantity, replacing the '1' returned by the
                // detail query. A qty of 5 gives 1; a qty of 0 or -3 gives 2.
                int UsedType = dtitems.Rows[j]["Qty"].ToString().ToDecimal() > 0 ? 1 : 2;
                db.AddInParam(string.Format("Qty_{0}", j), dtitems.Rows[j]["Qty"]);
                db.AddInParam(string.Format("SaleQty_{0}", j), dtitems.Rows[j]["SaleQty"]);
                db.AddInParam(string.Format("UnitRate_{0}", j), dtitems.Rows[j]["UnitRate"]);
                // A null or empty price or amount becomes 0. The discounted and taxed fields copy
                // these values, with discount set to 1 and tax to 0, so no discount or tax changes
                // them.
                decimal Price = dtitems.Rows[j]["Price"].ToString().ToDecimalIfNull(0);
                decimal Money = dtitems.Rows[j]["Money"].ToString().ToDecimalIfNull(0);
                db.AddInParam(string.Format("Price_{0}", j), Price);
                db.AddInParam(string.Format("Money_{0}", j), Money);
                db.AddInParam(string.Format("Discount_{0}", j), 1);
                db.AddInParam(string.Format("DisPrice_{0}", j), Price);
                db.AddInParam(string.Format("DisMoney_{0}", j), Money);
                db.AddInParam(string.Format("TaxRate_{0}", j), 0);
                db.AddInParam(string.Format("Tax_{0}", j), 0);
                db.AddInParam(string.Format("TaxedPrice_{0}", j), Price);
                db.AddInParam(string.Format("TaxMoney_{0}", j), Money);
                db.AddInParam(string.Format("WarehouseId_{0}", j), dtitems.Rows[j]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", j), dtitems.Rows[j]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", j), dtitems.Rows[j]["WarehouseName"]);
                db.AddInParam(string.Format("ProductType_{0}", j), "");
                db.AddInParam(string.Format("RedWord_{0}", j), "F");
                db.AddInParam(string.Format("Standard_{0}", j), "");
                db.AddInParam(string.Format("Model_{0}", j), "");
                db.AddInParam(string.Format("JobNumber_{0}", j), dtitems.Rows[j]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", j), dtitems.Rows[j]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", j), dtitems.Rows[j]["UsefulEndDate"]);
                db.AddInParam(string.Format("UsedType_{0}", j), UsedType);
                db.AddInParam(string.Format("AddTime_{0}", j), DateTime.Now.ToString());
                // Flushes when j is a positive multiple of 20. With 45 lines, rows 0 to 20 run at
                // j=20, rows 21 to 40 run at j=40, and rows 41 to 44 run after the loop.
                if (j > 0 && j % 20 == 0)//分批提交执行.避免参数过多
                {
                    db.ExecSQL(sql);
                    sql = "";
                }
            }

            // Writes whatever lines remain after the last flush. This is skipped when the final
            // line landed exactly on a flush.
            if (!sql.IsNullOrEmpty()) { db.ExecSQL(sql); }

            return pageResult;
        }


        /// <summary>
        /// 根据订单号判断单据类型 CC 出仓是调拨类型 XSTH 退货 其它都为销售
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        private EnumUpOrderType getBillTypeOrderNo(string orderNo)
        {
            // Null or blank numbers default to a sale. XSTH is tested before CC, so a number
            // containing both, such as XSTH-CC01, counts as a sales return. The check is
            // case-sensitive, so a number with lowercase cc is a sale.
            EnumUpOrderType billType = EnumUpOrderType.销售单;
            if (orderNo.IsNullOrWhiteSpace())
            {
                return billType;
            }

            if (orderNo.Contains("XSTH"))
            {
                return EnumUpOrderType.销售退货单;
            }
            if (orderNo.Contains("CC"))
            {
                return EnumUpOrderType.调拨单;
            }
            return EnumUpOrderType.销售单;

        }

    }
}
