/*
 * Reuses the CMSQIIV208 Price unchanged, so all of its behaviour is inherited from that base
 * class.
 */
using System;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class Price : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208.Price
    {
        public Price()
        {

        }
    }
}
