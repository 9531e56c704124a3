/*
 * Pulls sale bills and sale-return bills from the ERP's SQL tables for the last 65 days into two
 * local staging tables, RaldalinExtractOrderOriginal for headers and
 * RaldalinExtractOrderItemsOriginal for lines. DoWhileOrder drives the run: it checks and records
 * the shop's bill sync state, empties the staging tables, then runs four paged loops in a fixed
 * order (sale headers, sale lines, return headers, return lines). Each page method builds a
 * SELECT, runs it through db.MultiDb.DB paging and hands the rows to SaveSaleBill as either the
 * header table or the line table. Headers are inserted with blank warehouse fields, and the line
 * pass copies each order's warehouse onto its header, so each header loop must run before its line
 * loop. After all four loops succeed, clearBillChange sets issync to -1 on recent rows of
 * RALDALINExtractOrder.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.BelvaLix;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Web;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CalroDor
{
    /// <summary>
    /// Overrides the base ExtractOrder's page methods and clearBillChange with queries over
    /// pro_sailtb/sailtb for sales and pro_instock/instock for returns.
    /// </summary>
    public class ExtractOrder : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractOrder 
    {
        public override int GetMaxPageIndex()
        {
            // Fixed value returned to the caller; the paging loops in DoWhileOrder don't read it
            // and stop on the page count each query reports.
            return 100;
        }
        public override void DoWhileOrder(IDataBase db,ExtractQueryPageParam pageParam)
        {

            //判断
            if (!ETLSyncTimesHelper.getSyncExtractState(pageParam.shopId, EnumETLSyncTimesType.bill))
            {
                // Leaves the staging tables and the sync status untouched when getSyncExtractState
                // returns false for this shop.
                return;
            }

            try
            {
                // The run is marked as started before the staging tables are cleared; the delete
                // removes lines before headers. On success the status becomes finshed, and on any
                // exception it becomes error with the exception's message.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.start);

                //先清除订单临时表
                db.ExecSQL("delete from RaldalinExtractOrderItemsOriginal;delete from RaldalinExtractOrderOriginal;");

                //过滤条件,增量判断           
                string InitialWhere = "";

                //提取额外的条件
                List<RaldalinExtConfig> extconfigs = pageParam.cfg.ExtInfo.Where(x => x.KeyWord == "OrderWhere").ToList();

                // Only the first ExtInfo entry with KeyWord OrderWhere is used. Its text is
                // appended raw right after each query's date condition, so it must begin with a
                // connector such as AND. All four queries receive it, so any column it names must
                // resolve under each query's aliases; for example, a is pro_sailtb in the sale
                // header query but sailtb in the sale line query.
                if (extconfigs.Count() > 0)
                {
                    InitialWhere = extconfigs[0].KeyValue;
                }

                //这一段是销售单，以及子表
                pageParam.pageSize = 1000;
                // The page size is fixed at 1000 just above; each PageResult brings back only the
                // page count the query reports.
                PageResult<object> ret = new PageResult<object>();
                // Do-while paging always fetches one page, then advances pageIndex until it passes
                // pageCount. With pageCount 3, pages 1, 2 and 3 are read and the loop ends at
                // pageIndex 4; with pageCount 0, page 1 is read once. This first loop starts at
                // whatever pageIndex the caller set.
                do
                {
                    ret = GetOriginalSaleOrder(db, pageParam, InitialWhere);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= ret.pageCount);

                // Reset so the next query starts at page 1; the same reset comes before each later
                // loop.
                pageParam.pageIndex = 1;

                // Sale lines come after sale headers because SaveSaleBill updates the headers
                // already inserted with the warehouse of their lines.
                do
                {
                    ret = GetOriginalSaleOrderDetail(db, pageParam, InitialWhere);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= ret.pageCount);

                pageParam.pageIndex = 1;

                // Return headers, then return lines, in the same order and for the same reason as
                // the sale pair.
                do
                {
                    ret = GetOriginalSaleBackOrder(db, pageParam, InitialWhere);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= ret.pageCount);

                pageParam.pageIndex = 1;

                do
                {
                    ret = GetOriginalSaleBackOrderDetail(db, pageParam, InitialWhere);
                    pageParam.pageIndex++;
                    Thread.Sleep(10);
                }
                while (pageParam.pageIndex <= ret.pageCount);

                //将最近35天创建的单据的 issync 置为 -1
                clearBillChange(db);

                // Reached only if all four loops and clearBillChange complete without throwing.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.finshed);

            }
            catch (Exception ex)
            {
                // The exception is recorded in the sync status and not rethrown, so it doesn't
                // reach the caller.
                ETLSyncTimesHelper.setInfo(pageParam.shopId, EnumETLSyncTimesType.bill, EnumETLSyncTimesStatus.error, ex.Message);
            }

        }
        #region 销售单


        public string GetSaleIndexOriginalSql(string InitialWhere)
        {

            // The window starts 65 days back at midnight, because ToString("yyyy-MM-dd") drops the
            // time of day. The strict > then leaves out any bill whose converted date equals that
            // midnight.
            DateTime startDate = DateTime.Now.AddDays(-65);
            // Returns one row per sale bill. The inner joins to sailtb and goodtb keep only bills
            // that have at least one line whose product is in goodtb, and the GROUP BY collapses
            // those line rows back to one per bill. The left join to clientb leaves ErpUserName
            // null when the customer is missing. The bill number serves as both id and number, and
            // the sale date as both create and update time.
            string sqlstart = @"
                 select 
                    a.sailno as ErpOrderId,
                    a.sailno as ErpOrderNo,
                    '销售单' as OrderTypeCode,
                    '销售单' as OrderType,
                    a.clitno as ErpUserId,
                    b.clitno as ErpUserCode,
                    b.client as ErpUserName,
                    a.saildate as BillDate,
                    convert(DATETIME,a.saildate) as BillCreateTime,
                    convert(DATETIME,a.saildate) as BillUpdateTime
                    from pro_sailtb as a INNER JOIN sailtb c ON a.sailno = c.sailno 
                        INNER JOIN goodtb as g on c.spno = g.spno 
                        LEFT JOIN clientb as b ON a.clitno = b.clitno 
                    where convert(DATETIME,saildate) > convert(DATETIME,'" + startDate.ToString("yyyy-MM-dd") + "') " + InitialWhere + @" 
                     GROUP BY a.sailno,a.sailno,a.clitno,b.clitno,b.client,a.saildate  ";
            return sqlstart;
        }
        private string GetDetailOriginalSql(string InitialWhere)
        {
            DateTime startDate = DateTime.Now.AddDays(-65);
            // Returns one row per sale line. Money is salprc times salnm, so price 2.5 and
            // quantity 4 give 10. Units are fixed at rate 1 with ids 0, and UsedType 1 marks these
            // as sale lines. The inner join to pro_sailtb applies the header's date window to its
            // lines.
            string sqlstart = @"
                     select 
                        a.sailno as ErpOrderId,
                        a.sailno as ErpOrderNo,
                        '销售单' as OrderTypeCode,
                        a.spno as  ErpProductId,
                        b.spbm as ErpProductNo,
                        b.goods as ErpProductName,
                        '' as ErpProductCategoryId,
                        b.sunit as UnitName,
                        0 as UnitId,
                        b.lcod as SaleUnitBarCode,
                        a.salnm as qty,
                        a.salnm as Saleqty,
                        1 as UnitRate,
                        0 as SaleUnitId,
                        b.sunit as SaleUnitName,
                        a.salprc as Price,
                        (a.salprc*a.salnm) as [Money],
                        a.roomno as WarehouseId,
                        a.roomno as WarehouseNo,
                        k.roomc as WarehouseName,
                        1 as UsedType,
                        '' as JobNumber,
                        '' as OutFactoryDate,
                        '' as UsefulEndDate
                        from  sailtb as a INNER JOIN goodtb as b on a.spno = b.spno 
                        INNER JOIN pro_sailtb m ON a.sailno = m.sailno 
                        left JOIN roomtb k ON a.roomno = k.roomno
                        where  convert(DATETIME,m.saildate) > convert(DATETIME,'" + startDate.ToString("yyyy-MM-dd") + "') " + InitialWhere + @" ";
            return sqlstart;
        }
        /// <summary>
        ///分页拉取单据，保存到临时表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="InitialWhere"></param>
        public override PageResult<object> GetOriginalSaleOrder(IDataBase db, ExtractQueryPageParam pageParam, string InitialWhere)
        {

            // pageCount starts at 0 and is replaced with the count the paged query reports.
            PageResult<object> pa1 = new PageResult<object> { pageSize = pageParam.pageSize, pageCount = 0 };

            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // Wraps the header query as derived table y and passes it to the paging object
            // together with y.ErpOrderId; the page size was set on the line before.
            db.MultiDb.DB.AddSelect("(" + this.GetSaleIndexOriginalSql(InitialWhere) + ")y", "y.ErpOrderId");

            int rowCount, pageCount;

            // Returns only the requested page of rows; the total row and page counts come back as
            // out values.
            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            pa1.pageCount = pageCount;

            DataTable dt1 = new DataTable();
            // Header rows go in as the first table with an empty second table, so SaveSaleBill
            // inserts headers only. The billType argument is replaced per row inside SaveSaleBill.
            SaveSaleBill(db, dt, dt1, pageParam.shopId, EnumUpOrderType.销售单);

            return pa1;
        }

        /// <summary>
        /// Same paging as GetOriginalSaleOrder, but over the sale line query.
        /// </summary>
        public virtual PageResult<object> GetOriginalSaleOrderDetail(IDataBase db, ExtractQueryPageParam pageParam, string InitialWhere)
        {


            PageResult<object> pa1 = new PageResult<object> { pageSize = pageParam.pageSize, pageCount = 0 };

            DataTable dt1 = new DataTable();

            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.AddSelect("(" + this.GetDetailOriginalSql(InitialWhere) + ")y", "y.ErpOrderId");
            int rowCount, pageCount;

            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            pa1.pageCount = pageCount;
            // The arguments are swapped compared with the header method. The empty table is now
            // the header table, so only lines are inserted, and their warehouse is copied onto the
            // headers saved earlier.
            SaveSaleBill(db, dt1, dt, pageParam.shopId, EnumUpOrderType.销售单);


            return pa1;

        }

        #endregion
        #region 销售退
        public string GetSaleBackIndexOriginalSql(string InitialWhere)
        {

            DateTime startDate = DateTime.Now.AddDays(-65);
            // Return bills are pro_instock rows with billtype ST or T, using the same 65-day
            // window, joins and grouping as the sale header query. suppno is looked up as a client
            // number in clientb.
            string sqlstart = @"select 
                            a.checkno as ErpOrderId,
                            a.checkno as ErpOrderNo,
                            '销售退货单' as OrderTypeCode,
                            '销售退货单' as OrderType,
                            a.suppno as ErpUserId,
                            a.suppno as ErpUserCode,
                            b.client as ErpUserName,
                            a.indate as BillDate,
                            convert(DATETIME,indate) as BillCreateTime,
                            convert(DATETIME,indate) as BillUpdateTime
                            from pro_instock as a 
                            inner join instock c on a.checkno = c.checkno 
                            INNER JOIN goodtb as g on c.spno = g.spno 
                            LEFT JOIN clientb as b ON a.suppno = b.clitno 
                            where billtype IN ('ST','T') AND convert(DATETIME,indate) > convert(DATETIME,'" + startDate.ToString("yyyy-MM-dd") + "') " + InitialWhere + @" 
                            GROUP BY a.checkno,a.checkno,a.suppno,a.suppno,b.client,a.indate ";
            return sqlstart;
        }
        private string GetBackDetailOriginalSql(string InitialWhere)
        {
            DateTime startDate = DateTime.Now.AddDays(-65);
            // Reads return lines from instock, limited through pro_instock to the same billtypes
            // and window. Money is price times quantity, and UsedType 2 marks these as return
            // lines.
            string sqlstart = @"
                     select 
                        a.checkno as ErpOrderId,
                        a.checkno as ErpOrderNo,
                        '销售退货单' as OrderTypeCode,
                        a.spno as  ErpProductId,
                        b.spbm as ErpProductNo,
                        b.goods as ErpProductName,
                        '' as ErpProductCategoryId,
                        b.sunit as UnitName,
                        0 as UnitId,
                        b.lcod as SaleUnitBarCode,
                        a.quantity as qty,
                        a.quantity as Saleqty,
                        1 as UnitRate,
                        0 as SaleUnitId,
                        b.sunit as SaleUnitName,
                        a.price as Price,
                        (a.price*a.quantity) as [Money],
                        a.roomno as WarehouseId,
                        a.roomno as WarehouseNo,
                        k.roomc as WarehouseName,
                        2 as UsedType,
                        '' as JobNumber,
                        '' as OutFactoryDate,
                        '' as UsefulEndDate
                        from  instock as a INNER JOIN goodtb as b on a.spno = b.spno 
                        inner join pro_instock m on a.checkno = m.checkno 
                        left JOIN roomtb k ON a.roomno = k.roomno
                        where m.billtype IN ('ST','T') AND convert(DATETIME,m.indate) > convert(DATETIME,'" + startDate.ToString("yyyy-MM-dd") + "') " + InitialWhere + @" ";
            return sqlstart;
        }

        /// <summary>
        ///分页拉取单据，保存到临时表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="InitialWhere"></param>
        public override PageResult<object> GetOriginalSaleBackOrder(IDataBase db, ExtractQueryPageParam pageParam, string InitialWhere)
        {

            PageResult<object> pa1 = new PageResult<object> { pageSize = pageParam.pageSize, pageCount = 0 };

            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // Same paging pattern as GetOriginalSaleOrder, over the return header query.
            db.MultiDb.DB.AddSelect("(" + this.GetSaleBackIndexOriginalSql(InitialWhere) + ")y", "y.ErpOrderId");

            int rowCount, pageCount;

            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            pa1.pageCount = pageCount;

            DataTable dt1 = new DataTable();
            SaveSaleBill(db, dt, dt1, pageParam.shopId, EnumUpOrderType.销售退货单);

            return pa1;
        }

        public virtual PageResult<object> GetOriginalSaleBackOrderDetail(IDataBase db, ExtractQueryPageParam pageParam, string InitialWhere)
        {


            PageResult<object> pa1 = new PageResult<object> { pageSize = pageParam.pageSize, pageCount = 0 };

            DataTable dt1 = new DataTable();

            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.AddSelect("(" + this.GetBackDetailOriginalSql(InitialWhere) + ")y", "y.ErpOrderId");
            int rowCount, pageCount;

            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            pa1.pageCount = pageCount;
            // Inserts lines only, as in GetOriginalSaleOrderDetail; the return headers must
            // already be saved for the warehouse update to find them.
            SaveSaleBill(db, dt1, dt, pageParam.shopId, EnumUpOrderType.销售退货单);


            return pa1;

        }
        #endregion

        /// <summary>
        /// Writes header rows from dt and line rows from dtDetail into the staging tables as
        /// batches through ETLSQLiteHelper.SubmitSqliteListDataFast. The positional ? parameters
        /// must match the column lists in order. Either table may be empty, and an empty one is
        /// skipped.
        /// </summary>
        public virtual void SaveSaleBill(IDataBase db, DataTable dt, DataTable dtDetail, int shopId, EnumUpOrderType billType)
        {
            //这里简化代码了，提取到来的属性，不再进行注入提取，直接赋值

            #region sample code

            string sqlOrder = "" +
            @"INSERT INTO RaldalinExtractOrderOriginal (ErpOrderId, ErpOrderNo, OrderTypeCode, OrderType, ErpUserId,
                    ErpUserCode, ErpUserName, BillDate, BillCreateTime, BillUpdateTime, RedWord, OrderTradeTotal, OrderTotal,
                        OrderTaxTotal, WarehouseId, WarehouseNo, WarehouseName, AddTime) 
                        VALUES (
                           ?,?,?,?,
                           ?,?,?,
                           ?,?,?,
                           ?,?,?,?,
                          ?,?,?,?);";



            ETLSQLiteHelper dbcon = new ETLSQLiteHelper(db);
            List<object[]> pramsOrder = new List<object[]>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                string ErpOrderId = dt.Rows[i]["ErpOrderId"].ToString();

                // The stored type code and its description come from each row's OrderTypeCode via
                // getBillTypeCode, overwriting the billType passed in.
                billType = this.getBillTypeCode(dt.Rows[i]["OrderTypeCode"].ToString());

                // Headers start with blank warehouse fields; the line pass below fills them in
                // from each order's lines.
                string WarehouseId = "";
                string WarehouseNo = "";
                string WarehouseName = "";
                

                // Eighteen values in column order. RedWord is F and the three totals are 0 for
                // every header, and AddTime is the insert time. BillUpdateTime goes through
                // ToDateTimeStrMiniseconds, while BillCreateTime is passed as read.
                pramsOrder.Add(new object[] {
                     ErpOrderId,
                    dt.Rows[i]["ErpOrderNo"],
                     (int)billType,
                    billType.ToDescription(),
                    dt.Rows[i]["ErpUserId"],
                    dt.Rows[i]["ErpUserCode"],
                    dt.Rows[i]["ErpUserName"],

                    dt.Rows[i]["BillDate"],
                    dt.Rows[i]["BillCreateTime"],
                    dt.Rows[i]["BillUpdateTime"].ToString().ToDateTimeStrMiniseconds(),

                     "F",
                    0,
                    0,
                    0,

                   WarehouseId,
                    WarehouseNo,
                    WarehouseName,
                   DateTime.Now.ToDateTimeStr()
                });

            }

            if (dt.Rows.Count > 0)
            {
                // One batched insert per call, skipped when the page has no header rows.
                dbcon.SubmitSqliteListDataFast(sqlOrder, pramsOrder);
            }




            {
                DataTable dt1 = dtDetail;

                // Thirty-six columns, with the values below listed in the same order.
                string sqlDetail = "" +
                @"INSERT INTO RaldalinExtractOrderItemsOriginal (ErpOrderId, ErpOrderNo, ErpProductId, ErpProductNo, 
                    ErpProductName, ErpProductBrandName, UnitId, UnitName, UnitBarCode, SaleUnitId, SaleUnitName, SaleUnitBarCode, Qty, SaleQty,
                    UnitRate, Price, Money, Discount, DisPrice, DisMoney, TaxRate, Tax, TaxedPrice, TaxMoney, WarehouseId, WarehouseNo, WarehouseName, 
                    ProductType, RedWord, Standard, Model, JobNumber, OutFactoryDate, UsefulEndDate, UsedType, AddTime) 
                        VALUES (
                            ?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,
                            ?,?,?,?,
                            ?,?,?,
                            ?,?,?,?,
                            ?,?,?,
                            ?,?);";
                string updateWhereString = "";
                pramsOrder = new List<object[]>();
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    // Price and Money feed several columns. Each line is stored with Discount 1,
                    // DisPrice and TaxedPrice equal to Price, DisMoney and TaxMoney equal to
                    // Money, and TaxRate and Tax at 0. Brand, the three bar code columns,
                    // ProductType, Standard and Model are written empty, and RedWord is F.
                    decimal Price = dt1.Rows[i]["Price"].ToString().ToDecimalIfNull();
                    decimal Money = dt1.Rows[i]["Money"].ToString().ToDecimalIfNull();

                    pramsOrder.Add(new object[] {
                        dt1.Rows[i]["ErpOrderId"],
                        dt1.Rows[i]["ErpOrderNo"],

                        dt1.Rows[i]["ErpProductId"],
                        dt1.Rows[i]["ErpProductNo"],
                        dt1.Rows[i]["ErpProductName"],

                        "",
                        dt1.Rows[i]["UnitId"],
                        dt1.Rows[i]["UnitName"],

                        "",
                        dt1.Rows[i]["SaleUnitId"],
                        dt1.Rows[i]["SaleUnitName"],

                        "",
                        dt1.Rows[i]["Qty"],
                        dt1.Rows[i]["SaleQty"],

                        dt1.Rows[i]["UnitRate"],
                         Price,
                        Money,
                        1,
                        Price,

                        Money,
                        0,
                        0,
                        Price,

                       Money,
                       dt1.Rows[i]["WarehouseId"],
                       dt1.Rows[i]["WarehouseNo"],
                       dt1.Rows[i]["WarehouseName"],

                        "",
                        "F",
                        "",
                        "",

                        dt1.Rows[i]["JobNumber"],
                        dt1.Rows[i]["OutFactoryDate"],
                         dt1.Rows[i]["UsefulEndDate"],
                        dt1.Rows[i]["UsedType"].ToString(),

                         DateTime.Now.ToDateTimeStr()
                    });

                    // Emits one warehouse update per run of rows with the same ErpOrderId, taking
                    // the warehouse from the run's first line. Row 0 of every page always emits
                    // one. If an order's lines aren't adjacent or span pages, the order gets
                    // several updates and the last one run wins. Example: rows for orders A, A, B
                    // give an update for A from row 0 and one for B from row 2.
                    if (i == 0 || !object.Equals(dt1.Rows[i]["ErpOrderId"], dt1.Rows[i - 1]["ErpOrderId"]))
                    {
                        // The values are inlined into the SQL text with quotes doubled by SqlText,
                        // not passed as parameters.
                        updateWhereString += string.Format("update RaldalinExtractOrderOriginal set WarehouseId='{0}', WarehouseNo='{1}', WarehouseName='{2}' where ErpOrderId = '{3}' ;", SqlText(dt1.Rows[i]["WarehouseId"]), SqlText(dt1.Rows[i]["WarehouseNo"]), SqlText(dt1.Rows[i]["WarehouseName"]), SqlText(dt1.Rows[i]["ErpOrderId"]));
                    }



                }

                if (dt1.Rows.Count > 0)
                {
                    dbcon.SubmitSqliteListDataFast(sqlDetail, pramsOrder);
                }
                // The updates run after the line insert, in one ExecSQL call, and only touch
                // headers already in RaldalinExtractOrderOriginal.
                if (updateWhereString != "") 
                { 
                    db.ExecSQL(updateWhereString);
                }

            }

            #endregion
        }

        private static string SqlText(object value)
        {
            // Doubles single quotes so that a'b becomes a''b inside a quoted SQL literal; a null
            // value becomes an empty string.
            return Convert.ToString(value).Replace("'", "''");
        }

        #region 清除上次的修改

        /// <summary>
        /// Works on RALDALINExtractOrder, not the staging tables. The 35-day window counts back
        /// from the current time of day, unlike the 65-day extraction window, which starts at
        /// midnight. It runs only after all four loops have succeeded.
        /// </summary>
        public override void clearBillChange(IDataBase db)
        {
            //将最近35天创建的单子的 issync 置为 -1
            string strSql = @"update RALDALINExtractOrder set issync = -1 
                            where BillCreateTime > '"
                                   + DateTime.Now.AddDays(-35).ToDateTimeStr() + "'";

            db.ExecSQL(strSql);


        }
        #endregion



        private EnumUpOrderType getBillTypeCode(string erpBillType)
        {
            // Matches the trimmed type text. The default branch shares the sale case, so any
            // unrecognized text, including empty text, is treated as a sale; only the two return
            // labels map to a return.
            switch (erpBillType.Trim())
            {
                case "销售单":
                case "销售出库单":
                default: return EnumUpOrderType.销售单;
                case "销售退货单":
                case "退货单":
                    return EnumUpOrderType.销售退货单;
            }

        }

    }
}
