/*
 * Lists goods from the B_goods table in pages for two lookups. GetPtypeList returns product rows,
 * optionally filtered by a name keyword. GetPageUnitSkuList returns SKU and unit rows, optionally
 * filtered by one exact code. Both skip goods with an empty code. Both add their filter parameter
 * to db.MultiDb.DB before AddSelect and GetResultToTable, and both return the mapped page with its
 * row and page counts.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XiaoGuanJiaSMT
{
    public class ExtractProduct : Base.ExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Goods with an empty code are never listed.
            string where = " A.code<>'' ";


            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where = where + string.Format(" and (a.name like @ErpProductName)", query.keyword);

                // The keyword is wrapped in % signs, so it matches anywhere in the goods name.
                db.MultiDb.DB.AddInParam("ErpProductName",("%" + query.keyword + "%"));

            }
            // The goods code fills both PtypeID and PUserCode, and the id fills Prec. Soncount and
            // IsGroup are the fixed value '0' for every row.
            string strSql = string.Format(@"select a.id as Prec,a.code as PtypeID,name as PFullName,'0' as Soncount,'0' as IsGroup,a.code as PUserCode 
                      from  B_goods a 
                      where {0}", where);

            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + strSql + ")y", "y.PtypeID");
            int rowCount; int pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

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

            string where = "c.code<>'' ";
            // The "skus" entry is compared as one whole code with an exact match, not split into a
            // list.
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                where = where + " and (c.code = @skus)";
                db.MultiDb.DB.AddInParam("skus",skus);
            }


            db.MultiDb.DB.PageSize = query.pageSize;
            // Each goods row has a single unit, so skuUnitRate is always 1.
            string strSql = @"                             
                           select  
                            id as skuId,
                            name as skuName,
                            code as skuCode,
                            unit as  skuUnitName,
                            1 as skuUnitRate
                            from  B_goods c
                          WHERE " + where + @"  
                    ";
            db.MultiDb.DB.AddSelect("(" + strSql + ")y", "y.SKUID");
            int rowCount; int pageCount;
            var dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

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
