/*
 * Copies stock quantities from a remote ERP view into the local staging table
 * RaldalinExtractStockOriginal. DoWhileStock checks and records the shop's stock sync state,
 * empties the staging table and calls inserStock. inserStock walks pages of 500 rows through
 * GetOriginalStock until the reported page count is passed. GetOriginalStock runs the paged select
 * from the sql field on db.MultiDb.DB, then builds one batch of parameterised INSERT statements
 * for that page and runs it on db.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUAMEDEX
{
    /// <summary>
    /// Stock extractor for this ERP: reads the remote stock view page by page and stages each page
    /// into the local RaldalinExtractStockOriginal table.
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When the helper reports that stock extraction is not due for this shop, nothing is
            // deleted and no status is recorded.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);

                // The table is cleared before fetching. If a later page fails, the pages already
                // inserted stay and the status records the error.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; its message is stored as the shop's stock status.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The incoming parameter object is replaced, so paging always starts at page 1 with
            // 500 rows, whatever the caller passed.
            pageParam = new ExtractQueryPageParam() { pageIndex = 1, pageSize = 500 };
            PageResult<object> result = new PageResult<object>();
            // The loop stops after the last page reported by the remote side, so every page is staged.
            do
            {
                // For example, if 3 pages are reported, pages 1, 2 and 3 are fetched, and the loop
                // exits once pageIndex becomes 4.
                result = GetOriginalStock(db, pageParam);
                pageParam.pageIndex++;
                // Pauses 10 ms between page requests.
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);
        }
        /// <summary>
        /// A PlaceId of 1 maps to '正品库' and any other value to '残品库'. The same label fills the
        /// warehouse id, number and name, so stock splits into those two warehouses. Price is the
        /// constant '0', and batch, date and EC fields are empty.
        /// </summary>
        string sql = @"

                    Select 
                        Case When a.PlaceId=1 Then '正品库' Else '残品库' End As WarehouseId,
                        Case When a.PlaceId=1 Then '正品库' Else '残品库' End As WarehouseNo,
                        Case When a.PlaceId=1 Then '正品库' Else '残品库' End As WarehouseName,
                        a.VGNO As ErpProductId,
                        b.GOODSNO As ERPProductNo,
                        b.GName As erpProductName,
                        b.UName As unitId,
                        b.UName As unitName,
	                     '' as ErpProductBrandName,
	                    '0' as price,
                        a.qty As qty,
	                    '' as JobNumber,
	                    ''  as OutFactoryDate,
	                    '' as UsefulEndDate,
	                    '' as EcProductId,
	                    '' as EcProductNo,
	                    '' as EcProductName
                    From placestock_002@sellplus   a
                    Left Join goods_002@sellplus b On a.VGNO=b.VGNO
                ";

        /// <summary>
        /// Fetches one page of the stock query, ordered by ErpProductId and WarehouseId, and
        /// inserts its rows locally in one batch; returns the page count reported by the remote
        /// side.
        /// </summary>
        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // These are added on the remote connection, the same one that runs the paged select
            // below.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            PageResult<object> result = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };

            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The two-column sort key gives each row a stable position, so consecutive pages do
            // not overlap or skip rows.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId,y.WarehouseId");

            int recordCount, pageCount;
            var tableSource = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out recordCount, out pageCount);
            result.pageCount = pageCount;

            string insert_sql = "";

            // Each row adds one INSERT statement, and all statements for the page run together in
            // a single call.
            for (int i = 0; i < tableSource.Rows.Count; i++)
            {
                // Every format argument is the row index, so every placeholder of row i ends in
                // _i; row 0 uses @WarehouseId_0, @qty_0 and so on. A full page of 500 rows means
                // 500 statements and 9500 parameters.
                insert_sql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                // The values are added on db, the connection that runs the INSERT batch, under the
                // same suffixed names as the statement.
                db.AddInParam(string.Format(@"WarehouseId_{0}", i), tableSource.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format(@"WarehouseNo_{0}", i), tableSource.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format(@"WarehouseName_{0}", i), tableSource.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format(@"ErpProductId_{0}", i), tableSource.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format(@"ErpProductNo_{0}", i), tableSource.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format(@"ErpProductName_{0}", i), tableSource.Rows[i]["ErpProductName"]);
                // The brand name, barcode and EC product fields have no source column and are
                // stored as empty strings.
                db.AddInParam(string.Format(@"ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format(@"qty_{0}", i), tableSource.Rows[i]["qty"]);
                db.AddInParam(string.Format(@"Price_{0}", i), tableSource.Rows[i]["Price"]);
                db.AddInParam(string.Format(@"UnitId_{0}", i), tableSource.Rows[i]["UnitId"]);
                db.AddInParam(string.Format(@"UnitName_{0}", i), tableSource.Rows[i]["UnitName"]);
                db.AddInParam(string.Format(@"UnitBarCode_{0}", i), "");
                db.AddInParam(string.Format(@"JobNumber_{0}", i), tableSource.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format(@"OutFactoryDate_{0}", i), tableSource.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format(@"UsefulEndDate_{0}", i), tableSource.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format(@"EcProductId_{0}", i), "");
                db.AddInParam(string.Format(@"EcProductNo_{0}", i), "");
                db.AddInParam(string.Format(@"EcProductName_{0}", i), "");
                // DateTime.Now is read for each row, so rows in one page can carry slightly
                // different times.
                db.AddInParam(string.Format(@"AddTime_{0}", i), DateTime.Now.ToDateTimeStr());



            }
            // An empty page builds no statement, so nothing is executed.
            if (!insert_sql.IsNullOrEmpty()) db.ExecSQL(insert_sql);

            return result;
        }

    }
}
