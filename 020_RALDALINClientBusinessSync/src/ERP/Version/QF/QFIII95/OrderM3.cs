/*
 * Inserts an ERP bill header for an online order through the Gp_InsertBillIndex procedure. It
 * replaces the header step of the QFIII92 OrderM3 class it inherits, which supplies Billtype and
 * ExistsBill. The method first resolves the bill number and returns -1 if a bill with that number
 * and type already exists. Otherwise it fills a fixed set of header parameters on the shared db,
 * runs the procedure and returns the procedure's return value.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    using global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
    using global::RALDALIN.Client.Infrastructure.DataBase;
    using global::RALDALIN.Client.Infrastructure.Extension;
    using global::RALDALIN.Client.Model;
    using global::RALDALIN.Client.Model.APIResult;
    using System;
    using System.Data;

    public class OrderM3 : global::RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92.OrderM3
    {
        protected override int AddOrderIndex(IDataBase db, RaldalinConfig cfg, OrderIndexResult index, RaldalinConfigErp erpcfg, string ErpOrderNo = "")
        {
            // When no number is passed, one is derived from the order id and shop id through
            // OrderImportUtil.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                ErpOrderNo = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // This duplicate check makes a repeated import return -1 without calling the insert
            // procedure.
            DataTable dt = this.ExistsBill(db, ErpOrderNo, Billtype);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            // The handler id is taken from EtypeInfo.Erec when EtypeInfo is set, and falls back to
            // ETypeId otherwise. The same value fills ERec, BillE and LoginUserID.
            var eid = erpcfg.EtypeInfo?.Erec.ToString() ?? erpcfg.ETypeId;
            db.AddInParam("BillDate", index.createTime);//单据日期
            db.AddInParam("BillCode", ErpOrderNo);//销售单号
            db.AddInParam("BillType", Billtype);//单据类型
            db.AddInParam("Comment", OrderImportUtil.GetCommentStr(index, cfg, 255));//单据备注        
            db.AddInParam("ARec", 0);//对方往来 
            db.AddInParam("BREc", erpcfg.BTypeId);//往来单位ID
            db.AddInParam("ERec", eid);//经办人ID
            db.AddInParam("KRec", erpcfg.KTypeId);//仓库ID
            db.AddInParam("KRec2", 0);//仓库ID2
            // Skipping the ERP audit sends 0 as the checker. Otherwise the handler id is sent as
            // an integer, and a null or empty id becomes 0.
            db.AddInParam("CheckE", cfg.IsSkipErpBillAudit ? 0 : eid.ToInt32IfNullOrEmpty(0));//审核人ID
            db.AddInParam("ifchecked", 0);//是否已审核。0:未审核，1:已审核
            db.AddInParam("BillE", eid);//制单人ID
            // The total is finalFee plus pmtFee. The delivery fee is subtracted unless extCfg sets
            // dlyFeePrec. For example, finalFee 100, pmtFee 10 and dlyFee 8 give 102 without
            // dlyFeePrec, and 110 with it.
            decimal orderTotalFee = index.finalFee.ToDecimalIfNull() + index.pmtFee.ToDecimalIfNull();         
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                orderTotalFee -= index.dlyFee.ToDecimalIfNull();
            }
            db.AddInParam("TotalMoney", orderTotalFee);//总金额
            db.AddInParam("TotalQty", index.itemsQty);//总数量
            // The discount is the promotion fee plus the coupon face value, each read as 0 when
            // missing. For example, 10 and 5 give 15.
            decimal orderDiscountFee = index.pmtFee.ToDecimal(0) + index.couponFaceValue.ToDecimal(0);
            db.AddInParam("TotalInMoney", 0);//成本总金额
            db.AddInParam("BenefitMoney", orderDiscountFee);//整单折扣金额(优惠)
            db.AddInParam("jsyetotal", 0);//结算金额初始值
            db.AddInParam("Tax", 0);//税额          
            db.AddInParam("Explain", ErpOrderNo);//api订单号
            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", erpcfg.BTypeId3.ToInt32IfNullOrEmpty(0));//营业员
            db.AddInParam("MoneyDate", index.createTime);
            db.AddInParam("QualityStatus", 0);//合格状态
            db.AddInParam("GSPID", 0);//gspid
            // A new GUID is generated on every insert, so each header gets its own unique id.
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());//uniquebillid
            db.AddInParam("BillStatus", 0);//审核状态
            db.AddInParam("PrintTime", 0);//打印次数
            db.AddInParam("nSysFlag", 0);//电商单据类型
            db.AddInParam("NextBillId", null);//NextBillId
            db.AddInParam("OfficeId", 0);//OfficeId
            db.AddInParam("OutStockLaw", 0);//出库方式
            db.AddInParam("SendWay", "");//SendWay
            db.AddInParam("RedBillid", null);//RedBillid
            db.AddInParam("BillDetailCount", index.orderItems.Count);//BillDetailCount
            db.AddInParam("InvoiceID", null);//InvoiceID
            db.AddInParam("HandOverTime", null);//HandOverTime
            db.AddInParam("invoice", "");//invoice
            db.AddInParam("JsFlag", "");//JsFlag
            db.AddInParam("BillID", 0);//BillID
            db.AddInParam("KeepBillID", 0);//KeepBillID
            db.AddInParam("flag", 0);//flag
            // DRec is added only when DTypeId is not blank. Otherwise the procedure gets no DRec
            // parameter at all.
            if (!string.IsNullOrWhiteSpace(erpcfg.DTypeId))
            {
                db.AddInParam("DRec", erpcfg.DTypeId);
            }
            db.AddInParam("VipCardID", 0);//会员卡ID
            db.AddInParam("BTYPEAttorneyid", 0);//经办人
            db.AddInParam("YS_Weway", "");//YS_Weway
            db.AddInParam("YS_ADDR", "");//物流地址
            db.AddInParam("YS_DW", "");//物流单位
            db.AddInParam("YS_Date", null);//YS_Date
            db.AddInParam("YS_WKFS", "");//YS_WKFS
            db.AddInParam("YS_WKZT", "");//YS_WKZT
            db.AddInParam("YS_DHWD", "");//YS_DHWD
            db.AddInParam("CGJLSinge", "");//CGJLSinge
            db.AddInParam("ZGJLSinge", "");//ZGJLSinge
            db.AddInParam("TSChecker", 0);//TSChecker
            db.AddInParam("IPAddress", "");//IPAddress
            db.AddInParam("ComputerName", "");//ComputerName
            db.AddInParam("LoginUserID", eid);//LoginUserID
            db.AddInParam("Auditid", 0);//Auditid
            db.AddInParam("WTPosid", 0);//WTPosid
            db.AddInParam("pricetype", 0);//pricetype
            db.AddInParam("costrate", 0);//costrate
            db.AddInParam("JSBRec", erpcfg.BTypeId2);//应付帐-结算往来单位代码
            db.AddInParam("DealBlackJGM", 0);//识别价格模式_是否搭赠返利系数

            // The return parameter must be registered before ExecProc so that GetReturnValue can
            // read the procedure's result afterwards.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            var result = db.GetReturnValue<int>();
            return result;
        }

    }
}
