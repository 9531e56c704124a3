/*
 * Adds nothing to the base AType; all behaviour is inherited unchanged.
 */
using CMSQIIV205 = RALDALIN.Client.Business.Sync.ERP.Version.CM.CMSQIIV205;

namespace RALDALIN.Client.Business.Sync.ERP.Version.CM.C9205
{
    public class AType : CMSQIIV205.AType
    {

    }
}
