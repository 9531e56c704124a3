using System;
using RALDALIN.Client.Infrastructure.DataBase;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 付款类型
    /// </summary>
    public class AType : CMSQIIV200.AType
    {

    }
}
