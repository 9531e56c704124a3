/*
 * Supplies the product and SKU queries for one ERP source, plus the database prefix, as overrides
 * of Base.ExtractProduct. Both queries read the Datum table and keep only rows whose State is 正常.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.ChaoQianRJ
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
                // Two trailing dots form SQL Server's database..table prefix with the default
                // schema.
                return "raldalin_sys_data..";
            }
        }
        protected override string _getProductSql
        {
            get
            {
                // Code fills Prec, PtypeID and PUserCode alike. Soncount and IsGroup are fixed at
                // 0, so every product comes out as a single item rather than a group.
                return @"
                                select 
                                    a.Code as Prec,
                                    a.Code as PtypeID, 
                                    a.Code as PUserCode,
                                    a.Name as PFullName,
                                    0 Soncount,
                                    0 IsGroup
                                from dbo.Datum a (NOLOCK) where State='正常'";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // Gives one SKU per product: skuId and skuCode reuse the product Code, so they
                // match PtypeID from the product query. skuUnitRate is fixed at 1, and the Ec
                // columns are left empty.
                return @"
	                     SELECT 
                             a.Code skuId ,
                             a.Code skuCode,
                             a.Name skuName,
                             a.Unit  skuUnitName,
                             a.Barcode AS barCode,
                             1       skuUnitRate,
                             ''      ecSkuId,
                             ''      ecSkuCode,
                             ''      ecSkuName
                         FROM  dbo.Datum a (NOLOCK)  where State='正常'
            ";
            }
        }

    }
}
