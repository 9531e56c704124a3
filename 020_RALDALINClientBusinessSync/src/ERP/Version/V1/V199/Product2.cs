using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.MyDBHelper;

namespace RALDALIN.Client.Business.Sync.ERP.Version.V1.V199
{
    /// <summary>
    /// 商品资料接口
    /// </summary>
    public class Product2 : A8.V99.Product2
    {
    }

}
