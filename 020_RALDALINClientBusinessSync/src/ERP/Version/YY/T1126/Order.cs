using RALDALIN.Client.Business.Sync.ERP.Version.YY.T1;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1126
{
    /// <summary>
    /// 发货业务
    /// </summary>
    public class Order : Version.YY.T1.Order
    {
    }
}
