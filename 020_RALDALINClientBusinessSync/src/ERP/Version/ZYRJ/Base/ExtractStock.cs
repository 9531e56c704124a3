/*
 * Reads ERP stock and warehouse data for a shop. Stock comes from a stored procedure, or its redo
 * variant, that returns a page of rows plus a total count. Each row is copied into a platform
 * stock record carrying its original JSON and the shop id. Warehouses are the distinct storage
 * values in dbo.ProductStock, paged through the db helper and optionally filtered to one code.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

using System.Data;
using RALDALIN.Client.Model.APIResult;
namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYRJ.Base
{
    /// <summary>
    /// 提取原始库存
    /// </summary>
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Database name resolved from the first call's shopId and reused by later calls on this
        /// instance, even if they name another shop.
        /// </summary>
        private string _dbName;
        /// <summary>
        /// 提取客户端库存
        /// </summary>
        /// <param name="db">数据库链接</param>
        /// <param name="param">查询条件</param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = MyDBHelper.DataBaseHelper.GetFullDbName(param.shopId.ToString());
            }

            string ErpProductNo = null;
            // If ErpProductNo is missing from dicWhere it stays null and is passed to the
            // procedure as null.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);

            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            // The isRedo flag selects the _redo variant of the stock procedure.
            DataSet idt = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");

            PageResult<List<RaldalinExtractStock>> res = new PageResult<List<RaldalinExtractStock>>() { pageSize = param.pageSize, pageCount = 0, rowCount = 0 };


            // Anything other than exactly two result tables, or an empty first table, returns the
            // empty defaults with zero rows and pages.
            if (idt == null || idt.Tables == null || idt.Tables.Count != 2 || idt.Tables[0].Rows.Count == 0)
            {
                return res;
            }
            var list = idt.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            List<RaldalinExtractStock> skuList = new List<RaldalinExtractStock>();
            foreach (var item in list)
            {
                var tempitem = item.Copy<RaldalinExtractStock>();
                // OriginalInfo keeps the JSON of the source row alongside the copied fields.
                tempitem.OriginalInfo = item.GetJsonByObj();
                tempitem.ShopId = param.shopId;
                skuList.Add(tempitem);
            }

            res.data = skuList;
            // The first cell of table 1 is the total row count across all pages, not the size of
            // this page.
            res.rowCount = idt.Tables[1].Rows[0][0].ToInt32IfNull(0);

            res.pageCount = pageHelper.getPageCount(res.rowCount, res.pageSize);

            return res;
        }

        #region 仓库

        /// <summary>
        /// 根据仓库编码获取仓库列表信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Blank storage values are skipped.
            string warehouseWhere = " A.Storage<>'' ";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                warehouseWhere += " and (a.Storage = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;

            // DISTINCT collapses stock rows to one per storage value. The id, code and name all
            // take that value, and the ec fields are empty strings.
            var queryProSql = $@"
                     SELECT DISTINCT a.Storage warehouseId,a.Storage  warehouseCode,a.Storage warehouseName, 
                     '' as ecWarehouseId,'' as ecWarehouseCode,'' as ecWarehouseName 
                     from dbo.ProductStock a  with(nolock)
                     WHERE {warehouseWhere}  
                    ";
            // The page size set above applies when GetResultToTable fetches the requested page.
            db.AddSelect("(" + queryProSql + ")y", "y.warehouseId");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        #endregion


    }
}
