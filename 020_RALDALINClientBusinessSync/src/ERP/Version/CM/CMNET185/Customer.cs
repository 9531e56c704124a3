/*
 * Empty subclass of CMSQIIV185.Customer; nothing is added or overridden, so every customer lookup
 * here runs the inherited code from that base.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using System.Runtime.ConstrainedExecution;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMNET185
{
    public class Customer : CMSQIIV185.Customer
    {

    }
}
