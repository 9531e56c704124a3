/*
 * Refreshes a staging table with this ERP's current stock for one shop. DoWhileStock checks the
 * shop's sync state, records a start status, empties RaldalinExtractStockOriginal, then calls
 * inserStock. inserStock pages through the joined stock query 500 rows at a time via
 * GetOriginalStock, reading each page through db.MultiDb.DB and writing it back through db as one
 * batch of parameterised INSERTs. A finished status is recorded on success; if any step throws, an
 * error status with the exception message is recorded instead.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Threading;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PriraTiaSMT
{
    /// <summary>
    /// Stock extractor for this ERP: copies stock rows page by page into the
    /// RaldalinExtractStockOriginal staging table.
    /// </summary>
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractStock
    {
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When the state check returns false, the method exits before any status is written or
            // any row is deleted, so the staging table keeps its previous contents.
            var sta = ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock);
            if (!sta)
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // Clearing first means the table holds only this run's rows. Since the delete sits
                // inside the try, a failure partway leaves the rows copied so far plus an error
                // status.
                db.ExecSQL(@"delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception e)
            {
                // The exception is recorded rather than rethrown, so callers see the failure only
                // through the sync status.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, e.Message);
            }

        }
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The incoming paging values are replaced, so every run starts at page 1 with 500 rows
            // per page, whatever the caller passed.
            pageParam = new ExtractQueryPageParam()
            {
                pageIndex = 1,
                pageSize = 500
            };

            var lastPage = new PageResult<object>();
            // The loop stops after the last reported page, so every page is copied.
            do
            {
                // If the query reports 3 pages, pages 1, 2 and 3 are fetched, and the loop ends
                // when pageIndex reaches 4. A report of 0 pages still fetches page 1 once, then
                // stops.
                lastPage = GetOriginalStock(db, pageParam);
                pageParam.pageIndex += 1;
                System.Threading.Thread.Sleep(10);

            } while (pageParam.pageIndex <= lastPage.pageCount);


        }
        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {

            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            var pageData = new PageResult<object>
                {
                    pageSize = pageParam.pageSize,
                    pageCount = 0
                };


            db.MultiDb.DB.PageSize = pageParam.pageSize;


            // The ERP query is wrapped as a derived table "y" and ordered by y.ErpProductId and
            // y.WarehouseId, so paging follows product id, then warehouse.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId,y.WarehouseId");

            int count, pageCount;
            // GetResultToTable is given the page number and reports the total count and page count
            // through out parameters. Only pageCount is kept, and it drives the caller's loop.
            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out count, out pageCount);

            pageData.pageCount = pageCount;

            string insertSql = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Row i's parameters end in _i, so every row in the batch has distinct names. A
                // 500-row page becomes 500 INSERT statements in one string, with 19 values each.
                insertSql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                db.AddInParam(string.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dt.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dt.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dt.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), dt.Rows[i]["ErpProductBrandName"]);
                // The query aliases this column Qty. DataRow lookup by name falls back to a
                // case-insensitive match, so "qty" finds it.
                db.AddInParam(string.Format("qty_{0}", i), dt.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), dt.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), dt.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), dt.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), dt.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), dt.Rows[i]["EcProductId"]);
                db.AddInParam(string.Format("EcProductNo_{0}", i), dt.Rows[i]["EcProductNo"]);
                db.AddInParam(string.Format("EcProductName_{0}", i), dt.Rows[i]["EcProductName"]);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToString(""));
            }

            // An empty page builds no SQL, so nothing is executed for it.
            if (!insertSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertSql);
            }

            return pageData;
        }
        /// <summary>
        /// The inner joins keep only stock rows whose warehouse and product both match. The left
        /// join keeps products without a brand row, giving them a NULL brand name. Unit, batch,
        /// date and EC columns are constants. Every alias is read back by name in GetOriginalStock,
        /// so renaming one breaks the copy.
        /// </summary>
        string sql = @"
                  	select warehouse.o00935 as WarehouseId,
                        warehouse.o00935 as WarehouseNo,
                        warehouse.a00352 as WarehouseName,
                        pro.o01292 as ErpProductId,
                        pro.o01292 as ErpProductNo,
                        pro.a00827 as  ErpProductName,
                        brand.a00185 as ErpProductBrandName,
                        stock.o00716 as Qty,
                        stock.b00495 as Price,
                        0 as UnitId,
                        pro.px00037 as UnitName,
                        isnull(pro.o00680,'')  as UnitBarCode,
                        '' as JobNumber,
                        '' as OutFactoryDate,
                        '' as UsefulEndDate,
                        0 as EcProductId,
                        '' as EcProductNo,
                        '' as EcProductName
                        from CCC029 stock inner join AAA037 warehouse on stock.o00935 = warehouse.o00935 
                        inner join VR0086 pro on stock.o01292 = pro.o01292 
                        left join AAA057 brand on pro.c00509 = brand.o00447 
                ";



    }
}
