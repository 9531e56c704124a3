/*
 * Supplies this ERP's product and SKU queries over T_BD_MATERIAL and its name, base and unit
 * tables, and prefixes procedure names with raldalin_sys_data.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KingdeeK3Cloud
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
                // FMATERIALID fills both Prec and PtypeID, FNUMBER fills the user code, and the
                // name comes from t_bd_material_l. A material appears once per matching name row.
                // The rounding and discount amount codes are excluded.
                return @"
                                select a.FMATERIALID as Prec,a.FMATERIALID  as PtypeID,b.FNAME  as PFullName,0 Soncount,0 IsGroup, a.FNUMBER as PUserCode from T_BD_MATERIAL a (NOLOCK) inner join t_bd_material_l b (NOLOCK) on a.FMATERIALID = b.FMATERIALID  WHERE a.FNUMBER NOT IN ('[抹零金额]','[折让金额]')";
            }
        }

        /// <summary>
        /// 查询商品sql
        /// </summary>
        protected override string _getProductSkuSql
        {
            get
            {
                // Only the base unit is read, so skuUnitRate is always 1. The unit name comes
                // through a left join on FBASEUNITID, which leaves skuUnitName null when no unit
                // row matches. The barcode comes from t_bd_materialbase, and the same amount codes
                // are excluded.
                return @"
	                     select 
                        a.FMATERIALID  skuId ,
                        a.FNUMBER  skuCode ,
                        b.FNAME  skuName,
                        d.FNAME  skuUnitName,
                        1       skuUnitRate,
                        ''      ecSkuId,
                        ''      ecSkuCode,
                        ''      ecSkuName,
                        c.FBARCODE AS barCode
                        from T_BD_MATERIAL a (NOLOCK) inner join t_bd_material_l b (NOLOCK) on a.FMATERIALID = b.FMATERIALID 
                        inner join t_bd_materialbase c (NOLOCK) on a.FMATERIALID = c.FMATERIALID 
                        left join t_BD_Unit_L d (NOLOCK) on c.FBASEUNITID = d.FUNITID where a.FNUMBER NOT IN ('[抹零金额]','[折让金额]')
            ";
            }
        }

    }
}
