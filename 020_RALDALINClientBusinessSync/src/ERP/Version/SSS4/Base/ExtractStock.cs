/*
 * Reads stock data for upload and lists ERP warehouses, both a page at a time. GetExtractStockCan
 * calls a stock procedure against the shop's ERP database. It turns each row of the first table
 * into a RaldalinExtractStock with the shop id and a JSON copy of the source row, and takes the
 * total from the second table. GetWarehousePageList builds a query on d_Stock and pages it through
 * AddSelect and GetResultToTable.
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


namespace RALDALIN.Client.Business.Sync.ERP.Version.SSS4.Base
{
    /// <summary>
    /// 查询所有需抽取的商品库存
    /// raldalin_sys_data库        RALDALIN_Extract_StockList    
    /// </summary>
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// 抽取商品库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string erpProductNos = null;
            // ErpProductNo is optional, and when the key is absent the procedure receives null.
            param.dicWhere.TryGetValue("ErpProductNo", out erpProductNos);
            string dbName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");

            db.AddInParam("dbname", dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", erpProductNos);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // isRedo picks the _redo variant of the stock procedure, which gets the same
            // parameters.
            var retSet = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");

            var result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            // Anything other than exactly two tables, or an empty first table, returns the empty
            // page with both counts at 0.
            if (retSet == null || retSet.Tables == null || retSet.Tables.Count != 2 || retSet.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinExtractStock> list = new List<RaldalinExtractStock>();

            var dt = retSet.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();

            foreach (var item in dt)
            {
                var entry = item.Copy<RaldalinExtractStock>();
                // OriginalInfo holds the source row as JSON, while ShopId is set on the copy only.
                entry.OriginalInfo = item.GetJsonByObj();
                entry.ShopId = param.shopId;
                list.Add(entry);
            }

            result.data = list;
            // The first cell of the second table is the total row count, and pageHelper derives
            // pageCount from it and pageSize.
            result.rowCount = retSet.Tables[1].Rows[0][0].ToInt32IfNull();
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }



        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {

            // Excludes rows whose parid is '0' and rows with deleted set. The optional code filter
            // is an exact match on personCode.
            string where = " parid<>'0' AND  deleted=0 ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                where += " and (A.personCode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            string sql = @"
                                SELECT 
                                A.ID AS  warehouseId,
                                A.personCode AS warehouseCode,
                                A.FullName AS warehouseName,
                                '' ecWarehouseId,
                                '' ecWarehouseCode,
                                '' ecWarehouseName
                                FROM dbo.d_Stock A (NOLOCK) 
                                 WHERE " + where + @"                            
                            ";
            // y.warehouseId is the paging key, and the ec columns come back as empty strings.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            int rowCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);


            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }




    }
}
