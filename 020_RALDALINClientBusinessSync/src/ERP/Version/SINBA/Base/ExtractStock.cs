/*
 * Reads stock rows and warehouses for extraction. Stock comes from a stored procedure in
 * raldalin_sys_data that does its own paging from the pageIndex and pageSize it is given.
 * Warehouses are paged through the IDataBase AddSelect and GetResultToTable sequence instead. Both
 * methods return a PageResult that carries the requested page size.
 */
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SINBA.Base
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Calls the redo procedure when isRedo is set and the normal one otherwise. It passes the
        /// shop's configured database name, the optional ErpProductNo (null when absent) and the
        /// paging values.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo = null;
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            string dbName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");
            db.AddInParam("dbname", dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            var ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            var result = new PageResult<List<RaldalinExtractStock>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            // The procedure must return exactly two tables, the rows and then a count. Any other
            // shape, or an empty first table, yields an empty page with zero counts.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0) { return result; }
            var data = new List<RaldalinExtractStock>();
            foreach (var item in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
                // Each row is copied into the stored shape, keeps its full JSON as OriginalInfo
                // and is stamped with the shop id.
                var model = item.Copy<RaldalinExtractStock>();
                model.OriginalInfo = item.GetJsonByObj();
                model.ShopId = param.shopId;
                data.Add(model);
            }
            result.data = data;
            // The total comes from the first cell of the second table and defaults to 0.
            // pageHelper then derives the page count from that total and pageSize.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// Lists warehouses with a non-empty code, optionally narrowed to an exact warehouseCode.
        /// The ec fields are left empty, and paging is keyed on warehouseId.
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            var whereSql = " A.CodeName<>'' ";
            string skusCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skusCode))
            {
                whereSql = whereSql + " and (A.CodeName = @warehouseCode)";
                db.AddInParam("warehouseCode", skusCode);
            }
             db.PageSize = query.pageSize;
             var sSql = @"
                                SELECT 
                                a.SelfID AS warehouseId,
                                a.CodeName AS warehouseCode,
                                a.LongName AS warehouseName,
                                '' ecWarehouseId,
                                '' ecWarehouseCode,
                                '' ecWarehouseName
                                FROM dbo.AAAAAEO A (NOLOCK)
                                 WHERE " + whereSql + @"                            
                            ";
             db.AddSelect("(" + sSql + ")y", "y.warehouseId");
            int rowCount;
            int pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>> { data = dt.ToEntitiyList<ErpWarehouseInfo>(), pageCount = pageCount, rowCount = rowCount, pageSize = query.pageSize };
        }
    }
}
