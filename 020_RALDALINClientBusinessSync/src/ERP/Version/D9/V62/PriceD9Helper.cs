/*
 * Builds the SQL text for customer price track sync. Both methods end inside a WHERE clause, so
 * callers can append extra " and ..." conditions. GetPriceTrackSql reads PD_PriceTrail rows and
 * attaches the Id of any existing RaldalinPriceTrace row. GetSyncDeleteSql starts from existing
 * traces and keeps those whose trail row no longer has a sell or purchase price.
 */
using System;
using System.Linq;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.RALDALIN;

namespace RALDALIN.Client.Business.Sync.ERP.Version.D9.V62
{
    /// <summary>
    /// Has only static members and keeps no state. Shop ids and times are formatted into the SQL
    /// text rather than passed as parameters.
    /// </summary>
    public class PriceD9Helper
    {
        /// <summary>
        /// 获取价格服务所需的查询Sql
        /// <para>tableName、ColumnName查询字段为【Id asc】;WhereStr=where;否则报错</para>
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="PriceTraceTime"></param>
        /// <returns></returns>
        public static string GetPriceTrackSql(
            RaldalinConfig cfg, long PriceTraceTime)
        {
            
            // shopID is formatted into each of the three shop filters; PriceTraceTime filters
            // a.RaldalinUpdateTime.
            var sql = string.Format(@"select 
                    raldalin.Id,
                    a.SellPrice as Price,a.UnitID as ErpUnitId,convert(bigint,a.RaldalinUpdateTime) UpdateTime,
                    b.BTypeID as ErpBtypeId,b.BTypeName as ErpBtypeName,b.BTypeName as storeName,
                    p.GoodsID as ErpProductID,P.GoodsName as ErpProductName,
                    c.EcShopStoreID as storeId,
                    d.EcShopSkuID as skuId,d.OwnerID as SkuOwnerId,d.EcShopProductID as ProductID,
                    pu.Unit as ErpUnit
                from PD_PriceTrail a
                inner join BD_Btype b on a.BtypeID=b.BTypeID
                inner join BD_Goods p on a.GoodsID=p.GoodsID
                inner join RaldalinCustomerRelations c on b.BTypeID=c.ErpBtypeID and c.shopId={0}
                inner join RaldalinProductRelations  d on p.GoodsID=d.ErpProductID and d.shopId={1}
                left JOIN BD_Goods_Price pu ON a.GoodsID = pu.GoodsID AND a.UnitID = pu.UnitID
                left join RaldalinPriceTrace raldalin on raldalin.ErpBtypeId=b.BTypeID and raldalin.ErpProductID=p.GoodsID and raldalin.ShopID={2} and c.EcShopStoreID=raldalin.storeId and raldalin.ErpUnitId=a.UnitID
                where a.SellPrice is not null 
                and (a.RaldalinUpdateTime>{3} or raldalin.Id is null)", cfg.shopID, cfg.shopID, cfg.shopID, PriceTraceTime);    
            // Inner joins keep only customers and goods that have relations in this shop. The
            // trace match also requires the same store and unit, so a price for a new unit or
            // store yields a row with null Id.
            return  sql;
        }
        /// <summary>
        /// 获取需要删除的价格跟踪sql
        /// </summary>
        /// <param name="shopId"></param>
        /// <returns></returns>
        public static string GetSyncDeleteSql(int shopId)
        {
            // Every row returned has Price and UpdateTime set to -1. Traces whose stored Price is
            // -1, -2, -3 or -4 are excluded. A trace qualifies if it has no matching PD_PriceTrail
            // row, or if the matching row has both SellPrice and PchPrice null.
            var sql = string.Format(@"select 
                    raldalin.Id,-1 as Price,raldalin.ErpBtypeId,raldalin.ErpBtypeName,raldalin.ErpProductID,raldalin.ErpProductName,
                    raldalin.storeId,raldalin.SkuId,d.OwnerID as SkuOwnerId, b.BTypeName as storeName,
                    d.EcShopProductID as ProductID,
                    -1 as UpdateTime,
                    raldalin.ErpUnitid as ErpUnitid,
                    pu.Unit as ErpUnit
                from RaldalinPriceTrace raldalin
                inner join BD_Btype b on b.BTypeID=raldalin.ErpBtypeId and raldalin.shopId={0}      
                inner join BD_Goods p on p.GoodsID=raldalin.ErpProductID and raldalin.shopId={1}      
                inner join RaldalinCustomerRelations c on b.BTypeID=c.ErpBtypeID and c.shopId={2}
                inner join RaldalinProductRelations  d on p.GoodsID=d.ErpProductID and d.shopId={3}
                left join PD_PriceTrail a on a.BtypeID=b.BTypeID and a.GoodsID=p.GoodsID and a.UnitID=raldalin.ErpUnitId
                left JOIN BD_Goods_Price pu ON raldalin.ErpProductID = pu.GoodsID AND raldalin.ErpUnitId = pu.UnitID
                where a.SellPrice is null and a.PchPrice is null and raldalin.Price not In(-1, -2, -3, -4) and raldalin.shopId={4} ",
                shopId, shopId, shopId, shopId, shopId);
            // The same shopId fills all five placeholders.
            return sql;
        }

    }
}
