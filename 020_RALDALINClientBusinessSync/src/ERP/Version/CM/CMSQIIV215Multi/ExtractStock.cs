using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210.ExtractData;
using RALDALIN.SDK.CM.SQIIV210.Base;
using RALDALIN.SDK.CM.SQIIV210.Request;
using RALDALIN.Client.Model.Enum;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.SDK.CM.SQIIV210.BLL;
using RALDALIN.SDK.CM.SQIIV210.Response;
using RALDALIN.SDK.CM.SQIIV210.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    /// <summary>
    /// Stock extraction is inherited unchanged.
    /// </summary>
    public class ExtractStock : CMSQIIV215.ExtractStock
    {
    }
}
