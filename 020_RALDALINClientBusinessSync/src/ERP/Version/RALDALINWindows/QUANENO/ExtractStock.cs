/*
 * Loads one shop's stock from three exports into the RaldalinExtractStockOriginal table and pages
 * warehouse records out of RaldalinExtractStock. DoWhileStock checks the shop's stock sync state,
 * empties the table, calls inserStock and records start, finished or error status. inserStock
 * writes grouped available stock from Excel, actual stock from Excel as read, and XML stock
 * grouped by warehouse and product. All three batches use one 19-column insert and add to the
 * param's rowCount, so the load reads as one page. GetWarehousePageList pages distinct warehouses
 * through the db paging helper.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using System.Data.OleDb;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUANENO
{
    /// <summary>
    /// 库存信息
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        public override int GetMaxPageIndex()
        {
            // Upper bound on the page index, reported to callers as a constant.
            return 1000;
        }

        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
                // When the sync state check is false the method returns without writing any
                // status.
                if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
                    return;
                try
                {
                    ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                    // Emptying the table first makes each run replace the previous load rather
                    // than append to it; if inserStock then throws, the rows inserted so far stay
                    // and the status becomes error.
                    db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                    inserStock(db, param);
                    ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
                }
                catch (Exception ex)
                {
                    //抽取异常
                    ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
                }
        }

        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Grouping merges rows that share code, name, unit and warehouse: quantities "3" and
            // "4.5" become one row with "7.5", each converted with ToDecimalIfNull before summing.
            List<QUANENOGoodsStock> goodsstocklst = QUANENODataHelper.getGoodsStocks(pageParam.shopId);
            if (goodsstocklst != null && goodsstocklst.Any())
            {
                goodsstocklst = goodsstocklst.GroupBy(n => new { n.ProdCode, n.ProdName, n.ProdUnit, n.StockType }).Select(n => new QUANENOGoodsStock
                {
                    ProdCode = n.Key.ProdCode,
                    ProdName = n.Key.ProdName,
                    ProdQuantity = n.Sum(k => k.ProdQuantity.ToDecimalIfNull()).ToString(),
                    ProdUnit = n.Key.ProdUnit,
                    StockType = n.Key.StockType
                }).ToList();
            }
            ETLSQLiteHelper helper = new ETLSQLiteHelper(db);
            // The 19 placeholders follow the column list, so every row array below must hold 19
            // values in the same order.
            string SqliteInsertInSql = "INSERT INTO RaldalinExtractStockOriginal (" +
                              "WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName" +
                              ",ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate" +
                              ",UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime" +
                              ") VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
            List<object[]> arList = new List<object[]>();
            for (int i = 0, length = goodsstocklst.Count; i < length; i++)
            {
                var tmp = goodsstocklst[i];
                // WarehouseId, WarehouseNo and WarehouseName all take StockType, product id and
                // number take ProdCode, Price is "0", and AddTime uses the sortable "s" pattern
                // yyyy-MM-ddTHH:mm:ss in local time.
                arList.Add(new object[] {
                        tmp.StockType?.Trim(), 
                        tmp.StockType?.Trim(),
                        tmp.StockType?.Trim(),
                        tmp.ProdCode?.Trim(),
                        tmp.ProdCode?.Trim(),
                         tmp.ProdName?.Trim(),
                        "",
                        tmp.ProdQuantity?.Trim(),
                        "0",
                        tmp.ProdUnit?.Trim(),
                        tmp.ProdUnit?.Trim(),
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        DateTime.Now.ToString("s")
                        });
            }
            helper.SubmitSqliteListDataFast(SqliteInsertInSql, arList);
            // rowCount is added to rather than assigned, so it also keeps any value the param held
            // before this call.
            pageParam.rowCount += goodsstocklst.Count;


            // Actual-stock rows are inserted as read, one row per sheet row, with no grouping.
            var QUANENOGoodsFactStocklst = QUANENODataHelper.getGoodsFactStocks(pageParam.shopId);
            arList = new List<object[]>();
            for (int i = 0, length = QUANENOGoodsFactStocklst.Count; i < length; i++)
            {
                var tmp = QUANENOGoodsFactStocklst[i];
                arList.Add(new object[] {
                        tmp.StockType?.Trim(),
                        tmp.StockType?.Trim(),
                        tmp.StockType?.Trim(),
                        tmp.ProdCode?.Trim(),
                        tmp.ProdCode?.Trim(),
                         tmp.ProdName?.Trim(),
                        "",
                        tmp.ProdQuantity?.Trim(),
                        "0",
                        tmp.ProdUnit?.Trim(),
                        tmp.ProdUnit?.Trim(),
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        "",
                        DateTime.Now.ToString("s")
                        });
            }
            helper.SubmitSqliteListDataFast(SqliteInsertInSql, arList);
            pageParam.rowCount += QUANENOGoodsFactStocklst.Count;


            var datas = QUANENODataHelper.ClawsStock(pageParam.shopId);
            try
            {
                // XML rows are grouped by warehouse and product; name, unit and STOCKDATE come
                // from the group's first row, and qty is the decimal sum, e.g. rows with 2 and 5
                // give 7.
                var dataList = datas.GroupBy(n => new { n.STOCKTYPE, n.PRODCODE });
                arList = new List<object[]>();
                foreach (var temp in dataList)
                {
                    var first = temp.FirstOrDefault();
                    // STOCKDATE lands in the fifteenth column, UsefulEndDate; the other date
                    // columns stay empty.
                    arList.Add(new object[] { 
                    first.STOCKTYPE?.Trim(),
                    first.STOCKTYPE?.Trim(),
                    first.STOCKTYPE?.Trim(),
                    first.PRODCODE?.Trim(),
                    first.PRODCODE?.Trim(),
                     first.PRODNAME?.Trim(),
                    "",
                    temp.Sum(s=> s.PRODQUANTITY.ToDecimalIfNull()),
                    "0",
                    first.PRODUNIT?.Trim(),
                    first.PRODUNIT?.Trim(),
                    "",
                    "",
                    "",
                    first.STOCKDATE,
                    "",
                    "",
                    "",
                    DateTime.Now.ToString("s")
                    });
                }

                helper.SubmitSqliteListDataFast(SqliteInsertInSql, arList);
                pageParam.rowCount += dataList.Count();
                // pageSize equal to rowCount and pageIndex 1 present the three batches as one full
                // page.
                pageParam.pageSize = pageParam.rowCount;
                pageParam.pageIndex = 1;
            }catch(Exception)
            {
                // The exception is rethrown unchanged; DoWhileStock catches it and stores its
                // message as the error status.
                throw;
            }
        }



        /// <summary>
        /// 生成库存分页数据
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)

        {

            //主键与字段名为一致Id 避免由于字段名称不一致导致查询异常
            db.PageSize = query.pageSize;
            // Grouping by the three warehouse columns yields one row per warehouse; the e-commerce
            // columns are empty strings.
            string sql = @" select   WarehouseId,
                                      WarehouseNo,
                                      WarehouseName,
                                     '' ecWarehouseId,
                                     '' ecWarehouseCode,
                                     '' ecWarehouseName  from RaldalinExtractStock group by WAREHOUSEID,WAREHOUSENO,WAREHOUSENAME";
            // The grouped query is wrapped as subquery y, and y.warehouseId is passed alongside it
            // to the paging helper.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            int totalRows;
            int pageTotal;
            DataTable datatable;
            // Fetches the requested page and returns the total row and page counts through the out
            // parameters.
            datatable = db.GetResultToTable(query.pageIndex, out totalRows, out pageTotal);
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = datatable.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageTotal,
                rowCount = totalRows,
                pageSize = query.pageSize
            };
        }
    }
}
