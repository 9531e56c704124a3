/*
 * Rebuilds the local stock staging table for one shop from source DBF tables. DoWhileStock reads
 * the shop's base folder into dbMainPath, checks the stock sync state, marks the sync as started,
 * updates RaldalinExtractStock and empties RaldalinExtractStockOriginal. It then calls inserStock,
 * and afterwards marks the sync finished or records the error message. inserStock drives
 * GetOriginalStock, which runs the join built by getSql and writes each result row through
 * parameterized INSERT statements sent in batches. getSql reads dbMainPath, so it depends on
 * DoWhileStock having set that field first.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.SQSMGLXT
{
    public class ExtractStock : Base.ExtractStock
    {
        /// <summary>
        /// Holds the shop's base folder between calls; getSql builds the full paths of the joined
        /// DBF files from it.
        /// </summary>
        private string dbMainPath = "";
        public override void DoWhileStock(Infrastructure.DataBase.IDataBase db, Model.QueryParam.ExtractQueryPageParam param)
        {
            // The path is read before the sync-state check, so it is set even on runs that return
            // early.
            dbMainPath = SQSMGLXTConst.getMainPath(param.shopId);

            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                //更新 同步时间
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // Every row in RaldalinExtractStock has its qty raised by one on each run, before the
                // staging table is refilled.
                db.ExecSQL("update RaldalinExtractStock set qty=qty+1;");
                // The staging table is emptied before refilling, so after a successful run it
                // holds only this pass's rows.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);

                //更新 同步时间
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                //更新 同步时间
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }

        public void inserStock(Infrastructure.DataBase.IDataBase db, Model.QueryParam.ExtractQueryPageParam pageParam)
        {
             
            // The caller's parameter object is replaced by a new one that starts at page 1 with
            // size 500.
            pageParam = new ExtractQueryPageParam() { pageIndex = 1, pageSize = 500};
            var list = new Model.PageResult<object>();//主单
            do
            {
                list = GetOriginalStock(db, pageParam);
                pageParam.pageIndex++;
                Thread.Sleep(10);//停顿10毫秒
            }
            while (pageParam.pageIndex <= list.pageCount); 
        }

          
        private string getSql(IDataBase db)
        {
            
            // The stock table is inner-joined to the product and warehouse DBF files under
            // dbMainPath, so stock rows without a matching product or warehouse code are dropped,
            // as are rows with a null quantity. The batch, date and channel columns are filled as
            // empty strings.
            return @" 
                    Select 
                        a.gzbm As WarehouseId,
                        a.gzbm As WarehouseNo,
                        k.gzmc As WarehouseName,
                        a.SPBM As ErpProductId,
                        b.spbm As ERPProductNo,
                        b.pmgg As erpProductName,
                        b.dw As unitId,
                        b.dw As unitName,
                        a.sl As qty,
	                    '' as JobNumber,
	                    ''  as OutFactoryDate,
	                    '' as UsefulEndDate,
	                    '' as EcProductId,
	                    '' as EcProductNo,
	                    '' as EcProductName
	                  FROM SPZLK a
	                  INNER JOIN """ + dbMainPath + @"\SysDATA\SPBMK.DBF"" b ON a.spbm=b.spbm
	                  INNER JOIN """ + dbMainPath + @"\SysDATA\GZBMK.DBF"" k ON a.gzbm=k.gzbm
                      where a.sl is not null
                ";
        }


        private Model.PageResult<object> GetOriginalStock(Infrastructure.DataBase.IDataBase db, Model.QueryParam.ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            
            var list = new Model.PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            
            // The whole join result is read in one query; the page index and size do not limit it.
            var dataTable = db.MultiDb.DB.GetDataTable(getSql(db));

            list.pageCount = 1;

            string foxSql = "";

            for (var i = 0; i < dataTable.Rows.Count; i++)
            {
                // Each row's parameter names carry the row index as a suffix, for example @qty_3,
                // so that statements sharing one batch do not clash; all 19 placeholders use the
                // same index.
                foxSql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                // The warehouse code fills both the warehouse id and number columns.
                var WarehouseId = dataTable.Rows[i]["WarehouseId"].ToString();
                db.AddInParam($"WarehouseId_{i}", WarehouseId);
                db.AddInParam($"WarehouseNo_{i}", WarehouseId);
                db.AddInParam($"WarehouseName_{i}", dataTable.Rows[i]["WarehouseName"].ToString());
                
                db.AddInParam($"ErpProductId_{i}", dataTable.Rows[i]["ErpProductId"]);
                db.AddInParam($"ErpProductNo_{i}", dataTable.Rows[i]["ErpProductNo"]);
                db.AddInParam($"ErpProductName_{i}", dataTable.Rows[i]["ErpProductName"]);
                db.AddInParam($"ErpProductBrandName_{i}", "");
                db.AddInParam($"qty_{i}", dataTable.Rows[i]["qty"]);
                // Price is always written as 0, and the brand, barcode, batch, date and channel
                // columns as empty strings.
                db.AddInParam($"Price_{i}", 0);
                db.AddInParam($"UnitId_{i}", dataTable.Rows[i]["UnitId"]);
                db.AddInParam($"UnitName_{i}", dataTable.Rows[i]["UnitName"]);
                db.AddInParam($"UnitBarCode_{i}", "");
                 
                db.AddInParam($"JobNumber_{i}", "");
                db.AddInParam($"OutFactoryDate_{i}", "");
                db.AddInParam($"UsefulEndDate_{i}", "");
                db.AddInParam($"EcProductId_{i}", "");
                db.AddInParam($"EcProductNo_{i}", "");
                db.AddInParam($"EcProductName_{i}", ""); 
                db.AddInParam($"AddTime_{i}", DateTime.Now.ToDateTimeStr());
                // Because the flush is tested after appending, row 0 goes out alone, then rows
                // 1–10 at i=10 and rows 11–20 at i=20; with 25 rows, rows 21–24 remain for the
                // final flush after the loop.
                if (i % 10 == 0)
                {
                    db.ExecSQL(foxSql);
                    foxSql = "";
                }
            }
            // This sends the last partial batch; with no rows at all, foxSql stays empty and
            // nothing is executed.
            if (!foxSql.IsNullOrEmpty())
            {
                db.ExecSQL(foxSql);
            }



            return list;
        }
    }
}
