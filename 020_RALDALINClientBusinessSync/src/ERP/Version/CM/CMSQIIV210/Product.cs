/*
 * Reuses the CMSQIIV208 Product unchanged under CMSQIIV210, declaring no overrides or new members.
 */
using System;
using System.Transactions;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class Product : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208.Product
    {
        public Product()
        {

        }
    }
}
