/*
 * Pages through this ERP's ptype table for two product lists. GetPtypeList lists leaf products
 * with a user code that the shop has not already selected, optionally filtered by name;
 * GetPageUnitSkuList lists each leaf product once per unit it defines, with that unit's rate. Both
 * wrap their SQL as derived table y with a sort key and map the returned page into result objects.
 */
using System;
using System.Collections.Generic;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LSPJB
{
    public class ExtractProduct : Interface.IExtractProduct
    {
        #region SKU资料
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            #region sql
            var where = " AND A.usercode<>'' and a.soncount=0 ";
            // IsIncludeReverse from the filters, converted with a fallback of -1, decides which
            // earlier selections count as already chosen.
            var isReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));        
            // A keyword becomes a parameterised LIKE on fullname with wildcards on both sides,
            // e.g. "bolt" is sent as "%bolt%".
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.fullname like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // A product is listed only if RaldalinExtractProductSelect has no row with rec =
            // erpProductId, the same shop id and the same IsIncludeReverse value.
            var sql = $@"select rec as Prec,typeid as PtypeID,fullname as PFullName,0 Soncount,0 IsGroup,usercode as PUserCode 
                      from ptype a with (nolock)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.rec = b.erpProductId and b.shopId = {query.shopId} {isReverse}) {where} ";

            #endregion
            // Page size and the derived table are set on db before GetResultToTable returns the
            // requested page along with row and page counts.
            db.PageSize = query.pageSize;
            db.AddSelect($"({sql})y", "y.PtypeID");
            int rowCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };

        }
        #endregion
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            #region sql
            // Only leaf products with a user code; the optional skus filter is an exact user code
            // match, and because where is reused in all three blocks below it applies to each.
            var where = "c.usercode<>'' and  c.soncount=0  ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");  
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (c.usercode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;

            // Three UNION ALL blocks give one row per unit: Unit1 always at rate 1, Unit2 at
            // UnitRate1 and Unit3 at UnitRate2 only when set. Example: Unit1 pcs, Unit2 box with
            // UnitRate1 12 and Unit3 empty give (pcs, 1) and (box, 12).
            var sqlMain = $@"
                             SELECT 
                            c.rec skuId,
                            c.usercode skuCode,
                            c.fullname skuName,
                            Unit1 skuUnitName,
                            1 skuUnitRate,
                            '' ecSkuId,
                            '' ecSkuCode,
                            '' ecSkuName
                            FROM ptype C
                          WHERE {where}  
                    ";
            sqlMain += $@"

                union all
                             SELECT 
                            c.rec skuId,
                            c.usercode skuCode,
                            c.fullname skuName,
                            Unit2 skuUnitName,
                            UnitRate1 skuUnitRate,
                            '' ecSkuId,
                            '' ecSkuCode,
                            '' ecSkuName
                            FROM ptype C
                          WHERE {where} and isnull(c.Unit2,'') <> ''  
                    ";
            sqlMain += $@"

                union all
                             SELECT 
                            c.rec skuId,
                            c.usercode skuCode,
                            c.fullname skuName,
                            Unit3 skuUnitName,
                            UnitRate2 skuUnitRate,
                            '' ecSkuId,
                            '' ecSkuCode,
                            '' ecSkuName
                            FROM ptype C
                          WHERE {where}   and isnull(c.Unit3,'') <> ''  
                    ";

            // Paging is by SKUID, then unit name and rate, so the unit rows of one product keep a
            // fixed order across pages.
            db.AddSelect($"({sqlMain})y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
            int rowCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };

        }
        #endregion

    }
}
