using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using Newtonsoft.Json;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 商品价格表接口
    /// </summary>
    public class Price3 : CMSQIIV200.Price3
    {
    }
}
