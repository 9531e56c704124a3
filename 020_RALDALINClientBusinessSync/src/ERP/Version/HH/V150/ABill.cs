/*
 * Writes a receipt against a sale bill for this ERP version. It first maps each order number in
 * the payment onto the ERP's numbering. It then resolves exactly one sale bill from those numbers
 * and passes the payment amount to a stored procedure that links receipt voucher indexId to that
 * bill. An empty string means there is nothing to report, whether the step was skipped or done;
 * only a stored-procedure return of -100 produces the error text.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using System;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.V150
{
    public class ABill : V133.ABill
    {

        /// <summary>
        /// 往ERP写签收凭证
        /// </summary>
        /// <param name="db"></param>
        /// <param name="indexId"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string addSaleBillGathering(IDataBase db, RaldalinConfig cfg, RaldalinConfigErp erpcfg, int indexId, PayListItemResult details,DateTime BillDate)
        {
            // Any non-zero settlement mode skips the receipt entirely; a null mode counts as 0 and
            // proceeds.
            if (erpcfg.SettlementModes.ToInt32IfNull(0) != 0)
            {
                return "";
            }
            if(details.bizNo == null || details.bizNo.Count == 0)
            {
                return "";
            }
            for (int i = 0, j = details.bizNo.Count; i < j; i++)
            {
                // This rewrites the caller's list in place, so details.bizNo holds ERP numbers
                // after the call even when a later check skips the receipt.
                details.bizNo[i] = OrderImportUtil.getErpNumber(details.bizNo[i], cfg.shopID);
            }
            var psaleOrderId = getSaleBillIndexId(db, details.bizNo);
            // Zero matches and several matching bills both skip silently, because the receipt is
            // written against a single bill only.
            if (psaleOrderId.Count != 1)
            {
                return "";
            }
              var  psaleBillId = psaleOrderId[0];
            
            // A null money value becomes 0 and is still posted.
            decimal total = details.money.ToDecimalIfNull(0);
            //过账销售出库生成按单收款的信息
            db.AddInParam("szBTypeID", erpcfg.BTypeId);
            db.AddInParam("nVchCode", psaleBillId);
            db.AddInParam("nGatheringVchCode", indexId);
            db.AddInParam("dTotal", total);
            db.AddInParam("nType", 1);      
            db.AddInParam("lsFee", 0);
            db.AddInParam("dfcTotal", total);
            db.AddInParam("nFcRate", 1);
            db.AddInParam("szFctypeid", "");
            db.AddInParam("lsRetail", 0);
            db.AddInParam("dPendTotal",  0);
            db.AddInParam("szWorkUniqueID", "");
            db.AddReturnParam();
            db.ExecProc("p_hh_SaveToBakGathering");
            var result = db.GetReturnValue<int>();
            if (result != -100)
            {
                return "";
            }
            return "按单收款失败";
        }
    }
}
