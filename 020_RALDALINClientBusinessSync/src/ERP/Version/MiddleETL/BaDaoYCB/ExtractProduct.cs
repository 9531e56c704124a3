/*
 * Supplies the product and SKU queries that the base product extraction runs against this ERP's
 * kucshp_info table, plus the raldalin_sys_data prefix for the sync tables. Both queries keep only
 * rows with peij_hide = 1 and read with the NOLOCK hint.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BaDaoYCB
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
                // peij_no serves as both PtypeID and PUserCode; every product is reported as a
                // non-group with no children.
                return @"
                                select a.reco_no1 as Prec,a.peij_no as PtypeID,a.peij_mc as PFullName,
                                0 Soncount,0 IsGroup, a.peij_no as PUserCode 
                                from dbo.kucshp_info a (NOLOCK) where a.peij_hide=1";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // Each product yields one SKU in its own unit at rate 1, with peij_tiaoma as
                // barcode and the ec fields empty.
                return @"
	                     SELECT 
                         a.reco_no1  skuId ,
                         a.peij_no  skuCode,
                         a.peij_mc  skuName,
                         a.peij_dw  skuUnitName,
                         1       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.peij_tiaoma AS barCode
                         FROM  dbo.kucshp_info a (NOLOCK) where a.peij_hide=1";
            }
        } 
    }
}
