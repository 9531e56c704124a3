/*
 * Supplies LaLaGou product and SKU queries over base_spb to the shared product extractor. Products
 * come back flat, with spid repeated as Prec, PtypeID and PUserCode.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.LaLaGou
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        protected override string _getProductSql
        {
            get
            {
                return @"
                            select a.spid as Prec,a.spid as PtypeID,a.spmc as PFullName,
                            0 Soncount,0 IsGroup, a.spid as PUserCode 
                            from dbo.base_spb a (NOLOCK)";
            }
        }

        protected override string _getProductSkuSql
        {
            get
            {
                // Rows come only from the inner join with base_spdwb. An item with no unit row
                // there gets no SKU at all, and an item with three unit rows gets three SKUs, each
                // with that row's rate.
                return @"
                             SELECT 
                                a.spid  skuId ,
                                a.spid  skuCode ,
                                a.spmc  skuName,
                                b.jldw_desc  skuUnitName,
                                b.rate        skuUnitRate,
                                ''      ecSkuId,
                                ''      ecSkuCode,
                                ''      ecSkuName,
                                a.sptm AS barCode
                                FROM  dbo.base_spb a (NOLOCK) 
                                INNER JOIN dbo.base_spdwb b (NOLOCK) ON a.spid=b.spid
            ";
            }
        }
    }
}
