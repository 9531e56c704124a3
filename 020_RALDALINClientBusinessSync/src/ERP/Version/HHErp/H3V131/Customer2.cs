/*
 * Reuses the HH V131 Customer2 unchanged under H3V131; it adds no members.
 */
using System;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V131;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H3V131
{
    public class Customer2 : HH.V131.Customer2
    {
        public Customer2() { }
    }
}
