/*
 * Empty subclass of CMSQIIV170.OrderM2, which itself adds nothing to Base.OrderM2; every member is
 * inherited.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model.APIResult;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV175
{
    public class OrderM2 : CMSQIIV170.OrderM2
    {

    }
}
