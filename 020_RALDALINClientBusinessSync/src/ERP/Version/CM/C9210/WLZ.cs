/*
 * WLZ for C9210, inherited unchanged from CMSQIIV210.WLZ.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9210
{
    public class WLZ : CMSQIIV210.WLZ
    {
    }
}
