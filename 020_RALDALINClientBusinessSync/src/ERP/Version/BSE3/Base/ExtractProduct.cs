/*
 * Lists ERP products and their SKU mappings from the 产品信息 table in pages. Each method builds a SQL
 * query and wraps it as a derived table y for db.AddSelect. db.GetResultToTable then applies
 * query.pageIndex and db.PageSize and returns the row and page counts. GetPtypeList lists products
 * not yet selected for the shop, and GetPageUnitSkuList lists products that carry a brand code as
 * SKUs.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.BSE3.Base
{
    using global::RALDALIN.Client.Business.Sync.ERP.Interface;
    using global::RALDALIN.Client.Infrastructure;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.LANMENEX;
    using global::RALDALIN.Client.Model.QueryParam;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Products with an empty code are always excluded.
            string sqlWhere = @" AND A.产品编码<>'' ";
            // The IsIncludeReverse value is converted with a fallback of -1 and applied inside the
            // NOT EXISTS, so only selection rows carrying that flag hide a product.
            var IsIncludeReverse =string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword is bound as a parameter wrapped in % wildcards, giving a contains
                // match on product name.
                sqlWhere += string.Format(" and (a.产品名称 like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            // Placeholder {0} is the shop id, {2} the reverse clause inside NOT EXISTS, and {1}
            // the outer filters; the product code fills Prec, PtypeID and PUserCode, while
            // Soncount and IsGroup are constant zero.
            string sql = string.Format(@"select 产品编码 as Prec,产品编码 as PtypeID,产品名称 as PFullName,0 Soncount,0 IsGroup,产品编码 as PUserCode 
                      from 产品信息 a
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.产品编码 = b.erpProductId and b.shopId = {0} {2}) {1} ",
                   query.shopId, sqlWhere , IsIncludeReverse);
            db.PageSize = query.pageSize;
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            int rowCount;
            int pageCount;

            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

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
            // Only products with a code and a brand code that is neither empty nor '0' qualify.
            string sqlWhere = "  产品编码<>'' and [品牌10码]<>'' and [品牌10码]<>'0' ";
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                // The skus filter is a single exact product code, not a list.
                sqlWhere += " and (a.产品编码 = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;

            // Every SKU gets the fixed unit '箱' with rate 1, the brand code becomes both ecSkuId
            // and ecSkuCode, ecSkuName is empty, and reads use NOLOCK.
            var sql = @"
                    SELECT 
                    产品编码 skuId,
                    产品编码 skuCode, 
                    产品名称  skuName,
                    '箱' skuUnitName,
                    1 skuUnitRate,
                    [品牌10码] ecSkuId ,
                    [品牌10码] ecSkuCode ,
                    '' ecSkuName
                    FROM [dbo].[产品信息] A WITH(NOLOCK)
                    where " + sqlWhere + @"
                    ";

            db.AddSelect("(" + sql + ")y", "y.skuId");
            int rowCount;
            int pageCount;

            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);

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
