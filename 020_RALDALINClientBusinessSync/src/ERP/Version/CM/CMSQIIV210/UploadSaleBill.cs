/*
 * Reuses the CMSQIIV208 UploadSaleBill unchanged under CMSQIIV210, with no overrides, so calls on
 * this class reach the base implementation.
 */
using System;
using System.Web.UI;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Model;
using RALDALIN.SDK;
using RALDALIN.Client.Model.Enum;

using System.Transactions;
using System.Collections.Concurrent;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV210
{
    public class UploadSaleBill : global::RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208.UploadSaleBill
    {
        /// <summary>
        /// Only the base constructor does any work.
        /// </summary>
        public UploadSaleBill()
        {

        }
    }
}
