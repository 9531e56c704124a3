using RALDALIN.Client.Business.Other;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.ErpModel.CM;
using RALDALIN.Client.Model.Result;
using RALDALIN.Client.Services.Common.UploadOrder.Order;
using RALDALIN.SDK.RENMETRA.Core.Model;
using RALDALIN.SDK.RENMETRA.Core.Model.SaleOrder;
using RALDALIN.SDK.RENMETRA.guild.sdk;
using RALDALIN.SDK.RENMETRA.guild.sdk.Params;
using RALDALIN.SDK.RENMETRA.Utils;
using RALDALIN.Msg.Push;
using RALDALIN.Msg.Push.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    /// <summary>
    /// 销售单写入
    /// </summary>
    public class UploadSaleBill : CMSQIIV205.UploadSaleBill
    {

    }
}
