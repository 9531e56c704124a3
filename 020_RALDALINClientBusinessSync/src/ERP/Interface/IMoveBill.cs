/*
 * Base for importing transfer bills. ImportMoveBill walks the list, calls the version's
 * AddErpMoveBill for each bill, tallies the result code and raises importMoveBillEvent after every
 * bill.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.A8.Base;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extends;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.MethodResult;
using RALDALIN.Client.Model.RALDALINClientResult;
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.ERP.Interface
{
    public abstract class IMoveBill
    {
        public delegate void writeMoveBillHandler(RaldalinConfig cfg,MoveBillIndexResult info, bool isSuccess);

        /// <summary>
        /// 导入调拨订单接口
        /// </summary>
        public event writeMoveBillHandler importMoveBillEvent;

        public void callEvent(RaldalinConfig cfg, MoveBillIndexResult order, bool isSuccess)
        {
            // Raising is skipped when no handler is attached.
            if (importMoveBillEvent != null)
                importMoveBillEvent(cfg, order, isSuccess);
        }

        public abstract AddErpMoveBillResult AddErpMoveBill(RaldalinConfig cfg, int JobbatchId, MoveBillIndexResult bill);

        public virtual ImportOrderResult ImportMoveBill(RaldalinConfig cfg, int JobbatchId, List<MoveBillIndexResult> bills)
        {

            ImportOrderResult result = new ImportOrderResult();

            result.successCount = 0;

            result.failCount = 0;

            // Null or empty input returns zero counts without calling AddErpMoveBill.
            if (bills == null || bills.Count == 0)
            {
                return result;
            }

            for (int i = 0; i < bills.Count; i++)
            {
                AddErpMoveBillResult addresult = AddErpMoveBill(cfg, JobbatchId, bills[i]);

                // Code 1 counts as a success, 2 as already existing and any other code as a
                // failure; for codes 1, 2 and 0 the result is 1 success, 1 existing and 1 failed.
                switch (addresult.code)
                {
                    case 1:
                        result.successCount++;
                        break;
                    case 2:
                        result.existCount++;
                        break;
                    default:
                        result.failCount++;
                        break;
                }

                // Subscribers get addresult.success, not the code, so an existing bill is reported
                // with whatever success flag AddErpMoveBill set.
                callEvent(cfg, bills[i], addresult.success);
            }

            return result;
        }
    }
}
