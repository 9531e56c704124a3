/*
 * Runs two paged queries against the b_ware table of the database that db is connected to.
 * GetPtypeList returns products that have no matching RaldalinExtractProductSelect row for the
 * shop. GetPageUnitSkuList returns one row per product unit. Both follow the same order of calls
 * on the stateful db object: add parameters, set PageSize, register the SQL as derived table y
 * with its sort columns through AddSelect, then read rows and counts from GetResultToTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.JIEZUO.Base
{
    public class ExtractProduct : IExtractProduct
    {
        /// <summary>
        /// 获取未同步的商品代码
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Products with an empty usrCode are always left out, because usrCode becomes both
            // PtypeID and the sort key.
            string strWhere = " AND A.usrCode<>'' ";

            // Indexing dicWhere directly throws KeyNotFoundException when "IsIncludeReverse" is
            // missing, and a null value becomes -1. The condition sits inside the NOT EXISTS
            // subquery, so a product is hidden only by selection rows with the same
            // IsIncludeReverse value.
            string strIncludeReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));

            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The format string has no placeholder, so the keyword reaches SQL only through
                // @ErpProductName, wrapped in % for a contains match on flname.
                strWhere +=
                    string.Format(
                        " and (a.flname like @ErpProductName)",
                        query.keyword);

                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // {0} is the shop id and {2} the reverse condition, both inside the subquery, while
            // {1} holds the outer filters; reid is the product key compared with erpProductId.
            string strSql = string.Format(@"select reid as Prec,usrCode as PtypeID,flname as PFullName,0 Soncount,0 IsGroup,usrCode as PUserCode 
                      from b_ware a with (nolock)
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.reid = b.erpProductId and b.shopId = {0} {2}) {1} ", query.shopId, strWhere, strIncludeReverse);
            db.PageSize = query.pageSize;
            // The query is wrapped as derived table y and paged in order of y.PtypeID.
            db.AddSelect("(" + strSql + ")y", "y.PtypeID");
            int rowCount, pageCount;
            // rowCount and pageCount come back as out values from the same paged call that returns
            // the rows.
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }
        /// <summary>
        /// 查询分页对应ERP的SKU信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            // Only products with a non-empty usrCode and sonnum equal to 0 qualify, in every
            // branch of the union below.
            var strWhere = "c.usrCode<>'' and  c.sonnum=0  ";
            // A missing "skus" key throws, while a null value becomes "" and turns the filter off;
            // when set, it must equal usrCode exactly, not as a pattern.
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                strWhere +=
                    string.Format(
                        " and (c.usrCode = @skus)",
                        skus);

                db.AddInParam("skus", skus);
            }
            db.PageSize = query.pageSize;
            // Three UNION ALL branches emit unit1 always and unit2 or unit3 only when that unit
            // name is non-empty. A product with unit1 and unit3 set gives two rows with the same
            // skuId. The ec columns are empty strings in every branch.
            var strSql = @"
                             SELECT 
                            c.reid skuId,
                            c.usrCode skuCode,
                            c.flname skuName,
                            c.unit1 skuUnitName,
                            c.urate1 skuUnitRate,
                            c.barCode,
                            '' ecSkuId,
                            '' ecSkuCode,
                            '' ecSkuName
                            FROM b_ware C
                          WHERE " + strWhere + @"
                        union all
                        SELECT 
                               c.reid skuId,
                               c.usrCode skuCode,
                               c.flname skuName,
                               c.unit2 skuUnitName,
                               c.urate2 skuUnitRate,
                               c.barCode,
                               '' ecSkuId,
                               '' ecSkuCode,
                               '' ecSkuName
                               FROM b_ware C
                               WHERE  c.unit2<>'' and " + strWhere + @" 
                        union all
                        SELECT 
                              c.reid skuId,
                              c.usrCode skuCode,
                              c.flname skuName,
                              c.unit3 skuUnitName,
                              c.urate3 skuUnitRate,
                              c.barCode,
                              '' ecSkuId,
                              '' ecSkuCode,
                              '' ecSkuName
                              FROM b_ware C
                             WHERE   c.unit3<>'' and " + strWhere + @"  
                    ";
            // Sorting by SKUID, then unit name, rate and shop SKU id, keeps the rows of one product
            // with several units in a fixed order across pages.
            db.AddSelect("(" + strSql + ")y", "y.SKUID,y.skuUnitName,y.skuUnitRate,y.ecSkuId");
            int rowCount, pageCount;
            DataTable dt = db.GetResultToTable(query.pageIndex, out rowCount, out pageCount);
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
