/*
 * Serves two paged product lookups on the ERP D_Goods table. GetPtypeList lists goods not yet
 * selected for the shop, with an optional keyword filter. GetPageUnitSkuList lists one row per
 * goods unit, optionally for one SKU code. Both build SQL text, set db.PageSize, register the text
 * with AddSelect as a derived table y with a paging key, and read the page through
 * GetResultToTable.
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
using System.Linq;


namespace RALDALIN.Client.Business.Sync.ERP.Version.SSS4.Base
{
    public class ExtractProduct : IExtractProduct
    {
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
           
            // Only D_Goods rows with SONCOUNT 0 are listed, which is why the select can report
            // Soncount and IsGroup as the constant 0.
            string sqlfrom = " AND A.SONCOUNT=0 ";
            // The flag goes into the SQL text as a number after ToInt32IfNull, with -1 as its
            // fallback argument. It narrows the not-exists check to selections that have the same
            // flag.
            string isIncludeReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword itself goes in through parameters, as a LIKE match anywhere in
                // fullname or an exact personcode match. For example, the keyword ab gives %ab%
                // and ab.
                sqlfrom += string.Format(" and (a.fullname like @ErpProductName or a.personcode = @erpNo )", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
                db.AddInParam("erpNo", query.keyword ?? "");
            }


            // Leaves out products this shop has already selected in RaldalinExtractProductSelect
            // with the same IsIncludeReverse flag, so only products not yet picked are listed.
            string sql = string.Format(@"  select a.id as Prec,a.id as PtypeID,a.fullname as PFullName,
                            0 Soncount,0 IsGroup, a.personcode as PUserCode 
                            from [dbo].[D_Goods] a (NOLOCK)
                            where not exists(select b.erpproductid from {0}RaldalinExtractProductSelect b where a.id = b.erpProductId and b.shopId = {1} {2}) {3} ", "raldalin_sys_data..", query.shopId, isIncludeReverse, sqlfrom)

;
            db.PageSize = query.pageSize;
            // PageSize must be set before this call. y.PtypeID is the paging key, and
            // GetResultToTable returns the page and fills rowCount and pageCount.
            db.AddSelect("(" + sql + ")y", "y.PtypeID");
            int rowCount, pageCount;
            var dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);


            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        /// <summary>
        /// 获取分页SPU商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query">分页查询参数</param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {

            // Starts with 1=1 so that the optional SKU condition can be appended with and.
            string where = " 1=1  ";

            string skus = query.dicWhere["skus"].ToStringIfNull("");
            // The SKU filter is an exact match on personcode, which the inner select exposes as
            // skuCode.
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (a.skuCode = @skus)";
                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            // The inner join gives one row per D_GoodsUnit entry of a product, so a product with
            // three units yields three rows and goods with no unit rows are left out. The ec
            // columns come back as empty strings.
            string sql = @"
                          
                           SELECT A.* FROM (
                                    select 
                                    a.id  skuId ,
                                    a.personcode  skuCode ,
                                    a.fullname  skuName,
                                    b.UFULLName  skuUnitName,
                                    b.URate       skuUnitRate,
                                    ''      ecSkuId,
                                    ''      ecSkuCode,
                                    ''      ecSkuName,
                                    b.barcode AS barCode
                                    from [dbo].[D_Goods] A (NOLOCK)
                                    INNER JOIN [dbo].[D_GoodsUnit] B (NOLOCK) ON A.ID=B.Gid
                            )
                          A
                          WHERE " + where + @"  
                    ";

            // Paging on SKUID, then unit name, rate and shop SKU id, so the unit rows of a product
            // keep a fixed order across pages.
            db.AddSelect("(" + sql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");

            int rowCount, pageCount;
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
