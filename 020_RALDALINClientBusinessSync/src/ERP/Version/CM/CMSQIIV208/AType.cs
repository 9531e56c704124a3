/*
 * Exposes AType under the CMSQIIV208 namespace as an empty subclass of CMSQIIV205.AType, so every
 * member comes unchanged from that base.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class AType : CMSQIIV205.AType
    {
    }
}
