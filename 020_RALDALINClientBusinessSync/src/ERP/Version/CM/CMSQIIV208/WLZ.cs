using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using Newtonsoft.Json;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    /// <summary>
    /// 往来单位
    /// </summary>
    public class WLZ : CMSQIIV205.WLZ
    {

    }
}
