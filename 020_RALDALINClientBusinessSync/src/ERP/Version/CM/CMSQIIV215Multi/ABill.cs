using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV185;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.SDK.RENMETRA.ModelResult;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    /// <summary>
    /// ABill资金账户--CM-SQL-IIV-2.15
    /// </summary>
    public class ABill : CMSQIIV215.ABill
    {
    }
}
