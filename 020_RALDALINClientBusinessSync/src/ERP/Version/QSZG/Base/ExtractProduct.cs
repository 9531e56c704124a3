/*
 * Reads products from the ERP's GOODS table for two paged screens: a product picker and a
 * unit-conversion list. Each public method builds a FIRST/SKIP page query, runs it, then runs a
 * count query from a private companion that rebuilds the same filter and parameters. It then turns
 * the total into a page count by ceiling division. The picker excludes goods already recorded for
 * the shop in RaldalinExtractProductSelect, and the unit list can narrow to a single code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure.DataBase;
using System.Data;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure;
using System.IO.Compression;
using RALDALIN.Client.Infrastructure.Config;
using System.Data.Common;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Model.LANMENEX;


namespace RALDALIN.Client.Business.Sync.ERP.Version.QSZG.Base
{
    /// <summary>
    /// 基础码提取类
    /// </summary>
    public class ExtractProduct:IExtractProduct
    {
        #region 商品选择

        /// <summary>
        /// 获取产品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string where = " AND A.CODE_<>'' ";
            // -1 is passed as the fallback, so a missing or unreadable IsIncludeReverse still
            // produces the clause " and b.IsIncludeReverse =-1".
            string isincludeReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.NAME_ like @ErpProductName)", query.keyword);
                // The keyword is wrapped in % on both sides, so names containing it anywhere
                // match.
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // pageIndex is 1-based: pageSize 20 and pageIndex 3 give " FIRST 20 SKIP 40".
            string PageInfo = string.Format(" FIRST {0} SKIP {1}", query.pageSize, (query.pageIndex - 1) * query.pageSize);

            // The first format inserts the paging text and re-emits placeholders. The shopId slot
            // becomes {0}, the slot inside the subquery becomes {2} and the trailing slot becomes
            // {1}. The next format therefore puts the reverse filter inside the NOT EXISTS
            // subquery and the keyword filter on GOODS.
            string sql = string.Format(@"select {0} A.ID_ as Prec,CODE_ as PtypeID,NAME_ as PFullName,0 Soncount,0 IsGroup,CODE_ as PUserCode
                      FROM GOODS A
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.usercode = b.erpProductId and b.shopId = {1} {2}) {3} ", PageInfo, "{0}", "{2}", "{1}");

            sql = string.Format(sql, query.shopId, where, isincludeReverse);

            DataTable dt = db.GetDataTable(sql);

            // Despite its name, pageCount holds the total row count.
            int pageCount = db.GetString(GennerOrderIndexSqlCount(db, query)).ToInt32IfNull();

            return new PageResult<List<PtypeInfo>>
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = Math.Ceiling(pageCount * 1M / query.pageSize).ToString().ToInt32IfNull(),
                rowCount = pageCount,
                pageSize = query.pageSize
            };
        }

        /// <summary>
        /// Builds the unpaged count for GetPtypeList with the same placeholder reordering, so the
        /// totals match the listed rows.
        /// </summary>
        private string GennerOrderIndexSqlCount(IDataBase db, QueryPageParam query)
        {
            string where = " AND A.CODE_<>'' ";
            string isincludeReverse = string.Format(" and b.IsIncludeReverse ={0}", query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.NAME_ like @ErpProductName)", query.keyword);
                db.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            string sql = string.Format(@"select count(1)
                      FROM GOODS A
                      where not exists(select b.erpproductid from RaldalinExtractProductSelect b where a.usercode = b.erpProductId and b.shopId = {0} {1}) {2} ", "{0}", "{2}", "{1}");

            sql = string.Format(sql, query.shopId, where, isincludeReverse);
            return sql;
        }


        #endregion


        #region 单位换算交换

        /// <summary>
        /// 获取sku单位换算
        /// </summary>     
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
 
            // An empty value means no code filter; otherwise the match is exact equality on CODE_.
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            string whereSql = " A.CODE_<>'' ";
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql += " and (a.CODE_ = @skus)";
                db.AddInParam("skus", skus);
            }
            string PageInfo = string.Format(" FIRST {0} SKIP {1}", query.pageSize, (query.pageIndex - 1) * query.pageSize);
            // The ec* columns are selected as empty strings so each row maps onto ErpSkuUnitInfo
            // with those fields blank.
            string sql = string.Format(@"select "+ PageInfo + @"  A.ID_ as skuId,CODE_ as skuCode,NAME_ as skuName,
                                    UNIT AS  skuUnitName,RATE as  skuUnitRate ,'' AS ecSkuId,'' AS ecSkuCode,'' AS ecSkuName
                                    FROM GOODS A  where " + whereSql);

            DataTable dt = db.GetDataTable(sql);
            
            int pageCount = db.GetString(GetPageUnitSkuListCount(db, query)).ToInt32IfNull();



            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = Math.Ceiling(pageCount * 1M / query.pageSize).ToString().ToInt32IfNull(),
                rowCount = pageCount,
                pageSize = query.pageSize
            };
        }
        /// <summary>
        /// Builds the count for GetPageUnitSkuList from the same filter but without paging.
        /// </summary>
        private string GetPageUnitSkuListCount(IDataBase db, QueryPageParam query)
        {
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            string whereSql = " A.CODE_<>'' ";
            if (!string.IsNullOrEmpty(skus))
            {
                whereSql += " and (a.CODE_ = @skus)";
                db.AddInParam("skus", skus);
            }
            string sql = string.Format(@"select count(1) FROM GOODS A where " + whereSql);
            return sql;
        }
        #endregion
    }
}
