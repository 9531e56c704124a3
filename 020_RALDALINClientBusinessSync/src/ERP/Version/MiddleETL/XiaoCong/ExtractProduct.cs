/*
 * Supplies the product and SKU queries for one ERP source as Base.ExtractProduct overrides. Both
 * read every dm_wz row, giving one product and one SKU per item.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.XiaoCong
{
    /// <summary>
    /// 商品
    /// </summary>
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// 数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                // The two trailing dots give a database..table prefix with the default schema.
                return "raldalin_sys_data..";
            }
        }
        protected override string _getProductSql
        {
            get
            {
                // dm fills Prec, PtypeID and PUserCode, and mc is the name. Soncount and IsGroup
                // are fixed at 0, and there is no WHERE clause.
                return @"
                                  select a.dm as Prec,a.dm as PtypeID,a.mc as PFullName,
                                0 Soncount,0 IsGroup, a.dm as PUserCode 
                                from dbo.dm_wz a (NOLOCK) ";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // skuId repeats the product's dm so each SKU pairs with its product. jldw gives
                // the unit, the rate is fixed at 1, and bar_code fills barCode.
                return @"	                     
                        SELECT 
                         a.dm  skuId ,
                         a.dm  skuCode ,
                         a.mc  skuName,
                         a.jldw  skuUnitName,
                         1       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.bar_code AS barCode
                         FROM  dbo.dm_wz a (NOLOCK)  ";
            }
        }

       
    }
}
