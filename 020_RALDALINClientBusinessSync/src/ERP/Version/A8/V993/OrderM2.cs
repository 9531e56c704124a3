/*
 * Overrides the payment step for another order type by inheriting V992's OrderM2. After the
 * download-payment check, it resolves the account from the order's payment name. It then writes
 * the final fee and that account into the OrderIndex header's customer-total columns and records a
 * payment line through Gp_InsertMultAtype. It returns null on success or when payment is skipped.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class OrderM2 : ERP.Version.A8.V992.OrderM2
    {
        /// <summary>
        /// 添加订单支付方式信息
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="order"></param>
        /// <param name="indexId"></param>
        /// <returns></returns>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                return null;
            }
            // This runs before any parameter is bound because erpcfg.AtypeId is read afterwards
            // for both the header update and the procedure.
            A8ABillHelper.InitAtypeIdByEcName(db, cfg, erpcfg, order.payName);
            db.AddInParam("BillNumberId", indexId);
            db.AddInParam("CustomerTotal", order.finalFee);
            db.AddInParam("NCustomerTotal", order.finalFee);
            // The header receives AtypeId unchanged, while the procedure call below falls back to
            // account 1 when it is empty.
            db.AddInParam("ATypeID", erpcfg.AtypeId);
            var sqlup = @"update  OrderIndex set 
                                    CustomerTotal=@CustomerTotal, 
                                    NCustomerTotal=@NCustomerTotal, 
                                    ATypeID=@ATypeID 
                                    where BillNumberId=@BillNumberId";
            var res = db.ExecSQL(sqlup);
            if (!res)
            {
                return "导入订单主表收款金额出错!";
            }
            db.ClearParam();
            // A null finalFee becomes 0 for the procedure totals only; the header update binds it
            // unchanged.
            db.AddInParam("Total", order.finalFee.ToDecimalIfNull(0));
            db.AddInParam("NTotalMoney", order.finalFee.ToDecimalIfNull(0));
            db.AddInParam("BillNumberID", indexId);
            db.AddInParam("atypeid", erpcfg.AtypeId.ToInt32IfNullOrEmpty(1));
            db.AddInParam("comment", "");
            db.AddInParam("vipcardid", null);
            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);
            // Billtype falls back to 300 when empty, not to the 11 used by the sibling Order
            // class.
            db.AddInParam("billtype", Billtype.ToInt32IfNullOrEmpty(300));
            db.AddInParam("yhtype", 0);
            db.AddInParam("couponcode", "");
            db.AddInParam("viptotal", 0);
            db.AddInParam("atypecomment", "");
            // A failed header update or a failed payment-row insert (a negative return value)
            // returns an error message.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertMultAtype");
            if (db.GetReturnValue<int>() < 0)
            {
                return "导入订单支付方式出错!";
            }
            return null;
        }
    }
}
