/*
 * Overrides the V50 OrderM2 save so that the document goes through SaleOrderBillSave on
 * IxsaVanS3SDKV2, configured for the shop under "2.0".
 */
using LitJson;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Msg.Push;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V53
{
    /// <summary>
    /// 零售单接口
    /// </summary>
    public class OrderM2 : V50.OrderM2
    {
        /// <summary>
        /// When Alertsalepriceundergoodsstocks(db) returns true, CheckIndex becomes the detail
        /// count (3 lines gives 3); otherwise it keeps the value set by the caller.
        /// </summary>
        protected override FxERPS3APIBaseResult<FxERPS3SaleOrderSuccessResult> toS3API(IDataBase db, RaldalinConfig cfg, FxERPS3SaleOrderIndex fxS3Order)
        {
            if (Alertsalepriceundergoodsstocks(db))
            {
                fxS3Order.CheckIndex = fxS3Order.Details.Count;
            }

            return new IxsaVanS3SDKV2(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, cfg.shopID, "2.0")).SaleOrderBillSave(fxS3Order);
        }
    }
}
