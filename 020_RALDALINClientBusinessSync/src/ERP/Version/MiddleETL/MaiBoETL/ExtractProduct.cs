/*
 * Supplies MaiBoETL product and SKU queries over a single item table to the shared product
 * extractor; each item's ID is reused as Prec, PtypeID and PUserCode.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.MaiBoETL
{
    public class ExtractProduct : global::RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.Base.ExtractProduct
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
                return @"
                                select a.ID as Prec,a.ID as PtypeID,a.MingCheng as PFullName,
                                 0 Soncount,0 IsGroup, a.id as PUserCode 
                                 from dbo.mszg763898jptgShangPin_t a (NOLOCK) ";
            }
        }

        protected override string _getProductSkuSql
        {
            get
            {
                // The first branch gives every item a row for JiLiang_DanWei with rate 1. The
                // second adds a row for FuZhu_DanWei with rate FuZhu_XiShu only where that rate is
                // not 0; a NULL rate is excluded too. An item with FuZhu_XiShu 6 yields rates 1
                // and 6, and ISNULL keeps barCode from being NULL.
                return @"
	            SELECT 
                 a.ID  skuId ,
                 a.id  skuCode ,
                 a.MingCheng  skuName,
                 a.JiLiang_DanWei  skuUnitName,
                 1       skuUnitRate,
                 ''      ecSkuId,
                 ''      ecSkuCode,
                 ''      ecSkuName,
                 ISNULL(a.TiaoXingMa,'') AS barCode
                 FROM  dbo.mszg763898jptgShangPin_t a (NOLOCK) 
                 UNION
                   SELECT 
                 a.ID  skuId ,
                 a.id  skuCode ,
                 a.MingCheng  skuName,
                 a.FuZhu_DanWei  skuUnitName,
                 a.FuZhu_XiShu       skuUnitRate,
                 ''      ecSkuId,
                 ''      ecSkuCode,
                 ''      ecSkuName,
                 ISNULL(a.TiaoXingMa,'') AS barCode
                 FROM  dbo.mszg763898jptgShangPin_t a (NOLOCK)  WHERE a.FuZhu_XiShu<>0
            ";
            }
        }
    }
}
