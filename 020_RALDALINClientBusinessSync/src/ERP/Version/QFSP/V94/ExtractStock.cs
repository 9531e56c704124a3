/*
 * Produces paged stock data for one shop. GetExtractStockCan reads stock rows and a total from a
 * stored procedure and wraps each row with its JSON and shop ID, while GetWarehousePageList pages
 * the ERP warehouse list with any shop warehouse mapping attached.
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
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFSP.V94
{
    public class ExtractStock : IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {

            string productno = null;
            // ErpProductNo is optional; when absent, null is passed, and isRedo picks the _redo
            // procedure.
            param.dicWhere.TryGetValue("ErpProductNo", out productno);

            db.AddInParam("shopId", param.shopId);
            db.AddInParam("ErpProductNo", productno);
            db.AddInParam("pageIndex", param.pageIndex);
            db.AddInParam("pageSize", param.pageSize);
            var ds = db.GetDataSetByProc(param.isRedo ? "RALDALIN_Extract_StockList_redo" : "RALDALIN_Extract_StockList");
            var result = new PageResult<List<RaldalinExtractStock>>
            {
                pageSize = param.pageSize,
                pageCount = 0,
                rowCount = 0,
            };
            // Anything other than exactly two tables, or an empty first table, returns the empty
            // page with zero counts.
            if (ds?.Tables == null || ds.Tables.Count != 2 || ds.Tables[0].Rows.Count == 0)
            {
                return result;
            }

            List<RaldalinExtractStock> _data = new List<RaldalinExtractStock>();
            var list = ds.Tables[0].ToEntitiyList<RaldalinUploadExtractStock>();
            var minDate = DateTime.Parse("1900-01-01");
            foreach (var item in list)
            {
                // A value that ToDateTimeIfNullOrEmpty resolves to 1900-01-01, the default passed
                // in, is set to "" before the copy and the JSON are made.
                if (item.OutFactoryDate.ToDateTimeIfNullOrEmpty(minDate) == minDate)
                {
                    item.OutFactoryDate = "";
                }

                var item_0 = item.Copy<RaldalinExtractStock>();
                item_0.OriginalInfo = item.GetJsonByObj();
                item_0.ShopId = param.shopId;
                _data.Add(item_0);

            }

            result.data = _data;
            // The total comes from the second table's first cell, and pageCount is derived from it
            // and pageSize.
            result.rowCount = ds.Tables[1].Rows[0][0].ToInt32IfNull(0);
            result.pageCount = pageHelper.getPageCount(result.rowCount, result.pageSize);

            return result;
        }
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            // Warehouses with an empty UserCode are never listed; warehouseCode must exist in
            // dicWhere and, when given, must match exactly.
            string storageSql = " A.UserCode<>'' ";
            var storages = query.dicWhere["warehouseCode"].ToStringIfNull();
            if (!string.IsNullOrEmpty(storages))
            {
                storageSql += " and (A.UserCode = @warehouseCode)";
                db.AddInParam("warehouseCode", storages);
            }
            db.PageSize = query.pageSize;

            // The left join keeps unmapped warehouses, with ec fields as '', and joins only
            // mappings whose shopID equals this shop.
            var mainSql = $@"
                            select 
                            Rec warehouseId,
                            UserCode warehouseCode,
                            FullName  warehouseName ,
                            ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                            ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                            ISNULL(B.EcShopStorageName,'') ecWarehouseName
                            from stock A
                            LEFT JOIN RaldalinStorageRelations B ON A.Rec=B.ErpStorageID AND shopID='{query.shopId.ToString()}'

                          WHERE {storageSql}  
                    ";
            // The query is paged as derived table y, with y.warehouseId given to AddSelect.
            db.AddSelect($"({mainSql})y", "y.warehouseId");
            int rowCount, pageCount;
            var table = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = table.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
