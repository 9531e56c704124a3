/*
 * Reuses the CMSQIIV210 Price3 behavior with no account set handling.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV215Multi
{
    public class Price3 : CMSQIIV210.Price3
    {
    }
}
