/*
 * Reuses the HH V132 Price3 unchanged under H3V132; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V132;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V132
{
    public class Price3 : HH.V132.Price3
    {
        public Price3() { }
    }
}
