/*
 * Adds nothing to CMSQIIV205.Price3; all behavior is inherited unchanged.
 */
using System;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV208
{
    public class Price3 : CMSQIIV205.Price3
    {

    }
}
