/*
 * Overrides two paged product queries from the A8 base for this version, both reading the ptype
 * table directly. GetPtypeList lists leaf products not yet recorded in
 * RaldalinExtractProductSelect for the shop. GetPageUnitSkuList lists leaf products once per
 * usable unit, together with any shop SKU each is already mapped to. Each method adds its filters
 * and parameters to the same db object, sets its page size, wraps its SQL as derived table y
 * through AddSelect and then calls GetResultToTable, so parameters must be added before that final
 * call.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Collections.Generic;
using System;
using RALDALIN.Client.Infrastructure.Extension;
using System.Linq;

using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V395
{
    public class ExtractProduct : ERP.Version.A8.Base.ExtractProduct
    {
        /// <summary>
        /// 获取不可抓取的
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // sonnum=0 keeps only rows without children, which is why the select below can emit
            // Soncount and IsGroup as constant 0.
            string WheresoreNum = " AND  a.sonnum=0 ";

            // The IsIncludeReverse value from dicWhere is converted with -1 as its fallback and
            // compared inside the NOT EXISTS, so only a selection row with the same flag hides a
            // product.
            string WhereIsIncludeReverse = $" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}";

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is bound as a parameter and matched anywhere in fullname, e.g.
                // keyword cup becomes %cup%.
                WheresoreNum += " and (a.fullname like @ErpProductName)";

                db.AddInParam("ErpProductName", $@"%{query.keyword}%");
            }
            // shopId is written straight into the SQL text, while the keyword travels through
            // @ErpProductName.
            string sql = $@"select A.typeId as Prec, A.typeId as PtypeID,fullname as PFullName,0 Soncount,0 IsGroup,usercode as PUserCode 
                      from ptype a with (nolock) 
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.typeId = b.erpProductId and b.shopId = {query.shopId} {WhereIsIncludeReverse}) {WheresoreNum} ";

            db.PageSize = query.pageSize;

            // The query is wrapped as derived table y for the paging helper, with y.PtypeID named
            // from it as the second argument.
            db.AddSelect($"({sql})y", "y.PtypeID");
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }

        /// <summary>
        /// 获取可抓取的sku
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty skuCode are always excluded, even when no skus filter is given.
            string WheresoreNum = "c.skuCode<>'' ";

            var skus = query.dicWhere["skus"].ToStringIfNull("");

            if (!string.IsNullOrEmpty(skus))
            {
                // The skus filter is an exact match on one code, bound as @skus.
                WheresoreNum += " and (c.skuCode = @skus)";

                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;

            // The UNION yields one row per product for Unit1 at rate 1 and, where UnitRate1 is
            // non-zero, a second row for Unit2 at that rate; e.g. UnitRate1 = 12 gives rows with
            // rates 1 and 12. UNION drops fully identical rows, and the left join keeps unmapped
            // products with empty ec SKU fields.
            string sql = $@"
                            SELECT
                            c.*,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            FROM (
                                SELECT
                                c.typeId skuId,
                                c.UserCode skuCode,
                                c.FullName skuName,
                                C.Unit1 skuUnitName,
                                1 skuUnitRate
                                FROM ptype C
                                WHERE C.sonnum=0
                                UNION
                                SELECT
                                c.typeId skuId,
                                c.UserCode skuCode,
                                c.FullName skuName,
                                C.Unit2 skuUnitName,
                                C.UnitRate1 skuUnitRate
                                FROM ptype C
                                WHERE C.sonnum=0 AND C.UnitRate1<>0
                            ) C
                            LEFT JOIN RaldalinProductRelations R WITH (NOLOCK) ON  C.skuId=R.ErpProductID  AND R.ShopId='{ query.shopId.ToString() }'
                          WHERE {WheresoreNum}  
                    ";

            // One skuId can occur on two unit rows here, which differ only in skuUnitName and
            // skuUnitRate.
            db.AddSelect($"({sql})y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize,
            };
        }
    }
}
