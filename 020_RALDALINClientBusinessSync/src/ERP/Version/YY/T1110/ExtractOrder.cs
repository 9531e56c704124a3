using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Msg.Push;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1110
{
    /// <summary>
    /// 抽单
    /// </summary>
    public class ExtractOrder : T1.ExtractOrder
    {
    }
}
