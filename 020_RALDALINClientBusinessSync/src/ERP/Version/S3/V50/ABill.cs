/*
 * Declares the V50 ABill as an empty subclass, so all behaviour comes from V20.ABill; V53.ABill
 * builds on this class and overrides toS3API.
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

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    public class ABill : V20.ABill
    {
    }
}
