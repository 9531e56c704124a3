/*
 * Reloads the RaldalinExtractStockOriginal staging table with on-hand quantities for a fixed set
 * of warehouses, read from IdsInf views. DoWhileStock checks and records the stock sync state and
 * empties the table. inserStock then pages through the query with GetOriginalStock until it
 * reaches the page count reported by the paging call. Each page is written as batched
 * parameterised INSERTs.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SXIDS
{
    public class ExtractStock : Base.ExtractStock
    {
        public override bool isDescExecDeleteTask { get { return true; } }

        /// <summary>
        /// Joins on-hand quantity rows to the item and warehouse master views and keeps only
        /// non-zero quantities in the listed warehouse numbers. Columns are aliased to the names
        /// that GetOriginalStock reads.
        /// </summary>
        private string sql = $@"
            select  
            tt.item_id as ErpProductId,
            tp.item_num as ErpProductNo,
            tp.item_name as ErpProductName,
            tt.WAREHOUSE_ID as WareHouseID,
            wt.WAREHOUSE_Name as WAREHOUSENAME,
            wt.WAREHOUSE_Num as WAREHOUSENO,
            tt.XOQ_QUANTITY as qty,
            tp.piece_uom as UnitName

            from  IdsInf.Xdb_Onhand_Quantities tt 
            inner join IdsInf.Mv_Mtl_Item_Mst tp on tt.item_id = tp.item_id 
            inner join IdsInf.Mv_Sa_Warehouse_Mst wt on tt.warehouse_id = wt.warehouse_id
            where tt.XOQ_QUANTITY<>0 and wt.WAREHOUSE_Num in('P0013A','P0013C','P0013','P0015','P0001C')
            ";

        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // Returns without touching the table or the status when extraction is not allowed for
            // this shop. Any later exception is recorded as an error with its message and is not
            // rethrown.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // Clearing the table first makes each run a full replacement of the staged stock.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The incoming parameter object is replaced, so paging always starts at page 1 with
            // 500 rows and the caller's object is left unchanged.
            pageParam = new ExtractQueryPageParam
            {
                pageIndex = 1,
                pageSize = 500
            };
            var result = new Model.PageResult<object>(); ;
            // If the paging call reports 3 pages, pages 1, 2 and 3 are read and the loop stops
            // when pageIndex reaches 4. If it reports 0 pages, the body still runs once.
            do
            {
                result = GetOriginalStock(db, pageParam);
                pageParam.pageIndex += 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= result.pageCount);
        }

        private Model.PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            var result = new Model.PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The query is wrapped as a derived table and ordered by product id and warehouse id
            // so paging is stable across calls.
            db.MultiDb.DB.AddSelect($"({this.sql})y", "y.ErpProductId,y.WareHouseID");
            int total, pageCount;
            // The pageCount returned by this call becomes result.pageCount, which decides when the
            // loop in inserStock ends.
            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out total, out pageCount);
            result.pageCount = pageCount;

            string strSql = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                strSql += $@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{i},@WarehouseNo_{i},@WarehouseName_{i},@ErpProductId_{i},@ErpProductNo_{i},@ErpProductName_{i},@ErpProductBrandName_{i},@qty_{i},@Price_{i},@UnitId_{i},@UnitName_{i},@UnitBarCode_{i},@JobNumber_{i},@OutFactoryDate_{i},@UsefulEndDate_{i},@EcProductId_{i},@EcProductNo_{i},@EcProductName_{i},@AddTime_{i});";

                db.AddInParam($"WarehouseId_{i}", dt.Rows[i]["WarehouseId"]);
                db.AddInParam($"WarehouseNo_{i}", dt.Rows[i]["WarehouseNo"]);
                db.AddInParam($"WarehouseName_{i}", dt.Rows[i]["WarehouseName"]);

                db.AddInParam($"ErpProductId_{i}", dt.Rows[i]["ErpProductId"]);
                db.AddInParam($"ErpProductNo_{i}", dt.Rows[i]["ErpProductNo"]);
                db.AddInParam($"ErpProductName_{i}", dt.Rows[i]["ErpProductName"]);
                db.AddInParam($"ErpProductBrandName_{i}", "");
                db.AddInParam($"qty_{i}", dt.Rows[i]["qty"]);
                db.AddInParam($"Price_{i}", 0);

                // The query has no unit id column, so the unit name fills both UnitId and
                // UnitName. Price is stored as 0 because the query selects no price.
                db.AddInParam($"UnitId_{i}", dt.Rows[i]["UnitName"]);
                db.AddInParam($"UnitName_{i}", dt.Rows[i]["UnitName"]);
                db.AddInParam($"UnitBarCode_{i}", "");
                db.AddInParam($"JobNumber_{i}", "");
                db.AddInParam($"OutFactoryDate_{i}", "");
                db.AddInParam($"UsefulEndDate_{i}", "");

                db.AddInParam($"EcProductId_{i}", "");
                db.AddInParam($"EcProductNo_{i}", "");
                db.AddInParam($"EcProductName_{i}", "");
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToDateTimeStr());

                // Flushes at i = 0, 20, 40 and so on. On a full page of 500 rows, the batches are
                // row 0, rows 1–20, and so on up to rows 461–480, and rows 481–499 are run after
                // the loop.
                if (i % 20 == 0)
                {
                    db.ExecSQL(strSql);
                    strSql = "";
                }

            }
            if (!strSql.IsNullOrEmpty())
            {
                db.ExecSQL(strSql);
            }
            return result;
        }


    }
}
