/*
 * Reads ERP products and their units into paged results. Each method builds a SQL string and binds
 * named parameters on the shared db object, so the @names in the SQL resolve. It then sets
 * db.PageSize, wraps the SQL as derived table y with AddSelect, and calls GetResultToTable for the
 * requested page. That call returns the rows and sends back the row and page counts. The rows are
 * mapped to entity lists and packed with those counts into a PageResult.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using RALDALIN.SDK.RENMETRA;
using System;
using System.Collections.Generic;
using System.Linq;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using System.Collections.Immutable;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZZRJ.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// 1 获取erp基础商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int rowCount, pageCount;
            // The base filter keeps only named products; each later filter is appended with a
            // leading AND.
            string whereSql = " AND A.name IS NOT NULL";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The name test uses the keyword wrapped in % signs; the code test uses the
                // keyword as given, so it matches an exact code.
                whereSql += string.Format(" and (a.name like @ErpProductName  or a.code = @ErpProductCode )", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("ErpProductCode", query.keyword);
            }
            // The IsIncludeReverse value is formatted straight into the SQL, so a value of 1
            // yields " and b.IsIncludeReverse =1".
            string whereSql1 = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            // Excludes products already recorded in RaldalinExtractProductSelect for this shop, so a
            // product picked once is not offered again.
            string sql = $@"
                           SELECT a.id Prec,a.id PtypeID,a.name PFullName,0 Soncount ,
                           0 IsGroup,a.code PUserCode
                           FROM dbo.t_bs_product A (nolock)
                      where not exists(select b.erpproductid from {"raldalin_sys_data.."}RaldalinExtractProductSelect b where A.id = b.erpProductId and b.shopId = {query.shopId} {whereSql1}) {whereSql} ";

            // PageSize is set before GetResultToTable, so that call pages by it.
            db.PageSize = query.pageSize;
            db.AddSelect($"({sql})y", "y.PtypeID");

            // pageIndex picks the page, and the totals come back through the out parameters.
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            PageResult<List<PtypeInfo>> pageResult = new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return pageResult;
        }

        /// <summary>
        /// 2 获取erp单位数大于1的sku列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // SKUID matches the skuId alias of the inner select, so rows with an empty id are
            // dropped.
            string sqlWhere = "A.SKUID<>'' ";
            // Despite the plural name, skus is compared as one exact code: "P001" adds " and
            // (a.skuCode = @skus)", and an empty value adds no filter.
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                sqlWhere += string.Format(" and (a.skuCode = @skus)");
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;
            // The inner join keeps only products whose unit id matches a t_codes row. Each product
            // therefore gives one row, with skuUnitRate fixed at 1.
            string sql = $@"
                    select * from (
                           select 
                         a.id skuId,
                         a.code skuCode,
                         a.name skuName,
                         b.name skuUnitName,
                         1  skuUnitRate
                         from dbo.t_bs_product a with(nolock) 
                         INNER JOIN  dbo.t_codes b WITH(NOLOCK)  ON a.bs_unit_dispel_id=b.id
                    ) A 
                    WHERE {sqlWhere}  
                    ";

            // The outer query is paged through derived table y, with y.SKUID passed as the key
            // column.
            db.AddSelect($"({sql})y", "y.SKUID");
            var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            // pageSize is echoed from the query rather than read back from db.
            PageResult<List<ErpSkuUnitInfo>> pageResult = new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return pageResult;
        }
    }
}
