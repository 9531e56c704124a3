/*
 * Reuses the CMSQIIV208 WLZ unchanged, inheriting all of its members.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class WLZ : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208.WLZ
    {
        public WLZ()
        {

        }
    }
}
