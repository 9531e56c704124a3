/*
 * Gives the YingTongA5 product extractor its product and SKU queries and adds a per-shop item
 * class filter to each. Both queries end in a WHERE clause on display_flag, so the filter methods
 * only add "and ... in" to it. The filter text comes from GetQuerySpecialKeyWords for the shop.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YingTongA5
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        protected override string _dbFullName => "raldalin_sys_data..";

        protected override string GennerSqlWithSpecialFilter(string shopId)
        {
            string filter = base.GetQuerySpecialKeyWords(shopId);
            // An empty filter means no class restriction, and the plain query is returned.
            // Otherwise the text follows IN directly, so it must already be a list in parentheses.
            // For example, ('01','02') gives "... and item_class in ('01','02')".
            if (filter == "")
            {
                return _getProductSql;
            }
            else
            {
                return _getProductSql + " and  item_class in " + filter;
            }
        }

    
        /// <summary>
        /// Follows the same pattern as the product filter. The column is qualified as a.item_class
        /// because the SKU query joins t_item_unit.
        /// </summary>
        protected override string GennerSKUSqlWithSpecialFilter(string shopId)
        {
            string filter = base.GetQuerySpecialKeyWords(shopId);
            if (filter == "")
            {
                return _getProductSkuSql;
            }
            else
            {
                return _getProductSkuSql + " and  a.item_class in " + filter;
            }
        }

        /// <summary>
        /// display_flag=1 keeps only displayed items and leaves the query ending in a WHERE clause
        /// that the filter can extend.
        /// </summary>
        protected override string  _getProductSql => @"                                          
                            select a.item_no      Prec,
                                   a.item_no      PtypeID,
                                   a.item_name    PFullName,
                                   0              Soncount,
                                   a.item_barcode BarCode,
                                   0              IsGroup,
                                   a.item_no      PUserCode
                            from t_item_info a where a.display_flag=1 ";

        /// <summary>
        /// Returns one row per unit in t_item_unit, with item_pack as that unit's rate. An item
        /// with units of 1 and 24 therefore yields two SKUs. The inner join drops items that have
        /// no unit row.
        /// </summary>
        protected override string _getProductSkuSql => @"
                    select a.item_no      skuId,
                           a.item_no      skuCode,
                           a.item_name    skuName,
                           b.item_unit_no skuUnitName,
                           b.item_pack    skuUnitRate
                    from t_item_info a
                             inner join t_item_unit b on a.item_no = b.item_no
                    where a.display_flag = 1
            ";
    }
}
