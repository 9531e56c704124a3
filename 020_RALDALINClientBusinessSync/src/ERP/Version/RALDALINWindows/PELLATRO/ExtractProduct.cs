/*
 * Lists goods from the ERP's GOODS table for a fixed set of brands, page by page, for two lookups:
 * product types filtered by a name keyword, and SKU units filtered by an exact code. Both methods
 * follow the same steps. They build a query and bind any filter value as a named parameter on
 * db.MultiDb.DB. They then wrap the query as derived table y, let AddSelect and GetResultToTable
 * page it, and map the returned rows into a PageResult of entities. Filter parameters are
 * registered before GetResultToTable runs the query.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PELLATRO
{
    public class ExtractProduct : Base.ExtractProduct
    {

        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            var whereSql = "";
            // A blank or whitespace-only keyword adds no filter; otherwise it is wrapped in %
            // signs, so a keyword of abc matches any name containing abc.
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql = whereSql + string.Format(" and (a.name like @ErpProductName)", query.keyword);
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // The where clause keeps goods whose brand, or that brand's parent, is in the fixed
            // list, so goods with no brand drop out despite the left join. Soncount and IsGroup
            // are the constant '0', so every row comes back as a leaf rather than a group.
            var originalSql = "select a.UKID as Prec,a.UKID as PtypeID,a.COde as PUserCode,a.Name as PFullName,b.NAME as brandName,\r\n                    '0' Soncount,'0' IsGroup\r\n                    from  GOODS a\r\n                    left join BRAND_CT b on a.BRAND_CT_UKID=b.UKID\r\n                    where ( b.UKID in ('125921474-','126608254-','49-','18916574-','18920054-')\r\n                        or b.PARENT_UKID in ('125921474-','126608254-','49-','18916574-','18920054-') ) " + whereSql;
            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + originalSql + ")y", "y.PtypeID");

            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Goods with an empty code are always excluded; a non-empty skus value then narrows
            // the result to that one exact code, not to a list of codes.
            var whereSql = " and a.COde<>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql = whereSql + " and (a.COde = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;
            var originalSql = $@"
                             select a.UKID as skuId,a.COde as skuCode,a.Name as skuName,
                        b.NAME as brandName,
                        a.UNIT as skuUnitName,
                        a.CONVQTY2 as skuUnitRate
                        from  GOODS a
                        left join BRAND_CT b on a.BRAND_CT_UKID=b.UKID
                        where
                        (b.UKID in ('125921474-','126608254-','49-','18916574-','18920054-') or b.PARENT_UKID in ('125921474-','126608254-','49-','18916574-','18920054-'))
                         {whereSql}  
                    ";
            // Rows are paged on y.SKUID; the unit name and the CONVQTY2 rate are read from the
            // goods row itself.
            db.MultiDb.DB.AddSelect("(" + originalSql + ")y", "y.SKUID");

            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

    }
}
