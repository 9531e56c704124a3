/*
 * Builds the product and SKU queries for one ERP source from the CPZL table, skipping rows whose
 * CPBH is ---. Values from GetQuerySpecialKeyWords can narrow both queries for a shop. Each
 * product also yields an extra SKU for every filled secondary unit.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FKSWGLXT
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
            // The value follows IN directly, so it must be a parenthesized list such as ('A','B').
            string _shopValues = GetQuerySpecialKeyWords(shopId);
            // An empty string means no filter, so all products except the --- rows are read.
            if (_shopValues == "") { return _getProductSql; }
            // Appended after the existing where clause, giving where a.CPBH != '---' and
            // item_class in ('A','B').
            return _getProductSql + " and  item_class in " + _shopValues;
        }
        /// <summary>
        /// 获取商品Sql 特殊条件过滤 -- sku
        /// </summary>
        /// <returns></returns>
        protected override string GennerSKUSqlWithSpecialFilter(string shopId)
        {
            // The same shop values are used here, but they are matched against a.PP instead of
            // item_class.
            string _shopValues = GetQuerySpecialKeyWords(shopId);
            // An empty string returns the unfiltered three-part SKU query.
            if (_shopValues == "") { return _getProductSkuSql; }
            // string.Replace changes every occurrence, and the text appears once in each of the
            // three UNION branches, so all branches get the PP filter. The match is on exact text,
            // so any edit to that where clause in the SKU query stops the filter from being
            // inserted.
            return _getProductSkuSql.Replace("where a.CPBH != '---'", "where a.CPBH != '---' and  a.PP in " + _shopValues);
        }
        protected override string _getProductSql
        {
            get
            {
                // CPBH fills Prec, PtypeID and PUserCode, and TM becomes BarCode.
                return @"                                          
                                select a.CPBH AS Prec,
                                a.CPBH AS PtypeID,
                                a.PM   AS PFullName,
                                0      AS Soncount,
                                a.TM   AS BarCode,
                                0      AS IsGroup,
                                a.CPBH AS PUserCode
                                from CPZL a (nolock)
                                where a.CPBH != '---' ";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // Returns up to three rows per product, all sharing skuId CPBH. The first row is
                // the base unit DW with rate 1. DW1 with rate HSGX1 is added when DW1 is not empty
                // and HSGX1 is not 0, and DW2 with rate HSGX under the same test. For example, a
                // product with DW1 set, HSGX1 of 12 and DW2 empty gives two rows.
                return @"
                        select a.CPBH  AS skuId,
                                a.CPBH  AS skuCode,
                                a.PM    AS skuName,
                                a.DW   AS skuUnitName,
                                1 AS skuUnitRate
                        from CPZL a (nolock)
                        where a.CPBH != '---'
                        UNION all
                        select a.CPBH  AS skuId,
                                a.CPBH  AS skuCode,
                                a.PM    AS skuName,
                                a.DW1   AS skuUnitName,
                                a.HSGX1 AS skuUnitRate
                        from CPZL a (nolock)
                        where a.CPBH != '---'
                        and a.DW1 != ''
                        and a.HSGX1 != 0

                        UNION all
                        select a.CPBH AS skuId,
                                a.CPBH AS skuCode,
                                a.PM   AS skuName,
                                a.DW2  AS skuUnitName,
                                a.HSGX AS skuUnitRate
                        from CPZL a (nolock)
                        where a.CPBH != '---'
                        and a.DW2 != ''
                        and a.HSGX != 0
            ";
            }
        }
    }
}
