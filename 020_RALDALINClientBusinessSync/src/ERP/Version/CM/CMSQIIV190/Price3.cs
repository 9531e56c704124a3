/*
 * Declares no members and uses the CMSQIIV185 Price3 behaviour unchanged here.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.Base;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.APIResult;
using System;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV190
{
    public class Price3 : CMSQIIV185.Price3
    {
    }
}
