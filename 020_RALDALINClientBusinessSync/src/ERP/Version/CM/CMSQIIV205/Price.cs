using System;
using RALDALIN.SDK.RENMETRA.guild.sdk;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpModel.CM;
using Newtonsoft.Json;
using RALDALIN.SDK.RENMETRA.guild.sdk.Params;
using RALDALIN.SDK.RENMETRA.Utils;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Services.Common.Price;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 商品价格表接口
    /// </summary>
    public class Price : CMSQIIV200.Price
    {
    }
}
