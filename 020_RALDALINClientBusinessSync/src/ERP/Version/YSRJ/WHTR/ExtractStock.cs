/*
 * Supplies stock extraction for this ERP variant. Stock queries return an empty page. Warehouse
 * lookups page through the ck table, optionally filtered by one exact warehouse code, and map the
 * rows onto ErpWarehouseInfo.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.WHTR
{
    public class ExtractStock : IExtractStock
    {
        public override PageResult<List<RaldalinExtractStock>> GetExtractStockCan(IDataBase db, ExtractQueryPageParam param)
        {
           // Returns an empty page with no counts set, so this variant extracts no stock rows.
           return new PageResult<List<RaldalinExtractStock>>();
        }

        public override PageResult<List<ErpWarehouseInfo>> GetWarehousePageList(IDataBase db, QueryPageParam query)
        {
            string sWhere = " 1=1 ";
            // A null code becomes an empty string, which skips the filter and lists every
            // warehouse.
            string warehouseCode = query.dicWhere["warehouseCode"].ToStringIfNull("");//仓库编码
            if (!string.IsNullOrEmpty(warehouseCode))
            {
                sWhere = sWhere + " and (a.ckbh = @warehouseCode)";
                db.AddInParam("warehouseCode", warehouseCode);
            }
            //每页显示数量;
            db.PageSize = query.pageSize;
            // Both the id and the code come from ckbh, and the three ec columns come back as empty
            // strings.
            string strSql = @"                        
                        SELECT a.ckbh warehouseId ,a.ckbh warehouseCode,a.ckmc warehouseName,'' ecWarehouseId,'' ecWarehouseCode,'' ecWarehouseName 
                        from ck a 
                        WHERE " + sWhere;
            db.AddSelect("(" + strSql + ")y", "y.warehouseId");
            int total = 0;
            int pageCount = 0;
            // The paging call fills total and pageCount for the requested pageIndex, and both are
            // copied into the result.
            DataTable dt = db.GetResultToTable(query.pageIndex, out total, out pageCount);
            return new PageResult<List<ErpWarehouseInfo>>()
            {
                data = dt.ToEntitiyList<ErpWarehouseInfo>(),
                pageCount = pageCount,
                rowCount = total,
                pageSize = query.pageSize
            };
        }
    }
}
