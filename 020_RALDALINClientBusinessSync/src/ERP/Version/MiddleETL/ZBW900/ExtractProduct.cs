/*
 * Gives the ZBW900 product extractor its product and SKU queries, both over bi_t_item_info with
 * one row per item.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.ZBW900
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        protected override string _dbFullName => "raldalin_sys_data..";

        /// <summary>
        /// item_no fills Prec and PtypeID, and item_subno fills the user code. Soncount and IsGroup
        /// are fixed at 0.
        /// </summary>
        protected override string _getProductSql =>
            @"
                                select a.item_no as Prec,a.item_no as PtypeID,a.item_name as PFullName,
                                0 Soncount,0 IsGroup, a.item_subno as PUserCode 
                                from dbo.bi_t_item_info a (NOLOCK)";

        /// <summary>
        /// Each item yields one SKU in its unit_no unit at rate 1, with barcode taken from the
        /// barcode column and empty e-commerce fields.
        /// </summary>
        protected override string _getProductSkuSql => @"
	                     SELECT 
                         a.item_no  skuId ,
                         a.item_subno  skuCode,
                         a.item_name  skuName,
                         a.unit_no  skuUnitName,
                         1       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.barcode AS barCode
                         FROM  dbo.bi_t_item_info a (NOLOCK) 
            ";
    }
}
