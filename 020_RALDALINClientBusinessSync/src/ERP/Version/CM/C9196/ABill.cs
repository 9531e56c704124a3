/*
 * Takes all ABill behaviour unchanged from CMSQIIV185.ABill; the empty body adds or overrides
 * nothing.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV170;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9196
{
    public class ABill : CMSQIIV185.ABill
    {
        

    }
}
