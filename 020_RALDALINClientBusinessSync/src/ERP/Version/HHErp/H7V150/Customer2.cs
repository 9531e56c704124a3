/*
 * Reuses the HH V133 Customer2 unchanged under H7V150; it adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V133;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H7V150
{
    public class Customer2 : HH.V133.Customer2
    {
        public Customer2() { }
    }
}
