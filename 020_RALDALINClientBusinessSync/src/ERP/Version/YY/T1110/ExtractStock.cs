using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1110
{
    /// <summary>
    /// 发货导入中间表
    /// </summary>
    public class ExtractStock : T1.ExtractStock
    {
    }
}
