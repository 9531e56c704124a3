/*
 * Overrides the QFIII92 after-sale bill insert for QFIII95. The method first checks whether a bill
 * with the derived ERP number already exists. If not, it builds a long list of input parameters on
 * the shared IDataBase object and runs Gp_InsertBillIndex. The procedure's return value becomes
 * the method result.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII92;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.QueryParam;
using System;
using System.Data;
using System.Linq;

namespace RALDALIN.Client.Business.Sync.ERP.Version.QF.QFIII95
{
    public class Order : QFIII92.Order
    {
        /// <summary>
        /// 添加售后单
        /// </summary>
        /// <returns></returns>
        public override int addReturnedOrderIndex(IDataBase db, Model.RaldalinConfig cfg, Model.RaldalinConfigErp erpcfg, Model.APIResult.returnedOrderListResult index)
        {
            //检查是否已经上传
            string ErpNumber = OrderImportUtil.getTH_ErpNumber(index.returnedOrderID, cfg.shopID);
            // When a bill with this number and returnedBilltype already exists, the method returns
            // -1 and adds no parameters, so the same return is not inserted twice.
            DataTable dt = ExistsReturnBill(db, ErpNumber, returnedBilltype);
            if (dt != null && dt.Rows.Count != 0)
            {
                return -1;
            }

            // Uses EtypeInfo.Erec when it is present and otherwise ETypeId. The same value fills
            // CheckE, BillE and LoginUserID.
            var billEtype = erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId;//开单人

            // new DateTime() is the fallback, which formats as 0001-01-01.
            db.AddInParam("BillDate", index.createTime.ToDateTimeIfNull(new DateTime()).ToString("yyyy-MM-dd"));
            db.AddInParam("BillCode", ErpNumber);
            db.AddInParam("BillType", returnedBilltype);
            var sComment = SaleReturnUtil.GetCommentStr(index, cfg, 255);
            db.AddInParam("Comment", sComment);
            db.AddInParam("ARec", 0);
            // Each of these IDs prefers the looked-up info object and falls back to the configured
            // ID when that object is null.
            db.AddInParam("BREc", erpcfg.BtypeInfo?.Brec ?? erpcfg.BTypeId);
            db.AddInParam("ERec", erpcfg.EtypeInfo?.Erec ?? erpcfg.ETypeId);
            db.AddInParam("KRec", erpcfg.KtypeInfo?.Krec ?? erpcfg.KTypeId);
            db.AddInParam("KRec2", 0);
            // CheckE is 0 when IsSkipErpBillAudit is set; otherwise it is the billing employee as
            // an int.
            db.AddInParam("CheckE", cfg.IsSkipErpBillAudit ? 0 : billEtype.ToInt32IfNullOrEmpty());
            db.AddInParam("ifchecked", 0);
            db.AddInParam("BillE", billEtype);
            db.AddInParam("TotalMoney", index.returnedFee);
            // Sums returnedQty over the items, so an empty item list gives 0. The item count
            // itself goes to BillDetailCount.
            db.AddInParam("TotalQty", index.returnedItems.Sum(x => x.returnedQty.ToDecimal()));
            db.AddInParam("TotalInMoney", 0);
            db.AddInParam("BenefitMoney", 0);
            db.AddInParam("jsyetotal", index.returnedFee);
            db.AddInParam("Tax", 0);
            db.AddInParam("Explain", ErpNumber);
            db.AddInParam("OrderId", 0);
            db.AddInParam("posid", erpcfg.BTypeId3.ToInt32IfNullOrEmpty());
            db.AddInParam("MoneyDate", index.createTime);
            db.AddInParam("QualityStatus", 0);
            db.AddInParam("GSPID", 0);
            // A fresh GUID is made on every call, so each insert gets its own value.
            db.AddInParam("UniqueBillid", Guid.NewGuid().ToString());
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
            // DRec is added only when DTypeId is not blank; otherwise the parameter is left out
            // entirely.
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
            db.AddInParam("LoginUserID", billEtype);
            db.AddInParam("Auditid", 0);
            db.AddInParam("WTPosid", 0);
            db.AddInParam("pricetype", 0);
            db.AddInParam("costrate", 0);
            db.AddInParam("JSBRec", erpcfg.BtypeInfo2?.Brec ?? erpcfg.BTypeId2);
            db.AddInParam("DealBlackJGM", 0);
            // The return parameter must be registered before ExecProc so that GetReturnValue can
            // read the procedure's result afterwards.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertBillIndex");
            return db.GetReturnValue<int>();
        }
    }
}
