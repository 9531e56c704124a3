/*
 * Provides the SUDA 5395 product and SKU queries that the MiddleETL product extractor runs.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V5395
{
    public class ExtractProduct : Version.MiddleETL.Base.ExtractProduct
    {
        /// <summary>
        /// 组装查询商品Sql
        /// </summary>
        protected override string _getProductSql
        {
            get
            {
                // goodsid serves as both Prec and PtypeID, and the code is returned as PUserCode.
                return @"
                             select a.goodsid as Prec,a.goodsid as PtypeID,a.name as PFullName,
                             0 Soncount,0 IsGroup, a.code as PUserCode 
                             from dbo.l_goods a (NOLOCK) ";
            }
        }

        protected override string _getProductSkuSql
        {
            get
            {
                // Returns one row per unit in l_goodsunit, so goods with no unit row are absent.
                // Units with rate 0 are skipped, and a null barcode becomes an empty string.
                // Example: goods with units of rate 1 and rate 24 give two SKU rows.
                return @"
                            SELECT 
                            a.goodsid  skuId ,
                            a.code  skuCode ,
                            a.name skuName,
                            b.unitname  skuUnitName,
                            b.rate       skuUnitRate,
                            ''      ecSkuId,
                            ''      ecSkuCode,
                            ''      ecSkuName,
                            ISNULL(b.barcode,'') AS barCode
                            FROM  dbo.l_goods a (NOLOCK) 
                            INNER JOIN dbo.l_goodsunit b (NOLOCK) ON a.goodsid=b.goodsid
                            WHERE b.rate<>0
            ";
            }
        }
    }
}
