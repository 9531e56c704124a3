/*
 * Copies stock rows from the "invoicing"."vdj_stock_MSJP" view into the local
 * RaldalinExtractStockOriginal table, 500 rows per page. DoWhileStock checks whether extraction is
 * allowed for the shop, marks the run as started, empties the staging table, and calls inserStock.
 * That method loops over pages through GetOriginalStock, and each call reads one sorted page and
 * writes it back as a single batch of parameterised INSERTs. The run is then marked finished, or
 * marked as an error with the exception message.
 */
using System;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HBN_JALVOBEX
{
    /// <summary>
    /// 物流属性对接库存
    /// </summary>
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.ExtractStock
    {
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            //是否可提取
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                // Returns without touching the staging table or any status when extraction is not
                // allowed for this shop.
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The staging table is cleared before the first page is read, so it holds only
                // this run's rows; if a later page fails, the pages already inserted stay and the
                // status is set to error.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                //提取
                inserStock(db, param);

                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception e)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, e.Message);
            }
        }

        /// <summary>
        /// 获取库存列表
        /// </summary>
        /// <param name="pageParam">分页设置</param>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The incoming paging values are replaced, so extraction always starts at page 1 with
            // 500 rows per page.
            pageParam = new ExtractQueryPageParam()
            {
                pageIndex = 1,
                pageSize = 500
            };
            var result = new PageResult<object>();
            // Pages are fetched until the last page is read.
            do
            {
                result = GetOriginalStock(db, pageParam);
                // This is a do-while loop, so page 1 is read even when pageCount comes back as 0;
                // with pageCount 3, pages 1 to 3 are read and the loop stops once the index
                // reaches 4.
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= result.pageCount);

        }

        /// <summary>
        /// Columns are renamed to match the staging table: storage_Code fills both WarehouseId and
        /// WarehouseNo, price is fixed at '0', and fields the view lacks are empty strings.
        /// </summary>
        string sql = @" select   
                     storage_Code as WarehouseId,
                         storage_Code as WarehouseNo,
                         storage_name as WarehouseName,
                         goods_id as ErpProductId,
                      goods_code as ErpProductNo,
                      goods_name as erpProductName,
                    '' as erpProductCategoryId,
                      '' as ErpProductBrandName,
                      existing_num as qty,
                      main_unit unitId,
                      main_unit as unitName,
                      '0' as price,
                      barcode as UnitBarCode,
                      '' as JobNumber,
                      ''  as OutFactoryDate,
                      '' as UsefulEndDate,
                      '' as EcProductId,
                      '' as EcProductNo,
                      '' as EcProductName
                     from   ""invoicing"".""vdj_stock_MSJP""
                ";

        /// <summary>
        /// 获取物流属性的库存
        /// </summary>
        /// <param name="pageParam"></param>
        /// <returns></returns>
        private PageResult<Object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // Reads one page from the source database and inserts its rows into the staging table
            // in one statement batch; the returned result carries only pageSize and pageCount,
            // which drive the loop in inserStock.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            PageResult<Object> result = new PageResult<Object>()
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            // The page is read ordered by y.ErpProductId, then y.WarehouseId.
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // Sorting by product, then warehouse, gives a fixed order, so rows do not move between
            // pages while they are being read.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId,y.WarehouseId");
            int count, pageCount;
            System.Data.DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out count, out pageCount);
            result.pageCount = pageCount;
            String InsterSql = "";
            //拼接sql
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Row i gets its own parameters named with the suffix _i, for example
                // @WarehouseId_0 and @qty_0; 19 parameters per row means a full page of 500 rows
                // binds 9500 parameters in one batch.
                InsterSql += String.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", 
                                        i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                // These parameters are added to db, the connection that later runs the INSERT
                // batch, and not to db.MultiDb.DB, which served the read.
                db.AddInParam(String.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                db.AddInParam(String.Format("WarehouseNo_{0}", i), dt.Rows[i]["WarehouseNo"]);
                db.AddInParam(String.Format("WarehouseName_{0}", i), dt.Rows[i]["WarehouseName"]);
                db.AddInParam(String.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                db.AddInParam(String.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                db.AddInParam(String.Format("ErpProductName_{0}", i), dt.Rows[i]["ErpProductName"]);
                db.AddInParam(String.Format("ErpProductBrandName_{0}", i), dt.Rows[i]["ErpProductBrandName"]);
                db.AddInParam(String.Format("qty_{0}", i), dt.Rows[i]["qty"]);
                db.AddInParam(String.Format("Price_{0}", i), dt.Rows[i]["Price"]);
                db.AddInParam(String.Format("UnitId_{0}", i), dt.Rows[i]["UnitId"]);
                db.AddInParam(String.Format("UnitName_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(String.Format("UnitBarCode_{0}", i), dt.Rows[i]["UnitBarCode"]);
                db.AddInParam(String.Format("JobNumber_{0}", i), dt.Rows[i]["JobNumber"]);
                db.AddInParam(String.Format("OutFactoryDate_{0}", i), dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam(String.Format("UsefulEndDate_{0}", i), dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam(String.Format("EcProductId_{0}", i), dt.Rows[i]["EcProductId"]);
                db.AddInParam(String.Format("EcProductNo_{0}", i), dt.Rows[i]["EcProductNo"]);
                db.AddInParam(String.Format("EcProductName_{0}", i), dt.Rows[i]["EcProductName"]);
                // AddTime is the local time read separately for each row and stored as a formatted
                // string, so rows in one page may differ slightly.
                db.AddInParam(String.Format("AddTime_{0}", i), DateTime.Now.ToString(global::RALDALIN.Client.Infrastructure.Helper.DateTimeExtension.DateTimeFormatString));
            }
            // An empty page builds no SQL, so no statement is run for it.
            if (!InsterSql.IsNullOrEmpty())
            {
                db.ExecSQL(InsterSql);
            }

            return result;
        }


    }
}
