/*
 * Reads product records from the ERP table ware in pages, once as a flat product-type list and
 * once as a SKU unit list. Both methods wrap their query as subquery y, set the DB helper's page
 * size from the query, fetch the requested page and map the rows to entities. Each returns the
 * helper's total row count and page count alongside the data.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.WKWMS
{
    public class ExtractProduct : Base.ExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Every ware row is reported as a leaf entry: Soncount and IsGroup are the constant
            // '0', and id fills both Prec and PtypeID.
            var sql = string.Format(@"
                        select id as Prec,id as PtypeID,name as PFullName,'0' as Soncount,'0'  AS IsGroup,code as PUserCode 
                        FROM ware");
            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            int totalCount;
            int totalPageCount;
            // pageCount and rowCount are taken directly from the helper's out values.
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out totalCount, out totalPageCount);
            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = totalPageCount,
                rowCount = totalCount,
                pageSize = query.pageSize

            };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            db.MultiDb.DB.PageSize = query.pageSize;

            //非包装关系设置为一对一同步过去，方便erp上传单据时关联
            var sql = @"
                              select  
                        id as skuId,
                        name as skuName,
                        code as skuCode,
                        unit as  skuUnitName,
                        1 as skuUnitRate 
                        FROM ware
                    ";

            // Each ware row becomes one SKU whose unit name is the ware unit and whose unit rate
            // is the constant 1. The page is keyed on y.SKUID.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID");
            int totalCount;
            int totalPageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out totalCount, out totalPageCount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = totalPageCount,
                rowCount = totalCount,
                pageSize = query.pageSize
            };
        }
    }
}
