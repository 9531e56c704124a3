/*
 * Supplies TIGER stock and warehouse lists. GetExtractStockCan calls a stored procedure in the
 * system database, or its _redo variant when isRedo is set. It passes a per-shop database name
 * from configuration along with the shop, product number and page settings. It expects two result
 * sets back: the stock rows and a total count. GetWarehousePageList pages through ba_stock_info,
 * using the same derived-table paging as the other ERP queries.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Model.LANMENEX;
using QueryParam = RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.TIGER.Base
{
    public class ExtractStock : IExtractStock
    {

        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, QueryParam.ExtractQueryPageParam param)
        {
            string ErpProductID = null;
            // TryGetValue leaves ErpProductID null when the key is missing, and that null is
            // passed to the procedure.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductID);

            // The ERP database name is read from app settings, keyed by the shop id.
            string dbname = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");
            db.AddInParam("dbname", dbname);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductID);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // isRedo selects the _redo procedure. Both procedures live in the system database.
            var ds = db.GetDataSetByProc(param.isRedo ? ConStr.sysdb + "RALDALIN_Extract_StockList_redo" : ConStr.sysdb + "RALDALIN_Extract_StockList");
            var re = new PageResult<List<RaldalinExtractStock>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            // Anything other than exactly two result sets with rows in the first returns the empty
            // result, with counts 0 and data left unset.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return re;
            }

            var result = new List<RaldalinExtractStock>();

            foreach (var item in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
                // Each row is copied into the target type, and OriginalInfo keeps the source row
                // as JSON.
                var o = item.Copy< RaldalinExtractStock>();
                o.OriginalInfo = item.GetJsonByObj();
                o.ShopId = param.shopId;
                result.Add(o);
            }
            re.data = result;

            // The total row count is the first cell of the second result set, and the page count
            // is derived from it and the page size.
            re.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            re.pageCount = re.rowCount.getPageCount(re.pageSize);

            return re;
        }

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryParam.QueryPageParam query)
        {
            // Warehouses with an empty branch_no are excluded.
            string whrSql = " A.branch_no<>'' ";
            // The warehouseCode key must be present. A non-empty value is an exact match on
            // branch_no.
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whrSql += " and (A.branch_no = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;
            string strSql = $@"
                                 SELECT 
                                 branch_no AS  warehouseId,
                                 branch_no AS warehouseCode,
                                 branch_name AS warehouseName,
                                 '' ecWarehouseId,
                                 '' ecWarehouseCode,
                                 '' ecWarehouseName
			                     FROM dbo.ba_stock_info A (NOLOCK)
                                 WHERE {whrSql}                            
                            ";
            // Paging uses y.warehouseId as the key column.
            db.AddSelect("(" + strSql + ")y", "y.warehouseId");
            int pageCount;
            int rowCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out pageCount, out rowCount);
            return new PageResult<List<ErpWarehouseInfo>>() { data = dt.ToEntitiyList<ErpWarehouseInfo>(), pageCount = rowCount, rowCount = pageCount, pageSize = query.pageSize };

        }



    }
}
