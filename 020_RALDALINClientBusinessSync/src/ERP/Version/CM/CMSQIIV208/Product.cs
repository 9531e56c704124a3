using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    /// <summary>
    /// 商品接口
    /// </summary>
    public class Product : CMSQIIV205.Product
    {


    }
}
