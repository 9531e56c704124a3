/*
 * Supplies the product and SKU queries for one ERP source as Base.ExtractProduct overrides. Both
 * read every dc_item_info row with no filter, giving one product and one SKU per item.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBGYLGLYXGS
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
        protected override string _getProductSql
        {
            get
            {
                // item_no fills Prec, PtypeID and PUserCode, and item_subno is reported as
                // BarCode. The query has no WHERE clause.
                return @"                                          
                   select a.item_no      Prec,
                          a.item_no      PtypeID,
                          a.item_name    PFullName,
                          0              Soncount,
                          a.item_subno BarCode,
                          0              IsGroup,
                          a.item_no      PUserCode
                   from dc_item_info a ";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // skuId equals the product's item_no, unitNo gives the unit name and the rate is
                // fixed at 1, so each item has exactly one SKU.
                return @"
                                select a.item_no   skuId,
                                       a.item_no   skuCode,
                                       a.item_name skuName,
                                       a.unitNo    skuUnitName,
                                       1           skuUnitRate
                                from dc_item_info a
                ";
            }
        }
    }
}
