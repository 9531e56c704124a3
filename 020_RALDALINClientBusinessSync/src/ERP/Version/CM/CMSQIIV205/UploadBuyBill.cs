using RALDALIN.Client.Business.Other;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.ErpModel.CM;
using RALDALIN.Client.Model.Result;
using RALDALIN.SDK.RENMETRA.Core.Model;
using RALDALIN.SDK.RENMETRA.guild.sdk;
using RALDALIN.SDK.RENMETRA.Utils;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 采购单写入
    /// </summary>
    public class UploadBuyBill : CMSQIIV200.UploadBuyBill
    {

    }
}
