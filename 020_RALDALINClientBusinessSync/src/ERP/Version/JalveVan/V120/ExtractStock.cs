/*
 * Reads stock and warehouse data from the ERP database for sync. GetExtractStockCan pages sellable
 * stock through a stored procedure, blanks placeholder dates and wraps each row with its original
 * JSON and shop id. GetWarehousePageList builds a warehouse query against AA_Warehouse and lets
 * the database helper page it.
 */
using System;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JalveVan.V120
{
    public class ExtractStock : IExtractStock
    {
        #region 重写基类
        /// <summary>
        /// 获取可销售的商品库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ErpProductNo = null;
            // An absent ErpProductNo filter leaves null, which is passed to the procedure as is.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);

            string dbName = WebConfigHelper.GetappSettings(param.shopId.ToString(), "dbname");

            db.AddInParam("dbName", dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            string proc = "raldalin_sys_data..RALDALIN_Extract_StockList";

            if (param.isRedo)
            {
                proc = "raldalin_sys_data..RALDALIN_Extract_StockList_redo";
            }

            DataSet ds = db.GetDataSetByProc(proc);

            var resultPage = new PageResult<List<RaldalinExtractStock>> { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };

            // The procedure must return exactly two tables, rows then the total count; anything
            // else, or no rows, gives an empty page with pageCount 0.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return resultPage;
            }
            var result = new List<RaldalinExtractStock>();
            var retList = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            // Production and expiry dates that convert to 1900-01-01, whether stored as that value
            // or replaced by it as the fallback, are turned into empty strings.
            var defaultDate = DateTime.Parse("1900-01-01");
            foreach (var item in retList)
            {
                if (item.OutFactoryDate.ToDateTimeIfNullOrEmpty(defaultDate) == defaultDate)
                    item.OutFactoryDate = "";
                if (item.UsefulEndDate.ToDateTimeIfNullOrEmpty(defaultDate) == defaultDate)
                    item.UsefulEndDate = "";
                // The copy and the OriginalInfo JSON are both made after the date blanking, so
                // both carry the empty strings.
                var dmaWarehousing = item.Copy<RaldalinExtractStock>();
                dmaWarehousing.OriginalInfo = item.GetJsonByObj();
                dmaWarehousing.ShopId = param.shopId;
                result.Add(dmaWarehousing);
            }

            resultPage.data = result;
            // rowCount is the total across all pages from the second table, and the page count is
            // derived from it and pageSize.
            resultPage.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull();
            resultPage.pageCount = pageHelper.getPageCount(resultPage.rowCount, resultPage.pageSize);

            return resultPage;
        }

        /// <summary>
        /// 重写获取仓库分页列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // The condition starts as 1=1 so the optional code filter can be added with "and". The
            // code is bound as a parameter, not concatenated into the SQL.
            string selWhere = " 1=1 ";
            string warehouseCode = null;
            query.dicWhere.TryGetValue("warehouseCode", out warehouseCode);
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                selWhere += " and (a.code = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);//使用传过来的仓库
            }
            db.PageSize = query.pageSize;
            // The id is cast to varchar(50) to fill warehouseId as text, and the ec columns are
            // returned as empty strings.
            string sqlSelWarehouseCommand = @"                        
                        SELECT  CAST (a.id AS varchar(50)) warehouseId ,a.code warehouseCode,a.name warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
                        from AA_Warehouse a 
                        WHERE " + selWhere;
            // The query becomes derived table y and is passed to AddSelect with y.warehouseId.
            // GetResultToTable then returns the requested page and reports row and page counts
            // through its out parameters.
            db.AddSelect("(" + sqlSelWarehouseCommand + ")y", "y.warehouseId");
            int rowCount;
            int pageCount;
            DataTable dtResult = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dtResult.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        #endregion
    }
}
