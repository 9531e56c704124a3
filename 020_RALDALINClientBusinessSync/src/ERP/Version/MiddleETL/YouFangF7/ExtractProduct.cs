/*
 * Gives the YouFangF7 product extractor its product and SKU queries, both over spInfo with one row
 * per item.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.YouFangF7
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        protected override string _dbFullName => "raldalin_sys_data..";

        /// <summary>
        /// spBh fills Prec and PtypeID, while spZbm fills PUserCode. Every product is a leaf.
        /// </summary>
        protected override string _getProductSql =>
            @"
                                select 
                                    a.spBh as Prec,
                                    a.spBh as PtypeID, 
                                    a.spZbm as PUserCode,
                                    a.spMc as PFullName,
                                    0 Soncount,
                                    0 IsGroup
                                from dbo.spInfo a (NOLOCK)";

        /// <summary>
        /// skuId is spBh and skuCode is spZbm. Each item has one SKU in unit spDw at rate 1, with
        /// spTxm as the barcode.
        /// </summary>
        protected override string _getProductSkuSql => @"
	                     SELECT 
                             a.spBh  skuId ,
                             a.spZbm skuCode,
                             a.spMc  skuName,
                             a.spDw  skuUnitName,
                             1       skuUnitRate,
                             ''      ecSkuId,
                             ''      ecSkuCode,
                             ''      ecSkuName,
                             a.spTxm AS barCode
                         FROM  dbo.spInfo a (NOLOCK) 
            ";
    }
}
