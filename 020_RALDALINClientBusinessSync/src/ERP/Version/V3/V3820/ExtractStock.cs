/*
 * Returns a paged list of ERP warehouses for one shop, with any shop storage mapping attached.
 * Warehouses with an empty UserCode are excluded. The required dicWhere key warehouseCode, when
 * non-empty, narrows the list to an exact code match bound as a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3820
{
    public class ExtractStock : A8.Base.ExtractStock
    {
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string strWhere = " A.UserCode<>'' ";
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                strWhere += " and (A.UserCode = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;
            // The mapping join matches on Kid, while the returned warehouseId is typeId. Unmapped
            // warehouses keep empty ecWarehouse fields, and the shop id is formatted into the text
            // rather than bound.
            string strSql = @"
                            select
                            a.typeId warehouseId,
                            a.UserCode warehouseCode,
                            a.FullName warehouseName,
                            ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                            ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                            ISNULL(B.EcShopStorageName,'') ecWarehouseName
                            from Stock a
                            LEFT JOIN RaldalinStorageRelations B ON A.Kid=B.ErpStorageID   AND shopID='" + query.shopId.ToString() + @"'
                          WHERE " + strWhere + @"  
                    ";
            // Paging orders by warehouseId.
            db.AddSelect("(" + strSql + ")y", "y.warehouseId");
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
    }
}
