using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 商品价格表接口
    /// </summary>
    public class Price : CMSQIIV200.Price
    {
    }
}
