using System;
using RALDALIN.Client.Infrastructure.DataBase;
using Newtonsoft.Json;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    //售价表商品接口
    public class Product2 : CMSQIIV205.Product2
    {

    }
}
