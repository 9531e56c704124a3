/*
 * Reads stock rows and warehouse codes from the ERP database for upload. GetExtractStockCan runs a
 * stored procedure that returns one page of stock rows and a total count, and wraps each row with
 * its shop ID and a JSON copy of the source row. GetWarehousePageList builds warehouses from the
 * distinct stocktype values of MS_STOCK and pages them through the db helper.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.Macola.Base
{
    /// <summary>
    /// 框架版，
    /// 接口POP跨仓库，
    /// 品牌仓，
    /// 加盟商不区分
    /// </summary>
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Macola目前只支持品牌级
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string ProductId = null;
            // A missing ErpProductNo stays null and is passed to the procedure that way.
            param.dicWhere.TryGetValue("ErpProductNo", out ProductId);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ProductId);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // isRedo picks the _redo variant of the procedure, called with the same parameters.
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> pageResult
                  = new PageResult<List<RaldalinExtractStock>>()
                  {
                      pageSize = param.pageSize,
                      pageCount = 0,
                      rowCount = 0
                  };
            // The procedure must return exactly two tables, the page rows and a one-cell total
            // count; any other shape gives the empty result with zero counts.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2)
            {
                return pageResult;
            }

            if (ds.Tables[0].Rows.Count == 0)
            {
                return pageResult;
            }



            var list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            var listResult = new List<RaldalinExtractStock>();
            foreach (var item in list)
            {
                // Each row is copied into the upload type and also kept whole as JSON in
                // OriginalInfo.
                var record = item.Copy<RaldalinExtractStock>();
                record.OriginalInfo = item.GetJsonByObj();
                record.ShopId = param.shopId;
                listResult.Add(record);
            }
            pageResult.data = listResult;
            // rowCount is the total over all pages, read from the second table, and pageCount is
            // derived from it with the page size.
            pageResult.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            pageResult.pageCount = pageHelper.getPageCount(pageResult.rowCount, pageResult.pageSize);
            return pageResult;
        }

        /// <summary>
        /// 仓库列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Empty stocktype values are excluded.
            string strwhere = " A.stocktype<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                // A warehouseCode filter is an exact match on stocktype, passed as a parameter.
                strwhere += " and (A.stocktype = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;

            // There is no separate warehouse table here: each distinct stocktype becomes one
            // warehouse and serves as its ID, code and name, with empty ec fields.
            string sql = $@"
                            SELECT
                            a.stocktype warehouseId,
                            a.stocktype warehouseCode,
                            a.stocktype warehouseName,
                            '' ecWarehouseId,
                            '' ecWarehouseCode,
                            '' ecWarehouseName 
                            FROM
                            (select distinct stocktype from dbo.MS_STOCK) a                         
                           WHERE {strwhere}  
                    ";
            // Paging is keyed on warehouseId, which is the stocktype itself.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            var list = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpWarehouseInfo>>() { data = list.ToEntitiyList<ErpWarehouseInfo>(), pageCount = pageCount, rowCount = rowCount, pageSize = query.pageSize };

        }

    }
}
