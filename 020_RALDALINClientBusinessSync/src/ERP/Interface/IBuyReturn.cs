/*
 * Abstract base for importing purchase-return bills. A subclass implements ImportBuyReturn and can
 * report each bill's outcome through callEvent, which forwards it to subscribers of
 * importBuyReturnEvent.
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
    /// <summary>
    /// 导入进货退货单接口
    /// </summary>
    public abstract class IBuyReturn
    {
        public delegate void writeBuyReturnHandler(RaldalinConfig cfg, BuyReturnIndexResult info, bool isSuccess);

        /// <summary>
        /// 进货退货单接口导入完成事件
        /// </summary>
        public event writeBuyReturnHandler importBuyReturnEvent;

        public void callEvent(RaldalinConfig cfg, BuyReturnIndexResult order, bool isSuccess)
        {
            // The null check skips raising when no handler is attached, because invoking an event
            // with no subscribers would throw.
            if (importBuyReturnEvent != null)
                importBuyReturnEvent(cfg, order, isSuccess);
        }

        public abstract ImportOrderResult ImportBuyReturn(RaldalinConfig cfg, int JobbatchId, List<BuyReturnIndexResult> buys);
    }
}
