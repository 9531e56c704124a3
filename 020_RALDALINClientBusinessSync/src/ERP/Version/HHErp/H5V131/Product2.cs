/*
 * Reuses the HH V131 Product2 unchanged under H5V131; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V131;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V131
{
    public class Product2 : HH.V131.Product2
    {
        public Product2() { }
    }
}
