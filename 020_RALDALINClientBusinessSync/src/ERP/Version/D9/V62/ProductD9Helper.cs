/*
 * Produces the select text used to find goods to add to, or update on, a shop. Barcode, units,
 * conversion factors and three configurable prices are read from BD_Goods_Price rows picked by
 * UnitID. Both builders splice topstr in after select and sqlWhere at the end unchanged. Each
 * price column is named through PriceTypeMap, which is filled on its first read and reused
 * afterwards.
 */
using RALDALIN.Client.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    public class ProductD9Helper
    {

        /// <summary>
        /// Stays null until PriceTypeMap is first read.
        /// </summary>
        private static Dictionary<int, string> _priceTypeMap;

        /// <summary>
        /// Selects active goods with no relation row for the shop and no state-1 failure, leaving
        /// out any GoodsNo shared by another active row; every row carries Reason '1'. For example,
        /// topstr "top 100" limits the rows, and sqlWhere must begin with "and".
        /// </summary>
        public static string GetAddProductSql(int shopID, string topstr, string sqlWhere, RaldalinConfig raldalinConfig)
        {
            // UnitID 1 supplies barcode, base unit and the three prices, while UnitIDs 2 and 3
            // supply bigUnit1/2 and their factors. A subselect with no active (Stt=1) row yields
            // null, and the third big unit is fixed at '' and 0.
            return string.Format(@"select {0}  
                p.GoodsID as ErpProductID,
                p.GoodsNo as ErpProductNo,
                p.GoodsName as ErpProductName,
                (select top 1 x.BarCode from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as barCode,
                p.Spec as package,
                (select top 1 x.Unit from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as unit,
                (select top 1 x.Unit from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=2 and x.Stt=1) as bigUnit1,
                (select top 1 x.Convfactor from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=2 and x.Stt=1) as UnitRate1,
                (select top 1 x.Unit from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=3 and x.Stt=1) as bigUnit2,
                (select top 1 x.Convfactor from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=3 and x.Stt=1) as UnitRate2,
                '' as bigUnit3,
                0 as UnitRate3,
                (select top 1 x.{1} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as Price,
                (select top 1 x.{2} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as MktPrice,
                (select top 1 x.{3} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as CostPrice,
                '1' as Reason
                from BD_Goods p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={4}
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsID and qpf.shopID={5} and qpf.state=1
                where p.Del=0 and p.Stt=1 and qp.ErpProductID is NULL and qpf.ErpProductID is null
                and not EXISTS (select GoodsNo as num from BD_Goods p1 where p1.Del=0 and p1.Stt=1 and p1.GoodsNo=p.GoodsNo and p1.GoodsID!=p.GoodsID)
                {6}",
topstr, PriceTypeMap[raldalinConfig.PriceType], PriceTypeMap[raldalinConfig.MktPriceType], PriceTypeMap[raldalinConfig.CostPriceType], shopID, shopID, sqlWhere);
        }

        /// <summary>
        /// Selects goods that already have a relation row for the shop with IsEcDelete=0 and no
        /// state-2 failure, adding the shop's product and SKU ids and tagging rows with Reason '2'.
        /// Unlike reason 2 in Product2, it does not require the name or number to have changed.
        /// </summary>
        public static string GetUpdateProductSql(int shopID, string topstr, string sqlWhere, RaldalinConfig raldalinConfig)
        {
            return string.Format(@"select {0}  
                qp.EcShopProductID as EcShopProductID,
                qp.EcShopSkuId as EcShopSkuId,
                p.GoodsID as ErpProductID,
                p.GoodsNo as ErpProductNo,
                p.GoodsName as ErpProductName,
                (select top 1 x.BarCode from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as barCode,
                p.Spec as package,
                (select top 1 x.Unit from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as unit,
                (select top 1 x.Unit from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=2 and x.Stt=1) as bigUnit1,
                (select top 1 x.Convfactor from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=2 and x.Stt=1) as UnitRate1,
                (select top 1 x.Unit from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=3 and x.Stt=1) as bigUnit2,
                (select top 1 x.Convfactor from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=3 and x.Stt=1) as UnitRate2,
                '' as bigUnit3,
                0 as UnitRate3,
                (select top 1 x.{1} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as Price,
                (select top 1 x.{2} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as MktPrice,
                (select top 1 x.{3} from BD_Goods_Price x where x.GoodsID=p.GoodsID and x.UnitID=1 and x.Stt=1) as CostPrice,
                '2' as Reason
                from BD_Goods p 
                LEFT JOIN RaldalinProductRelations qp on qp.ErpProductID=p.GoodsID and qp.shopID={4}
                left join RaldalinProductFail qpf on qpf.ErpProductID=p.GoodsID and qpf.shopID={5} and qpf.state=2
                where p.Del=0 and p.Stt=1 and qp.ErpProductID is not NULL and qp.IsEcDelete=0 and qpf.ErpProductID is null
                and not EXISTS (select GoodsNo as num from BD_Goods p1 where p1.Del=0 and p1.Stt=1 and p1.GoodsNo=p.GoodsNo and p1.GoodsID!=p.GoodsID)
                {6}",
topstr, PriceTypeMap[raldalinConfig.PriceType], PriceTypeMap[raldalinConfig.MktPriceType], PriceTypeMap[raldalinConfig.CostPriceType], shopID, shopID, sqlWhere);
        }

        /// <summary>
        /// Maps price-type codes 3 to 12 onto columns Price1 to Price10, so code n names column
        /// Price(n-2); for example, code 5 gives x.Price3. Indexing with a code outside this range
        /// throws KeyNotFoundException while the SQL is being built.
        /// </summary>
        public static Dictionary<int, string> PriceTypeMap
        {
            get
            {
                // The null check fills the dictionary once, and later reads return the same
                // instance.
                if (_priceTypeMap == null)
                {
                    _priceTypeMap = new Dictionary<int, string>();

                    _priceTypeMap.Add(3, "Price1");
                    _priceTypeMap.Add(4, "Price2");

                    _priceTypeMap.Add(5, "Price3");
                    _priceTypeMap.Add(6, "Price4");
                    _priceTypeMap.Add(7, "Price5");
                    _priceTypeMap.Add(8, "Price6");
                    _priceTypeMap.Add(9, "Price7");

                    _priceTypeMap.Add(10, "Price8");
                    _priceTypeMap.Add(11, "Price9");
                    _priceTypeMap.Add(12, "Price10");
                }

                return _priceTypeMap;
            }
        }
    }
}
