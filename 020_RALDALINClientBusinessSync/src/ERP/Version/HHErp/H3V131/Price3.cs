/*
 * Reuses the HH V131 Price3 unchanged under H3V131; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V131;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V131
{
    public class Price3 : HH.V131.Price3
    {
        public Price3() { }
    }
}
