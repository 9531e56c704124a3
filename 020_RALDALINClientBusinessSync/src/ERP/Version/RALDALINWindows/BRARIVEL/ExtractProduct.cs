/*
 * Supplies paged product data for a shop from the ERP table goods_002@sellplus: a flat category
 * list and a SKU list. Both methods follow the same sequence on db.MultiDb.DB. They add any filter
 * parameter, set PageSize, wrap the query as subquery y through AddSelect, and read one page with
 * GetResultToTable. The results are mapped into a PageResult with the page count, row count and
 * page size. Rows with an empty VGNO are excluded in both methods.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.BRARIVEL
{
    public class ExtractProduct : Base.ExtractProduct
    {
        #region 重构分类表数据

        /// <summary>
        /// 获取分类表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<PtypeInfo>> GetPtypeList(IDataBase db, QueryPageParam query)
        {
            // Only goods with a non-empty VGNO are returned as categories.
            string where = @" A.VGNO<>'' ";
            if (!string.IsNullOrWhiteSpace(query.keyword))
            {
                where += string.Format(" and (a.GName like @ErpProductName)", query.keyword);
                // The keyword is bound as a parameter with wildcards on both sides, so "milk"
                // matches any GName containing milk.
                db.MultiDb.DB.AddInParam("ErpProductName", "%" + query.keyword + "%");
            }
            // Only the {1} placeholder appears in the template, so the format call inserts just
            // the where clause. VGNO serves as both Prec and PtypeID, and every row is reported
            // with no children and not as a group.
            var sql = string.Format(@"select VGNO as Prec,VGNO as PtypeID,GName as PFullName,'0' Soncount,'0' IsGroup,GOODSNO as PUserCode 
                      from  goods_002@sellplus a
                      where {1}"
            , query.shopId
            , where, "");
           
            db.MultiDb.DB.PageSize = query.pageSize;
            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.PtypeID");
            int rowCount;
            int count;
            //抽取数据
            var dtIndex = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out count);
            return new PageResult<List<PtypeInfo>>()
            {
                data = dtIndex.ToEntitiyList<PtypeInfo>(),

                pageCount = count,
                rowCount = rowCount,
                pageSize = query.pageSize
            };

        }
        /// <summary>
        /// 重构SKU表数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public override PageResult<List<ErpSkuUnitInfo>> GetPageUnitSkuList(IDataBase db, QueryPageParam query)
        {
            string where = "c.VGNO<>'' ";

            // A null entry becomes an empty string, and an empty string means no SKU filter.
            var skus = query.dicWhere["skus"].ToStringIfNull("");
            if (!string.IsNullOrEmpty(skus))
            {
                where += " and (c.GOODSNO = @skus)";
                // The filter is an exact match on GOODSNO, not a pattern.
                db.MultiDb.DB.AddInParam("skus", skus);
            }
            db.MultiDb.DB.PageSize = query.pageSize;
            // Each goods row becomes one SKU with its unit name and a fixed unit rate of 1.
            var sql = @"
                             select  
                            VGNO as skuId,
                            GName as skuName,
                            CUSTOMNO as skuCode,
                            UName as  skuUnitName,
                            1 as skuUnitRate
                            from  goods_002@sellplus c
                          WHERE " + where + @"  
                    ";

            db.MultiDb.DB.AddSelect("(" + sql + ")y", "y.SKUID");
            int rowCount;
            int count;
            //抽取数据
            var dtIndex = db.MultiDb.DB.GetResultToTable(query.pageIndex, out rowCount, out count);
            return new PageResult<List<ErpSkuUnitInfo>>
            {
                data = dtIndex.ToEntitiyList<ErpSkuUnitInfo>(),

                pageCount = count,
                rowCount = rowCount,
                pageSize = query.pageSize
            };
        }

        #endregion
    }
}
