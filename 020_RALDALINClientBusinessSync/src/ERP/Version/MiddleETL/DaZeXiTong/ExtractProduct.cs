/*
 * Supplies the product and SKU queries for one ERP source as Base.ExtractProduct overrides. Both
 * read Product_BarCode rows whose IsDelete is 0, so each barcode row becomes one product and one
 * SKU.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.DaZeXiTong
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
                // The two trailing dots make a database..table prefix with the default schema.
                return "raldalin_sys_data..";
            }
        }
        protected override string _getProductSql
        {
            get
            {
                // Id fills Prec and PtypeID, while Barcode becomes PUserCode. Soncount and IsGroup
                // are fixed at 0, so no row is treated as a group.
                return @"
                                select 
                                    a.Id as Prec,
                                    a.Id as PtypeID, 
                                    a.Barcode as PUserCode,
                                    a.name as PFullName,
                                    0 Soncount,
                                    0 IsGroup
                                from dbo.Product_BarCode a (NOLOCK) where IsDelete=0";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // skuId is the same Id that the product query uses as PtypeID, so each SKU pairs
                // with its product row. Barcode is both skuCode and barCode, DW gives the unit
                // name and the rate is fixed at 1.
                return @"
	                     SELECT 
                             a.Id  skuId ,
                             a.Barcode skuCode,
                             a.name  skuName,
                             a.DW  skuUnitName,
                             a.Barcode AS barCode,
                             1       skuUnitRate,
                             ''      ecSkuId,
                             ''      ecSkuCode,
                             ''      ecSkuName
                         FROM  dbo.Product_BarCode a (NOLOCK)  where IsDelete=0
            ";
            }
        }

    }
}
