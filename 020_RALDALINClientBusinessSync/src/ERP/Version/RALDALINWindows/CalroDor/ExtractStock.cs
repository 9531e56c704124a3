/*
 * Copies the current stock of one shop from the back-office tables into the local
 * RaldalinExtractStockOriginal staging table. DoWhileStock runs only when the shop's ETL stock
 * switch is on. It records start, finish or error status, empties the staging table and reads an
 * optional extra filter from the shop config. inserStock then pages through the join in the sql
 * field, 500 rows at a time, and GetOriginalStock writes each page as one batch of parameterized
 * inserts. Because the table is cleared first, each run replaces the previous snapshot rather than
 * adding to it.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.CalroDor
{
    /// <summary>
    /// Stock extraction for this back office: fills the local staging table
    /// RaldalinExtractStockOriginal page by page from the rstktb, roomtb and goodtb join.
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        /// <summary>
        /// 重写执行库存的方法
        /// </summary>
        /// <param name="db">数据库链接对象</param>
        /// <param name="param">需要的参数</param>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // 检测用户是不是开启了ETL上传库存功能  如果没开启无法执行
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock)) return;
            // Any exception after the start status is recorded is caught below and stored as an
            // error status with its message, so it does not reach the caller; rows already
            // inserted for earlier pages stay in the staging table.
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                //清空本地库存原始数据表
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");

                // The extra filter comes from the first ExtInfo entry whose KeyWord is StockWhere;
                // with none, it stays empty and every joined row is read. Its text is appended
                // after "where 1=1 " in GetOriginalStock, so it has to start with a connective
                // such as "and".
                string InitialWhere = "";
                var afields = param.cfg.ExtInfo.Where(x => x.KeyWord == "StockWhere").ToList();
                if (afields.Count() > 0)
                {
                    InitialWhere = afields[0].KeyValue;
                }

                inserStock(db, param, InitialWhere);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }
       


        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam, string InitialWhere)
        {
             // Paging restarts here at page 1 with 500 rows per page, whatever paging values the
             // caller passed in.
             pageParam = new ExtractQueryPageParam()
             {
                 pageIndex = 1,
                 pageSize = 500
             };
            PageResult<object> Data = new PageResult<object>();
            // A do-while is used so page 1 is read before any page count is known. If the paging
            // query reports 3 pages, pages 1, 2 and 3 are read and the loop ends once pageIndex
            // becomes 4; a reported count of 0 still reads page 1 only.
            do
            {
                Data = GetOriginalStock(db, pageParam, InitialWhere);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);//过快的循环会导致同步错误
            } while (pageParam.pageIndex <= Data.pageCount);
        }
        /// <summary>
        /// 提取数据
        /// </summary>
        /// <param name="db">数据库连接对象</param>
        /// <param name="pageParam">查询参数</param>
        /// <param name="InitialWhere">附加的查询条件</param>
        /// <returns>返回的总的页数</returns>
        public override PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam, string InitialWhere)
        {
            // Page number and size go to the paging database object db.MultiDb.DB, while the
            // insert parameters further down are added to db itself.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            var result = new PageResult<object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };

            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The staging query is wrapped as a derived table named y, so the configured filter
            // applies to the joined rows before paging.
            db.MultiDb.DB.AddSelect("(" + sql + " where 1=1 " + InitialWhere + ")y", "y.ErpProductId");

            int rowCount, pageCount;
            // rowCount and pageCount are filled by the paging call; only pageCount is kept, in the
            // result that inserStock uses to stop its loop.
            DataTable table = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);
            result.pageCount = pageCount;

            string insertSql = "";
            // All rows of the page go into one SQL string, each with parameter names suffixed by
            // the row index: row 0 uses @WarehouseId_0, row 1 uses @WarehouseId_1, and so on, so
            // names do not clash within the batch.
            for (int i = 0; i < table.Rows.Count; i++)
            {
                insertSql += string.Format("INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                db.AddInParam(string.Format("WarehouseId_{0}", i), table.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), table.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), table.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), table.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), table.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), table.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), table.Rows[i]["ErpProductBrandName"]);
                db.AddInParam(string.Format("qty_{0}", i), table.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), table.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), table.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), table.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), table.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), table.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), table.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), table.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), table.Rows[i]["EcProductId"]);
                db.AddInParam(string.Format("EcProductNo_{0}", i), table.Rows[i]["EcProductNo"]);
                db.AddInParam(string.Format("EcProductName_{0}", i), table.Rows[i]["EcProductName"]);
                // AddTime is the moment the row is staged, not a value read from the back office.
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
            }
            // An empty page builds no statements, so nothing is executed for it.
            if (!insertSql.IsNullOrEmpty())
            {
                db.ExecSQL(insertSql);
            }
            return result;
        }

        /// <summary>
        /// Stock rows from rstktb are joined to warehouses in roomtb and goods in goodtb by room
        /// and product number; the inner joins drop stock rows without a matching warehouse or
        /// product. Columns are aliased to staging names, several are fixed placeholders (price
        /// '0', unitId 0, blank strings), and erpProductCategoryId is selected but not inserted.
        /// </summary>
        private string sql = @"
                  SELECT 
                        k.roomno as WarehouseId,
                        k.roomno as WarehouseNo,
                        k.roomc as WarehouseName,
                        a.spno as ErpProductId,
                        a.spbm as ErpProductNo,
                        p.goods as erpProductName,
                        '' as erpProductCategoryId,
                        '' as ErpProductBrandName,
                        a.nowsv as qty,
                        0 as unitId,
                        p.sunit as unitName,
                        '0' as price,
                        '' as UnitBarCode,
                        a.lcod as JobNumber,
                        ''  as OutFactoryDate,
                        '' as UsefulEndDate,
                        '' as EcProductId,
                        '' as EcProductNo,
                        '' as EcProductName
                        FROM rstktb a INNER JOIN roomtb k ON a.roomno = k.roomno 
                        INNER JOIN goodtb p ON a.spno = p.spno 
                ";
    }
}
