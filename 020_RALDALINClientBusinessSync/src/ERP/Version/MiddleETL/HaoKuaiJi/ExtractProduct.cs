/*
 * Gives the base product extractor HaoKuaiJi's product and SKU queries and narrows them by
 * shop-specific keywords. Both Genner methods start from the matching query text. When
 * GetQuerySpecialKeyWords returns a non-empty string, they append an IN filter on goodsCode. Each
 * query already ends in a WHERE clause, so the appended "and" joins onto it.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HaoKuaiJi
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }

        protected override string GennerSqlWithSpecialFilter(string shopId)
        {
            string specialKey = GetQuerySpecialKeyWords(shopId);
            // An empty keyword string means no filter. Otherwise the keyword text is spliced in
            // exactly as returned; for example, 'A1','B2' yields "and a.goodsCode in ('A1','B2')".
            if (specialKey == "") return _getProductSql;
            return _getProductSql + " and  a.goodsCode in (" + specialKey + ")";
        }

        protected override string GennerSKUSqlWithSpecialFilter(string shopId)
        {
            var specialKey = GetQuerySpecialKeyWords(shopId);
            // Same rule as the product query, applied to the end of the SKU query.
            if (specialKey == "") return _getProductSkuSql;
            return _getProductSkuSql + " and  a.goodsCode in (" + specialKey + ")";
        }

        /// <summary>
        /// Lists active goods (usedflag = 1). goodsno serves as record, type id and user code, and
        /// every row is reported as a non-group item with zero children.
        /// </summary>
        protected override string _getProductSql
        {
            get
            {
                return @"                                          
                            SELECT  a.goodsno      Prec,
                                    a.goodsno      PtypeID,
                                    a.Goodsname    PFullName,
                                    0              Soncount,
                                    a.barcode      BarCode,
                                    0              IsGroup,
                                    a.goodsno      PUserCode
                            from dbo.goods a where a.usedflag=1 ";
            }
        }

        /// <summary>
        /// The inner join yields one row per GoodsSpec row of an item. An item with two such rows
        /// therefore gives two SKUs that share one skuId but differ in unit name and relation rate.
        /// Items with no GoodsSpec row are dropped.
        /// </summary>
        protected override string _getProductSkuSql
        {
            get
            {
                return @"
                       select a.goodsno      skuId,
                              a.goodsno      skuCode,
                              a.Goodsname    skuName,
                              b.Goodsunit skuUnitName,
                              b.relation    skuUnitRate
                       from dbo.goods a
                                inner join dbo.GoodsSpec b on a.goodsno = b.goodsno
                       where a.usedflag = 1
            ";
            }
        }
    }
}
