/*
 * Runs two paged lookups against goods_002@sellplus, one for products and one for their units.
 * Each method builds a filter string and wraps its select as subquery y. It then sets the page
 * size on the shared MultiDb.DB helper, reads one page with totals through GetResultToTable, and
 * maps the rows to entities.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.QUAMEDEX
{
    public class ExtractProduct : Base.ExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty code are always excluded. A keyword adds a LIKE match on name
            // with wildcards on both sides, passed as a parameter.
            string wh = @" A.code<>'' ";
            string wh2 = $" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}";
            if (!String.IsNullOrWhiteSpace(query.keyword))
            {
                wh += $" and (a.name like @ErpProductName)";
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // Id serves as both Prec and PtypeID, and Soncount and IsGroup are fixed to '0' for
            // every row.
            string sql = $@"select id as Prec,id as PtypeID,name as PFullName,'0' Soncount,'0' IsGroup,code as PUserCode 
                      from  goods_002@sellplus a
                      where {wh}";
            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect($"({sql})y", "y.PtypeID");
            int count; int pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = count,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty code are excluded. A non-empty skus value is compared to code as
            // one whole string in an exact match, passed as a parameter.
            string wh = @"c.code<>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull();
            if (!string.IsNullOrEmpty(skus))
            {
                wh += $" and (c.code = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;
            // Every row reports the product's main unit as its unit, with a unit rate fixed at 1.
            string sql = $@"
                             select  
                            id as skuId,
                            name as skuName,
                            code as skuCode,
                            main_unit as  skuUnitName,
                            1 as skuUnitRate 
                            from  goods_002@sellplus c
                          WHERE {wh}  
                    ";
            db.MultiDb.DB.AddSelect($"({sql})y", "y.SKUID");
            int count; int pageCount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = count,
                pageSize = query.pageSize
            };
        }
    }
}
