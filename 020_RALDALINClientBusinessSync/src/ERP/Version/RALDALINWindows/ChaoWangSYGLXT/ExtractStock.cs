/*
 * Reloads the local stock staging table RaldalinExtractStockOriginal from the ERP stock,
 * warehouse, product and product-type tables. DoWhileStock first checks the shop's sync state and
 * reads an optional "StockWhere" filter from the configuration. It then clears the staging table
 * and calls inserStock, which calls GetOriginalStock. GetOriginalStock runs the query once,
 * without paging, and writes every row in one bulk submit. Each run's start, finish or error is
 * reported through ETLSyncTimesHelper.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ChaoWangSYGLXT
{
    /// <summary>
    /// 1000 ChaoWangSYGLXT
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        /// <summary>
        /// Entry point for one stock extraction. On success it reports start and then finished; any
        /// exception is recorded as an error status with its message and is not rethrown.
        /// </summary>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When the helper reports that stock extraction should not run for this shop, the
            // method returns without touching the staging table or the status.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock)) return;
            try
            {
                string InitialWhere = "";//初始化时的附加条件
                // Optional extra SQL text from the shop's configuration. It is appended directly
                // after the FROM clause of the stock query, so it must carry its own keyword, for
                // example " WHERE ...".
                List<global::RALDALIN.Client.Model.RaldalinExtConfig> confInitialWhere = param.cfg.ExtInfo.Where(x => x.KeyWord == "StockWhere").ToList();
                if (confInitialWhere.Count() > 0)
                {
                    // If several "StockWhere" entries exist, only the first is used.
                    InitialWhere = confInitialWhere[0].KeyValue;
                }

                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // Every stock row is removed first, so the table holds only the rows from this run
                // rather than an accumulation across runs.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db,param,InitialWhere);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// 插入库存数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <param name="InitialWhere"></param>
        public void inserStock(IDataBase db, Model.QueryParam.ExtractQueryPageParam pageParam, string InitialWhere)
        {
            // Builds a fresh parameter object that carries only shopId over and starts at page 1
            // with 500 rows per page. The caller's cfg and paging values are not passed on.
            pageParam = new ExtractQueryPageParam()
            {
                shopId = pageParam.shopId,
                pageIndex = 1,
                pageSize = 500

            };

            var result = new PageResult<Object>();
            // GetOriginalStock always returns pageCount 1. After the first call pageIndex becomes
            // 2, 2 <= 1 is false, and the loop ends after a single call. The pageIndex < 20 bound
            // caps the loop at 19 calls whenever pageCount is larger.
            do
            {
                result = GetOriginalStock(db, pageParam, InitialWhere);
                pageParam.pageIndex += 1;
                // Waits 10 ms between calls to the ERP database.
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount && pageParam.pageIndex < 20);

        }

        /// <summary>
        /// Base stock query. The inner joins keep only stock rows whose warehouse, product and
        /// product type all exist. Columns the ERP does not provide, such as unit id, barcode,
        /// batch and dates, are selected as empty strings so that every insert column has a source.
        /// </summary>
        private string sql = @"
                    SELECT warehouse.code_dep as WarehouseId,
                        warehouse.code_dep as WarehouseNo,
                        warehouse.C_brif as WarehouseName,
                        p.Code_Drug as ErpProductId,
                        p.Code_Drug as ErpProductNo,
                        p.Name as erpProductName,
                        type.type_name as ErpProductBrandName,
                        stock.num as qty,
                        '' As unitId,
                        p.Unit as unitName,
                        p.In_Price as price,
                        '' as UnitBarCode,
                        '' as JobNumber,
                        '' as OutFactoryDate,
                        '' as UsefulEndDate,
                        '' as EcProductId,
                        '' as EcProductNo,
                        '' as EcProductName
                        FROM ((yf_zb As stock INNER JOIN Dm_ks  As warehouse ON stock.Code_Dep = warehouse.Code_dep) INNER JOIN dm_ypjbxx As p ON stock.Code_Drug = p.Code_Drug) INNER JOIN dmyp_type As type ON p.Type_no = type.Type_No 
                       
                ";
        /// <summary>
        /// 获取库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        public override PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam, string InitialWhere)
        {

            var result = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            // Appends the configured filter, if any, to a copy of the base query; the sql field
            // itself is left unchanged for later calls.
            string mySqlSub = sql;
            if(!InitialWhere.IsNullOrEmpty())
            {
                mySqlSub += InitialWhere;
            }
            // The whole result is read in one query, and pageParam's index and size are ignored.
            var dataTable = db.MultiDb.DB.GetDataTable(mySqlSub);
            // pageSize and rowCount are both set to the number of rows read. For example, 1,234
            // stock rows give pageSize 1234, rowCount 1234 and pageCount 1.
            result.pageSize = result.rowCount = dataTable.Rows.Count;
            result.pageCount = 1;

            //写到QctExtractStockOriginal

            mySqlSub = "";
            var dbSqlite = new ETLSQLiteHelper(db);
            // Positional insert with 19 placeholders. The object arrays built below must keep
            // exactly this column order.
            var executeSql = "INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";

            var paramsListItems = new List<object[]>();

            #region "插入以前倒库数据"
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // One parameter array per row, in the column order of the insert. Lookups such as
                // "Price" and "UnitId" find the query's "price" and "unitId" columns because
                // DataRow name lookup falls back to a case-insensitive match. AddTime uses the
                // sortable "s" format.
                paramsListItems.Add(new object[] {
                        dataTable.Rows[i]["WarehouseId"],
                        dataTable.Rows[i]["WarehouseNo"],
                        dataTable.Rows[i]["WarehouseName"],
                        dataTable.Rows[i]["ErpProductId"],
                        dataTable.Rows[i]["ErpProductNo"],
                        dataTable.Rows[i]["ErpProductName"],        
                        dataTable.Rows[i]["ErpProductBrandName"],                       
                        dataTable.Rows[i]["qty"],
                        dataTable.Rows[i]["Price"],
                        dataTable.Rows[i]["UnitId"],
                        dataTable.Rows[i]["UnitName"],                      
                        dataTable.Rows[i]["UnitBarCode"],
                        dataTable.Rows[i]["JobNumber"],
                        dataTable.Rows[i]["OutFactoryDate"],
                        dataTable.Rows[i]["UsefulEndDate"],
                        dataTable.Rows[i]["EcProductId"],
                        dataTable.Rows[i]["EcProductNo"],
                        dataTable.Rows[i]["EcProductName"],
                        DateTime.Now.ToString("s")
                    }
                    );
            }

            // All rows go to SQLite in one call. With zero rows the list is empty.
            dbSqlite.SubmitSqliteListDataFast(executeSql, paramsListItems);


            #endregion

            // Only the counts are returned; the rows themselves are already in SQLite.
            return result;

        }



       

    }
}
