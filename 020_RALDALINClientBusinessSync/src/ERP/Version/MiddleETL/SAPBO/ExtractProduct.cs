/*
 * Supplies SAPBO product and SKU queries over OITM to the shared product extractor. Products are
 * flat, with ItemCode reused as Prec, PtypeID and PUserCode.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.MiddleETL.SAPBO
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
                            SELECT a.ItemCode as Prec,a.ItemCode as PtypeID,a.ItemName as PFullName,
                            0 Soncount,0 IsGroup, a.ItemCode as PUserCode 
                            from dbo.OITM a (NOLOCK) ";
            }
        }

        protected override string _getProductSkuSql
        {
            get
            {
                // The second branch gives every item an inventory-unit row with rate 1. The first
                // adds a purchase-unit row with rate NumInBuy only when NumInBuy is not 1.
                // NumInBuy 24 yields rates 24 and 1, while NumInBuy 1 yields only the rate-1 row.
                // UNION also removes any exact duplicate rows.
                return @"
                                SELECT 
                                a.ItemCode  skuId ,
                                a.ItemCode  skuCode ,
                                a.ItemName  skuName,
                                a.BuyUnitMsr  skuUnitName,			  
                                A.NumInBuy    skuUnitRate,
                                ''      ecSkuId,
                                ''      ecSkuCode,
                                ''      ecSkuName,
                                a.CodeBars AS barCode
                                FROM  dbo.OITM a (NOLOCK)  WHERE  A.NumInBuy<>1
                                UNION
                                SELECT 
                                a.ItemCode  skuId ,
                                a.ItemCode  skuCode ,
                                a.ItemName  skuName,
                                a.InvntryUom  skuUnitName,			  
                                1    skuUnitRate,
                                ''      ecSkuId,
                                ''      ecSkuCode,
                                ''      ecSkuName,
                                a.CodeBars AS barCode
                                FROM  dbo.OITM a (NOLOCK) 
            ";
            }
        }
    }
}
