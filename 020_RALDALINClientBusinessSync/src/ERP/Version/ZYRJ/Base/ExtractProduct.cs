/*
 * Lists ERP products for a shop from dbo.Product as paged queries run through the db helper. One
 * query returns products not yet recorded for the shop in the selection table, optionally filtered
 * by keyword. The other expands each product into one row per unit: the base unit at rate 1 and
 * the set unit at rate K, optionally narrowed to a single code. Both set db.PageSize and a
 * derived-table select before GetResultToTable fetches the requested page.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYRJ.Base
{
    /// <summary>
    /// 商品资料获取
    /// </summary>
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractProduct
    {
        /// <summary>
        /// 商品信息提取
        /// </summary>
        /// <param name="db">数据库链接</param>
        /// <param name="query">查询条件</param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Only products that have both a name and a set unit are offered.
            string productWhere = " AND A.Name IS NOT NULL AND A.UnitsSet IS NOT NULL ";
            // The IsIncludeReverse flag is formatted into the SQL as an integer, with -1 as the
            // fallback, so selections are matched only against that flag value.
            string selectWhere = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The name parameter holds the keyword wrapped in %, while the exact-code branch
                // compares against the plain keyword.
                productWhere += " and (a.name like @ErpProductName  or a.ProdCde = @ErpProductCode )";
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("ErpProductCode", query.keyword);
            }

            // The not-exists clause hides products already in RaldalinExtractProductSelect for
            // this shop. shopId and the flag are written into the SQL text, while the keyword goes
            // through parameters.
            var queryProSql = string.Format(@"
                        SELECT a.ProdCde Prec,a.ProdCde PtypeID,a.name PFullName,0 Soncount ,
                        0 IsGroup,a.ProdCde PUserCode
                        FROM dbo.Product A (nolock)
                      where not exists(select b.erpproductid from {3}RaldalinExtractProductSelect b where A.ProdCde = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, productWhere, selectWhere, "raldalin_sys_data..");
            // The page size has to be set on db before GetResultToTable runs, because it is not
            // passed to that call.
            db.PageSize = query.pageSize;
            db.AddSelect("(" + queryProSql + ")y", "y.PtypeID");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// 商品单位列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty SKU id are excluded.
            string skuWhere = "A.SKUID<>'' ";
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                // Despite its plural name, skus holds one code, compared by equality.
                skuWhere += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;

            // UNION ALL returns two rows for a product that has both units. For example, Units
            // "pcs" and UnitsSet "box" with K 12 give ("pcs", 1) and ("box", 12).
            var querySkuSql = @"
                    select * from (
                            select 
                            ProdCde skuId,
                            ProdCde skuCode,
                            name skuName,
                            Units skuUnitName,
                            1  skuUnitRate
                            from dbo.Product  with(nolock)  WHERE name IS NOT NULL AND Units IS NOT NULL
                            UNION ALL
                            select 
                            ProdCde skuId,
                            ProdCde skuCode,
                            name skuName,
                            UnitsSet skuUnitName,
                            K  skuUnitRate
                            from dbo.Product  with(nolock)  WHERE name IS NOT NULL AND UnitsSet IS NOT NULL
                    ) A 
                    WHERE " + skuWhere + @"  
                    ";
            db.AddSelect("(" + querySkuSql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
    }
}
