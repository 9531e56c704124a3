/*
 * Serves paged product lists from 商品档案 in two shapes: products as flat, non-grouped entries, and
 * SKUs with their base unit. Both methods build an inner SELECT, wrap it as derived table y for
 * paging through db.MultiDb.DB, and map the rows into a PageResult carrying the total and page
 * count. Product code 0 is excluded in both.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.XGJJXC
{
    /// <summary>
    /// 商品提取
    /// </summary>
    public class ExtractProduct : Client.Business.Sync.ERP.Version.RALDALINWindows.Base.ExtractProduct
    {
        public override PageResult<System.Collections.Generic.List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Products are returned flat. Soncount and IsGroup are fixed to '0', so no row reports
            // children.
            var whereSql = " A.商品编码 <> 0 ";
            //非index初次查询条件
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                whereSql += $" and (a.商品名称 like @ErpProductName)";
                // The keyword goes in as a parameter, wrapped in % on both sides, giving a
                // contains-match on the product name.
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }

            var sql = $@"select 商品编码 as Prec,商品编码 as PtypeID,商品名称 as PFullName,'0' as Soncount,'0' as IsGroup,商品编码 as PUserCode 
                      from  商品档案 a 
                      where {whereSql}";


            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect($"({sql})y", "y.PtypeID");
            var ds = db.MultiDb.DB.GetResultToTable(query.pageIndex, out int total, out int pageCount);

            // rowCount carries the total from GetResultToTable, not the number of rows on this
            // page.
            return new PageResult<List<PtypeInfo>>
            {
                data = ds.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = total,
                pageSize = query.pageSize
            };
        }
        public override PageResult<System.Collections.Generic.List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            var whereSql = "c.商品编码<> 0 ";
            // A non-empty "skus" entry is treated as a single product code and compared for
            // equality, not as a list.
            var skus = query.dicWhere["skus"].ToStringIfNull();
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql += " and (c.商品编码 = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;

            // Each product is one SKU in its own unit, with a conversion rate of 1.
            var sql = $@"                             
                           select  
                            商品编码 as skuId,
                            商品名称 as skuName,
                            商品编码 as skuCode,
                            单位 as  skuUnitName,
                            1 as skuUnitRate
                            from  商品档案 c
                          WHERE {whereSql}  
                    ";

            db.MultiDb.DB.AddSelect($"({sql})y", "y.SKUID");
            var ds = db.MultiDb.DB.GetResultToTable(query.pageIndex, out int total, out int pageCount);

            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = ds.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = total,
                pageSize = query.pageSize
            };
        }
    }
}
