/*
 * Lists ERP products from MS_PROD through SQL that the db helper wraps as a derived table and
 * pages. GetPtypeList returns products with a code that have not yet been selected for the shop,
 * searchable by name or code; GetPageUnitSkuList returns products with their unit and any mapped
 * shop SKU. In both, the product code serves as ID, code and paging key.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Data;

namespace RALDALIN.Client.Business.Sync.ERP.Version.Macola.Base
{
    /// <summary>
    /// 框架版，
    /// </summary>
    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            int rowCount, pageCount;
            // Products with an empty code are always excluded.
            string strwhere = " AND A.prodCode <>'' ";
            // The IsIncludeReverse value, converted with ToInt32IfNull and -1 as fallback, goes
            // into the subquery on the selection table, so a product counts as already selected
            // only where that flag matches.
            string IsIncludeReverse = $" and b.IsIncludeReverse ={query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1)}";

            if (!String.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword matches anywhere in the name through LIKE with % on both sides, or
                // equals the code exactly; both values go in as parameters.
                strwhere += string.Format(" and (a.prodName like @ErpProductName or  a.prodCode = @productCode)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("productCode", query.keyword ?? "");
            }

            // {3} is the dbo. schema prefix of the selection table, and the not exists filter
            // drops products already in RaldalinExtractProductSelect for this shop; Soncount and
            // IsGroup are constant 0 on every row.
            string sql = string.Format(@"select A.prodCode AS Prec, A.prodCode AS PtypeID,a.prodName AS PFullName,0 Soncount,0 IsGroup,a.prodCode AS PUserCode ,ISNULL(a.prodBarCode,'') AS BarCode
                                    from  dbo.MS_PROD a WITH(NOLOCK)
                      where not exists(select b.erpproductid from {3}RaldalinExtractProductSelect b where a.prodCode = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, strwhere, IsIncludeReverse, "dbo.");
            db.PageSize = query.pageSize;
            // Paging is keyed on y.Prec, the product code; GetResultToTable returns the requested
            // page and fills rowCount and pageCount with the totals.
            db.AddSelect("(" + sql + ")y", "y.Prec");
            DataTable list = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>() { data = list.ToEntitiyList<PtypeInfo>(), pageCount = pageCount, rowCount = rowCount, pageSize = query.pageSize };
        }

        /// <summary>
        /// 商品对应单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Products with an empty name are excluded.
            string strwhere = "a.prodName <>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                // A skus value is matched as one exact product code, not as a list.
                strwhere += " and (a.prodCode = @skus)";
                db.AddInParam("skus", skus);
            }

            db.PageSize = query.pageSize;
            // skuUnitRate is always 1 and the unit is the product's own; the LEFT JOIN keeps
            // products with no relation for the shop, giving empty strings for the ec fields.
            string sql = $@"
                          
                            SELECT A.*,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            FROM (
                                    SELECT 
                                    a.prodCode skuId,
                                    a.prodCode skuCode,
                                    a.prodnAME skuName,
                                    a.prodUnit skuUnitName,
                                    1 skuUnitRate,
                                    ISNULL(a.prodBarCode,'') barcode
                                    from dbo.MS_PROD a (nolock) 
                                   where {strwhere}
                            ) A
                            LEFT JOIN dbo.RaldalinProductRelations R WITH (NOLOCK) ON  a.skuId=R.ErpProductID AND R.ShopId='{query.shopId}'                    
                    ";
            db.AddSelect("(" + sql + ")y", "y.SKUID");
            var list = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>() { data = list.ToEntitiyList<ErpSkuUnitInfo>(), pageCount = pageCount, rowCount = rowCount, pageSize = query.pageSize };
        }


    }
}
