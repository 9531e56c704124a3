/*
 * Supplies the KmYdPfw product and SKU queries, both over bi_t_item_info, to the shared product
 * extractor, along with the database prefix. Products come back flat, one row per item_no, with
 * Soncount and IsGroup fixed at 0.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.KmYdPfw
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
    {
        /// <summary>
        /// Database prefix in SQL Server's database..object form, which leaves the schema to the
        /// default.
        /// </summary>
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
                return @"
                                 select a.item_no as Prec,a.item_no as PtypeID,a.item_name as PFullName,
                                    0 Soncount,0 IsGroup, a.item_no as PUserCode 
                                    from dbo.bi_t_item_info a (NOLOCK)";
            }
        }

        protected override string _getProductSkuSql
        {
            get
            {
                // Each item gets a base-unit row with rate 1, plus one row per bi_t_item_unit
                // entry carrying its unit_factor; an item with one extra unit of factor 12 yields
                // rates 1 and 12. UNION drops exact duplicate rows, so an extra-unit row identical
                // to the base row appears only once.
                return @"
	                    SELECT 
                         a.item_no  skuId ,
                         a.item_no  skuCode ,
                         a.item_name  skuName,
                         a.unit_no  skuUnitName,
                         1       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.item_subno AS barCode
                         FROM  dbo.bi_t_item_info a (NOLOCK) 
						 UNION
						 
						 SELECT 
                         a.item_no  skuId ,
                         a.item_no  skuCode ,
                         a.item_name  skuName,
                         b.unit_no  skuUnitName,
                         b.unit_factor       skuUnitRate,
                         ''      ecSkuId,
                         ''      ecSkuCode,
                         ''      ecSkuName,
                         a.item_subno AS barCode
                         FROM  dbo.bi_t_item_info a (NOLOCK) 
						 INNER JOIN dbo.bi_t_item_unit b (NOLOCK) ON a.item_no=b.item_no
            ";
            }
        }
    }
}
