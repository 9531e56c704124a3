using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1988
{
    /// <summary>
    /// 往来账类接口
    /// </summary>
    public class WLZ : A8.V988.WLZ
    {
    }
}
