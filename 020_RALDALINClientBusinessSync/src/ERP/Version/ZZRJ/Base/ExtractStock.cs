/*
 * Reads ERP stock rows for extraction and pages through the warehouse list. GetExtractStockCan
 * calls a stored procedure that returns one page of stock rows and a total count. It wraps each
 * row as a RaldalinExtractStock that carries the shop ID and the source row as JSON.
 * GetWarehousePageList selects the type 201 rows with a non-empty code from t_codes, can narrow
 * them to one code, and lets the database helper page the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Business.Sync.RALDALIN;
//收取EXTRACT_STOCK表的数据

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
    public class ExtractStock : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractStock
    {

        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string where;
            // The optional ErpProductNo filter is read from dicWhere and stays null if it is
            // absent.
            param.dicWhere.TryGetValue("ErpProductNo", out where);

            string ERPdbname = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");
            db.AddInParam("dbName", ERPdbname);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", where);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // isRedo selects the _redo procedure, and both procedures take the same parameters.
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            var pageResult = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // A result with anything other than exactly two tables, or with an empty first table,
            // yields an empty page with zero counts.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }
            List<RaldalinExtractStock> data = new List<RaldalinExtractStock>();
            var stocks = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var stock in stocks)
            {
                var stockIf = stock.Copy<RaldalinExtractStock>();
                // Each output row keeps its source row as JSON in OriginalInfo and is tagged with
                // the requested shop ID.
                stockIf.OriginalInfo = stock.GetJsonByObj();
                stockIf.ShopId = param.shopId;
                data.Add(stockIf);
            }

            pageResult.data = data;
            // The total row count is the first cell of the second table, and the page count is
            // computed from it and pageSize.
            pageResult.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            pageResult.pageCount = Infrastructure.pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);


            return pageResult;
        }
        /// <summary>
        /// 分页获取仓管通与基础档案的仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // The base condition leaves out warehouses that have an empty code.
            string strWhere1 = " A.code<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                // The warehouse code filter is passed as a parameter rather than written into the
                // SQL text.
                strWhere1 += " and (a.code = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);

            }
            db.PageSize = query.pageSize;
            //查询仓管通系统仓库表数据
                   string  sqlGjpWarehouse = @"
                      SELECT A.ID warehouseId ,a.code warehouseCode,a.name warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName  FROM dbo.t_codes a WHERE type=201  
                     AND " + strWhere1 + @"  
                    ";
            // The query is wrapped as the derived table y and handed to the paging helper together
            // with y.warehouseId; the ec warehouse columns it returns are always empty strings.
            db.AddSelect("(" + sqlGjpWarehouse + ")y", "y.warehouseId");
            int iTotalRecords, pageCount;
            // GetResultToTable returns the requested page and reports the total record count and
            // the page count through its out parameters.
            DataTable dt = db.GetResultToTable(query.pageIndex, out iTotalRecords, out pageCount);
            var result = new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = iTotalRecords,
                pageSize = query.pageSize
            };
            return result;
        }
     
    }
}
