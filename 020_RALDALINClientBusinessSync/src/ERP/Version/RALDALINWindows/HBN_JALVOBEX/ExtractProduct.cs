/*
 * Reads goods rows from the "invoicing"."vdj_goods_MSJP" view and returns them as paged category
 * and SKU-unit lists, overriding the BRARIVEL extractor. Each method builds a filter, wraps its
 * query as a derived table "y" on db.MultiDb.DB with a sort column, and reads one page with
 * GetResultToTable. The pager returns the row and page counts, which are copied into the
 * PageResult together with the mapped rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.HBN_JALVOBEX
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL.ExtractProduct
    {
        /// <summary>
        /// 获取相关分类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            string whereSql = " A.code<>'' ";
            string whereSql2 = string.Format(@" and b.IsIncludeReverse ={0}",
                query.dicWhere["IsIncludeReverse"].ToInt32IfNull(-1));
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                // The keyword reaches the query only through the @ErpProductName parameter,
                // wrapped in % on both sides so it matches any part of the name; this format
                // string has no placeholder, so the keyword is never pasted into the SQL text.
                whereSql += string.Format(" and (a.name like @ErpProductName)", query.keyword);
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // Each goods row is returned as a flat category with Soncount and IsGroup fixed at
            // '0', so callers see no hierarchy.
            string sql =
                string.Format(
                    @"select id as Prec,id as PtypeID,name as PFullName,'0' Soncount,'0' IsGroup,code as PUserCode 
                      from ""invoicing"".""vdj_goods_MSJP"" a
                      where {1}",
                                      query.shopId, whereSql, whereSql2);
            db.MultiDb.DB.PageSize = query.pageSize;
            // The query becomes a derived table "y" that is sorted by y.PtypeID, so page
            // boundaries stay stable between calls.
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            int count, pageCount;
            System.Data.DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<PtypeInfo>>()
            {
                data = dt.ToEntitiyList<PtypeInfo>(),
                pageCount = pageCount,
                rowCount = count,
                pageSize = query.pageSize
            };
        }

        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string whereSql = "c.code<>'' ";
            string skus = query.dicWhere["skus"].ToStringIfNull("");
            // An empty or missing "skus" value leaves only the non-empty-code filter, so every
            // goods row is returned page by page.
            if (!string.IsNullOrEmpty(skus))
            {
                // The whole string is matched exactly against c.code, so "A1" matches only code A1
                // and not a list of codes.
                whereSql += " and (c.code = @skus)";
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;

            // Every goods row maps to a single SKU whose unit is main_unit and whose unit rate is
            // fixed at 1.
            string sql = @" 
                             select  
                           id as skuId,
                             name as skuName,
                             code as skuCode,
                             main_unit as  skuUnitName,
                             1 as skuUnitRate
                             from  ""invoicing"".""vdj_goods_MSJP"" c
                          WHERE " + whereSql + @"  
                    ";
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID");
            int count, pageCount;
            System.Data.DataTable dt = db.MultiDb.DB.GetResultToTable(query.pageIndex, out count, out pageCount);
            return new PageResult<List<ErpSkuUnitInfo>>()
            {
                data = dt.ToEntitiyList<ErpSkuUnitInfo>(),
                pageCount = pageCount,
                rowCount = count,
                pageSize = query.pageSize
            };
        }
    }
}
