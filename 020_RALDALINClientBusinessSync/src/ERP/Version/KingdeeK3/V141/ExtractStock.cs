/*
 * Reads stock and warehouse data from a Kingdee K3 database for one shop, one page at a time.
 * Stock rows come from a stored procedure that returns the page in one table and the total count
 * in another. Warehouses come from an inline query that the db object pages. The database name is
 * looked up once per instance and then reused.
 */
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeK3.V141
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Set on the first stock call from that call's shopId; later calls keep it unchanged.
        /// </summary>
        private string _dbName;

        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            #region 获取数据库信息
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = DataBaseHelper.GetFullDbName(param.shopId.ToString());
            }// 获取数据库信息
            #endregion
            string ErpProductNo = null;
            // A missing key leaves ErpProductNo null, and null is still passed to the procedure.
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);
            db.AddInParam("dbname", _dbName);//数据库名称
            db.AddInParam("shopId", param.shopId);//店铺ID
            db.AddInParam("ErpProductNo", ErpProductNo);//ERP货号
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            // Redo runs call the _redo procedure with the same parameters.
            DataSet ds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");
            var result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // Anything other than exactly two tables, or an empty first table, returns zero counts
            // and no data.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            var list = new List<RaldalinExtractStock>();
            // Each row is mapped to the upload shape first, so the JSON stored in OriginalInfo
            // keeps the row as it was read.
            var uploadExtractStocks = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var uploadExtractStock in uploadExtractStocks)
            {
                var item = uploadExtractStock.Copy<RaldalinExtractStock>();// 将值copy到返回结果集合中
                item.OriginalInfo = uploadExtractStock.GetJsonByObj(); //添加原始信息

                item.ShopId = param.shopId;
                list.Add(item);

            }
            result.data = list;
            // The first cell of the second table holds the total; a null there gives 0.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);//总记录数
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }


        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses with an empty FNumber are always left out, and the code filter is added
            // on top of that.
            string where = " A.FNumber<>'' ";

            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(warehouseCode))
            {
                where = where + " and (a.FNumber = @warehouseCode)";
                // The code is passed as a parameter and not joined into the SQL text.
                db.AddInParam("warehouseCode", warehouseCode);
            }

            // The page size must be set before GetResultToTable, which does the paging.
            db.PageSize = query.pageSize;//设置每页大小
            db.AddInParam("shopId", query.shopId);

            // The LEFT JOIN keeps warehouses that have no mapping for this shop, and ISNULL gives
            // them empty strings for the EC fields.
            string strSql = @"
                            SELECT 
                            a.FItemID warehouseId,
                            a.FNumber warehouseCode,
                            a.FName warehouseName,
                            ISNULL(b.EcShopStorageID, '') AS ecWarehouseId,
                            ISNULL(b.EcShopStorageNo, '') AS ecWarehouseCode,
                            ISNULL(b.EcShopStorageName, '') AS ecWarehouseName
                            FROM dbo.t_Stock a WITH (NOLOCK)
                            LEFT JOIN raldalin_sys_data..RaldalinStorageRelations b WITH (NOLOCK)
                            ON a.FItemID = b.ErpStorageID and b.shopID=@shopId
                    WHERE " + where + @"  
                    ";

            // The query is wrapped as derived table y and y.warehouseId is handed to the db object
            // with it.
            db.AddSelect("(" + strSql + ")y", "y.warehouseId");

            int rowCount;
            int pageCount;
            var dataTable = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var result = new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dataTable.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return result;
        }
    }
}
