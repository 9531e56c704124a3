/*
 * Declares no members and uses the CMSQIIV185 OrderM2 behaviour unchanged here.
 */
using RALDALIN.Client.Model.APIResult;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class OrderM2 : CMSQIIV185.OrderM2
    {
    }
}
