/*
 * Loads stock and sales rows from spreadsheet files in a per-shop folder and writes the stock to
 * RaldalinExtractStockOriginal. DoWhileStock checks that a stock extract is due, clears the
 * staging table, calls inserStock and records a start, finished or error status. inserStock gets
 * its rows from YTDataHelper, which reloads every workbook in the configured folder into a static
 * dictionary under one lock, then sums quantities per product, unit and warehouse and bulk-inserts
 * the result. GetWarehousePageList returns the distinct warehouses of RaldalinExtractStock page by
 * page.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YT
{
    /// <summary>
    /// Reads stock from the exported spreadsheet files, combines the rows and writes them to
    /// RaldalinExtractStockOriginal.
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        /// <summary>
        /// Reports a fixed maximum of 1000 pages to the base class.
        /// </summary>
        public override int GetMaxPageIndex()
        {
            return 1000;
        }
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");

                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                // Only ex.Message is stored, so the stack trace is not kept.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }


        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Each call reloads every workbook from disk and then reads the first sheet of the
            // workbook whose file name contains "库存".
            List<YTGoodsStock> stocks = YTDataHelper.getGoodsStocks(pageParam.shopId);
            if (stocks != null && stocks.Any())
            {
                // Rows with the same product code, name, unit and StockType collapse into one row.
                // Their quantity texts are converted to decimal with 0 as the fallback, and the
                // sum is stored back as a string. For example, rows of 3 and 4.5 with the same key
                // become one row with quantity 7.5.
                stocks = stocks.GroupBy(n => new
                {
                    n.ProdCode, n.ProdName, n.ProdUnit, n.StockType
                })
                 .Select(n => { return new YTGoodsStock { ProdCode = n.Key.ProdCode, ProdName = n.Key.ProdName, ProdQuantity = n.Sum(k => k.ProdQuantity.ToDecimalIfNull(decimal.Zero)).ToString(), ProdUnit = n.Key.ProdUnit, StockType = n.Key.StockType }; })
                 .ToList();
            }


            ETLSQLiteHelper helper = new ETLSQLiteHelper(db);
            string sqliteSql = $"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) " +
                                     $"VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            List<object[]> intoList = new List<object[]>();
            // getOBJ always returns a list, so an empty source leaves intoList empty.
            for (var i = 0; i < stocks.Count; i++)
            {
                YTGoodsStock aStock = stocks[i];


                // The quantity stays as text and Price is the text "0". StockType fills all three
                // warehouse columns, and ProdCode fills both the product id and the product
                // number.
                intoList.Add(new object[] {
                     aStock.StockType?.Trim(),//WarehouseId
                    aStock.StockType?.Trim(),//WarehouseNo
                    aStock.StockType?.Trim(),//WarehouseName
                    aStock.ProdCode?.Trim(),//ErpProductId
                    aStock.ProdCode?.Trim(),//ErpProductNo
                    aStock.ProdName?.Trim(),//ErpProductName
                    "",//ErpProductBrandName
                    aStock.ProdQuantity?.Trim(),//qty
                    "0",//Price
                    aStock.ProdUnit?.Trim(),//UnitId
                    aStock.ProdUnit?.Trim(),//UnitName
                    "",//UnitBarCode
                    "",//JobNumber
                    "",//OutFactoryDate
                    "",//UsefulEndDate
                    "",//EcProductId
                    "",//EcProductNo
                    "",//EcProductName
                    DateTime.Now.ToString("s"),//AddTime
                });
            }
            helper.SubmitSqliteListDataFast(sqliteSql, intoList);
            // The count of combined rows, not of raw spreadsheet rows, is added to the caller's
            // rowCount.
            pageParam.rowCount += stocks.Count;
        }


        /// <summary>
        /// Returns the distinct warehouse triples one page at a time, with empty placeholders for
        /// the ec* columns.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            db.PageSize = query.pageSize;
            // Warehouses are read from RaldalinExtractStock, not from the staging table filled above.
            string sql = @" select   WarehouseId,
                                      WarehouseNo,
                                      WarehouseName,
                                     '' ecWarehouseId,
                                     '' ecWarehouseCode,
                                     '' ecWarehouseName  from RaldalinExtractStock group by WAREHOUSEID,WAREHOUSENO,WAREHOUSENAME";
            db.AddSelect($"({sql})y", "y.warehouseId");
            int pageCount, totalCount;
            // totalCount and pageCount come back through out parameters and fill the result
            // together with the mapped rows.
            var dt = db.GetResultToTable(query.pageIndex, out totalCount, out pageCount);
            PageResult<List<ErpWarehouseInfo>> pageResult = new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = totalCount,
                pageSize = query.pageSize
            };
            return pageResult;
        }
    }


    /// <summary>
    /// A static cache of workbooks keyed by file name, with one dictionary shared by every shop and
    /// caller. Each getter reloads the cache for the given shop before reading from it.
    /// </summary>
    public class YTDataHelper
    {
        /// <summary>
        /// _lkc is the lock object for ds. Locks in .NET are re-entrant, so a getter that already
        /// holds it can call loadData, which takes it again.
        /// </summary>
        public static object _lkc = new object();
        /// <summary>
        /// Maps each file name to the DataSet of that workbook. It is null until the first load and
        /// is replaced by a new dictionary on every load.
        /// </summary>
        public static Dictionary<string, DataSet> ds = null;


        public static void loadData(int shopId)
        {
            // The lock covers the reload. The getters below hold the same lock while they read ds.
            lock (_lkc)
            {
                // The folder is looked up with the shop id and the key erpFilePath.
                var erpFilePath = WebConfigHelper.GetappSettings(shopId.ToString(), "erpFilePath");
                loadItemdata(erpFilePath);
            }
        }
        private static void loadItemdata(string filePath)
        {
            var files = getFiles(filePath);
            // With no files, the workbooks from the previous load are cleared.
            if (files == null || files.Length == 0)
            {
                ds = new Dictionary<string, DataSet>();
                return;
            }
            ds = new Dictionary<string, DataSet>();
            foreach (var file in files)
            {
                DataSet dataSet = new DataSet();
                // A workbook for which the reader returns null is left out of ds.
                dataSet = Infrastructure.Excel.NPOIExcelHelper.ReadToDataSet(file.FullName);
                if (dataSet != null)
                {
                    // The key is the file name without its folder, so keys are unique within one
                    // folder.
                    ds.Add(file.Name, dataSet);
                }
            }
        }

        /// <summary>
        /// Only the first workbook whose file name contains the name is used, reading the sheet at
        /// Index. Files are ordered newest first.
        /// </summary>
        public static List<T> getOBJ<T>(string name, int Index) where T : class, new()
        {
            List<T> ls = new List<T>();
            if (ds == null || ds.Count == 0)
            {
                return ls;
            }

            foreach (var it in ds)
            {
                // This is a substring match, so the name passed in matches any file whose name
                // contains it.
                if (it.Key.Contains(name))
                {
                    // Tables[Index] throws when the workbook has fewer sheets than Index + 1; the
                    // catch in the calling extract turns that into an error status.
                    var vehicle = it.Value.Tables[Index].ToEntitiyList<T>(true, false);
                    if (vehicle != null)
                    {
                        ls.AddRange(vehicle);
                        break;
                    }
                }
            }
            return ls;
        }


        public static FileInfo[] getFiles(string filePath)
        {
            DirectoryInfo folder = new DirectoryInfo(filePath);
            // The extension test is a case-insensitive substring check, so both .xls and .xlsx
            // pass. DirectoryInfo.GetFiles throws when the folder does not exist.
            return folder.GetFiles().Where(x => x.Extension.ToLower().Contains("xls"))
                .OrderByDescending(f => f.LastWriteTime)
                .ToArray();
        }

        public static List<YTSaleBill> getSaleBill(int shopId)
        {
            lock (_lkc)
            {
                loadData(shopId);
                return getOBJ<YTSaleBill>("仓库开单", 0);
            }
        }
        public static List<YTSaleBill> getSaleReturnBill(int shopId)
        {
            List<YTSaleBill> list;
            lock (_lkc)
            {
                loadData(shopId);
                list = getOBJ<YTSaleBill>("仓库退货", 0);
            }
            // Every return line is tagged Type "IN" after the lock is released, and getUseType in
            // ExtractOrder maps that tag to 2.
            list?.ForEach(d => { d.Type = "IN"; });
            return list;
        }


        public static List<YTGoodsStock> getGoodsStocks(int shopId)
        {
            lock (_lkc)
            {
                loadData(shopId);
                return getOBJ<YTGoodsStock>("库存", 0);
            }
        }
    }
}
