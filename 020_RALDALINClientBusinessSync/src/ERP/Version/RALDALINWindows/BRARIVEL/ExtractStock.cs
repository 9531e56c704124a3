/*
 * Copies the stock rows of one shop from a source database view into the local
 * RaldalinExtractStockOriginal table. DoWhileStock checks that stock extraction is enabled for the
 * shop, resolves the view suffix, records the start status and empties the table. It then calls
 * inserStock, which walks the view page by page through GetOriginalStock. The viewNamePrefix field
 * carries the suffix from DoWhileStock into GetOriginalStock, so it must be set before inserStock
 * runs. Any exception after the enabled check is caught once and stored as the shop's error
 * status.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractStock
    {
        /// <summary>
        /// View suffix for the current run, set by DoWhileStock before any page is read and
        /// concatenated by GetOriginalStock into the source view name.
        /// </summary>
        private string viewNamePrefix = string.Empty;

        /// <summary>
        /// Runs one full stock extraction for param.shopId; only shopId is read here, because
        /// inserStock replaces the paging values.
        /// </summary>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When extraction is not enabled for the shop, the method returns without touching the
            // table or the status.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                // The suffix lookup sits inside the try, so a connection string without a matching
                // suffix ends as an error status instead of escaping to the caller.
                viewNamePrefix = WELLEVANHelper.GetViewTableNamePrefix(param.shopId);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The staging table is emptied before copying so that it holds only rows from this
                // run.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Only the exception message is stored, and the finished status is not written on
                // this path.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }
        /// <summary>
        /// Reads every page of the source view. The incoming parameter is replaced, so paging
        /// always starts at page 1 with 500 rows, whatever the caller passed.
        /// </summary>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            pageParam = new ExtractQueryPageParam { pageIndex = 1, pageSize = 500 };
            PageResult<object> result = new PageResult<object>();
            // The loop stops after the last page, so every page is copied.
            do
            {
                // Each call copies one page and reports the total page count. Example: if the
                // count comes back as 3, pages 1, 2 and 3 are read and the index becomes 4, ending
                // the loop. With a count of 0, the do-while still makes one call. A 10 ms pause
                // follows each page.
                result = GetOriginalStock(db, pageParam);
                pageParam.pageIndex += 1;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);
        }

        /// <summary>
        /// 保存来源库存
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Paging values go to the source connection db.MultiDb.DB, while the inserts below go
            // through db itself.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            PageResult<object> resulHt = new PageResult<object>();

            resulHt.pageSize = pageParam.pageSize;
            // pageCount starts at 0 and is overwritten below from the paged query's result.
            resulHt.pageCount = 0;
            // The view name ends in the digit-only suffix from WELLEVANHelper. Fields the view
            // does not supply, such as ErpProductBrandName, JobNumber, the date fields and the Ec
            // fields, are filled with empty strings so the row shape matches the insert.
            string selectOstrContidtion = @"
                    select   
                        storage_code as WarehouseId,
		                    storage_code as WarehouseNo,
		                    storage_name as WarehouseName,
		                    goods_id as ErpProductId,
	                     goods_code as ErpProductNo,
	                     goods_name as erpProductName,
                       goods_category_id as erpProductCategoryId,
	                     '' as ErpProductBrandName,
	                     existing_num as qty,
	                     main_unit unitId,
	                     main_unit as unitName,
	                     cost_price as price,
	                     barcode as UnitBarCode,
	                     '' as JobNumber,
	                     ''  as OutFactoryDate,
	                     '' as UsefulEndDate,
	                     '' as EcProductId,
	                     '' as EcProductNo,
	                     '' as EcProductName
                        from   invoicing.vdj_stock_" + viewNamePrefix + @" stock
                ";
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The query is wrapped as a derived table y and ordered by ErpProductId, then
            // WarehouseId, for paging.
            db.MultiDb.DB.AddSelect("(" + selectOstrContidtion + ")y", "y.ErpProductId,y.WarehouseId");
            int pageIndex;
            int pageCoung;
            // The reported page count is copied into the result, which inserStock compares with
            // its page index.
            var dtResult = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out pageIndex, out pageCoung);
            resulHt.pageCount = pageCoung;

            string strSql = "";
            for (int i = 0; i < dtResult.Rows.Count; i++)
            {
                // Each row adds one INSERT whose parameter names carry the row index, so rows
                // sharing a batch don't collide. For example, row 7 binds @WarehouseId_7 through
                // @AddTime_7.
                strSql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                // Lookups such as "Price", "UnitId" and "ErpProductName" find the query's
                // differently cased aliases, because DataTable column names fall back to a
                // case-insensitive match.
                db.AddInParam(string.Format("WarehouseId_{0}", i), dtResult.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dtResult.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dtResult.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dtResult.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dtResult.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dtResult.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), dtResult.Rows[i]["ErpProductBrandName"]);

                db.AddInParam(string.Format("qty_{0}", i), dtResult.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), dtResult.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), dtResult.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dtResult.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), dtResult.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), dtResult.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dtResult.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dtResult.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), dtResult.Rows[i]["EcProductId"]);

                db.AddInParam(string.Format("EcProductNo_{0}", i), dtResult.Rows[i]["EcProductNo"]);
                db.AddInParam(string.Format("EcProductName_{0}", i), dtResult.Rows[i]["EcProductName"]);

                // AddTime is the local clock, formatted as the current culture's default DateTime
                // text.
                db.AddInParam(string.Format("AddTime_{0}", i), System.DateTime.Now.ToString());


                // Flushes at i = 20, 40, 60 and so on, so the first batch holds rows 0–20 (21
                // statements) and later batches hold 20 each. A 500-row page gives 24 flushes here
                // plus 19 rows for the call below.
                if (i > 0 && i % 20 == 0)
                {
                    db.ExecSQL(strSql);
                    strSql = "";
                }
            }
            // Sends the rows left after the last 20-row boundary; an empty page leaves strSql
            // empty and skips the call.
            if (!string.IsNullOrEmpty(strSql))
            {
                db.ExecSQL(strSql);
            }
            return resulHt;
        }
    }

}
