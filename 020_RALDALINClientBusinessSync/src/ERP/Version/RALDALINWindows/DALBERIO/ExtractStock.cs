/*
 * Copies stock rows from the Stock_MaShi_New table into the RaldalinExtractStockOriginal staging
 * table, and lists the distinct warehouse codes found there as a paged result. DoWhileStock first
 * checks whether a stock sync may run for the shop, records start, finish or error status, empties
 * the staging table and then calls inserStock. inserStock walks the source page by page, and each
 * GetOriginalStock call runs the shared sql field through the paged select of db.MultiDb.DB and
 * writes that page back as one batch of parameterised INSERT statements on db.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.DALBERIO
{
    public class ExtractStock : Base.ExtractStock
    {
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When the sync-state check returns false the method returns at once and writes no
            // status at all.
            if (ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock) == false)
                return;
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // Clears every staging row first, so the table holds only this run's snapshot; if
                // a later page fails, rows already inserted stay in place.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);

            }
            catch (Exception ex)
            {
                // Any exception from the delete or the paging is caught here, and only its message
                // is stored in the shop's stock status; nothing is rethrown to the caller.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);

            }

        }
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The incoming paging values are replaced, so paging always starts at page 1 with 500
            // rows per page.
            pageParam = new ExtractQueryPageParam()
            {
                pageIndex = 1,
                pageSize = 500
            };
            PageResult<object> pageResult = new PageResult<object>();
            // The do-while runs at least once and stops when pageIndex passes the page count
            // reported by the latest page; for example, if the query reports 3 pages, pages 1, 2
            // and 3 are read and the loop ends when pageIndex becomes 4, while a count of 0 ends
            // it after the first pass.
            do
            {
                pageResult = GetOriginalStock(db, pageParam);
                pageParam.pageIndex += 1;
                System.Threading.Thread.Sleep(10);
            } while (pageParam.pageIndex <= pageResult.pageCount);

        }


        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The pageIndex and pageSize parameters go to db.MultiDb.DB, which runs the source
            // select, while the row values below go to db, which runs the inserts.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            PageResult<object> resultPage = new PageResult<object>() { pageSize = pageParam.pageSize, pageCount = 0 };

            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The shared sql is wrapped as derived table y, so the paged select can address its
            // aliased columns such as y.ErpProductId.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId");

            int count; int pageCount;
            System.Data.DataTable table2 = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out count, out pageCount);

            resultPage.pageCount = pageCount;
            string sql2 = "";
            // Each row adds one INSERT whose parameter names end in the row index, for example row
            // 2 binds @WarehouseId_2 through @AddTime_2, so all rows of a page share one command
            // without name clashes; a full page of 500 rows binds 9,500 parameters.
            for (int i = 0; i < table2.Rows.Count; i++)
            {
                sql2 += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                db.AddInParam(string.Format("WarehouseId_{0}", i), table2.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), table2.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), table2.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), table2.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), table2.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), table2.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), table2.Rows[i]["ErpProductBrandName"]);
                db.AddInParam(string.Format("qty_{0}", i), table2.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), table2.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), table2.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), table2.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), table2.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), table2.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), table2.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), table2.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), table2.Rows[i]["EcProductId"]);
                db.AddInParam(string.Format("EcProductNo_{0}", i), table2.Rows[i]["EcProductNo"]);
                db.AddInParam(string.Format("EcProductName_{0}", i), table2.Rows[i]["EcProductName"]);
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToString(""));
            }
            // An empty page builds no SQL, so nothing is executed for it.
            if (!sql2.IsNullOrEmpty())
            {
                db.ExecSQL(sql2);
            }
            return resultPage;

        }
        /// <summary>
        /// Warehouse id, number and name all come from WRH, product id and number both come from
        /// GOODSCODE, and the remaining columns are fixed constants; erpProductCategoryId is
        /// selected but never copied into the staging table.
        /// </summary>
        private string sql = @"
                    select   
                        WRH  as WarehouseId,
		                    WRH  as WarehouseNo,
		                    WRH  as WarehouseName,
		                    GOODSCODE  as ErpProductId,
	                     GOODSCODE  as ErpProductNo,
	                     GOODSNAME  as erpProductName,
                        '' as erpProductCategoryId,
	                     '' as ErpProductBrandName,
	                     QTY as qty,
	                     '0' unitId,
	                     '箱' as unitName,
	                     '0' as price,
	                     GOODSCODE2  as UnitBarCode,
	                     '' as JobNumber,
	                     ''  as OutFactoryDate,
	                     '' as UsefulEndDate,
	                     '' as EcProductId,
	                     '' as EcProductNo,
	                     '' as EcProductName
                        from   Stock_MaShi_New  a  
                ";
        /// <summary>
        /// Returns one row per distinct WRH value, using it as id, number and name with empty ec
        /// fields, and maps the page into ErpWarehouseInfo objects together with the row and page
        /// counts.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            db.MultiDb.DB.PageSize = query.pageSize;
            string sql = @"select   
                        WRH  as WarehouseId,
		                    WRH  as WarehouseNo,
		                    WRH  as WarehouseName,
                            '' ecWarehouseId,
                            '' ecWarehouseCode,
                            '' ecWarehouseName
                        from   Stock_MaShi_New group by WRH";
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.warehouseId");
            int count; int totalPage;
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out count, out totalPage);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = totalPage,
                rowCount = count,
                pageSize = query.pageSize
            };
        }


    }
}
