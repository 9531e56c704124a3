/*
 * Overrides the payment step of order import by inheriting V992's Order and replacing
 * addOrderPayInfo. When ABillImportUtil allows the payment to be downloaded, it writes the order's
 * final fee into both received-amount columns of the BillIndex header. It then records a payment
 * line through Gp_InsertMultAtype. It returns null on success or when payment is skipped, and an
 * error message when either step fails.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using System;
namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V993
{
    public class Order : ERP.Version.A8.V992.Order
    {
        /// <summary>
        /// 添加订单主表收款信息
        /// A8收款金额字段需要更新为订单表里额TotalInMoney以及ntotalinmoney
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="erpcfg"></param>
        /// <param name="indexId"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public override string addOrderPayInfo(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, OrderIndexResult order)
        {
            if (!ABillImportUtil.ValidateIsDownPayByBiz(cfg, order))
            {
                return null;
            }
            db.AddInParam("BillNumberId", indexId);
            db.AddInParam("ntotalinmoney", order.finalFee);
            db.AddInParam("TotalInMoney", order.finalFee);
            var sqlup = @"update  BillIndex set TotalInMoney=@TotalInMoney,ntotalinmoney=@ntotalinmoney where BillNumberId=@BillNumberId";
            var res = db.ExecSQL(sqlup);
            if (!res)
            {
                return "导入订单主表收款金额出错!";
            }
            // Clearing the header update's parameters keeps them out of the procedure call that
            // follows.
            db.ClearParam();
            // A null finalFee becomes 0 for both procedure totals, although the header update
            // above binds finalFee as it is.
            db.AddInParam("Total", order.finalFee.ToDecimalIfNull(0));
            db.AddInParam("NTotalMoney", order.finalFee.ToDecimalIfNull(0));
            db.AddInParam("BillNumberID", indexId);
            // The account falls back to 1 when the configured AtypeId is empty, and the bill type
            // falls back to 11 when the inherited billtype is empty.
            db.AddInParam("atypeid", erpcfg.AtypeId.ToInt32IfNullOrEmpty(1));
            db.AddInParam("comment", "");
            db.AddInParam("vipcardid", null);
            db.AddInParam("tradeno", "");
            db.AddInParam("paytype", 0);
            db.AddInParam("billtype", billtype.ToInt32IfNullOrEmpty(11));
            db.AddInParam("yhtype", 0);
            db.AddInParam("couponcode", "");
            db.AddInParam("viptotal", 0);
            db.AddInParam("atypecomment", "");
            // A failure of the procedure, a negative return value, is reported to the caller.
            db.AddReturnParam();
            db.ExecProc("Gp_InsertMultAtype");
            if (db.GetReturnValue<int>() < 0)
            {
                return "导入订单收款方式出错!";
            }
            return null;
        }
    }
}
