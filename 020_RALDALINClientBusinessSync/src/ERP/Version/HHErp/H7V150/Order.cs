/*
 * Reuses the HH V133 Order unchanged under H7V150; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class Order : HH.V133.Order
    {
        public Order() { }
    }
}
