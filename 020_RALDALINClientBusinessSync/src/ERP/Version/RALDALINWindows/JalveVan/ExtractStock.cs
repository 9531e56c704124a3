/*
 * Rebuilds the RaldalinExtractStockOriginal staging table from the current stock in the accounting
 * database. DoWhileStock checks that a stock extract is due for the shop, marks the run as
 * started, empties the table and calls inserStock. inserStock pages through the source query until
 * it reaches the reported page count. GetOriginalStock fetches each page through the MultiDb
 * connection and writes its rows back through db as one parameterized batch. An exception at any
 * step is caught and stored as an error status with its message, so it does not reach the caller.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Helper;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.JalveVan
{
    /// <summary>
    /// Copies current stock from the accounting database into RaldalinExtractStockOriginal, a page at
    /// a time, and records the run status for the shop.
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        /// <summary>
        /// When the sync-state check says no stock run is due, the method returns at once and
        /// leaves the table untouched.
        /// </summary>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The table is cleared before any page is read, so rows from an earlier run never
                // mix with this run's pages.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");

                inserStock(db, param);
                // Finished is recorded only when every page was inserted without throwing.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Only ex.Message is stored, not the stack trace.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }


        /// <summary>
        /// The incoming parameter is replaced, so paging always starts at page 1 with 500 rows per
        /// page, whatever values the caller set.
        /// </summary>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            pageParam = new ExtractQueryPageParam() { pageIndex = 1, pageSize = 500 };
            PageResult<Object> res = new PageResult<object>();

            // As a do-while loop, the first page is always fetched, even when the source is empty.
            // For example, if GetResultToTable reports pageCount 3, pages 1, 2 and 3 are read and
            // the index ends at 4, which exits the loop.
            do
            {
                res = GetOriginalStock(db, pageParam);
                pageParam.pageIndex++;
                // The loop stops after the last page, so every page is copied.
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= res.pageCount);

        }

        /// <summary>
        /// Reads one page of the source query and inserts its rows into the staging table. It
        /// returns only the page size and page count, which the loop in inserStock needs.
        /// </summary>
        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The read parameters are added to MultiDb.DB, while the insert parameters below are
            // added to db itself.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            var rtn = new PageResult<object>() { pageSize = pageParam.pageSize, pageCount = 0 };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The source query is wrapped as the derived table y. GetResultToTable then returns
            // the rows of pageIndex and reports the row and page totals through its out
            // parameters.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId");
            int count, pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out count, out pageCount);
            rtn.pageCount = pageCount;

            string sqliteSql = "";

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each row adds one INSERT statement whose parameter names end in the row index.
                // For example, row 2 uses @WarehouseId_2. A whole page, up to 500 rows of 19
                // parameters each, therefore runs as one ExecSQL call.
                sqliteSql += $"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) " +
                            $"VALUES (@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@ErpProductId_{i},@ErpProductNo_{i},@ErpProductName_{i},@ErpProductBrandName_{i},@qty_{i},@Price_{i},@UnitId_{i},@UnitName_{i},@UnitBarCode_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},@EcProductId_{i},@EcProductNo_{i},@EcProductName_{i},@AddTime_{i});";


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
                // AddTime is the moment of insertion, formatted with the shared DateTimeExtension
                // format; it is not a column of the source.
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToString(DateTimeExtension.DateTimeFormatString));
            }
            // An empty page builds no SQL and skips ExecSQL.
            if (!sqliteSql.IsNullOrEmpty())
            {
                db.ExecSQL(sqliteSql);
            }

            return rtn;
        }


        /// <summary>
        /// The source query sums quantity from ST_CurrentStock per warehouse, product, batch and
        /// raw production and expiry dates. It then writes each date through CONVERT style 121 into
        /// VARCHAR(11), which keeps the yyyy-mm-dd part. Warehouses are inner-joined, so stock
        /// without a warehouse row is dropped, while product, unit and brand are left-joined. Price
        /// is fixed at 0, and unit id and unit name are both the unit's name. Missing barcodes and
        /// batches become empty strings, and the e-commerce columns are constant placeholders.
        /// </summary>
        string sql = @"
                  	select CAST( a.IDWarehouse AS VARCHAR(100)) as WarehouseId,
		                a.WarehouseCode as WarehouseNo,
		                a.Warehouse as WarehouseName,
		                CAST(a.IDInventory AS VARCHAR(100)) as ErpProductId,
		                a.InventoryCode as ErpProductNo,
		                a.Inventory as  ErpProductName,
		                a.BrandName as ErpProductBrandName,
		                a.BaseQuantity as Qty,
		                a.BaseFinalPrice as Price,
		                a.BaseUnit as UnitId,
		                a.BaseUnit as UnitName,
		                isnull(a.BarCode,'')  as UnitBarCode,
		                isnull(a.batch,'') as JobNumber,
		                a.ProductionDate as OutFactoryDate,
		                a.expiryDate as UsefulEndDate,
		                0 as EcProductId,
		                '' as EcProductNo,
		                '' as EcProductName
                from (
		                select Warehouse.ID as IDWarehouse,
		                Warehouse.code as WarehouseCode,
		                Warehouse.name as Warehouse,
		                Inventory.ID as IDInventory,
		                Inventory.code as InventoryCode,
		                Inventory.name as Inventory,
		                Inventory.DefaultBarCode as BarCode,
		                Inventory.specification as Specification,
		                brand.name as BrandName,
		                BaseUnit.name as BaseUnit,
		                isnull(CurrentStock.baseQuantity,0) as BaseQuantity,
		                0 as BaseFinalPrice,
		                0 as CurrentAmount,
		                ISNULL(CurrentStock.batch,'') batch,
		                ISNULL(CurrentStock.productionDate,'')  ProductionDate ,
		                ISNULL(CurrentStock.expiryDate,'')  expiryDate
		                from ( 
			                SELECT idwarehouse,idinventory,sum(baseQuantity) baseQuantity,sum(subQuantity) subQuantity,batch,CONVERT(VARCHAR(11),productionDate,121) productionDate,CONVERT(VARCHAR(11),expiryDate,121) expiryDate  from ST_CurrentStock GROUP BY idwarehouse,idinventory,batch,productionDate,expiryDate
		                  ) CurrentStock
		                 INNER join AA_Warehouse  as Warehouse on CurrentStock.idwarehouse=Warehouse.id
		                 left join  AA_Inventory  as Inventory on CurrentStock.idinventory=Inventory.id
		                 left join  AA_Unit  as BaseUnit on Inventory.idUnit=BaseUnit.id		
	                     left join  eap_enumItem brand ON brand.id=Inventory.productInfo
                )a 
                ";
    }
}
