/*
 * Gives the FXSMT product extractor its product and SKU queries over dbo.product. Products come
 * one row per ProdCode. SKUs come one row per unit the product has, with unit names looked up in
 * tUnitSet.
 */
using System;
using System.Linq;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.FXSMT
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        protected override string _dbFullName => "raldalin_sys_data..";

        /// <summary>
        /// ProdCode fills Prec, PtypeID and PUserCode alike. Every product is a leaf, with Soncount
        /// and IsGroup 0.
        /// </summary>
        protected override string _getProductSql =>
            @"
                                select a.ProdCode as Prec,a.ProdCode as PtypeID,a.ProdName as PFullName,
                                0 Soncount,0 IsGroup, a.ProdCode as PUserCode 
                                from dbo.product a (NOLOCK) ";

        /// <summary>
        /// The first branch gives the base unit (UnitCode) at rate 1. The second gives the package
        /// unit (PUnitCode) at rate PUnitAmt. Both use ProdCode as skuId, so a product with a
        /// single piece and a case of 12 yields two rows, with rates 1 and 12. The inner join drops
        /// a branch whose unit code has no row in tUnitSet, and UNION ALL keeps both rows even when
        /// the two unit codes are equal.
        /// </summary>
        protected override string _getProductSkuSql => @"
	                    select * from (
                                        SELECT 
                                        a.ProdCode  skuId ,
                                        a.ProdCode  skuCode ,
                                        a.ProdName  skuName,
                                        b.UnitName  skuUnitName,
                                        1       skuUnitRate,
                                        ''      ecSkuId,
                                        ''      ecSkuCode,
                                        ''      ecSkuName,
                                        a.BarCode AS barCode
                                        FROM  dbo.product a (NOLOCK) 
                                        inner join tUnitSet b (nolock) on a.UnitCode = b.UnitCode 
                                        union all 
                                        SELECT 
                                        a.ProdCode  skuId ,
                                        a.ProdCode  skuCode ,
                                        a.ProdName  skuName,
                                        b.UnitName  skuUnitName,
                                        a.PUnitAmt       skuUnitRate,
                                        ''      ecSkuId,
                                        ''      ecSkuCode,
                                        ''      ecSkuName,
                                        a.BarCode AS barCode
                                        FROM  dbo.product a (NOLOCK) 
                                        inner join tUnitSet b (nolock) on a.PUnitCode = b.UnitCode 
                                        ) a 
            ";
    }
}
