/*
 * Reuses the HH V131 Config unchanged under H3V131; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V131;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V131
{
    public class Config : HH.V131.Config
    {
        public Config() { }
    }
}
