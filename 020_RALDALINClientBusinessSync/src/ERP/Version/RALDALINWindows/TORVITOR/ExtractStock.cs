/*
 * Loads stock levels from the ERP files into RaldalinExtractStockOriginal, and pages warehouses
 * out of RaldalinExtractStock. DoWhileStock checks the sync state, records a start status and
 * empties the staging table. It then calls inserStock, which normalizes production dates in place,
 * groups rows by warehouse, product and date, and bulk-inserts one summed row per group. A
 * finished or error status is recorded after the run, and an exception is not passed on to the
 * caller.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.TORVITOR
{
    public class ExtractStock : Base.ExtractStock
    { 
        /// <summary>
        /// The maximum page index is a fixed 1000 whatever the data holds.
        /// </summary>
        public override int GetMaxPageIndex()
        {
            return 1000;
        }

        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            { return; }
                try
                {
                    ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock,  EnumETLSyncTimesStatus.start);
                    
                    // The table is emptied each run, so the extract is a full replacement.
                    db.ExecSQL("delete from RaldalinExtractStockOriginal;");

                    inserStock(db, param);

                    ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);

                }
                catch (Exception ex)
                {
                    // The failure is recorded with its message and swallowed, so the caller sees a
                    // normal return.
                    ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
                }
           
        }

        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            var dbhelper = new TORVITORDataHelper(WebConfigHelper.GetappSettings(pageParam.shopId.ToString(), "erpFilPath"));

            var stockInfos = dbhelper.ClawsStock();

            stockInfos.ForEach(l =>
            {
                // PRODDATE is overwritten with yyyy-MM-dd when it parses to a value other than
                // DateTime.MinValue, and with an empty string otherwise. Unparseable dates for the
                // same product and warehouse therefore merge into one group.
                var dt = DateTime.MinValue;
                string prodditestr = ""; 
                if(DateTime.TryParse(l.PRODDATE,out dt) && dt!= DateTime.MinValue)
                {
                    prodditestr = dt.ToString("yyyy-MM-dd");
                }
                l.PRODDATE = prodditestr;
            });


            try
            {
                ETLSQLiteHelper sqliteHelper = new ETLSQLiteHelper(db);

                // The grouping key uses the raw STOCKTYPE and PRODCODE and the normalized date.
                // Grouping happens before trimming, while the values written below are trimmed.
                var groupstock = stockInfos.GroupBy(l => new { WAREHOUSEID = l.STOCKTYPE, ErpProductId = l.PRODCODE, prod = l.PRODDATE });
                var sqlListData = groupstock;
                string sql = "INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?);";
                List<object[]> param = new List<object[]>();
                foreach (var item in sqlListData)
                {
                    // The first row of the group supplies the names and unit, and qty is the sum
                    // of PRODQUANTI across the group. Price is written as the string "0", and
                    // AddTime uses the sortable "s" format.
                    var stockobj = item.FirstOrDefault();
                    param.Add(new object[] {
                    stockobj.STOCKTYPE.Trim()
                    ,stockobj.STOCKTYPE.Trim()
                    ,stockobj.STOCKTYPE.Trim()
                    ,stockobj.PRODCODE.Trim()
                    ,stockobj.PRODCODE.Trim()
                    ,stockobj.PRODNAME.Trim()
                    ,""
                    ,item.Sum(s=>s.PRODQUANTI.ToDecimalIfNull(0))
                    ,"0"
                    ,stockobj.PRODUNIT.Trim()
                    ,stockobj.PRODUNIT.Trim()
                    ,""
                    ,""
                    ,item.Key.prod
                    ,""
                    ,""
                    ,""
                    ,""
                    ,""
                    ,DateTime.Now.ToString("s")
                });
                }
                sqliteHelper.SubmitSqliteListDataFast(sql, param);

            }
            catch (Exception)
            {
                // The exception is rethrown unchanged so that DoWhileStock's handler records it.
                throw;
            }


        }

        /// <summary>
        /// Warehouses come from RaldalinExtractStock, not from the staging table filled above.
        /// GROUP BY makes each warehouse id, number and name combination appear once, and the ec
        /// columns are returned empty.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // The page size is set on db before the query is built and run. GetResultToTable then
            // returns the requested page along with the row and page counts.
            db.PageSize = query.pageSize;
            string sql = @" select   WarehouseId,
                                      WarehouseNo,
                                      WarehouseName,
                                     '' ecWarehouseId,
                                     '' ecWarehouseCode,
                                     '' ecWarehouseName  from RaldalinExtractStock group by WAREHOUSEID,WAREHOUSENO,WAREHOUSENAME";
            db.AddSelect("(" + sql + ")y", "y.warehouseId");


            int rowcount;
            int pagecount;
            DataTable table = db.GetResultToTable(query.pageIndex, out rowcount, out pagecount);

            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = table.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pagecount,
                rowCount = rowcount,
                pageSize = query.pageSize
            };
        }
         
    }
}
