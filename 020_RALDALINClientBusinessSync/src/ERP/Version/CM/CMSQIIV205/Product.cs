using System;
using Newtonsoft.Json;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Services.Common.Product;
using RALDALIN.Client.Model.QueryParam;
using static RALDALIN.SDK.RENMETRA.guild.sdk.sProduct;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 商品接口
    /// </summary>
    public class Product : CMSQIIV200.Product
    {
    }
}
