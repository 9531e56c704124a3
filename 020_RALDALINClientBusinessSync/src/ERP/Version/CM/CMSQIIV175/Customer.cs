/*
 * Empty subclass of CMSQIIV170.Customer, so btype lookups, AddBtype and the paged price query run
 * that class's SQL unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175
{
    public class Customer : CMSQIIV170.Customer
    {

    }
}
