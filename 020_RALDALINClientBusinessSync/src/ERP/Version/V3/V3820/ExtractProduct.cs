/*
 * Lists ERP products for extraction against the per-shop mapping tables, each method as one paged
 * query. Each wraps its SQL as subquery y and registers parameters on the db before paging runs,
 * and its page result carries the rows with the counts from GetResultToTable. Both methods read
 * required keys from query.dicWhere through the indexer, so a missing key throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V3.V3820
{
    public class ExtractProduct : A8.Base.ExtractProduct
    {
        /// <summary>
        /// Returns leaf products (sonnum=0) that are not yet selected for the shop. Soncount and
        /// IsGroup are constant 0, and Prec repeats the type id.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string strWhere = " AND  a.sonnum=0 ";
            // The IsIncludeReverse value, with -1 passed as fallback, lands inside the NOT EXISTS
            // subquery. It therefore narrows which saved selections hide a product rather than
            // filtering products directly.
            string strReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is a contains-match on the full name, bound as a parameter.
                strWhere += " and (a.fullname like @ErpProductName)";
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            string strSql = string.Format(@"select A.typeId as Prec, A.typeId as PtypeID,fullname as PFullName,0 Soncount,0 IsGroup,usercode as PUserCode 
                      from ptype a with (nolock) 
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.typeId = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, strWhere, strReverse);
            db.PageSize = query.pageSize;
            db.AddSelect("(" + strSql + ")y", "y.PtypeID");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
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
            // Only rows with a non-empty code are kept, and a skus value adds an exact match on
            // one code, not a list.
            string strWhere = "c.skuCode<>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                strWhere += " and (c.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            // The inner UNION yields a base-unit row at rate 1 and, when UnitRate1 is non-zero, a
            // second-unit row at that rate. Example: Unit1 pcs, Unit2 box and UnitRate1 12 give
            // (pcs,1) and (box,12), while UnitRate1 0 gives only (pcs,1). The LEFT JOIN keeps
            // unmapped units with empty shop SKU fields and yields one row per mapping when
            // several exist.
            string strSql = @"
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
                            LEFT JOIN RaldalinProductRelations R WITH (NOLOCK) ON  C.skuId=R.ErpProductID  AND R.ShopId='" + query.shopId.ToString() + @"'
                          WHERE " + strWhere + @"  
                    ";
            // Paging orders by skuId, then unit name, rate and shop SKU id, so both unit rows of
            // one product keep a fixed order across pages.
            db.AddSelect("(" + strSql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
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
