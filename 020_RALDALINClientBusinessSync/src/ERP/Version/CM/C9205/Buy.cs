/*
 * Inherits everything from the base Buy class, with no overrides.
 */
using CMSQIIV205 = RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    public class Buy : CMSQIIV205.Buy
    {
    }
}
