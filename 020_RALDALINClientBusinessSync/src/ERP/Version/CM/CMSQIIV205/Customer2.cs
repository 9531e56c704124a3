using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 供应商接口
    /// </summary>
    public class Customer2 : CMSQIIV200.Customer2
    {

    }
}
