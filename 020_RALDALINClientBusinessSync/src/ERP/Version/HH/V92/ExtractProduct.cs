/*
 * Returns a page of product units, one row per product and unit, built from the ptype table and
 * paged by the db helper. An optional exact skus filter narrows the result to one product code.
 * The ec fields always come back as empty strings.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V92
{
    public class ExtractProduct : ERP.Version.HH.Base.ExtractProduct
    {
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // The base filter drops rows with an empty code, and further conditions are added with
            // "and".
            string where = $"c.skuCode<>''   ";

            // The skus value is bound as a parameter rather than put into the SQL text, and the
            // filter applies only when it is non-empty.
            var skus = query.dicWhere["skus"].ToStringIfNull();
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (c.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            // PageSize has to be set on db before GetResultToTable runs.
            db.PageSize = query.pageSize;
            // Only leaf products (soncount 0) appear. Each gives a row for Unit1 and, when
            // UNITRATE2 is non-zero, a second row for Unit2; for example, Unit1 pcs with rate 1
            // and Unit2 box with rate 12 give two rows. UNION also removes rows that are identical
            // in every column.
            var strUnion = $@"                           

                              SELECT * FROM (

                                            SELECT 
                                            c.prec skuId,
                                            c.pusercode skuCode,
                                            c.pfullname skuName,
                                            c.Unit1 skuUnitName,
                                            c.UnitRate1 skuUnitRate,
                                            '' ecSkuId,
                                            '' ecSkuCode,
                                            '' ecSkuName
                                            FROM ptype C  WHERE  c.soncount=0 
                                            UNION 
                                            SELECT 
                                            c.prec skuId,
                                            c.pusercode skuCode,
                                            c.pfullname skuName,
                                            c.Unit2 skuUnitName,
                                            c.UnitRate2 skuUnitRate,
                                            '' ecSkuId,
                                            '' ecSkuCode,
                                            '' ecSkuName
                                            FROM ptype C  WHERE UNITRATE2<>0 AND c.soncount=0 
                            ) C
                            
                          WHERE {where}  
                    ";
            // The union is wrapped as derived table y and paged by y.SKUID, then unit name and
            // rate, so one product's unit rows keep a fixed order.
            db.AddSelect("(" + strUnion + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");

            // rowCount and pageCount are totals over the whole filtered union, and they are
            // returned together with the requested page size.
            var tbl = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = tbl.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }

}
