/*
 * Gives the base product extraction the JIARISOFT queries, both read from table sp under the
 * raldalin_sys_data prefix.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JIARISOFT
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
                // sp_bh serves as Prec, PtypeID and PUserCode at once. Soncount and IsGroup are
                // fixed at 0, so no product is treated as a group.
                return @"
                                select a.sp_bh as Prec,a.sp_bh as PtypeID,a.sp_mc as PFullName,
                                0 Soncount,0 IsGroup, a.sp_bh as PUserCode 
                                from dbo.sp a (NOLOCK)";

            }
        }

        protected override string _getProductSkuSql
        {
            get
            {
                // Each product is read from a single table, so it yields exactly one SKU. The unit
                // rate is fixed at 1, the unit name comes from sp_dw and the barcode from sp_txm.
                return @"
                             SELECT 
                                    a.sp_bh  skuId ,
                                    a.sp_bh  skuCode ,
                                    a.sp_mc  skuName,
                                    a.sp_dw  skuUnitName,
                                    1       skuUnitRate,
                                    ''      ecSkuId,
                                    ''      ecSkuCode,
                                    ''      ecSkuName,
                                    a.sp_txm AS barCode
                                    FROM  dbo.sp a (NOLOCK) 
            ";
            }
        }
    }
}
