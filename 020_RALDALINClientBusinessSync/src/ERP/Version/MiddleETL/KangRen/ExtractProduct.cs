/*
 * Supplies KangRen's product and SKU queries over jxglspms to the base product extractor; the
 * shop-specific filter methods are not overridden here.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KangRen
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        protected override string _dbFullName
        {
            get
            {
                return "raldalin_sys_data..";
            }
        }

        /// <summary>
        /// Only rows whose spdw and fzdw are both non-empty are listed. spdm is used as record,
        /// type id and user code.
        /// </summary>
        protected override string _getProductSql
        {
            get
            {
                return @"
                                      select a.spdm as Prec,a.spdm as PtypeID,a.spmc as PFullName,
                                      0 Soncount,0 IsGroup, a.spdm as PUserCode 
                                      from dbo.jxglspms a (NOLOCK) 
                                      where spdw<>'' and fzdw<>'' ";
            }
        }

        /// <summary>
        /// Each qualifying product yields two SKU rows with the same skuId: the first uses spdw
        /// with rate 1, the second uses fzdw with rate fzsl. For example, fzsl 12 gives the rows
        /// (spdw, 1) and (fzdw, 12). UNION ALL keeps both rows even when they are identical, and
        /// the two halves share one filter, so every product gets exactly two rows. The ec columns
        /// come back empty.
        /// </summary>
        protected override string _getProductSkuSql
        {
            get
            {
                return @"	            
                        SELECT 
                         a.spdm  skuId ,
                         a.spdm  skuCode ,
                         a.spmc  skuName,
                         a.spdw  skuUnitName,
                         1       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.bcord AS barCode
                         FROM  dbo.jxglspms a (NOLOCK)  
						where spdw<>'' and fzdw<>''
						union all
                        SELECT 
                         a.spdm  skuId ,
                         a.spdm  skuCode ,
                         a.spmc  skuName,
                         a.fzdw  skuUnitName,
                         a.fzsl  skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.bcord AS barCode
                         FROM  dbo.jxglspms a (NOLOCK)  
						where spdw<>'' and fzdw<>'' ";
            }
        }
    }
}
