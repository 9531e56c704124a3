using RALDALIN.Client.Business.Other;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.ErpModel.CM;
using RALDALIN.Client.Model.Result;
using RALDALIN.Client.Services.Common.UploadOrder.Order;
using RALDALIN.SDK.RENMETRA.Core.Model;
using RALDALIN.SDK.RENMETRA.guild.sdk;
using RALDALIN.SDK.RENMETRA.guild.sdk.Params;
using RALDALIN.SDK.RENMETRA.Utils;
using System;
using RALDALIN.Msg.Push;
using RALDALIN.Msg.Push.Model;
using RALDALIN.Client.Model.Enum.Messages;
using RALDALIN.Client.Services.Common.MessageCenter;
using RALDALIN.SDK.RENMETRA.Core.Model.SaleOrder;
using System.Linq.Expressions;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 销售单写入
    /// </summary>
    public class UploadSaleBill : CMSQIIV200.UploadSaleBill
    {

    }
}
