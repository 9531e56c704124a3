/*
 * Writes one pay-list item as a draft ERP bill header of voucher type "4" by binding parameters
 * and calling the Z_Insertdlyndx stored procedure. If a bill with the same number already exists,
 * it returns -1 instead. GetOrder supplies the Order object that base-class code works with.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V133
{
    public class ABill : V132.ABill
    {
        /// <summary>
        /// Returns -1 when the bill number is already taken. Otherwise it returns the procedure's
        /// return value converted to int, with 0 as the fallback. A non-empty ErpOrderNo is used as
        /// the number as given.
        /// </summary>
        public override int addABillIndex(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, PayListItemResult index, string ErpOrderNo = "")
        {
            string number = ErpOrderNo;
            if (string.IsNullOrEmpty(ErpOrderNo))
            {
                number = OrderImportUtil.getErpABillNumber(index.payNo, cfg.shopID);
            }

            //判断重复
            var dt = ExistsBill(db, number, "4");
            // The lookup uses the same VchType "4" that is bound below, so the check and the
            // insert refer to the same kind of bill. A match stops the method before any parameter
            // is added to db.
            if (dt != null && dt.Rows.Count > 0)
            {
                return -1;
            }

            //总数
            db.AddInParam("Date", index.payTime.ToDateTimeIfNull(default(DateTime)).ToString("yyyy-MM-dd"));
            db.AddInParam("Number", number);           //单据编号
            db.AddInParam("VchType", "4");
            db.AddInParam("Summary", ABillImportUtil.GetCommentStr(index, 255));          //摘要
            db.AddInParam("Comment", index.payNo);
            db.AddInParam("btypeid", erpcfg.BTypeId);                     //往来单位代码(业务伙伴)
            db.AddInParam("gatherbtypeid", erpcfg.BTypeId);
            db.AddInParam("zctypeid", "");
            db.AddInParam("etypeid", erpcfg.ETypeId);           //职员编码
            db.AddInParam("ktypeid", "");
            db.AddInParam("ktypeid2", "");
            db.AddInParam("Atypeid", "");
            db.AddInParam("ifcheck", "");
            db.AddInParam("checke", "");
            db.AddInParam("Period", "0");                         //核算会期
            db.AddInParam("accounte", "");                        //复核人
            db.AddInParam("inputno", erpcfg.ETypeId);
            db.AddInParam("inputno1", "");

            db.AddInParam("szPostNo", "00000");
            db.AddInParam("draft", 1);
            db.AddInParam("redword", "F");
            db.AddInParam("nAttach", 0);
            db.AddInParam("nBillType", 0);
            db.AddInParam("szGatheringDate", "");
            db.AddInParam("szProjectid", "");
            db.AddInParam("PRTypeid", "");
            db.AddInParam("VchtypeState", 2);
            db.AddInParam("VIPCardID", erpcfg.VipCardID);     //VIP卡号
            db.AddInParam("VIPDisCount", 0);     //VIP卡折扣

            db.AddInParam("DefDiscount", 0);

            // A null money becomes 0, so the bill is written with a zero total instead of failing.
            decimal nTotal = index.money.ToDecimalIfNull(decimal.Zero);
            db.AddInParam("nTotal", nTotal);
            db.AddInParam("nInvoceTag", 0);
            db.AddInParam("nlsRetail", 0);
            db.AddInParam("nlsfull", 0);
            db.AddInParam("nFromOrderCode", 0);
            db.AddInParam("FeeType", -1);
            db.AddInParam("nFeeTotal", 0);
            db.AddInParam("FeeBtypeid", "");
            db.AddInParam("SaveCardID", 0);
            // A fresh GUID is made on every call, so a retried insert of the same payment gets a
            // different guid and relies on the number check above.
            db.AddInParam("guid", Guid.NewGuid().ToString());
            db.AddInParam("IsPOS", 0);
            db.AddInParam("savemenid", 0);
            db.AddInParam("mdtypeid", 0);
            db.AddInParam("isAccept", 0);
            db.AddInParam("DataSource", "");
            db.AddInParam("MenID", "0");
            db.AddInParam("noinvoice", 0);
            db.AddInParam("fctypeid", "00001");          //币种
            db.AddInParam("fcrate", 1);               //汇率
            db.AddInParam("isFcAuto", 0);
            db.AddInParam("wtypeid", "");
            db.AddInParam("wgtypeid", "");
            db.AddInParam("chkPBomItem", 1);
            db.AddInParam("bomptypeid", "");

            // The return parameter must be registered before ExecProc so that GetReturnValue can
            // read the procedure's return value afterwards.
            db.AddReturnParam();


            db.ExecProc("Z_Insertdlyndx");
            return db.GetReturnValue<string>().ToInt32IfNull(0);
        }


        /// <summary>
        /// Gives base-class code a new Order on each call, typed as V130.Order.
        /// </summary>
        protected override V130.Order GetOrder()
        {
            var tmpo = new Order();
            return tmpo;
        }
    }
}
