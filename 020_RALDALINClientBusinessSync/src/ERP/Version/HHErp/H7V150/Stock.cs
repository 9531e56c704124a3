/*
 * Reuses the HH V133 Stock unchanged under H7V150; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class Stock : HH.V133.Stock
    {
        public Stock() { }
    }
}
