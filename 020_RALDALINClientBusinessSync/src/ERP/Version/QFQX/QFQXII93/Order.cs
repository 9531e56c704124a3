/*
 * Specialises ERP order handling. It supplies the insert text for order detail lines and writes
 * return-bill headers through a stored procedure, skipping any bill code that already exists. It
 * also finds shop orders whose ERP order has quantities reached but not yet synced, and computes
 * the per-line quantity still owed to each such order. OrderM2 and OrderM3 add nothing to the
 * classes they inherit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version.QF;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.SDK;
using RALDALIN.SDK.RENMETRA;
using RALDALIN.SDK.HH;
using RALDALIN.SDK.SymeVia;
using RALDALIN.SDK.BelvaLix;
using RALDALIN.SDK.JalveVan;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QFQX.QFQXII93
{
    public class Order : QF.QFIII92.Order
    {
        public override string detailSql
        {
            get
            {
                return @"insert into OrderBill(
                            billId,
                            prec,
                            qty,AssQty,
                            price,AssPrice,
                            total,
                            ReachQty,
                            Comment,
                            Unit,
                            UnitRate,
                            TaxPrice,AssTaxPrice,
                            TaxTotal,
                            Tax,
                            krec,
                            SourceOrd,
                            PriceType,
                            ChangeID,
                            discount,
                            DiscountPrice,
                            AssDiscountPrice
                            )
                            values(
                            @billId,
                            @prec,
                            @qty,@qty,
                            @price,@price,
                            @total,
                            @ReachQty,
                            @Comment,
                            @Unit,
                            @UnitRate,
                            @TaxPrice,@TaxPrice,
                            @TaxTotal,
                            @Tax,
                            @KTypeID,
                            @SourceOrd,
                            @PriceType,
                            @ChangeID, 
                            @discount, 
                            @DiscountPrice,
                            @DiscountPrice
                            );";
            }
        }

        /// <summary>
        /// 退货单生成
        /// </summary>
        /// <param name="db"></param>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public override int addReturnedOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, returnedOrderListResult index)
        {
            // The bill code is derived from the return order ID and the shop. It serves as the
            // duplicate-check key and is also stored as both BillCode and Explain.
            string BillCode = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);

            DataTable dt = ExistsReturnBill(db, BillCode, returnedBilltype);

            // Returning -1 when a bill with this code already exists means a repeat call for the
            // same return order creates no second header. Callers must tell -1 apart from the
            // procedure's return value.
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }

            // Prefers EtypeInfo.Erec and falls back to ETypeId. This one value feeds ERec, BillE,
            // LoginUserID and, unless audit is skipped, CheckE.
            var BillEInfo = erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId;

            #region query paratemrts
            // The bill date is formatted yyyy-MM-dd. When createTime is null, default(DateTime) is
            // the fallback handed to the extension.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", BillCode);
            db.AddInParam("BillType", returnedBilltype);
            //"售后" + OrderId
            var memo = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Comment", memo);
            db.AddInParam("ARec", 0);
            // Each record parameter here takes the Rec of the configured info object when present,
            // otherwise the raw configured ID.
            db.AddInParam("BREc", erpcfg.BtypeInfo?.Brec ?? erpcfg.BTypeId);
            db.AddInParam("ERec", erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId);
            db.AddInParam("KRec", erpcfg.KtypeInfo?.Krec ?? erpcfg.KTypeId);
            db.AddInParam("KRec2", 0);
            // Skipping audit sends 0; otherwise the employee value is converted to an integer with
            // a fallback of 0.
            db.AddInParam("CheckE", cfg.IsSkipErpBillAudit ? 0 : BillEInfo.ToInt32IfNullOrEmpty(0));
            db.AddInParam("ifchecked", 0);
            db.AddInParam("BillE", BillEInfo);
            // The refund amount fills both TotalMoney and jsyetotal.
            db.AddInParam("TotalMoney", index.returnedFee);
            // TotalQty is the sum of returned quantities across all items, so items of 2 and 3
            // give 5. returnedItems must not be null.
            db.AddInParam("TotalQty", index.returnedItems.Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("BenefitMoney", 0);
            db.AddInParam("jsyetotal", index.returnedFee);
            db.AddInParam("Tax", 0);
            db.AddInParam("Explain", BillCode);
            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", erpcfg.BTypeId3.ToInt32IfNullOrEmpty(0));
            db.AddInParam("MoneyDate", index.createTime);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            // A fresh GUID is generated on each call, so every header gets a distinct
            // UniqueBillid.
            db.AddInParam("UniqueBillid", System.Guid.NewGuid().ToString());
            db.AddInParam("BillStatus", 0);
            db.AddInParam("PrintTime", 0);
            db.AddInParam("nSysFlag", 0);
            db.AddInParam("NextBillId", null);
            db.AddInParam("OfficeId", 0);
            db.AddInParam("OutStockLaw", 0);
            db.AddInParam("SendWay", "");
            db.AddInParam("RedBillid", null);
            db.AddInParam("BillDetailCount", index.returnedItems.Count);
            db.AddInParam("InvoiceID", null);
            db.AddInParam("HandOverTime", null);
            db.AddInParam("invoice", "");
            db.AddInParam("JsFlag", "");
            db.AddInParam("BillID", 0);
            db.AddInParam("KeepBillID", 0);
            db.AddInParam("flag", 0);
            // DRec is added only when DTypeId is set; otherwise the parameter is left out
            // altogether.
            if (!string.IsNullOrWhiteSpace(erpcfg.DTypeId))
            {
                db.AddInParam("DRec", erpcfg.DtypeInfo?.Drec ?? erpcfg.DTypeId);
            }

            db.AddInParam("VipCardID", 0);
            db.AddInParam("BTYPEAttorneyid", 0);
            db.AddInParam("YS_Weway", "");
            db.AddInParam("YS_ADDR", "");
            db.AddInParam("YS_DW", "");
            db.AddInParam("YS_Date", null);
            db.AddInParam("YS_WKFS", "");
            db.AddInParam("YS_WKZT", "");
            db.AddInParam("YS_DHWD", "");
            db.AddInParam("CGJLSinge", "");
            db.AddInParam("ZGJLSinge", "");
            db.AddInParam("TSChecker", 0);
            db.AddInParam("IPAddress", "");
            db.AddInParam("ComputerName", "");
            db.AddInParam("LoginUserID", BillEInfo);
            db.AddInParam("Auditid", 0);
            db.AddInParam("WTPosid", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("costrate", 0);
            db.AddInParam("JSBRec", erpcfg.BtypeInfo2?.Brec ?? erpcfg.BTypeId2);
            db.AddInParam("DealBlackJGM", 0);
            #endregion

            // The return parameter must be registered before ExecProc so its value can be read
            // afterwards.
            db.AddReturnParam();

            db.ExecProc("Gp_InsertBillIndex");

            return db.GetReturnValue<int>();
        }

        /// <summary>
        ///获取未完成的订单发货单
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<RaldalinNewOrder> GetUnSyncList(IDataBase db, int shopId)
        {
            // Only orders whose NextSyncTime is at or before the current local time are selected,
            // and that time is embedded as a yyyy-MM-dd HH:mm:ss string.
            var dt = System.DateTime.Now;
            var strsDt = dt.ToString("yyyy-MM-dd HH:mm:ss");
            // A shop order qualifies when it is unsynced, has failed fewer than 6 times (counts 0
            // to 5), and matches an ERP OrderIndex by bill code whose lines' ReachQty sums above
            // 0. Results come newest id first.
            var sql = $@" select a.orderID,erpOrderNo,issync,cast(b.krec as VARCHAR) as storageID
                            from  RaldalinNewOrder a 
                            inner join 
                            (
                             Select  Billcode,KRec,(Select SUM(reachqty) from OrderBill tp where tp.BillID=tpi.BillID) as reachqty from OrderIndex tpi 
                            )b on a.erpOrderNo=b.BillCode 
                            where a.issync=0 and b.reachqty>0 and a.shopId={shopId} 
                            and a.faileCount<6 and a.NextSyncTime<='{ strsDt}'
                            order by id desc";

            return db.GetEntityList<RaldalinNewOrder>(sql);
        }

        /// <summary>
        ///获取未完成的订单发货单明细
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override DataTable GetEshopOrderDetailItem(IDataBase db, RaldalinConfig cfg, string orderId, string erpOrder)
        {
            // For each ERP order line, qty is ReachQty minus the erpQty already recorded for the
            // same SKU and owner in RaldalinNewOrderItems. For example, ReachQty 10 minus erpQty 4
            // gives 6. When no item row matches, erpQty is NULL, the difference is NULL and the
            // qty>0 test drops the line.
            var sql = @"
                 select * from (
                  select b.typeId,(a.ReachQty-c.erpQty) as qty,b.rec,q.EcShopSkuID,c.itemID
                     from OrderBill a
                          left join ptype b on  a.prec=b.rec
                          left join RaldalinProductRelations q on b.rec=q.ErpProductID and q.shopID=@shopID
                          left join RaldalinNewOrderItems c on c.orderID=@orderId and c.shopID=@shopID and c.goodsID=q.EcShopSkuID and c.goodsOwnerID=q.OwnerID 
                          left join OrderIndex d on a.BillID=d.BillID
                      where d.Billcode=@erpBillcode
                ) y where qty>0";


            // The names must match the @shopID, @orderId and @erpBillcode markers in the query.
            db.AddInParam("shopID", cfg.shopID);
            db.AddInParam("orderId", orderId);
            db.AddInParam("erpBillcode", erpOrder);
            return db.GetDataTable(sql);
        }
    }

    /// <summary>
    /// 订货
    /// </summary>
    public class OrderM2 : QF.QFIII92.OrderM2
    {
    }

    /// <summary>
    /// 订货
    /// </summary>
    public class OrderM3 : QF.QFIII92.OrderM3
    {
    }
}
