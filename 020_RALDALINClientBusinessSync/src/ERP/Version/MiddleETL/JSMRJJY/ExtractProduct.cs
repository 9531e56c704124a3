/*
 * Supplies the product and SKU queries for one ERP source as Base.ExtractProduct overrides. Both
 * read every t_goods row, so each good becomes one product and one SKU.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJJY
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
                // c_code fills Prec, PtypeID and PUserCode, and c_desc is the name. Soncount and
                // IsGroup are fixed at 0, and there is no WHERE clause.
                return @"
                                 select a.c_code as Prec,a.c_code as PtypeID,a.c_desc as PFullName,
                                0 Soncount,0 IsGroup, a.c_code as PUserCode 
                                from dbo.t_goods a (NOLOCK) ";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // skuId repeats the product's c_code, so each SKU pairs with its product. c_unit
                // gives the unit, the rate is fixed at 1, and c_barcode fills barCode.
                return @"
	                     SELECT 
                         a.c_code  skuId ,
                         a.c_code  skuCode ,
                         a.c_desc  skuName,
                         a.c_unit  skuUnitName,
                         1       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.c_barcode AS barCode
                         FROM  dbo.t_goods a (NOLOCK) ";
            }
        }

    }
}
