/*
 * Pages product data out of the ERP's Products table for the sync client. GetPtypeList lists
 * products that have no selection record for the shop yet, optionally filtered by a name keyword.
 * GetPageUnitSkuList lists one row per product and unit pairing with its conversion rate,
 * optionally for one code. Both build a SQL query, register parameters on db, set db.PageSize,
 * wrap the query as a derived table with AddSelect, and read one page with GetResultToTable, whose
 * out values become the result's counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.SELDAZO;
using RALDALIN.SDK.AlneRix;
using RALDALIN.Client.Model.LANMENEX;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.Base
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Interface.IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int rows, pageCounts;
            string select = " AND 1=1  ";
            // The IsIncludeReverse value is formatted as a number into the NOT EXISTS subquery, so
            // only selections with that same flag hide a product.
            string wIsIncludeReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is bound as a parameter wrapped in % on both sides, so any name
                // containing it matches.
                select += string.Format(" and (a.name like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
              // Lists products that have not yet been selected for this shop in
              // RaldalinExtractProductSelect; the product id fills the ID, record and code columns.
              string sql = string.Format(@"SELECT a.product_id Prec,a.product_id PtypeID,a.name PFullName,0 Soncount ,
						  0 IsGroup,a.product_id PUserCode
						   FROM Products A (nolock) 
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.product_id = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, select, wIsIncludeReverse);

            // db.PageSize, the derived table from AddSelect and query.pageIndex all feed
            // GetResultToTable, so the first two are set before that call.
            db.PageSize = query.pageSize;
            db.AddSelect("("+sql+")y", "y.PtypeID");

            DataTable dt = db.GetResultToTable(query.pageIndex, out rows, out pageCounts);

            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCounts,
                rowCount = rows,
                pageSize = query.pageSize,
            };
        }



        /// <summary>
        /// Each product yields up to four rows, one per unit slot unit1_id to unit4_id; the inner
        /// joins drop slots with no matching unit row. The first slot's rate is fixed at 1 and the
        /// others take rate2 to rate4, so a product with unit1 and a unit2 of rate 12 gives two
        /// rows, with rates 1 and 12. skuId and skuCode both hold product_id.
        /// </summary>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows with SKUID '0' are always excluded. An empty skus value adds no code filter;
            // otherwise only an exact skuCode match is kept.
            string where = "A.SKUID<>'0' ";
            string skucode = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skucode))
            {
                where += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skucode);
            }

            db.PageSize = query.pageSize;
            string sql = $@"
                    select * from (
                        select 
                        product_id skuId,
                        product_id skuCode,
                        a.name skuName,
                        b.name skuUnitName,
                        1  skuUnitRate
                        from Products A with(nolock)
                        INNER JOIN unit B  with(nolock) ON A.unit1_id = b.unit_id
                        UNION  all
                        select 
                        product_id skuId,
                        product_id skuCode,
                        a.name skuName,
                        b.name skuUnitName,
                        a.rate2  skuUnitRate
                        from Products A with(nolock)
                        INNER JOIN unit B  with(nolock) ON A.unit2_id = b.unit_id
                        UNION  all
                        select 
                        product_id skuId,
                        product_id skuCode,
                        a.name skuName,
                        b.name skuUnitName,
                        a.rate3  skuUnitRate
                        from Products A with(nolock)
                        INNER JOIN unit B  with(nolock) ON A.unit3_id = b.unit_id
                        UNION  all
                        select 
                        product_id skuId,
                        product_id skuCode,
                        a.name skuName,
                        b.name skuUnitName,
                        a.rate4  skuUnitRate
                        from Products A with(nolock)
                        INNER JOIN unit B  with(nolock) ON A.unit4_id = b.unit_id
                    ) A 
                    WHERE {where}  
                    ";

            // Because skuId repeats once per unit, the column list given to AddSelect also names
            // skuUnitName and skuUnitRate.
            db.AddSelect("(" + sql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate");
                 
            int rows, pageCounts;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rows, out pageCounts);

            var pageResult = new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCounts,
                rowCount = rows,
                pageSize = query.pageSize,
            };
            return pageResult;
        }
    }
}
