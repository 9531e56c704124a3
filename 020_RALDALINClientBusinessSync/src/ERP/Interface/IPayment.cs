/*
 * Base for payment import and deletion. Importing is left to each version. DeletePayment maps a
 * payment order id to its ERP bill number through the payment log table and hands that number to
 * DeletePaymentByErpBillNo, which throws unless a version overrides it.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract class IPayment
    {
        // 写入收付款的委托
        public event writePaymentHandler importPaymentEvent;
        public abstract ImportOrderResult ImportPayment(RaldalinConfig cfg, int JobbatchId, List<PaymentsListItemResult> Payments);

        public void callEvent(RaldalinConfig cfg, PaymentsListItemResult order, AddErpPaymentBillResult result)
        {
            // The null check skips raising when there are no subscribers.
            if (importPaymentEvent != null)
                importPaymentEvent(cfg, order, result);
        }

        public bool DeletePayment(IDataBase db, string PaymentOrderId)
        {
            //根据收付款单号查找Erp单号
            string sql = "select OrderId,ErpOrderId,shopID from raldalin_sys_data..RALDALINPaymentLog  where OrderId=@orderId";
            // The payment order id is looked up in the log table of the raldalin_sys_data database
            // to find its ERP bill number.
            db.AddInParam("orderId", PaymentOrderId);
            System.Data.DataRow dr = db.GetDataRow(sql);
            // With no log row, false is returned and no deletion is attempted.
            if (dr == null)
            {
                return false;
            }
            string ErpBillNo = dr["ErpOrderId"].ToString();
            return DeletePaymentByErpBillNo(db, ErpBillNo);
        }
        public abstract string ImportPaymentByLog(RaldalinConfig cfg, int logId);


        public virtual bool DeletePaymentByErpBillNo(IDataBase db, string ErpBillNo)
        {
            // The base throws, so DeletePayment ends in an exception rather than false for
            // versions that do not override this.
            throw new NotImplementedException();
        }
    }
}
