using RALDALIN.Client.Business.Sync.ERP.Version.YY.T1;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Msg.Push;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YY.T1126
{
    /// <summary>
    /// 商品基本信息
    /// </summary>
    public class Product : T1.Product
    {
    }
}
