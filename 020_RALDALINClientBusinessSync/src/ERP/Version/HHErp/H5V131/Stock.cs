/*
 * Reuses the HH V131 Stock unchanged under H5V131; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V131;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V131
{
    public class Stock : HH.V131.Stock
    {
        public Stock() { }
    }
}
