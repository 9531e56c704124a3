/*
 * Rebuilds the local stock staging table from inventory_msjp. DoWhileStock checks that the stock
 * extract is active for the shop, records start, empties RaldalinExtractStockOriginal, runs
 * inserStock and records finished, or the exception message if any step throws. inserStock walks
 * pages through GetOriginalStock, which reads one page via the paging helper on db.MultiDb.DB and
 * inserts its rows through db. Price is a fixed '0', and the batch, date, barcode and EC product
 * fields are empty.
 */
using System;
using System.Linq;
using System.Web;
using RALDALIN.Client.Business.Sync.ERP.Version;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.JalveVan;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.NORTATEC
{
    public class ExtractStock: global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.ExtractStock
    {
        /// <summary>
        /// An exception from the delete or from any page stops the run and is recorded as an error;
        /// rows inserted by earlier pages stay in the table.
        /// </summary>
        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // Returns without touching the table when the stock extract is not active for this
            // shop.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // The table is cleared once per run, so it holds only the rows read by the latest
                // run.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;");
                this.inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception ex)
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, ex.Message);
            }
        }


        /// <summary>
        /// Pages through the stock query 500 rows at a time and stops after the last page.
        /// </summary>
        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The caller's parameter object is replaced, so paging always starts at page 1 with
            // 500 rows and none of the caller's values, such as shopId, reach GetOriginalStock.
            pageParam = new ExtractQueryPageParam { pageIndex = 1, pageSize = 500 };
            PageResult<object> result = new PageResult<object>();
            // At least one page is read; with a reported page count of 0 only page 1 is requested.
            do
            {
                result = this.GetOriginalStock(db, pageParam);
                pageParam.pageIndex++;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= result.pageCount);
        }


        /// <summary>
        /// storageId is used as both warehouse id and number, and unitName as both unit id and
        /// name; price and the batch and date columns are constants that GetOriginalStock copies
        /// unchanged.
        /// </summary>
        string sql = @"SELECT 
	            storageId AS WarehouseId,
	            storageId AS WarehouseNo,
	            storageName AS WarehouseName,
	            goodsId AS ErpProductId,
	            spell AS ErpProductNo,
	            goodsname AS erpProductName,
	            nums AS qty,
	            unitName AS unitId,
	            unitName AS unitName,
	            '0' AS price,
	            '' AS UnitBarCode,
	            '' AS JobNumber,
	            '' AS OutFactoryDate,
	            '' AS UsefulEndDate
            FROM 
            inventory_msjp
                ";

        /// <summary>
        /// Reads one page of stock ordered by ErpProductId and WarehouseId and writes it to the
        /// staging table in a single batched statement. It returns the page count reported by the
        /// paging query.
        /// </summary>
        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            // The pageSize parameter and the PageSize property both come from pageParam, which is
            // 500 when called from inserStock.
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);
            PageResult<object> result = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0,//默认为0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // The stock query is wrapped as derived table y so that the paging helper can sort on
            // y.ErpProductId and y.WarehouseId.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId,y.WarehouseId");
            var dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out int recordCount, out int pageCount);
            // The page count is kept so inserStock knows when to stop, even when the page is
            // empty.
            result.pageCount = pageCount;

            string detailSql = "";
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Every row of the page is appended to one batch with its index as parameter
                // suffix, so a full page sends 500 INSERT statements and 9,500 parameters in one
                // call.
                detailSql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});", i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);

                db.AddInParam(string.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dt.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dt.Rows[i]["WarehouseName"]);
                db.AddInParam(string.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                // The SQL aliases erpProductName, unitId, unitName and price in other letter case;
                // DataRow lookup by name falls back to a case-insensitive match, so these reads
                // find them.
                db.AddInParam(string.Format("ErpProductName_{0}", i), dt.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), "");
                db.AddInParam(string.Format("qty_{0}", i), dt.Rows[i]["qty"]);
                db.AddInParam(string.Format("Price_{0}", i), dt.Rows[i]["Price"]);
                db.AddInParam(string.Format("UnitId_{0}", i), dt.Rows[i]["UnitId"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), dt.Rows[i]["UnitBarCode"]);
                db.AddInParam(string.Format("JobNumber_{0}", i), dt.Rows[i]["JobNumber"]);
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), dt.Rows[i]["OutFactoryDate"]);
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), dt.Rows[i]["UsefulEndDate"]);
                db.AddInParam(string.Format("EcProductId_{0}", i), "");
                db.AddInParam(string.Format("EcProductNo_{0}", i), "");
                db.AddInParam(string.Format("EcProductName_{0}", i), "");
                // An empty format string gives DateTime's general format, the same as ToString()
                // with no argument.
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToString(""));
            }
            // An empty page produces no statement.
            if (!detailSql.IsNullOrEmpty())
            {
                db.ExecSQL(detailSql);
            }

            return result;
        }
    }
}
