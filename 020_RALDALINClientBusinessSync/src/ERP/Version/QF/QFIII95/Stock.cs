/*
 * Replaces the QFIII92 virtual-stock query with one paged stored procedure. Storage and product
 * filters plus paging values go to the procedure. Rows from its first table become StockInfo
 * entries. The first cell of its second table is the total row count, from which pageHelper
 * computes the page count. An empty result still comes back as a page with zero counts.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    using global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.QueryParam;
    using System;
    using System.Collections.Generic;
    using System.Data;

    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.Stock
    {
        public override PageResult<List<StockInfo>> GetVirtualStockCan(IDataBase db, QueryStockCanParam param)
        {
            List<StockInfo> data = new List<StockInfo>();
            // On an empty result the caller still gets an empty page that echoes the requested
            // page size.
            PageResult<List<StockInfo>> result = new PageResult<List<StockInfo>>
            {
                data = data,
                pageCount = 0,
                pageSize = param.pageSize,
                rowCount = 0
            };
            db.AddInParam("Parid", "");
            db.AddInParam("kusercode", param.ErpStorageNo);
            db.AddInParam("kfullname", param.ErpStorageName);
            db.AddInParam("usercode", param.ErpProductNo);
            db.AddInParam("fullname", param.ErpProductName);
            db.AddInParam("page", param.pageCurrent);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopID);
            DataSet ds = db.GetDataSetByProc("Raldalin_GetUnSyncVirtualStock");
            if (ds == null || ds.Tables.Count == 0)
            {
                return result;
            }
            DataTable dt = ds.Tables[0];
            int rowCount = 0;
            DataTable countTable = ds.Tables[1];
            // The total is read only when the count table has exactly one row. Any other shape
            // leaves rowCount at 0, and the page count is then computed from 0.
            if (countTable != null && countTable.Rows != null && countTable.Rows.Count == 1)
            {
                rowCount = countTable.Rows[0][0].ToInt32IfNull(0);
            }
            result.data = dt.ToEntitiyList<StockInfo>();
            result.rowCount = rowCount;
            // The page count comes from pageHelper, using the total row count and the requested
            // page size.
            result.pageCount = pageHelper.getPageCount(rowCount, param.pageSize);
            return result;
        }
    }
}
