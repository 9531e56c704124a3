using System;
using RALDALIN.Client.Infrastructure.DataBase;
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model.Result;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// WMS接口
    /// </summary>
    public class WMS : CMSQIIV200.WMS
    {

    }
}
