/*
 * Declares Customer for CMSQIIV208 as an empty subclass of CMSQIIV205.Customer, so all its
 * customer behaviour is inherited.
 */
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.LANMENEX;
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Business.Sync.Utils;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class Customer : CMSQIIV205.Customer
    {
    }
}
