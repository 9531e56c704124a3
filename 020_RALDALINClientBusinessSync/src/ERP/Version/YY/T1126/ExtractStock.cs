using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Msg.Push;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Business.Sync.ERP.Version.YY.T1110;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1126
{
    /// <summary>
    /// 发货导入中间表
    /// </summary>
    public class ExtractStock : Version.YY.T1110.ExtractStock
    {
    }
}
