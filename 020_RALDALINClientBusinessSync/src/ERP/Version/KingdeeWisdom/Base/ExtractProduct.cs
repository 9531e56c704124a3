/*
 * Reads Kingdee Wisdom product data from its products table into paged results. GetPtypeList lists
 * the products not yet recorded as extracted for a shop, and GetPageUnitSkuList lists every
 * undeleted product once per unit. Both follow the same pattern: register parameters on the shared
 * db object, set PageSize, wrap the SQL as derived table y through AddSelect, then call
 * GetResultToTable with the page index and copy its row and page counts into the result.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.QueryParam;
using System.Collections.Generic;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.LANMENEX;


namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeWisdom.Base
{
    /// <summary>
    /// erp分销商、产品信息读取数据库
    /// </summary>
    /// 
   public class ExtractProduct : IExtractProduct
    {
       #region 获取出库产品分页列表
       /// <summary>
       /// Pages the products not yet recorded in RaldalinExtractProductSelect for this shop under the
       /// same IsIncludeReverse flag.
       /// </summary>
       public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
       {
           var where = " ";
           // A missing or non-numeric IsIncludeReverse becomes -1, and the integer is formatted
           // straight into the subquery, so exclusion only counts selections made under the same
           // flag.
           var reverseWhere = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
           if (!string.IsNullOrWhiteSpace(query.keyword))
           {
               where += string.Format(" and (a.name like @ErpProductName)", query.keyword);
               // The keyword is matched anywhere in the name through a parameter, with % wildcards
               // added on both sides.
               db.AddInParam("ErpProductName", "%" + query.keyword + "%");
           }
           // {1} sits inside the NOT EXISTS subquery and narrows which selections exclude a
           // product; {0} filters the outer product rows.
           var sql = string.Format(@" select a.id as Prec,a.id as PtypeID,a.name as PFullName,
                            0 Soncount,0 IsGroup, a.code as PUserCode 
                            from products a 
                            where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.id = b.erpProductId and b.shopId = @shopId {1}) {0} ", where, reverseWhere);
           db.AddInParam("shopId", query.shopId);
           db.PageSize = query.pageSize;
           db.AddSelect("(" + sql + ")y", "y.PtypeID");
           var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
           return new PageResult<List<PtypeInfo>>
           {
               data = dt.ToEntitiyList<PtypeInfo>(),
               pageCount = pageCount,
               rowCount = rowCount,
               pageSize = query.pageSize
           };
       }
       #endregion

       #region 获取提取的商品列表 GetPageUnitSkuList
       /// <summary>
       /// 获取提取的商品列表
       /// </summary>
       /// <param name="db"></param>
       /// <param name="query"></param>
       /// <returns></returns>
       public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
       {
           // Starts with 1=1 so the optional filter can always be appended with and.
           string where = " 1=1  ";

           // skus is compared for equality against a single skuCode and is not split into a list.
           var skus = query.dicWhere["skus"].ToStringIfNull("");

           if (!string.IsNullOrEmpty(skus))
           {
               where += " and (a.skuCode = @skus)";
               db.AddInParam("skus", skus);
           }
           db.PageSize = query.pageSize;
           // UNION ALL gives each product a base-unit row with rate 1 and, when unit2 is
           // non-empty, a second row for unit2 with rate ratio, so a product with both units
           // appears twice with the same skuId. The ec columns are returned empty.
           string sql = @"
                          
                           SELECT A.* FROM (
                                     SELECT 
                                     a.id    skuId ,
                                     a.code  skuCode ,
                                     a.name  skuName,
                                     a.unit  skuUnitName,
                                     1       skuUnitRate,
                                     ''      ecSkuId,
                                     ''      ecSkuCode,
                                     ''      ecSkuName
                                     FROM    products a  where is_del=0
                                     UNION ALL 
                                     SELECT 
                                     a.id    skuId ,
                                     a.code  skuCode ,
                                     a.name  skuName,
                                     a.unit2  skuUnitName,
                                     ratio   skuUnitRate,
                                     ''      ecSkuId,
                                     ''      ecSkuCode,
                                     ''      ecSkuName
                                     FROM    products a  where is_del=0 AND unit2<>'' 
                                )
                          A
                          WHERE " + where + @"  
                    ";
           db.AddSelect("(" + sql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");

           var dt = db.GetResultToTable(query.pageIndex, out int rowCount, out int pageCount);
           return new PageResult<List<ErpSkuUnitInfo>>
           {
               data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
               pageCount = pageCount,
               rowCount = rowCount,
               pageSize = query.pageSize
           };
       }
       #endregion

    }
}
