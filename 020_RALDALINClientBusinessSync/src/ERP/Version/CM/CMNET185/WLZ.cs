/*
 * Empty subclass of CMSQIIV185.WLZ; nothing is added or overridden, so WLZ here behaves exactly
 * like that base class.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIParam;
using RALDALIN.Client.Model.APIResult;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET185
{
    public class WLZ : CMSQIIV185.WLZ
    {
    }
}
