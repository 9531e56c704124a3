using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Log;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using RALDALIN.Msg.Push.Params;
using RALDALIN.SDK;
using RALDALIN.SDK.HH.ModelParam;
using RALDALIN.SDK.RALDALINModel;
using System;
using RALDALIN.Client.Model.QueryResult;
using RALDALIN.Client.Model.PageResultInfo;
using RALDALIN.Client.WebTest.Model;
using RALDALIN.Client.Model.ERP.ErpExternalOrderInfo;
using RALDALIN.Client.Model.InternalizationInfo;
using RALDALIN.Client.Model.BaseInfo;
using RALDALIN.Client.Model.ERP.ErpProductInfo;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V50
{
    /// <summary>
    /// Configuration reads are inherited from V20 without any change.
    /// </summary>
    public class Config : V20.Config
    {
    }
}
