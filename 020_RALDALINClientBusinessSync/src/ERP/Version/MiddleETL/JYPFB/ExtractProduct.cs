/*
 * Gives the base product extraction the JYPFB queries, both read from t_bm_sp under the
 * raldalin_sys_data prefix.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JYPFB
{
    public class ExtractProduct : Base.ExtractProduct
    {
        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }

        protected override string _getProductSql
        {
            get
            {
                // Bm serves as Prec, PtypeID and PUserCode. The NOT IN clause removes two
                // bracketed adjustment entries for rounding and discount amounts, so they never
                // appear as products.
                return @"
                                select a.Bm as Prec,a.Bm as PtypeID,a.Mc as PFullName,
                                0 Soncount,0 IsGroup, a.Bm as PUserCode 
                                from dbo.t_bm_sp a (NOLOCK) WHERE a.Bm NOT IN ('[抹零金额]','[折让金额]')";
            }
        }

        protected override string _getProductSkuSql
        {
            get
            {
                // The same two entries are excluded here, so the SKU list matches the product
                // list. Each product yields one SKU with the unit rate fixed at 1.
                return @"
	                     SELECT 
                         a.bm  skuId ,
                         a.bm  skuCode ,
                         a.mc  skuName,
                         a.jldw  skuUnitName,
                         1       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.barcode AS barCode
                         FROM  dbo.t_bm_sp a (NOLOCK) where a.Bm NOT IN ('[抹零金额]','[折让金额]')
            ";
            }
        }
    }
}
