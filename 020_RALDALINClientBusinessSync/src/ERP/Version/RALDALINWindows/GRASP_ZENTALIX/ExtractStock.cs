/*
 * Rebuilds the local original stock table for one shop from exported stock-status spreadsheets.
 * DoWhileStock checks the stock sync state, marks it started and empties the table, then
 * inserStock reads rows through ReadDataHelper.GetStockInfoList and writes them in one batch
 * SQLite insert before the status is marked finished. Failures, including finding no workbook, are
 * caught in DoWhileStock and stored as an error status holding the message only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.GRASP_ZENTALIX
{
    public class ExtractStock : RALDALINWindows.Base.ExtractStock
    {
        /// <summary>
        /// 当做其它勾选项
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // Returns without clearing anything when stock sync is not enabled for the shop.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The table is emptied before reading, so if reading throws it stays empty until
                // the next successful run.
                db.ExecSQL(@"delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Only the message is stored, and the exception is not rethrown.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        /// <summary>
        /// 插入库存数据到ETLSQL数据中
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pageParam"></param>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            ETLSQLiteHelper sqlite = new ETLSQLiteHelper(db);
            // Called before the try below; a missing workbook throws straight out to DoWhileStock.
            var dataList = ReadDataHelper.GetStockInfoList(pageParam.shopId.ToString());
            try
            {
                string sql = "INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
                List<object[]> temp = new List<object[]>();

                // One array of 19 values per row in column order: the warehouse name fills all
                // three warehouse columns, the trimmed product code fills id and number, quantity
                // and price are converted with 0 as the fallback, and unit id, barcodes, batch,
                // dates and the three shop-side product fields are empty text.
                foreach (var item in dataList)
                {
                    temp.Add(
                    new object[]
                    {
                        item.warehouseName??""
                        ,item.warehouseName??""
                        ,item.warehouseName??""

                        ,item.ProductCode?.Trim()??""
                        ,item.ProductCode?.Trim()??""

                        ,item.ProductName?.Trim()??""
                        ,""
                        ,item.Qty.ToDecimalIfNull(0)
                        ,item.Price.ToDecimalIfNull(0)
                        ,""
                        ,item.UnitName?.Trim()??""
                        ,""
                        ,""
                        ,""
                        ,""

                        ,""
                        ,""
                        ,""
                        ,DateTime.Now.ToString("s")//添加时间
                });
                }

                // All rows are written in one batch after the whole list is built.
                sqlite.SubmitSqliteListDataFast(sql, temp);
            }
            catch (Exception ex)
            {
                // Rethrows unchanged so DoWhileStock records the error status.
                throw;
            }
        }



        /// <summary>
        /// The warehouse list query throws NotImplementedException when called.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            throw new NotImplementedException("暂不实现");
        }
    }
}
