/*
 * Finds orders that still need syncing because the ERP has delivered more than has been recorded
 * as synced. It then builds the per-item detail used to report those remaining quantities back.
 * GetUnSyncList picks the candidate orders. GetEshopOrderDetailItem then works out, for one order,
 * the ERP lines with quantity still outstanding next to the e-commerce items not yet fully synced.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V995
{
    public class OrderM2 : V993.OrderM2
    {
        /// <summary>
        /// Returns at most 500 orders for the shop, newest Id first.
        /// </summary>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {

            // The current time, formatted as text, is embedded directly in the query's
            // NextSyncTime filter.
            var date =DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // An order qualifies when issync is 0 or 2, faileCount is below 6, and NextSyncTime
            // has passed. Its ERP reach quantity must also exceed the summed erpqty of its items.
            // The waybill and carrier come from the newest linked sale bill when non-empty,
            // otherwise from the order index itself. The storage mapping takes one row per storage
            // and shop, and EcShopStorageID is 0 when none exists.
            var sql = string.Format(@"select top 500  
    a.orderID,
    a.erpOrderNo,
    a.issync,
    case when LEN(b.ErpWaybillcode) > 0 then b.ErpWaybillcode else b.ErpWaybillcodeM2 end as ErpWaybillcode,
    case when LEN(b.ErpdlyCorpcode) > 0 then b.ErpdlyCorpcode else b.ErpdlyCorpcodeM2 end as ErpdlyCorpcode,
    b.ktypeid as storageID,
    a.AssignId,
    a.parentOrderId,
    isnull(sr.EcShopStorageID, 0) as EcShopStorageID
from RaldalinNewOrder a with(nolock)  
-- 关联QctNewOrderItems的聚合结果
inner join (
    select shopID, orderId, SUM(erpqty) as erpqty
    from RaldalinNewOrderItems with(nolock)  
    where shopID = {0}
    group by shopID, orderID
) raldalin on raldalin.orderID = a.orderID
-- 优化后的子查询b
inner join (
    select 
        tpi.Billcode,
        tpi.ktypeid,
        tpi.WayBillCode as ErpWaybillcodeM2,
        tpi.TEL as ErpdlyCorpcodeM2,
        bi_latest.waybillcode as ErpWaybillcode,
        bi_latest.TEL as ErpdlyCorpcode,
        (select SUM(reachqty) from OrderBill tp with(nolock) where tp.billNumberID = tpi.billNumberId) as reachqty  
    from OrderIndex tpi with(nolock)  
    left join (
        select 
            ob.billNumberID,
            bi.waybillcode,
            bi.TEL,
            ROW_NUMBER() over (partition by ob.billNumberID order by bi.billNumberID desc) as rn
        from OrderBill ob with(nolock)  
        inner join SaleBill sb with(nolock) on sb.OrderId = ob.OrderID  
        inner join BillIndex bi with(nolock) on bi.BillNumberId = sb.BillNumberId  
    ) bi_latest on tpi.billNumberID = bi_latest.billNumberID and bi_latest.rn = 1
) b on a.erpOrderNo = b.BillCode 
-- 关联stock表
left join stock k with(nolock) on k.typeId = b.ktypeid  
-- 关联QctStorageRelations
left join (
    select 
        ErpStorageID,
        shopID,
        EcShopStorageID,
        ROW_NUMBER() over (partition by ErpStorageID, shopID order by (select null)) as rn
    from RaldalinStorageRelations with(nolock)  
) sr on k.Kid = sr.ErpStorageID and a.shopID = sr.shopID and sr.rn = 1
where 
    (a.issync = 0 or a.issync = 2) 
    and b.reachqty > raldalin.erpqty
    and a.shopId = {1} 
    and a.faileCount < 6 
    and a.NextSyncTime <= '{2}' 
order by a.Id desc  ", shopId, shopId, date);
                 

            return db.GetEntityList<RaldalinNewOrder>(sql);
           
            
        }


        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Qty is the ERP reach quantity minus what was already synced for the matching SKU,
            // owner and gift flag. For example, ReachQty 5 with erpQty 3 gives Qty 2. Lines with a
            // Qty of 0 or less are dropped.
            var sql = @"
                select * from (
                        select
                            o.billCode as ErpOrderId,
                            o.PtypeId,
                            (o.ReachQty - ISNULL(c.erpQty, 0)) as Qty,
                            b.Pid,
                            q.EcShopSkuID,
                            o.IsGift,
                            q.OwnerID,
                            0 as itemID,
                            o.price as price,
                            o.DiscountPrice as disPrice,
                            TaxPrice as taxedPrice,
                            (SELECT FullName FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId where y.ptypeid=o.ptypeId and x.UnitsId=o.UnitID) as unit
                        from(
                            select a.PtypeId,a.IsGift,a.billNumberID,b.billCode,max(price) as price,max(DiscountPrice) as DiscountPrice,max(TaxPrice) as TaxPrice,UnitID,SUM(ReachQty) as ReachQty
                            from OrderBill a
                            left join OrderIndex b on a.billNumberID = b.billNumberId
                            where b.Billcode = @erpBillcode
                            group by a.PtypeId,a.IsGift,a.billNumberID,b.billCode,UnitID
                        ) o
                        left join ptype b on  o.PtypeId = b.typeId
                        left join RaldalinProductRelations q on b.Pid = q.ErpProductID  and q.shopID = @shopID
                        left join(
                            select goodsID, goodsOwnerID, goodsType, SUM(erpQty) as erpQty
                            from RaldalinNewOrderItems
                            where orderID = @orderId and shopID = @shopID
                            group by goodsID,goodsOwnerID,goodsType
                        ) c on c.goodsID = q.EcShopSkuID and c.goodsOwnerID = q.OwnerID and c.goodsType = o.IsGift
                    ) y where qty>0;";

            // The second statement returns the e-commerce items whose erpQty is still below qty,
            // ordered by itemID and then goodsType. It yields the second table of the data set.
            sql += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            db.AddInParam("shopID", cfg.shopID);
            var dt = db.GetDataSet(sql);

            // Tables[0] holds the remaining ERP lines and Tables[1] holds the unsynced shop items.
            var orderItem = new OrderCallBackParam
            {
                ErpDt = dt.Tables[0],
                ecdt = dt.Tables[1]
            };
            // The copy is taken before GetOrderItemsM2 runs and is assigned back afterwards. This
            // way ErpDt ends up as the rows read from the database, whatever that call does with
            // the original table.
            var erpdt = dt.Tables[0].Copy();

            orderItem.ecdt = OrderCallBackUtil.GetOrderItemsM2(orderItem);
            orderItem.ErpDt = erpdt;
            return orderItem;
        }
    }
}
