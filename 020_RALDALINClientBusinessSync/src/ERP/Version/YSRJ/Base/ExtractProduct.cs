/*
 * Pages through the ERP product table cp for two lookups. GetPtypeList offers products by code or
 * name, leaving out those already recorded in RaldalinExtractProductSelect for the shop and
 * reverse flag. GetPageUnitSkuList lists each product once per unit, with any linked shop SKU from
 * RaldalinProductRelations. Both methods build SQL text, wrap it as derived table y through
 * db.AddSelect with its ordering columns, and set db.PageSize before the final db.GetResultToTable
 * call that returns the page and its totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base
{
    /// <summary>
    /// 获取商品
    /// </summary>
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// 通过（名称、编码）获取指定萤石
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int total = 0, totalpage = 0;
            // The reverse flag is read from dicWhere as an integer, with -1 passed as the
            // fallback, and is formatted straight into the NOT EXISTS filter below.
            var IsIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);

            // Starting from 1=1 lets the keyword clause be appended with a leading "and" whether
            // or not a keyword is given.
            string strWhere = " 1=1 ";
            if (!string.IsNullOrEmpty(query.keyword))
            {
                // The keyword is wrapped in % on both sides, so "ab" matches any product whose
                // code or name contains "ab".
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                strWhere += "and  (a.cpbh like @ErpProductName or a.cpmc like @ErpProductName) ";
            }

            // Products already in RaldalinExtractProductSelect for this shop and reverse flag are
            // left out, so each product is offered only once.
            string sql = string.Format(@"SELECT a.cpbh Prec,a.cpbh PtypeID,a.cpms PFullName,0 Soncount ,
						  0 IsGroup,a.cpbh PUserCode
						   FROM cp A (nolock) 
                      where {0}
                            and not exists(select b.erpproductid from {1}RaldalinExtractProductSelect b where a.cpbh = b.erpProductId 
                            and b.IsIncludeReverse={2} and b.shopId = {3}) ", strWhere, "raldalin_sys_data..", IsIncludeReverse, query.shopId);

            db.PageSize = query.pageSize;
            // The query becomes derived table y, paged in PtypeID order. The page number is
            // supplied by the next call, which also returns the row and page totals.
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            var result = db.GetResultToTable(query.pageIndex, out total, out totalpage);
            var list = result.ToEntitiyList<PtypeInfo>();
            return new PageResult<List<PtypeInfo>>() { data = list, pageCount = totalpage, rowCount = total, pageSize = query.pageSize };

        }

        /// <summary>
        /// 获取所有SKU以及单位信息
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string dbName = "raldalin_sys_data..";

            string strWhere = "  a.skuCode <>'' and a.skuCode <>'' ";

            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                // A non-empty skus value is compared for equality, so it selects a single product
                // code, not a list.
                strWhere += " and a.skuCode = @skus";
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;

            // Each product yields a base-unit row with rate 1, plus a row for xzldw and one for
            // maxxzldw when those unit names are non-empty. UNION drops exact duplicate rows: a
            // product whose xzldw equals jldw with xzl 1 gives one row, not two. The LEFT JOIN
            // keeps products that have no relation for the shop, with the ec columns set to empty
            // strings.
            string sql = string.Format(@"


                    SELECT 
                     A.*,
                    isnull(d.EcShopSkuID,'') ecSkuId ,
                    isnull(d.EcShopSkuNo,'') ecSkuCode ,
                    isnull(d.EcShopSkuName,'') ecSkuName 
                    from (
                            SELECT 
                            a.cpbh skuId,
                            a.cpbh skuCode, 
                            a.cpmc  skuName,
                            a.jldw skuUnitName,
                            1 skuUnitRate
                            from cp a (NOLOCK)
                            UNION
                            SELECT 
                            a.cpbh skuId,
                            a.cpbh skuCode, 
                            a.cpmc  skuName,
                            a.xzldw skuUnitName,
                            a.xzl skuUnitRate
                            from cp a (NOLOCK)  WHERE ISNULL(a.xzldw,'')<>''
                            UNION
                            SELECT 
                            a.cpbh skuId,
                            a.cpbh skuCode, 
                            a.cpmc  skuName,
                            a.maxxzldw skuUnitName,
                            a.maxxzl skuUnitRate
                            from cp a (NOLOCK) WHERE ISNULL(a.maxxzldw,'')<>''
                    ) a 
                    LEFT JOIN {0}RaldalinProductRelations d ON d.ErpProductID = a.skuId AND d.shopId = {1} 
                    where {2} ", dbName, query.shopId, strWhere);
            // Paging is ordered by skuId, unit name, rate and shop SKU id: one product can appear as
            // up to three rows that share the same skuId.
            db.AddSelect("(" + sql + ")y", "y.skuId,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            int total, totalpage;

            var result = db.GetResultToTable(query.pageIndex, out total, out totalpage);
            var list = result.ToEntitiyList<ErpSkuUnitInfo>();
            return new PageResult<List<ErpSkuUnitInfo>>() { data = list, pageCount = totalpage, rowCount = total, pageSize = query.pageSize };
        }
    }
}
