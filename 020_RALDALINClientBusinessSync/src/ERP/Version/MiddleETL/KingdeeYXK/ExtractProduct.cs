/*
 * Supplies this ERP's product and SKU queries over T_BD_MATERIAL and its name, base and unit
 * tables, with procedure names prefixed by raldalin_sys_data. Rows coded '[抹零金额]' or '[折让金额]', the
 * rounding and discount amount entries, are left out of both queries.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KingdeeYXK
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
                // Prefixed straight onto object names, so the trailing ".." (default schema) must
                // stay, e.g. "raldalin_sys_data..RALDALIN_Extract_OrderIndexList".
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
                // FMATERIALID fills both Prec and PtypeID, and FNUMBER fills the user code.
                // Soncount and IsGroup are 0, so each material is a non-group item. Because of the
                // inner join to t_bd_material_l, a material appears once per name row.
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
                // Only the base unit is read, so the rate is always 1 and each material gives one
                // SKU per name row. The left join on FBASEUNITID leaves skuUnitName null when no
                // unit name exists, and the barcode comes from t_bd_materialbase.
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
