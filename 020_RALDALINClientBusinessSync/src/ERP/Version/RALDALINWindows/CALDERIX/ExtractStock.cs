/*
 * Refills the local RaldalinExtractStockOriginal table from ERP stock and serves paged warehouse
 * lookups. DoWhileStock checks the shop's stock sync switch, records start, empties the table and
 * calls inserStock. inserStock loops GetOriginalStock until the reported page count is passed.
 * Each page is read from the ERP through db.MultiDb.DB and written through db as one batch of
 * INSERT statements. The run ends with status finished, or error with the exception message.
 * GetWarehousePageList stands apart and returns one page of top-level warehouses.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Log;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CALDERIX
{
    /// <summary>
    /// Copies nonzero ERP stock into the local RaldalinExtractStockOriginal table page by page, with
    /// sync status kept through ETLSyncTimesHelper.
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {

        /// <summary>
        /// 扩展接口库存查询
        /// 
        /// </summary>
        private string GetExtractStockCanSql(ExtractQueryPageParam param)
        {
            // Stock is inner-joined to warehouse, item and brand, so a stock row is left out if
            // its item has no matching brand or its warehouse or item row is missing. Quantity is
            // cast to DECIMAL(18,4) before the zero test, so 0.00004 becomes 0.0000 and is dropped
            // too. Fields the ERP query does not supply come back as empty VARCHAR(1) columns, and
            // Price comes back as 0. This gives every column the insert loop reads.
            var sql = @"
                SELECT A.* FROM (
	                select 			
	                A.INVENTORY_ID WarehouseId,
	                B.INVENTORY_NUM WarehouseNo,
	                B.INVENTORY_NAME WarehouseName,
	                A.ITEM_ID ErpProductId,
	                C.ITEM_NUM ErpProductNo,
	                C.ITEM_NAME ErpProductName,
	                D.COMMENTS ErpProductBrandName,
	                CAST( A.ON_HAND_QUANTITY  AS DECIMAL(18,4)) as Qty,
	                C.SINGLE_BAR_CODE UnitBarCode,
	                0 Price,
	                CAST('' AS VARCHAR(1)) UnitId,
	                C.SINGLE_UOM  UnitName,
	                CAST('' AS VARCHAR(1)) JobNumber,
	                CAST('' AS VARCHAR(1)) OutFactoryDate,
	                CAST('' AS VARCHAR(1)) UsefulEndDate,
	                CAST('' AS VARCHAR(1)) EcProductId,
	                CAST('' AS VARCHAR(1)) EcProductNo,
	                CAST('' AS VARCHAR(1)) EcProductName
	                from api_iv_storehouse_inventory A
	                INNER JOIN api_or_inventories B ON A.INVENTORY_ID=B.INVENTORY_ID
	                INNER JOIN api_gd_items C ON A.ITEM_ID=C.ITEM_ID
	                INNER JOIN api_co_brand D ON C.BRAND_ID=D.BRAND_ID
                    WHERE CAST( A.ON_HAND_QUANTITY  AS DECIMAL(18,4)) <> 0
                ) A
                WHERE  1=1 ";



            return sql;
        }
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When the sync state is off, the method returns without clearing the table or
            // recording any status.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
                return;
            try
            {
                // Status start is written before the table is cleared.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // Every row is deleted, not just this shop's, and the table is then refilled, so
                // it holds only the latest extract.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (System.Exception ex)
            {
                // An exception from the delete or any page ends the run here with status error and
                // the message, and it is not rethrown. Pages inserted before the failure stay in
                // the table.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The caller's paging values are replaced, so every run starts at page 1 with 500 rows
            // per page.
            pageParam = new ExtractQueryPageParam()
            {
                pageIndex = 1,
                pageSize = 500
            };
            PageResult<List<Object>> GetOriginalStocPageResult = new PageResult<List<object>>();
            // The do-while always fetches page 1, and each pass takes pageCount from the latest
            // page. If pageCount is 3, pages 1, 2 and 3 are read and the loop stops when the index
            // reaches 4. If it is 0, only the first call is made.
            do
            {
                GetOriginalStocPageResult = GetOriginalStock(db, pageParam);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= GetOriginalStocPageResult.pageCount);
        }
        public PageResult<List<Object>> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            // The result carries only pageSize and pageCount. data stays unset because the rows go
            // straight into the local table.
            PageResult<List<Object>> result = new PageResult<List<Object>>() { pageSize = pageParam.pageSize, pageCount = 0 };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            int totalCount, pageCount;
            // Paging is ordered and keyed by ErpProductId, then WarehouseId.
            db.MultiDb.DB.AddSelect("(" + GetExtractStockCanSql(pageParam) + ")y", "y.ErpProductId,y.WarehouseId");
            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out totalCount, out pageCount);
            result.pageCount = pageCount;
            string InsertSql = "";
            // The ERP page is read through db.MultiDb.DB, while the inserts bind on db itself.
            // Each row gets its own INSERT with parameter names suffixed by the row index, so row
            // 2 binds @WarehouseId_2 and statements on one page never clash. A full 500-row page
            // becomes 500 statements and 9,500 parameters in a single ExecSQL.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The same row index fills all nineteen placeholders, so every parameter name in
                // one statement ends in that row's number.
                InsertSql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});",
                                              i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam(string.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dt.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dt.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dt.Rows[i]["ErpProductName"]);
                // The brand name and the three Ec fields are stored as empty strings, not taken
                // from the row.
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format("qty_{0}", i), dt.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), dt.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), dt.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), dt.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), dt.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), "");
                db.AddInParam(string.Format("EcProductNo_{0}", i), "");
                db.AddInParam(string.Format("EcProductName_{0}", i), "");
                // AddTime is the local time at which each row is bound, passed as text.
                db.AddInParam(string.Format("AddTime_{0}", i), System.DateTime.Now.ToString(""));
            }
            // A page with no rows builds no SQL, so ExecSQL is skipped.
            if (!InsertSql.IsNullOrEmpty())
            {
                db.ExecSQL(InsertSql);
            }
            return result;
        }



        /// <summary>
        /// 获取仓库信息
        /// </summary>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            //查询条件
            string strWhere = " PARENT_ID IS NULL ";


            // A warehouse code narrows the list to the warehouse whose INVENTORY_NUM equals it
            // exactly. Without a code, every warehouse with a null PARENT_ID is paged.
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                strWhere += " and (A.INVENTORY_NUM = :warehouseCode)";
                db.MultiDb.DB.AddInParam("warehouseCode", warehouseCode);
            }

            // The Ec warehouse columns come back as empty strings, and paging is keyed on
            // warehouseId.
            db.MultiDb.DB.PageSize = query.pageSize;
            //实例化SQL
            string sql = string.Format(@"
                              SELECT
                                INVENTORY_ID warehouseId,
                                INVENTORY_NUM  warehouseCode ,
                                INVENTORY_NAME  warehouseName,
                                '' ecWarehouseId,
                                '' ecWarehouseCode,
                                '' ecWarehouseName
                                FROM api_or_inventories A
                             WHERE {0}  
                    ", strWhere);

            //关联主键
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.warehouseId");

            int totalCount, pageCount;


            //获取对应结果集

            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out totalCount, out pageCount);

            // rowCount is the total number of matching warehouses, while data holds only the
            // requested page.
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = totalCount,
                pageSize = query.pageSize
            };
        }

    }
}
