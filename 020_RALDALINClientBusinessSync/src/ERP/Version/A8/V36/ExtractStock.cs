/*
 * Pages warehouses from Pub_Ktype that have a non-empty user code, optionally filtered to one
 * exact warehouseCode. The rows are ordered by warehouseId, and each page comes back with its row
 * and page counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V36
{
    public class ExtractStock : Base.ExtractStock
    {
        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string whereSql = " A.UserCode<>'' ";
            var warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull(); 
            // An empty or null warehouseCode applies no code filter; otherwise it is an exact
            // match bound as a parameter.
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                whereSql += string.Concat(" and (A.UserCode = @warehouseCode)");
                db.AddInParam("warehouseCode", warehouseCode);
            }

            db.PageSize = query.pageSize;
            string strDataSource = @"
                            select
                            a._id warehouseId,
                            a.UserCode warehouseCode,
                            a.FullName warehouseName
                            FROM Pub_Ktype a
                          WHERE " + whereSql + @"  
                    ";

            // warehouseId is the sort column for paging, so the page boundaries stay stable.
            db.AddSelect($"({strDataSource})y", "y.warehouseId");

            var table = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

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
