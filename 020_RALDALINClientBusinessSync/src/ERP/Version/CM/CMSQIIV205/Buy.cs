using System;
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 采购明细
    /// </summary>
    public class Buy : CMSQIIV200.Buy
    {

    }
}
