/*
 * Extends CMSQIIV170.Buy and overrides getPeriod again with the same yyyyMM current-month result,
 * so behaviour matches the base.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175
{
    public class Buy : CMSQIIV170.Buy
    {
        public override string getPeriod()
        {
            return DateTime.Now.ToString("yyyyMM");
        }
    }
}
