using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ERP.ErpBillCategoryInfo;
using RALDALIN.Msg.Push;
using RALDALIN.Msg.Push.Params;
using RALDALIN.SDK;
using RALDALIN.SDK.HH.ModelParam;
using RALDALIN.SDK.RALDALINModel;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    /// <summary>
    /// Purchases use the V20 behaviour unchanged.
    /// </summary>
    public class Buy : V20.Buy
    {
    }
}
