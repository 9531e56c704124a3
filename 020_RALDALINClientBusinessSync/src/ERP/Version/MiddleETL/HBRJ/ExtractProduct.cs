/*
 * Supplies this ERP's product and SKU queries against t_aigoods and prefixes procedure names with
 * raldalin_sys_data. Both queries leave out the rows coded '[抹零金额]' or '[折让金额]', which are the
 * rounding and discount amount entries.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.HBRJ
{
    public class ExtractProduct : Base.ExtractProduct
    {
        /// <summary>
        /// 设置采集数据库名称
        /// </summary>
        protected override string _dbFullName
        {
            get
            {
                // Prefix for object names, with the schema left to the default.
                return "raldalin_sys_data..";
            }
        }

        /// <summary>
        /// 查询产品sql
        /// </summary>
        protected override string _getProductSql
        {
            get
            {
                // goodsid fills both Prec and PtypeID, and mycode fills the user code. Soncount
                // and IsGroup are 0 on every row, so each product comes back as a single non-group
                // item.
                return @"
                                select a.goodsid as Prec,a.goodsid as PtypeID,a.goodsname as PFullName,
                                0 Soncount,0 IsGroup, a.mycode as PUserCode 
                                from dbo.t_aigoods a (NOLOCK) WHERE a.mycode NOT IN ('[抹零金额]','[折让金额]')";
            }
        }

        /// <summary>
        /// 查询商品sql
        /// </summary>
        protected override string _getProductSkuSql
        {
            // Both halves of the UNION ALL list the same columns in the same order, and the outer
            // select returns the union unchanged. For example, a goods with packunitqty 12 and a
            // distinct package unit yields rates 1 and 12. The ec-side columns are always empty.
            get
            {
                // Each goods gives a base-unit row and, only when the package unit is set and
                // differs from the base unit, a second package-unit row with the same skuId, so
                // skuId is not unique. The base-unit row has a rate of 1.
                return @"
	                    select * from ( 
                        SELECT 
                         a.goodsid  skuId ,
                         a.mycode  skuCode ,
                         a.goodsname  skuName,
                         a.unit  skuUnitName,
                         1 skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.barcode AS barCode
                         FROM  dbo.t_aigoods a (NOLOCK) where a.mycode NOT IN ('[抹零金额]','[折让金额]') 
                        union all 
                        SELECT 
                         a.goodsid  skuId ,
                         a.mycode  skuCode ,
                         a.goodsname  skuName,
                         a.packunit  skuUnitName,
                         a.packunitqty skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.barcode AS barCode
                         FROM  dbo.t_aigoods a (NOLOCK) where a.mycode NOT IN ('[抹零金额]','[折让金额]') and a.packunit <> a.unit and isnull(packunit,'') <> '') t 
            ";
            }
        }

    }
}
