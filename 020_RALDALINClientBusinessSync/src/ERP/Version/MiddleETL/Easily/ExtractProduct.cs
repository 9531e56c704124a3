/*
 * Gives the base product extraction the Easily queries. Products are read from TB_GOODS, and SKUs
 * from TB_GOODS joined to TB_UNIT. Results go under the raldalin_sys_data prefix.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Easily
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
                // FG_NO serves as both Prec and PtypeID, and FG_ID as the user code. Soncount and
                // IsGroup are fixed at 0, so every product comes out as a single, ungrouped item.
                return @"
          select a.FG_NO as Prec,a.FG_NO as PtypeID,a.FG_NAME as PFullName,
          0 Soncount,0 IsGroup, a.FG_ID as PUserCode 
          from dbo.TB_GOODS a (NOLOCK)";
            }
        }

        protected override string _getProductSkuSql
        {
            get
            {
                // The inner join drops goods that have no TB_UNIT row. A good with several units
                // yields one row per unit, all sharing the same skuId (FG_NO) but with their own
                // unit name and rate.
                return @"
	                                SELECT 
	                                 a.FG_NO  skuId ,
                                     a.FG_ID  skuCode ,
                                     a.FG_NAME  skuName,
                                     B.FU_NAME  skuUnitName,
                                     B.FU_FUNCTION       skuUnitRate,
                                     ''      ecSkuId,
                                     ''      ecSkuCode,
                                     ''      ecSkuName,
                                     a.FG_BARCODE AS barCode
	                                 FROM dbo.TB_GOODS A (nolock)
	                                 INNER JOIN dbo.TB_UNIT b  (nolock) ON a.fg_no=b.fg_no
                            ";
            }
        }
    }
}
