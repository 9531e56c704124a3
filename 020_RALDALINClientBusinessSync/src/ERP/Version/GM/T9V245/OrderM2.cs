/*
 * For one e-shop order and ERP bill code, loads two tables in a single batch. The first holds the
 * ERP order lines whose quantity still exceeds what has been recorded against the shop order. The
 * second holds the shop order items not yet fully matched. Both tables go to
 * OrderCallBackUtil.GetOrderItemsM2. The returned parameter carries that call's result as ecdt and
 * a copy of the ERP table as ErpDt.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.QueryResult;
using System;
using System.Collections.Immutable;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V245
{
    public class OrderM2 : T9V215.OrderM2
    {
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // ERP lines come from BakDlyOrder rows of vchtype '151' bills whose Number or
            // UserDefined03 equals the bill code. They are summed per product, gift flag and bill,
            // mapped to shop SKUs, then reduced by the erpQty already recorded for that SKU, owner
            // and goodsType. Example: toqty 5 with 2 recorded gives Qty 3; with 5 recorded, qty>0
            // drops the row.
            string strSql = @"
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
            strSql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);

            DataSet ds = db.GetDataSet(strSql);

            OrderCallBackParam backparam = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1]
            };
            // The copy is taken before GetOrderItemsM2 runs and is then put back as ErpDt. Callers
            // therefore get the ERP rows as queried, whatever that call does to the original
            // table.
            DataTable dt = ds.Tables[0].Copy();
            backparam.ecdt = OrderCallBackUtil.GetOrderItemsM2(backparam);
            backparam.ErpDt = dt;
            return backparam;
        }
    }
}
