/*
 * Reads ERP stock for extraction and lists ERP warehouses, both as pages. GetExtractStockCan calls
 * a stock procedure in raldalin_sys_data and copies each row into a RaldalinExtractStock that also
 * keeps the row as JSON. It takes the total from a second result table. GetWarehousePageList
 * builds a query over the ck table and lets the database helper page it.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.SDK;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    public partial class ExtractStock :IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            String ErpProductNo = null;
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            // The optional ErpProductNo filter and the per-shop ERP database name are passed to
            // the procedure with the paging values, and isRedo selects the _redo variant.
            var dbName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");

            db.AddInParam("dbName", dbName);//dbName
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            DataSet ds = db.GetDataSetByProc(param.isRedo == true ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> pager = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // Anything other than exactly two result tables, or an empty first table, yields an
            // empty page with zero counts.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return pager;
            }
            var dt = ds.Tables[0];
            List<RaldalinExtractStock> demos = new List<RaldalinExtractStock>();
            List<RaldalinUploadExtractStock> EpkStocks = dt.ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var item in EpkStocks)
            {
                var nItem = item.Copy<RaldalinExtractStock>();
                nItem.OriginalInfo = item.GetJsonByObj();
                nItem.ShopId = param.shopId;
                demos.Add(nItem);
            }

            #region 处理总计数和总页数
            pager.data = demos;
            // rowCount is the first cell of the second table, and pageHelper turns it and pageSize
            // into pageCount.
            pager.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            pager.pageCount = pageHelper.getPageCount(pager.rowCount, pager.pageSize);
            #endregion
            return pager;
        }
        /// <summary>
        /// 获取仓库分页数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string whereSql = " 1=1 ";
            // A null warehouseCode becomes an empty string, which adds no filter. A non-empty code
            // is bound as the @warehouseCode parameter.
            string warehouseCode = (query.dicWhere["warehouseCode"]).ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whereSql += " and (a.ckbh = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            // ckbh fills both warehouseId and warehouseCode, and the three ec columns are always
            // empty strings.
            string mainSql = @"                        
                        SELECT a.ckbh warehouseId ,a.ckbh warehouseCode,a.ckmc warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
                        from ck a 
                        WHERE " + whereSql;

            // The query is wrapped as derived table y and handed to the paging helper together
            // with y.warehouseId, after PageSize has been set.
            db.AddSelect("(" + mainSql + ")y", "y.warehouseId");
            int rowCount, pageCount;
            // rowCount and pageCount come back as out values and are copied into the result
            // unchanged.
            var dtResult = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dtResult.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
