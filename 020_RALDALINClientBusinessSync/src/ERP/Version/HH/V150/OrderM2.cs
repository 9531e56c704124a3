/*
 * Builds the return-order detail pair for one shop order and one ERP bill number with a single
 * two-statement batch. The first table lists the ERP bill's lines, grouped per product, gift flag
 * and voucher, with the quantity already recorded in RaldalinNewOrderItems subtracted and only
 * positive remainders kept. The second table lists the shop order's items whose erpQty is still
 * below qty. OrderCallBackUtil.GetOrderItemsM2 then reshapes the shop items from both tables. The
 * ERP table is put back from a copy taken before that call, so callers receive the unprocessed ERP
 * rows.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using System;
using QT = RALDALIN.Client.Model.QueryParam;
using System.Linq;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V150
{
    public class OrderM2 : V133.OrderM2
    {


        /// <summary>
        /// 获取退货订单详情
        /// </summary>
        /// <param name="db"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public override OrderCallBackParam GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            //金蝶改了查询方式，老的是实收数量，现在改为实退数量减去已退数量大于0
            #region 1、明细数据

            //调度单明细数据
            //Number	物流管理出货 字段  
            //PtypeId	物流管理出货 商品ID
            //toqty	物流管理出货序列实退数量
            //glcode 物流管理出货批号
            //Pstutas 物流管理出货 赠品1 非赠品0 
            var sql = @"                
                select * from (
                        select  
	                        a.Number as ErpOrderId,
                            a.PtypeId,
	                        (a.toqty - ISNULL(c.erpQty, 0))as Qty,
	                        p.prec as Pid,
	                        q.EcShopSkuID,
	                        a.IsGift,
	                        q.OwnerID,
	                        0 as itemID
                        from(
                            select a.PtypeId,case when a.Pstutas=1 then 1 else 0 end AS IsGift,a.Vchcode,b.Number,SUM(a.toqty) as toqty
                            from BakDlyOrder a
                            left join DlyNdxOrder b on a.vchcode=b.vchcode and b.vchtype='8'
                            where b.Number = @erpBillcode
                            group by a.PtypeId,a.Pstutas,a.Vchcode,b.Number
                        ) a
                        left join ptype p on  a.PtypeId=p.ptypeid
                        left join RaldalinProductRelations q on p.prec=q.ErpProductID  and q.shopID=@shopID
                        left join(
                            select goodsID, goodsOwnerID, goodsType, SUM(erpQty) as erpQty
                            from RaldalinNewOrderItems
                            where orderID = @orderId and shopID = @shopID
                            group by goodsID,goodsOwnerID,goodsType
                        ) c on c.goodsID = q.EcShopSkuID and c.goodsOwnerID = q.OwnerID and c.goodsType = a.IsGift
                ) y where qty>0;";
            //第二张表，用于匹配，erp明细
            sql += " select * from  RaldalinNewOrderItems where  orderID=@orderId and erpQty<qty  and shopID=@shopID order BY itemID asc,goodsType asc;";
            // These parameters feed both statements of the batch: @shopID and @orderId appear in
            // each, and @erpBillcode only in the first.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            // Table order follows statement order, so Tables[0] holds the ERP lines and Tables[1]
            // the shop items. For example, toqty 5 with erpQty 3 recorded yields Qty 2. With
            // erpQty 5 the row is dropped, and a product with no SKU relation keeps its full toqty
            // because ISNULL turns the missing sum into 0.
            var ds = db.GetDataSet(sql);
            OrderCallBackParam result = new OrderCallBackParam()
            {
                ErpDt = ds.Tables[0],
                ecdt = ds.Tables[1],           
            };
            //2021-3-17 修改，依不确定的明细，需要再次转换下数据，达致一条明细，就是一条
            var dt2 = ds.Tables[0].Copy();//处理前先备份
            // GetOrderItemsM2 receives the whole result, including ErpDt, and its return value
            // replaces ecdt.
            result.ecdt = OrderCallBackUtil.GetOrderItemsM2(result);
            // This restores the copy made before processing, so ErpDt is the first table as
            // queried.
            result.ErpDt = dt2;
            return result;
            #endregion
        }

    }
}
