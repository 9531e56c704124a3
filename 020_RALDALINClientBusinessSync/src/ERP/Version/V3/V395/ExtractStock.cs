/*
 * Overrides the A8 base warehouse listing for this version with a paged query over the Stock
 * table. Each row carries the ERP warehouse id, code and name plus the shop-side warehouse it is
 * linked to, or empty strings when there is no link. The optional code filter is bound on db
 * before the SQL is wrapped for paging and GetResultToTable runs.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Collections.Generic;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class ExtractStock : ERP.Version.A8.Base.ExtractStock
    {
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            #region 全部的仓库列表
            // Warehouses with an empty UserCode never appear; a non-empty warehouseCode narrows
            // the list to that one exact code.
            string WheresoreNum = " A.UserCode<>'' ";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(warehouseCode))
            {
                WheresoreNum += " and (A.UserCode = @warehouseCode)";

                db.AddInParam("warehouseCode", warehouseCode);
            }
            db.PageSize = query.pageSize;

            // Relations are matched on Stock.Kid and on the shop id written into the text, while
            // warehouseId itself is taken from typeId.
            string sql = $@"
                            select
                            a.typeId warehouseId,
                            a.UserCode warehouseCode,
                            a.FullName warehouseName,
                            ISNULL(B.EcShopStorageID,'') ecWarehouseId,
                            ISNULL(B.EcShopStorageNo,'') ecWarehouseCode,
                            ISNULL(B.EcShopStorageName,'') ecWarehouseName
                            from Stock a
                            LEFT JOIN RaldalinStorageRelations B ON A.Kid=B.ErpStorageID   AND shopID='{ query.shopId.ToString() }'
                          WHERE { WheresoreNum }  
                    ";

            db.AddSelect($"({sql})y", "y.warehouseId");
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<ErpWarehouseInfo>>
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            #endregion
        }
    }
}
