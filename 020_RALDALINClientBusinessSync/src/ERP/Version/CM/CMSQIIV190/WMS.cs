/*
 * Declares no members and uses the CMSQIIV185 WMS behaviour unchanged in this namespace.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class WMS : CMSQIIV185.WMS
    {
    }
}
