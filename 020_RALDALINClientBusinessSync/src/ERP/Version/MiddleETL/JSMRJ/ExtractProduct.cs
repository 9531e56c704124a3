/*
 * Supplies this ERP's product and SKU queries over t_Goods and its units, and prefixes procedure
 * names with raldalin_sys_data.
 */
using System;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.JSMRJ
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
                // gID fills both Prec and PtypeID, and gCode fills the user code. Every product
                // comes back as a non-group item with no children.
                return @"
                                 select a.gID as Prec,a.gID as PtypeID,a.gName as PFullName,
                                0 Soncount,0 IsGroup, a.gCode as PUserCode 
                                from dbo.t_Goods a (NOLOCK)";
            }
        }

        /// <summary>
        /// 查询商品sql
        /// </summary>
        protected override string _getProductSkuSql
        {
            get
            {
                // The inner join yields one row per unit row of a goods, each with its own rate
                // and barcode, so skuId repeats across units. Goods with no t_GoodsUnit row are
                // left out.
                return @"
	                     SELECT 
                         a.gID  skuId ,
                         a.gCode  skuCode ,
                         a.gName  skuName,
                         b.gUnitName  skuUnitName,
                         b.gUnitRate       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         b.gBarcode AS barCode
                         FROM  dbo.t_Goods a (NOLOCK) 
						 inner join t_GoodsUnit b on a.gID = b.gID ";
            }
        }

    }
}
