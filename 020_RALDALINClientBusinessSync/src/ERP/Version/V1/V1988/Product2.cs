using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V1988
{
    /// <summary>
    /// 商品资料接口
    /// </summary>
    public class Product2 : A8.V988.Product2
    {
    }
}
