/*
 * Declares Customer2 under CMSQIIV208 as an empty subclass of CMSQIIV205.Customer2, so callers
 * using this namespace get the base behaviour.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class Customer2 : CMSQIIV205.Customer2
    {
    }
}
