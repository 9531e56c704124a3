using RALDALIN.Client.Business.Sync.ERP.Version.YY.T1;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1126
{
    /// <summary>
    /// 组合商品
    /// </summary>
    public class Product2 : T1.Product2
    {
    }
}
