/*
 * Reads stock data for a shop in two ways. GetExtractStockCan calls a stored procedure in
 * raldalin_sys_data and turns its rows into RaldalinExtractStock records. GetWarehousePageList
 * pages the ERP warehouse table joined to the shop's warehouse mappings. The full database name is
 * resolved once per instance and cached in _dbName for later calls, and both methods report row
 * and page counts back in a PageResult.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.EVSALOR.Base
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// db_名称
        /// </summary>
        private string _dbName;

        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = DataBaseHelper.GetFullDbName(param.shopId.ToString());
            }
            string ErpProductNo = null;
            // ErpProductNo stays null when the key is absent, and that null is what is handed to
            // AddInParam.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            db.AddInParam("dbname", _dbName);

            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            // isRedo selects the _redo variant of the procedure, and both variants get the same
            // parameters.
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> rt = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // The procedure is expected to return exactly two tables: the page rows, then the
            // total count. Any other shape, or an empty first table, yields a page with zero
            // counts and no data set.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return rt;
            }

            List<RaldalinExtractStock> list = new List<RaldalinExtractStock>();
            foreach (var item in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
                // Each row is read as RaldalinUploadExtractStock and copied into
                // RaldalinExtractStock, with the source row kept as JSON in OriginalInfo. ShopId
                // comes from the request rather than the row.
                RaldalinExtractStock current = item.Copy<RaldalinExtractStock>();

                current.OriginalInfo = item.GetJsonByObj();
                current.ShopId = param.shopId;
                list.Add(current);
            }

            rt.data = list;
            // The total is the first cell of the second table, with 0 as the fallback given to
            // ToInt32IfNull, and the page count is derived from it and the page size.
            rt.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            rt.pageCount = pageHelper.getPageCount(rt.rowCount, rt.pageSize);
            return rt;
        }

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            #region 准备新增SQL
            // Warehouses with an empty id are skipped; warehouseCode, when present, is an exact
            // match on stkid.
            string sqlWhere = " A.stkid<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(warehouseCode))
            {
                sqlWhere += " and (A.stkid = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;

            // The left join keeps warehouses with no mapping for this shop and returns empty
            // strings for their shop-side id, code and name.
            var sqlcmd = @"
                            SELECT
                            a.stkid warehouseId,
                            a.stkid warehouseCode,
                            a.name_stk warehouseName,
                            isnull( b.EcShopStorageId, '' ) ecWarehouseId,
                            isnull( b.EcShopStorageNo, '' ) ecWarehouseCode,
                            isnull( b.EcShopStorageName, '' ) ecWarehouseName 
                            FROM
                            t_bp_defstk a
                           LEFT JOIN raldalin_sys_data..RaldalinStorageRelations B ON A.stkid=B.ErpStorageID   AND shopID='" + query.shopId.ToString() + @"'
                           WHERE " + sqlWhere + @"  
                    ";
            #endregion
            // Pages are ordered by warehouse id.
            db.AddSelect("(" + sqlcmd + ")y", "y.warehouseId");

            int pageCount = 0;
            int rowCount = 0;
            var mlist = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount).ToEntitiyList<ErpWarehouseInfo>();

            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = mlist,
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
