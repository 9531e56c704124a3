/*
 * Reuses the HH V132 Config unchanged under H3V132; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V132
{
    public class Config : HH.V132.Config
    {
        public Config() { }
    }
}
