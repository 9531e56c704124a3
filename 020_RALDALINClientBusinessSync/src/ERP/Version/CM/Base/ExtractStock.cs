/*
 * Pulls pageable data from the ERP database for sync: stock rows for a shop, and ERP warehouses
 * together with their mapped shop storages. Stock rows come from a stored procedure that must
 * return exactly two tables, the page of rows and then the total count. Warehouses come from an
 * inline query that the database helper pages. Both methods add their query parameters to the same
 * db object before running the query that uses them.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.Base
{
    public class ExtractStock : Interface.IExtractStock
    {

        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
            #region 查询条件构造

            string ErpProductNo = "";//货品
            param.dicWhere.TryGetValue("ErpProductNo", out ErpProductNo);

            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", ErpProductNo);//货品编号

            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);

            #endregion 查询条件构造
            // The redo procedure is chosen when param.isRedo is set; both procedures get the same
            // shopId, product number and paging parameters.
            var dataSet = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");

            var result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0
            };

            // Any result other than exactly two tables, or a first table with no rows, gives an
            // empty page with rowCount and pageCount left at 0.
            if (dataSet == null || dataSet.Tables == null || dataSet.Tables.Count != 2 || dataSet.Tables[0].Rows.Count == 0)
                return result;

            List<RaldalinExtractStock> data = new List<RaldalinExtractStock>();

            var erpdata = dataSet.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            foreach (var item in erpdata)
            {
                var obj = item.Copy<RaldalinExtractStock>();
                // The whole source row is kept as JSON in OriginalInfo, next to the copied fields.
                obj.OriginalInfo = item.GetJsonByObj();
                obj.ShopId = param.shopId;
                data.Add(obj);
            }
            result.data = data;
            // The total comes from the first cell of the second table and falls back to 0 when
            // that cell is null.
            result.rowCount = dataSet.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);
            return result;
        }

        public override PageResult<List<Model.LANMENEX.ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses with an empty UserCode are always excluded, and the code filter is only
            // added when a code is given.
            string sbSql = " A.UserCode<>'' ";
            //仓库编码
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                sbSql += " and (A.UserCode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.AddInParam("shopId", query.shopId.ToString());

            db.PageSize = query.pageSize;
            #region sql
            string sql = @"
                            select 
                            Rec warehouseId,
                            UserCode warehouseCode,
                            FullName  warehouseName ,
                            ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                            ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                            ISNULL(B.EcShopStorageName,'') ecWarehouseName
                            from stock A
                            LEFT JOIN RaldalinStorageRelations B ON A.Rec=B.ErpStorageID AND shopID=@shopId

                          WHERE " + sbSql + @"  
                    ";
            #endregion

            // The query is wrapped as the derived table y and passed to the paging helper together
            // with y.warehouseId.
            db.AddSelect("(" + sql + ")y", "y.warehouseId");

            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int page);
            var result = new PageResult<List<Model.LANMENEX.ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<Model.LANMENEX.ErpWarehouseInfo>(),
                pageCount = page,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return result;
        }
    }
}
