/*
 * Subclass of CMSQIIV208.WLZ for C9208, adding no members.
 */
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9208
{
    public class WLZ : CMSQIIV208.WLZ
    {
        

    }
}
