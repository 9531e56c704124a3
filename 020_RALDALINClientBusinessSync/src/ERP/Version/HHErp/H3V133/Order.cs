/*
 * Overrides addOrderIndex to write an order index as one bill header through the stored procedure
 * Z_Insertdlyndx. It first settles the bill number, then calls ExistsBill and stops if that number
 * already exists. Otherwise it fills every procedure parameter from the order index and the two
 * config objects, registers a return parameter, runs the procedure and passes the new id to
 * Xw_UpdateXwVsf.
 */
using System;
using System.Data;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V133
{
    public class Order : HH.V133.Order
    {
        /// <summary>
        /// Returns -1 when a bill with the same number and VchType already exists. Otherwise it
        /// returns the procedure's return value read as an integer, with 0 as the fallback.
        /// </summary>
        public override int addOrderIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, OrderIndexResult index, string ErpOrderNo = "")
        {
            var Number = ErpOrderNo;
            // A non-empty ErpOrderNo is used as given, so a caller can force the number; otherwise
            // the number is built from the order id and the shop id.
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                Number = OrderImportUtil.getErpNumber(index.orderID, cfg.shopID);
            }
            // This duplicate check keeps a repeated import of the same order from inserting a
            // second bill.
            DataTable dt = ExistsBill(db, Number, VchType);
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }
            var memo = "gallelia:";
            // The summary comes from GetCommentStr with 255 passed as its limit, and the buyer
            // memo below is cut with the same limit.
            memo = OrderImportUtil.GetCommentStr(index, cfg, 255);

            // A null createTime falls back to default(DateTime), which formats as "0001-01-01".
            db.AddInParam("Date", index.createTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", Number);
            db.AddInParam("VchType", VchType);
            db.AddInParam("Summary", memo);
            db.AddInParam("Comment", OrderImportUtil.SubOrderCommentLength(index.buyerMemo, 255));
            db.AddInParam("btypeid", erpcfg.BTypeId);
            db.AddInParam("gatherbtypeid", erpcfg.BTypeId);
            var zctypeid = "";
            db.AddInParam("zctypeid", zctypeid);
            db.AddInParam("etypeid", erpcfg.ETypeId);
            db.AddInParam("ktypeid", erpcfg.KTypeId);
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Atypeid", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            var Period = "0";
            db.AddInParam("Period", Period);
            var accounte = "";
            db.AddInParam("accounte", accounte);
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("inputno1", "");
            db.AddInParam("szPostNo", "00000");
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            // A null or empty DeliveryTime falls back to the current date.
            db.AddInParam("szGatheringDate", index.DeliveryTime.ToDateTimeIfNullOrEmpty(DateTime.Now).ToString("yyyy-MM-dd"));
            db.AddInParam("szProjectid", erpcfg.DTypeId);
            db.AddInParam("PRTypeid", "");
            db.AddInParam("VchtypeState", 2);
            db.AddInParam("VIPCardID", erpcfg.VipCardID);
            db.AddInParam("VIPDisCount", 0);
            db.AddInParam("DefDiscount", 0);
            // The total is finalFee plus pmtFee, and the delivery fee is subtracted only when
            // extCfg or its dlyFeePrec is missing. With finalFee 100, pmtFee 10 and dlyFee 8, that
            // gives 102, or 110 when dlyFeePrec is set.
            decimal Total = index.finalFee.ToDecimalIfNull(0m) + index.pmtFee.ToDecimalIfNull(0m);
            if (cfg.extCfg == null || string.IsNullOrEmpty(cfg.extCfg.dlyFeePrec))
            {
                Total = Total - index.dlyFee.ToDecimalIfNull(0m);
            }
            db.AddInParam("nTotal", Total);
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", 0);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", 0);
            // A new GUID is generated on every call.
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");
            db.AddInParam("fcrate", 1);
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");
            // The return parameter is registered after all input parameters and before ExecProc,
            // so GetReturnValue can read the procedure's result afterwards.
            db.AddReturnParam();
            db.ExecProc("Z_Insertdlyndx");
            var vouchID = db.GetReturnValue<string>().ToInt32IfNull(0);
            Xw_UpdateXwVsf(db, vouchID, index, cfg, erpcfg);
            return vouchID;
        }
    }
}
