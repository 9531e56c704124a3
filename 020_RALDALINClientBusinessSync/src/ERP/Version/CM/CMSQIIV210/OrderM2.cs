/*
 * Reuses the CMSQIIV208 OrderM2 unchanged as the CMSQIIV210 OrderM2, declaring no members of its
 * own.
 */
using System;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.Enum;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class OrderM2 : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208.OrderM2
    {
        /// <summary>
        /// The body is empty, so the base parameterless constructor does all the setup.
        /// </summary>
        public OrderM2()
        {

        }


    }
}
