/*
 * Rebuilds the local RaldalinExtractStockOriginal table from the ZalneRen stock table zjb_kc.
 * DoWhileStock guards and records the run state, empties the table, and hands off to inserStock.
 * inserStock pages through GetOriginalStock until the reported page count is reached. Each page
 * runs the shared sql field as a derived table and writes its rows back with one multi-statement
 * parameterised INSERT.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Linq;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.ZalneRen
{
    public class ExtractStock : Base.ExtractStock
    {
        #region 生成库存数据

        /// <summary>
        /// Skips the whole run when getSyncExtractState reports false for the stock type; otherwise
        /// the status moves to start, then to finished, or to error with the exception message.
        /// </summary>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            ///数据正在同步中
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock)) { return; }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                //开如拉取数据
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
            // The incoming parameter is replaced, so paging always starts at page 1 with 500 rows
            // per page, whatever the caller passed.
            pageParam = new Model.QueryParam.ExtractQueryPageParam()
            {
                pageIndex = 1,
                pageSize = 500
            };
            PageResult<object> ptypeStock = new PageResult<object>();
            // If the first page reports pageCount 3, pages 1 to 3 are read and the loop stops when
            // pageIndex reaches 4; an empty result still costs one query.
            do
            {
                ptypeStock = GetOriginalStock(db, pageParam);
                pageParam.pageIndex++;
                Thread.Sleep(10);
            } while (pageParam.pageIndex <= ptypeStock.pageCount);
        }

        #region

        /// <summary>
        /// Reads one page of grouped stock and inserts it into RaldalinExtractStockOriginal in a
        /// single batch, returning only the page count.
        /// </summary>
        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            var poageObj = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The grouped query is wrapped as derived table y and paged on the pair
            // y.ErpProductId, y.WarehouseId.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId,y.WarehouseId");

            int rowCount;
            int pageCount;

            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out rowCount, out pageCount);

            poageObj.pageCount = pageCount;

            // Each row appends one INSERT whose parameter names carry the row index, so row 2
            // binds @WarehouseId_2 through @AddTime_2 and names stay distinct across the whole
            // batch.
            string sqlInsert = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                sqlInsert += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam(string.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dt.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dt.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dt.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), dt.Rows[i]["ErpProductBrandName"]);
                db.AddInParam(string.Format("qty_{0}", i), dt.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), dt.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), dt.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), dt.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), dt.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), dt.Rows[i]["EcProductId"]);
                db.AddInParam(string.Format("EcProductNo_{0}", i), dt.Rows[i]["EcProductNo"]);
                db.AddInParam(string.Format("EcProductName_{0}", i), dt.Rows[i]["EcProductName"]);
                // AddTime is not read from the source; it is the local clock at the moment the row
                // is added.
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());
            }
            // An empty page builds no SQL and so executes nothing.
            if (!sqlInsert.IsNullOrEmpty())
            {
                // The whole page is written by one call carrying every statement and all bound
                // parameters.
                db.ExecSQL(sqlInsert);
            }
            return poageObj;
        }
        #endregion

        /// <summary>
        /// Groups zjb_kc rows by warehouse, product, brand, unit, price, barcode and batch fields
        /// and sums qty as float, so repeated lines for one batch collapse into a single row. The
        /// inner joins keep only rows whose ErpProductId matches a cp.cpbh code and whose
        /// WarehouseId matches a ck.ckbh code. The output ErpProductId is then cp.cpxxid rather
        /// than the stored code; unitId is always 0, and the category and Ec columns are empty.
        /// </summary>
        private string sql = @"                  
                         SELECT  
                        a.WarehouseId as WarehouseId,
                        k.ckbh as WarehouseNo,
                        k.ckmc as WarehouseName,
                        p.cpxxid as ErpProductId,
                        p.cpbh as ErpProductNo,
                        p.cpmc as erpProductName,
                        '' as erpProductCategoryId,
                        a.ErpProductBrandName as ErpProductBrandName,
                        sum(convert(float,a.qty)) as qty,
                        0 as unitId,
                        p.jldw as unitName,
                        a.price as price,
                        p.txm as UnitBarCode,
                        a.JobNumber as JobNumber,
                        a.OutFactoryDate  as OutFactoryDate,
                        a.UsefulEndDate as UsefulEndDate,
                        '' as EcProductId,
                        '' as EcProductNo,
                        '' as EcProductName
                        FROM zjb_kc a inner join cp p on a.ErpProductId = p.cpbh 
                        inner join ck k on a.WarehouseId = k.ckbh   
						group by  a.WarehouseId,k.ckbh,k.ckmc,p.cpxxid,p.cpbh,p.cpmc,
                        a.ErpProductBrandName,p.jldw,a.price,p.txm,a.JobNumber,a.OutFactoryDate,a.UsefulEndDate
                ";
        #endregion
    }
}
