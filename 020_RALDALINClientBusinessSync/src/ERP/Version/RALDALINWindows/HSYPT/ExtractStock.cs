/*
 * Stages the shop's stock totals from the XML export into RaldalinExtractStockOriginal and pages
 * warehouse rows out of RaldalinExtractStock. DoWhileStock first checks the shop's sync state. It
 * then marks the stock run as started, empties the staging table and fills it through inserStock.
 * Finally it records either finished or the error message. inserStock drops zero-quantity rows,
 * sums quantity per stock type and product code, and writes one row per group in a single batch.
 * It then sets the page parameters so the whole set counts as one page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.SDK.JalveVan.Model;
using System.Data;
using RALDALIN.SDK.JalveVan;
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT.Model;




namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HSYPT
{
    /// <summary>
    /// Stock extraction that stages totals from the XML file into RaldalinExtractStockOriginal.
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {


        /// <summary>
        /// Returns a fixed limit of 1000, although inserStock loads all stock in one pass and sets
        /// pageIndex to 1.
        /// </summary>
        public override int GetMaxPageIndex()
        {
            return 1000;
        }

        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // If the shop's stock sync state does not allow a run, this returns without touching
            // the staging table or the status.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
                return;//不允许线程开启了执行
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);

                // The table is cleared before the insert, so each run replaces the earlier totals
                // instead of adding to them. If the insert then fails, the earlier rows are
                // already gone and the status records the error.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");

                inserStock(db, param);

                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception es)
            {
                // The exception is not rethrown; the caller sees a failure only through the error
                // status and its message.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, es.Message);
            }
        }


        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {

            ETLSQLiteHelper sqlite = new ETLSQLiteHelper(db);
            var allStockList = HSYPTDataHelper.GetStock(pageParam.shopId.ToString());
            // Zero-quantity rows are dropped before grouping, but a group whose positive and
            // negative rows cancel can still total zero, which the price guard below handles.
            allStockList = allStockList.Where(n => n.PRODQUANTITY != 0).ToList();
            try
            {
                string mysql = "INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
                var raldalinCategory = new List<Object[]>();
                // 根据库存类型和商品编码 组合成库存类型 + 商品编码，然后统计其库存
                var groups = allStockList.GroupBy(l => new { STOCKTYPE = l.STOCKTYPE, PRODCODE = l.PRODCODE });
                foreach (var stock in groups)
                {
                    var model = stock.FirstOrDefault();
                    // Example: two rows with type X01 and code P1, quantities 3 and 2, and amounts
                    // 30 and 10 become one row with qty 5 and price (30+10)/5 = 8. The group's
                    // first row supplies the name, unit and barcode.
                    var totalQty = stock.Sum(s => s.PRODQUANTITY);
                    // Values follow the INSERT column order. Stock type fills all three warehouse
                    // columns and product code fills both product id and number. Unit fills unit
                    // id and name, with null becoming an empty string. Brand, batch, date and EC
                    // columns are empty. AddTime is local time in sortable format.
                    raldalinCategory.Add(new object[] { model.STOCKTYPE?.Trim(),
                                model.STOCKTYPE?.Trim(),
                                model.STOCKTYPE?.Trim(),
                                model.PRODCODE?.Trim(),
                                model.PRODCODE?.Trim(),
                                model.PRODNAME?.Trim(),
                                "",
                                 totalQty,//库存
                                totalQty == 0 ? 0m : (stock.Sum(s=>s.PRODAMOUNT) / totalQty),
                                model.PRODUNIT?.Trim() ?? "", 
                                model.PRODUNIT?.Trim() ?? "",
                                model.PRODBARCODE?.Trim() ?? "",
                                "",
                                "",
                                "",
                                "",
                                "",
                                "",
                                 DateTime.Now.ToString("s"),
                                });
                }

                sqlite.SubmitSqliteListDataFast(mysql, raldalinCategory);
                // rowCount grows by the number of groups written. pageSize is set to that same
                // count and pageIndex to 1, so the result reads as a single page holding every
                // row.
                pageParam.rowCount += groups.Count();
                pageParam.pageSize = pageParam.rowCount;
                pageParam.pageIndex = 1;
            }
            catch (Exception) { throw; }
        }

        /// <summary>
        /// Reads warehouses from RaldalinExtractStock, not the staging table, grouping on the three
        /// warehouse columns so each warehouse appears once; the EC warehouse fields are empty
        /// strings.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {

            db.PageSize = query.pageSize;
            #region

            string warehousesql = @" select   WarehouseId,
                                      WarehouseNo,
                                      WarehouseName,
                                     '' ecWarehouseId,
                                     '' ecWarehouseCode,
                                     '' ecWarehouseName 
                                from RaldalinExtractStock group by WAREHOUSEID,WAREHOUSENO,WAREHOUSENAME";

            db.AddSelect("(" + warehousesql + ")y", "y.warehouseId");
            #endregion

            int recordTotal, pageTotal;

            // The database pages the query with the PageSize set above and returns the total rows
            // and pages through the out parameters.
            DataTable dt = db.GetResultToTable(query.pageIndex, out recordTotal, out pageTotal);

            PageResult<List<ErpWarehouseInfo>> result = new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageTotal,
                rowCount = recordTotal,
                pageSize = query.pageSize
            };

            return result;
        }



    }
}
