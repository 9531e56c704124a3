/*
 * Reads stock and warehouse data from the ERP. The stock query calls a stored procedure and
 * expects one table of stock rows and one with the total count. It copies each row into a
 * RaldalinExtractStock that carries the shop id and the source row as JSON. The warehouse query
 * wraps a SELECT on t_bd_branch_info and hands it to the database object's paging helpers, which
 * return the page and its counts.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using System.Collections.Generic;
using cus = RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.MethodResult;
using System.Data;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SiXun.Base
{
    public class ExtractStock : cus.IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string erpNO = null;
            // The ErpProductNo filter is optional; it stays null when the caller gives none.
            param.dicWhere.TryGetValue("ErpProductNo", out erpNO);
            string dbName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");
            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", erpNO);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // isRedo chooses the _redo variant of the stock procedure.
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };
            // Anything other than exactly two tables, or no stock rows, gives an empty result with
            // data null and counts 0.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0) return result;
            var upExStockList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            List<RaldalinExtractStock> stockList = new List<RaldalinExtractStock>();
            foreach (var item in upExStockList)
            {
                var stock = item.Copy<RaldalinExtractStock>();
                stock.OriginalInfo = item.GetJsonByObj();
                stock.ShopId = param.shopId;
                stockList.Add(stock);
            }
            result.data = stockList;
            // The total comes from the first cell of the second table, and pageHelper turns it
            // into a page count.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        /// <summary>
        /// 获取仓库分页列表
        /// </summary>
        /// <param name="db">db</param>
        /// <param name="query">参数</param>
        /// <returns>仓库分页列表</returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // PageSize must be set before GetResultToTable runs, since that call does the paging.
            db.PageSize = query.pageSize;
            // branch_no serves as both the warehouse id and the code, and the ec columns are
            // always empty strings.
            string flied = @"
                            SELECT 
                            branch_no AS  warehouseId,
                            branch_no AS warehouseCode,
                            branch_name AS warehouseName,
                            '' ecWarehouseId,
                            '' ecWarehouseCode,
                            '' ecWarehouseName
                            FROM t_bd_branch_info (NOLOCK)                            
                    ";
            // The query is wrapped as derived table y so the paging helper can run over it, with
            // y.warehouseId given as its column argument.
            db.AddSelect("(" + flied + ")y", "y.warehouseId");
            int rowCount;
            int pageCount;
            // The row count and page count come back through the out parameters, not through the
            // table.
            var result = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = result.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
