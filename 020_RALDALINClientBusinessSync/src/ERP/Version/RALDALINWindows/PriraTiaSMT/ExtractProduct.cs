/*
 * Pages product records from the ERP product table for lookups. GetPtypeList returns a flat
 * product list, optionally filtered by name, and GetPageUnitSkuList returns product and unit rows,
 * optionally narrowed to one code. Both build a WHERE clause with bound parameters, wrap the query
 * as derived table y, and let GetResultToTable return the page with its counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System.Data;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.PriraTiaSMT
{
    public class ExtractProduct : Base.ExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Products with an empty code are excluded. A non-blank keyword adds a bound LIKE
            // match anywhere in the name: keyword ab becomes %ab%.
            string sWhere = " A.o01292<>'' ";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                sWhere += $" and (a.a00827 like @ErpProductName)";
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // The product code fills Prec, PtypeID and PUserCode, and Soncount and IsGroup are 0,
            // so every row is a leaf.
            string sSql = string.Format(@"SELECT a.o01292 Prec,a.o01292 PtypeID,a.a00827 PFullName,0 Soncount ,
                                0 IsGroup,a.o01292 PUserCode 
						   FROM VR0086 A (nolock)  
                      where {0}", sWhere);

            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + sSql + ")y", "y.PtypeID");
            int totalcount, pagecount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out totalcount, out pagecount);

            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pagecount,
                rowCount = totalcount,
                pageSize = query.pageSize
            };
        }
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows need both a code and a name. A non-empty skus value adds an exact match on one
            // code, not a list.
            string sWhere = "  a.o01292 <>'' and a.a00827 <>''  ";

            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                sWhere += " and (a.o01292 = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);

            }
            db.MultiDb.DB.PageSize = query.pageSize;
            string mainSql = @"                             
                          SELECT  
                    a.o01292 skuId,
                    a.o01292 skuCode, 
                    a.a00827  skuName,
                    b.O80125 skuUnitName,
                    b.v00300 skuUnitRate,
                    '' ecSkuId ,
                    '' ecSkuCode ,
                    '' ecSkuName 
                    from VR0086 a LEFT JOIN AAA049 b ON a.o01292 = b.o01292 
                          WHERE " + sWhere + @"  
                    ";
            // The left join gives one row per unit of a product, or one row with null unit fields
            // when it has none. Paging is therefore keyed by code plus unit name and rate.
            db.MultiDb.DB.AddSelect("(" + mainSql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
            int totalcount, pagecount;
            DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out totalcount, out pagecount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pagecount,
                rowCount = totalcount,
                pageSize = query.pageSize
            };
        }
    }
}
