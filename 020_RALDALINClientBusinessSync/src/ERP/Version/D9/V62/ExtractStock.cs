/*
 * Reads stock rows and warehouse records for one shop and returns them as paged results.
 * GetExtractStockCan fetches one page through a stored procedure and wraps each row as a
 * RaldalinExtractStock along with its serialized source row. GetWarehousePageList builds a SQL
 * query that joins ERP warehouses to their shop mappings, and leaves the paging to the database
 * helper.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    public class ExtractStock : IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo;
            // If the key is absent, ErpProductNo stays null and is passed to the procedure as
            // null.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // The chosen procedure must return two tables: stock rows first, then a table whose
            // first cell holds the total row count.
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");

            PageResult<List<RaldalinExtractStock>> page = new PageResult<List<RaldalinExtractStock>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };

            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return page;
            }

            List<RaldalinUploadExtractStock> list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            List<RaldalinExtractStock> stockList = new List<RaldalinExtractStock>();

            ///库存返回格式
            foreach (var item in list)
            {
                // Each row is copied into the result type. The original row is kept as JSON, and
                // ShopId is stamped from the query.
                RaldalinExtractStock entity = item.Copy<RaldalinExtractStock>();
                entity.OriginalInfo = item.GetJsonByObj();
                entity.ShopId = param.shopId;
                stockList.Add(entity);
            }
            page.data = stockList;
            page.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            page.pageCount = pageHelper.getPageCount(page.rowCount, page.pageSize);
            return page;

        }

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {

            // This base condition is always applied and excludes warehouses with an empty code.
            string whereStr = " A.WhsNO<>'' ";
            string wareCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            // The code filter is added as a parameter, and only when a non-empty code was given.
            if (!string.IsNullOrEmpty(wareCode))
            {
                whereStr += " and (A.WhsNO = @warehouseCode)";
                db.AddInParam("warehouseCode", wareCode);
            }
            db.PageSize = query.pageSize;
            // The LEFT JOIN keeps warehouses that have no mapping for this shop, and ISNULL turns
            // their ec columns into empty strings. NOLOCK reads without shared locks, so
            // uncommitted rows can appear.
            string sql = @"
                            SELECT 
                            A.WhsID AS  warehouseId,
                            A.WhsNO AS warehouseCode,
                            A.WhsName AS warehouseName,
                            ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                            ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                            ISNULL(B.EcShopStorageName,'') ecWarehouseName
                            FROM BD_Whs A  WITH (NOLOCK)
                            LEFT JOIN RaldalinStorageRelations B ON A.WhsID=B.ErpStorageID AND shopID='" + query.shopId.ToString() + @"'
                          WHERE " + whereStr + @"  
                    ";
            // The query is wrapped as a derived table aliased y and passed to AddSelect together
            // with y.warehouseId.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            int rowCount;
            int pageCount;
            // rowCount and pageCount come back from the helper as out values for the requested
            // pageIndex.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
