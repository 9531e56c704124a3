/*
 * Copies stock on hand from the ERP database into the RaldalinExtractStockOriginal staging table.
 * DoWhileStock asks ETLSyncTimesHelper whether a stock run may proceed, marks it started, empties
 * the staging table and calls inserStock. inserStock pages through the stock query 500 rows at a
 * time. Each page is read through db.MultiDb.DB, matched to a warehouse table loaded once per run,
 * and written back through db as one batch of parameterised inserts. The run is marked finished,
 * or marked error with the exception message, and the exception is not rethrown.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XiaoGuanJiaSMT
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractStock
    {
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            var b = ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock);
            // When the helper says the run may not proceed, nothing is recorded or cleared.
            if (!b) return;//是否可以继续

            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The staging table is emptied before refilling, so after a successful run it
                // holds only this run's rows; a failure partway through leaves the pages already
                // inserted.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");

                inserStock(db, param);

                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// Reads stock from bill_final joined to B_goods by goods id. Warehouse number and name are
        /// blank here and are filled per row from B_WareHouse, while price, unit id and the batch,
        /// date and e-shop fields are constants.
        /// </summary>
        string sql = @"
                    SELECT 
                        a.`storeid` as WarehouseId,
                        '' as WarehouseNo,
                        '' as WarehouseName,
                        a.`goodsid` as ErpProductId,
                        b.`code` as ErpProductNo,
                        b.`name` as erpProductName,
                        '' as erpProductCategoryId,
                        '' as ErpProductBrandName,
                        a.`quantity` as qty,
                        0 as unitId,
                        b.`unit` as unitName,
                        '0' as price,
                        b.`barcode` as UnitBarCode,
                        '' as JobNumber,
                        ''  as OutFactoryDate,
                        '' as UsefulEndDate,
                        '' as EcProductId,
                        '' as EcProductNo,
                        '' as EcProductName
                        FROM bill_final a INNER JOIN  B_goods b ON a.`goodsid` =b.`id`  
                ";

        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The caller's paging values are replaced, so every run starts at page 1 with 500 rows
            // per page.
            pageParam = new ExtractQueryPageParam
            {
                pageIndex = 1,
                pageSize = 500
            };


            // Loaded once and reused as the warehouse lookup for every page.
            var dtK = db.MultiDb.DB.GetDataTable("SELECT * FROM B_WareHouse");

            PageResult<Object> pager = new PageResult<object>();

            //原始库存
            do
            {
                pager = this.GetOriginalStock(db, pageParam,dtK);
                // The loop body always runs once, then continues while the next index is within
                // the reported page count. If the helper reports 3 pages, pages 1, 2 and 3 are
                // read; a count of 0 still means one call.
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);

            } while (pageParam.pageIndex <= pager.pageCount);

        }

        private global::RALDALIN.Client.Model.PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam, DataTable dtK)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            var pager = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };

            // Rows are paged on y.ErpProductId by the shared helper, and the page count it reports
            // is copied into the result.
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            db.MultiDb.DB.AddSelect(string.Format("({0})y", sql), "y.ErpProductId");
            int recordCount, pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(pageIndex: pageParam.pageIndex, rowCount: out recordCount, pageCount: out pageCount);
            pager.pageCount = pageCount;

            string strSql = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Matches the row's WarehouseId against whid; a row with no matching warehouse is
                // skipped and never inserted.
                var dtarr = dtK.Select(string.Format("whid='{0}'", dt.Rows[i]["WarehouseId"]));
                if (dtarr.Length == 0) continue;
                // Each row adds one INSERT whose parameter names carry the row index, so row 3
                // uses @qty_3. All rows of a page can then share one batch without name clashes,
                // and skipped rows only leave gaps in the suffixes.
                strSql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});"
                , i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam(string.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                // Warehouse number and name come from the code and name columns of the first
                // matching warehouse row.
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dtarr[0]["code"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dtarr[0]["name"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dt.Rows[i]["erpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), dt.Rows[i]["ErpProductBrandName"]);
                db.AddInParam(string.Format("qty_{0}", i), dt.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), dt.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), dt.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dt.Rows[i]["unitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), dt.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), dt.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), dt.Rows[i]["EcProductId"]);
                db.AddInParam(string.Format("EcProductNo_{0}", i), dt.Rows[i]["EcProductNo"]);
                db.AddInParam(string.Format("EcProductName_{0}", i), dt.Rows[i]["EcProductName"]);
                // The timestamp is taken for each row as its parameters are added, and is stored
                // as a formatted string.
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
            }
            // A page with no rows, or one where no row matched a warehouse, runs no statement.
            if (!strSql.IsNullOrEmpty())
            {
                db.ExecSQL(strSql);
            }
            return pager;
        }

    }
}
