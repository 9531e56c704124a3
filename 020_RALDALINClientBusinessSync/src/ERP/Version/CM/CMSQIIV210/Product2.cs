/*
 * Reuses the CMSQIIV208 Product2 unchanged under CMSQIIV210.
 */
using System;
using System.Transactions;

using RALDALIN.Client.Infrastructure;
using RALDALIN.SDK;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class Product2 : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208.Product2
    {
        /// <summary>
        /// The body is empty, so construction is left to the base parameterless constructor.
        /// </summary>
        public Product2()
        {

        }
    }
}
