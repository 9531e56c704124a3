/*
 * Reads ERP data for a shop through IDataBase. Available stock comes from a stored procedure and
 * is turned into upload records, each of which keeps its source row as JSON. Warehouses are paged
 * from the ERP Warehouse table, left-joined to the shop's stored warehouse mappings.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YYU8.V101
{
    /// <summary>
    /// 数据提取 
    /// </summary>
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// The database name is resolved on the first GetExtractStockCan call from that call's
        /// shopId, and this instance reuses it afterwards.
        /// </summary>
        private string _dbName;
        #region 自定义存储
        /// <summary>
        /// 可用库存量提取数据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            if (string.IsNullOrEmpty(_dbName)) _dbName = Business.Sync.MyDBHelper.DataBaseHelper.GetFullDbName(param.shopId.ToString());
            param.dicWhere.TryGetValue("ErpProductNo", out var ERPNO);
            db.AddInParam("dbname", _dbName);//传数据库名
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ERPNO);
            // isRedo chooses the redo procedure. Both procedures receive the same dbname, shopId
            // and ErpProductNo inputs, and ErpProductNo stays at its default when dicWhere lacks
            // the key.
            DataSet ds = db.GetDataSetByProc(param.isRedo
                ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo"
                : "raldalin_sys_data..RALDALIN_Extract_StockList");
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            if (ds == null || ds.Tables == null || ds.Tables[0].Rows.Count == 0) return result;
            List<RaldalinExtractStock> list = new List<RaldalinExtractStock>();
            var ulist = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            // Dates that convert to 1900-01-01, or fall back to it, are set to empty strings
            // before the copy.
            DateTime checkTime = DateTime.Parse("1900-01-01");
            foreach (var u in ulist)
            {
                if (u.OutFactoryDate.ToDateTimeIfNullOrEmpty(checkTime) == checkTime) u.OutFactoryDate = "";
                if (u.UsefulEndDate.ToDateTimeIfNullOrEmpty(checkTime) == checkTime) u.UsefulEndDate = "";
                var st = u.Copy<RaldalinExtractStock>();
                // OriginalInfo keeps the full source row as JSON alongside the copied fields.
                st.OriginalInfo = u.GetJsonByObj();
                st.ShopId = param.shopId;
                list.Add(st);
            }

            // Every row comes back as a single page whatever pageIndex is: pageCount is 1 and
            // rowCount is the list size.
            result.data = list;
            result.rowCount = list.Count;
            result.pageCount = 1;
            return result;
        }
        #endregion 

        #region 基础档案
        /// <summary>
        /// 获取仓库列表
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses with a blank code are always left out. A non-empty warehouseCode adds an
            // exact match, bound as a parameter.
            string str_where = " A.cWhCode<>'' ";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull();
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                str_where += " and (A.cWhCode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;


            // The LEFT JOIN keeps warehouses that have no mapping for this shop, and their ec
            // fields come back as empty strings.
            string sql = @"
                            SELECT 
                            A.cWhCode warehouseId,
                            A.cWhCode warehouseCode,
                            A.cWhName warehouseName,
                            ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                            ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                            ISNULL(B.EcShopStorageName,'') ecWarehouseName
                            FROM Warehouse A WITH (NOLOCK)
                           LEFT JOIN raldalin_sys_data..RaldalinStorageRelations B ON A.cWhCode=B.ErpStorageID   AND shopID='" + query.shopId + @"'
                          WHERE " + str_where + @"  
                    ";
            // The query is wrapped as the derived table y and paged by the db helper, with
            // y.warehouseId passed as its key column. The helper returns the page along with the
            // total row and page counts.
            db.AddSelect($"({sql})y", "y.warehouseId");
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            PageResult<List<ErpWarehouseInfo>> result = new PageResult<List<ErpWarehouseInfo>>();

            result.data = dt.ToEntitiyList<ErpWarehouseInfo>();
            result.pageCount = pageCount;
            result.rowCount = rowCount;
            result.pageSize = query.pageSize;
            return result;
        }
        #endregion
    }


}
