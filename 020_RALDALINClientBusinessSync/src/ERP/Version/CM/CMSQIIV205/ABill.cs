using System;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.ErpModel.CM;
using RALDALIN.Client.Model.LANMENEX;
using RALDALIN.Client.Model.LANMENEX.EntityFramework;
using RALDALIN.Client.Model.Other;
using RALDALIN.Client.Services.Common.UploadOrder.ABill;
using RALDALIN.SDK.RENMETRA.Convert.RENMETRAConvert;
using RALDALIN.SDK.RENMETRA.Core.ErpOrder;
using RALDALIN.SDK.RENMETRA.Core.Model.ABill;
using RALDALIN.SDK.RENMETRA.Enums;
using RALDALIN.SDK.RENMETRA.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205
{
    /// <summary>
    /// 付款单
    /// </summary>
    public class ABill : CMSQIIV200.ABill
    {

    }
}
