/*
 * Pages stock rows for upload through a stored procedure and pages warehouses with their
 * e-commerce mapping through the select helper. GetExtractStockCan resolves the database name
 * once, calls the stock procedure, and turns each row into an upload entity holding its raw row as
 * JSON. GetWarehousePageList lists ERP warehouses left-joined to the shop's storage mapping.
 */
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV80
{
    public class ExtractStock : IExtractStock
    {
        /// <summary>
        /// Cached full database name; set on the first stock call and kept for the life of the
        /// instance.
        /// </summary>
        private string _dbName = null;
        /// <summary>
        /// 获取Erp可用库存列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            if (string.IsNullOrEmpty(_dbName))
            {
                _dbName = DataBaseHelper.GetFullDbName(param.shopId.ToString());
            }
            string _ErpProductNo = null;
            // When no product number is given the parameter is passed as null.
            param.dicWhere.TryGetValue("ErpProductNo", out _ErpProductNo);   //商品编码

            db.AddInParam("dbname", _dbName);
            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", _ErpProductNo);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            // isRedo picks the _redo variant of the stock procedure.
            DataSet xds = db.GetDataSetByProc(param.isRedo ? "raldalin_sys_data..RALDALIN_Extract_StockList_redo" : "raldalin_sys_data..RALDALIN_Extract_StockList");

            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>()
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            // Anything other than exactly two tables, or an empty first table, yields the
            // zero-count result with null data.
            if (xds == null || xds.Tables == null || xds.Tables.Count != 2 || xds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            var listEntity = new List<RaldalinExtractStock>();
            var list = xds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var item in list)
            {
                //转类型，一些默认字段处理
                var entity = item.Copy<RaldalinExtractStock>();
                entity.OriginalInfo = item.GetJsonByObj();
                entity.ShopId = param.shopId;
                listEntity.Add(entity);
            }
            result.data = listEntity;
            // A null count cell becomes 0.
            result.rowCount = xds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }
        /// <summary>
        /// 获取商品仓库分页列表
        /// </summary>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            var where = " A.FNumber<>'' ";
            // A blank warehouse code means no filter; otherwise one exact code is matched by
            // parameter.
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                where += " and (a.FNumber = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            // Binds the shop for the join, so only this shop's mappings are picked up.
            db.AddInParam("shopId", query.shopId);
            // The LEFT JOIN keeps warehouses that have no mapping; their e-commerce id, code and
            // name come back as empty strings.
            var sql = $@"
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
                    WHERE {where}  
                    ";
            // Pages are ordered by warehouse id.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");
            var tRes = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = tRes.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

    }
}
