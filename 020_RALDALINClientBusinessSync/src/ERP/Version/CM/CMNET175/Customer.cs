/*
 * Empty subclass built on CMSQIIV170.Customer rather than a CMSQIIV175 type, so it runs that
 * class's btype SQL unchanged.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET175
{
    public class Customer : CMSQIIV170.Customer
    {

    }
}
