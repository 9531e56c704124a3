using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using RALDALIN.Msg.Push.Params;
using RALDALIN.SDK;
using RALDALIN.SDK.HH.ModelParam;
using RALDALIN.SDK.RALDALINModel;
using System;
using RALDALIN.Client.Model.ERP.ErpBillCategoryInfo;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    /// <summary>
    /// SType inherits V20 without change.
    /// </summary>
    public class SType : V20.SType
    {
    }
}
