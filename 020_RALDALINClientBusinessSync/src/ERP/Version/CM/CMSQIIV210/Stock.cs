/*
 * Reuses the CMSQIIV208 Stock unchanged, so any change to that base class applies here too.
 */
using System;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class Stock : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208.Stock
    {
        public Stock()
        {

        }
    }
}
