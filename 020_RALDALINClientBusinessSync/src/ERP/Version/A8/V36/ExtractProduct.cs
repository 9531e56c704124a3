/*
 * Overrides the unit SKU listing for a schema built on the Pub_Ptype, Pub_Ptype_UType and
 * Pub_UType tables. The derived table is a UNION of two branches. One branch gives the product's
 * extra unit rows with their rates, and the other gives its base unit with rate 1. Unlike the base
 * version, no e-commerce relation columns are returned.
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
    public class ExtractProduct : Base.ExtractProduct
    {
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // The same whereSql text is placed in both UNION branches, so the code filter and the
            // single @skus parameter apply to both.
            string whereSql = "A.UserCode<>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull();
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql += string.Concat(" and (A.UserCode = @skus)");
                db.AddInParam("skus", skus);
            }
          
            db.PageSize = query.pageSize;
            // UNION removes rows that are identical in every column, so a base unit also listed in
            // Pub_Ptype_UType with rate 1 appears only once.
            string strDataSource = @"
                            SELECT A.* FROM (

                                                    SELECT 
                                                    A._id skuId,
                                                    A.UserCode skuCode,
                                                    A.FullName skuName,
                                                    C.FullName skuUnitName,
                                                    B.Rate skuUnitRate
                                                    FROM dbo.Pub_Ptype A
                                                    INNER JOIN Pub_Ptype_UType B ON A._id=B.PID
                                                    INNER JOIN Pub_UType C ON B.UID=C._id
                                                    WHERE " + whereSql + @"  
                                                    UNION 
                                                    SELECT 
                                                    A._id skuId,
                                                    A.UserCode skuCode,
                                                    A.FullName skuName,
                                                    C.FullName skuUnitName,
                                                    1  skuUnitRate
                                                    FROM dbo.Pub_Ptype A
                                                    INNER JOIN Pub_UType C ON A.baseUnitID=C._id
                                                    WHERE " + whereSql + @"  
                            ) A

                    ";
            // Paging is ordered by SKUID, then unit name and rate, so the unit rows of one product
            // keep a fixed order across pages.
            db.AddSelect($"({strDataSource})y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
          
             
 
            // PageSize was set above, and the page is read here with its row and page counts.
            var table = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = table.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
