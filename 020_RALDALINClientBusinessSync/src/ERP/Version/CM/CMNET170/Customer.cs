/*
 * Empty subclass of CMSQIIV170.Customer, so btype lookups, creation and price paging run that
 * class's SQL unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET170
{
    public class Customer : CMSQIIV170.Customer
    {

    }
}
