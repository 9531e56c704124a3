/*
 * Reuses the inherited CMSQIIV208 Buy behaviour unchanged; the class adds no members of its own.
 */
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    public class Buy : CM.CMSQIIV208.Buy
    {
    }
}
