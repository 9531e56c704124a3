using Newtonsoft.Json;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 往来单位
    /// </summary>
    public class WLZ : CMSQIIV200.WLZ
    {
    }
}
