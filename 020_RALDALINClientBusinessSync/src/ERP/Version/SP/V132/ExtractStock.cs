/*
 * Provides paged stock and warehouse data from the ERP database for extraction. GetExtractStockCan
 * runs a stored procedure and maps its rows into stock records tagged with the shop id.
 * GetWarehousePageList pages through warehouses joined to any storage mapping for the shop.
 */
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SP.V132
{
    public class ExtractStock : Interface.IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            string erpProductNo = null;
            // TryGetValue leaves erpProductNo null when the key is absent, and that null is passed
            // on as the parameter.
            param.dicWhere.TryGetValue("ErpProductNo", out erpProductNo);


            db.AddInParam("ErpProductNo", erpProductNo);
            
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            db.AddInParam("shopId", param.shopId);
            // isRedo selects the redo procedure; both procedures receive the same four parameters.
            System.Data.DataSet ds = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_ExtractStockList");
            PageResult<List<RaldalinExtractStock>> result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };
            // The procedure must return exactly two tables, page rows first and the total count
            // second. Otherwise, or when there are no rows, the result keeps zero counts and data
            // is left unset.
            if (ds == null || ds.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }
            List<RaldalinExtractStock> list = new List<RaldalinExtractStock>();


            foreach (var obj in ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>())
            {
                // Each row is copied into a stock record, and OriginalInfo keeps the whole source
                // row as JSON.
                var RaldalinExtractStock = obj.Copy<RaldalinExtractStock>();
                RaldalinExtractStock.OriginalInfo = obj.GetJsonByObj();
                RaldalinExtractStock.ShopId = param.shopId;
                list.Add(RaldalinExtractStock);
            }
            result.data = list;

            // The total is read from the first cell of the second table; a value that is not
            // numeric gives 0.
            result.rowCount = ds.Tables[1].Rows[0][0].ToString().ToInt32IfNull(0); //总数量

            // The page count is derived from the total and the requested page size rather than
            // taken from the procedure.
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        #region ERP增量数据提取

        /// <summary>
        /// 仓储分页信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses without a user code are always excluded; a warehouseCode adds an exact
            // match on that code.
            string sqlWhere = " A.kusercode<>'' ";
            
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(warehouseCode))
            {
                sqlWhere += " and (A.kusercode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;

            // The left join keeps warehouses with no storage mapping for the shop, filling the
            // shop fields with empty strings.
            string sqlSkus = @"
                        select 
                        krec warehouseId,
                        kusercode warehouseCode,
                        kfullname warehouseName,
                        ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                        ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                        ISNULL(B.EcShopStorageName,'') ecWarehouseName
                        from stock A
                        LEFT JOIN RaldalinStorageRelations B ON A.krec=B.ErpStorageID AND shopID='" + query.shopId.ToString() + @"'
                        WHERE " + sqlWhere + @"  
                    ";

            // Paging is keyed on warehouseId, and GetResultToTable reports the row and page totals
            // through its out parameters.
            db.AddSelect("(" + sqlSkus + ")y", "y.warehouseId");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>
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
