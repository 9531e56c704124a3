/*
 * Routes V53 gathering bill saves through IxsaVanS3SDKV2. GetFxSDKCfgInfo loads its configuration
 * from the database for the config's shop and "2.0"; everything else is inherited from V50.ABill.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK;
using RALDALIN.SDK.FxS3;
using RALDALIN.SDK.FxS3.ModelParam;
using RALDALIN.SDK.FxS3.ModelResult;
using RALDALIN.SDK.AlneRix;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V53
{
    public class ABill : V50.ABill
    {
        /// <summary>
        /// A new helper and SDK client are built on each call, and the SDK's result is returned
        /// directly.
        /// </summary>
        protected override FxERPS3APIBaseResult<FxERPS3APIGatheringBillResult> toS3API(IDataBase db, RaldalinConfig cfg, FxERPS3GatheringBillIndex gatherIndex)
        {
            return new IxsaVanS3SDKV2(new IxsaVanS3Helper().GetFxSDKCfgInfo(db, cfg.shopID, "2.0")).GatheringBillSave(gatherIndex);
        }
    }
}
