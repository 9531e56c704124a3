/*
 * Builds the data for an e-shop order callback by comparing what an ERP order still holds with
 * what the e-shop order has left to receive. One SQL batch returns two tables. The first holds ERP
 * quantities per product and gift flag, minus the quantities already recorded for the order. The
 * second holds e-shop items whose erpQty is still below qty. OrderCallBackUtil.GetOrderItemsM2
 * then matches the two, and the method returns an untouched copy of the ERP table alongside the
 * matched items.
 */
using System.Linq;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Infrastructure.Extension;
using System;
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Business.Sync.RALDALIN;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.RENMETRA.ModelParam;
using RALDALIN.SDK.RENMETRA.ModelResult;




namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV245
{
    /// <summary>
    /// 出库单相关
    /// </summary>
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215.OrderM2
    {
         /// <summary>
         /// The ERP order is found when the erpOrder value equals either the bill's Number or its
         /// UserDefined03. The shop and order ids are bound once and serve both statements.
         /// </summary>
         public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // Quantities are summed per product, gift flag and bill. Already recorded erpQty for
            // the same SKU, owner and goods type is then subtracted, with ISNULL treating "none
            // recorded" as 0. A line with toqty 5 and erpQty 3 yields 2; with erpQty 5 it yields 0
            // and is dropped.
            string sql = @"
                select * from (
                        select  
	                        a.Number as ErpOrderId,
                            a.PtypeId,
	                        (a.toqty - ISNULL(c.erpQty, 0))as Qty,
	                        p.Rec as Pid,
	                        q.EcShopSkuID,
	                        a.IsGift,
	                        q.OwnerID,
	                        0 as itemID
                        from(
                            select a.PtypeId,a.DetailSign AS IsGift,a.Vchcode,b.Number,SUM(a.toqty) as toqty
                            from BakDlyOrder a
                            left join DlyNdxOrder b on a.vchcode=b.vchcode and b.vchtype='151'
                            where b.Number = @erpBillcode or b.UserDefined03 = @erpBillcode
                            group by a.PtypeId,a.DetailSign,a.Vchcode,b.Number
                        ) a
                        left join ptype p on  a.PtypeId=p.typeId
                        left join RaldalinProductRelations q on p.Rec=q.ErpProductID  and q.shopID=@shopID
                        left join(
                            select goodsID, goodsOwnerID, goodsType, SUM(erpQty) as erpQty
                            from RaldalinNewOrderItems
                            where orderID = @orderId and shopID = @shopID
                            group by goodsID,goodsOwnerID,goodsType
                        ) c on c.goodsID = q.EcShopSkuID and c.goodsOwnerID = q.OwnerID and c.goodsType = a.IsGift
                ) y where qty>0;";
            // The second statement rides in the same batch, so ds.Tables[1] holds the unfinished
            // e-shop items, ordered by itemID and then goodsType.
            sql += @" select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            var ds = db.GetDataSet(sql);
            var r = new OrderCallBackParam
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // The ERP table is copied before GetOrderItemsM2 runs and reassigned afterwards, so
            // the returned ErpDt is the table as queried, whatever that call does to r.ErpDt.
            var erpDt = ds.Tables[0].Copy();
            r.ecdt = OrderCallBackUtil.GetOrderItemsM2(r);
            r.ErpDt = erpDt;
            return r;
        }
    }
}
