/*
 * Refreshes a staging table of stock rows copied from the STOCK table of a second database reached
 * through db.MultiDb.DB. DoWhileStock checks the shop's sync state and records it around the run,
 * empties RaldalinExtractStockOriginal, then has inserStock walk the source page by page.
 * GetOriginalStock reads each page and writes it back through db as one batch of parameterised
 * INSERT statements. Fields the source lacks are filled with empty strings or zero.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.MidaZo
{
    /// <summary>
    /// Stock extractor for this retail system: copies STOCK rows, 500 per page, into
    /// RaldalinExtractStockOriginal.
    /// </summary>
    public  class ExtractStock: Base.ExtractStock
    {
        /// <summary>
        /// 库存
        /// </summary>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // A false state skips the run without touching the staging table or recording any
            // status.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                //清空临时表
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (System.Exception e)
            {
                // The exception is recorded, not rethrown, so callers see no failure. Pages
                // inserted before it stay in the table until the next run deletes them.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, e.Message);
            }



        }
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The incoming paging values are discarded, so every run starts at page 1 with 500
            // rows per page.
            pageParam = new ExtractQueryPageParam
            {
                pageIndex = 1,
                pageSize = 500
            };
            PageResult<Object> pageResult = new PageResult<Object>();
            // Loop stops when the next page exceeds pageCount, so every page is copied; an empty
            // source still runs one query.
            do
            {
                pageResult = GetOriginalStock(db, pageParam);
                // With a reported pageCount of 3, pages 1, 2 and 3 are copied and the index
                // reaches 4, which ends the loop.
                pageParam.pageIndex += 1;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= pageResult.pageCount);
        }
        /// <summary>
        /// Source query on STOCK. gdsincode feeds both the product id and the product number, and
        /// baseunit feeds both the unit id and the unit name. The aliases given here are the column
        /// names read back when the inserts are built.
        /// </summary>
        string sql = @"
                    SELECT 
	                        deptcodeID as WarehouseId,
	                        deptcode as WarehouseNo,
	                        deptname as WarehouseName,
	                        gdsincode as ErpProductId,
	                        gdsincode as ERPProductNo,
	                        gdsname as ERPProductName,
	                        baseunit as unitId,
	                        baseunit as unitName,
	                        nowamount as qty,
	                        productdate as OutFactoryDate,
	                        qualitydate as UsefulEndDate,
	                        batchno as JobNumber
                        FROM STOCK
                ";

        private PageResult<Object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {

            //参数
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            PageResult<Object> taskPageResult = new PageResult<Object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };

            // Paging settings and the wrapped subquery are set on the source connection. db itself
            // only receives the inserts.
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.ColumnNames = "*";
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId");


            int pageCount, rowCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            // Only the page count is carried back, because the fetched rows are used up here.
            taskPageResult.pageCount = pageCount;

            string insertSql = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each row's parameters carry a _i suffix, so every row in the page can share one
                // batch without name clashes; for example, row 2 binds @qty_2.
                insertSql += string.Format(
                    @"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});"
                    , i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam(string.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dt.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dt.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                // ErpProductNo and UnitId are looked up although the aliases are ERPProductNo and
                // unitId. DataTable column lookup falls back to a case-insensitive match, so these
                // names resolve.
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dt.Rows[i]["ErpProductName"]);
                // Fields the source query has no column for are bound as empty strings, and Price
                // is bound as 0.
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format("qty_{0}", i), dt.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), 0);
                db.AddInParam(string.Format("UnitId_{0}", i), dt.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), "");
                db.AddInParam(string.Format("JobNumber_{0}", i), dt.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), "");
                db.AddInParam(string.Format("EcProductNo_{0}", i), "");
                db.AddInParam(string.Format("EcProductName_{0}", i), "");
                // AddTime is taken when each row is bound and formatted as a string, so rows in
                // one page can carry slightly different times.
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
            }
            // An empty page leaves insertSql empty, so no statement is run.
            if (!insertSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertSql);
            }
            return taskPageResult;
        }
    }
}
