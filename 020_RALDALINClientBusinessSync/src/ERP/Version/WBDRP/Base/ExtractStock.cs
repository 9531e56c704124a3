/*
 * Reads ERP stock and warehouse data for a shop. GetExtractStockCan pages stock rows from a stored
 * procedure and wraps each as a RaldalinExtractStock, keeping its source row as JSON.
 * GetWarehousePageList pages the ERP warehouse table joined to the shop's EC warehouse mappings,
 * using the IDataBase paging helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.WBDRP.Base
{
    public class ExtractStock : IExtractStock
    {

        /// <summary>
        /// Filters by the optional ErpProductNo and calls the _redo procedure instead when isRedo
        /// is set.
        /// </summary>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo = null;
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            string dbName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            System.Data.DataSet ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // Anything other than exactly two tables, or an empty first table, yields zero counts
            // and no data. When rows exist, the second table's first cell supplies the total row
            // count.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0) return result;
            List<RaldalinExtractStock> list = new List<RaldalinExtractStock>();
            foreach (RaldalinUploadExtractStock up in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
                RaldalinExtractStock item = up.Copy();
                item.OriginalInfo = up.GetJsonByObj();
                item.ShopId = param.shopId;
                list.Add(item);
            }
            result.data = list;
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// 取仓库列表
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="query">查询参数</param>
        /// <returns>仓库表的所有字段信息</returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses with an empty code are always excluded. A non-empty warehouseCode adds an
            // exact-match filter, passed as a parameter.
            string whereString = " A.code<>'' ";//去掉内置仓
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whereString += " and (A.code = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;

            // The left join keeps warehouses that have no mapping for this shop and returns empty
            // strings for their EC fields. The shop ID is written into the SQL text itself.
            string sql = @"     select 
                        a.id warehouseId,
                        a.code warehouseCode,
                        a.name warehouseName,
                        ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                        ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                        ISNULL(B.EcShopStorageName,'') ecWarehouseName
                        from warehouse a with (nolock)
                        LEFT JOIN raldalin_sys_data..RaldalinStorageRelations B ON A.id=B.ErpStorageID   AND shopID='" + query.shopId + @"'
                          WHERE " + whereString + @"  
                    ";
            // The query is wrapped as derived table y and registered together with y.warehouseId.
            // PageSize has to be set before GetResultToTable returns the requested page along with
            // its row and page counts.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");

            int rowCount = 0;
            int pageCount = 0;
            System.Data.DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }
    }
}
