/*
 * Supplies the product and SKU queries that the base product extraction runs against this ERP's
 * 商品资料表 table, plus the raldalin_sys_data prefix for the sync tables. Both read every row with the
 * NOLOCK hint and no filter.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.BangKaSWRJ
{
    public class ExtractProduct : Base.ExtractProduct
    {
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
                // 编码 serves as Prec, PtypeID and PUserCode alike; each product is reported as a
                // non-group with no children.
                return @"
                                select 
                                    编码 as Prec,
                                    编码 as PtypeID, 
                                    编码 as PUserCode,
                                    品名 as PFullName,
                                    0 Soncount,
                                    0 IsGroup
                                from dbo.商品资料表 a (NOLOCK)";
            }
        }
        protected override string _getProductSkuSql
        {
            get
            {
                // One SKU per product at unit rate 1, keyed by 编码, with unit from 单位, barcode from
                // 条码 and the ec fields empty.
                return @"
	                     SELECT 
                             编码 as skuId ,
                             编码 as skuCode,
                             品名 as skuName,
                             单位 as skuUnitName,
                             条码 as barCode,
                             1       skuUnitRate,
                             ''      ecSkuId,
                             ''      ecSkuCode,
                             ''      ecSkuName
                         FROM  dbo.商品资料表 a (NOLOCK)
            ";
            }
        }
    }
}
