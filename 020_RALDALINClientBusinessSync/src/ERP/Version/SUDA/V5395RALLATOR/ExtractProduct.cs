/*
 * Provides the product and SKU queries used by the base MiddleETL product extraction for SUDA
 * V5395RALLATOR.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SUDA.V5395RALLATOR
{
    public class ExtractProduct : MiddleETL.Base.ExtractProduct
    {
        /// <summary>
        /// goodsid fills both Prec and PtypeID, and Soncount and IsGroup are fixed at 0, so every
        /// row is a plain item with no hierarchy.
        /// </summary>
        protected override string _getProductSql
        {
            get
            {
                return @"
                             select a.goodsid as Prec,a.goodsid as PtypeID,a.name as PFullName,
                             0 Soncount,0 IsGroup, a.code as PUserCode 
                             from dbo.l_goods a (NOLOCK) ";
            }
        }

        /// <summary>
        /// Returns one row per unit of each goods, with the unit's rate as skuUnitRate. Units with
        /// rate 0 are excluded, a null barcode becomes an empty string, and the e-commerce fields
        /// are left empty.
        /// </summary>
        protected override string _getProductSkuSql
        {
            get
            {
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
