/*
 * Refreshes a local copy of stock levels: it clears RaldalinExtractStockOriginal, then reads
 * invoicing.stock_s1054_2025 page by page and bulk-inserts each page into it. DoWhileStock wraps
 * the run with ETLSyncTimesHelper status updates for the shop, inserStock drives the paging loop,
 * and GetOriginalStock1 fetches one page through db.MultiDb.DB and writes it through
 * ETLSQLiteHelper. The shared sql field is the one query every page is read from, and
 * GetMaxPageIndex caps how many pages a run may read.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DRATEVEL
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.ExtractStock
    {
        /// <summary>
        /// With the fixed page size of 500 used by inserStock, this cap of 1000 pages allows at
        /// most 500,000 stock rows per run; rows beyond that are not copied.
        /// </summary>
        public override int GetMaxPageIndex()
        {
            return 1000;
        }

        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When the sync state check for this shop and the stock type returns false, the method
            // leaves without recording any status and without touching the table.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The table is emptied before any page is read, so a failure part way through
                // leaves only the pages written so far, and the next successful run starts again
                // from empty.
                db.ExecSQL($"delete from RaldalinExtractStockOriginal;");

                inserStock(db, param);

                // Finished is recorded only after every page has been inserted.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);


            }
            catch (Exception ex)
            {
                // The exception is recorded as an error status with its message and is not
                // rethrown, so the caller sees a normal return.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }


        }


        #region 库存

        /// <summary>
        /// Shared query for every page. Columns with no source are filled with constants: category,
        /// brand and the three Ec fields are empty strings and price is '0'. storage_name serves as
        /// both warehouse number and name, and main_unit as both unit id and unit name.
        /// </summary>
        string sql = @"
                  select   
                      storage_Id as WarehouseId,
                          storage_name as WarehouseNo,
                          storage_name as WarehouseName,
                          goods_id as ErpProductId,
                          goods_code as ErpProductNo,
                          goods_name as erpProductName,
                     '' as erpProductCategoryId,
                       '' as ErpProductBrandName,
                       existing_num as qty,
                       main_unit unitId,
                       main_unit as unitName,
                       '0' as price,
                       barcode as UnitBarCode,
                       batch_no as JobNumber,
                       produced_date  as OutFactoryDate,
                       deadline_date as UsefulEndDate,
                       '' as EcProductId,
                       '' as EcProductNo,
                       '' as EcProductName
                      from   invoicing.stock_s1054_2025
                ";

        /// <summary>
        /// 插入原始库存
        /// </summary>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Only the shop id is taken from the caller; paging always restarts at page 1 with 500
            // rows, and a new parameter object is used so the caller's pageIndex is not advanced.
            int shopId = pageParam.shopId;
            ExtractQueryPageParam param = new ExtractQueryPageParam
            {
                shopId = shopId,
                pageIndex = 1,
                pageSize = 500
            };
            pageParam = param;

            PageResult<object> result = new PageResult<object>();
            do
            {
                // The do-while always fetches at least page 1. After each fetch the index is
                // advanced and checked against that fetch's page count and the cap: with 3 pages,
                // pages 1, 2 and 3 are read and the loop stops once the index reaches 4; with an
                // empty table pageCount is 0 and only page 1 is requested.
                result = GetOriginalStock1(db, pageParam);
                pageParam.pageIndex++;
                // Pauses 10 ms between pages.
                System.Threading.Thread.Sleep(10);
            }
            // 如果总页数大于等于当前请求的页数，则继续请求
            while (pageParam.pageIndex <= result.pageCount && pageParam.pageIndex <= GetMaxPageIndex());

        }


        /// <summary>
        /// 获取库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            PageResult<object> reslut = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };

            db.MultiDb.DB.PageSize = pageParam.pageSize;

            db.MultiDb.DB.AddSelect($"({sql})y", "y.ErpProductId");
            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out int rowCount, out int pageCount);
            reslut.pageCount = pageCount;
            string sqlInsert = "";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sqlInsert += $"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@ErpProductId_{i},@ErpProductNo_{i},@ErpProductName_{i},@ErpProductBrandName_{i},@qty_{i},@Price_{i},@UnitId_{i},@UnitName_{i},@UnitBarCode_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},@EcProductId_{i},@EcProductNo_{i},@EcProductName_{i},@AddTime_{i});";
                db.AddInParam($"WarehouseId_{i}", dt.Rows[i]["WarehouseId"]);
                db.AddInParam($"WarehouseNo_{i}", dt.Rows[i]["WarehouseNo"]);
                db.AddInParam($"WarehouseName_{i}", dt.Rows[i]["WarehouseName"]);
                db.AddInParam($"ErpProductId_{i}", dt.Rows[i]["ErpProductId"]);
                db.AddInParam($"ErpProductNo_{i}", dt.Rows[i]["ErpProductNo"]);
                db.AddInParam($"ErpProductName_{i}", dt.Rows[i]["ErpProductName"]);
                db.AddInParam($"ErpProductBrandName_{i}", dt.Rows[i]["ErpProductBrandName"]);
                db.AddInParam($"qty_{i}", dt.Rows[i]["qty"]);
                db.AddInParam($"Price_{i}", dt.Rows[i]["Price"]);
                db.AddInParam($"UnitId_{i}", dt.Rows[i]["UnitId"]);
                db.AddInParam($"UnitName_{i}", dt.Rows[i]["UnitName"]);
                db.AddInParam($"UnitBarCode_{i}", dt.Rows[i]["UnitBarCode"]);
                db.AddInParam($"JobNumber_{i}", dt.Rows[i]["JobNumber"]);
                db.AddInParam($"OutFactoryDate_{i}", dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam($"UsefulEndDate_{i}", dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam($"EcProductId_{i}", dt.Rows[i]["EcProductId"]);
                db.AddInParam($"EcProductNo_{i}", dt.Rows[i]["EcProductNo"]);
                db.AddInParam($"EcProductName_{i}", dt.Rows[i]["EcProductName"]);
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToString(global::RALDALIN.Client.Infrastructure.Helper.DateTimeExtension.DateTimeFormatString));
            }
            if (!sqlInsert.IsNullOrEmpty())
            {
                db.ExecSQL(sqlInsert);
            }
            return reslut;
        }


        /// <summary>
        /// 获取库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private PageResult<object> GetOriginalStock1(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            PageResult<object> reslut = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };

            db.MultiDb.DB.PageSize = pageParam.pageSize;

            // Product, warehouse and batch number columns are passed together as the AddSelect key
            // for the wrapped query.
            db.MultiDb.DB.AddSelect($"({sql})y", "y.ErpProductId,y.WarehouseId,y.JobNumber");
            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out int rowCount, out int pageCount);
            reslut.pageCount = pageCount;
            // Each row becomes an array of 19 values whose order must match the column list and
            // the 19 placeholders of the INSERT below; adding or moving a column means changing
            // both. Names such as "Price" and "UnitId" still find the aliases price and unitId
            // because DataRow lookup by name falls back to a case-insensitive match.
            List<object[]> pars = new List<object[]>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // AddTime is the local time in the sortable "s" form yyyy-MM-ddTHH:mm:ss, read
                // separately for each row.
                pars.Add(new object[]{
                        dt.Rows[i]["WarehouseId"],
                        dt.Rows[i]["WarehouseNo"],
                        dt.Rows[i]["WarehouseName"],
                        dt.Rows[i]["ErpProductId"],
                        dt.Rows[i]["ErpProductNo"],
                        dt.Rows[i]["ErpProductName"],
                        dt.Rows[i]["ErpProductBrandName"],
                        dt.Rows[i]["qty"],
                        dt.Rows[i]["Price"],
                        dt.Rows[i]["UnitId"],
                        dt.Rows[i]["UnitName"],
                        dt.Rows[i]["UnitBarCode"],
                        dt.Rows[i]["JobNumber"],
                        dt.Rows[i]["OutFactoryDate"],
                        dt.Rows[i]["UsefulEndDate"],
                        dt.Rows[i]["EcProductId"],
                        dt.Rows[i]["EcProductNo"],
                        dt.Rows[i]["EcProductName"],
                        DateTime.Now.ToString("s")}
                   );
            }
            ETLSQLiteHelper helper = new ETLSQLiteHelper(db);
            // Positional ? placeholders are used, and all rows of the page go to
            // SubmitSqliteListDataFast in one call.
            string sqlInsert = "INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            helper.SubmitSqliteListDataFast(sqlInsert, pars);
            // Only pageSize and pageCount are set on the result; inserStock reads pageCount to
            // decide whether to fetch another page.
            return reslut;
        }
        #endregion


    }
}
