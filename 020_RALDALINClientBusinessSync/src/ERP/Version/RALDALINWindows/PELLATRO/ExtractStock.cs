/*
 * Rebuilds a local stock snapshot from the ERP. DoWhileStock checks the sync gate, records the
 * start, empties RaldalinExtractStockOriginal, and then calls inserStock, which pages through the
 * stock query 500 rows at a time. Each page is read from db.MultiDb.DB and written to db as one
 * batch of parameterised INSERT statements. Sync status moves from start to finished, or to error
 * with the exception message. Because the table is cleared before loading, after a failure it
 * holds only the pages written before the error.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO
{
    /// <summary>
    /// Copies stock for the fixed brands, company and book into the local table
    /// RaldalinExtractStockOriginal.
    /// </summary>
    public class ExtractStock : Base.ExtractStock
    {
        /// <summary>
        /// Sums BASE_QTY per product, warehouse and company for the fixed company and book. It then
        /// joins the warehouse on both id and company, and joins the goods and brand rows; the
        /// inner joins drop stock whose warehouse, goods or brand row is missing. The brand filter
        /// matches a listed brand or any brand whose parent is listed.
        /// </summary>
        string sql = $@"select 
                a.GOODS_UKID as ErpProductId,
                p.Code as ErpProductNo,
                p.name as ErpProductName,
                p1.name as ErpProductBrandName,
                a.STORE_UKID as WareHouseID,
                b.Code as WAREHOUSENO,
                b.Name as WAREHOUSENAME,
                p.UNIT as UnitName,
                a.QTY
                from 
                (
                    select  GOODS_UKID,CORP_UKID,STORE_UKID,SUM(BASE_QTY) as qty
                    from STORE_GOODS 
                    where CORP_UKID in ('5-') and ACBK_UKID in ('5-02-') 
                    GROUP BY GOODS_UKID,STORE_UKID,CORP_UKID
                ) a
                INNER  join STOREHOUSE b on a.STORE_UKID=b.UKID and A.CORP_UKID=b.CORP_UKID
                INNER join GOODS  p on p.UKID=a.goods_UKID
                INNER JOIN BRAND_CT p1 on p.BRAND_CT_UKID=p1.UKID
                where 
                 p1.UKID in ('125921474-','126608254-','49-','18916574-','18920054-') or p1.PARENT_UKID in ('125921474-','126608254-','49-','18916574-','18920054-')

                ";

        public override void DoWhileStock(IDataBase db, ExtractQueryPageParam param)
        {
            // When the gate for this shop's stock sync is not open, nothing is cleared or loaded
            // and no status is written.
            if (!ETLSyncTimesHelper.getSyncExtractState(param.shopId, EnumETLSyncTimesType.stock))
            {
                return;
            }
            try
            {
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.start);
                // Clearing before loading keeps the table to this run's rows; without it each run
                // would add another copy of the stock.
                db.ExecSQL("delete from RaldalinExtractStockOriginal;VACUUM;");
                inserStock(db, param);
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.finshed);
            }
            catch (Exception exp)
            {
                // The exception is recorded with its message and not rethrown, so the caller
                // carries on.
                ETLSyncTimesHelper.setInfo(param.shopId, EnumETLSyncTimesType.stock, EnumETLSyncTimesStatus.error, exp.Message);
            }
        }

        public void inserStock(IDataBase db, ExtractQueryPageParam pageParam)
        {

            // The passed page settings are replaced, so loading always starts at page 1 with 500
            // rows per page.
            pageParam = new ExtractQueryPageParam()
            {
                pageIndex = 1,
                pageSize = 500
            };

            PageResult<object> pageResult = new PageResult<object>();
            // The loop body runs at least once. With a reported page count of 3, pages 1 to 3 are
            // loaded and the index reaching 4 ends the loop. A count of 0 stops the loop after the
            // first call.
            do
            {
                pageResult = GetOriginalStock(db, pageParam);
                pageParam.pageIndex = pageParam.pageIndex + 1;
                System.Threading.Thread.Sleep(10);
            }
            while (pageParam.pageIndex <= pageResult.pageCount);

        }

        private PageResult<object> GetOriginalStock(IDataBase db, ExtractQueryPageParam pageParam)
        {
            db.MultiDb.DB.AddInParam("pageIndex", pageParam.pageIndex);
            db.MultiDb.DB.AddInParam("pageSize", pageParam.pageSize);

            var pageResult = new PageResult<object>
            {
                pageSize = pageParam.pageSize,
                pageCount = 0
            };
            db.MultiDb.DB.PageSize = pageParam.pageSize;
            // Pages are ordered by product id, then warehouse id, so rows sharing a product across
            // warehouses keep a stable order from page to page.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.ErpProductId,y.WareHouseID");
            DataTable dt = db.MultiDb.DB.GetResultToTable(pageParam.pageIndex, out int rowCount, out int pageCount);
            pageResult.pageCount = pageCount;
            string originalSql = "";

            for (int i = 0; i < dt.Rows.Count; i++)
            {

                // Each row gets its own suffix, so on a 500-row page the placeholders run from _0
                // to _499 and no two rows share a parameter name within one batch.
                originalSql += string.Format(@"INSERT INTO RaldalinExtractStockOriginal (WarehouseId,WarehouseNo,WarehouseName,ErpProductId,ErpProductNo,ErpProductName,ErpProductBrandName,qty,Price,UnitId,UnitName,UnitBarCode,JobNumber,OutFactoryDate,UsefulEndDate,EcProductId,EcProductNo,EcProductName,AddTime) VALUES (@WarehouseId_{0},@WarehouseNo_{1},@WarehouseName_{2},@ErpProductId_{3},@ErpProductNo_{4},@ErpProductName_{5},@ErpProductBrandName_{6},@qty_{7},@Price_{8},@UnitId_{9},@UnitName_{10},@UnitBarCode_{11},@JobNumber_{12},@OutFactoryDate_{13},@UsefulEndDate_{14},@EcProductId_{15},@EcProductNo_{16},@EcProductName_{17},@AddTime_{18});"
                    , i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i, i);
                db.AddInParam(string.Format("WarehouseId_{0}", i), dt.Rows[i]["WarehouseId"]);
                db.AddInParam(string.Format("WarehouseNo_{0}", i), dt.Rows[i]["WarehouseNo"]);
                db.AddInParam(string.Format("WarehouseName_{0}", i), dt.Rows[i]["WarehouseName"]);

                db.AddInParam(string.Format("ErpProductId_{0}", i), dt.Rows[i]["ErpProductId"]);
                db.AddInParam(string.Format("ErpProductNo_{0}", i), dt.Rows[i]["ErpProductNo"]);
                db.AddInParam(string.Format("ErpProductName_{0}", i), dt.Rows[i]["ErpProductName"]);
                db.AddInParam(string.Format("ErpProductBrandName_{0}", i), dt.Rows[i]["ErpProductBrandName"]);
                db.AddInParam(string.Format("qty_{0}", i), dt.Rows[i]["qty"]);

                // Price is fixed at 0 and UnitId repeats the unit name; the fields the query does
                // not supply are written as empty strings.
                db.AddInParam(string.Format("Price_{0}", i), 0);
                db.AddInParam(string.Format("UnitId_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitName_{0}", i), dt.Rows[i]["UnitName"]);
                db.AddInParam(string.Format("UnitBarCode_{0}", i), "");
                db.AddInParam(string.Format("JobNumber_{0}", i), "");
                db.AddInParam(string.Format("OutFactoryDate_{0}", i), "");
                db.AddInParam(string.Format("UsefulEndDate_{0}", i), "");
                db.AddInParam(string.Format("EcProductId_{0}", i), "");
                db.AddInParam(string.Format("EcProductNo_{0}", i), "");
                db.AddInParam(string.Format("EcProductName_{0}", i), "");
                db.AddInParam(string.Format("AddTime_{0}", i), DateTime.Now.ToDateTimeStr());

            }
            // An empty page issues no statement.
            if (!originalSql.IsNullOrEmpty())
            {
                db.ExecSQL(originalSql);
            }

            return pageResult;
        }
    }
}
