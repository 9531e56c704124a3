/*
 * Reuses the CMSQIIV208 Price3 unchanged, inheriting all of its behaviour.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class Price3 : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208.Price3
    {
        public Price3()
        {

        }
    }
}
