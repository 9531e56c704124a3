/*
 * Pages through the product table for the ERP sync in two views: products not yet picked for a
 * shop, and one row per product unit along with any matching e-commerce SKU. Both methods build a
 * SQL string with optional parameters added to db first, wrap it as derived table y through
 * db.AddSelect, then call db.GetResultToTable to get one page. The row and page counts that call
 * returns are copied into a PageResult with the mapped entities. Parameters must be added to db
 * before the query runs so that the @ names resolve.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.WBDRP.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// Returns one page of products that have no entry in RaldalinExtractProductSelect for this
        /// shop and IsIncludeReverse value. The rows are flat, with ParID 0, Soncount 0 and IsGroup
        /// 0, so callers get a single-level list rather than a tree.
        /// </summary>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string keyword = query.keyword;
            int pageSize = query.pageSize;//每页行数
            int pageIndex = query.pageIndex;//第几页
            int shopId = query.shopId;

            string strWhere = "";

            // An empty keyword adds no filter. Otherwise keyword "abc" is bound as "%abc%", so it
            // matches any name that contains abc.
            if (!keyword.IsNullOrEmpty())
            {
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                strWhere += " and a.name like @ErpProductName";
            }


            // -1 is passed as the fallback when IsIncludeReverse is null.
            int IsIncludeReverse = query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1);

            // Placeholder {0} puts the raldalin_sys_data database prefix before the selection
            // table. {3} appends the optional keyword condition after the NOT EXISTS clause.
            string strSql = string.Format(@"select 
                                a.id as Prec,
                                a.id  as PtypeID,
                                0 as ParID,
                                0 as Soncount,
                                0 IsGroup,
                                a.name as PFullName,
                                a.code as PUserCode 
                             from product   a 
                            where not exists(select erpproductid from {0}RaldalinExtractProductSelect where a.id = erpProductId and IsIncludeReverse={1} and shopId={2} ) 
                            {3} ", "raldalin_sys_data..", IsIncludeReverse, shopId, strWhere);



            int rowCount = 0;
            int pageCount = 0;

            db.PageSize = pageSize;
            db.AddSelect("(" + strSql + ")y", "y.PtypeID");

            // pageIndex picks the page, using the PageSize set above. rowCount and pageCount are
            // filled by the call.
            DataTable dt = db.GetResultToTable(pageIndex, out rowCount, out pageCount);


            var data = new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return data;
        }

        /// <summary>
        /// 分页获取SKU信息和单位信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Rows with an empty skuCode are always excluded.
            string strWhere = "a.skuCode <>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            // A non-empty skus value is matched exactly against a single code and not as a list.
            if (!string.IsNullOrEmpty(skus))
            {
                strWhere = strWhere + " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }


            db.PageSize = query.pageSize;
            // Each product gives a base-unit row with rate 1, plus one row for big_unit and one
            // for big3_unit when they are non-empty. For example, a product with big_unit "box" at
            // qty 12 and no big3_unit yields two rows, rates 1 and 12. The left join keeps units
            // with no relation for this shop, and their ec fields become ''.
            string strSql = @"
                            select A.*,
                            ISNULL(R.EcShopSkuID,'') ecSkuId,
                            ISNULL(R.EcShopSkuNo,'') ecSkuCode,
                            ISNULL(R.EcShopSkuName,'') ecSkuName
                            from (
                            select 
                            a.id skuId,
                            a.code skuCode,
                            a.name skuName,
                            a.unit skuUnitName,
                            1 skuUnitRate
                            from product a with (nolock)   
                            union all 
                            select 
                            a.id skuId,
                            a.code skuCode,
                            a.name skuName,
                            a.big_unit skuUnitName,
                            a.big_unit_qty skuUnitRate
                            from product a with (nolock)   
                            where ISNULL(a.big_unit,'')<>''
                            union all 
                            select 
                            a.id skuId,
                            a.code skuCode,
                            a.name skuName,
                            a.big3_unit skuUnitName,
                            a.big3_unit_qty skuUnitRate
                            from product a with (nolock)   
                            where ISNULL(a.big3_unit,'')<>''
                            ) a
                            LEFT JOIN raldalin_sys_data..RaldalinProductRelations R WITH (NOLOCK) ON  a.skuId=R.ErpProductID AND R.ShopId='" + query.shopId.ToString() + @"'
                            WHERE " + strWhere+"  \r\n                    ";
            db.AddSelect("(" + strSql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            var data = new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
            return data;
        }
    }
}
