/*
 * Builds the product and SKU queries for one ERP source. The overrides can narrow both queries to
 * certain goods categories for a shop, using values from GetQuerySpecialKeyWords; when that
 * returns an empty string, the full list of active goods is read.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DataBosch
{
    /// <summary>
    /// 商品
    /// </summary>
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// 数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                // The two trailing dots give a database..table prefix with the default schema.
                return "raldalin_sys_data..";
            }
        }
        /// <summary>
        /// 获取商品Sql 特殊条件过滤
        /// </summary>
        /// <returns></returns>
        protected override string GennerSqlWithSpecialFilter(string shopId)
        {
            // The value is placed straight after IN, so it must already be a parenthesized list
            // such as ('3','5').
            string _shopValues = GetQuerySpecialKeyWords(shopId);
            // An empty string means the shop has no filter, and the plain query returns every
            // active good.
            if (_shopValues == "") { return _getProductSql; }
            // b is the BEIM_GOODSORT alias, so the condition keeps goods whose category IDX is
            // listed, giving WHERE a.STOPUSE = 0 and b.IDX in ('3','5').
            return _getProductSql + " and   b.IDX  in " + _shopValues;
        }
        /// <summary>
        /// 获取商品Sql 特殊条件过滤 -- sku
        /// </summary>
        /// <returns></returns>
        protected override string GennerSKUSqlWithSpecialFilter(string shopId)
        {
            string _shopValues = GetQuerySpecialKeyWords(shopId);
            if (_shopValues == "") { return _getProductSkuSql; }
            // Applies the same category filter, but the SKU query names the category table sort
            // rather than b, so the alias here differs from the product filter.
            return _getProductSkuSql + " and sort.IDX in " + _shopValues;
        }
        protected override string _getProductSql
        {
            get
            {
                // The inner join drops goods whose SORTIDX has no BEIM_GOODSORT row. The query
                // ends in its WHERE clause, so the filter methods can append an and-condition to
                // it.
                return @"                                          
                                                    SELECT a.IDX      Prec,
                                                           a.IDX      PtypeID,
                                                           a.GOODNAME PFullName,
                                                           0          Soncount,
                                                           a.TIAOMA   BarCode,
                                                           0          IsGroup,
                                                           a.GOODCODE PUserCode
                                                    FROM BEIM_GOODS a
                                                             INNER JOIN dbo.BEIM_GOODSORT b ON a.SORTIDX = b.IDX
                                                    WHERE a.STOPUSE = 0 ";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // Returns one row per BEIM_GOODSUB entry, so a good with two unit rows gives two
                // SKUs that share skuId a.IDX but differ in unit name and rate. A good with no
                // unit row, or whose UNITIDX matches no BEIM_UNIT row, yields no SKU.
                return @"
                        SELECT a.IDX      skuId,
                               a.GOODCODE skuCode,
                               a.GOODNAME skuName,
                               c.UNIT     skuUnitName,
                               b.UNITRATE skuUnitRate
                        FROM dbo.BEIM_GOODs a
                                 inner join dbo.BEIM_GOODSUB b ON a.IDX = b.MAINTABLEIDX
                                 inner join dbo.BEIM_UNIT c ON b.UNITIDX = c.IDX
                                 inner join dbo.BEIM_GOODSORT sort on a.SORTIDX = sort.IDX
                        where a.STOPUSE = 0
            ";
            }
        }
    }
}
